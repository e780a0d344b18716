using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web.Script.Serialization;
using PackCekirdek;
using Xunit;

// Pack motoru: plan, FiveM'e kurma/kaldırma ve --gta-yaz
public class PackTests : IDisposable
{
    readonly string kok = Path.Combine(Path.GetTempPath(), "i5pack_" + Guid.NewGuid().ToString("N").Substring(0, 8));
    readonly string app, gta, pack;

    public PackTests()
    {
        app = Path.Combine(kok, "FiveM", "FiveM.app");
        gta = Path.Combine(kok, "GTA");
        pack = Path.Combine(kok, "Pack");
        Yaz(Path.Combine(gta, "GTA5.exe"), "");
        Yaz(Path.Combine(gta, "x64", "audio", "sfx", "WEAPONS_PLAYER.rpf"), "orijinal ses");
        Yaz(Path.Combine(app, "CitizenFX.ini"), "[Game]\r\nIVPath=" + gta + "\r\n");
        Yaz(Path.Combine(app, "content_index.xml"), "<ContentIndex><ContentFile Name=\"citizen\\common\\data\\gameconfig.xml\" Size=\"3\" SHA1Hash=\"0a0b\" /></ContentIndex>");
        Yaz(Path.Combine(pack, "mods", "araba.rpf"), "rpf");
        Yaz(Path.Combine(pack, "citizen", "common", "data", "visualsettings.dat"), "gorsel");
        Yaz(Path.Combine(pack, "x64", "audio", "sfx", "WEAPONS_PLAYER.rpf"), "yeni ses");
    }

    public void Dispose()
    {
        Ayar.FiveMApp = null;
        try { Directory.Delete(kok, true); } catch { }
    }

    static void Yaz(string yol, string metin)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(yol));
        File.WriteAllText(yol, metin);
    }

    [Fact]
    public void PlanBilinenleriKurarGerisiniAtlar()
    {
        Yaz(Path.Combine(pack, "citizen", "common", "data", "gameconfig.xml"), "eski");
        Yaz(Path.Combine(pack, "citizen", "common", "data", "handling.meta"), "<x/>");
        Yaz(Path.Combine(pack, "yanlis", "w_extrasunny.xml"), "<x/>");
        Yaz(Path.Combine(pack, "bilinmeyen.xyz"), "?");
        Ayar.FiveMApp = app;
        var plan = Motor.Analiz(new[] { pack }, _ => { });
        try
        {
            Func<string, PlanDosyasi> d = ad => plan.Dosyalar.Single(x => x.Kaynak.EndsWith(ad));
            Assert.Equal(new[] { "fivem:citizen/common/data/timecycle/w_extrasunny.xml", "fivem:citizen/common/data/visualsettings.dat",
                "fivem:mods/araba.rpf", "gta:x64/audio/sfx/WEAPONS_PLAYER.rpf" }, plan.Kurulacaklar.Select(x => x.Hedef).OrderBy(h => h));
            Assert.Contains("Ses", plan.Icerik());
            Assert.Equal(Durum.Atlandi, d("gameconfig.xml").Durum);   // FiveM'in kendi dosyası
            Assert.Equal(Durum.Belirsiz, d("handling.meta").Durum);
            Assert.Equal(Durum.Atlandi, d("bilinmeyen.xyz").Durum);
        }
        finally { Motor.Temizle(plan); }
    }

    [Fact]
    public void KurKaldirOrijinaliGeriKoyar()
    {
        string fivemTxt = Path.Combine(Yol.Cf, "fivem.txt");
        bool txtVardi = File.Exists(fivemTxt);
        string eskiApp = Yol.FiveMApp, id = null;
        string ses = Path.Combine(gta, "x64", "audio", "sfx", "WEAPONS_PLAYER.rpf");
        try
        {
            Yol.FiveMApp = app;
            // Arşivden ekle: pack bir üst klasörüyle zip içinde
            string zip = pack + ".zip";
            ZipFile.CreateFromDirectory(pack, zip, CompressionLevel.Fastest, true);
            Assert.Null(PackMotoru.YerelEkle(new[] { zip }, "i5 deneme", _ => { }));
            id = PackMotoru.Yereller().Last(e => Veri.S(e, "ad") == "i5 deneme")["id"].ToString();
            Assert.Null(PackMotoru.Kur(id, _ => { }));
            Assert.True(File.Exists(Path.Combine(app, "mods", "araba.rpf")));
            Assert.Equal("gorsel", File.ReadAllText(Path.Combine(app, "citizen", "common", "data", "visualsettings.dat")));
            Assert.Equal("yeni ses", File.ReadAllText(ses));

            Assert.Null(PackMotoru.Kaldir(_ => { }));
            Assert.False(File.Exists(Path.Combine(app, "mods", "araba.rpf")));
            Assert.Equal("orijinal ses", File.ReadAllText(ses));
        }
        finally
        {
            if (id != null) PackMotoru.DepoSil(id);
            Yol.FiveMApp = eskiApp;
            if (!txtVardi) File.Delete(fivemTxt);
        }
    }

    [Fact]
    public void GtaYazPlaniYazarSonucBirakir()
    {
        string yeni = Path.Combine(pack, "x64", "audio", "sfx", "WEAPONS_PLAYER.rpf");
        string ses = Path.Combine(gta, "x64", "audio", "sfx", "WEAPONS_PLAYER.rpf");
        string plan = Path.Combine(kok, "gta_yaz.json");
        Func<string, string> calistir = hedef =>
        {
            File.WriteAllText(plan, new JavaScriptSerializer().Serialize(new Dictionary<string, object> {
                { "gta", gta }, { "islemler", new[] { new[] { yeni, hedef } } } }));
            PackMotoru.GtaYazYonetici(plan);
            return File.ReadAllText(plan + ".sonuc");
        };
        Assert.Equal("tamam", calistir(ses));
        Assert.Equal("yeni ses", File.ReadAllText(ses));
        // sfx dışına yazmaz
        Assert.StartsWith("hata: izin verilmeyen hedef", calistir(Path.Combine(gta, "GTA5.exe")));
        Assert.Equal("", File.ReadAllText(Path.Combine(gta, "GTA5.exe")));
    }
}
