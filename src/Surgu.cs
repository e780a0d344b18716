using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

// Ad ve değeri üstte, altında sürüklenen ray. Sürüklerken Degisiyor, bırakınca Birakildi.
class Surgu : Blok
{
    public Action<int> Degisiyor, Birakildi;
    readonly string ad;
    readonly int alt, ust;
    readonly Func<int, string> yazi;
    int deger;
    bool surukle;

    public Surgu(string ad, int alt, int ust, int deger, Func<int, string> yazi)
    {
        this.ad = ad; this.alt = alt; this.ust = Math.Max(alt + 1, ust); this.yazi = yazi;
        this.deger = Math.Max(alt, Math.Min(this.ust, deger));
        Cursor = Cursors.Hand;
    }

    public override int Yerlestir(int g) { return 56; }

    /// <summary>
    /// The rail keeps 10 px on both sides so the 18 px knob stays inside the block at the ends.
    /// </summary>
    Rectangle Ray { get { return new Rectangle(10, 36, Math.Max(1, Width - 20), 6); } }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // Only presses on the rail row (y 24..56) start a drag.
        if (e.Button != MouseButtons.Left || e.Y < 24) return;
        surukle = true;
        Capture = true;
        Uygula(e.X);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (surukle) Uygula(e.X);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        if (!surukle) return;
        surukle = false;
        Capture = false;
        if (Birakildi != null) Birakildi(deger);
    }

    void Uygula(int x)
    {
        Rectangle r = Ray;
        // The rail's left end is alt, its right end ust; the value is rounded to the nearest step.
        int yeni = alt + (int)Math.Round(Math.Max(0, Math.Min(1, (x - r.X) / (float)r.Width)) * (ust - alt));
        if (yeni == deger) return;
        deger = yeni;
        Invalidate();
        if (Degisiyor != null) Degisiyor(deger);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(R.Zemin);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        R.Yaz(g, ad, R.Y(10.5f, true), new Rectangle(0, 0, Width - 90, 22), R.Metin, TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
        R.Yaz(g, yazi != null ? yazi(deger) : deger.ToString(), R.Y(10, true), new Rectangle(Width - 90, 0, 90, 22), R.Vurgu,
            TextFormatFlags.Right | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
        Rectangle r = Ray;
        R.Kutu(g, r, 3, R.KartUst, R.Kenar);
        float x = r.X + (deger - alt) / (float)(ust - alt) * r.Width;
        if (x > r.X + 1)
            using (var f = R.Gradyan(new RectangleF(r.X, r.Y, x - r.X, r.Height), 255))
            using (var yol = R.Yuvarlak(new RectangleF(r.X, r.Y, x - r.X, r.Height), 3)) g.FillPath(f, yol);
        // The knob is a white disc with a faint dark ring, like the colour picker's markers.
        using (var f = new SolidBrush(Color.White)) g.FillEllipse(f, x - 9, r.Y + 3 - 9, 18, 18);
        using (var p = new Pen(Color.FromArgb(120, 0, 0, 0), 1f)) g.DrawEllipse(p, x - 9.5f, r.Y + 3 - 9.5f, 19, 19);
    }
}
