/*
 * Lays out a list of items as a grid of cards, each with a 16:9 preview, an optional badge, an
 * optional small corner button and a name. Yerlestir must run before painting or hit-testing,
 * since it sets the column count and card width that Alan uses. Mouse handlers track the hovered
 * card and corner button, and clicks call the item's callbacks. Previews are built on the thread
 * pool, scaled to 320x180 bitmaps, cached per item and handed back to the UI thread, which then
 * repaints.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

/// <summary>Resim ızgarası: büyük önizleme + ad.</summary>
class KareIzgara : Blok
{
    /// <summary>
    /// B is the gap between cards in pixels; YAZI is the height of the caption strip under each
    /// preview.
    /// </summary>
    const int B = 10, YAZI = 34;
    /// <summary>
    /// One card's data; Secilir false greys the card, keeps the hand cursor off and blocks Tik, but
    /// the corner button still works.
    /// </summary>
    public class Oge { public string Ad, Rozet; public bool Secili, Secilir=true;
        public Color RozetRenk=Color.FromArgb(220,20,140,90);
        public Func<Image> Resim; public Action Tik;
        // Sağ üst küçük düğme (isteğe bağlı)
        public Func<string> Kose; public Action KoseTik; }
    public readonly System.Collections.Generic.List<Oge> Ogeler = new System.Collections.Generic.List<Oge>();
    /// <summary>
    /// Preview cache keyed by item; a null value means a load is pending, failed or has no image
    /// source.
    /// </summary>
    readonly System.Collections.Generic.Dictionary<Oge, Image> resimler
        = new System.Collections.Generic.Dictionary<Oge, Image>();
    /// <summary>
    /// uzerinde is the hovered card index, or -1 for none; koseUstunde is true while the pointer is
    /// over that card's corner button.
    /// </summary>
    int sutun=2, kw=140, uzerinde=-1; bool koseUstunde;

    public KareIzgara() { Cursor = Cursors.Hand; }
    /// <summary>
    /// Cached previews are owned by the control and disposed with it.
    /// </summary>
    protected override void Dispose(bool d) { if (d) foreach (var r in resimler.Values) if (r != null) r.Dispose(); base.Dispose(d); }
    /// <summary>
    /// A 16:9 image area plus the caption, e.g. kw=160 gives 90+34=124.
    /// </summary>
    int KH { get { return kw*9/16 + YAZI; } }
    /// <summary>
    /// Row-major placement: with sutun=2, index 3 lands in column 1, row 1.
    /// </summary>
    Rectangle Alan(int i) { return new Rectangle((i%sutun)*(kw+B), (i/sutun)*(KH+B), kw, KH); }

    public override int Yerlestir(int g)
    {
        sutun = Math.Max(1, Sutun);
        // Card width shares the given width after the gaps, with a floor of 60; e.g. g=300 and two
        // columns give (300-10)/2=145.
        kw = Math.Max(60, (g - B*(sutun-1)) / sutun);
        int r = (Ogeler.Count + sutun - 1)/sutun;
        // Returns the needed height: 5 items in 2 columns need 3 rows, 3*(115+10)-10=365 for
        // kw=145; an empty list reserves 30 for the empty-list text.
        return Ogeler.Count==0 ? 30 : r*(KH+B) - B;
    }
    /// <summary>Sütun sayısı.</summary>
    public int Sutun = 2;
    /// <summary>Liste boşken görünen metin.</summary>
    public string Bos = "Henüz bir şey yok.";

    int Bul(Point p){ for(int i=0;i<Ogeler.Count;i++) if(Alan(i).Contains(p)) return i; return -1; }
    /// <summary>
    /// The button is 34 wide and YAZI tall, sitting inside the image area 42 from the card's right
    /// edge and 40 above the caption.
    /// </summary>
    Rectangle KoseAlan(int i){ Rectangle a=Alan(i); return new Rectangle(a.Right-42,a.Bottom-YAZI-40,34,YAZI); }
    protected override void OnMouseMove(MouseEventArgs e){ int u=Bul(e.Location);
        bool ku = u>=0 && Ogeler[u].Kose!=null && KoseAlan(u).Contains(e.Location);
        // Repaints only when the hovered card or the corner state changes, not on every move.
        if(u!=uzerinde || ku!=koseUstunde){ uzerinde=u; koseUstunde=ku;
            Cursor = (u>=0 && Ogeler[u].Secilir)||ku ? Cursors.Hand : Cursors.Default; Invalidate(); }
        base.OnMouseMove(e); }
    protected override void OnMouseLeave(EventArgs e){ uzerinde=-1; Invalidate(); base.OnMouseLeave(e); }
    protected override void OnMouseClick(MouseEventArgs e){ int u=Bul(e.Location);
        // A hit on the corner button runs only KoseTik and returns, so Tik is not also called.
        if(u>=0 && Ogeler[u].Kose!=null && Ogeler[u].KoseTik!=null && KoseAlan(u).Contains(e.Location)){ Ogeler[u].KoseTik(); base.OnMouseClick(e); return; }
        if(u>=0 && Ogeler[u].Secilir && Ogeler[u].Tik!=null) Ogeler[u].Tik();
        base.OnMouseClick(e); }

    // Resimleri arka planda hazırlar.
    Image Resim(Oge o)
    {
        Image g;
        if (resimler.TryGetValue(o, out g)) return g;
        // Marking the item before queueing stops later paints from starting a second load; a
        // failed load stays null and is never retried.
        resimler[o] = null;
        if (o.Resim == null) return null;
        ThreadPool.QueueUserWorkItem(delegate
        {
            Image sonuc=null;
            try { using (Image ham = o.Resim())
                    if (ham != null)
                        { Bitmap b320=new Bitmap(320,180);
                          using(Graphics g320=Graphics.FromImage(b320)){ g320.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic; R.Kapla(g320,ham,new RectangleF(0,0,320,180)); }
                          sonuc=b320; } }
            catch { }
            // BeginInvoke moves the result back to the UI thread; if posting throws, the exception
            // is swallowed.
            try { BeginInvoke((Action)delegate { resimler[o]=sonuc; Invalidate(); }); } catch { }
        });
        return null;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(R.Zemin);
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        if (Ogeler.Count==0)
        {
            R.Yaz(g, Bos, R.Y(9.5f), new Rectangle(0,4,Width,22), R.Soluk,
                TextFormatFlags.NoPrefix|TextFormatFlags.NoPadding);
            return;
        }
        for (int i=0;i<Ogeler.Count;i++)
        {
            Rectangle r = Alan(i);
            // Cards outside the invalidated area are skipped.
            if (!e.ClipRectangle.IntersectsWith(r)) continue;
            var o = Ogeler[i];
            bool ust = i==uzerinde && o.Secilir;
            R.Kutu(g, new RectangleF(r.X+.5f,r.Y+.5f,r.Width-1,r.Height-1), 10,
                ust?R.KartUst:R.Kart, o.Secili?R.Vurgu:(ust?R.Saydam(R.Vurgu,150):R.Kenar));

            Rectangle pen = new Rectangle(r.X+1, r.Y+1, r.Width-2, r.Height-YAZI-1);
            Image img = Resim(o);
            // The rounded path is extended by B downward so only the top corners of the preview
            // come out rounded once it is clipped to pen.
            using (var yol = R.Yuvarlak(new RectangleF(pen.X,pen.Y,pen.Width,pen.Height+B),9))
            {
                var oncek = g.Clip; g.SetClip(yol, System.Drawing.Drawing2D.CombineMode.Intersect);
                g.SetClip(pen, System.Drawing.Drawing2D.CombineMode.Intersect);
                if (img != null) g.DrawImage(img, pen);
                else
                {
                    using (var b=new SolidBrush(R.KartUst)) g.FillRectangle(b,pen);
                    R.Yaz(g, "\uE91B", R.Ikon(18), pen, R.Soluk,
                        TextFormatFlags.HorizontalCenter|TextFormatFlags.VerticalCenter);
                }
                // Non-selectable cards get a translucent background-coloured overlay.
                if (!o.Secilir) using (var b=new SolidBrush(Color.FromArgb(150,R.Zemin))) g.FillRectangle(b,pen);
                // Restores the earlier clip so the badge, button and caption are not cut off.
                g.Clip = oncek; oncek.Dispose();
            }

            if (!string.IsNullOrEmpty(o.Rozet))
            {
                int w=TextRenderer.MeasureText(o.Rozet,R.Y(8,true)).Width+12;
                var rz=new RectangleF(r.X+7,r.Y+7,w,18);
                R.Kutu(g, rz, 9, o.Secilir?o.RozetRenk:Color.FromArgb(200,40,44,56), null);
                R.Yaz(g, o.Rozet, R.Y(8,true), Rectangle.Round(rz), Color.White,
                    TextFormatFlags.HorizontalCenter|TextFormatFlags.VerticalCenter);
            }

            if (o.Kose != null)
            {   string ks = o.Kose() ?? "";
                Rectangle kr = KoseAlan(i);
                bool basili = ust && koseUstunde;
                R.Kutu(g, new RectangleF(kr.X,kr.Y,kr.Width,kr.Height), 17,
                    basili ? R.Vurgu : Color.FromArgb(215,14,16,24), Color.FromArgb(90,255,255,255));
                // A single private-use character is drawn with the icon font, other text with a
                // small bold font.
                bool tekNokta = ks.Length==1 && ks[0]>=0xE000;
                R.Yaz(g, ks, tekNokta?R.Ikon(11):R.Y(7.5f,true), kr, basili?R.Zemin:Color.White,
                    TextFormatFlags.HorizontalCenter|TextFormatFlags.VerticalCenter|TextFormatFlags.NoPadding);
            }
            R.Yaz(g, o.Ad??"", R.Y(9,true),
                new Rectangle(r.X+9,r.Bottom-YAZI,r.Width-18,YAZI), o.Secilir?R.Metin:R.Soluk,
                TextFormatFlags.EndEllipsis|TextFormatFlags.NoPrefix|TextFormatFlags.VerticalCenter|TextFormatFlags.NoPadding);
        }
    }
}
