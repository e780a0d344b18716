using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

// Arka plan olarak seçilen YouTube videoları: kapak resmi ve arkada hazırlanan klip (<kimlik>.jpg, <kimlik>.mp4).
// Klip hazır olunca Discord'un ve masaüstünün seçimi kapaktan/YouTube'dan bu dosyaya geçer.
internal static class YtArkaPlan
{
    public static string Klasor => Path.Combine(VencordY.Kok, "youtube");

    // Hazırlanan kimlikler.
    static readonly HashSet<string> hazirlanan = new HashSet<string>();

    /// <summary>The cover in Klasor, downloaded once; null when it can't be had.</summary>
    public static string KapakAl(string id)
    {
        if (!YtIndirici.Gecerli(id)) return null;
        string yol = Path.Combine(Klasor, id + ".jpg");
        if (File.Exists(yol) && new FileInfo(yol).Length > 0) return yol;
        try
        {
            byte[] veri;
            using (var wc = new WebClient()) veri = wc.DownloadData("https://i.ytimg.com/vi/" + id + "/hqdefault.jpg");
            Directory.CreateDirectory(Klasor);
            File.WriteAllBytes(yol + ".yeni", veri);
            if (File.Exists(yol)) File.Delete(yol + ".yeni"); else File.Move(yol + ".yeni", yol);
            return yol;
        }
        catch { return null; }
    }

    public static string HazirDosya(string id)
    {
        if (!YtIndirici.Gecerli(id)) return null;
        string yol = Path.Combine(Klasor, id + ".mp4");
        return File.Exists(yol) ? yol : null;
    }

    /// <summary>
    /// Runs on every tick, so it only reads the two settings files: each YouTube id in use without a
    /// clip gets one prepared in the background (one job per id). When a clip is ready, the Discord
    /// background becomes that file (Kaynak stays "youtube") and desktop entries leave their cover
    /// for it, then the wallpaper engine is started.
    /// </summary>
    public static void Denetle()
    {
        var ar = ArkaPlan.Oku();
        var duvar = DuvarAyar.Oku();
        var bekleyen = duvar.Ekranlar.Where(e => e.Kaynak == "youtube" && YtIndirici.Gecerli(e.Youtube) && !e.Video).ToList();
        var idler = bekleyen.Select(e => e.Youtube).ToList();
        if (ar.Tur == "youtube" && YtIndirici.Gecerli(ar.Youtube)) idler.Add(ar.Youtube);
        foreach (var id in idler.Distinct())
            if (HazirDosya(id) == null) Hazirla(id);

        string klip = ar.Tur == "youtube" ? HazirDosya(ar.Youtube) : null;
        if (klip != null)
        {
            ar.Tur = "dosya"; ar.Dosya = klip; ar.Kaynak = "youtube";
            try { ar.Yaz(); } catch { }
        }

        bool degisti = false;
        foreach (var e in bekleyen)
        {
            string h = HazirDosya(e.Youtube);
            if (h == null) continue;
            e.Dosya = h;
            e.Ad = e.Ad.Replace(" (hazırlanıyor)", "");
            degisti = true;
        }
        if (!degisti) return;
        try { duvar.Yaz(); } catch { return; }
        DuvarMotoru.Baslat();
    }

    static void Hazirla(string id)
    {
        lock (hazirlanan)
        {
            if (!hazirlanan.Add(id)) return;
        }
        ThreadPool.QueueUserWorkItem(_ =>
        {
            bool oldu = false;
            try
            {
                KapakAl(id);
                var sec = YtIndirici.Secenekler(id, null)[0];
                YtIndirici.Cek(sec, Path.Combine(Klasor, id + ".mp4"), null, CancellationToken.None);
                oldu = true;
            }
            catch { }
            lock (hazirlanan) hazirlanan.Remove(id);
            // Swaps the finished clip in without waiting for the next tick.
            if (oldu) try { Denetle(); } catch { }
        });
    }
}
