using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using YoutubeExplode;
using YoutubeExplode.Videos.Streams;

// Kullanıcının istediği YouTube indirmeleri: yalnız görüntü (arka plan zaten sessiz), MP4, en çok 1080p.
// Dosyalar <kimlik>.<uzantı> adıyla durur; başlık ve kalite yanındaki <kimlik>.json'da.
internal static class YtIndirici
{
    public class Is
    {
        public string Id, Baslik, Durum;
        public double Yuzde = -1;
        internal readonly CancellationTokenSource Iptal = new CancellationTokenSource();
    }
    public class Kayit { public string Id, Baslik, Dosya, Kalite; public long Boyut; }
    public class Secenek
    {
        public string Kalite; public long Tahmini; public bool Kesit;
        // İndirilecek akış ve kesitte okunacak bayt (0: hepsi).
        internal IVideoStreamInfo Akis; internal long Sinir;
    }

    // Sürenler; arayüz ekler ve çıkarır.
    public static Dictionary<string, Is> Isler = new Dictionary<string, Is>();

    // Uzun videolardan yalnız bu kadarı iner.
    const double KesitSaniye = 300;

    public static string Klasor => Path.Combine(VencordY.Kok, "indirilenler");

    internal static bool Gecerli(string id) => Regex.IsMatch(id ?? "", @"^[\w-]{11}$");

