using System;
using System.Drawing;
using System.Windows.Forms;

// Sayfalardaki renkli uyarı şeridi: sarılan yazı ve isteğe bağlı sağda bir düğme.
class Bant : Blok
{
    readonly string metin;
    readonly Color renk;
    readonly Dugme dugme;

    public Bant(string metin, Color renk) { this.metin = metin; this.renk = renk; }

    public Bant(string metin, Color renk, string dugme, Action tik) : this(metin, renk)
    {
        // Açık renklerde siyah, koyularda beyaz yazı.
        this.dugme = new Dugme(dugme) { Renk = renk, YaziRengi = renk.GetBrightness() > 0.45f ? Color.Black : Color.White };
        this.dugme.Click += (s, e) => { if (tik != null) tik(); };
        Controls.Add(this.dugme);
    }

    /// <summary>
    /// Text column width: 18 px padding each side, minus the button and a 16 px gap when there is one.
    /// </summary>
    int YaziGenisligi(int g) { return Math.Max(40, g - 36 - (dugme != null ? dugme.TercihGenislik() + 16 : 0)); }

    public override int Yerlestir(int g)
    {
        int h = Math.Max(R.MetinYuksekligi(metin, R.Y(10), YaziGenisligi(g)) + 28, dugme != null ? 60 : 0);
        if (dugme != null) dugme.Bounds = new Rectangle(g - 18 - dugme.TercihGenislik(), (h - 38) / 2, dugme.TercihGenislik(), 38);
        return h;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(R.Zemin);
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        R.Kutu(g, new RectangleF(0.5f, 0.5f, Width - 1, Height - 1), 12, R.Saydam(renk, 26), R.Saydam(renk, 70));
        int yh = R.MetinYuksekligi(metin, R.Y(10), YaziGenisligi(Width));
        R.Yaz(g, metin, R.Y(10), new Rectangle(18, (Height - yh) / 2, YaziGenisligi(Width), yh), R.Metin,
            TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
    }
}
