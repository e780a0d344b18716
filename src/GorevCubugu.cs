using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

// Görev çubuğu. Simgelerin yeri Windows'un kendi ayarıdır (TaskbarAl). Görünümü küçük bir
// yardımcı süreç (--gorev-cubugu) görev çubuğu pencerelerinin accent'iyle uygular; QuaraNix
// kapansa da çalışır, görünüm normal'e dönünce Windows'un görünümünü geri verip kapanır.
class GorevCubugu
{
    public bool Sol;
    public string Gorunum = "normal"; // normal | saydam | bulanik | resim

    const string Gelismis = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
    const string Kilit = @"Local\QuaraNixGorevCubugu";
    static readonly string[] Gorunumler = { "normal", "saydam", "bulanik", "resim" };

    public static string Dosya { get { return Path.Combine(Yol.Cf, "gorev_cubugu.json"); } }
    public static string ResimDosyasi { get { return Path.Combine(Yol.Cf, "gorev_cubugu.png"); } }

    /// <summary>
    /// Sol comes from Windows' own setting (a missing value is Windows 11's centre), the look from
    /// gorev_cubugu.json. Any error keeps the default.
    /// </summary>
    public static GorevCubugu Oku()
    {
        var a = new GorevCubugu();
        try { object v = Registry.GetValue(Gelismis, "TaskbarAl", null); a.Sol = v is int && (int)v == 0; } catch { }
        try
        {
            if (!File.Exists(Dosya)) return a;
            string g = Veri.S(Veri.Json(File.ReadAllText(Dosya)), "gorunum");
            if (Array.IndexOf(Gorunumler, g) >= 0) a.Gorunum = g;
        }
        catch { }
        return a;
    }

