using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

// Windows DLL'lerine giden işler (stubs/win32): kernel32 QuaraNix.exe.config'teki dllmap ile bulunur.
public class Win32Tests
{
    [Fact]
    public void TamYedekIkinciKezDegismeyeniPaylasir()
    {
        string eski = Yol.FiveMApp, kok = Path.Combine(Path.GetTempPath(), "qn-yedek-" + Path.GetRandomFileName());
        string app = Path.Combine(kok, "FiveM.app"), a = Path.Combine(app, "mods", "a.rpf"), b = Path.Combine(app, "plugins", "b.asi");
        var yeni = new string[0];
        var once = TamYedek.Liste().Select(k => k.Id).ToList();
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(a));
            Directory.CreateDirectory(Path.GetDirectoryName(b));
            File.WriteAllText(Path.Combine(kok, "FiveM.exe"), "");
            File.WriteAllText(a, "aynı kalır");
            File.WriteAllText(b, "değişir");
            // Mono yazma zamanını mikrosaniyeye kadar koyar: kaynaklar tam saniyede, kopyanın zamanı tutsun.
            foreach (var f in new[] { a, b }) File.SetLastWriteTimeUtc(f, new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            Yol.FiveMApp = app;
            Assert.Null(TamYedek.Al("elle", _ => { }));
            File.WriteAllText(b, "değişti, boyu da");
            Assert.Null(TamYedek.Al("elle", _ => { }));
            yeni = TamYedek.Liste().Select(k => k.Id).Except(once).OrderBy(id => id, StringComparer.Ordinal).ToArray();
            Assert.Equal(2, yeni.Length);
            Func<string, string, string> yol = (id, g) => Path.Combine(Yol.Cf, "tam-yedek", id, "dosyalar", g);
            // Sabit bağlı dosyaya ikinci yedekten yazılan ilkinde de görünür; değişen dosya yeni kopyadır.
            File.AppendAllText(yol(yeni[1], @"mods\a.rpf"), "+");
            Assert.Equal("aynı kalır+", File.ReadAllText(yol(yeni[0], @"mods\a.rpf")));
            Assert.Equal("değişir", File.ReadAllText(yol(yeni[0], @"plugins\b.asi")));
            Assert.Equal("değişti, boyu da", File.ReadAllText(yol(yeni[1], @"plugins\b.asi")));
            // Beş yedek varken en eskisine dönülür: dönmeden önceki yedek fazlayı silerken dönülen yedek kalır.
            while (TamYedek.Liste().Count(k => !k.Ilk) < 5) Assert.Null(TamYedek.Al("elle", _ => { }));
            string bilgi = Path.Combine(Yol.Cf, "tam-yedek", yeni[0], "bilgi.json");
            File.WriteAllText(bilgi, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(bilgi), "\"tarih\":\"[^\"]*\"", "\"tarih\":\"2000-01-01T00:00:00\""));
            Assert.Null(TamYedek.GeriYukle(yeni[0], _ => { }));
            Assert.Equal("değişir", File.ReadAllText(b));
            Assert.True(File.Exists(bilgi));
        }
        finally
        {
            foreach (var id in TamYedek.Liste().Select(k => k.Id).Except(once)) TamYedek.Sil(id);
            Yol.FiveMApp = eski;
            Directory.Delete(kok, true);
        }
    }

    [Fact]
    public void MasaEkraniResmiDuvarKagidiYapar()
    {
        const string masaustu = @"HKEY_CURRENT_USER\Control Panel\Desktop";
        object stil = Registry.GetValue(masaustu, "WallpaperStyle", null), doseme = Registry.GetValue(masaustu, "TileWallpaper", null);
        string kok = Path.Combine(Path.GetTempPath(), "qn-duvar-" + Path.GetRandomFileName()), resim = Path.Combine(kok, "gün batımı.png");
        string kayit = Path.Combine(kok, "duvar.txt"), eskiKayit = Environment.GetEnvironmentVariable("QUARANIX_DUVAR_KAGIDI");
        try
        {
            Directory.CreateDirectory(kok);
            using (var bmp = new Bitmap(32, 18)) bmp.Save(resim, ImageFormat.Png);
            Environment.SetEnvironmentVariable("QUARANIX_DUVAR_KAGIDI", kayit);
            MasaEkrani.ResimKoy("*", resim, true);
            Assert.Equal(resim + "\n", File.ReadAllText(kayit));
        }
        finally
        {
            Environment.SetEnvironmentVariable("QUARANIX_DUVAR_KAGIDI", eskiKayit);
            Action<string, object> geri = (ad, v) =>
            {
                if (v != null) Registry.SetValue(masaustu, ad, v);
                else using (var k = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true)) if (k != null) k.DeleteValue(ad, false);
            };
            geri("WallpaperStyle", stil);
            geri("TileWallpaper", doseme);
            Directory.Delete(kok, true);
        }
    }
}
