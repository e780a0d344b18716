using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// Hesap ve Veri, çalışan site stand-in'ine ($QUARANIX_SITE, verisi $QUARANIX_SITE_VERI) karşı.
public class SiteTests
{
    static string SiteAyarlari { get { return Path.Combine(Environment.GetEnvironmentVariable("QUARANIX_SITE_VERI"), "ayarlar.json"); } }

    // Tarayıcıyla giriş (stand-in: giriş bağlantısını açmak ayarlar.json'daki hesabı sokar).
    static void GirisYap()
    {
        Assert.Null(Hesap.Giris(m => { }));
        Assert.True(Hesap.Girisli);
    }

    [Fact]
    public void Giris_OturumAlirVeDogrulaIleYenidenAcilistaSurer()
    {
        try
        {
            GirisYap();
            Assert.Equal("deneme", Hesap.Ad);
            Assert.Equal(200, Hesap.Dogrula());
            Assert.Equal("Beta", Hesap.RolAdi);
            // Bir sonraki açılış: oturum hesap.dat'tan (DPAPI) geri okunur.
            Hesap.Token = null;
            Hesap.Yukle();
            Assert.True(Hesap.Girisli);
            Assert.Equal(200, Hesap.Dogrula());
        }
        finally { Hesap.Cikis(); }
    }

    [Fact]
    public void ErkenErisimListesindeOlmayanHesap_OturumuDusurulurVeGiremez()
    {
        string eski = File.ReadAllText(SiteAyarlari);
        try
        {
            GirisYap();
            File.WriteAllText(SiteAyarlari, eski.Replace("\"erken_erisim\": [\"100000000000000001\"]", "\"erken_erisim\": []"));
            // Sayfa değişince katalog oturumla yenilenir; geçmeyen oturuma 401 (AnaPencere perdeyi açar)
            string hata;
            Veri.SitedenYenile(out hata);
            Assert.Contains("(401)", hata);
            Assert.Equal(401, Hesap.Dogrula());
            Assert.False(Hesap.Girisli);
            Assert.Equal(Hesap.ErkenErisimMesaji, Hesap.Giris(m => { }));
            Assert.False(Hesap.Girisli);
        }
        finally { File.WriteAllText(SiteAyarlari, eski); Hesap.Cikis(); }
    }

    [Fact]
    public void Yedekle_SonraYedekAlAyniSecimleriDondurur()
    {
        try
        {
            GirisYap();
            var acik = new Dictionary<string, object> { { "fps_sayaci", true }, { "gece_mavisi", false } };
            var y = new Dictionary<string, object> { { "surum", 1 }, { "fivem", new Dictionary<string, object> { { "acik", acik } } } };
            Assert.Null(Hesap.Yedekle(y, true));
            Assert.NotEqual("", Hesap.SonYedek);
            Dictionary<string, object> geri;
            Assert.Null(Hesap.YedekAl(out geri));
            Assert.Equal(acik, Veri.Alt(Veri.Alt(geri, "fivem"), "acik"));
            Assert.NotEqual("", Veri.S(geri, "sunucuTarihi"));
        }
        finally { Hesap.Cikis(); }
        Dictionary<string, object> yok;
        Assert.Equal("Giriş yapılmadı.", Hesap.YedekAl(out yok));
    }

    [Fact]
    public void SitedenYenile_KataloguDoldurur()
    {
        // Önbellekteki katalog ve pack listesi test boyunca kenara alınır, sonra geri konur.
        Directory.CreateDirectory(Yol.Onbellek);
        string[] dosyalar = { Path.Combine(Yol.Onbellek, "katalog.json"), Path.Combine(Yol.Onbellek, "packler.json") };
        byte[][] eski = dosyalar.Select(d => File.Exists(d) ? File.ReadAllBytes(d) : null).ToArray();
        try
        {
            foreach (string d in dosyalar) File.Delete(d);
            string hata;
            Assert.True(Veri.SitedenYenile(out hata));
            Assert.Null(hata);
            Veri.KatalogYukle();
            Assert.Contains(Veri.Eklentiler, o => o.Id == "fps_sayaci");
            Assert.Contains(Veri.Temalar, o => o.Id == "gece_mavisi");
            Assert.False(Veri.SitedenYenile(out hata));   // değişmeyen katalog yeniden yazılmaz
        }
        finally
        {
            for (int i = 0; i < dosyalar.Length; i++)
                if (eski[i] != null) File.WriteAllBytes(dosyalar[i], eski[i]); else File.Delete(dosyalar[i]);
            Veri.KatalogYukle();
        }
    }
}
