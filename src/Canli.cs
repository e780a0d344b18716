/*
 * Builds a modal picker dialog over the list returned by WallpaperEngine.Bul. The dialog filters
 * that list by name, caches scaled cover bitmaps, and returns the clicked card if it is
 * selectable. The file also runs a background thread that sends a Discord activity over a local
 * IPC pipe, re-reading Veri.RpUygulama and Veri.RpGorsel each time it does so. It can bring
 * another running instance's window forward. Finally, it runs an update notifier in a separate
 * process started with "--bildirim": a named mutex keeps that process single, it polls a remote
 * hash, and it shows a non-activating corner window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal class WallpaperSecici : Form
{
    /// <summary>
    /// hepsi is the full list. gorunen is either that same list object or a filtered copy of it,
    /// and every card index (Alan, Bul, uzerinde) refers to gorunen.
    /// </summary>
    readonly List<WallpaperEngine.Duvar> hepsi;
    List<WallpaperEngine.Duvar> gorunen;
    /// <summary>
    /// Keyed by Duvar.Klasor. A null value is cached for a missing or unreadable cover, so each
    /// cover is loaded at most once. The bitmaps are disposed on FormClosed.
    /// </summary>
    readonly Dictionary<string, Image> kapaklar = new Dictionary<string, Image>();
    readonly TextBox ara;
    readonly Panel kaydir;
    readonly Control izgara;
    int uzerinde = -1;
    WallpaperEngine.Duvar secilen;

    /// <summary>
    /// KW and KH are the card size and B is the gap between cards. A card pitch is therefore 244 px
    /// across and 190 px down.
    /// </summary>
    const int KW = 230, KH = 176, B = 14;

    WallpaperSecici(List<WallpaperEngine.Duvar> l)
    {
        hepsi = l; gorunen = l;
        Text = "Wallpaper Engine'den seç";
        ShowIcon = false; ShowInTaskbar = false; MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(1040, 680); MinimumSize = new Size(640, 420);
        BackColor = R.Zemin; ForeColor = R.Metin; Font = R.Y(10.5f); KeyPreview = true;
        DoubleBuffered = true;

        var ust = new Panel { Dock = DockStyle.Top, Height = 92, BackColor = R.Zemin };
        ust.Paint += delegate(object s, PaintEventArgs e)
        {
            R.Yaz(e.Graphics, "Wallpaper Engine'den seç", R.Y(15, true), new Rectangle(24, 14, 600, 30), R.Metin,
                TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            // Counts come from hepsi rather than gorunen, so the header text stays the same while
            // searching.
            int vid = hepsi.Count(delegate(WallpaperEngine.Duvar x) { return x.Oynar; });
            int gif = hepsi.Count(delegate(WallpaperEngine.Duvar x) { return x.KapakGif; });
            R.Yaz(e.Graphics, hepsi.Count + " duvar kağıdı: " + vid + " video tam kalite oynar; " +
                gif + " sahnenin hareketli kapağı (düşük çözünürlük) kullanılabilir. Diğerleri Wallpaper Engine'in kendi motorunu ister.",
                R.Y(9.5f), new Rectangle(24, 46, ust.Width - 300, 20), R.Ikincil, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
        };
        ara = new TextBox { BackColor = R.KartUst, ForeColor = R.Metin, BorderStyle = BorderStyle.FixedSingle,
            Font = R.Y(11), Width = 240, Anchor = AnchorStyles.Top | AnchorStyles.Right };
        // Positioned from the initial client width and anchored top-right, so it stays near the
        // right edge when the form is resized.
        ara.Location = new Point(ClientSize.Width - 264, 26);
        ara.TextChanged += delegate(object s, EventArgs e)
        {
            string q = ara.Text.Trim();
            // An empty query restores hepsi itself. Otherwise it keeps entries whose Ad contains
            // the query, compared case-insensitively with the current culture.
            gorunen = q == "" ? hepsi : hepsi.Where(delegate(WallpaperEngine.Duvar x) { return x.Ad.IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0; }).ToList();
            Duzenle();
        };
        ust.Controls.Add(ara);

        kaydir = new KaydirPanel { Dock = DockStyle.Fill, BackColor = R.Zemin, Padding = new Padding(24, 4, 24, 24) };
        // izgara is a single custom-painted control holding every card. Duzenle sizes it to the
        // full grid height so the panel around it can scroll it.
        izgara = new IzgaraKontrol(this) { BackColor = R.Zemin };
        kaydir.Controls.Add(izgara);
        Controls.Add(kaydir); Controls.Add(ust);

        // The column count depends on the panel width, so every resize re-lays out the grid.
        kaydir.Resize += delegate { Duzenle(); };
        KeyDown += delegate(object s, KeyEventArgs e) { if (e.KeyCode == Keys.Escape) Close(); };
        FormClosed += delegate
        {
            foreach (Image im in kapaklar.Values) if (im != null) im.Dispose();
        };
        Duzenle();
    }

    [DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(IntPtr h, int a, ref int v, int boy);

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        try { int v = 1; DwmSetWindowAttribute(Handle, 20, ref v, 4); } catch { }
    }

    /// <summary>
    /// Adding B back accounts for the last column having no trailing gap. Example: width 1040 with
    /// 48 px horizontal padding gives (1040 - 48 + 14) / 244 = 4 columns. It is never less than 1.
    /// </summary>
    int Sutun { get { return Math.Max(1, (kaydir.ClientSize.Width - kaydir.Padding.Horizontal + B) / (KW + B)); } }

    void Duzenle()
    {
        // Ceiling division: for example, 9 entries in 4 columns give 3 rows.
        int satir = (gorunen.Count + Sutun - 1) / Sutun;
        // AutoScrollPosition.Y is zero or negative, so adding it keeps the grid at its scrolled
        // offset. The width drops the trailing gap, and the minimum height of 60 leaves room for
        // the empty-list message.
        izgara.SetBounds(kaydir.Padding.Left, kaydir.Padding.Top + kaydir.AutoScrollPosition.Y,
            Sutun * (KW + B) - B, Math.Max(60, satir * (KH + B)));
        izgara.Invalidate();
    }

    /// <summary>
    /// Maps a gorunen index to its card rectangle in grid coordinates. For example, i = 5 with 4
    /// columns is column 1, row 1, at (244, 190).
    /// </summary>
    Rectangle Alan(int i) { return new Rectangle((i % Sutun) * (KW + B), (i / Sutun) * (KH + B), KW, KH); }

    class IzgaraKontrol : Control
    {
        readonly WallpaperSecici p;
        public IzgaraKontrol(WallpaperSecici p)
        {
            this.p = p;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        int Bul(Point pt)
        {
            // Linear scan. Returns -1 for points in the gaps or below the last row.
            for (int i = 0; i < p.gorunen.Count; i++) if (p.Alan(i).Contains(pt)) return i;
            return -1;
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            int i = Bul(e.Location);
            // Repaints only when the hovered index changes, not on every mouse move.
            if (i != p.uzerinde)
            {
                p.uzerinde = i;
                Cursor = i >= 0 && p.gorunen[i].Secilir ? Cursors.Hand : Cursors.Default;
                Invalidate();
            }
            base.OnMouseMove(e);
        }
        protected override void OnMouseLeave(EventArgs e) { p.uzerinde = -1; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseClick(MouseEventArgs e)
        {
            int i = Bul(e.Location);
            // Clicks on non-selectable cards are ignored. secilen is set before Close so Sec can
            // read it after ShowDialog returns.
            if (i >= 0 && p.gorunen[i].Secilir) { p.secilen = p.gorunen[i]; p.DialogResult = DialogResult.OK; p.Close(); }
            base.OnMouseClick(e);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(R.Zemin);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (p.gorunen.Count == 0)
            {
                // Shows one message when nothing was found at all and a different one when only
                // the search filter emptied the list.
                R.Yaz(g, p.hepsi.Count == 0 ? "Wallpaper Engine'de yüklü duvar kağıdı bulunamadı (Steam ve Wallpaper Engine kurulu olmalı)." : "Aramayla eşleşen duvar kağıdı yok.",
                    R.Y(10.5f), new Rectangle(0, 10, Width, 30), R.Soluk, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
                return;
            }
            for (int i = 0; i < p.gorunen.Count; i++)
            {
                Rectangle c = p.Alan(i);
                // Cards outside the invalidated region are skipped.
                if (!e.ClipRectangle.IntersectsWith(c)) continue;
                WallpaperEngine.Duvar d = p.gorunen[i];
                bool ustunde = i == p.uzerinde && d.Secilir;
                R.Kutu(g, new RectangleF(c.X + 0.5f, c.Y + 0.5f, c.Width - 1, c.Height - 1), 12,
                    ustunde ? R.KartUst : R.Kart, ustunde ? R.Saydam(R.Vurgu, 160) : R.Kenar);

                // The image area leaves 45 px at the bottom for the name. This matches the KH - 44
                // height of the cached bitmaps.
                Rectangle gorsel = new Rectangle(c.X + 1, c.Y + 1, c.Width - 2, c.Height - 45);
                Image kapak = p.Kapak(d);
                // The rounded path is extended 12 px downward and then intersected with the plain
                // rectangle, so only the top corners come out rounded.
                using (GraphicsPath y = R.Yuvarlak(new RectangleF(gorsel.X, gorsel.Y, gorsel.Width, gorsel.Height + 12), 11))
                {
                    // The previous clip is saved and restored so the badge and name drawn after
                    // this block are not clipped. The Region obtained from g.Clip is disposed
                    // after restoring.
                    Region onceki = g.Clip;
                    g.SetClip(y, CombineMode.Intersect);
                    g.SetClip(gorsel, CombineMode.Intersect);
                    if (kapak != null) g.DrawImage(kapak, gorsel);
                    else using (var F = new SolidBrush(R.KartUst)) g.FillRectangle(F, gorsel);
                    // A translucent background-coloured layer dims cards that cannot be chosen.
                    if (!d.Secilir) using (var F = new SolidBrush(Color.FromArgb(150, R.Zemin))) g.FillRectangle(F, gorsel);
                    g.Clip = onceki; onceki.Dispose();
                }
                // Checks run in order: Oynar, then Sahne, then specific Tur values. Any other Tur
                // falls back to Tur + " · oynamaz".
                string etiket = d.Oynar ? "Video" : d.Sahne ? "Sahne · tam görsel" : d.Tur == "scene" ? "Sahne · paket yok" : d.Tur == "web" ? "Web · oynamaz" : d.Tur == "video" ? "Video · dosya yok" : d.Tur + " · oynamaz";
                int gen = TextRenderer.MeasureText(etiket, R.Y(8.5f, true)).Width + 14;
                var rr = new RectangleF(c.X + 10, c.Y + 10, gen, 20);
                // Green badge for playable video, blue for full scenes, dark grey otherwise.
                R.Kutu(g, rr, 10, d.Oynar ? Color.FromArgb(220, 20, 140, 90) : d.Sahne ? Color.FromArgb(220, 40, 110, 170) : Color.FromArgb(200, 40, 44, 56), null);
                R.Yaz(g, etiket, R.Y(8.5f, true), Rectangle.Round(rr), Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

                R.Yaz(g, d.Ad, R.Y(10, true), new Rectangle(c.X + 12, c.Bottom - 42, c.Width - 24, 36), d.Secilir ? R.Metin : R.Soluk,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
        }
    }

    Image Kapak(WallpaperEngine.Duvar d)
    {
        Image im;
        // A cached null also returns here, so failed covers are not retried.
        if (kapaklar.TryGetValue(d.Klasor, out im)) return im;
        im = null;
        try
        {
            if (d.Kapak != "" && File.Exists(d.Kapak))
                using (Image tam = Image.FromStream(new MemoryStream(File.ReadAllBytes(d.Kapak))))
                {
                    var b = new Bitmap(KW, KH - 44);
                    using (Graphics g = Graphics.FromImage(b))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        R.Kapla(g, tam, new RectangleF(0, 0, b.Width, b.Height));
                    }
                    im = b;
                }
        }
        catch { im = null; }
        kapaklar[d.Klasor] = im;
        return im;
    }

    public static WallpaperEngine.Duvar Sec(IWin32Window sahip)
    {
        List<WallpaperEngine.Duvar> l;
        // If Bul throws, the dialog still opens with an empty list and shows the not-found
        // message.
        try { l = WallpaperEngine.Bul(); } catch { l = new List<WallpaperEngine.Duvar>(); }
        // Returns null when the dialog is closed with Escape or the close box.
        using (var p = new WallpaperSecici(l)) return p.ShowDialog(sahip) == DialogResult.OK ? p.secilen : null;
    }
}

static class DiscordEtkinlik
{
    /// <summary>
    /// Set once when the class is initialized, so every activity sent uses the same start time.
    /// </summary>
    static readonly long baslangic = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    static Thread is_;

    public static void Baslat()
    {
        // A later call is a no-op once the thread exists.
        if (is_ != null) return;
        // A background thread, so it does not keep the process alive at exit.
        is_ = new Thread(Dongu) { IsBackground = true, Name = "QuaraNix Discord etkinliği" };
        is_.Start();
    }

    /// <summary>
    /// With no application id, it waits 30 s and checks again. Otherwise Baglan runs until the id
    /// changes or an error occurs, followed by a 15 s pause before reconnecting.
    /// </summary>
    static void Dongu()
    {
        while (true)
        {
            string id = Veri.RpUygulama;
            if (string.IsNullOrEmpty(id)) { Thread.Sleep(30000); continue; }
            try { Baglan(id); } catch { }
            Thread.Sleep(15000);
        }
    }

    static System.IO.Pipes.NamedPipeClientStream KanalAc()
    {
        // Tries pipes discord-ipc-0 through discord-ipc-9 with 300 ms each and returns the first
        // that connects. Failed streams are disposed, and it returns null if none connect.
        for (int i = 0; i < 10; i++)
        {
            var k = new System.IO.Pipes.NamedPipeClientStream(".", "discord-ipc-" + i,
                System.IO.Pipes.PipeDirection.InOut, System.IO.Pipes.PipeOptions.None);
            try { k.Connect(300); return k; } catch { k.Dispose(); }
        }
        return null;
    }

    /// <summary>
    /// Each frame is a 4-byte op, a 4-byte payload length, then the UTF-8 JSON. BitConverter uses
    /// the machine's byte order.
    /// </summary>
    static void Yaz(Stream k, int op, string json)
    {
        var v = Encoding.UTF8.GetBytes(json);
        var b = new byte[8 + v.Length];
        BitConverter.GetBytes(op).CopyTo(b, 0);
        BitConverter.GetBytes(v.Length).CopyTo(b, 4);
        v.CopyTo(b, 8);
        k.Write(b, 0, b.Length);
        k.Flush();
    }

    static string Oku(Stream k)
    {
        var b = new byte[8];
        int s = 0;
        // Loops because Read can return fewer bytes than requested. Zero bytes means the pipe
        // ended.
        while (s < 8) { int r = k.Read(b, s, 8 - s); if (r <= 0) throw new IOException("kanal kapandı"); s += r; }
        int op = BitConverter.ToInt32(b, 0), n = BitConverter.ToInt32(b, 4);
        // Rejects negative lengths and lengths over 1 << 20 (1,048,576 bytes) before allocating.
        if (n < 0 || n > 1 << 20) throw new IOException("bozuk yanıt");
        var g = new byte[n];
        for (s = 0; s < n; )
        {
            int r = k.Read(g, s, n - s); if (r <= 0) throw new IOException("kanal kapandı"); s += r;
        }
        // The body is drained first, then op 2 is treated as a close and raised as an exception.
        // That exception ends Baglan, and Dongu reconnects later.
        if (op == 2) throw new IOException("Discord kanalı kapattı");
        return Encoding.UTF8.GetString(g);
    }

    static void Baglan(string id)
    {
        using (var k = KanalAc())
        {
            if (k == null) return;
            var js = new JavaScriptSerializer();
            // Handshake frame (op 0) carrying the version and client id. The reply is read only to
            // confirm the pipe is still open.
            Yaz(k, 0, js.Serialize(new Dictionary<string, object> { { "v", 1 }, { "client_id", id } }));
            Oku(k);
            int pid = Process.GetCurrentProcess().Id;
            while (true)
            {
                // Leaves when the configured id changes, so Dongu reconnects with the new id.
                if (Veri.RpUygulama != id) return;
                var act = new Dictionary<string, object>
                {
                    { "details", "QuaraNix kullanıyor" },
                    { "timestamps", new Dictionary<string, object> { { "start", baslangic } } },
                    { "assets", new Dictionary<string, object> { { "large_image", Veri.RpGorsel }, { "large_text", "QuaraNix" } } },
                    { "instance", false }
                };
                // Op 1 frame with a fresh nonce per request. The reply content is not inspected.
                Yaz(k, 1, js.Serialize(new Dictionary<string, object>
                {
                    { "cmd", "SET_ACTIVITY" }, { "nonce", Guid.NewGuid().ToString() },
                    { "args", new Dictionary<string, object> { { "pid", pid }, { "activity", act } } }
                }));
                Oku(k);
                // Refreshes every 2 minutes, and Veri.RpGorsel is re-read on each pass.
                Thread.Sleep(120000);
            }
        }
    }
}
static class TekPencere
{
    [DllImport("user32.dll")] static extern bool ShowWindow(IntPtr h, int k);
    [DllImport("user32.dll")] static extern bool SetForegroundWindow(IntPtr h);
    [DllImport("user32.dll")] static extern bool IsIconic(IntPtr h);

    public static void OndekiniGetir()
    {
        try
        {
            var ben = Process.GetCurrentProcess();
            // Picks the first other process with the same name that has a main window. It restores
            // that window if minimized, brings it forward, and stops. Any failure is ignored.
            foreach (var p in Process.GetProcessesByName(ben.ProcessName))
            {
                if (p.Id == ben.Id || p.MainWindowHandle == IntPtr.Zero) continue;
                if (IsIconic(p.MainWindowHandle)) ShowWindow(p.MainWindowHandle, 9);
                SetForegroundWindow(p.MainWindowHandle);
                break;
            }
        }
        catch { }
    }
}
static class GuncellemeBildirici
{
    const string Kilit = @"Local\QuaraNixBildirim";
    static string ilkOzet;

    static string KayitDosyasi { get { return Path.Combine(Yol.Cf, "bildirim.json"); } }

    public static void Baslat()
    {
        try
        {
            // OpenExisting throws when the mutex does not exist. Success means a notifier already
            // runs, so nothing is started.
            try { using (Mutex.OpenExisting(Kilit)) return; } catch { }
            Process.Start(new ProcessStartInfo(Application.ExecutablePath, "--bildirim")
            {
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
        }
        catch { }
    }

    static bool AnaAcik
    {
        // Only decides which sentence the notification shows.
        get { try { using (Mutex.OpenExisting(@"Local\QuaraNixAna")) return true; } catch { return false; } }
    }

    [DllImport("shell32.dll")] static extern int SHQueryUserNotificationState(out int durum);

    static bool BildirimUygun
    {
        get
        {
            // Returns true when the call reports failure, when the state is 5 or 1, or when the
            // call throws.
            try { int d; return SHQueryUserNotificationState(out d) != 0 || d == 5 || d == 1; }
            catch { return true; }
        }
    }

    public static void Calistir()
    {
        bool yeni;
        // Requests initial ownership. yeni is false when another process already created the
        // mutex, and in that case this one returns at once.
        using (new Mutex(true, Kilit, out yeni))
        {
            if (!yeni) return;
            // Hash of the executable at startup, later used to detect that the file was replaced.
            try { ilkOzet = DosyaOzeti(); } catch { }
            // The first check runs after 2 minutes, then every 20 minutes (1,200,000 ms), for the
            // life of the process.
            Thread.Sleep(120000);
            while (true)
            {
                try { Denetle(); } catch { }
                Thread.Sleep(1200000);
            }
        }
    }

    static string DosyaOzeti()
    {
        using (var sha = SHA256.Create())
        using (var f = File.OpenRead(Application.ExecutablePath))
            return BitConverter.ToString(sha.ComputeHash(f)).Replace("-", "").ToLowerInvariant();
    }

    static void Denetle()
    {
        var b = Veri.Json(CfSite.Metin("/indir/bilgi"));
        var ozet = Veri.S(b, "sha256");
        // No hash in the response means nothing to compare, so no action.
        if (ozet == "") return;
        string d = DosyaOzeti();
        // The notifier exits when the executable on disk no longer matches the one it started
        // from.
        if (ilkOzet != null && d != ilkOzet) Environment.Exit(0);
        if (d == ozet) return;
        try
        {
            // Skips a hash already recorded as notified. If the record cannot be read, the
            // notification is shown again.
            if (File.Exists(KayitDosyasi) && Veri.S(Veri.Json(File.ReadAllText(KayitDosyasi)), "bildirilen") == ozet) return;
        }
        catch { }
        while (!BildirimUygun) Thread.Sleep(10000);
        // The build text is appended in parentheses only when "derleme" is non-empty.
        string derleme = Veri.S(b, "derleme") != "" ? " (" + Veri.S(b, "derleme") + ")" : "";
        using (var p = new BildirimPenceresi("QuaraNix güncellemesi hazır", "Yeni sürüm" + derleme + " çıktı. " +
            (AnaAcik ? "QuaraNix'i kapatıp açınca kendini günceller." : "QuaraNix'i açınca kendini günceller.")))
            Application.Run(p);
        try
        {
            Directory.CreateDirectory(Yol.Cf);
            // The hash is recorded only after the window closes, so each update is announced once.
            File.WriteAllText(KayitDosyasi, new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "bildirilen", ozet } }));
        }
        catch { }
    }
}

class BildirimPenceresi : Form
{
    readonly string baslik, metin;
    readonly Dugme ac, kapat;

    public BildirimPenceresi(string baslik, string metin)
    {
        this.baslik = baslik; this.metin = metin;
        FormBorderStyle = FormBorderStyle.None; ShowInTaskbar = false; TopMost = true;
        StartPosition = FormStartPosition.Manual; BackColor = R.Kart; DoubleBuffered = true;
        Size = new Size(380, 128);
        Rectangle a = Screen.PrimaryScreen.WorkingArea;
        // Bottom-right corner of the primary screen's working area, with a 16 px margin.
        Location = new Point(a.Right - Width - 16, a.Bottom - Height - 16);
        ac = new Dugme("QuaraNix'i aç", null) { Size = new Size(130, 34), Location = new Point(Width - 146, Height - 46) };
        // Starts the executable without arguments. A launch failure is ignored, and the window
        // closes either way.
        ac.Click += delegate { try { Process.Start(new ProcessStartInfo(Application.ExecutablePath) { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory }); } catch { } Close(); };
        kapat = new Dugme("Kapat", null) { Ikincil = true, Size = new Size(84, 34), Location = new Point(Width - 238, Height - 46) };
        kapat.Click += delegate { Close(); };
        Controls.Add(ac); Controls.Add(kapat);
        // Closes itself 20 s after being shown.
        var zamanlayici = new System.Windows.Forms.Timer { Interval = 20000 };
        zamanlayici.Tick += delegate { zamanlayici.Stop(); Close(); };
        Shown += delegate { zamanlayici.Start(); };
    }

    /// <summary>
    /// Appears without taking focus from the active window.
    /// </summary>
    protected override bool ShowWithoutActivation { get { return true; } }

    protected override CreateParams CreateParams
    {
        get { CreateParams cp = base.CreateParams; cp.ExStyle |= 0x80 | 0x08000000; cp.ClassStyle |= 0x00020000; return cp; }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Draws a 1 px outline, since the form has no border.
        using (var k = new Pen(R.Kenar)) g.DrawRectangle(k, 0, 0, Width - 1, Height - 1);
        Image ic = R.Logo("quaranix");
        // The logo is drawn only when R.Logo returns an image.
        if (ic != null) g.DrawImage(ic, new Rectangle(16, 16, 36, 36));
        R.Yaz(g, baslik, R.Y(11.5f, true), new Rectangle(64, 14, Width - 80, 22), R.Metin, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
        R.Yaz(g, metin, R.Y(9.5f), new Rectangle(64, 38, Width - 80, 40), R.Ikincil, TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
    }
}
