/*
 * Runs screen recording as a separate single-instance process with a hidden window. KayitMotoru
 * guards the instance with a named mutex, starts the process when recording is enabled and reports
 * a status text. KayitEkrani captures the foreground window's monitor on a background thread at
 * the target rate into a HalkaBuffer. An Alt+digit hotkey starts a writer thread that writes the
 * last N minutes from the buffer to an AVI, then appends live frames until Alt+0 or shutdown. The
 * threads share kayitDevam, the live queue guarded by liveKilit, and kayitG/kayitY.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// QuaraNix yerleşik kayıt motoru: hayalet pencere + tampon + AVI/MJPEG yazıcı.
/// Ayrı bir işlem olarak çalışır (--kayit), Replay Buffer gibi ekranı sürekli yakalar;
/// "Son X dk" tuşuyla o ana kadar biriken kareler + canlı akış birleştirilip dosyaya yazılır.
/// </summary>
static class KayitMotoru
{
    const string Kilit = @"Local\QuaraNixKayit";
    public static void Calistir()
    {
        bool ilk;
        // The mutex is created already owned and held by the using block for the whole message
        // loop; a second launch finds it in place and returns at once.
        using (new Mutex(true, Kilit, out ilk))
        {
            if (!ilk) return; // zaten bir kayıt motoru çalışıyor
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new KayitEkrani());
        }
    }
    public static bool Calisiyor
    {
        // Opening the mutex by name succeeds while an engine holds it; the Local prefix limits the
        // name to the current session.
        get { try { using (Mutex.OpenExisting(Kilit)) { return true; } } catch { return false; } }
    }
    public static void Baslat()
    {
        if (Calisiyor) return;
        if (!KayitAyar.Oku().Acik) return;
        // The engine is this same executable started with --kayit, and a failed launch is ignored.
        try { Process.Start(new ProcessStartInfo(Application.ExecutablePath, "--kayit") { UseShellExecute = false }); } catch { }
    }
    public static string Ozet()
    {
        KayitAyar a = KayitAyar.Oku();
        if (!a.Acik) return "Kapalı";
        // If recording is enabled in the settings but no engine mutex exists yet, the status reads
        // as starting.
        if (!Calisiyor) return "Açık · Başlatılıyor";
        return "Aktif · " + a.TamponDakika + " dk tampon · Alt+" + a.Geri1 + "/" + a.Geri2 + "/" + a.Geri3;
    }
}

class KayitEkrani : Form
{
    const int WM_HOTKEY = 0x0312;
    const int MOD_ALT = 0x0001;
    const int TUS_1 = 1, TUS_2 = 2, TUS_3 = 3, TUS_DUR = 4;

    HalkaBuffer tampon;
    volatile bool calissin = true;
    Thread yakalamaThr, kayitThr;
    volatile bool kayitDevam;
    Queue<byte[]> liveKuyruk;
    readonly object liveKilit = new object();
    ImageCodecInfo jpegEnkodeci;
    EncoderParameters jpegParam;
    KayitAyar ayar;
    DateTime ayarZamani = DateTime.MinValue;

    // Son yakalanan karenin boyutu.
    int yakalananG, yakalananY;
    // Size of the AVI being written; live frames of another size are left out of it.
    int kayitG, kayitY;
    System.Windows.Forms.Timer zamanlayici;

    public KayitEkrani()
    {
        // Görünmez/boyutsuz hayalet pencere (görev çubuğunda gözükmesin).
        this.FormBorderStyle = FormBorderStyle.None;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.Manual;
        // A 1×1 window far off screen still has a handle, which is what hotkey messages are sent
        // to.
        this.Location = new Point(-32000, -32000);
        this.Size = new Size(1, 1);

        ayar = KayitAyar.Oku();
        // If no JPEG encoder is found, this stays null and YakalaJpeg saves with the default
        // quality.
        jpegEnkodeci = ImageCodecInfo.GetImageEncoders().FirstOrDefault(e => e.FormatID == ImageFormat.Jpeg.Guid);
        JpegParamYenile();
        tampon = new HalkaBuffer(ayar.TamponDakika);

        // Capture runs on a background thread, so it does not keep the process alive after the
        // message loop ends.
        yakalamaThr = new Thread(YakalaDongu) { IsBackground = true, Name = "QuaraNix-Kayit-Yakala" };
        yakalamaThr.Start();

        // Kayıt kapatıldıysa öz-sonlanma; başka değiştiyse tuşları/kaliteyi canlı güncelle.
        zamanlayici = new System.Windows.Forms.Timer();
        // A WinForms timer runs AyarBak on the window thread, the same thread that handles
        // hotkeys.
        zamanlayici.Interval = 2000;
        zamanlayici.Tick += delegate { AyarBak(); };
        zamanlayici.Start();
    }

    void JpegParamYenile()
    {
        // A new parameter set is built and then assigned in one step, so the capture thread sees
        // either the old quality or the new one.
        EncoderParameters p = new EncoderParameters(1);
        p.Param[0] = new EncoderParameter(Encoder.Quality, (long)ayar.JpegKalite);
        jpegParam = p;
    }

    /// <summary>2 sn'de bir çağrılır: ayar dosyası silindi/değişti mi, tampon süresi değişti mi, tuşlarda bir değişiklik var mı.</summary>
    void AyarBak()
    {
        try
        {
            // The file's UTC write time is the change signal, and a missing file counts as
            // MinValue. On the first tick with an existing file, the time differs from the initial
            // MinValue, so settings reload and hotkeys are registered again once.
            DateTime simdi = File.Exists(KayitAyar.Dosya) ? File.GetLastWriteTimeUtc(KayitAyar.Dosya) : DateTime.MinValue;
            if (simdi == ayarZamani) return;
            ayarZamani = simdi;
            KayitAyar yeni = KayitAyar.Oku();
            // Turning recording off, or deleting the file (Oku then returns defaults with Acik
            // false), stops capture, signals the writer and ends the message loop.
            if (!yeni.Acik) { calissin = false; KaydiBitir(); Application.Exit(); return; }
            ayar = yeni;
            JpegParamYenile();
            tampon.AyarDegistir(ayar.TamponDakika);
            // Tuşları yeni ayarlarla yeniden kaydet.
            TuslariCoz();
            TuslariKaydet();
        }
        catch { }
    }

    /// <summary>Pencere tutamağı oluşunca kısayolları kaydet.</summary>
    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        TuslariKaydet();
    }

    /// <summary>Dakikadan VK kodu (1-9 → '1'..'9', aksi halde 0).</summary>
    static int TusKodu(int dakika) { return (dakika >= 1 && dakika <= 9) ? 0x30 + dakika : 0; }

    void TuslariKaydet()
    {
        // This is called from both OnHandleCreated and AyarBak; without a handle there is no
        // window to register hotkeys on.
        if (!IsHandleCreated) return;
        RegisterHotKey(Handle, TUS_1, MOD_ALT, TusKodu(ayar.Geri1));
        RegisterHotKey(Handle, TUS_2, MOD_ALT, TusKodu(ayar.Geri2));
        RegisterHotKey(Handle, TUS_3, MOD_ALT, TusKodu(ayar.Geri3));
        RegisterHotKey(Handle, TUS_DUR, MOD_ALT, 0x30); // Alt+0 her zaman "durdur"
    }

    void TuslariCoz()
    {
        if (!IsHandleCreated) return;
        // Ids 1 to 4 cover every hotkey registered above, so the old combinations are released
        // before the new ones are registered.
        for (int i = 1; i <= 4; i++) UnregisterHotKey(Handle, i);
    }

    protected override void WndProc(ref Message m)
    {
        if (m.Msg == WM_HOTKEY)
        {
            int id = m.WParam.ToInt32();
            // The stop key works at any time, while the start keys are ignored during a recording.
            if (id == TUS_DUR) KaydiBitir();
            else if (!kayitDevam)
            {
                // The id maps back to its minute setting: id 2 with Geri2 = 5 registers as Alt+5
                // and starts a recording from five minutes back.
                int dk = id == TUS_1 ? ayar.Geri1 : id == TUS_2 ? ayar.Geri2 : id == TUS_3 ? ayar.Geri3 : 0;
                if (dk > 0) KaydiBaslat(dk);
            }
        }
        base.WndProc(ref m);
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct MonBilgi
    {
        /// <summary>
        /// cbSize must hold the struct size before GetMonitorInfo; the trailing string makes this
        /// the extended layout with the device name.
        /// </summary>
        public int cbSize;
        public int monL, monT, monR, monB;
        public int wrkL, wrkT, wrkR, wrkB;
        public int dwFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szDevice;
    }
    [DllImport("user32.dll")] static extern IntPtr GetForegroundWindow();
    [DllImport("user32.dll")] static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern bool GetMonitorInfo(IntPtr hMonitor, ref MonBilgi lpmi);

    // Odaktaki pencerenin bulunduğu monitörün sınırları; bulunamazsa birincil monitör.
    Rectangle AktifMonitorSiniri()
    {
        IntPtr hwnd = GetForegroundWindow();
        if (hwnd != IntPtr.Zero)
        {
            MonBilgi mi = new MonBilgi();
            mi.cbSize = Marshal.SizeOf(typeof(MonBilgi));
            IntPtr mon = MonitorFromWindow(hwnd, 2 /*MONITOR_DEFAULTTONEAREST*/);
            // Left/top/right/bottom are turned into origin and size in virtual-screen coordinates,
            // so a monitor to the left of the primary has a negative X.
            if (mon != IntPtr.Zero && GetMonitorInfo(mon, ref mi))
                return new Rectangle(mi.monL, mi.monT, mi.monR - mi.monL, mi.monB - mi.monT);
        }
        return Screen.PrimaryScreen.Bounds;
    }

    // Verilen ekran bölgesini yakalayıp JPEG olarak kodlar.
    byte[] YakalaJpeg(Rectangle sinir)
    {
        using (Bitmap bmp = new Bitmap(sinir.Width, sinir.Height, PixelFormat.Format24bppRgb))
        using (Graphics g = Graphics.FromImage(bmp))
        {
            // The source is the monitor's screen position and the target is the bitmap origin, so
            // the bitmap holds only that monitor.
            g.CopyFromScreen(sinir.Location, Point.Empty, sinir.Size, CopyPixelOperation.SourceCopy);
            using (MemoryStream ms = new MemoryStream())
            {
                if (jpegEnkodeci != null) bmp.Save(ms, jpegEnkodeci, jpegParam);
                else bmp.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }
    }

    void YakalaDongu()
    {
        while (calissin)
        {
            // Errors other than an interrupt wait half a second and retry, so a failed capture
            // does not end the loop.
            try
            {
                // The period is recomputed every frame from the current settings: 15 fps gives 66
                // ms, 30 fps gives 33 ms, and it never drops below 16 ms.
                int periyot = Math.Max(16, 1000 / Math.Max(1, ayar.FpsHedef));
                Stopwatch swKare = Stopwatch.StartNew();
                Rectangle sinir = AktifMonitorSiniri();
                // The latest size is stored for KaydiBaslat, which uses it to choose which frames
                // a new recording accepts.
                yakalananG = sinir.Width;
                yakalananY = sinir.Height;
                byte[] jpeg = YakalaJpeg(sinir);
                KaydedilmisKare kare = new KaydedilmisKare { Zaman = DateTime.Now, Veri = jpeg, G = sinir.Width, Y = sinir.Height };
                tampon.Ekle(kare);
                // Kayıt süresince canlı akışa da ekle (tampon kareleri + bunlar AVI'ye birlikte yazılacak).
                if (kayitDevam && sinir.Width == kayitG && sinir.Height == kayitY)
                    lock (liveKilit) { if (liveKuyruk != null) liveKuyruk.Enqueue(jpeg); }
                // Capture and encoding time are subtracted; a frame that took longer than the
                // period is followed at once by the next capture, so the real rate can fall below
                // the target.
                int kalan = periyot - (int)swKare.ElapsedMilliseconds;
                if (kalan > 1) Thread.Sleep(kalan);
            }
            catch (ThreadInterruptedException) { break; }
            catch { Thread.Sleep(500); }
        }
    }

    void KaydiBaslat(int dakika)
    {
        if (kayitDevam) return; // zaten bir kayıt sürüyor
        // With Alt+3 and Geri3 = 3, frames from the last three minutes are taken, as far as the
        // buffer still holds them.
        DateTime t0 = DateTime.Now.AddMinutes(-dakika);
        // Before the first capture has finished, the primary screen size is used instead.
        int g = yakalananG > 0 ? yakalananG : Screen.PrimaryScreen.Bounds.Width;
        int y = yakalananY > 0 ? yakalananY : Screen.PrimaryScreen.Bounds.Height;
        var eskiKareler = tampon.GeriAl(t0, g, y);
        string yol = OlusturDosyaYolu();

        // A fresh queue is set before kayitDevam turns true, so the capture thread never adds to a
        // queue left from an earlier recording.
        lock (liveKilit) { liveKuyruk = new Queue<byte[]>(); }
        kayitG = g; kayitY = y;
        kayitDevam = true;
        // fps is read once; the AVI plays every frame at this fixed rate, so its timing matches
        // real time only when capture keeps up.
        int fps = ayar.FpsHedef;

        // Not a background thread: when recording is switched off or the form closes, the process
        // waits for the writer to finish the AVI.
        kayitThr = new Thread(() =>
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(yol));
                using (AviMjpegYazici yazici = new AviMjpegYazici(yol, g, y, fps))
                {
                    // Buffered frames are written first and live frames follow in capture order;
                    // the loop sleeps 5 ms whenever the queue is empty.
                    foreach (var k in eskiKareler) if (k.Veri != null) yazici.KareEkle(k.Veri);
                    while (kayitDevam)
                    {
                        byte[] kare = null;
                        lock (liveKilit) { if (liveKuyruk != null && liveKuyruk.Count > 0) kare = liveKuyruk.Dequeue(); }
                        if (kare != null) yazici.KareEkle(kare);
                        else Thread.Sleep(5);
                    }
                    // Bitmeden önce kuyrukta kalan son kareler
                    lock (liveKilit) { if (liveKuyruk != null) while (liveKuyruk.Count > 0) yazici.KareEkle(liveKuyruk.Dequeue()); }
                    yazici.Bitir();
                }
            }
            // A failed writer ends the recording, so the next one can start.
            catch { kayitDevam = false; }
        }) { IsBackground = false, Name = "QuaraNix-Kayit-Yaz" };
        kayitThr.Start();
    }

    void KaydiBitir()
    {
        if (!kayitDevam) return;
        // Only the flag is cleared here: the writer thread sees it, writes the frames still queued
        // and finishes the file.
        kayitDevam = false;
        // Yazıcının bitirmesini beklemiyoruz.
    }

    string OlusturDosyaYolu()
    {
        string k = ayar.EffectiveCikti();
        // The name carries the local time to the second; a second file in the same second gets _2,
        // then _3, and so on, after the base name.
        string baz = "QuaraNix_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
        string y = Path.Combine(k, baz + ".avi");
        int n = 2;
        while (File.Exists(y)) y = Path.Combine(k, baz + "_" + n++ + ".avi");
        return y;
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Capture stops and the writer is signalled before the hotkeys are released and the timer
        // stopped.
        calissin = false;
        KaydiBitir();
        TuslariCoz();
        if (zamanlayici != null) zamanlayici.Stop();
        base.OnFormClosing(e);
    }
    [DllImport("user32.dll")]
    static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);
    [DllImport("user32.dll")]
    static extern bool UnregisterHotKey(IntPtr hWnd, int id);
}
