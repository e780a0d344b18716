/*
 * Turns a fragmented MP4 (a moov followed by moof/mdat pairs) into a progressive MP4 with one moov
 * and one mdat. Donustur lists the top-level boxes and reads the trex defaults. It then walks
 * every moof/traf/trun to collect each sample's duration, size, composition offset and sync flag,
 * along with the byte range of each run's data. From these it builds the stts, ctts, stss, stsz,
 * stsc and co64 tables, and Kur rebuilds moov around them. Chunk offsets depend on the length of
 * moov, so moov is built twice. Duzelt writes to a side file and swaps it in only after the
 * conversion succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Parçalı (fragmented, moov+{moof+mdat}+) MP4'ü düz (progressive, {moov+mdat}) MP4'e çevirir.
/// Dış araç gerektirmez: örnek tablolarını (stts/ctts/stsz/stsc/stss/co64) TrackRun verilerinden kendimiz yazarız.
/// Yalnız tek izli dosyalar desteklenir.
/// </summary>
static class Mp4Duz
{
    /// <summary>
    /// Bas is the box start within its buffer or file, Boy is the total size including the header,
    /// and Ust is the header length (8, or 16 when a 64-bit size follows).
    /// </summary>
    internal class Kutu { public string Tur; public long Bas, Boy; public int Ust; }

    /// <summary>
    /// Big-endian accessors, as ISO BMFF stores integers; U64 joins two U32 halves, high half
    /// first.
    /// </summary>
    private static uint U32(byte[] b, int k) { return ((uint)b[k] << 24) | ((uint)b[k + 1] << 16) | ((uint)b[k + 2] << 8) | (uint)b[k + 3]; }
    private static ulong U64(byte[] b, int k) { return ((ulong)U32(b, k) << 32) | U32(b, k + 4); }
    private static void Y32(byte[] b, int k, uint v) { b[k] = (byte)(v >> 24); b[k + 1] = (byte)(v >> 16); b[k + 2] = (byte)(v >> 8); b[k + 3] = (byte)v; }
    private static void Y64(byte[] b, int k, ulong v) { Y32(b, k, (uint)(v >> 32)); Y32(b, k + 4, (uint)v); }

    /// <summary>
    /// Lists consecutive sibling boxes between bas and son. A size of 1 means a 64-bit size follows
    /// the type, and 0 means the box runs to son. For example, the bytes 00 00 00 18 'ftyp' at k=0
    /// give Boy 24 and the next box at 24. The first box whose size is below its header or past son
    /// ends the scan without an error.
    /// </summary>
    private static List<Kutu> Cocuklar(byte[] b, int bas, int son)
    {
        var l = new List<Kutu>();
        var k = bas;
        while (k + 8 <= son)
        {
            long bd = U32(b, k);
            var ust = 8;
            if (bd == 1) { if (k + 16 > son) break; bd = (long)U64(b, k + 8); ust = 16; }
            else if (bd == 0) bd = son - k;
            if (bd < ust || k + bd > son) break;
            l.Add(new Kutu { Tur = Encoding.ASCII.GetString(b, k + 4, 4), Bas = k, Boy = bd, Ust = ust });
            k += (int)bd;
        }
        return l;
    }

    /// <summary>
    /// Does the same scan as Cocuklar but over the file, reading at most 16 header bytes per box,
    /// so large mdat boxes are never loaded.
    /// </summary>
    internal static List<Kutu> UstKutular(FileStream f)
    {
        var l = new List<Kutu>();
        var b = new byte[16];
        long k = 0, son = f.Length;
        while (k + 8 <= son)
        {
            f.Position = k;
            var n = f.Read(b, 0, (int)Math.Min(16, son - k)); // 8 normal, 64 bit boylu kutu 16 baytlık
            long bd = U32(b, 0);
            var ust = 8;
            if (bd == 1) { if (n < 16) break; bd = (long)U64(b, 8); ust = 16; }
            else if (bd == 0) bd = son - k;
            if (bd < ust || k + bd > son) break;
            l.Add(new Kutu { Tur = Encoding.ASCII.GetString(b, 4, 4), Bas = k, Boy = bd, Ust = ust });
            k += bd;
        }
        return l;
    }

    /// <summary>
    /// Loads a whole box into memory and rejects anything over 64 MiB; it loops because Read may
    /// return fewer bytes than asked.
    /// </summary>
    private static byte[] Oku(FileStream f, Kutu k)
    {
        if (k.Boy > 64L * 1024 * 1024) throw new InvalidDataException("kutu çok büyük"); // belleğe alınacak kutular için üst sınır
        var t = new byte[k.Boy];
        f.Position = k.Bas;
        int o = 0;
        while (o < t.Length) { var n = f.Read(t, o, t.Length - o); if (n <= 0) throw new EndOfStreamException(); o += n; }
        return t;
    }

    /// <summary>
    /// k.Bas must already be relative to b.
    /// </summary>
    private static byte[] Al(byte[] b, Kutu k)
    {
        var o = new byte[k.Boy];
        Buffer.BlockCopy(b, (int)k.Bas, o, 0, (int)k.Boy);
        return o;
    }

    /// <summary>
    /// Builds a box whose 32-bit size is 8 plus the total length of the parts; tur must be exactly
    /// four ASCII characters.
    /// </summary>
    private static byte[] KutuYap(string tur, params byte[][] parcalar)
    {
        int toplam = 8;
        foreach (var p in parcalar) toplam += p.Length;
        var o = new byte[toplam];
        Y32(o, 0, (uint)toplam);
        Encoding.ASCII.GetBytes(tur, 0, 4, o, 4);
        int k = 8;
        foreach (var p in parcalar) { Buffer.BlockCopy(p, 0, o, k, p.Length); k += p.Length; }
        return o;
    }

    /// <summary>
    /// Builds a full-box body: the version byte, three zero flag bytes, then each value as
    /// big-endian 32 bits. Version 0 with [2,5] gives 12 bytes.
    /// </summary>
    private static byte[] Sayilar(byte surum, IList<uint> l)
    {
        var o = new byte[4 + l.Count * 4];
        o[0] = surum;
        for (int k = 0; k < l.Count; k++) Y32(o, 4 + k * 4, l[k]);
        return o;
    }

    // --- Tespit / dönüştürme ---

    /// <summary>Dosya, HTML5'in düz MP4 gibi oynatamadığı parçalı kapsayıcı mı?</summary>
    public static bool Parcali(string yol)
    {
        // Any failure while opening or scanning is reported as "not fragmented".
        try
        {
            using (var f = new FileStream(yol, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                return UstKutular(f).Exists(k => k.Tur == "moof");
        }
        catch { return false; }
    }

    /// <summary>Parçalıysa üzerine yazarak düze çevirir.</summary>
    public static bool Duzelt(string yol)
    {
        if (!Parcali(yol)) return false;
        var gecici = yol + ".duz";
        // On failure the side file is removed and the exception rethrown, leaving the original
        // untouched.
        try { Donustur(yol, gecici); } catch { try { File.Delete(gecici); } catch { } throw; }
        File.Delete(yol);
        File.Move(gecici, yol);
        return true;
    }

    /// <summary>
    /// Ornek holds one sample; Obek is one contiguous run of sample data in the source (offset,
    /// byte length, sample count). Each non-empty trun becomes one chunk.
    /// </summary>
    private class Ornek { public uint Sure; public uint Boy; public int Kayma; public bool Anahtar; }
    private class Obek { public long Kaynak, Boy; public int Adet; }

    public static void Donustur(string kaynak, string hedef)
    {
        using (var f = new FileStream(kaynak, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
        {
            var ust = UstKutular(f);
            var moovK = ust.FirstOrDefault(k => k.Tur == "moov");
            if (moovK == null) throw new InvalidDataException("moov yok");
            var moov = Oku(f, moovK);
            var cocuk = Cocuklar(moov, moovK.Ust, moov.Length);
            // Samples from every traf go into one list regardless of track_ID, so exactly one trak
            // is required.
            if (cocuk.Count(c => c.Tur == "trak") != 1) throw new NotSupportedException("tek iz değil");

            uint trexSure = 0, trexBoy = 0, trexBayrak = 0;
            var mvex = cocuk.FirstOrDefault(k => k.Tur == "mvex");
            if (mvex != null)
                foreach (var tr in Cocuklar(moov, (int)mvex.Bas + mvex.Ust, (int)(mvex.Bas + mvex.Boy)))
                    if (tr.Tur == "trex") { var o = (int)tr.Bas + tr.Ust + 12; trexSure = U32(moov, o); trexBoy = U32(moov, o + 4); trexBayrak = U32(moov, o + 8); }

            // moof-traf-trun kutularını sırayla toparla (örnek + veri konumu)
            var ornekler = new List<Ornek>();
            var obekler = new List<Obek>();
            foreach (var moofK in ust.Where(k => k.Tur == "moof"))
            {
                var moof = Oku(f, moofK);
                foreach (var traf in Cocuklar(moof, moofK.Ust, moof.Length).Where(c => c.Tur == "traf"))
                {
                    var cc = Cocuklar(moof, (int)traf.Bas + traf.Ust, (int)(traf.Bas + traf.Boy));
                    // The base data offset defaults to the moof start, and tfhd can override it.
                    long taban = moofK.Bas; uint ozSure = trexSure, ozBoy = trexBoy, ozBayrak = trexBayrak;

                    var tfhd = cc.FirstOrDefault(c => c.Tur == "tfhd");
                    if (tfhd != null)
                    {
                        int k = (int)tfhd.Bas + tfhd.Ust;
                        // Optional tfhd fields appear in flag order: 0x1 is a 64-bit base offset,
                        // 0x2 is a skipped description index, and 0x8, 0x10 and 0x20 are the
                        // default duration, size and flags.
                        var bay = U32(moof, k) & 0xFFFFFF; k += 8; // versiyon+bayraklar + track_ID
                        if ((bay & 0x1) != 0) { taban = (long)U64(moof, k); k += 8; }
                        if ((bay & 0x2) != 0) k += 4;
                        if ((bay & 0x8) != 0) { ozSure = U32(moof, k); k += 4; }
                        if ((bay & 0x10) != 0) { ozBoy = U32(moof, k); k += 4; }
                        if ((bay & 0x20) != 0) { ozBayrak = U32(moof, k); k += 4; }
                    }
                    // Running data position: a trun without its own data offset continues right
                    // after the previous trun's data in the same traf.
                    var gun = taban; // varsayılan veri konumu: taban konum
                    foreach (var kut in cc.Where(c => c.Tur == "trun"))
                    {
                        int k = (int)kut.Bas + kut.Ust;
                        var bay = U32(moof, k) & 0xFFFFFF; k += 4;
                        var sayi = U32(moof, k); k += 4;
                        // The data offset is a signed 32-bit value added to the base.
                        if ((bay & 0x1) != 0) { gun = taban + (int)U32(moof, k); k += 4; }
                        // The first-sample flags apply to sample 0 only, and per-sample flags
                        // (0x400) still override them.
                        var ilkDeger = (bay & 0x4) != 0;
                        uint ilkBayrak = 0;
                        if (ilkDeger) { ilkBayrak = U32(moof, k); k += 4; }

                        var obek = new Obek { Kaynak = gun, Adet = (int)sayi };
                        for (uint i = 0; i < sayi; i++)
                        {
                            var o = new Ornek { Sure = ozSure, Boy = ozBoy };
                            uint bayrak = i == 0 && ilkDeger ? ilkBayrak : ozBayrak;
                            // Per-sample fields follow in a fixed order (duration, size, flags,
                            // composition offset), and each present field consumes 4 bytes.
                            if ((bay & 0x100) != 0) { o.Sure = U32(moof, k); k += 4; }
                            if ((bay & 0x200) != 0) { o.Boy = U32(moof, k); k += 4; }
                            if ((bay & 0x400) != 0) { bayrak = U32(moof, k); k += 4; }
                            if ((bay & 0x800) != 0) { o.Kayma = (int)U32(moof, k); k += 4; }
                            // 0x10000 is the sample_is_non_sync_sample bit.
                            o.Anahtar = (bayrak & 0x10000) == 0; // eşzamanlı olmayan örnek bayrağı yok = anahtar kare
                            obek.Boy += o.Boy;
                            ornekler.Add(o);
                        }
                        // The run must lie entirely within the source file, because it is copied
                        // verbatim later.
                        if (gun < 0 || gun + obek.Boy > f.Length) throw new InvalidDataException("parça dosyanın dışında");
                        if (sayi > 0) obekler.Add(obek);
                        gun += obek.Boy;
                    }
                }
            }
            if (ornekler.Count == 0) throw new InvalidDataException("örnek yok");

            ulong toplam = 0;
            foreach (var o in ornekler) toplam += o.Sure;
            uint hiz = 1000, ortam = 1000;
            var mvhd = cocuk.FirstOrDefault(k => k.Tur == "mvhd");
            // The timescale follows version/flags and the creation and modification times:
            // 4+4+4=12 bytes in version 0, and 4+8+8=20 in version 1.
            if (mvhd != null) hiz = U32(moov, (int)mvhd.Bas + mvhd.Ust + (moov[mvhd.Bas + mvhd.Ust] == 1 ? 20 : 12));
            var trak = cocuk.First(k => k.Tur == "trak");
            var mdia = Cocuklar(moov, (int)trak.Bas + trak.Ust, (int)(trak.Bas + trak.Boy)).FirstOrDefault(k => k.Tur == "mdia");
            if (mdia == null) throw new InvalidDataException("mdia yok");
            var mdhd = Cocuklar(moov, (int)mdia.Bas + mdia.Ust, (int)(mdia.Bas + mdia.Boy)).FirstOrDefault(k => k.Tur == "mdhd");
            if (mdhd != null) ortam = U32(moov, (int)mdhd.Bas + mdhd.Ust + (moov[mdhd.Bas + mdhd.Ust] == 1 ? 20 : 12));
            // Rescales media ticks to the movie timescale. For example, 900000 ticks at 90000 with
            // hiz 1000 give 10000; a zero media timescale leaves the sum unscaled.
            ulong filmSure = ortam == 0 ? toplam : toplam * hiz / ortam;

            // --- örnek tabloları ---
            var sures = new List<uint> { 0 };
            for (int i = 0; i < ornekler.Count;)
            {
                int j = i;
                while (j < ornekler.Count && ornekler[j].Sure == ornekler[i].Sure) j++;
                sures.Add((uint)(j - i)); sures.Add(ornekler[i].Sure);
                i = j;
            }
            sures[0] = (uint)((sures.Count - 1) / 2);

            byte[] ctts = null;
            // ctts is written only when some offset is nonzero. It uses version 1 when any offset
            // is negative, storing the signed value's bit pattern.
            if (ornekler.Exists(o => o.Kayma != 0))
            {
                var l = new List<uint> { 0 };
                for (int i = 0; i < ornekler.Count;)
                {
                    int j = i;
                    while (j < ornekler.Count && ornekler[j].Kayma == ornekler[i].Kayma) j++;
                    l.Add((uint)(j - i)); l.Add((uint)ornekler[i].Kayma);
                    i = j;
                }
                l[0] = (uint)((l.Count - 1) / 2);
                ctts = KutuYap("ctts", Sayilar(ornekler.Exists(o => o.Kayma < 0) ? (byte)1 : (byte)0, l));
            }

            byte[] stss = null;
            // stss is omitted when every sample is a sync sample; the indices are 1-based.
            if (ornekler.Exists(o => !o.Anahtar))
            {
                var l = new List<uint> { 0 };
                for (int i = 0; i < ornekler.Count; i++) if (ornekler[i].Anahtar) l.Add((uint)(i + 1));
                l[0] = (uint)(l.Count - 1);
                stss = KutuYap("stss", Sayilar(0, l));
            }

            // A sample_size of 0 means per-sample sizes follow the count.
            var stszL = new List<uint> { 0, (uint)ornekler.Count };
            stszL.AddRange(ornekler.Select(o => o.Boy));

            // stsc: örnekleri öbek öbek eşler (sample_description_index = 1)
            var stscL = new List<uint> { 0 };
            // An entry is added only when samples-per-chunk changes. Chunk counts 30,30,12 give
            // (1,30,1) and (3,12,1).
            for (int i = 0; i < obekler.Count; i++)
                if (i == 0 || obekler[i].Adet != obekler[i - 1].Adet) { stscL.Add((uint)(i + 1)); stscL.Add((uint)obekler[i].Adet); stscL.Add(1); }
            stscL[0] = (uint)((stscL.Count - 1) / 3);

            // İki geçiş: veri konumları moov boyutuna bağlı
            var sttsB = KutuYap("stts", Sayilar(0, sures));
            var stszB = KutuYap("stsz", Sayilar(0, stszL));
            var stscB = KutuYap("stsc", Sayilar(0, stscL));
            // co64 holds the entry count and a 64-bit offset per chunk, laid back to back from
            // veriBas in obekler order. Because each offset is a fixed 8 bytes, the moov length
            // does not depend on veriBas, so the draft built with 0 has the final size.
            Func<long, byte[]> kurulan = veriBas =>
            {
                var g = new byte[8 + obekler.Count * 8];
                Y32(g, 4, (uint)obekler.Count);
                long k = veriBas;
                for (int i = 0; i < obekler.Count; i++) { Y64(g, 8 + i * 8, (ulong)k); k += obekler[i].Boy; }
                var c = new List<byte[]> { sttsB };
                if (ctts != null) c.Add(ctts);
                if (stss != null) c.Add(stss);
                c.Add(stscB); c.Add(stszB);
                c.Add(KutuYap("co64", g));
                // Passing moovK.Bas as fark maps file offsets into the moov buffer.
                return Kur(moov, moovK.Bas, moovK, c, toplam, filmSure);
            };
            var ftyp = KutuYap("ftyp", Encoding.ASCII.GetBytes("isom"), new byte[] { 0, 0, 2, 0 }, Encoding.ASCII.GetBytes("isomiso2avc1mp41"));
            var boyTaslak = kurulan(0).Length;
            long medBoy = obekler.Sum(o => o.Boy);
            // Media data starts after ftyp, moov and the 16-byte mdat header.
            var veriBas = ftyp.Length + boyTaslak + 16; // mdat başlığı 16 bayt (64 bit boy)
            var sonMoov = kurulan(veriBas);

            using (var o = new FileStream(hedef, FileMode.Create, FileAccess.Write))
            {
                o.Write(ftyp, 0, ftyp.Length);
                o.Write(sonMoov, 0, sonMoov.Length);
                var md = new byte[16];
                // A size field of 1 marks a 64-bit size, which covers the header plus all the
                // data.
                Y32(md, 0, 1); Encoding.ASCII.GetBytes("mdat", 0, 4, md, 4); Y64(md, 8, (ulong)(16 + medBoy));
                o.Write(md, 0, 16);
                var tampon = new byte[1024 * 1024];
                // The copy order must match the offset order written into co64.
                foreach (var ob in obekler)
                {
                    f.Position = ob.Kaynak;
                    long kalan = ob.Boy;
                    while (kalan > 0) { var n = f.Read(tampon, 0, (int)Math.Min(tampon.Length, kalan)); if (n <= 0) throw new EndOfStreamException(); o.Write(tampon, 0, n); kalan -= n; }
                }
            }
        }
    }

    /// <summary>
    /// Kur descends only into these containers; every other box is copied whole.
    /// </summary>
    private static readonly string[] Kaplar = { "moov", "trak", "mdia", "minf", "stbl" };

    /// <summary>
    /// Ağacı yeniden kurar: mvhd/tkhd/mdhd süreleri düzeltilir; moov altındaki mvex atlanır;
    /// stbl'de yalnız stsd korunur, diğer tabloların yerine yenileri yazılır.
    /// </summary>
    private static byte[] Kur(byte[] b, long fark, Kutu k, List<byte[]> yeniStbl, ulong izSure, ulong filmSure)
    {
        // fark shifts file offsets to buffer offsets at the top call only; recursive calls pass 0
        // because child offsets from Cocuklar are already relative to b.
        var kopya = new Kutu { Tur = k.Tur, Bas = k.Bas - fark, Boy = k.Boy, Ust = k.Ust };
        if (Array.IndexOf(Kaplar, k.Tur) < 0)
        {
            var o = Al(b, kopya);
            var baslik = k.Ust;
            bool v1 = o.Length > baslik && o[baslik] == 1;
            try
            {
                // The duration offsets past the header are 16/24 (v0/v1) for mvhd and mdhd, and
                // 20/28 for tkhd, which also holds a track_ID and a reserved field. Version 0
                // clamps the value to 32 bits. tkhd takes the movie-timescale duration.
                if (k.Tur == "mvhd") { if (v1) Y64(o, baslik + 24, filmSure); else Y32(o, baslik + 16, (uint)Math.Min(filmSure, uint.MaxValue)); }
                if (k.Tur == "tkhd") { if (v1) Y64(o, baslik + 28, filmSure); else Y32(o, baslik + 20, (uint)Math.Min(filmSure, uint.MaxValue)); }
                if (k.Tur == "mdhd") { if (v1) Y64(o, baslik + 24, izSure); else Y32(o, baslik + 16, (uint)Math.Min(izSure, uint.MaxValue)); }
            }
            catch (IndexOutOfRangeException) { }
            return o;
        }

        var cocuk = new List<byte[]>();
        foreach (var c in Cocuklar(b, (int)(k.Bas - fark) + k.Ust, (int)(k.Bas - fark + k.Boy)))
        {
            if (k.Tur == "moov" && c.Tur == "mvex") continue; // parçalı yapı başlığı düz dosyada gereksiz
            // Only stsd survives from the old stbl; the new tables are appended after it.
            if (k.Tur == "stbl") { if (c.Tur == "stsd") cocuk.Add(Al(b, c)); } // tabloları yenilerinden yaz
            else cocuk.Add(Kur(b, 0, c, yeniStbl, izSure, filmSure));
        }
        if (k.Tur == "stbl") cocuk.AddRange(yeniStbl);
        return KutuYap(k.Tur, cocuk.ToArray());
    }
}
