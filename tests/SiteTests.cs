using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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
        try
        {
            KatalogTests.Dosyayla(SiteAyarlari, () =>
            {
                GirisYap();
                File.WriteAllText(SiteAyarlari, File.ReadAllText(SiteAyarlari).Replace("\"erken_erisim\": [\"100000000000000001\"]", "\"erken_erisim\": []"));
                // Sayfa değişince katalog oturumla yenilenir; geçmeyen oturuma 401 (AnaPencere perdeyi açar)
                string hata;
                Veri.SitedenYenile(out hata);
                Assert.Contains("(401)", hata);
                Assert.Equal(401, Hesap.Dogrula());
                Assert.False(Hesap.Girisli);
                Assert.Equal(Hesap.ErkenErisimMesaji, Hesap.Giris(m => { }));
                Assert.False(Hesap.Girisli);
            });
        }
        finally { Hesap.Cikis(); }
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
        string katalog = Path.Combine(Yol.Onbellek, "katalog.json"), packler = Path.Combine(Yol.Onbellek, "packler.json");
        try
        {
            KatalogTests.Dosyayla(katalog, () => KatalogTests.Dosyayla(packler, () =>
            {
                File.Delete(katalog); File.Delete(packler);
                string hata;
                Assert.True(Veri.SitedenYenile(out hata));
                Assert.Null(hata);
                Veri.KatalogYukle();
                Assert.Contains(Veri.Eklentiler, o => o.Id == "fps_sayaci");
                Assert.Contains(Veri.Temalar, o => o.Id == "gece_mavisi");
                Assert.False(Veri.SitedenYenile(out hata));   // değişmeyen katalog yeniden yazılmaz
            }));
        }
        finally { Veri.KatalogYukle(); }
    }

    // "Bize yaz": GeriBildirimPenceresi'nin Gönder'i siteye gider; pencerenin alt sınırı altındaki metin gitmez.
    [Fact]
    public void GeriBildirim_SiteyeUlasirKisaMetinReddedilir()
    {
        string kayit = Path.Combine(Environment.GetEnvironmentVariable("QUARANIX_SITE_VERI"), "durum", "geri-bildirim.txt");
        string metin = "Pack sayfası çok güzel " + Guid.NewGuid().ToString("N");
        Func<Form, string, object> alan = (f, ad) => f.GetType().GetField(ad, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
        try
        {
            GirisYap();
            using (var f = (Form)Activator.CreateInstance(typeof(GeriBildirimPenceresi), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { "oneri" }, null))
            {
                f.Show();
                var gonder = f.GetType().GetMethod("Gonder", BindingFlags.NonPublic | BindingFlags.Instance);
                var kutu = (TextBox)alan(f, "kutu");
                kutu.Text = " ab ";
                gonder.Invoke(f, null);
                Assert.Equal("Birkaç kelime yaz.", alan(f, "durum"));
                kutu.Text = metin;
                gonder.Invoke(f, null);
                for (int i = 0; i < 100 && !(bool)alan(f, "gonderildi"); i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
                Assert.True((bool)alan(f, "gonderildi"), (string)alan(f, "durum"));
            }
            Assert.Contains("[oneri] deneme (100000000000000001, sürüm " + Guncelleyici.BuSurum + "): " + metin, File.ReadAllText(kayit));
        }
        finally { Hesap.Cikis(); }
    }

    // Güncelleme: sitedeki derleme bu exe'den farklıysa indirilir ve yalnız sha256'sı tutan dosya kabul edilir.
    [Fact]
    public void Guncelleme_FarkliDerlemeIndirilirAyniDerlemeIndirilmez()
    {
        string yayin = Path.Combine(Environment.GetEnvironmentVariable("QUARANIX_SITE_VERI"), "indir", "QuaraNix.exe");
        string yeni = Application.ExecutablePath + ".yeni";
        byte[] derleme = System.Text.Encoding.UTF8.GetBytes("yeni derleme " + Guid.NewGuid());
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(yayin));
            File.WriteAllBytes(yayin, derleme);
            // Önceden kalmış, hash'i tutmayan indirme kullanılmaz; yenisi iner.
            File.WriteAllText(yeni, "yarım kalmış indirme");
            Assert.True(Guncelleyici.Denetle());
            Assert.Equal(yeni, Guncelleyici.Bekleyen);
            Assert.Equal(derleme, File.ReadAllBytes(yeni));

            // Aynı derleme: bir şey inmez.
            File.Delete(yeni);
            Guncelleyici.Bekleyen = null;
            File.Copy(Application.ExecutablePath, yayin, true);
            Assert.False(Guncelleyici.Denetle());
            Assert.False(File.Exists(yeni));
            Assert.Null(Guncelleyici.Bekleyen);
        }
        finally { File.Delete(yayin); File.Delete(yeni); Guncelleyici.Bekleyen = null; }
    }
}
