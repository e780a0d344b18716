/*
 * Tests catalog loading, grid filtering, pack favourites, FiveM toggles and command-card clicks
 * against the real Cf files. Dosyayla is shared with other test classes: it snapshots a file, runs
 * the body, then writes the snapshot back or deletes a file the body created. SitedenYukle
 * refreshes the cached catalog from the site and loads it as the program does at startup. Tests
 * that change settings or the catalog call AyarYenile or KatalogYukle afterwards so later tests
 * see the restored state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class KatalogTests
{
    // Gerçek Cf altındaki bir dosyayı test süresince değiştirir, sonra eski hâline koyar.
    internal static void Dosyayla(string yol, Action is_)
    {
        // A null snapshot means the file did not exist, so finally deletes whatever the body
        // wrote.
        byte[] eski = File.Exists(yol) ? File.ReadAllBytes(yol) : null;
        try { is_(); }
        finally
        {
            if (eski != null) File.WriteAllBytes(yol, eski);
            else if (File.Exists(yol)) File.Delete(yol);
        }
    }

    /// <summary>
    /// The edge cases checked below are: a command template containing a newline, a media entry
    /// without adres, and field limits of max 2.5 and step 0.5.
    /// </summary>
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
        // The catalog is read from the cache folder, so the test writes its JSON there.
        // CreateDirectory makes sure the folder exists first.
        string yol = Path.Combine(Yol.Onbellek, "katalog.json");
        Directory.CreateDirectory(Yol.Onbellek);
        Dosyayla(yol, () =>
        {
            File.WriteAllText(yol, Katalog);
            Veri.KatalogYukle();

            KatalogOge e = Assert.Single(Veri.Eklentiler);
            Assert.Equal(new[] { "kt_temel" }, e.Gerektirir);
            Assert.True(e.Yenile);
            // A missing etiketler gives an empty list; Assert.Empty would throw on null.
            Assert.Empty(e.Etiketler);
            Assert.False(e.Tema || e.Discord || e.Windows);
            Assert.True(Veri.Temalar[0].Tema);
            Assert.Equal(R.Hex("#102030"), Veri.Temalar[0].Renkler[0]);

            // Çok satırlı şablon atlanır; alan sayıları okunur.
            FiveMKomut k = Assert.Single(Veri.Komutlar);
            // "acik": true in the JSON shows up as SadeceAcik.
            Assert.True(k.SadeceAcik);
            Assert.Equal(2.5, k.Alanlar[0].Max);
            Assert.Equal(0.5, k.Alanlar[0].Adim);
            Assert.Equal("Grafik", Veri.KomutKategorileri[0][1]);

            KatalogOge p = Veri.Packler.Single(o => o.Id == "pack_kt_kar");
            // A pack entry is flagged as pack, theme and mods at once.
            Assert.True(p.Pack && p.Tema && p.Mods);
            Assert.Equal(2048, p.Boy);
            Assert.Equal(2, p.Medya.Count);           // adressiz girdi atılır
            // Kapak is the first media entry and Video is the one marked "video": true.
            Assert.Same(p.Medya[0], p.Kapak);
            Assert.Same(p.Medya[1], p.Video);
            Assert.Equal(30, p.Video.Fps);

            KatalogOge d = Assert.Single(Veri.DiscordTemalar);
            Assert.True(d.Discord && d.Tema && d.Seffaf);
        });
        // Reloads the restored catalog file so later tests do not see this test's entries.
        Veri.KatalogYukle();
    }

    [Fact]
    public void KutuIzgara_SuzEslesenleriVeSuzgecleAcikOlanlariBirakir()
    {
        Dosyayla(Yol.Ayarlar, () =>
        {
            // Switches kt_b on in settings so the filter pass that keeps only enabled items has
            // exactly one item to keep.
            Veri.Degistir("kt_b", true);
            var izgara = new KutuIzgara(new[] {
                new KatalogOge { Id = "kt_a", Ad = "Neon Şehir" },
                new KatalogOge { Id = "kt_b", Ad = "Gece", Kisa = "neon ışıklar" },
                new KatalogOge { Id = "kt_c", Ad = "Sis" } }, false);
            Func<string[]> gorunen = () =>
            {
                // Lays out the grid at width 1000 before reading which boxes are visible.
                izgara.Yerlestir(1000);
                return izgara.Controls.OfType<Kutu>().Where(k => k.Visible).Select(k => k.O.Id).OrderBy(x => x).ToArray();
            };
            // Matching ignores case and also searches Kisa: "NEON" matches kt_a by its Ad and kt_b
            // by its Kisa.
            izgara.Suz("NEON", false);
            Assert.Equal(new[] { "kt_a", "kt_b" }, gorunen());
            // With the second argument true, only enabled items remain, so kt_a drops out.
            izgara.Suz("neon", true);
            Assert.Equal(new[] { "kt_b" }, gorunen());
            // An empty query with the flag off shows all three boxes.
            izgara.Suz("", false);
            Assert.Equal(new[] { "kt_a", "kt_b", "kt_c" }, gorunen());
        });
        // Reloads the settings from the restored file.
        Veri.AyarYenile();
    }

    [Fact]
    public void PackFavori_DegistirAcarKapatirVeDosyadanGeriGelir()
    {
        // A random suffix keeps the id from clashing with any existing favourite.
        string id = "pack_kt_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Action eski = PackFavori.Degisti;
        int sayac = 0;
        // Counts change notifications. The original handler is put back in finally.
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
                // Expects one notification per toggle: on, then off.
                Assert.Equal(2, sayac);
            });
        }
        finally { PackFavori.Degisti = eski; }
    }

    // Sitenin kataloğu (site stand-in'i) önbelleğe alınıp okunur, program açılışta yaptığı gibi.
    internal static void SitedenYukle()
    {
        string hata;
        // Refreshes the cache from the site; hata stays null on success.
        Veri.SitedenYenile(out hata);
        Assert.Null(hata);
        Veri.KatalogYukle();
    }

    // FiveM eklenti ve temaları: anahtar Cf\ayarlar.json'a yazılır; tema tektir.
    [Fact]
    public void FiveMEklentiVeTemasi_AyarlaraYazilirIkinciTemaIlkiniKapatir()
    {
        SitedenYukle();
        Dosyayla(Yol.Ayarlar, () =>
        {
            // Reads the acik map back from disk, so every check proves the change was saved to the
            // file.
            Func<string, object> dosyada = id => Veri.Alt(Veri.Json(File.ReadAllText(Yol.Ayarlar)), "acik")[id];
            Veri.Degistir("fps_sayaci", true);
            Veri.Degistir("gece_mavisi", true);
            Assert.Equal(true, dosyada("fps_sayaci"));
            Assert.Equal(true, dosyada("gece_mavisi"));
            // Turning on a second theme switches the first one off, while the plugin stays on.
            Veri.Degistir("gun_isigi", true);
            Assert.Equal(true, dosyada("gun_isigi"));
            Assert.Equal(false, dosyada("gece_mavisi"));
            Assert.Equal(true, dosyada("fps_sayaci"));
        });
        Veri.AyarYenile();
    }

    // F8 komutları: kartı sol tıklamak komutu alan varsayılanlarıyla panoya koyar.
    [Fact]
    public void KomutKarti_TiklayincaKomutPanoyaKopyalanir()
    {
        SitedenYukle();
        // Keeps only the tuslar cards. A card's index in grup is passed to Alan, so this list must
        // follow the grid's order.
        var grup = Veri.Komutlar.Where(k => k.Kategori == "tuslar").ToList();
        using (var izgara = new KomutIzgara(grup))
        {
            // Yerlestir returns the height needed at width 1000, which becomes the grid's height.
            izgara.SetBounds(0, 0, 1000, izgara.Yerlestir(1000));
            var a = (Rectangle)typeof(KomutIzgara).GetMethod("Alan", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(izgara, new object[] { grup.FindIndex(k => k.Id == "dans_tusu") });
            // Clicks 20 px inside the card's rectangle through the private OnMouseClick handler.
            typeof(KomutIzgara).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(izgara, new object[] { new MouseEventArgs(MouseButtons.Left, 1, a.X + 20, a.Y + 20, 0) });
            // Expects the command template filled in with its field defaults.
            Assert.Equal("bind keyboard F7 \"e dance\"", Clipboard.GetText());
        }
    }
}