    /// <summary>Finished downloads, newest first. Unfinished (.yeni) files are not videos and are skipped.</summary>
    public static List<Kayit> Liste()
    {
        var l = new List<Kayit>();
        try
        {
            if (!Directory.Exists(Klasor)) return l;
            foreach (var f in new DirectoryInfo(Klasor).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc))
            {
                string id = Path.GetFileNameWithoutExtension(f.Name);
                if (!ArkaPlan.VideoMu(f.Name) || !Gecerli(id)) continue;
                var k = new Kayit { Id = id, Baslik = id, Dosya = f.FullName, Kalite = "", Boyut = f.Length };
                try
                {
                    string j = Path.Combine(Klasor, id + ".json");
                    if (File.Exists(j))
                    {
                        var v = Veri.Json(File.ReadAllText(j));
                        if (Veri.S(v, "baslik") != "") k.Baslik = Veri.S(v, "baslik");
                        k.Kalite = Veri.S(v, "kalite");
                    }
                }
                catch { }
                l.Add(k);
            }
        }
        catch { }
        return l;
    }

    public static Kayit Bul(string id) => Liste().FirstOrDefault(k => k.Id == id);

    /// <summary>Deletes the video and its side files.</summary>
    public static void Sil(string id)
    {
        if (!Gecerli(id) || !Directory.Exists(Klasor)) return;
        foreach (var f in Directory.GetFiles(Klasor, id + ".*"))
            if (Path.GetFileName(f).StartsWith(id + ".", StringComparison.Ordinal)) File.Delete(f);
    }

    public static string Boy(long b) => TamYedek.BoyMetni(b);

    public static void Durdur(Is isi)
    {
        isi.Durum = "Durduruluyor...";
        isi.Iptal.Cancel();
    }

    /// <summary>
    /// The video-only MP4 qualities up to 1080p, best first (H.264 preferred, since Windows Media
    /// Player plays it). Videos over 5 minutes are offered as their first 5 minutes (Kesit).
    /// Throws rather than return an empty list.
    /// </summary>
    public static List<Secenek> Secenekler(string id, Action<string> durum)
    {
        if (!Gecerli(id)) throw new ArgumentException("Geçersiz YouTube kimliği.");
        var yt = new YoutubeClient();
        durum?.Invoke("Video bilgisi alınıyor...");
        var video = yt.Videos.GetAsync(id).GetAwaiter().GetResult();
        durum?.Invoke("Kaliteler alınıyor...");
        var manifest = yt.Videos.Streams.GetManifestAsync(id).GetAwaiter().GetResult();
        double sn = video.Duration.HasValue ? video.Duration.Value.TotalSeconds : 0;
        bool kesit = sn > KesitSaniye;
        var l = manifest.GetVideoOnlyStreams()
            .Where(a => a.Container == Container.Mp4 && a.VideoQuality.MaxHeight <= 1080)
            .GroupBy(a => a.VideoQuality.Label)
            .Select(g => g.OrderByDescending(a => (a.VideoCodec ?? "").StartsWith("avc1")).ThenBy(a => a.Size.Bytes).First())
            .OrderByDescending(a => a.VideoQuality.MaxHeight).ThenByDescending(a => a.VideoQuality.Framerate)
            .Select(a =>
            {
                long sinir = kesit ? (long)(a.Size.Bytes * KesitSaniye / sn) : 0;
                return new Secenek { Kalite = a.VideoQuality.Label, Tahmini = kesit ? sinir : a.Size.Bytes, Kesit = kesit, Akis = a, Sinir = sinir };
            })
            .ToList();
        if (l.Count == 0) throw new Exception("Bu videonun indirilebilir bir görüntüsü yok.");
        return l;
    }

    /// <summary>
    /// Downloads the chosen quality as &lt;id&gt;.&lt;ext&gt;, updating Yuzde (0..100) and Durum. Blocks;
    /// throws OperationCanceledException once Durdur is called. sure is the length the site shows.
    /// </summary>
    public static void Indir(Is isi, Secenek sec, string sure)
    {
        isi.Iptal.Token.ThrowIfCancellationRequested();
        string hedef = Path.Combine(Klasor, isi.Id + "." + sec.Akis.Container.Name);
        string ne = sec.Kesit ? "İlk 5 dakika" + (string.IsNullOrEmpty(sure) ? "" : " (" + sure + ")") : sec.Kalite;
        Cek(sec, hedef, o =>
        {
            isi.Yuzde = o * 100;
            isi.Durum = ne + " iniyor · %" + (int)(o * 100);
        }, isi.Iptal.Token);
        var bilgi = new Dictionary<string, object> { { "baslik", isi.Baslik ?? "" }, { "kalite", sec.Kalite } };
        File.WriteAllText(Path.Combine(Klasor, isi.Id + ".json"), new JavaScriptSerializer().Serialize(bilgi));
        isi.Yuzde = 100; isi.Durum = "İndi";
    }

    /// <summary>
    /// Reads the stream into hedef + ".yeni" (only Sinir bytes for a Kesit, cut back to whole
    /// boxes), flattens a fragmented MP4 with Mp4Duz and then moves it into place. A failure or a
    /// cancel leaves no file.
    /// </summary>
    internal static void Cek(Secenek sec, string hedef, Action<double> ilerleme, CancellationToken iptal)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(hedef));
        string gecici = hedef + ".yeni";
        long toplam = sec.Akis.Size.Bytes;
        bool kes = sec.Sinir > 0 && sec.Sinir < toplam;
        if (kes) toplam = sec.Sinir;
        try
        {
            using (var giris = new YoutubeClient().Videos.Streams.GetAsync(sec.Akis, iptal).GetAwaiter().GetResult())
            using (var cikis = new FileStream(gecici, FileMode.Create, FileAccess.Write))
            {
                var tampon = new byte[81920];
                long alinan = 0;
                int n;
                while (alinan < toplam && (n = giris.ReadAsync(tampon, 0, (int)Math.Min(tampon.Length, toplam - alinan), iptal).GetAwaiter().GetResult()) > 0)
                {
                    cikis.Write(tampon, 0, n);
                    alinan += n;
                    ilerleme?.Invoke(Math.Min(1, (double)alinan / Math.Max(1, toplam)));
                }
            }
            iptal.ThrowIfCancellationRequested();
            if (kes) Kes(gecici);
            Mp4Duz.Duzelt(gecici);
            if (File.Exists(hedef)) File.Delete(hedef);
            File.Move(gecici, hedef);
        }
        catch
        {
            try { File.Delete(gecici); } catch { }
            try { File.Delete(gecici + ".duz"); } catch { }
            throw;
        }
    }

    /// <summary>Truncates a partly read MP4 after its last complete mdat box, dropping the half fragment.</summary>
    static void Kes(string yol)
    {
        using (var f = new FileStream(yol, FileMode.Open, FileAccess.ReadWrite))
        {
            var mdat = Mp4Duz.UstKutular(f).LastOrDefault(k => k.Tur == "mdat");
            if (mdat == null) throw new InvalidDataException("Videonun başı inemedi.");
            f.SetLength(mdat.Bas + mdat.Boy);
        }
    }
}
