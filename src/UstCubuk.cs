/*
 * A header bar that draws a page title (Metin) and subtitle (Alt) with an entrance animation. It
 * also hosts two restart buttons that start hidden. Giris restarts the Gecis transition, and
 * OnPaint uses its eased value to slide the text in and fade its colour up from the background.
 * Whoever toggles the buttons' Visible must call Duzenle to reposition them; resizing also calls
 * it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal class UstCubuk : Control
{
    /// <summary>
    /// Public so the owner can toggle Visible and handle Click; Duzenle places only the visible
    /// ones.
    /// </summary>
    public readonly Dugme Yeniden, DiscordYeniden;
    public string Metin = "", Alt = "";
    private readonly Gecis giris;
    /// <summary>
    /// Starts the transition from 0 toward 1. The constructor's Hemen(1) lets a header drawn before
    /// any Giris call appear at full value.
    /// </summary>
    public void Giris() { giris.Hemen(0); giris.Git(1); }

    public UstCubuk()
    {
        giris = new Gecis(this, 0) { Sure = 0.45f };
        giris.Hemen(1);
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        BackColor = R.Zemin;
        Yeniden = new Dugme("FiveM menüsünü yenile", "\uE72C") { Renk = R.Sari, Visible = false };
        DiscordYeniden = new Dugme("Discord'u yeniden başlat", "\uE72C") { Renk = R.Hex("#5865f2"), YaziRengi = Color.White, Visible = false };
        // Button sizes are fixed here once from TercihGenislik; Duzenle only moves the buttons.
        Yeniden.Size = new Size(Yeniden.TercihGenislik(), 38);
        DiscordYeniden.Size = new Size(DiscordYeniden.TercihGenislik(), 38);
        Controls.Add(Yeniden);
        Controls.Add(DiscordYeniden);
    }

    public void Duzenle()
    {
        // Buttons are laid out right to left from 36px inside the right edge. For Width 800 and
        // widths 200 and 220, Yeniden lands at x 564 and DiscordYeniden at 334.
        int x = Width - 36;
        foreach (var d in new[] { Yeniden, DiscordYeniden })
            if (d.Visible) { x -= d.Width; d.Location = new Point(x, 24); x -= 10; }
        // Repaint because the title's available width depends on where the buttons now sit.
        Invalidate();
    }

    protected override void OnResize(EventArgs e) { base.OnResize(e); Duzenle(); }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(R.Zemin);
        int solSinir = Width - 36;
        foreach (var d in new[] { Yeniden, DiscordYeniden }) if (d.Visible) solSinir = Math.Min(solSinir, d.Left);
        // The text stops 16px left of the leftmost visible button, or at Width-36 when none is
        // visible.
        int yaziBit = solSinir < Width - 36 ? solSinir - 16 : Width - 36;
        float kay = Animasyon.Yumusak(giris.Deger);
        // The offset falls from 18px at kay 0 to 0 at kay 1; the subtitle moves twice as far.
        int kayma = (int)(18 * (1 - kay));
        R.Yaz(g, Metin, R.Y(19f, true), new Rectangle(36 + kayma, 18, yaziBit - 36, 36), R.Karistir(R.Zemin, R.Metin, kay),
            TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
        R.Yaz(g, Alt, R.Y(10.5f, false), new Rectangle(38 + kayma * 2, 56, yaziBit - 38, 22), R.Karistir(R.Zemin, R.Ikincil, kay),
            TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
        if (Yeniden.Visible || DiscordYeniden.Visible)
        {
            string not = DiscordYeniden.Visible && !Yeniden.Visible && VencordY.SadeceGuncelleme
                ? "QuaraNix'in Discord dosyaları güncellendi; Discord yeniden başlayınca yeni sürüm yüklenir"
                : "Değişikliklerin görünmesi için yeniden başlat";
            // The note is right-aligned to the same Width-36 edge at y 68, just under the 38px
            // buttons placed at y 24.
            int genislik = TextRenderer.MeasureText(not, R.Y(9f, false)).Width;
            R.Yaz(g, not, R.Y(9f, false), new Rectangle(Width - 36 - genislik, 68, genislik + 2, 18), R.Sari);
        }
        using (var kalem = new Pen(R.Kenar)) g.DrawLine(kalem, 36, Height - 1, Width - 36, Height - 1);

        // Sayfa basliginin altina, o yazinin genisligi kadar gradyan cizgi
        int cizgiGen = Math.Min(Width - 72, TextRenderer.MeasureText(Metin, R.Y(19f, true)).Width);
        // The gradient brush spans the full underline width while only cizgiGen*kay is filled, so
        // the line grows across a fixed gradient.
        if (cizgiGen > 0 && kay > 0.01f)
        using (var fc = R.Gradyan(new RectangleF(36, Height - 3, cizgiGen, 3), 255, 0))
        {
            g.FillRectangle(fc, 36, Height - 3, cizgiGen * kay, 3);
        }
    }
}
