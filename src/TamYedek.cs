/*
 * Takes full snapshots of the FiveM app's mod folders listed in Klasorler, leaving out files that
 * PackMotoru.ResmiDosya reports, and restores them. Snapshots go into per-snapshot folders under
 * the "tam-yedek" directory in Yol.Cf. When a file's size and last-write time match the newest
 * existing snapshot, Al hard-links it; otherwise it copies it, so later snapshots cost only what
 * changed. A bilgi.json beside each snapshot holds what Liste reads back. Al and GeriYukle set the
 * shared Suruyor flag, and Al, Sil and GeriYukle run under PackMotoru.Kilit and fire Degisti when
 * they finish. TamYedekSatiri draws one snapshot as a card row with restore and, for non-first
 * snapshots, delete buttons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal static class TamYedek
{
    /// <summary>Son beş yedek tutulur. "İlki" bu sayıya girmez.</summary>
    private const int EnFazla = 5;

    /// <summary>
    /// Paths are relative to Yol.FiveMApp and are kept under the same relative layout inside a
    /// snapshot. They decide both what Al captures and what GeriYukle may delete.
    /// </summary>
    public static readonly string[] Klasorler = new[]
    {
        "mods", @"citizen\common\data", @"citizen\common\shaders", @"citizen\platform\data",
        @"citizen\platform\textures", @"citizen\platform\audio", "plugins"
    };

    /// <summary>
    /// Returns false when the link cannot be made; Al then falls back to a normal copy.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool CreateHardLink(string yeniDosya, string varOlanDosya, IntPtr guvenlik);

    /// <summary>
    /// One snapshot as read from its bilgi.json. Id is the folder name, and Boy is the summed
    /// source size, so linked files count in full.
    /// </summary>
    public class Kayit
    {
        public string Id, Neden;
        public DateTime Tarih;
        public bool Ilk;
        public int Dosya;
        public long Boy;
    }

    /// <summary>
    /// Kept volatile so other threads polling these see the current values. SonDurum holds the last
    /// progress message and is null while idle.
    /// </summary>
    public static volatile bool Suruyor;
    public static volatile string SonDurum;
    public static Action Degisti;

    private static string Kok { get { return Path.Combine(Yol.Cf, "tam-yedek"); } }
    private static string AyarDosyasi { get { return Path.Combine(Kok, "ayar.json"); } }

    /// <summary>Sor / Her zaman / Hayır.</summary>
    public static string PackOncesi
    {
        // A missing file, a parse failure or any stored value other than "her_zaman" or "hic"
        // yields "sor".
        get
        {
            try
            {
                if (File.Exists(AyarDosyasi))
                {
                    string v = Veri.S(Veri.Json(File.ReadAllText(AyarDosyasi)), "pack_oncesi");
                    if (v == "her_zaman" || v == "hic") return v;
                }
            }
            catch { }
            return "sor";
        }
        // Overwrites the whole settings file with this single key without validating the value.
        // Write failures are ignored, so the getter keeps returning the old setting.
        set
        {
            try
            {
                Directory.CreateDirectory(Kok);
                File.WriteAllText(AyarDosyasi,
                    new JavaScriptSerializer().Serialize(
                        new Dictionary<string, object> { { "pack_oncesi", value } }));
            }
            catch { }
        }
    }

    /// <summary>Alınmış tam yedekleri yeniden eskiye listeler.</summary>
    public static List<Kayit> Liste()
    {
        var l = new List<Kayit>();
        if (!Directory.Exists(Kok)) return l;
        // A folder without a readable bilgi.json is skipped. Because Al writes that file last, a
        // snapshot that never finished is not listed.
        foreach (var d in Directory.GetDirectories(Kok))
        {
            try
            {
                var b = Veri.Json(File.ReadAllText(Path.Combine(d, "bilgi.json")));
                // A failed parse leaves DateTime.MinValue, which sorts such an entry last.
                DateTime t; DateTime.TryParse(Veri.S(b, "tarih"), out t);
                long boy; long.TryParse(Veri.S(b, "boy"), out boy);
                int dos; int.TryParse(Veri.S(b, "dosya"), out dos);
                l.Add(new Kayit
                {
                    Id = Path.GetFileName(d),
                    Neden = Veri.S(b, "neden"),
                    Tarih = t,
                    Ilk = Veri.S(b, "ilk") == "True",
                    Dosya = dos,
                    Boy = boy
                });
            }
            catch { }
        }
        // Newest first; Al's anchor choice and Temizle's Skip both depend on this order.
        return l.OrderByDescending(x => x.Tarih).ToList();
    }

    /// <summary>
    /// A snapshot's files sit in its "dosyalar" subfolder, with bilgi.json one level up.
    /// </summary>
    private static string Dosyalar(string id) { return Path.Combine(Kok, id, "dosyalar"); }

    private static bool Resmi(string goreli)
    {
        return PackMotoru.ResmiDosya(goreli.Replace('\\', '/'));
    }

    /// <summary>Yedeklenen kök klasörlerdeki her şey; resmi dosyalar hariç.</summary>
    private static SortedDictionary<string, string> Kaynaklar()
    {
        // Keys are relative paths compared case-insensitively, as Windows paths are; values are
        // full source paths.
        var d = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var k in Klasorler)
        {
            string dizin = Path.Combine(Yol.FiveMApp, k);
            if (!Directory.Exists(dizin)) continue;
            foreach (var f in Directory.GetFiles(dizin, "*", SearchOption.AllDirectories))
            {
                // For example, a FiveMApp of "C:\F\app\" trims to 8 characters, and skipping 9
                // turns "C:\F\app\mods\a.rpf" into "mods\a.rpf".
                string g = f.Substring(Yol.FiveMApp.TrimEnd('\\').Length + 1);
                if (!Resmi(g)) d[g] = f;
            }
        }
        return d;
    }

    /// <summary>
    /// Tam yedek alır.
    /// Önceki yedekle aynı dosya bilgisi (boyut + tarih) tutuyorsa sabit bağlanır;
    /// fark varsa kopyalanır. Yani: ilk yedek büyük, arkasından yalnız değişenler kadar.
    /// </summary>
    /// <param name="tut">Temizlikte silinmeyecek yedek (geri yüklenen).</param>
    public static string Al(string neden, Action<string> durum, string tut = null)
    {
        // Checked before taking the lock, so a bad path returns at once.
        if (!Yol.FiveMGecerli(Yol.FiveMApp)) return "FiveM bulunamadı (" + Yol.FiveMApp + ").";

        // Shared with PackMotoru so a snapshot never runs alongside pack work. GeriYukle calls
        // this while already holding the lock, which works because the monitor is reentrant on the
        // same thread.
        lock (PackMotoru.Kilit)
        {
            Suruyor = true;
            // Two snapshots started in the same second get the suffixes "_2", "_3" and so on. Each
            // retry re-reads the clock.
            var kimlik = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            int say = 2;
            while (Directory.Exists(Path.Combine(Kok, kimlik)))
                kimlik = DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + say++;
            var cikti = Dosyalar(kimlik);
            try
            {
                durum("Tam yedek hazırlanıyor...");
                var kaynaklar = Kaynaklar();

                // Çapa = en son mevcut yedek (ilki dahil)
                string capa = null;
                // The anchor is the newest listed snapshot, first one included. The new folder has
                // no bilgi.json yet, so it cannot be its own anchor.
                var son = Liste().FirstOrDefault();
                if (son != null) capa = Dosyalar(son.Id);

                Directory.CreateDirectory(cikti);
                int i = 0; long toplamBoy = 0;
                foreach (var kv in kaynaklar)
                {
                    i++;
                    // Reports progress on items 1, 26, 51 and so on, to limit callback traffic.
                    if (i % 25 == 1) { SonDurum = "Tam yedek alınıyor: " + i + " / " + kaynaklar.Count; durum(SonDurum); }

                    string hedef = Path.Combine(cikti, kv.Key);
                    Directory.CreateDirectory(Path.GetDirectoryName(hedef));

                    var bilgi = new FileInfo(kv.Value);
                    toplamBoy += bilgi.Length;

                    bool baglandi = false;
                    if (capa != null)
                    {
                        var onceki = new FileInfo(Path.Combine(capa, kv.Key));
                        // Only size and UTC write time are compared; file contents are never read.
                        if (onceki.Exists
                            && onceki.Length == bilgi.Length
                            && onceki.LastWriteTimeUtc == bilgi.LastWriteTimeUtc)
                        {
                            baglandi = CreateHardLink(hedef, onceki.FullName, IntPtr.Zero);
                        }
                    }
                    if (!baglandi)
                    {
                        // Sharing ReadWrite and Delete lets the copy open a file that another
                        // process still holds open.
                        using (var src = new FileStream(kv.Value, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        using (var dst = new FileStream(hedef, FileMode.Create, FileAccess.Write))
                            src.CopyTo(dst, 1024 * 1024);
                        // Stamping the source time on the copy lets the next snapshot link to it
                        // and lets a restore skip it.
                        File.SetLastWriteTimeUtc(hedef, bilgi.LastWriteTimeUtc);
                    }
                }

                // Written last, so Liste only ever sees complete snapshots.
                File.WriteAllText(Path.Combine(Kok, kimlik, "bilgi.json"),
                    new JavaScriptSerializer().Serialize(new Dictionary<string, object>
                    {
                        { "tarih", DateTime.Now.ToString("s") },
                        { "neden", neden },
                        { "ilk", (neden == "ilk").ToString() },
                        { "dosya", kaynaklar.Count },
                        { "boy", toplamBoy },
                        { "fivem", Yol.FiveMApp }
                    }));

                // Passing tut keeps the snapshot a restore is about to use from being pruned.
                Temizle(tut);
                return null;
            }
            catch (Exception e)
            {
                // Removes the partial snapshot folder; errors during that removal are ignored.
                try { Directory.Delete(Path.Combine(Kok, kimlik), true); } catch { }
                return "Tam yedek alınamadı: " + e.Message;
            }
            finally
            {
                Suruyor = false; SonDurum = null;
                // Listeners are notified even after a failure, and an exception thrown by one of
                // them is swallowed.
                var d = Degisti; if (d != null) { try { d(); } catch { } }
            }
        }
    }

    /// <summary>İlki hariç beş yedek tutar; fazlası silinir. İlk yedek ve tut silinmez.</summary>
    private static void Temizle(string tut)
    {
        // Liste is newest first, so skipping five non-first entries leaves exactly the oldest
        // surplus. The first backup and the one being restored are never counted or deleted.
        var eski = Liste().Where(x => !x.Ilk && x.Id != tut).Skip(EnFazla).ToList();
        foreach (var x in eski)
        {
            // A folder that cannot be deleted stays listed and is tried again at the next cleanup.
            try { Directory.Delete(Path.Combine(Kok, x.Id), true); } catch { }
        }
    }

    public static string Sil(string id)
    {
        // Validates the id before it is joined into a path. Nothing here refuses the first
        // snapshot; only the row hides its delete button.
        if (!Veri.GuvenliAd(id)) return "Geçersiz yedek.";
        lock (PackMotoru.Kilit)
        {
            try { Directory.Delete(Path.Combine(Kok, id), true); return null; }
            catch (Exception e) { return "Silinemedi: " + e.Message; }
            finally { var d = Degisti; if (d != null) { try { d(); } catch { } } }
        }
    }

    /// <summary>
    /// Tam yedeğe DÖNDÜRÜR: yedekte olmayan dosyalar gider, yedekteki olanlar içeri konur.
    /// Önce şu anki durumun tam yedeği ("geri için") alınır — yedekten dönme de GERİ ALINABİLİR.
    /// </summary>
    public static string GeriYukle(string id, Action<string> durum)
    {
        if (!Veri.GuvenliAd(id) || !Directory.Exists(Dosyalar(id))) return "Yedek bulunamadı.";
        if (!Yol.FiveMGecerli(Yol.FiveMApp)) return "FiveM bulunamadı (" + Yol.FiveMApp + ").";

        lock (PackMotoru.Kilit)
        {
            // Snapshots the current state first, passing id as tut so cleanup keeps the target. If
            // this fails, nothing in FiveM has been touched yet.
            string hata = Al("geri_yukleme", durum, id);
            if (hata != null) return hata + "\nFiveM'e dokunulmadı.";

            Suruyor = true;
            try
            {
                // 1) kurulu pack kaldırılır
                string h = PackMotoru.Kaldir(durum);
                // Returns before any file has been deleted if removing the pack fails.
                if (h != null) return h + "\nYedek geri yüklenmedi.";

                var yedek = Dosyalar(id);
                var atlanan = new List<string>();

                // 2) yedekte olmayan tüm pack dosyaları gider
                durum("Yedekte olmayan dosyalar kaldırılıyor...");
                // Rescans after the pack has been removed. Every non-official file with no
                // counterpart in the snapshot is deleted, and any failure is recorded rather than
                // stopping the run.
                foreach (var kv in Kaynaklar())
                {
                    if (!File.Exists(Path.Combine(yedek, kv.Key)))
                    {
                        try { File.Delete(kv.Value); }
                        catch (Exception e) { atlanan.Add(kv.Key + ": " + e.Message); }
                    }
                }

                // 3) yedekteki dosyalar geri konur
                var dosyalar = Directory.GetFiles(yedek, "*", SearchOption.AllDirectories);
                int s = 0;
                foreach (var f in dosyalar)
                {
                    string g = f.Substring(yedek.Length + 1);
                    // Official files are never written back into the game folder.
                    if (Resmi(g)) continue;
                    if (++s % 25 == 1) durum("Yedek geri yükleniyor: " + s + " / " + dosyalar.Length);
                    string hedef = Path.Combine(Yol.FiveMApp, g);
                    try
                    {
                        var bilgi = new FileInfo(f);
                        var mevcut = new FileInfo(hedef);
                        // Skips files whose size and UTC time already match, such as ones left
                        // untouched since the snapshot.
                        if (mevcut.Exists && mevcut.Length == bilgi.Length && mevcut.LastWriteTimeUtc == bilgi.LastWriteTimeUtc)
                            continue;
                        Directory.CreateDirectory(Path.GetDirectoryName(hedef));
                        // Copies with overwrite and then restores the write time, so later
                        // snapshots can link to these files.
                        File.Copy(f, hedef, true);
                        File.SetLastWriteTimeUtc(hedef, bilgi.LastWriteTimeUtc);
                    }
                    catch (Exception e) { atlanan.Add(g + ": " + e.Message); }
                }

                // 4) tarama sıfırlanır
                PackMotoru.TaramayiSifirla();

                // Shows at most five failures. Everything else has already been restored by this
                // point.
                if (atlanan.Count > 0)
                    return "Bazı dosyalar geri konamadı (FiveM açık olabilir):\n" + string.Join("\n", atlanan.Take(5));
                return null;
            }
            finally
            {
                Suruyor = false;
                var d = Degisti; if (d != null) { try { d(); } catch { } }
            }
        }
    }

    /// <summary>İlk yedek yoksa arka planda alır (tek sefer).</summary>
    public static void IlkYedek()
    {
        // Runs on a thread-pool thread. It does nothing if FiveM is invalid or a first snapshot
        // already exists, and it discards progress messages.
        ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                if (!Yol.FiveMGecerli(Yol.FiveMApp)) return;
                if (Liste().Any(x => x.Ilk)) return;
                Al("ilk", m => { });
            }
            catch { }
        });
    }

    /// <summary>
    /// Any reason other than the three listed, whether null or unknown, is shown as a manual
    /// snapshot.
    /// </summary>
    public static string NedenMetni(Kayit k)
    {
        switch (k.Neden)
        {
            case "ilk": return "İlk yedek · QuaraNix'i ilk açtığında";
            case "pack": return "Pack kurmadan önce";
            case "geri_yukleme": return "Geri yüklemeden önceki hâli";
            default: return "Elle alındı";
        }
    }

    /// <summary>
    /// Uses 1024-based units. For example, 1536 bytes gives "1 KB" through integer division, and 0
    /// bytes also gives "1 KB" because of Math.Max. 1.5 × 1024³ bytes gives "1.5 GB", with the
    /// decimal separator set by the current culture.
    /// </summary>
    public static string BoyMetni(long b)
    {
        if (b >= 1024L * 1024 * 1024) return (b / (1024.0 * 1024 * 1024)).ToString("0.0") + " GB";
        if (b >= 1024L * 1024) return (b / (1024.0 * 1024)).ToString("0") + " MB";
        return Math.Max(1, b / 1024).ToString() + " KB";
    }
}

/// <summary>Bir tam yedek satırı: geri yükle + sil (ilk yedek silinmez).</summary>
internal class TamYedekSatiri : Blok
{
    private readonly string baslik, alt;
    private readonly bool ilk;
    private readonly Dugme geri, sil;

    /// <summary>
    /// Both texts are built once here, and the callbacks run on button clicks. The delete button
    /// exists only for snapshots that are not the first.
    /// </summary>
    public TamYedekSatiri(TamYedek.Kayit k, Action geriYukle, Action silFn)
    {
        baslik = k.Tarih.ToString("dd.MM.yyyy HH:mm");
        alt = TamYedek.NedenMetni(k) + " · " + k.Dosya + " dosya · " + TamYedek.BoyMetni(k.Boy);
        ilk = k.Ilk;

        geri = new Dugme("Geri yükle", "\uE777") { Renk = R.Vurgu };
        geri.Click += delegate { geriYukle(); };
        Controls.Add(geri);

        if (!k.Ilk)
        {
            sil = new Dugme("Sil", "\uE74D") { Ikincil = true };
            sil.Click += delegate { silFn(); };
            Controls.Add(sil);
        }
    }

    /// <summary>
    /// Places the buttons right to left, 14 px from the edge with an 8 px gap, and returns a fixed
    /// height of 64. For example, with g=600, a delete button 80 wide lands at x=506, and a restore
    /// button 120 wide lands at 498−120=378.
    /// </summary>
    public override int Yerlestir(int g)
    {
        int sag = g - 14;
        if (sil != null)
        {
            sil.Size = new Size(sil.TercihGenislik(), 36);
            sag -= sil.Width;
            sil.Location = new Point(sag, 14);
            sag -= 8;
        }
        geri.Size = new Size(geri.TercihGenislik(), 36);
        sag -= geri.Width;
        geri.Location = new Point(sag, 14);
        return 64;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(R.Zemin);
        // The first snapshot gets an amber border and icon; all others get grey.
        var kenar = ilk ? R.Hex("#f59e0b") : R.Hex("#8d97a9");
        R.Kutu(g, new RectangleF(0.5f, 0.5f, Width - 1, Height - 1), 12, R.Kart, R.Saydam(kenar, 70));

        R.Yaz(g, "\uE81C", R.Ikon(14), new Rectangle(18, 0, 24, Height), kenar, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);

        // Text is clipped 12 px left of the restore button, so this relies on Yerlestir having
        // already positioned it.
        int sagSinir = geri.Left - 12;
        R.Yaz(g, baslik + (ilk ? "  ·  silinmez" : ""), R.Y(11, true), new Rectangle(52, 12, sagSinir - 52, 22), R.Metin, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
        R.Yaz(g, alt, R.Y(9.5f), new Rectangle(52, 34, sagSinir - 52, 20), R.Ikincil, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
    }
}
