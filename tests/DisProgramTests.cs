/*
 * Exercises the installs that write into external programs' folders. A pack and a client mod are
 * downloaded from the site data folder named by QUARANIX_SITE_VERI, Discord plugin and theme
 * toggles are written to its settings, font CSS is generated, and the Kurulum package is
 * installed. Tests compare installed bytes with the site copy through SiteDosyasi and undo their
 * changes in finally. Discord processes started during a test are found by start time and killed
 * by DiscordKapat.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// Dış programların stand-in'leri (stubs/kur.sh serer) üzerinde: sitedeki pack'in FiveM'e kurulup
// kaldırılması ve QuaraNix Discord'un Discord'a kurulması, site stand-in'inden indirerek.
public class DisProgramTests
{
    static string SiteDosyasi(string goreli)
    {
        // Maps a site-relative path to its file under the veri folder of the site data directory.
        return Path.Combine(Environment.GetEnvironmentVariable("QUARANIX_SITE_VERI"), "veri", goreli);
    }

    [Fact]
    public void SitePacki_IndirilipKurulurKaldirilincaFiveMEskiHalineDoner()
    {
        string app = Yol.FiveMApp, rpf = Path.Combine(app, "mods", "gunbatimi.rpf");
        Assert.True(Yol.FiveMGecerli(app));
        try
        {
            // Kur and Kaldir return null on success. The progress callback is ignored.
            Assert.Null(PackMotoru.Kur("pack_gunbatimi", _ => { }));
            Assert.Equal("pack_gunbatimi", PackMotoru.KuruluId);
            // The installed rpf must be byte-identical to the site's copy.
            Assert.Equal(File.ReadAllBytes(SiteDosyasi("fivem/packler/pack_gunbatimi/mods/gunbatimi.rpf")), File.ReadAllBytes(rpf));
            Assert.True(File.Exists(Path.Combine(app, "citizen", "common", "data", "timecycle", "gunbatimi_mods.xml")));

            Assert.Null(PackMotoru.Kaldir(_ => { }));
            Assert.Null(PackMotoru.KuruluId);
            Assert.False(File.Exists(rpf));
            Assert.False(File.Exists(Path.Combine(app, "citizen", "common", "data", "timecycle", "gunbatimi_mods.xml")));
            // Kopyası bilgisayarda kalır; tekrar kurarken indirilmez.
            Assert.True(PackMotoru.Kayitli("pack_gunbatimi"));
        }
        finally { PackMotoru.Kaldir(_ => { }); PackMotoru.DepoSil("pack_gunbatimi"); }
    }

    [Fact]
    public void DiscordModu_SitedenIndirilipDiscordaBaglanir()
    {
        string kaynak = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Discord", "app-1.0.9170", "resources");
        // Set one second back, so a process started at this very moment still counts as the test's
        // own.
        DateTime bas = DateTime.Now.AddSeconds(-1);
        try
        {
            Assert.Null(VencordY.Kur(_ => { }));
            Assert.True(VencordY.Kurulu);
            // Discord'un app.asar'ı sitedeki yükleyiciyi taşır; asıl app _app.asar olarak yanında durur.
            Assert.Contains(File.ReadAllText(SiteDosyasi("discord/istemci/yukleyici.js")).Trim(), File.ReadAllText(Path.Combine(kaynak, "app.asar")));
            Assert.Contains("Stand-in: Discord", File.ReadAllText(Path.Combine(kaynak, "_app.asar")));
            // Update.exe Discord'u arkada açar.
            Assert.True(SpinWait.SpinUntil(() => VencordY.DiscordAcik, 5000));
        }
        finally { DiscordKapat(bas); }
    }

    static void DiscordKapat(DateTime bas)
    {
        // Kills only processes started at or after bas, leaving earlier ones running. Errors from
        // processes that exit in the meantime are ignored.
        foreach (Process p in Process.GetProcessesByName("Discord").Where(p => p.StartTime >= bas))
            try { p.Kill(); p.WaitForExit(5000); } catch { }
    }

    // Discord eklenti ve temaları (Discord kapalıyken): eklenti settings.json'a, site teması indirilip enabledThemes'e.
    [Fact]
    public void DiscordEklentiVeSiteTemasi_AyaraYazilirTemaIner()
    {
        DateTime bas = DateTime.Now.AddSeconds(-1);
        string ayar = Path.Combine(VencordY.Klasor, "settings", "settings.json"), tema = "quaranix-mor_gece.theme.css";
        KatalogTests.SitedenYukle();
        // Kur, Discord'u arkada açar; kapanınca değişiklikler hemen dosyaya yazılır.
        if (!VencordY.Kurulu) { Assert.Null(VencordY.Kur(_ => { })); SpinWait.SpinUntil(() => VencordY.DiscordAcik, 5000); }
        DiscordKapat(bas);
        Assert.False(VencordY.DiscordAcik);
        try
        {
            // The settings file is read right after these calls, so each toggle must already be
            // saved when Degistir returns.
            Veri.Degistir("dc:BetterFolders", true);
            Veri.Degistir("dcs:mor_gece", true);
            var s = Veri.Json(File.ReadAllText(ayar));
            Assert.Equal(true, Veri.Alt(Veri.Alt(s, "plugins"), "BetterFolders")["enabled"]);
            // The site theme mor_gece is expected under the file name quaranix-mor_gece.theme.css
            // in enabledThemes.
            Assert.Contains(tema, Veri.Dizgiler(s, "enabledThemes"));
            Assert.Equal(File.ReadAllBytes(SiteDosyasi("discord/temalar/mor_gece.css")), File.ReadAllBytes(Path.Combine(VencordY.TemaKlasoru, tema)));
        }
        finally { Veri.Degistir("dc:BetterFolders", false); Veri.Degistir("dcs:mor_gece", false); }
    }

    // Fontlar: bilgisayardaki font ana font, sitedeki web fontu mesaj fontu; CSS @import'u yalnız en başta tanır.
    [Fact]
    public void YaziFontu_YerelVeWebFontuTemaDosyasinaYazilir()
    {
        KatalogTests.SitedenYukle();
        string ttf = Path.Combine(Path.GetTempPath(), "Deneme Font.ttf"), ad = null;
        // The font file holds only four bytes; the test checks copying and CSS output, not the
        // font's content.
        File.WriteAllBytes(ttf, new byte[] { 0, 1, 0, 0 });
        try
        {
            // YerelFontEkle returns the name the font is stored under in Cf\fontlar, which finally
            // deletes.
            ad = YaziTemasi.YerelFontEkle(ttf);
            // The first argument marks the main font as local by its prefix, and the third picks
            // the web font. The middle argument is left empty.
            YaziTemasi.Ayarla("yerel:" + ad, "", "inter");
            string css = File.ReadAllText(Path.Combine(VencordY.TemaKlasoru, YaziTemasi.Dosya));
            // The @import has to be the very first text, hence StartsWith rather than Contains.
            Assert.StartsWith("@import url(\"https://fonts.googleapis.com/css2?family=Inter", css);
            // "Deneme Font.ttf" becomes the family "CF Yerel Deneme Font": a fixed prefix plus the
            // file name without its extension.
            Assert.Contains("@font-face { font-family: \"CF Yerel Deneme Font\"", css);
            Assert.True(VencordY.TemaAcik(YaziTemasi.Dosya));
        }
        finally
        {
            // Empty choices reset the font theme.
            YaziTemasi.Ayarla("", "", "");
            File.Delete(ttf);
            if (ad != null) File.Delete(Path.Combine(Yol.Cf, "fontlar", ad));
        }
    }

    // QuaranixF: Kur siteden paketi Cf'ye serer (Mono'da WScript.Shell COM'u yok: kısayol adımında durur); Kaldır siler.
    [Fact]
    public void QuaranixF_KurPaketiSererKaldirSiler()
    {
        string not;
        // Exceptions are swallowed because Kur stops at the shortcut step. The files laid down
        // before that step are still checked.
        try { Kurulum.Kur(false, out not); } catch (Exception) { }
        try
        {
            Assert.Equal(File.ReadAllBytes(SiteDosyasi("fivem/paket/quaranix/yamalar.json")), File.ReadAllBytes(Path.Combine(Yol.Yama, "yamalar.json")));
            Assert.Equal(File.ReadAllBytes(SiteDosyasi("fivem/paket/yardimci/yardimci.js")), File.ReadAllBytes(Path.Combine(Yol.Yardimci, "yardimci.js")));
            Assert.StartsWith("window.CF_KURULUM = ", File.ReadAllText(Yol.Kurulum));
            Assert.Contains("yardimci.js", File.ReadAllText(Yol.Baslatici));
            Assert.True(Kurulum.Kurulu);
        }
        finally { Kurulum.Kaldir(); }
        // Kaldir runs even when an install check fails. These removal checks run only when the try
        // block passed.
        Assert.False(Kurulum.Kurulu);
        Assert.False(Directory.Exists(Yol.Yama) || Directory.Exists(Yol.Yardimci) || File.Exists(Yol.Kurulum) || File.Exists(Yol.Baslatici));
    }
}
