using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

// Programın kullandığı klasör ve dosyalar. QuaranixF'in bütün dosyaları Cf altında durur; Kurulum.Kaldir
// "packler" dışında hepsini siler.
static class Yol
{
    public static readonly string Cf = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuaraNix");

    // Deneme derlemesinde duvar motoru ayrı bir kilit kullanır.
    public static bool Deneme;

    static string fiveMApp;
    static string FiveMDosyasi { get { return Path.Combine(Cf, "fivem.txt"); } }

    // Kullanıcının seçtiği FiveM.app; seçilmemişse FiveM'in varsayılan yeri.
    public static string FiveMApp
    {
        get
        {
            if (fiveMApp == null)
            {
                try { if (File.Exists(FiveMDosyasi)) fiveMApp = File.ReadAllText(FiveMDosyasi).Trim(); } catch { }
                if (string.IsNullOrEmpty(fiveMApp))
                    fiveMApp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FiveM", "FiveM.app");
            }
            return fiveMApp;
        }
        set
        {
            fiveMApp = value;
            Directory.CreateDirectory(Cf);
            File.WriteAllText(FiveMDosyasi + ".yeni", value);
            if (File.Exists(FiveMDosyasi)) File.Delete(FiveMDosyasi);
            File.Move(FiveMDosyasi + ".yeni", FiveMDosyasi);
        }
    }

    public static string FiveMExe { get { return Path.Combine(Path.GetDirectoryName(FiveMApp), "FiveM.exe"); } }
    public static string UiZip { get { return Path.Combine(FiveMApp, "citizen", "ui.zip"); } }
    public static string FivemCfg { get { return KomutMotoru.CfgYolu; } }

    // Klasör var ve yanında FiveM.exe duruyorsa geçerli.
    public static bool FiveMGecerli(string app)
    {
        return !string.IsNullOrEmpty(app) && Directory.Exists(app) && File.Exists(Path.Combine(Path.GetDirectoryName(app), "FiveM.exe"));
    }

    // İçinde FiveM.exe ve FiveM.app olan klasörü kaydeder. Başarıda null, yoksa kullanıcıya gösterilecek mesaj.
    public static string FiveMAyarla(string klasor)
    {
        if (string.IsNullOrEmpty(klasor) || !Directory.Exists(klasor)) return "Klasör bulunamadı.";
        string app = Path.Combine(klasor, "FiveM.app");
        if (!FiveMGecerli(app)) return "Bu klasörde FiveM.exe ve FiveM.app yok. FiveM'in kurulu olduğu klasörü seç.";
        try { FiveMApp = app; } catch (Exception e) { return "Seçim kaydedilemedi: " + e.Message; }
        return null;
    }

    // QuaranixF
    public static string Yama { get { return Path.Combine(Cf, "quaranix"); } }
    public static string Yardimci { get { return Path.Combine(Cf, "yardimci"); } }
    public static string Indirilen { get { return Path.Combine(Cf, "indirilen"); } }
    public static string Kurulum { get { return Path.Combine(Cf, "kurulum.js"); } }
    public static string Ayarlar { get { return Path.Combine(Cf, "ayarlar.json"); } }
    public static string Uyum { get { return Path.Combine(Cf, "uyum.json"); } }
    public static string Baslatici { get { return Path.Combine(Cf, "QuaranixF.vbs"); } }
    public static string MasaustuKisayol { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "QuaranixF.lnk"); } }
    public static string BaslatKisayol { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "QuaranixF.lnk"); } }
    // Eski sürümlerden kalanlar; kurulum siler.
    public static string EskiAcilis { get { return Path.Combine(Cf, "acilis.vbs"); } }
    public static string EskiMenu { get { return Path.Combine(Cf, "menu"); } }
    public static string Derleme { get { return Path.Combine(Cf, "derleme"); } }
    public static string Yedek { get { return Path.Combine(Cf, "ui-yedek", "ui.zip"); } }

    public static string Onbellek { get { return Path.Combine(Cf, "onbellek"); } }
}

static class RectEk
{
    public static Rectangle Inflate(Rectangle r, int n) { r.Inflate(n, n); return r; }
}

static class KlasorSecici
{
    // Seçilen klasör; vazgeçilirse null.
    public static string Sec(IWin32Window sahip, string baslik)
    {
        using (var d = new FolderBrowserDialog { Description = baslik, ShowNewFolderButton = false })
            return d.ShowDialog(sahip) == DialogResult.OK ? d.SelectedPath : null;
    }
}
