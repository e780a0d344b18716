/*
 * Builds a theme editor with a header bar, a left column for picking a background and editing CSS,
 * a right column for font and glass settings, and a central canvas. After Basla runs, the host
 * form's transparency key cuts the canvas out, and the live Discord window is fitted beneath the
 * form so it shows through the hole. Every settings edit goes through AyarYaz, which rereads the
 * stored ArkaPlan, applies the change, and then either writes it at once or queues it until
 * Uygula, exit or Dispose replays the queue. CSS edits are debounced and written by CssYaz.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>Temanın CSS'ini ve Discord'un arka plan, cam ve font ayarlarını düzenler.</summary>
class TemaDuzenleyici : Panel
{
    /// <summary>
    /// Invoked after the exit button has flushed every pending change.
    /// </summary>
    public Action Kapandi;

    /// <summary>
    /// Flags for SetWindowPos in OnizlemeYerlestir. The window is never activated or reordered by
    /// owner, and size and move are suppressed only when nothing changed.
    /// </summary>
    const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOACTIVATE = 0x0010, SWP_NOOWNERZORDER = 0x0200;

    [DllImport("dwmapi.dll")] static extern int DwmRegisterThumbnail(IntPtr hedef, IntPtr kaynak, out IntPtr kucuk);
    [DllImport("dwmapi.dll")] static extern int DwmUnregisterThumbnail(IntPtr kucuk);
    [DllImport("dwmapi.dll")] static extern int DwmUpdateThumbnailProperties(IntPtr kucuk, ref ONIZLEME ozellik);
    [DllImport("dwmapi.dll")] static extern int DwmQueryThumbnailSourceSize(IntPtr kucuk, out BOYUT boy);
    [DllImport("dwmapi.dll")] static extern int DwmSetWindowAttribute(IntPtr h, int a, ref int v, int boy);
    [DllImport("user32.dll")] static extern bool IsIconic(IntPtr h);
    [DllImport("user32.dll")] static extern bool ShowWindow(IntPtr h, int k);
    [DllImport("user32.dll")] static extern bool SetWindowPos(IntPtr h, IntPtr sonra, int x, int y, int w, int hh, uint bayrak);
    [DllImport("user32.dll")] static extern bool GetWindowRect(IntPtr h, out DIKDORTGEN r);
    [DllImport("user32.dll")] static extern bool GetWindowPlacement(IntPtr h, ref YERLESIM y);
    [DllImport("user32.dll")] static extern bool SetWindowPlacement(IntPtr h, ref YERLESIM y);
    [DllImport("user32.dll")] static extern bool IsWindow(IntPtr h);
    [DllImport("user32.dll")] static extern bool IsZoomed(IntPtr h);
    [DllImport("user32.dll")] static extern bool IsWindowVisible(IntPtr h);
    [DllImport("dwmapi.dll")] static extern int DwmGetWindowAttribute(IntPtr h, int a, out DIKDORTGEN r, int boy);
    [StructLayout(LayoutKind.Sequential)] struct DIKDORTGEN { public int Sol, Ust, Sag, Alt; }
    [StructLayout(LayoutKind.Sequential)] struct NOKTA { public int X, Y; }
    /// <summary>
    /// Window placement record. Boy must hold the struct's byte size before GetWindowPlacement is
    /// called. Goster is the show state that OnizlemeBirak restores.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] struct YERLESIM
    {
        public int Boy, Bayrak, Goster;
        public NOKTA MinKonum, MaxKonum;
        public DIKDORTGEN Normal;
    }
    [StructLayout(LayoutKind.Sequential)] struct BOYUT { public int X, Y; }
    [StructLayout(LayoutKind.Sequential)] struct ONIZLEME
    {
        public int Bayrak;
        public DIKDORTGEN Hedef, Kaynak;
        public byte Opaklik;
        public bool Gorunur, SadeceIc;
    }

    // TransparencyKey ile aynı renk delinir; o rengin altındaki şey tıklanamaz olur.
    static readonly Color DELIK = Color.FromArgb(255, 1, 0, 1);

    /// <summary>
    /// Renderer for the font popup. It fills each item with one color, or another when selected,
    /// and paints the strip background. It draws a border inset by one pixel so the right and
    /// bottom edges stay inside the bounds. It forces the text color before the base class draws
    /// the text.
    /// </summary>
    class KoyuMenu : ToolStripProfessionalRenderer
    {
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            using (var f = new SolidBrush(e.Item.Selected ? R.KartUst : R.Kart))
                e.Graphics.FillRectangle(f, new Rectangle(Point.Empty, e.Item.Size));
        }
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            using (var f = new SolidBrush(R.Kart)) e.Graphics.FillRectangle(f, e.AffectedBounds);
        }
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            using (var p = new Pen(R.Kenar)) e.Graphics.DrawRectangle(p, 0, 0, e.AffectedBounds.Width - 1, e.AffectedBounds.Height - 1);
        }
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            e.TextColor = R.Metin;
            base.OnRenderItemText(e);
        }
    }

    /// <summary>Ana pencereyi öne getirip düzenleyiciyi açar.</summary>
    public static void Ac(Form sahip, string tema)
    {
        // Uses the given owner when it is an AnaPencere, otherwise the first open one. With
        // neither, the call does nothing.
        var ana = (sahip as AnaPencere) ?? Application.OpenForms.OfType<AnaPencere>().FirstOrDefault();
        if (ana != null)
        {
            ana.Activate();
            ana.DuzenleyiciyeGit(tema);
        }
    }
    /// <summary>
    /// A theme id without its "dcs:" prefix, or "kendi" for the user's own CSS file.
    /// </summary>
    readonly string tema;
    readonly KatalogOge temaOge;
    /// <summary>
    /// "kendi" maps to a fixed file in the theme folder. Any other id maps to the file name
    /// VencordY gives for that site theme.
    /// </summary>
    string CssYolu => tema == "kendi" ? Path.Combine(VencordY.TemaKlasoru, "quaranix-ozel.theme.css") : Path.Combine(VencordY.TemaKlasoru, VencordY.SiteTemaDosyasi(tema));
    readonly Form ev;
    readonly Timer bakici;
    readonly EventHandler evDegisti;

    // Önizleme: Discord'un kendi penceresi, tuvalin üstüne oturuyor.
    bool canli = true, eskiYerVar;
    /// <summary>
    /// discord is the window currently fitted to the canvas, or zero when there is none.
    /// </summary>
    IntPtr kucuk = IntPtr.Zero, discord = IntPtr.Zero;
    YERLESIM eskiYer;
    readonly Panel ust, sol, sag, orta;
    readonly Panel solIcerik;
    readonly KaydirPanel arkaKaydir, sagKaydir;
    readonly Sayfa arkaSayfa, sagSayfa;
    readonly TextBox css;
    readonly Dugme sekmeArka, sekmeCss, uygula, canliD;
    /// <summary>
    /// cssDegisti marks CSS text that has not been written. bitti is set once Dispose starts, so
    /// placement stops and the teardown runs only once.
    /// </summary>
    bool cssDegisti, bitti;
    /// <summary>
    /// Edits made while live mode is off. Each one is replayed against a fresh read of the settings
    /// before writing, so changes saved elsewhere in the meantime are kept.
    /// </summary>
    readonly List<Action<ArkaPlan>> bekleyen = new List<Action<ArkaPlan>>();
    readonly Timer zaman;
    /// <summary>
    /// The last settings seen by this editor, used to build the panels and mark selections. It
    /// already includes queued edits that have not yet reached disk.
    /// </summary>
    ArkaPlan ayar;

    public TemaDuzenleyici(string tema, Form sahip)
    {
        this.tema = tema; ev = sahip;
        // Null for "kendi" or for an id that is not in the catalog. The header then shows the raw
        // id, and the revert button is not offered.
        temaOge = Veri.DiscordTemalar.FirstOrDefault(o => o.Id == "dcs:" + tema);
        ayar = ArkaPlan.Oku();
        BackColor = R.Zemin; ForeColor = R.Metin; Font = R.Y(10.5f); DoubleBuffered = true;

        ust = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = R.Yan };
        ust.Paint += (s, e) =>
        {
            R.Yaz(e.Graphics, "Tema düzenleyici", R.Y(15, true), new Rectangle(22, 8, 500, 28), R.Metin, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            R.Yaz(e.Graphics, (tema == "kendi" ? "Kendi Teman" : temaOge != null ? temaOge.Ad : tema) + " · ortada Discord'un canlı görünür", R.Y(9.5f), new Rectangle(22, 36, 700, 20), R.Ikincil, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
        };
        uygula = new Dugme("Uygula", "\uE73E") { Size = new Size(130, 38) };
        uygula.Click += (s, e) => HepsiniUygula(true);
        canliD = new Dugme("Canlı: açık", "") { Ikincil = true, Size = new Size(140, 38) };
        // Turning live mode off discards nothing. Later edits queue in bekleyen and the CSS timer
        // stops writing, until Uygula or exit flushes them.
        canliD.Click += (s, e) => { canli = !canli; canliD.Text = canli ? "Canlı: açık" : "Canlı: kapalı"; canliD.Invalidate(); };
        var cik = new Dugme("Düzenleyiciden çık", "\uE711") { Ikincil = true, Size = new Size(200, 38) };
        // Exit flushes without the confirmation flash, then hands control back through Kapandi.
        cik.Click += (s, e) => { HepsiniUygula(false); Kapandi?.Invoke(); };
        ust.Controls.Add(uygula); ust.Controls.Add(canliD); ust.Controls.Add(cik);
        // The buttons are right-aligned from the header's right edge with 10-pixel gaps. For a
        // width of 1200, Uygula sits at x 1052, the live toggle at 902 and the exit button at 692.
        ust.Resize += (s, e) => { uygula.Location = new Point(ust.Width - uygula.Width - 18, 13); canliD.Location = new Point(uygula.Left - canliD.Width - 10, 13); cik.Location = new Point(canliD.Left - cik.Width - 10, 13); };

        // ---- Soldaki panel: arka plan ve CSS ----
        sol = new Panel { Dock = DockStyle.Left, Width = 360, BackColor = R.Zemin, Padding = new Padding(16, 12, 10, 12) };
        var sekmeler = new Panel { Dock = DockStyle.Top, Height = 48, BackColor = R.Zemin };
        sekmeArka = new Dugme("Arka plan", "\uE91B") { Size = new Size(150, 38), Location = new Point(0, 2) };
        sekmeCss = new Dugme("CSS", "\uE943") { Ikincil = true, Size = new Size(110, 38), Location = new Point(158, 2) };
        sekmeler.Controls.Add(sekmeArka); sekmeler.Controls.Add(sekmeCss);
        solIcerik = new Panel { Dock = DockStyle.Fill, BackColor = R.Zemin };

        arkaKaydir = new KaydirPanel { Dock = DockStyle.Fill, BackColor = R.Zemin };
        arkaSayfa = new Sayfa { Bosluk = 12 };
        arkaKaydir.Controls.Add(arkaSayfa);
        arkaKaydir.Resize += (s, e) => SayfaYerlestir(arkaKaydir, arkaSayfa);

        css = new TextBox
        {
            Multiline = true, AcceptsTab = true, AcceptsReturn = true, ScrollBars = ScrollBars.Both,
            WordWrap = false, Dock = DockStyle.Fill, BackColor = R.Kart, ForeColor = R.Metin,
            BorderStyle = BorderStyle.None, Font = new Font("Consolas", 10), Visible = false
        };
        // Line endings are normalized to CRLF so the multiline box shows line breaks whatever the
        // file used; CssYaz converts them back to LF. A missing file gives the header block for
        // "kendi" and empty text for other themes, and a read error leaves the box empty. The text
        // is set before the TextChanged handler is attached, so loading does not count as an edit.
        try { css.Text = File.Exists(CssYolu) ? File.ReadAllText(CssYolu).Replace("\r\n", "\n").Replace("\n", "\r\n") : tema == "kendi" ? CssBaslik() : ""; } catch { }
        // Each change restarts the 900 ms timer, so CSS is written only after typing pauses. With
        // live mode off the timer is not started, and the text waits for Uygula, exit or Dispose.
        css.TextChanged += (s, e) => { cssDegisti = true; if (canli) { zaman.Stop(); zaman.Start(); } };
        // Both controls are Fill-docked in one host, and Sekme keeps exactly one of them visible.
        solIcerik.Controls.Add(css); solIcerik.Controls.Add(arkaKaydir);
        sol.Controls.Add(solIcerik); sol.Controls.Add(sekmeler);
        sekmeArka.Click += (s, e) => Sekme(false);
        sekmeCss.Click += (s, e) => Sekme(true);

        // ---- Sağdaki panel: font, cam, kutu ----
        sag = new Panel { Dock = DockStyle.Right, Width = 360, BackColor = R.Zemin, Padding = new Padding(10, 12, 16, 12) };
        sagKaydir = new KaydirPanel { Dock = DockStyle.Fill, BackColor = R.Zemin };
        sagSayfa = new Sayfa { Bosluk = 12 };
        sagKaydir.Controls.Add(sagSayfa);
        sagKaydir.Resize += (s, e) => SayfaYerlestir(sagKaydir, sagSayfa);
        sag.Controls.Add(sagKaydir);

        // ---- Ortadaki tuval: Discord'un canlı penceresi oturur ----
        orta = new Panel { Dock = DockStyle.Fill, BackColor = DELIK };
        orta.Paint += (s, e) =>
        {
            // With a window attached, the canvas is left unpainted so the hole stays open.
            // Otherwise a solid color fills the hole and the hint text is shown.
            if (discord != IntPtr.Zero) return;
            e.Graphics.Clear(Color.FromArgb(6, 8, 12));
            R.Yaz(e.Graphics, "Discord açık değil. Discord'u aç; burada canlı görünecek.", R.Y(11), orta.ClientRectangle, R.Soluk, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        };
        // The Fill canvas is added first so it is docked last and gets only the space the header
        // and side columns leave.
        Controls.Add(orta); Controls.Add(sag); Controls.Add(sol); Controls.Add(ust);
        orta.Resize += (s, e) => OnizlemeYerlestir();

        zaman = new Timer { Interval = 900 };
        // One-shot: the tick stops the timer and writes only if live mode is still on and the text
        // is still unsaved.
        zaman.Tick += (s, e) => { zaman.Stop(); if (canli && cssDegisti) CssYaz(); };

        bakici = new Timer { Interval = 2000 };
        // Every two seconds the heartbeat deadline is pushed forward and the window is looked up
        // again, which catches a client that restarted or opened later.
        bakici.Tick += (s, e) => { OnizlemeNabiz(true); OnizlemeBagla(); };
        // Kept in a field so Dispose can unsubscribe the same delegate from the host form.
        evDegisti = (s, e) => OnizlemeYerlestir();

        ArkaPaneliKur(); SagPaneliKur();
    }

    /// <summary>Formu delikli yapar; Discord'un penceresini oturtur.</summary>
    public void Basla()
    {
        // Call after construction, once the panel sits on the host form. From here on, the canvas
        // color is cut out of the form.
        ev.TransparencyKey = DELIK;
        ev.Activated += evDegisti; ev.Move += evDegisti; ev.Resize += evDegisti;
        bakici.Start();
        OnizlemeNabiz(true);
        // Theme states are set before binding so the client shows only the edited theme.
        TemayiAc();
        OnizlemeBagla();
        // Discord'u her zamanki sohbet ekranına döndür.
        try { VencordY.SayfayaGit("/channels/@me"); } catch { }
    }

    /// <summary>
    /// The order matters. bitti is set first so fitting stops, then the timers stop so nothing
    /// writes mid-teardown. Queued settings and unsaved CSS are flushed, the heartbeat drops to
    /// zero, and Discord gets its saved placement back. Only then is the transparency key cleared.
    /// An exception ends the cleanup silently, but base disposal still runs.
    /// </summary>
    protected override void Dispose(bool d)
    {
        if (!bitti)
        {
            bitti = true;
            try
            {
                bakici.Stop(); zaman.Stop();
                ev.Activated -= evDegisti; ev.Move -= evDegisti; ev.Resize -= evDegisti;
                // The same replay as in HepsiniUygula, except that a failed write is ignored here.
                if (bekleyen.Count > 0)
                {
                    var hepsi = ArkaPlan.Oku();
                    foreach (var f in bekleyen) f(hepsi);
                    bekleyen.Clear();
                    try { hepsi.Yaz(); } catch { }
                }
                if (cssDegisti) CssYaz();
                OnizlemeNabiz(false);
                OnizlemeBirak();
                ev.TransparencyKey = Color.Empty;
            }
            catch { }
        }
        base.Dispose(d);
    }

    /// <summary>
    /// Writes a JSON object whose single field, bitis, is a deadline in epoch milliseconds. While
    /// the editor is open this is now plus 10000, renewed every 2 s, so it stays 8 to 10 s ahead: a
    /// time of 5000 writes 15000. Closing writes 0. If renewals stop without Dispose, the deadline
    /// lapses within 10 s. Errors are swallowed.
    /// </summary>
    static void OnizlemeNabiz(bool acik)
    {
        try
        {
            Directory.CreateDirectory(VencordY.Kok);
            long son = acik ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 10000 : 0;   // her 2 sn'de uzar; kapanınca 0
            File.WriteAllText(Path.Combine(VencordY.Kok, "onizleme.json"), "{\"bitis\":" + son + "}");
        }
        catch { }
    }

    /// <summary>
    /// Lays out a scrolling page. Widths under 100, such as before the first layout, are skipped.
    /// Yerlestir returns the stacked height for the usable width. The page is placed at the current
    /// scroll offset so it does not jump. A 340-wide client with a 900-high page lays out at width
    /// 336 and scrolls over 908.
    /// </summary>
    static void SayfaYerlestir(KaydirPanel k, Sayfa s)
    {
        // Sağda tutamacı oturttuğumuz pay.
        int g = k.ClientSize.Width - 4;
        if (g < 100) return;
        int y = s.Yerlestir(g);
        s.SetBounds(0, k.AutoScrollPosition.Y, g, y);
        k.AutoScrollMinSize = new Size(0, y + 8);
        s.Invalidate(true);
    }

    /// <summary>
    /// The inactive tab's button is drawn in its secondary style, and focus moves into the text box
    /// so typing can start right away.
    /// </summary>
    void Sekme(bool cssMi)
    {
        css.Visible = cssMi; arkaKaydir.Visible = !cssMi;
        sekmeCss.Ikincil = !cssMi; sekmeArka.Ikincil = cssMi;
        sekmeCss.Invalidate(); sekmeArka.Invalidate();
        if (cssMi) css.Focus();
    }

    /// <summary>
    /// Header for a new "kendi" file. CssYaz strips block comments before judging emptiness, so a
    /// file holding only this header counts as empty and keeps the theme off.
    /// </summary>
    string CssBaslik() => "/**\r\n * @name QuaraNix Ek CSS\r\n * @description Tema düzenleyicide yazdığın CSS; açık temaların üstüne uygulanır.\r\n * @author QuaraNix\r\n */\r\n\r\n";

    // ------------------------------------------------------------------
    // Discord'un penceresine tuvalde oturma
    // ------------------------------------------------------------------
    // Discord'un penceresini tuvalin üstüne yaslıyoruz.
    static IntPtr DiscordPenceresi()
    {
        // Checks the three client names in order and returns the first process with a main window
        // handle. A process that exits mid-check throws and is skipped. Zero means none was found.
        foreach (var ad in new[] { "Discord", "DiscordPTB", "DiscordCanary" })
            foreach (var p in System.Diagnostics.Process.GetProcessesByName(ad))
                try { if (p.MainWindowHandle != IntPtr.Zero) return p.MainWindowHandle; } catch { }
        return IntPtr.Zero;
    }

    /// <summary>
    /// A vanished window clears the binding and repaints the canvas hint. A new handle has its
    /// placement saved for restoring later and is fitted at once. The same handle is refitted only
    /// while no mouse button is down.
    /// </summary>
    void OnizlemeBagla()
    {
        var h = DiscordPenceresi();
        if (h == IntPtr.Zero || !IsWindow(h))
        {
            if (discord != IntPtr.Zero) { discord = IntPtr.Zero; eskiYerVar = false; orta.Invalidate(); }
            return;
        }
        if (h != discord)
        {
            eskiYer = new YERLESIM { Boy = Marshal.SizeOf(typeof(YERLESIM)) };
            eskiYerVar = GetWindowPlacement(h, ref eskiYer);   // bırakınca geri dönsün
            discord = h;
            orta.Invalidate();
            OnizlemeYerlestir();
            return;
        }
        // Fare basılıyken (pencere sürüklenirken) oturtmak titrer.
        if (Control.MouseButtons == MouseButtons.None) OnizlemeYerlestir();
    }

    /// <summary>
    /// The placement saved at binding is restored only if it was read successfully and the window
    /// still exists. The handle and flag are cleared either way.
    /// </summary>
    void OnizlemeBirak()
    {
        if (kucuk != IntPtr.Zero) { DwmUnregisterThumbnail(kucuk); kucuk = IntPtr.Zero; }
        if (discord != IntPtr.Zero && IsWindow(discord) && eskiYerVar)
        {
            var y = eskiYer;
            // Küçültülmüş kaydedildiyse etkinleştirmeden küçük göster.
            if (y.Goster == 2 || y.Goster == 6) y.Goster = 7;
            try { SetWindowPlacement(discord, ref y); } catch { }
        }
        discord = IntPtr.Zero; eskiYerVar = false;
    }

    /// <summary>
    /// Fits the window to the canvas in screen coordinates. It does nothing with no window, after
    /// teardown, before the handle exists, while the host is minimized or while the panel is
    /// hidden. A dead handle clears the binding.
    /// </summary>
    void OnizlemeYerlestir()
    {
        var h = discord;
        if (h == IntPtr.Zero || bitti || !IsHandleCreated || ev.WindowState == FormWindowState.Minimized || !Visible) return;
        if (!IsWindow(h)) { discord = IntPtr.Zero; orta.Invalidate(); return; }
        if (IsIconic(h) || IsZoomed(h) || !IsWindowVisible(h)) ShowWindow(h, 4);   // küçükse, büyütülmüşse veya gizliyse normal göster
        var sinir = orta.RectangleToScreen(orta.ClientRectangle);
        // Windows pencereyi çoğu zaman görünen sınırından büyük verir (gölgesi için). Bunu hesaba katmazsak
        // pencere tuvalden taşar; görünen sınırla gerçek sınır arasındaki farkı ekliyoruz.
        int solP = 0, ustP = 0, sagP = 0, altP = 0;
        if (GetWindowRect(h, out var gercek) &&
            DwmGetWindowAttribute(h, 9, out var gorunen, Marshal.SizeOf(typeof(DIKDORTGEN))) == 0)
        { solP = gorunen.Sol - gercek.Sol; ustP = gorunen.Ust - gercek.Ust; sagP = gercek.Sag - gorunen.Sag; altP = gercek.Alt - gorunen.Alt; }
        // For a canvas at (400, 100) sized 800×600, with visible bounds inset 7, 0, 7, 7 from the
        // real rectangle, the window goes to (393, 100) at 814×607, so the visible frame lines up
        // with the canvas.
        int yx = sinir.X - solP, yy = sinir.Y - ustP;
        int yw = sinir.Width + solP + sagP, yh = sinir.Height + ustP + altP;
        // Konum ve boy zaten doğruysa yalnızca sırası güncellenir.
        bool ayni = gercek.Sol == yx && gercek.Ust == yy && gercek.Sag - gercek.Sol == yw && gercek.Alt - gercek.Ust == yh;
        // Inserting after the form's handle puts the window directly beneath the form in z-order,
        // which is what makes it appear through the hole.
        SetWindowPos(h, ev.Handle, yx, yy, yw, yh, SWP_NOACTIVATE | SWP_NOOWNERZORDER | (ayni ? SWP_NOSIZE | SWP_NOMOVE : 0));
    }

    void TemayiAc()
    {
        // Önizlerken yalnızca düzenlenen tema açık kalsın; diğerleri kapatılıyor.
        try
        {
            // Catalog ids carry a four-character prefix that is stripped here to compare with
            // tema. A theme is switched only when its state differs. Any exception ends the loop
            // silently.
            foreach (var o in Veri.DiscordTemalar.ToList())
            {
                var d = o.Id.Substring(4);
                bool ac = d == tema;
                if (VencordY.TemaAcik(VencordY.SiteTemaDosyasi(d)) != ac) VencordY.SiteTemasi(o, ac);
            }
        }
        catch { }
    }

    /// <summary>
    /// Docking moves the canvas, so the window is refitted on every resize.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        OnizlemeYerlestir();
    }

    /// <summary>
    /// Reads fresh settings, applies f, and keeps the result as ayar for the panels. With live mode
    /// on or hemen set, it writes now and shows a dialog on failure. Otherwise f itself is queued
    /// to be reapplied later. Background picks, the glass toggle and reset pass hemen, so they save
    /// even with live mode off.
    /// </summary>
    void AyarYaz(Action<ArkaPlan> f, bool hemen = false)
    {
        var taze = ArkaPlan.Oku(); f(taze); ayar = taze;
        if (canli || hemen) { try { taze.Yaz(); } catch (Exception x) { Diyalog.Bilgi(this, "Kaydedilemedi", x.Message); } }
        else bekleyen.Add(f);
    }

    /// <summary>
    /// Clears the flag first, so later keystrokes mark new changes. For "kendi", the on-state
    /// follows whether anything but comments remains: when TemaAcik equals bos the state is wrong,
    /// and it is set to !bos. A site theme is marked edited and switched on if it was off.
    /// </summary>
    void CssYaz()
    {
        cssDegisti = false;
        try
        {
            // Files are written with LF endings as UTF-8 without a byte order mark.
            string icerik = css.Text.Replace("\r\n", "\n");
            Directory.CreateDirectory(VencordY.TemaKlasoru);
            var ad = Path.GetFileName(CssYolu);
            if (tema == "kendi")
            {
                // Boşsa tema kapalı kalsın; doluysa açılsın.
                bool bos = System.Text.RegularExpressions.Regex.Replace(icerik, @"/\*[\s\S]*?\*/", "").Trim() == "";
                File.WriteAllText(CssYolu, icerik, new System.Text.UTF8Encoding(false));
                if (VencordY.TemaAcik(ad) == bos) VencordY.TemaDegistir(ad, !bos);
            }
            else
            {
                // Düzenlenen CSS'i yaz; tema düzenlenmiş sayılsın ve açık olsun.
                File.WriteAllText(CssYolu, icerik, new System.Text.UTF8Encoding(false));
                VencordY.DuzenlenenYap(tema, true);
                if (!VencordY.TemaAcik(ad)) VencordY.TemaDegistir(ad, true);
            }
        }
        catch (Exception x) { Diyalog.Bilgi(this, "CSS yazılamadı", x.Message); }
    }

    /// <summary>
    /// Flushes queued settings and always rewrites the CSS, even when unchanged. It then returns
    /// the client to the route Basla opens. With bildir set, the button reads "Uygulandı" for 1.6
    /// s.
    /// </summary>
    void HepsiniUygula(bool bildir)
    {
        // Bekleyen ayarları önce yaz.
        if (bekleyen.Count > 0)
        {
            var h = ArkaPlan.Oku();
            foreach (var f in bekleyen) f(h);
            // Queued edits are kept, and no success is shown, until they are written.
            try { h.Yaz(); bekleyen.Clear(); } catch (Exception x) { bildir = false; Diyalog.Bilgi(this, "Kaydedilemedi", x.Message); }
        }
        CssYaz();
        try { VencordY.SayfayaGit("/channels/@me"); } catch { }
        if (bildir)
        {
            uygula.Text = "Uygulandı"; uygula.Invalidate();
            var t = new Timer { Interval = 1600 };
            t.Tick += (s, e) => { t.Stop(); uygula.Text = "Uygula"; uygula.Invalidate(); };
            t.Start();
        }
    }

    // ------------------------------------------------------------------
    // Arka plan sekmesi
    // ------------------------------------------------------------------
    void ArkaPaneliKur()
    {
        // Rebuilt from scratch after every pick, so the summary and the selected tile follow the
        // new ayar.
        arkaSayfa.Controls.Clear();
        arkaSayfa.Controls.Add(new Baslik("Arka plan", "Şu an: " + ayar.Ozet()));

        var secenek = new DugmeSatiri(new[]
        {
            new Dugme("YouTube", "\uE714") { Ikincil = true },
            new Dugme("Bilgisayarımdan", "\uE8B7") { Ikincil = true },
            new Dugme("Kaldır", "\uE74D") { Ikincil = true }
        });
        // The index follows the button order: 0 asks for a YouTube link, 1 opens a file picker,
        // and 2 clears the background.
        secenek.Tik = sira =>
        {
            if (sira == 0)
            {
                string l = Diyalog.Girdi(this, "YouTube linki", "Videonun linkini yapıştır. Video sessiz, reklamsız ve kesintisiz döner.", "", "Uygula");
                if (string.IsNullOrWhiteSpace(l)) return;
                string kim = ArkaPlan.YoutubeKimligi(l);
                // When YoutubeKimligi returns null, a message is shown and nothing is saved.
                // Otherwise the id becomes the stored value and part of the title.
                if (kim == null) { Diyalog.Bilgi(this, "Link anlaşılmadı", "Bu bir YouTube video linki gibi görünmüyor."); return; }
                ArkaSec("youtube", kim, "YouTube · " + kim, "youtube");
            }
            else if (sira == 1)
            {
                using (var sec = new OpenFileDialog { Title = "Arka plan seç", Filter = "Resim, gif ve video|*.jpg;*.jpeg;*.png;*.gif;*.webp;*.bmp;*.mp4;*.webm;*.m4v;*.mov" })
                {
                    if (sec.ShowDialog(this) != DialogResult.OK) return;
                    // ArkaPlan.Destekli makes the final decision on the chosen file.
                    if (!ArkaPlan.Destekli(sec.FileName)) { Diyalog.Bilgi(this, "Bu dosya olmaz", "Resim (jpg, png, gif, webp) ya da video (mp4, webm, mov) seç."); return; }
                    ArkaSec("dosya", sec.FileName, Path.GetFileName(sec.FileName), "yerel");
                }
            }
            else ArkaSec("", "", "", "");
        };
        arkaSayfa.Controls.Add(secenek);

        arkaSayfa.Controls.Add(new Baslik("Son seçtiklerin", null));
        var gecmis = new KareIzgara { Sutun = 2, Bos = "Seçtiğin YouTube videoları ve dosyalar burada birikir." };
        foreach (var g in ayar.Gecmis)
        {
            var kayit = g;
            // YouTube entries are always selectable. Scene entries need their folder, and all
            // other entries their file, to still exist.
            bool var = kayit.Tur == "youtube" || (kayit.Tur == "sahne" ? Directory.Exists(kayit.Deger) : File.Exists(kayit.Deger));
            gecmis.Ogeler.Add(new KareIzgara.Oge
            {
                Ad = kayit.Ad != "" ? kayit.Ad : kayit.Deger,
                Rozet = kayit.Tur == "youtube" ? "YouTube" : kayit.Tur == "sahne" ? "Sahne" : kayit.Kaynak == "we" ? "Wallpaper" : ArkaPlan.VideoMu(kayit.Deger) ? "Video" : "Resim",
                RozetRenk = kayit.Tur == "youtube" ? Color.FromArgb(220, 200, 30, 40) : Color.FromArgb(220, 20, 140, 90),
                Secilir = var,
                Secili = ayar.Tur == kayit.Tur && (kayit.Tur == "youtube" ? ayar.Youtube : kayit.Tur == "sahne" ? ayar.Klasor : ayar.Dosya) == kayit.Deger,
                Resim = () => GecmisResmi(kayit),
                Tik = () => ArkaSec(kayit.Tur, kayit.Deger, kayit.Ad, kayit.Kaynak)
            });
        }
        arkaSayfa.Controls.Add(gecmis);

        arkaSayfa.Controls.Add(new Baslik("Wallpaper Engine", "Video duvar kağıtların doğrudan oynar. Sahneler Discord'da canlı çizilir (Wallpaper Engine'in kendi shader'larıyla; parçacık ve iskelet animasyonu henüz yok)."));
        var we = new KareIzgara { Sutun = 2, Bos = "Wallpaper Engine'de yüklü duvar kağıdı bulunamadı." };
        List<WallpaperEngine.Duvar> duvarlar;
        // A failed scan yields an empty grid that shows its empty text.
        try { duvarlar = WallpaperEngine.Bul(); } catch { duvarlar = new List<WallpaperEngine.Duvar>(); }
        foreach (var dv in duvarlar)
        {
            var d = dv;
            we.Ogeler.Add(new KareIzgara.Oge
            {
                Ad = d.Ad,
                Rozet = d.Oynar ? "Video" : d.Sahne ? "Sahne" : d.Tur == "web" ? "Web" : d.Tur,
                Secilir = d.Secilir,
                Secili = d.Secilir && (ayar.Tur == "dosya" || ayar.Tur == "sahne") && ayar.Kaynak == "we" && ayar.Ad == d.Ad,
                Resim = () => { if (d.Kapak != "" && File.Exists(d.Kapak)) return Image.FromStream(new MemoryStream(File.ReadAllBytes(d.Kapak))); return null; },
                Tik = () => {
                    if (d.Sahne) { ArkaSec("sahne", d.Klasor, d.Ad, "we"); return; }
                    // ArkaDosya may throw, which is shown as a dialog, or return null, in which
                    // case nothing happens.
                    string yol; try { yol = d.ArkaDosya; } catch (Exception x) { Diyalog.Bilgi(this, "Sahne açılamadı", x.Message); return; }
                    if (yol != null) ArkaSec("dosya", yol, d.Ad, "we");
                }
            });
        }
        arkaSayfa.Controls.Add(we);
        SayfaYerlestir(arkaKaydir, arkaSayfa);
    }

    /// <summary>
    /// Returns a preview image or null. YouTube thumbnails are cached per video id in the cache
    /// folder and downloaded only on first use, with no error handling here. Scenes use the first
    /// of preview.jpg, .png or .gif in their folder. A still image is its own preview, and a video
    /// uses a preview image beside it.
    /// </summary>
    static Image GecmisResmi(ArkaPlan.Kayit k)
    {
        if (k.Tur == "youtube")
        {
            string p = Path.Combine(Yol.Onbellek, "youtube", k.Deger + ".jpg");
            if (!File.Exists(p))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(p));
                using (var w = new System.Net.WebClient()) File.WriteAllBytes(p, w.DownloadData("https://i.ytimg.com/vi/" + k.Deger + "/mqdefault.jpg"));
            }
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(p)));
        }
        if (k.Tur == "sahne")
        {
            foreach (var ad in new[] { "preview.jpg", "preview.png", "preview.gif" })
                if (File.Exists(Path.Combine(k.Deger, ad))) return Image.FromStream(new MemoryStream(File.ReadAllBytes(Path.Combine(k.Deger, ad))));
            return null;
        }
        if (!File.Exists(k.Deger)) return null;
        if (!ArkaPlan.VideoMu(k.Deger)) return Image.FromStream(new MemoryStream(File.ReadAllBytes(k.Deger)));
        // Videonun yanındaki önizleme resmi varsa onu al; yoksa boş
        var klasor = Path.GetDirectoryName(k.Deger);
        foreach (var ad in new[] { "preview.jpg", "preview.png", "preview.gif" })
            if (File.Exists(Path.Combine(klasor, ad))) return Image.FromStream(new MemoryStream(File.ReadAllBytes(Path.Combine(klasor, ad))));
        return null;
    }

    /// <summary>
    /// The scene poster is looked up before the edit, so the delegate only assigns values. Each
    /// pick stores its value in the one matching field, clears the other, adds itself to history
    /// and is saved immediately whatever the live state. An empty type clears both fields.
    /// </summary>
    void ArkaSec(string tur, string deger, string ad, string kaynak)
    {
        string poster = tur == "sahne" ? ArkaPlan.SahnePosteri(deger) : null;
        AyarYaz(y =>
        {
            y.Tur = tur; y.Kaynak = kaynak; y.Ad = ad;
            if (tur == "sahne") y.SahneAyarla(deger, ad, poster);
            else if (tur == "youtube") { y.Youtube = deger; y.Dosya = ""; }
            else if (tur == "dosya") { y.Dosya = deger; y.Youtube = ""; }
            else { y.Youtube = ""; y.Dosya = ""; }
            y.GecmiseEkle();
        }, true);
        ArkaPaneliKur();
    }

    // ------------------------------------------------------------------
    // Font ve cam sekmesi
    // ------------------------------------------------------------------
    void SagPaneliKur()
    {
        sagSayfa.Controls.Clear();
        // Reloaded so the pickers show the stored fonts.
        YaziTemasi.Yukle();
        sagSayfa.Controls.Add(new Baslik("Fontlar", "Genel font arayüzün tamamında, mesaj fontu mesajlarda ve embed'lerde (botlar dahil) geçerli."));
        // Each picker changes one font and passes the other values through unchanged.
        sagSayfa.Controls.Add(FontSecici("Genel font", YaziTemasi.Font, f => YaziTemasi.Ayarla(f, YaziTemasi.Renk, YaziTemasi.MesajFont)));
        sagSayfa.Controls.Add(FontSecici("Mesaj fontu", YaziTemasi.MesajFont, f => YaziTemasi.Ayarla(YaziTemasi.Font, YaziTemasi.Renk, f)));

        sagSayfa.Controls.Add(new Baslik("Kutular", "Cam kutular hangi tema açık olursa olsun Discord'a uygulanır. Canlı açıkken sürgüyü oynattıkça değişir."));
        var camac = new Dugme(ayar.CamAcik ? "Cam kutular: açık" : "Cam kutular: kapalı", ayar.CamAcik ? "\uE73E" : "\uE711") { Ikincil = !ayar.CamAcik };
        // Flips the stored value rather than the label's, then rebuilds the panel to relabel the
        // button.
        var sa = new DugmeSatiri(new[] { camac }); sa.Tik = sira => { AyarYaz(y => y.CamAcik = !y.CamAcik, true); SagPaneliKur(); };
        sagSayfa.Controls.Add(sa);
        // Releasing a slider always records its value, queued when live mode is off. Dragging
        // writes only in live mode, so a drag with live mode off queues just the final value.
        Func<string, int, int, int, Func<int, string>, Action<ArkaPlan, int>, Surgu> yap = (ad, alt, ust, d, yazi, yaz) => new Surgu(ad, alt, ust, d, yazi)
        {
            Birakildi = v => AyarYaz(y => yaz(y, v)),
            Degisiyor = v => { if (canli) AyarYaz(y => yaz(y, v)); }
        };
        // The slider shows opacity, the inverse of CamSaydam: 0.38 shows as 62, and 62 maps back
        // to 1 − 0.62 = 0.38. The 5 to 100 range keeps CamSaydam between 0.95 and 0.
        sagSayfa.Controls.Add(yap("Saydamlık", 5, 100, (int)Math.Round((1 - ayar.CamSaydam) * 100), v => "%" + v, (y, v) => y.CamSaydam = Math.Round(1 - v / 100.0, 2)));
        sagSayfa.Controls.Add(yap("Bulanıklık", 0, 40, (int)Math.Round(ayar.CamBulanik), v => v == 0 ? "Yok" : v + " px", (y, v) => y.CamBulanik = v));
        sagSayfa.Controls.Add(yap("Köşe kavisi", 0, 28, (int)Math.Round(ayar.CamKose), v => v == 0 ? "Keskin" : v + " px", (y, v) => y.CamKose = v));
        // 0 to 200 maps to 0 to 2.0, so the default of 1 shows as 100.
        sagSayfa.Controls.Add(yap("Parlama (beyazlık)", 0, 200, (int)Math.Round(ayar.CamParlama * 100), v => v == 0 ? "Yok" : "%" + v, (y, v) => y.CamParlama = v / 100.0));
        // 0 to 90 maps to 0 to 0.9, so the default of 0.45 shows as 45.
        sagSayfa.Controls.Add(yap("Arka planın koyuluğu", 0, 90, (int)Math.Round(ayar.Koyuluk * 100), v => "%" + v, (y, v) => y.Koyuluk = v / 100.0));
        var sifirla = new DugmeSatiri(new[] { new Dugme("Varsayılana dön", "\uE72C") { Ikincil = true } });
        // Written immediately, and the panel is rebuilt so the sliders show the defaults.
        sifirla.Tik = sira => { AyarYaz(y => { y.CamSaydam = 0.38; y.CamBulanik = 12; y.CamKose = 12; y.CamParlama = 1; y.Koyuluk = 0.45; y.CamAcik = true; }, true); SagPaneliKur(); };
        sagSayfa.Controls.Add(sifirla);

        // Düzenlenmiş site temasında: yaptığın değişiklik silinip temanın sitedeki orijinali geri gelir
        if (tema != "kendi" && VencordY.Duzenlenenler().Contains(tema) && temaOge != null)
        {
            var geridon = new DugmeSatiri(new[] { new Dugme("Temanın orijinal CSS'ine dön", "\uE7A7") { Ikincil = true } });
            geridon.Tik = sira =>
            {
                if (!Diyalog.Sor(this, "Orijinal CSS", "CSS'te yaptığın değişiklikler silinip temanın sitedeki hali geri gelsin mi?", "Geri getir", "Vazgeç")) return;
                VencordY.DuzenlenenYap(tema, false);
                // The flag is cleared after replacing the text because TextChanged sets it. Left
                // set, the timer or Dispose would write the downloaded text back and mark the
                // theme edited again.
                try { VencordY.SiteTemaIndir(temaOge); css.Text = File.ReadAllText(CssYolu).Replace("\r\n", "\n").Replace("\n", "\r\n"); cssDegisti = false; }
                catch (Exception x) { Diyalog.Bilgi(this, "Olmadı", x.Message); }
                SagPaneliKur();
            };
            sagSayfa.Controls.Add(geridon);
        }
        SayfaYerlestir(sagKaydir, sagSayfa);
    }

    /// <summary>
    /// The label shows the catalog name of the current font, or the default when secili is empty or
    /// not found. Each click builds a fresh menu. Its first item passes an empty string for the
    /// default, and the others pass the catalog id without its four-character prefix. The current
    /// font is shown in bold, and every pick rebuilds the panel.
    /// </summary>
    Blok FontSecici(string ad, string secili, Action<string> secildi)
    {
        var bulunan = Veri.DiscordFontlar.FirstOrDefault(o => o.Id == "dcf:" + secili);
        var dugme = new Dugme(ad + ": " + (bulunan != null ? bulunan.Ad : "Discord'un kendi"), "\uE8D2") { Ikincil = true };
        dugme.Click += (s, e) =>
        {
            var m = new ContextMenuStrip { BackColor = R.Kart, ForeColor = R.Metin, ShowImageMargin = false, Font = R.Y(10), Renderer = new KoyuMenu() };
            m.Items.Add("Discord'un kendi", null, (a, x) => { secildi(""); SagPaneliKur(); });
            foreach (var o in Veri.DiscordFontlar)
            {
                var oo = o;
                var isim = m.Items.Add(oo.Ad, null, (a, x) => { secildi(oo.Id.Substring(4)); SagPaneliKur(); });
                if (oo.Id == "dcf:" + secili) isim.Font = R.Y(10, true);
            }
            // Disposal is posted rather than done inside Closed, so the menu is not torn down
            // while its own event is still running.
            m.Closed += (a, x) => BeginInvoke(new Action(m.Dispose));
            m.Show(dugme, new Point(0, dugme.Height));
        };
        return new DugmeSatiri(new[] { dugme });
    }
}
