/*
 * Equal-width link cards in a single row. In each tuple, Item1 is passed to ac on click, Item2 is
 * the title, Item3 is the icon glyph, and Item4 is called on every paint to produce the subtitle.
 * Each card has its own Gecis hover animation, created lazily by Parlama. When the mouse moves
 * between cards, the old card is sent toward 0 and the new one toward 1. OnPaint eases that value
 * to lift the card, blend its colours and fade in a gradient border.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

// Launch and link cards.
class Baglantilar : Blok
{
    Action<string> ac;
    Tuple<string, string, string, Func<string>>[] ogeler;
    int uzerinde = -1;
    readonly System.Collections.Generic.List<Gecis> parlama = new System.Collections.Generic.List<Gecis>();

    Gecis Parlama(int i)
    {
        while (parlama.Count <= i) parlama.Add(new Gecis(this) { Sure = 0.2f });
        return parlama[i];
    }

    public Baglantilar(Action<string> ac, params Tuple<string, string, string, Func<string>>[] ogeler)
    {
        this.ac = ac;
        this.ogeler = ogeler;
    }

    Rectangle Alan(int i)
    {
        int bosluk = 14;
        int n = ogeler.Length;
        // Example: Width 600 with three cards gives (600 - 28) / 3 = 190, so cards start at x 0,
        // 204 and 408. Integer division can leave a few pixels unused at the right.
        int en = (Width - bosluk * (n - 1)) / n;
        return new Rectangle(i * (en + bosluk), 4, en, Height - 10);
    }

    /// <summary>
    /// The height is fixed at 106 whatever the width.
    /// </summary>
    public override int Yerlestir(int g) { return 106; }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        int yeni = -1;
        for (int i = 0; i < ogeler.Length; i++)
            if (Alan(i).Contains(e.Location)) yeni = i;
        if (yeni != uzerinde)
        {
            if (uzerinde >= 0) Parlama(uzerinde).Git(0);
            uzerinde = yeni;
            if (yeni >= 0) Parlama(yeni).Git(1);
            Cursor = yeni >= 0 ? Cursors.Hand : Cursors.Default;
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
        for (int i = 0; i < ogeler.Length; i++)
            if (Alan(i).Contains(e.Location)) ac(ogeler[i].Item1);
        base.OnMouseClick(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(R.Zemin);

        for (int i = 0; i < ogeler.Length; i++)
        {
            Rectangle r = Alan(i);
            float t = Animasyon.Yumusak(Parlama(i).Deger);
            // The shadow is drawn at the resting position before the card is lifted, so it stays
            // in place while the card rises.
            R.Golge(g, r, 14, t);
            // At t = 1 the card rises 4 px.
            r.Offset(0, -(int)Math.Round(4 * t));

            RectangleF k = new RectangleF(r.X + 0.5f, r.Y + 0.5f, r.Width - 1, r.Height - 1);
            R.Kutu(g, k, 14, R.Karistir(R.Kart, R.KartUst, t), R.Kenar);
            // Gradient border appears on hover
            if (t > 0.01f)
            using (LinearGradientBrush kenar = R.Gradyan(k, (int)(230 * t), 35))
            using (Pen kalem = new Pen(kenar, 1.4f))
            using (GraphicsPath yol = R.Yuvarlak(k, 14)) g.DrawPath(kalem, yol);

            RectangleF kutu = new RectangleF(r.X + 18, r.Y + (r.Height - 40) / 2, 40, 40);
            using (GraphicsPath yol = R.Yuvarlak(kutu, 12))
            using (LinearGradientBrush f = R.Gradyan(kutu, 40 + (int)(60 * t), 45))
                g.FillPath(f, yol);
            R.Yaz(g, ogeler[i].Item3, R.Ikon(16), Rectangle.Round(kutu), R.Karistir(R.Vurgu, Color.White, t * 0.6f), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);

            // The title drops from size 13 to 11 when it does not fit the text width; if it is
            // still too long, the ellipsis cuts it.
            Font bas = TextRenderer.MeasureText(ogeler[i].Item2, R.Y(13, true)).Width <= r.Width - 108 ? R.Y(13, true) : R.Y(11, true);
            R.Yaz(g, ogeler[i].Item2, bas,
                new Rectangle(r.X + 72, r.Y + 18, r.Width - 108, 26), R.Metin, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            R.Yaz(g, ogeler[i].Item4(), R.Y(10),
                new Rectangle(r.X + 72, r.Y + 46, r.Width - 108, 22), R.Ikincil, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);

            // The chevron slides right by up to 4 px and shifts toward the accent colour as t
            // rises.
            R.Yaz(g, "\uE76C", R.Ikon(10), new Rectangle(r.Right - 36 + (int)(4 * t), r.Y, 20, r.Height),
                R.Karistir(R.Ikincil, R.Vurgu, t), TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
    }
}
