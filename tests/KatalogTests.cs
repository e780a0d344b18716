using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

public class KatalogTests
{
    // Gerçek Cf altındaki bir dosyayı test süresince değiştirir, sonra eski hâline koyar.
    static void Dosyayla(string yol, Action is_)
    {
        byte[] eski = File.Exists(yol) ? File.ReadAllBytes(yol) : null;
        try { is_(); }
        finally
        {
            if (eski != null) File.WriteAllBytes(yol, eski);
            else if (File.Exists(yol)) File.Delete(yol);
        }
    }

    const string Katalog = @"{""uygulamalar"":{
      ""fivem"":{""surum"":""1.2"",
        ""eklentiler"":[{""id"":""kt_menu"",""ad"":""Hızlı Menü"",""kisa"":""k"",""tur"":""eklenti"",""gerektirir"":[""kt_temel""],""yenile"":true}],
        ""temalar"":[{""id"":""kt_gece"",""ad"":""Gece"",""tur"":""css"",""renkler"":[""#102030""]}],
        ""komut_kategorileri"":[[""grafik"",""Grafik"",""Görüntü ayarları""]],
        ""komutlar"":[
          {""id"":""fps"",""kategori"":""grafik"",""ad"":""FPS"",""sablon"":""cl_drawfps {deger}"",""acik"":true,
           ""alanlar"":[{""ad"":""deger"",""tur"":""sayi"",""etiket"":""Değer"",""varsayilan"":""1"",""min"":0,""max"":2.5,""adim"":0.5}]},
          {""id"":""bozuk"",""kategori"":""grafik"",""ad"":""B"",""sablon"":""a\nb""}],
        ""packler"":[{""id"":""pack_kt_kar"",""ad"":""Kar"",""dosyalar"":[{""yol"":""mods/a.rpf"",""boy"":2048,""sha256"":""x""}],
          ""medya"":[{""adres"":""/veri/fivem/packler/pack_kt_kar/kapak.jpg"",""sha256"":""aa""},
                     {""adres"":""/veri/fivem/packler/pack_kt_kar/video.jpg"",""sha256"":""bb"",""video"":true,""fps"":30,""kare_gen"":320,""kare_yuk"":180,""kare_sayisi"":12},
                     {""sha256"":""cc""}]}]},
      ""discord"":{""temalar"":[{""id"":""dcs:kt_mor"",""ad"":""Mor"",""tur"":""css"",""dosya"":""mor.css"",""seffaf"":true}]}}}";

    [Fact]
    public void KatalogYukle_SiteninKatalogundanOgeVeKomutKurar()
    {
        string yol = Path.Combine(Yol.Onbellek, "katalog.json");
        Directory.CreateDirectory(Yol.Onbellek);
        Dosyayla(yol, () =>
        {
            File.WriteAllText(yol, Katalog);
            Veri.KatalogYukle();

            KatalogOge e = Assert.Single(Veri.Eklentiler);
            Assert.Equal(new[] { "kt_temel" }, e.Gerektirir);
            Assert.True(e.Yenile);
            Assert.Empty(e.Etiketler);
            Assert.False(e.Tema || e.Discord || e.Windows);
            Assert.True(Veri.Temalar[0].Tema);
            Assert.Equal(R.Hex("#102030"), Veri.Temalar[0].Renkler[0]);

            // Çok satırlı şablon atlanır; alan sayıları okunur.
            FiveMKomut k = Assert.Single(Veri.Komutlar);
            Assert.True(k.SadeceAcik);
            Assert.Equal(2.5, k.Alanlar[0].Max);
            Assert.Equal(0.5, k.Alanlar[0].Adim);
            Assert.Equal("Grafik", Veri.KomutKategorileri[0][1]);

            KatalogOge p = Veri.Packler.Single(o => o.Id == "pack_kt_kar");
            Assert.True(p.Pack && p.Tema && p.Mods);
            Assert.Equal(2048, p.Boy);
            Assert.Equal(2, p.Medya.Count);           // adressiz girdi atılır
            Assert.Same(p.Medya[0], p.Kapak);
            Assert.Same(p.Medya[1], p.Video);
            Assert.Equal(30, p.Video.Fps);

            KatalogOge d = Assert.Single(Veri.DiscordTemalar);
            Assert.True(d.Discord && d.Tema && d.Seffaf);
        });
        Veri.KatalogYukle();
    }

    [Fact]
    public void PackMedya_KareAlaniKareleriGezerVeBasaDoner()
    {
        PackMedya m = PackMedya.Oku(new Dictionary<string, object> {
            { "adres", "/v.jpg" }, { "sha256", "s" }, { "video", true }, { "fps", 30 },
            { "kare_gen", 100 }, { "kare_yuk", 50 }, { "kare_sayisi", 3 } });
        Assert.Equal(new Rectangle(0, 0, 100, 50), m.KareAlani(0));
        Assert.Equal(new Rectangle(200, 0, 100, 50), m.KareAlani(2));
        Assert.Equal(m.KareAlani(0), m.KareAlani(3));
    }

    [Fact]
    public void PackMedya_OkuDuraganResmiSecerBozukGirdiyiAtar()
    {
        // Kapaksız videonun durağan resmi sheet'in kendisidir (Kutu ilk kareyi çizer).
        PackMedya v = PackMedya.Oku(new Dictionary<string, object> {
            { "adres", "/v.jpg" }, { "sha256", "s" }, { "video", true }, { "kare_gen", 10 }, { "kare_yuk", 10 }, { "kare_sayisi", 2 } });
        Assert.Equal("/v.jpg", v.ResimAdres);
        Assert.Equal("s", v.ResimSha);
        Assert.Equal("", v.KapakAdres);
        PackMedya k = PackMedya.Oku(new Dictionary<string, object> {
            { "adres", "/v.jpg" }, { "video", true }, { "kapak", "/k.jpg" }, { "kapak_sha256", "ks" }, { "kare_gen", 10 }, { "kare_yuk", 10 }, { "kare_sayisi", 2 } });
        Assert.Equal("/k.jpg", k.ResimAdres);
        Assert.Equal("ks", k.ResimSha);
        PackMedya r = PackMedya.Oku(new Dictionary<string, object> { { "adres", "/r.jpg" }, { "sha256", "r" } });
        Assert.False(r.VideoMu);
        Assert.Equal("/r.jpg", r.ResimAdres);
        // Kare bilgisi olmayan video kullanılamaz.
        Assert.Null(PackMedya.Oku(new Dictionary<string, object> { { "adres", "/v.jpg" }, { "video", true } }));
    }

    [Fact]
    public void KutuIzgara_SuzEslesenleriVeSuzgecleAcikOlanlariBirakir()
    {
        Dosyayla(Yol.Ayarlar, () =>
        {
            Veri.Degistir("kt_b", true);
            var izgara = new KutuIzgara(new[] {
                new KatalogOge { Id = "kt_a", Ad = "Neon Şehir" },
                new KatalogOge { Id = "kt_b", Ad = "Gece", Kisa = "neon ışıklar" },
                new KatalogOge { Id = "kt_c", Ad = "Sis" } }, false);
            Func<string[]> gorunen = () =>
            {
                izgara.Yerlestir(1000);
                return izgara.Controls.OfType<Kutu>().Where(k => k.Visible).Select(k => k.O.Id).OrderBy(x => x).ToArray();
            };
            izgara.Suz("NEON", false);
            Assert.Equal(new[] { "kt_a", "kt_b" }, gorunen());
            izgara.Suz("neon", true);
            Assert.Equal(new[] { "kt_b" }, gorunen());
            izgara.Suz("", false);
            Assert.Equal(new[] { "kt_a", "kt_b", "kt_c" }, gorunen());
        });
        Veri.AyarYenile();
    }

    [Fact]
    public void PackFavori_DegistirAcarKapatirVeDosyadanGeriGelir()
    {
        string id = "pack_kt_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Action eski = PackFavori.Degisti;
        int sayac = 0;
        PackFavori.Degisti = () => sayac++;
        try
        {
            Dosyayla(Path.Combine(Yol.Cf, "favoriler.json"), () =>
            {
                PackFavori.Degistir(id);
                Assert.True(PackFavori.Var(id));
                Assert.Contains(id, PackFavori.Oku());
                PackFavori.Degistir(id);
                Assert.False(PackFavori.Var(id));
                Assert.DoesNotContain(id, PackFavori.Oku());
                Assert.Equal(2, sayac);
            });
        }
        finally { PackFavori.Degisti = eski; }
    }
}
