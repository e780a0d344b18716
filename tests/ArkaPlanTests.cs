/*
 * Checks ArkaPlan's save and load round trip and its history list, and YtIndirici's scan of the
 * download folder, all against the real files. The first test wraps ArkaPlan.Yolu in
 * KatalogTests.Dosyayla so the file is restored afterwards. The download test writes only files
 * named after its two ids and removes them in finally.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// ArkaPlan lives at a fixed place (VencordY.Kok\arkaplan.json): the tests back it up and put it back.
public class ArkaPlanTests
{
    [Fact]
    public void YazOku_CamVeGecmisKorunur()
    {
        string yol = ArkaPlan.Yolu;
        KatalogTests.Dosyayla(yol, () =>
        {
            var a = new ArkaPlan { Tur = "dosya", Dosya = @"C:\resim\a.png", Kaynak = "yerel", Ad = "a.png" };
            // Records two history entries, the file first and then the YouTube one. The second Yaz
            // saves both entries together with the glass settings.
            a.GecmiseEkle();
            a.Yaz();
            a.Tur = "youtube"; a.Youtube = "dQw4w9WgXcQ"; a.Dosya = ""; a.Kaynak = "youtube"; a.Ad = "YouTube · x";
            a.GecmiseEkle();
            a.CamAcik = false; a.CamSaydam = 0.2; a.CamBulanik = 5; a.CamKose = 0; a.CamParlama = 1.5; a.Koyuluk = 0.3;
            a.Yaz();

            var b = ArkaPlan.Oku();
            Assert.Equal("youtube", b.Tur);
            Assert.Equal("dQw4w9WgXcQ", b.Youtube);
            Assert.Equal("YouTube · x", b.Ozet());
            Assert.False(b.CamAcik);
            Assert.Equal(new[] { 0.2, 5, 0, 1.5, 0.3 }, new[] { b.CamSaydam, b.CamBulanik, b.CamKose, b.CamParlama, b.Koyuluk });
            // History is newest first: the later YouTube entry comes before the file, and each
            // entry keeps its own Kaynak.
            Assert.Equal(new[] { "dQw4w9WgXcQ", @"C:\resim\a.png" }, b.Gecmis.Select(g => g.Deger).ToArray());
            Assert.Equal("yerel", b.Gecmis[1].Kaynak);

            // A broken file reads as the defaults.
            File.WriteAllText(yol, "{bozuk");
            var c = ArkaPlan.Oku();
            Assert.Equal("", c.Tur);
            Assert.True(c.CamAcik);
            // 0.38 is the default glass transparency that a failed parse falls back to.
            Assert.Equal(0.38, c.CamSaydam);
        });
    }

    [Fact]
    public void GecmiseEkle_EnYeniBasta_TekrarYok_BosEklenmez()
    {
        var a = new ArkaPlan();
        // With Tur unset, nothing is added.
        a.GecmiseEkle();
        Assert.Empty(a.Gecmis);
        a.Tur = "youtube"; a.Youtube = "aaaaaaaaaaa"; a.GecmiseEkle();
        a.Tur = "sahne"; a.Klasor = @"C:\we\1"; a.GecmiseEkle();
        // Adding the same YouTube value again leaves one copy at the front. The result is
        // [youtube, sahne], not three entries.
        a.Tur = "youtube"; a.GecmiseEkle();
        Assert.Equal(new[] { "youtube:aaaaaaaaaaa", @"sahne:C:\we\1" }, a.Gecmis.Select(g => g.Tur + ":" + g.Deger).ToArray());
        // An empty Tur is ignored, so the count stays at 2.
        a.Tur = ""; a.GecmiseEkle();
        Assert.Equal(2, a.Gecmis.Count);
    }

    [Fact]
    public void YtIndirici_ListeBulSil()
    {
        // Ids no real download has; only these files are made and removed.
        string id = "qxTestA_01-", id2 = "qxTestB_02-";
        string k = YtIndirici.Klasor;
        // Remembers whether the folder already existed, so finally deletes it only if the test
        // created it.
        bool vardi = Directory.Exists(k);
        Directory.CreateDirectory(k);
        try
        {
            File.WriteAllBytes(Path.Combine(k, id + ".mp4"), new byte[3000]);
            File.WriteAllText(Path.Combine(k, id + ".json"), "{\"baslik\":\"Yağmurlu şehir\",\"kalite\":\"720p\"}");
            File.WriteAllBytes(Path.Combine(k, id2 + ".webm"), new byte[10]);
            File.WriteAllBytes(Path.Combine(k, id2 + ".mp4.yeni"), new byte[10]);   // yarım indirme

            var kayit = YtIndirici.Bul(id);
            Assert.Equal("Yağmurlu şehir", kayit.Baslik);
            Assert.Equal("720p", kayit.Kalite);
            // Boyut is the 3000-byte length of the .mp4 file. The .json file next to it supplies
            // the title and quality.
            Assert.Equal(3000, kayit.Boyut);
            Assert.Equal(Path.Combine(k, id + ".mp4"), kayit.Dosya);
            // With no .json, the title falls back to the id. The .mp4.yeni file does not add a
            // second record, so Liste holds exactly one entry for id2.
            Assert.Equal(id2, YtIndirici.Bul(id2).Baslik);
            Assert.Single(YtIndirici.Liste(), x => x.Id == id2);

            YtIndirici.Sil(id2);
            Assert.Null(YtIndirici.Bul(id2));
            // Sil removes every file starting with the id, including the partial download.
            Assert.Empty(Directory.GetFiles(k, id2 + "*"));
            Assert.NotNull(YtIndirici.Bul(id));
        }
        finally
        {
            YtIndirici.Sil(id); YtIndirici.Sil(id2);
            Assert.Empty(Directory.GetFiles(k, "qxTest*"));
            if (!vardi) Directory.Delete(k);
        }
    }
}
