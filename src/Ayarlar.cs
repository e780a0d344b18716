/*
 * Holds four cooperating pieces: a grid of command cards that copies a generated command to the
 * clipboard on click, a shared timer that eases float values toward targets and repaints their
 * owners, a modal HSV colour picker dialog, and cursor-effect settings stored as JSON. KomutIzgara
 * must be laid out by Yerlestir before it is hit-tested or painted, because Alan depends on the
 * sutun and kartW values it computes. Hover changes set Gecis targets, and Animasyon steps every
 * registered Gecis on a 15 ms timer until it settles. RenkSecici keeps its colour as hue,
 * saturation and value and derives RGB and the hex text from them. ImlecAyar reads with per-field
 * validation and keeps defaults for fields that are missing or rejected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Web.Script.Serialization;

class KomutIzgara : Blok
{
    readonly List<FiveMKomut> komutlar;
    public Action<FiveMKomut> Uygula;
    /// <summary>
    /// Grows the list on demand, so any card index has a Gecis even before it is first painted.
    /// </summary>
    Gecis Parlama(int i) { while (parlama.Count <= i) parlama.Add(new Gecis(this)); return parlama[i]; }
    /// <summary>
    /// uzerinde is -1 when the pointer is over no card.
    /// </summary>
    int sutun = 1, kartW = 300, uzerinde = -1;
    readonly List<Gecis> parlama = new List<Gecis>();
    /// <summary>
    /// Controls how long the "Kopyalandı" state stays on a card after a copy.
    /// </summary>
    readonly Timer sayac = new Timer { Interval = 1600 };
    string kopyalanan; DateTime kopyaZamani;
    /// <summary>
    /// B is the gap between cards, KartH the card height and P the inner padding.
    /// </summary>
    const int B = 14, KartH = 178, P = 16;

    public KomutIzgara(IEnumerable<FiveMKomut> k)
    {
        komutlar = k.ToList();
        // One-shot timer: it stops itself, clears the copied mark and repaints.
        sayac.Tick += (s, e) => { sayac.Stop(); kopyalanan = null; Invalidate(); };
    }

    /// <param name="g">Izgaranın kullanabileceği tam genişlik</param>
    public override int Yerlestir(int g)
    {
        // Ekran genişliği sütun sayısını söyler; en fazla 3 sütun.
        sutun = Math.Max(1, Math.Min(3, (g + B) / (300 + B + 30)));
        // Worked example: g=1000 gives (1000+14)/344 = 2 columns, so kartW = (1000-14)/2 = 493.
        kartW = (g - B * (sutun - 1)) / sutun;
        // Row count rounded up: 5 commands in 2 columns give 3 rows.
        int n = (komutlar.Count + sutun - 1) / sutun;
        // The last row has no trailing gap; the +4 matches the top offset in Alan. For 3 rows this
        // is 3*192-14+4 = 566. An empty list returns 4.
        return Math.Max(0, n * (KartH + B) - B) + 4;
    }
    Rectangle Alan(int i)
    {
        // Cards fill row by row, left to right, starting 4 px down.
        return new Rectangle(i % sutun * (kartW + B), 4 + (i / sutun) * (KartH + B), kartW, KartH);
    }
    Rectangle KopyaAlani(Rectangle a)
    {
        // Fixed 124x34 button in the bottom-right corner, inside the padding.
        return new Rectangle(a.Right - P - 124, a.Bottom - P - 34, 124, 34);
    }

    int Bul(Point p)
    {
        // Linear hit test; points in the gaps between cards return -1.
        for (int i = 0; i < komutlar.Count; i++) if (Alan(i).Contains(p)) return i;
        return -1;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        int i = Bul(e.Location);
        Cursor = i >= 0 ? Cursors.Hand : Cursors.Default;
        // Acts only when the hovered card changes: the old card fades out and the new one fades
        // in.
        if (i != uzerinde)
        {
            if (uzerinde >= 0) Parlama(uzerinde).Git(0);
            uzerinde = i;
            if (i >= 0) Parlama(i).Git(1);
        }
        base.OnMouseMove(e);
    }
    protected override void OnMouseLeave(EventArgs e)
    {
        if (uzerinde >= 0) Parlama(uzerinde).Git(0);
        uzerinde = -1;
        base.OnMouseLeave(e);
    }
    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        int i = Bul(e.Location);
        // Only a left click that lands on a card copies.
        if (i < 0 || e.Button != MouseButtons.Left) return;
        var k = komutlar[i];
        // kart her zaman kopyalar; düğmesi yalnız görseldir
        try
        {
            // Built with the same call and empty dictionary that OnPaint uses, so the copied text
            // matches what the card shows.
            Clipboard.SetText(KomutMotoru.Olustur(k, new Dictionary<string, string>()));
        }
        catch { return; } // pano meşgulse yarım kopyayla değil, hiç kopyalamayarak çık
        kopyalanan = k.Id;
        // Restarting the timer means repeated clicks extend the full 1600 ms from the last copy.
        sayac.Stop(); sayac.Start();
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(R.Zemin);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        const TextFormatFlags satir = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
        for (int i = 0; i < komutlar.Count; i++)
        {
            var k = komutlar[i];
            Rectangle a = Alan(i);
            // Eased hover progress h from 0 to 1 drives the shadow, the lift, the colour blend and
            // the outline.
            float h = Animasyon.Yumusak(Parlama(i).Deger);
            R.Golge(g, a, 14f, h);
            // The offset is applied after the shadow, so the shadow stays put while the card
            // rises, by up to 3 px at h=1.
            a.Offset(0, -(int)Math.Round(3 * h));
            R.Kutu(g, new RectangleF(a.X + 0.5f, a.Y + 0.5f, a.Width - 1, a.Height - 1), 14f, R.Karistir(R.Kart, R.KartUst, h), R.Karistir(R.Kenar, R.Vurgu, h * 0.25f));
            // The gradient outline is drawn only once it is visible; its alpha grows to 220 at
            // full hover.
            if (h > 0.01f) using (var pp = R.Gradyan(a, (int)(220 * h))) using (var pk = new Pen(pp, 1.4f)) using (var pa = R.Yuvarlak(new RectangleF(a.X + 0.5f, a.Y + 0.5f, a.Width - 1, a.Height - 1), 14f)) g.DrawPath(pk, pa);
            int x = a.X + P, w = a.Width - P * 2, y = a.Y + P;

            // Rozet: komutun hangi durumda geçerli olduğunu gösterir.
            Tuple<string, Color> rozet = k.Sunucu ? Tuple.Create("Sunucuya bağlı", R.Sari) : k.SadeceAcik ? Tuple.Create("FiveM açıkken", R.Ikincil) : k.Yeniden ? Tuple.Create("Yeniden açınca", R.Ikincil) : null;
            int rozetG = 0;
            if (rozet != null)
            {
                // Badge width is the text width plus 14. The title rectangle below is narrowed by
                // this width plus 8, so the two never overlap.
                rozetG = TextRenderer.MeasureText(rozet.Item1, R.Y(8.5f)).Width + 14;
                var rz = new Rectangle(a.Right - P - rozetG, y + 2, rozetG, 22);
                R.Kutu(g, rz, 11, R.Saydam(rozet.Item2, 26), R.Saydam(rozet.Item2, 80));
                R.Yaz(g, rozet.Item1, R.Y(8.5f), rz, rozet.Item2, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }

            R.Yaz(g, k.Ad, R.Y(12, true), new Rectangle(x, y, w - rozetG - 8, 26), R.Metin, satir);
            y += 30;
            R.Yaz(g, k.Aciklama, R.Y(9.5f), new Rectangle(x, y, w, 36), R.Ikincil, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
            y += 42;

            // Kod: odak noktası; diğer her şey ondan bir kademe solgun.
            Rectangle kutu = new Rectangle(x, y, w, 30);
            R.Kutu(g, kutu, 8, R.Zemin, R.Kenar);
            TextRenderer.DrawText(g, KomutMotoru.Olustur(k, new Dictionary<string, string>()), KodYazisi,
                new Rectangle(kutu.X + 10, kutu.Y, kutu.Width - 20, kutu.Height), R.Vurgu,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);

            // Kartın sağ altındaki birincil eylem; bu rektanglenin içine tıklamak da kartı tetikler.
            Rectangle ce = KopyaAlani(a);
            // The copied state is matched by Id, not by index.
            bool yeni = kopyalanan == k.Id;
            if (yeni)
            {
                R.Kutu(g, ce, 9, R.Saydam(R.Yesil, 40), R.Yesil);
            }
            else
            {
                using (var yol = R.Yuvarlak(ce, 9))
                using (var firca = R.Gradyan(ce, 255, 0, null, Color.FromArgb(167, 139, 250)))
                    g.FillPath(firca, yol);
            }
            R.Yaz(g, yeni ? "Kopyalandı" : "Kopyala", R.Y(9.5f, true), ce, yeni ? R.Yesil : Color.Black, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
    }
    static Font kodYazisi;
    static Font KodYazisi { get { return kodYazisi ?? (kodYazisi = new Font("Consolas", 10)); } }
}
/// <summary>
/// Animates a single float Deger toward Hedef, either by exponential easing or by a damped spring
/// when Yay is set.
/// </summary>
class Gecis
{
    public float Deger, Hedef;
    /// <summary>
    /// With the time constant Sure/3, about 5% of the gap remains after Sure seconds.
    /// </summary>
    public float Sure = 0.16f;
    /// <summary>
    /// A delay in seconds, used up before any motion starts.
    /// </summary>
    public float Gecikme;
    public bool Yay;
    float hiz;

    readonly Control sahip;
    readonly Action degisti;
    /// <summary>
    /// Starts at rest at ilk, with nothing registered.
    /// </summary>
    public Gecis(Control sahip, float ilk = 0, Action degisti = null) { this.sahip = sahip; Deger = Hedef = ilk; this.degisti = degisti; }

    public void Git(float h)
    {
        // Skips registering when already at the target and settled. Animasyon.Ekle ignores
        // duplicates anyway.
        if (h == Hedef && Math.Abs(Deger - h) < .001f) return;
        Hedef = h;
        Animasyon.Ekle(this);
    }
    /// <summary>
    /// Jumps straight to h without registering and clears velocity and delay. A step already queued
    /// will then finish at once.
    /// </summary>
    public void Hemen(float h) { Hedef = Deger = h; hiz = 0; Gecikme = 0; }

    /// <summary>
    /// Returns true when the animation should leave the active list.
    /// </summary>
    internal bool Adim(float dt)
    {
        // While delaying, nothing moves or repaints, and the Gecis stays registered.
        if (Gecikme > 0) { Gecikme -= dt; return false; }
        bool bitti;
        if (Yay)
        {
            // Spring with stiffness 300 and damping 22. The damping ratio is 22/(2·√300) ≈ 0.64,
            // so the value overshoots slightly before settling.
            float f = 300f * (Hedef - Deger) - 22f * hiz;
            hiz += f * dt;
            Deger += hiz * dt;
            // Tolerances scale with |Hedef| once it exceeds 1, so large targets are not held to
            // tiny absolute thresholds.
            bitti = Math.Abs(Hedef - Deger) < .002f * Math.Max(1, Math.Abs(Hedef)) &&
                    Math.Abs(hiz) < .02f * Math.Max(1, Math.Abs(Hedef));
        }
        else
        {
            // Frame-rate independent easing. With dt=0.015 and Sure=0.16, oran = 1 - e^(-0.281) ≈
            // 0.245 of the remaining gap per tick.
            float oran = 1f - (float)Math.Exp(-dt / (Sure / 3f));
            Deger += (Hedef - Deger) * oran;
            bitti = Math.Abs(Hedef - Deger) < .004f;
        }
        // Snapping removes the leftover sub-threshold gap, so the final value equals the target
        // exactly.
        if (bitti) { Deger = Hedef; hiz = 0; }
        // Exceptions from the repaint or the callback are swallowed, so one failure does not break
        // the shared tick loop.
        try { if (sahip != null && !sahip.IsDisposed) sahip.Invalidate(); if (degisti != null) degisti(); } catch { }
        // A disposed owner also ends the animation.
        return bitti || (sahip != null && sahip.IsDisposed);
    }
}
static class Animasyon
{
    /// <summary>
    /// The Gecis instances currently being stepped.
    /// </summary>
    static readonly List<Gecis> etkin = new List<Gecis>();
    static readonly Timer zaman;
    /// <summary>
    /// Real elapsed time is measured here, because timer ticks are not exact.
    /// </summary>
    static readonly System.Diagnostics.Stopwatch sayac = System.Diagnostics.Stopwatch.StartNew();
    static long son;

    static Animasyon()
    {
        zaman = new Timer { Interval = 15 };
        zaman.Tick += (s, e) => Tur();
    }
    public static void Ekle(Gecis g)
    {
        if (!etkin.Contains(g)) etkin.Add(g);
        // Resets son when the timer restarts, so the first dt does not include idle time.
        if (!zaman.Enabled) { son = sayac.ElapsedMilliseconds; zaman.Start(); }
    }
    static void Tur()
    {
        long simdi = sayac.ElapsedMilliseconds;
        // dt is clamped to 1–50 ms; for example, a 200 ms stall advances the animations by only
        // 0.05 s.
        float dt = Math.Min(.05f, Math.Max(.001f, (simdi - son) / 1000f));
        son = simdi;
        // Iterates backwards so RemoveAt does not skip the next entry.
        for (int i = etkin.Count - 1; i >= 0; i--)
            if (etkin[i].Adim(dt)) etkin.RemoveAt(i);
        // The timer idles when nothing is active, and Ekle restarts it.
        if (etkin.Count == 0) zaman.Stop();
    }
    /// <summary>
    /// Smoothstep on a clamped t: 0.25 maps to 0.15625, and 0.5 stays 0.5.
    /// </summary>
    public static float Yumusak(float t) { t = Math.Max(0, Math.Min(1, t)); return t * t * (3 - 2 * t); }
}
class RenkSecici : Form
{
    /// <summary>
    /// ton is held in degrees (0 to 359.9 from the strip), while doy and par are 0..1.
    /// </summary>
    float ton, doy, par; // HSV; 0..1
    Bitmap alanResmi;    // sürüklenirken renk matrisi anlık kurulmaz
    /// <summary>
    /// The hue alanResmi was built for; -1 forces the first build.
    /// </summary>
    float alanTonu = -1;
    readonly Rectangle alan = new Rectangle(24, 64, 300, 200), serit = new Rectangle(24, 278, 300, 16);
    readonly TextBox hex;
    /// <summary>
    /// 0 means not dragging, 1 the saturation/value area, 2 the hue strip.
    /// </summary>
    int surukle;
    /// <summary>
    /// Set only by the Seç button or Enter, and read by Sec after the dialog closes.
    /// </summary>
    bool secildi;
    const int G = 348;
    [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(IntPtr h, int a, ref int v, int boy);

    RenkSecici(Color ilk)
    {
        Text = "QuaraNix";
        ShowIcon = false;
        ShowInTaskbar = false;
        MaximizeBox = MinimizeBox = false;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        BackColor = R.Zemin;
        ForeColor = R.Metin;
        Font = R.Y(10.5f);
        DoubleBuffered = true;
        KeyPreview = true;
        RgbdenHsv(ilk, out ton, out doy, out par);

        hex = new TextBox { BackColor = R.KartUst, ForeColor = R.Metin, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Consolas", 12), Bounds = new Rectangle(90, 314, 120, 30), MaxLength = 7, CharacterCasing = CharacterCasing.Lower };
        hex.TextChanged += delegate
        {
            // Reacts only to user typing. HexYaz writes the box only when it is unfocused, so the
            // two never feed each other.
            if (!hex.Focused) return;
            // Accepts six hex digits with an optional leading #; CharacterCasing makes the input
            // lowercase.
            var m = System.Text.RegularExpressions.Regex.Match(hex.Text.Trim(), "^#?([0-9a-f]{6})$");
            if (!m.Success) return;
            RgbdenHsv(R.Hex("#" + m.Groups[1].Value), out ton, out doy, out par);
            Invalidate();
        };
        Controls.Add(hex);

        var tamam = new Dugme("Seç") { Size = new Size(96, 40) };
        tamam.Location = new Point(228, 364);
        tamam.Click += delegate { secildi = true; Close(); };
        var vazgec = new Dugme("Vazgeç") { Ikincil = true, Size = new Size(96, 40) };
        // Vazgeç sits 10 px to the left of Seç.
        vazgec.Location = new Point(tamam.Left - 10 - 96, 364);
        vazgec.Click += delegate { Close(); };
        Controls.Add(tamam);
        Controls.Add(vazgec);

        ClientSize = new Size(G, 428);
        HexYaz();
        KeyDown += delegate(object s, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) Close();
            else if (e.KeyCode == Keys.Enter) { secildi = true; Close(); }
        };
    }

    public Color Renk { get { return HsvdenRgb(ton, doy, par); } }

    void HexYaz()
    {
        Color c = Renk;
        // Leaves the text alone while the user is editing it.
        if (!hex.Focused) hex.Text = "#" + c.R.ToString("x2") + c.G.ToString("x2") + c.B.ToString("x2");
    }

    static void RgbdenHsv(Color c, out float h, out float s, out float v)
    {
        // Example: (255,128,0) gives r=1, g≈0.502, b=0. Then mak=r and d=1, so h≈30.1, s=1, v=1.
        float r = c.R / 255f, g = c.G / 255f, b = c.B / 255f;
        float mak = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), d = mak - min;
        v = mak;
        s = mak == 0 ? 0 : d / mak;
        if (d == 0) h = 0;
        else if (mak == r) h = 60 * (((g - b) / d) % 6);
        else if (mak == g) h = 60 * ((b - r) / d + 2);
        else h = 60 * ((r - g) / d + 4);
        // C# % keeps the sign, so the red sector gives negative hues when b exceeds g; adding 360
        // brings them into range.
        if (h < 0) h += 360;
    }
    static Color HsvdenRgb(float h, float s, float v)
    {
        // c is chroma, x is the second component from the position within the 60° sector, and m
        // lifts every channel to the value level.
        float c = v * s, x = c * (1 - Math.Abs(h / 60 % 2 - 1)), m = v - c;
        float r, g, b;
        if (h < 60) { r = c; g = x; b = 0; }
        else if (h < 120) { r = x; g = c; b = 0; }
        else if (h < 180) { r = 0; g = c; b = x; }
        else if (h < 240) { r = 0; g = x; b = c; }
        else if (h < 300) { r = x; g = 0; b = c; }
        else { r = c; g = 0; b = x; }
        // Example: h=30, s=1, v=1 gives c=1 and x=0.5, which is (255,128,0).
        return Color.FromArgb((int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255));
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // Hit areas are inflated by 4 and 6 px so presses just outside the edges still grab;
        // Uygula clamps the position.
        if (RectEk.Inflate(alan, 4).Contains(e.Location)) surukle = 1;
        else if (RectEk.Inflate(serit, 6).Contains(e.Location)) surukle = 2;
        else return;
        // Capture keeps mouse moves arriving while dragging outside the form.
        Capture = true;
        Uygula(e.Location);
    }
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (surukle != 0) Uygula(e.Location);
    }
    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        surukle = 0;
        Capture = false;
    }
    void Uygula(Point p)
    {
        if (surukle == 1)
        {
            // x maps to saturation, and y to value inverted, so the top of the area is brightest.
            doy = Math.Max(0, Math.Min(1, (p.X - alan.X) / (float)alan.Width));
            par = 1 - Math.Max(0, Math.Min(1, (p.Y - alan.Y) / (float)alan.Height));
        }
        else ton = Math.Max(0, Math.Min(359.9f, (p.X - serit.X) / (float)serit.Width * 360));
        hex.Text = "";
        // Clearing the text and dropping focus lets HexYaz rewrite the box during a drag.
        ActiveControl = null;
        HexYaz();
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        R.Yaz(g, "Özel renk", R.Y(14, true), new Rectangle(24, 18, 300, 30), R.Metin, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);

        // Rebuilt only on a hue change; saturation and value changes only move the marker.
        if (alanResmi == null || alanTonu != ton)
        {
            if (alanResmi != null) alanResmi.Dispose();
            alanResmi = new Bitmap(alan.Width, alan.Height);
            for (int y = 0; y < alan.Height; y++)
                for (int x = 0; x < alan.Width; x++)
                    alanResmi.SetPixel(x, y, HsvdenRgb(ton, x / (float)(alan.Width - 1), 1 - y / (float)(alan.Height - 1)));
            alanTonu = ton;
        }
        using (var kesim = R.Yuvarlak(alan, 10))
        {
            // The previous clip is restored after drawing through the rounded clip.
            var onceki = g.Clip;
            g.SetClip(kesim);
            g.DrawImage(alanResmi, alan);
            g.Clip = onceki; onceki.Dispose();
        }
        using (var yol = R.Yuvarlak(serit, 8))
        using (var bh = new LinearGradientBrush(serit, Color.Red, Color.Red, 0f))
        {
            var ko = new Color[7]; var po = new float[7];
            // Seven stops, 60° apart; the last is capped at 359.9, so the strip ends back at red.
            for (int i = 0; i < 7; i++) { ko[i] = HsvdenRgb(Math.Min(359.9f, i * 60), 1, 1); po[i] = i / 6f; }
            bh.InterpolationColors = new ColorBlend { Colors = ko, Positions = po };
            g.FillPath(bh, yol);
        }

        // The inverse of the mapping in Uygula, so the marker sits where the pointer set it.
        float cx = alan.X + doy * alan.Width, cy = alan.Y + (1 - par) * alan.Height;
        using (var p = new Pen(Color.White, 2.5f)) g.DrawEllipse(p, cx - 8, cy - 8, 16, 16);
        using (var p = new Pen(Color.FromArgb(120, 0, 0, 0), 1f)) g.DrawEllipse(p, cx - 9.5f, cy - 9.5f, 19, 19);
        float tx = serit.X + ton / 360f * serit.Width;
        R.Kutu(g, new RectangleF(tx - 6, serit.Y - 4, 12, serit.Height + 8), 6, HsvdenRgb(ton, 1, 1), Color.White);

        R.Kutu(g, new RectangleF(24, 312, 54, 34), 10, Renk, R.Saydam(Color.White, 60));
        R.Yaz(g, "Aa", R.Y(12, true), new Rectangle(220, 312, 104, 34), Renk, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    }
    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        try
        {
            int koyu = 1;
            // Tries attribute 20 first and, if the call returns nonzero, 19 with the same value.
            // The catch also covers a failed native call.
            if (DwmSetWindowAttribute(Handle, 20, ref koyu, 4) != 0) DwmSetWindowAttribute(Handle, 19, ref koyu, 4);
        }
        catch { }
        try { int zemin = 0x150F0C; DwmSetWindowAttribute(Handle, 35, ref zemin, 4); } catch { } // DWMWA_CAPTION_COLOR
    }

    /// <summary>
    /// The cached bitmap is owned by this form.
    /// </summary>
    protected override void Dispose(bool d) { if (d && alanResmi != null) alanResmi.Dispose(); base.Dispose(d); }

    public static Color? Sec(IWin32Window sahip, Color ilk)
    {
        // The form is disposed only after its result has been read.
        using (var f = new RenkSecici(ilk))
        {
            f.ShowDialog(sahip);
            // Closing by any path other than Seç or Enter yields null.
            return f.secildi ? f.Renk : (Color?)null;
        }
    }
}
/// <summary>
/// Cursor-effect settings, persisted to imlec.json in Yol.Cf.
/// </summary>
class ImlecAyar
{
    public bool Acik;
    public string Renk = "ba"; // "ba" | "quaranix" | "beyaz" | "pembe" | "ozel" | "rgb"
    public string OzelRenk = "#8ee1ff";
    public float Uzunluk = 0.35f;
    public bool Ucgen = true;
    public string Stil = "yildiz"; // yıldız, kurdele, ipek, neon, kıvılcım

    /// <summary>
    /// The only Stil values Oku accepts; any other value keeps the default.
    /// </summary>
    public static readonly string[] Stiller = { "yildiz", "kurdele", "ipek", "neon", "kivilcim" };

    public static string Dosya { get { return Path.Combine(Yol.Cf, "imlec.json"); } }

    public static ImlecAyar Oku()
    {
        var a = new ImlecAyar();
        try
        {
            // A missing file, unparsable content or an exception leaves the defaults, or the
            // values already applied, in place.
            if (!File.Exists(Dosya)) return a;
            var k = Veri.Json(File.ReadAllText(Dosya));
            if (k == null) return a;
            object o;
            if (k.TryGetValue("acik", out o) && o is bool) a.Acik = (bool)o;
            if (k.TryGetValue("ucgen", out o) && o is bool) a.Ucgen = (bool)o;
            string st = Veri.S(k, "stil"); if (Stiller.Contains(st)) a.Stil = st;
            string r = Veri.S(k, "renk");
            if (new[] { "ba", "quaranix", "beyaz", "pembe", "rgb", "ozel" }.Contains(r)) a.Renk = r;
            string oz = Veri.S(k, "ozel_renk");
            // The custom colour must be # plus six hex digits, and it is stored in lowercase.
            if (System.Text.RegularExpressions.Regex.IsMatch(oz, "^#[0-9a-fA-F]{6}$")) a.OzelRenk = oz.ToLowerInvariant();
            float u;
            // Read in invariant culture, as Yaz writes it, and clamped: "1.2" becomes 0.8 and
            // "0.05" becomes 0.15.
            if (float.TryParse(Veri.S(k, "uzunluk"), NumberStyles.Float, CultureInfo.InvariantCulture, out u))
                a.Uzunluk = Math.Max(.15f, Math.Min(.8f, u));
        }
        catch { }
        return a;
    }
    public void Yaz()
    {
        Directory.CreateDirectory(Yol.Cf);
        var s = new JavaScriptSerializer();
        var y = new Dictionary<string, object>
        {
            { "acik", Acik }, { "renk", Renk }, { "ozel_renk", OzelRenk },
            { "uzunluk", Uzunluk.ToString(CultureInfo.InvariantCulture) }, { "ucgen", Ucgen }, { "stil", Stil }
        };
        // The new content is fully written before the old file is deleted, so a failed write
        // leaves the previous file intact. The delete is needed because File.Move will not
        // overwrite an existing target.
        File.WriteAllText(Dosya + ".yeni", s.Serialize(y));
        if (File.Exists(Dosya)) File.Delete(Dosya);
        File.Move(Dosya + ".yeni", Dosya);
    }

    public bool Rgb { get { return Renk == "rgb"; } }

    public static Color Gokkusagi(double ton, float doy = .85f)
    {
        // Normalises any angle: -30 becomes 330, giving h=5.5 and the last sector.
        double h = ((ton % 360) + 360) % 360 / 60.0;
        int s = (int)h;
        // HSV with value fixed at 1. Example: ton=0 and doy=0.85 give r=1 and g=b=0.15, which is
        // (255,38,38) after truncation.
        double f = h - s, q = 1 - doy, t = 1 - doy * f, l = 1 - doy * (1 - f);
        double r, g, b;
        switch (s) { case 0: r=1;g=l;b=q;break; case 1: r=t;g=1;b=q;break; case 2: r=q;g=1;b=l;break;
            case 3: r=q;g=t;b=1;break; case 4: r=l;g=q;b=1;break; default: r=1;g=q;b=t;break; }
        return Color.FromArgb((int)(r * 255), (int)(g * 255), (int)(b * 255));
    }

    public Color[] Renkler
    {
        get
        {
            // Each scheme yields four colours. "ba" and any unrecognised value fall to the
            // default.
            switch (Renk)
            {
                case "quaranix": return new[] { Color.FromArgb(225, 250, 255), R.Vurgu, R.Vurgu, R.Vurgu2 };
                case "beyaz": return new[] { Color.White, Color.FromArgb(235, 240, 255), Color.White, Color.FromArgb(220, 225, 235) };
                case "pembe": return new[] { Color.White, Color.FromArgb(255, 140, 195), Color.FromArgb(255, 215, 232), Color.FromArgb(255, 120, 178) };
                case "ozel":
                {
                    Color cz = R.Hex(OzelRenk);
                    return new[] { R.Karistir(Color.White, cz, .25f), cz, R.Karistir(Color.White, cz, .45f), cz };
                }
                // Fixed hues 0, 30 and 200; the Rgb property flags this scheme separately for
                // callers.
                case "rgb": return new[] { Color.White, Gokkusagi(0), Gokkusagi(30), Gokkusagi(200) };
                default: return new[] { Color.White, Color.FromArgb(142, 225, 255), Color.FromArgb(229, 229, 229), Color.FromArgb(142, 225, 255) };
            }
        }
    }
}