    public static void Uygula(GorevCubugu g)
    {
        // 0 sol, 1 orta; Explorer değişikliği kendisi görüp hemen uygular.
        Registry.SetValue(Gelismis, "TaskbarAl", g.Sol ? 0 : 1, RegistryValueKind.DWord);
        Directory.CreateDirectory(Yol.Cf);
        File.WriteAllText(Dosya + ".yeni", new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "gorunum", g.Gorunum } }));
        if (File.Exists(Dosya)) File.Delete(Dosya);
        File.Move(Dosya + ".yeni", Dosya);
        // Çalışan yardımcı dosyanın değiştiğini kendisi görür; normal değilse ve çalışmıyorsa başlatılır.
        if (g.Gorunum != "normal") Baslat();
    }

    public static bool Calisiyor
    {
        get { try { using (Mutex.OpenExisting(Kilit)) return true; } catch { return false; } }
    }

    // Yardımcıyı ayrı süreçte başlatır; görünüm normalse ya da saydamlık yoksa gerek yoktur.
    public static void Baslat()
    {
        if (Calisiyor || !SaydamlikCalisir || Oku().Gorunum == "normal") return;
        try { Process.Start(new ProcessStartInfo(Application.ExecutablePath, "--gorev-cubugu") { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory }); }
        catch { }
    }

    public static string Ozet()
    {
        var g = Oku();
        string gorunum = g.Gorunum == "saydam" ? "Saydam" : g.Gorunum == "bulanik" ? "Buzlu cam" : g.Gorunum == "resim" ? "Resim" : "Normal";
        return (g.Sol ? "Solda" : "Ortada") + " · " + gorunum;
    }

    /// <summary>
    /// From the registry's CurrentBuildNumber (OSVersion reports 9200 to unmanifested programs);
    /// 0 when neither tells.
    /// </summary>
    public static int WindowsDerleme
    {
        get
        {
            int n;
            try { if (int.TryParse(Convert.ToString(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber", "")), out n)) return n; }
            catch { }
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? Environment.OSVersion.Version.Build : 0;
        }
    }
    // Pencere accent'i Windows 10'dan beri var; yeni (XAML) görev çubuğu Windows 11'le geldi.
    public static bool SaydamlikCalisir { get { return WindowsDerleme >= 10240; } }
    public static bool YeniCubuk { get { return WindowsDerleme >= 22000; } }

    /// <summary>
    /// The primary screen's bar in real pixels: its width by the height the working area leaves
    /// (48, Windows 11's own, when the bar hides itself). QuaraNix is not DPI-aware, so the
    /// scaled sizes are multiplied back by the system DPI Windows applied (AppliedDPI / 96).
    /// </summary>
    public static Size CubukBoyutu()
    {
        var e = Screen.PrimaryScreen;
        int y = e.Bounds.Bottom - e.WorkingArea.Bottom;
        float k = 1;
        try
        {
            object d = Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\Desktop\WindowMetrics", "AppliedDPI", null);
            if (d is int && (int)d > 96) k = (int)d / 96f;
        }
        catch { }
        return new Size((int)Math.Round(e.Bounds.Width * k), (int)Math.Round((y > 0 ? y : 48) * k));
    }

    [StructLayout(LayoutKind.Sequential)] struct ACCENT { public int Durum, Bayrak, Renk, Animasyon; }
    [StructLayout(LayoutKind.Sequential)] struct WCA { public int Nitelik; public IntPtr Veri; public int Boy; }
    [DllImport("user32.dll")] static extern int SetWindowCompositionAttribute(IntPtr h, ref WCA v);
    [DllImport("user32.dll")] static extern IntPtr FindWindow(string c, string t);
    [DllImport("user32.dll")] static extern IntPtr FindWindowEx(IntPtr p, IntPtr a, string c, string t);

    // Yardımcının döngüsü (--gorev-cubugu): Explorer accent'i sık sık sıfırladığı için 30 ms'de
    // bir yeniden verilir; ayar dosyası değişince okunur.
    public static void Calistir()
    {
        bool ilk;
        using (new Mutex(true, Kilit, out ilk))
        {
            if (!ilk) return; // zaten bir yardımcı çalışıyor
            DateTime zaman = DateTime.MinValue;
            GorevCubugu g = null;
            bool calisir = SaydamlikCalisir;
            while (true)
            {
                DateTime z = File.Exists(Dosya) ? File.GetLastWriteTimeUtc(Dosya) : DateTime.MinValue;
                if (g == null || z != zaman) { zaman = z; g = Oku(); }
                if (g.Gorunum == "normal" || !calisir) { Accent(0, 0); return; }
                // Saydam: renksiz gradyan; buzlu cam: arkası bulanık. Resim, Windows 11'in çubuğunu
                // Explorer'ın içinden çizen motorun işidir; burada çubuk saydam kalır.
                if (g.Gorunum == "bulanik") Accent(3, 0); else Accent(2, 2);
                Thread.Sleep(30);
            }
        }
    }

    // Ana ve ikincil ekranlardaki bütün görev çubuklarına accent verir (0 Windows'un kendi görünümü).
    static void Accent(int durum, int bayrak)
    {
        var a = new ACCENT { Durum = durum, Bayrak = bayrak };
        int boy = Marshal.SizeOf(typeof(ACCENT));
        IntPtr p = Marshal.AllocHGlobal(boy);
        try
        {
            Marshal.StructureToPtr(a, p, false);
            var v = new WCA { Nitelik = 19, Veri = p, Boy = boy }; // WCA_ACCENT_POLICY
            IntPtr h = FindWindow("Shell_TrayWnd", null);
            if (h != IntPtr.Zero) SetWindowCompositionAttribute(h, ref v);
            for (h = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Shell_SecondaryTrayWnd", null); h != IntPtr.Zero;
                 h = FindWindowEx(IntPtr.Zero, h, "Shell_SecondaryTrayWnd", null))
                SetWindowCompositionAttribute(h, ref v);
        }
        catch { }
        finally { Marshal.FreeHGlobal(p); }
    }
}
