/*
 * Holds the recording settings, an in-memory frame buffer and an AVI writer, which the recording
 * engine combines. KayitAyar loads settings from a JSON file with defaults and clamping, and saves
 * by writing a temporary file that replaces the old one. HalkaBuffer is a lock-protected queue of
 * captured frames that drops the oldest frames by age and by total bytes as new ones arrive.
 * AviMjpegYazici writes a RIFF AVI with one MJPEG stream. It writes the header with zero
 * placeholders, appends each frame as a chunk, and Bitir writes the index and patches the sizes
 * and counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

class KayitAyar {
    public bool Acik;
    public string CiktiKlasoru = "";
    public int TamponDakika = 3;
    public int FpsHedef = 15;
    public int JpegKalite = 65; // yüzde
    public int Geri1 = 1, Geri2 = 2, Geri3 = 3;

    public static string Dosya { get { return Path.Combine(Yol.Cf, "kayit.json"); } }

    // Seçilen klasörün sürücüsü yoksa D:\OBS Kayıtları'nı, D: de yoksa Masaüstü\QuaraNix Kayıtlar'ı kullan.
    public string EffectiveCikti() {
        if (!string.IsNullOrEmpty(CiktiKlasoru)) {
            // Only the drive root is checked, so a missing subfolder on an existing drive is still
            // returned; a relative path has an empty root and falls through to the fallbacks.
            string kok = Path.GetPathRoot(CiktiKlasoru);
            if (!string.IsNullOrEmpty(kok) && Directory.Exists(kok))
                return CiktiKlasoru;
        }
        string obs = @"D:\OBS Kayıtları";
        if (Directory.Exists(Path.GetPathRoot(obs)))
            return obs;
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "QuaraNix Kayıtlar");
    }

    public static KayitAyar Oku() {
        KayitAyar a = new KayitAyar();
        try {
            // A missing file, a null parse result or any exception leaves the defaults, so Oku
            // does not throw.
            if (!File.Exists(Dosya)) return a;
            Dictionary<string, object> d = Veri.Json(File.ReadAllText(Dosya));
            if (d == null) return a;
            object v;
            if (d.TryGetValue("acik", out v) && v is bool) a.Acik = (bool)v;
            if (d.TryGetValue("cikti", out v) && v is string) a.CiktiKlasoru = (string)v;
            // A key is applied only when its value has the expected type, and numbers are clamped:
            // a stored fps of 60 becomes 30 and a tampon of 0 becomes 1.
            if (d.TryGetValue("tampon", out v) && v is int) { int n = (int)v; a.TamponDakika = Math.Max(1, Math.Min(10, n)); }
            if (d.TryGetValue("fps", out v) && v is int) { int n = (int)v; a.FpsHedef = Math.Max(10, Math.Min(30, n)); }
            if (d.TryGetValue("kalite", out v) && v is int) { int n = (int)v; a.JpegKalite = Math.Max(10, Math.Min(100, n)); }
            if (d.TryGetValue("geri1", out v) && v is int) { int n = (int)v; a.Geri1 = Math.Max(1, Math.Min(10, n)); }
            if (d.TryGetValue("geri2", out v) && v is int) { int n = (int)v; a.Geri2 = Math.Max(1, Math.Min(10, n)); }
            if (d.TryGetValue("geri3", out v) && v is int) { int n = (int)v; a.Geri3 = Math.Max(1, Math.Min(10, n)); }
        } catch { }
        return a;
    }

    public void Yaz() {
        // Unlike Oku, Yaz does not catch errors, so they reach the caller.
        Directory.CreateDirectory(Yol.Cf);
        var d = new Dictionary<string, object> {
            {"acik", Acik}, {"cikti", CiktiKlasoru}, {"tampon", TamponDakika},
            {"fps", FpsHedef}, {"kalite", JpegKalite},
            {"geri1", Geri1}, {"geri2", Geri2}, {"geri3", Geri3}
        };
        // The JSON goes to a .yeni file first, so a failed write leaves the current settings file
        // intact; the old file is deleted because File.Move does not overwrite an existing target.
        string gecici = Dosya + ".yeni";
        File.WriteAllText(gecici, new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(d));
        if (File.Exists(Dosya)) File.Delete(Dosya);
        File.Move(gecici, Dosya);
    }
}

// RAM'de tutulan (~tampon süresi kadar) ekran görüntüsü kuyruğu
class HalkaBuffer {
    /// <summary>
    /// Every member takes this lock, because the capture thread adds frames while the window thread
    /// reads them in GeriAl.
    /// </summary>
    readonly object kilit = new object();
    readonly Queue<KaydedilmisKare> kuyruk = new Queue<KaydedilmisKare>();
    int maxDakika;
    long toplamBellek;
    /// <summary>
    /// Memory can be the tighter bound: 450 MB holds about 1536 frames of 300 KB, roughly 102
    /// seconds at 15 fps, which is less than a 3-minute buffer.
    /// </summary>
    const long MaxBellek = 450L << 20; // ~450 MB

    public HalkaBuffer(int tamponDakika) {
        maxDakika = tamponDakika;
    }

    public void Ekle(KaydedilmisKare k) {
        lock (kilit) {
            toplamBellek += (k.Veri != null ? k.Veri.Length : 0);
            kuyruk.Enqueue(k);
            DateTime alt = DateTime.Now.AddMinutes(-(maxDakika + 0.5)); // yarım dakika ek güvenlik payı
            // Frames leave in insertion order until the head is recent enough and the byte total
            // is under the cap; with maxDakika 3, frames older than 3.5 minutes go. Eviction
            // happens only here, so after AyarDegistir shortens the window, older frames stay
            // until the next frame is added.
            while (kuyruk.Count > 0 && (kuyruk.Peek().Zaman < alt || toplamBellek > MaxBellek)) {
                KaydedilmisKare cikan = kuyruk.Dequeue();
                toplamBellek -= (cikan.Veri != null ? cikan.Veri.Length : 0);
            }
        }
    }

    public List<KaydedilmisKare> GeriAl(DateTime baslangic, int g, int y) {
        lock (kilit) {
            // Only frames of exactly this width and height are returned, because one AVI holds a
            // single frame size; the new list can be used after the lock is released.
            return kuyruk.Where(k => k.Zaman >= baslangic && k.G == g && k.Y == y).ToList();
        }
    }

    public void AyarDegistir(int dakika) {
        lock (kilit) { maxDakika = dakika; }
    }

    public int KareSayisi {
        get { lock (kilit) { return kuyruk.Count; } }
    }

    public long BellekMB {
        get { lock (kilit) { return toplamBellek >> 20; } }
    }
}

// AVI container'ı MJPEG streamıyla yazar.
class AviMjpegYazici : IDisposable {
    FileStream akis;
    BinaryWriter bw;
    long riffBoyutPos, moviListBoyutPos, moviTagPos;
    long avihTotalPos, avihBufPos, strhLenPos;
    int kareSayisi, maxKare, genislik, yukseklik, fps;
    /// <summary>
    /// Once set, Bitir does not run again and KareEkle ignores further frames.
    /// </summary>
    bool bitti;
    /// <summary>
    /// One entry per written frame, used to build idx1; Off is measured from the movi tag.
    /// </summary>
    readonly List<AviKare> index = new List<AviKare>();

    struct AviKare { public int Off, Boy; }

    public AviMjpegYazici(string yol, int g, int y, int f) {
        // fps is at least 1, so the division in YazBaslik cannot be by zero. At 15 fps it writes 66666
        // µs.
        genislik = g; yukseklik = y; fps = Math.Max(1, f);
        akis = new FileStream(yol, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        bw = new BinaryWriter(akis, Encoding.ASCII);
        YazBaslik();
    }

    /// <summary>
    /// A tag is always four ASCII bytes: a shorter string is padded with spaces and a longer one is
    /// cut.
    /// </summary>
    void W4(string s) { bw.Write(Encoding.ASCII.GetBytes(s.Length == 4 ? s : s.PadRight(4).Substring(0, 4))); }
    void WU(uint v) { bw.Write(v); }
    void WS(int v) { bw.Write(v); }
    void WW(ushort v) { bw.Write(v); }

    void YazBaslik() {
        // The positions of size and count fields are recorded as they are written as zero, so
        // Bitir can seek back and fill them in.
        W4("RIFF"); riffBoyutPos = akis.Position; WU(0);
        W4("AVI ");

        W4("LIST"); long hdrlBoyutPos = akis.Position; WU(0); W4("hdrl");
        // avih is 56 bytes of fields; the total frame count and the suggested buffer size are
        // placeholders here.
        W4("avih"); WU(56);
        WU((uint)(1000000 / fps)); // mikro saniye / kare
        WU(0); WU(0); WU(0x10); // flags = HASINDEX; ardından toplam kare (sonra güncellenecek)
        avihTotalPos = akis.Position; WU(0);
        WU(0); WU(1);
        avihBufPos = akis.Position; WU(0);
        WU((uint)genislik); WU((uint)yukseklik);
        WU(0); WU(0); WU(0); WU(0);

        W4("LIST"); long strlBoyutPos = akis.Position; WU(0); W4("strl");
        W4("strh"); WU(56);
        W4("vids"); W4("MJPG"); WU(0); WW(0); WW(0);
        WU(0); WU(1); WU((uint)fps); WU(0);
        strhLenPos = akis.Position; WU(0);
        WU(0); WS(-1); WU(0); WW(0); WW(0); WW((ushort)genislik); WW((ushort)yukseklik);
        W4("strf"); WU(40);
        // strf is a 40-byte bitmap header with one plane, 24 bits per pixel and the MJPG
        // compression code.
        WU(40); WS(genislik); WS(yukseklik); WW(1); WW(24);
        W4("MJPG"); WU(0); WS(0); WS(0); WU(0); WU(0);

        long strlBitis = akis.Position;
        // A LIST size counts everything after its own size field, including the list type tag, so
        // it is the end position minus the size position minus 4.
        akis.Position = strlBoyutPos; WU((uint)(strlBitis - strlBoyutPos - 4));
        akis.Position = strlBitis;

        long hdrlBitis = akis.Position;
        akis.Position = hdrlBoyutPos; WU((uint)(hdrlBitis - hdrlBoyutPos - 4));
        akis.Position = hdrlBitis;

        // The movi list stays open: Bitir patches its size, and moviTagPos marks the tag that
        // index offsets are measured from.
        W4("LIST"); moviListBoyutPos = akis.Position; WU(0); moviTagPos = akis.Position; W4("movi");
    }

    public void KareEkle(byte[] jpegVeri) {
        if (jpegVeri == null || jpegVeri.Length < 2 || bitti) return;
        int off = (int)(akis.Position - moviTagPos);
        W4("00dc"); WU((uint)jpegVeri.Length);
        bw.Write(jpegVeri);
        // Chunks are padded to an even length while the stored size stays unpadded: a 1001-byte
        // JPEG takes 8 + 1001 + 1 = 1010 bytes in the file.
        if (jpegVeri.Length % 2 != 0) bw.Write((byte)0);
        index.Add(new AviKare { Off = off, Boy = jpegVeri.Length });
        kareSayisi++;
        // The largest frame size is written to the header as the suggested buffer size.
        if (jpegVeri.Length > maxKare) maxKare = jpegVeri.Length;
    }

    public void Bitir() {
        if (bitti) return;
        bitti = true;
        long bitis = akis.Position;
        akis.Position = moviListBoyutPos; WU((uint)(bitis - moviListBoyutPos - 4));
        akis.Position = bitis;

        // Each idx1 entry is 16 bytes (tag, flags, offset and size); every frame gets flag 0x10 as
        // a key frame, since each is a standalone JPEG.
        W4("idx1"); WU((uint)(index.Count * 16));
        foreach (AviKare k in index) {
            W4("00dc"); WU(0x10); WU((uint)k.Off); WU((uint)k.Boy);
        }

        long sonPos = akis.Position;
        // The RIFF size is patched after idx1, so it covers the whole file; the frame count goes
        // into both avih and strh.
        akis.Position = riffBoyutPos; WU((uint)(sonPos - riffBoyutPos - 4));
        akis.Position = avihTotalPos; WU((uint)kareSayisi);
        akis.Position = avihBufPos; WU((uint)maxKare);
        akis.Position = strhLenPos; WU((uint)kareSayisi);
        akis.Flush();
    }

    public void Dispose() {
        // If Bitir was not called, Dispose finishes the file first; errors are swallowed so the
        // writer and stream are still closed.
        try { if (!bitti) Bitir(); } catch { }
        try { if (bw != null) bw.Close(); } catch { }
        try { if (akis != null) akis.Dispose(); } catch { }
    }
}
