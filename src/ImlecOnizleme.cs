/*
 * Drives a live preview of the cursor trail inside a rounded box. A 15 ms timer picks a target
 * point on each tick, advances the trail toward it and asks for a repaint. OnPaint draws the
 * frame, the trail clipped to that frame, a label and a hint line. The target is the last mouse
 * position while the pointer is inside the box, otherwise a point circling the box center. One
 * stopwatch feeds both the tick handler and OnPaint, so the trail always gets the same time base.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

// Ayarlar sayfasındaki canlı imleç izi önizlemesi. Fare kutudayken izi fare
// sürükler, değilse iz kutunun içinde kendi kendine gezinir.
internal class ImlecOnizleme : Blok {
    /// <summary>
    /// Last mouse position in client coordinates; it is only read while icinde is true, and
    /// OnMouseMove sets both together.
    /// </summary>
    private Point fare;
    private bool icinde;
    private readonly ImlecIzi iz = new ImlecIzi();
    private readonly Stopwatch saat = Stopwatch.StartNew();
    private readonly Timer zaman = new Timer { Interval = 15 };

    public ImlecOnizleme() {
        iz.Ayar = ImlecAyar.Oku();
        zaman.Tick += (s, e) => {
            // Skips advancing and repainting while the control is hidden or has no window handle
            // yet.
            if (!Visible || !IsHandleCreated) return;
            double sn = saat.Elapsed.TotalSeconds;
            // The two axes use different frequencies, so the automatic path does not settle into a
            // straight line. Because sin stays in -1..1, on a 400 px wide box X stays within 200 ±
            // 136 px, inside the frame.
            PointF hedef = icinde ? (PointF)fare
                : new PointF(Width / 2f + (float)Math.Sin(sn * 1.5) * Width * 0.34f,
                             Height / 2f + (float)Math.Sin(sn * 2.4) * Height * 0.28f);
            iz.Ilerle(sn, hedef, true);
            Invalidate();
        };
        zaman.Start();
        Cursor = Cursors.Cross;
    }

    // Ayar değişince önizleme kendini de yenilesin.
    public void AyarYenile() {
        iz.Ayar = ImlecAyar.Oku();
        // New settings are read first, then the trail is cleared and a repaint is requested.
        iz.Temizle();
        Invalidate();
    }

    /// <summary>
    /// Fixed height of 300 whatever width is offered.
    /// </summary>
    public override int Yerlestir(int g) { return 300; }

    protected override void OnMouseMove(MouseEventArgs e) { fare = e.Location; icinde = true; base.OnMouseMove(e); }
    protected override void OnMouseLeave(EventArgs e) { icinde = false; base.OnMouseLeave(e); }
    protected override void Dispose(bool d) { if (d) { zaman.Stop(); zaman.Dispose(); } base.Dispose(d); }

    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics;
        g.Clear(R.Zemin);
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        RectangleF r = new RectangleF(0.5f, 0.5f, Width - 1, Height - 1);
        using (var f = new System.Drawing.Drawing2D.LinearGradientBrush(
            r, R.Hex("#141b26"), R.Hex("#0d121a"), 90f)) {
            using (var path = R.Yuvarlak(r, 16)) {
                g.FillPath(f, path);
                using (var k = new Pen(R.Kenar)) g.DrawPath(k, path);
            }
        }
        // İz kutunun sınırları içinde kalır; taşan parçacık görünmesin diye
        // kırpma yuvarlatılmış çerçeveye verilir.
        using (var path = R.Yuvarlak(r, 16)) {
            // Graphics.Clip returns a copy of the region, so the saved copy is disposed once it
            // has been put back.
            Region onceki = g.Clip;
            g.SetClip(path);
            iz.Ciz(g, saat.Elapsed.TotalSeconds, 0, 0);
            g.Clip = onceki; onceki.Dispose();
        }
        // Width is the measured label text plus 22 px of padding, so the pill grows with the text;
        // height 30 with radius 15 makes its ends fully round.
        RectangleF etiket = new RectangleF(18, 16, TextRenderer.MeasureText("Canlı deneme", R.Y(9.5f)).Width + 22, 30);
        using (var rp = R.Yuvarlak(etiket, 15)) {
            using (var dolgu = new SolidBrush(R.Saydam(R.Vurgu, 34))) g.FillPath(dolgu, rp);
            using (var k = new Pen(R.Saydam(R.Vurgu, 120))) g.DrawPath(k, rp);
        }
        R.Yaz(g, "Canlı deneme", R.Y(9.5f), Rectangle.Round(etiket), R.Vurgu, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        TextRenderer.DrawText(g, "\uE7C9", R.Ikon(10),
                              new Rectangle(18, Height - 34, 18, 20), R.Soluk,
                              TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        // The hint follows icinde, which the mouse handlers set, and changes on the next timer
        // repaint.
        R.Yaz(g, icinde ? "İz fareni izliyor" : "Fareyi kutuda gezdir", R.Y(9.5f),
              new Rectangle(40, Height - 34, Width - 60, 20), R.Soluk,
              TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    }
}
