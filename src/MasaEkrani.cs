using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

// Ekran başına masaüstü duvar kâğıdı (IDesktopWallpaper COM, Windows 8 ve üstü).
// COM kullanılamazsa tüm masaüstüne atama eski yoldan yapılır.
internal static partial class MasaEkrani
{
    [ComImport, Guid("C2CF3110-460E-4FC1-B9D0-8A1C0C9CC4BD")] class DesktopWallpaper { }
    [ComImport, Guid("B92B56A9-8B55-4E14-9A89-0199BBB6F93B"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IDesktopWallpaper
    {
        /// <summary>
        /// Member order must match the interface's vtable, because COM calls by slot, not by name.
        /// </summary>
        void SetWallpaper([MarshalAs(UnmanagedType.LPWStr)] string monitorID, [MarshalAs(UnmanagedType.LPWStr)] string wallpaper);
        [return: MarshalAs(UnmanagedType.LPWStr)]
        string GetWallpaper([MarshalAs(UnmanagedType.LPWStr)] string monitorID);
        [return: MarshalAs(UnmanagedType.LPWStr)]
        string GetMonitorDevicePathAt(uint monitorIndex);
        uint GetMonitorDevicePathCount();
        DuvarMotoru.DIK GetMonitorRECT([MarshalAs(UnmanagedType.LPWStr)] string monitorID);
        void SetBackgroundColor(uint color);
        uint GetBackgroundColor();
        void SetPosition(int position);
        int GetPosition();
        void SetSlideshow(IntPtr items);
        IntPtr GetSlideshow();
        void SetSlideshowOptions(int options, uint slideshowTick);
        void GetSlideshowOptions(out int options, out uint slideshowTick);
        void AdvanceSlideshow([MarshalAs(UnmanagedType.LPWStr)] string monitorID, int direction);
        int GetStatus();
        void Enable([MarshalAs(UnmanagedType.Bool)] bool enable);
    }

    // COM nesnesi STA ister: çağıran iş parçacığı STA değilse ayrı bir STA
    // iş parçacığında yapılır (en çok 10 saniye beklenir)
    static T Calistir<T>(Func<IDesktopWallpaper, T> f)
    {
        // Exceptions are caught inside the step and rethrown on the caller's thread. The COM
        // object is released on the thread that created it.
        T sonuc = default(T);
        Exception hata = null;
        Action adim = () =>
        {
            object ham = null;
            try { ham = new DesktopWallpaper(); sonuc = f((IDesktopWallpaper)ham); }
            catch (Exception e) { hata = e; }
            finally { if (ham != null) Marshal.ReleaseComObject(ham); }
        };
        // On an STA thread the step runs directly. Otherwise it runs on a new background STA
        // thread.
        if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA) adim();
        else
        {
            var t = new Thread(() => adim());
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
            // If the worker does not finish within 10 seconds, a TimeoutException reaches the
            // caller; the worker's late result is dropped.
            if (!t.Join(10000)) throw new TimeoutException();
        }
        if (hata != null) throw hata;
        return sonuc;
    }

    public class Bilgi
    {
        public string Kimlik;        // IDesktopWallpaper ekran yolu ya da Screen.DeviceName
        public string Ad;            // EDID'den, yoksa "Ekran n"
        public string Cihaz;         // Screen.DeviceName: "\\.\DISPLAY1"
        public Rectangle Alan;
        public bool Ana;
        public int No;               // Cihaz adındaki sayı
    }

    public static List<Bilgi> Liste()
    {
        var ekranlar = Screen.AllScreens;
        var sonuc = new List<Bilgi>();
        try
        {
            // The worker fills its own list, so one that times out never touches the caller's.
            sonuc = Calistir(w =>
            {
                var l = new List<Bilgi>();
                uint n = w.GetMonitorDevicePathCount();
                for (uint i = 0; i < n; i++)
                {
                    string id; DuvarMotoru.DIK r;
                    // A device path that cannot be read is skipped, and the remaining monitors are
                    // still listed.
                    try
                    {
                        id = w.GetMonitorDevicePathAt(i);
                        r = w.GetMonitorRECT(id);
                    }
                    catch { continue; }
                    // Only monitors with a positive width and height are listed.
                    if (r.R - r.L > 0 && r.B - r.T > 0)
                        l.Add(new Bilgi { Kimlik = id, Alan = new Rectangle(r.L, r.T, r.R - r.L, r.B - r.T) });
                }
                return l;
            });
        }
        catch { }
        // COM yoksa .NET'in ekran listesi kullanılır
        if (sonuc.Count == 0)
            foreach (var e in ekranlar)
                sonuc.Add(new Bilgi { Kimlik = e.DeviceName, Alan = e.Bounds });
        // Her kayıt en çok kesiştiği Screen ile eşlenir: cihaz adı, ana ekran ve numara oradan
        foreach (var m in sonuc)
        {
            // The overlap area is computed as long so large bounds cannot overflow int.
            var s = ekranlar.OrderByDescending(x =>
            {
                var k = Rectangle.Intersect(x.Bounds, m.Alan);
                return (long)k.Width * k.Height;
            }).First();
            m.Cihaz = s.DeviceName;
            m.Ana = s.Primary;
            int no;
            // For example, "\\.\DISPLAY2" gives 2, and a name with no digits gives 0.
            m.No = int.TryParse(new string(s.DeviceName.Where(char.IsDigit).ToArray()), out no) ? no : 0;
            m.Ad = EdidAdi(m.Kimlik) ?? "Ekran " + m.No;
        }
        // The list is ordered left to right, then top to bottom, whatever order the enumeration
        // used.
        return sonuc.OrderBy(b => b.Alan.X).ThenBy(b => b.Alan.Y).ToList();
    }

    public static string Resim(string kimlik)
    {
        try { return Calistir(w => w.GetWallpaper(kimlik)); } catch { return null; }
    }

    // Duvar kâğıdı konumu; okunamazsa -1
    public static int Konum()
    {
        try { return Calistir(w => w.GetPosition()); } catch { return -1; }
    }
    public static void KonumKoy(int k)
    {
        try { Calistir(w => { w.SetPosition(k); return 0; }); } catch { }
    }

    // kimlik "*" ise tüm ekranlara; COM yoksa tüm masaüstüne eski yoldan
    public static void ResimKoy(string kimlik, string yol, bool doldur)
    {
        // When COM fails, only the "*" case falls back to the legacy call. A single-monitor
        // assignment is then not applied.
        try
        {
            Calistir(w =>
            {
                // The position applies to the whole desktop and is set once, before any image.
                if (doldur) w.SetPosition(4); // kaplama
                if (kimlik == "*")
                {
                    uint n = w.GetMonitorDevicePathCount();
                    // Each monitor is set separately, so one failing does not stop the others.
                    for (uint i = 0; i < n; i++)
                        try { w.SetWallpaper(w.GetMonitorDevicePathAt(i), yol); } catch { }
                }
                else w.SetWallpaper(kimlik, yol);
                return 0;
            });
        }
        catch { if (kimlik == "*") DuvarAyar_Eski.ResimKoy(yol); }
    }

    // EDID'de 0xFC etiketli ekran adı (13 bayt, 0x0A ile biter). Bulunamazsa null
    static string EdidAdi(string kimlik)
    {
        try
        {
            // The second and third '#'-separated parts of the device path name the registry key
            // under Enum\DISPLAY.
            var p = (kimlik ?? "").Split('#');
            if (p.Length < 3) return null;
            using (var k = Registry.LocalMachine.OpenSubKey(
                "SYSTEM\\CurrentControlSet\\Enum\\DISPLAY\\" + p[1] + "\\" + p[2] + "\\Device Parameters"))
            {
                var e = k == null ? null : k.GetValue("EDID") as byte[];
                // 128 bytes cover the last descriptor, which ends at 108 + 18 = 126.
                if (e == null || e.Length < 128) return null;
                // 54'ten başlayan 18 baytlık 4 tanımlayıcı; 0xFC etiketlisi ekran adı
                for (int o = 54; o <= 108; o += 18)
                {
                    // Offsets are 54, 72, 90 and 108. A descriptor holds the name when it starts
                    // with two zero bytes and has tag 0xFC at its fourth byte.
                    if (e[o] == 0 && e[o + 1] == 0 && e[o + 3] == 0xFC)
                    {
                        // The name text starts five bytes into the descriptor and is cut at the
                        // first newline.
                        var s = Encoding.ASCII.GetString(e, o + 5, 13).Split('\n')[0].Trim();
                        return s == "" ? null : s;
                    }
                }
            }
        }
        catch { }
        return null;
    }
}

// COM olmayan sistemlerde tüm masaüstüne SystemParametersInfo ile kaplama olarak atar
internal static class DuvarAyar_Eski
{
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    static extern bool SystemParametersInfo(int a, int b, string c, int d);

    public static void ResimKoy(string yol)
    {
        try
        {
            // The registry values are written before the system call so it applies them. If
            // writing them fails, the call still runs. "10" is the style StilKonum maps to 4.
            Registry.SetValue(
                @"HKEY_CURRENT_USER\Control Panel\Desktop", "WallpaperStyle", "10");
            Registry.SetValue(
                @"HKEY_CURRENT_USER\Control Panel\Desktop", "TileWallpaper", "0");
        }
        catch { }
        SystemParametersInfo(0x14, 0, yol, 3);
    }
}
