using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

// İmlecin arkasındaki iz: geçilen noktalar Ayar.Uzunluk saniye yaşar, parçacıklar
// imlecin çevresinde belirip söner. Ayarlar'daki önizleme de masaüstündeki pencere de bunu çizer.
class ImlecIzi
{
    public ImlecAyar Ayar = new ImlecAyar();

    struct Nokta { public PointF P; public double T; }
    class Parca { public PointF P, H; public double T, Omur; public float Boy, Aci, Don; public int Renk; }

    readonly List<Nokta> noktalar = new List<Nokta>();
    readonly List<Parca> parcalar = new List<Parca>();
    readonly Random rnd = new Random();
    float birikim; // son parçacıktan beri gidilen yol
    Color[] renkler;

    bool Kivilcim { get { return Ayar.Stil == "kivilcim"; } }

    /// <summary>
    /// Drops what has faded by sn. When aktif, the target becomes the head of the trail; a target
    /// that has not moved half a pixel adds nothing, so a resting cursor lets the trail fade out.
    /// </summary>
    public void Ilerle(double sn, PointF hedef, bool aktif)
    {
        double omur = Ayar.Uzunluk;
        noktalar.RemoveAll(n => sn - n.T > omur);
        parcalar.RemoveAll(p => sn - p.T > p.Omur);
        if (!aktif) return;
        if (noktalar.Count > 0)
        {
            PointF son = noktalar[noktalar.Count - 1].P;
            float dx = hedef.X - son.X, dy = hedef.Y - son.Y, yol = (float)Math.Sqrt(dx * dx + dy * dy);
            if (yol < .5f) return;
            if (Ayar.Ucgen) ParcaSac(sn, hedef, yol);
        }
        noktalar.Add(new Nokta { P = hedef, T = sn });
    }

    // Gidilen her 16 pikselde bir üçgen (Kıvılcım'da 7 pikselde bir ışık noktası); en çok 90 parça.
    void ParcaSac(double sn, PointF p, float yol)
    {
        float aralik = Kivilcim ? 7 : 16;
        for (birikim += yol; birikim >= aralik; birikim -= aralik)
        {
            if (parcalar.Count >= 90) { birikim = 0; return; }
            double a = rnd.NextDouble() * Math.PI * 2, hiz = Kivilcim ? 40 + rnd.NextDouble() * 80 : 15 + rnd.NextDouble() * 30;
            parcalar.Add(new Parca
            {
                P = new PointF(p.X + (float)(rnd.NextDouble() * 12 - 6), p.Y + (float)(rnd.NextDouble() * 12 - 6)),
                H = new PointF((float)(Math.Cos(a) * hiz), (float)(Math.Sin(a) * hiz)),
                T = sn, Omur = .5 + rnd.NextDouble() * .4,
                Boy = Kivilcim ? 1.5f + (float)rnd.NextDouble() * 1.5f : 3 + (float)rnd.NextDouble() * 3,
                Aci = (float)a, Don = (float)(rnd.NextDouble() * 6 - 3), Renk = 1 + rnd.Next(3)
            });
        }
    }

    public void Temizle() { noktalar.Clear(); parcalar.Clear(); birikim = 0; }

    /// <summary>
    /// The area the trail and its particles can cover, in the coordinates given to Ilerle; empty
    /// when nothing is left to draw.
    /// </summary>
    public Rectangle Kapsam()
    {
        if (noktalar.Count == 0 && parcalar.Count == 0) return Rectangle.Empty;
        float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
        foreach (var n in noktalar) { x0 = Math.Min(x0, n.P.X); y0 = Math.Min(y0, n.P.Y); x1 = Math.Max(x1, n.P.X); y1 = Math.Max(y1, n.P.Y); }
        foreach (var p in parcalar) { x0 = Math.Min(x0, p.P.X); y0 = Math.Min(y0, p.P.Y); x1 = Math.Max(x1, p.P.X); y1 = Math.Max(y1, p.P.Y); }
        // Kalın hale ve uçuşan parçacıklar için 70 piksel pay.
        return Rectangle.FromLTRB((int)x0 - 70, (int)y0 - 70, (int)x1 + 70, (int)y1 + 70);
    }

    // Şemadaki k. renk; RGB'de renkler zamanla ve iz boyunca akar (0, çekirdek, hep açık kalır).
    Color Renk(int k, float taze, double sn)
    {
        if (Ayar.Rgb && k > 0) return ImlecAyar.Gokkusagi(sn * 90 - (1 - taze) * 200 + k * 30);
        return renkler[k];
    }

    static void Cizgi(Graphics g, Color c, float kalin, PointF a, PointF b)
    {
        using (var p = new Pen(c, kalin) { StartCap = LineCap.Round, EndCap = LineCap.Round }) g.DrawLine(p, a, b);
    }

    /// <summary>
    /// Draws the trail as it is at sn, shifted by (-dx, -dy): the desktop window passes its own
    /// screen corner, the preview passes 0, 0.
    /// </summary>
    public void Ciz(Graphics g, double sn, float dx, float dy)
    {
        renkler = Ayar.Renkler;
        var eski = g.SmoothingMode;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        for (int i = 1; i < noktalar.Count; i++)
        {
            PointF a = Kay(noktalar[i - 1].P, dx, dy), b = Kay(noktalar[i].P, dx, dy);
            // taze: 1 yeni geçilen yerde, 0 sönmek üzere olan kuyrukta.
            float taze = (float)Math.Max(0, Math.Min(1, 1 - (sn - noktalar[i].T) / Ayar.Uzunluk));
            switch (Ayar.Stil)
            {
                case "kurdele":
                    Cizgi(g, R.Saydam(R.Karistir(Renk(3, taze, sn), Renk(1, taze, sn), taze), (int)(210 * taze)), 1.5f + 4 * taze, a, b);
                    break;
                case "ipek":
                    Cizgi(g, R.Saydam(R.Karistir(Renk(2, taze, sn), Renk(0, taze, sn), taze), (int)(230 * taze)), 1, a, b);
                    break;
                case "neon":
                    // Hale hafifçe titrer; çekirdek beyazdır.
                    Cizgi(g, R.Saydam(Renk(1, taze, sn), (int)((70 + 35 * Math.Sin(sn * 31 + i)) * taze)), 6 + 8 * taze, a, b);
                    Cizgi(g, R.Saydam(Color.White, (int)(255 * taze)), 1.5f + 2 * taze, a, b);
                    break;
                case "kivilcim":
                    Cizgi(g, R.Saydam(Renk(1, taze, sn), (int)(150 * taze)), 1 + 2 * taze, a, b);
                    break;
                default: // yıldız: parlayan, uca doğru kalınlaşan
                    Cizgi(g, R.Saydam(Renk(1, taze, sn), (int)(45 * taze)), 2 + 14 * taze, a, b);
                    Cizgi(g, R.Saydam(R.Karistir(Renk(1, taze, sn), Renk(0, taze, sn), taze), (int)(255 * taze)), 1 + 5 * taze, a, b);
                    break;
            }
        }
        if (Ayar.Stil == "yildiz" && noktalar.Count > 1)
        {
            PointF u = Kay(noktalar[noktalar.Count - 1].P, dx, dy);
            float taze = (float)Math.Max(0, 1 - (sn - noktalar[noktalar.Count - 1].T) / Ayar.Uzunluk);
            using (var f = new SolidBrush(R.Saydam(Renk(0, 1, sn), (int)(255 * taze)))) g.FillEllipse(f, u.X - 3.5f, u.Y - 3.5f, 7, 7);
        }
        foreach (var p in parcalar) ParcaCiz(g, p, sn, dx, dy);
        g.SmoothingMode = eski;
    }

    static PointF Kay(PointF p, float dx, float dy) { return new PointF(p.X - dx, p.Y - dy); }

    void ParcaCiz(Graphics g, Parca p, double sn, float dx, float dy)
    {
        float yas = (float)(sn - p.T), taze = Math.Max(0, 1 - yas / (float)p.Omur);
        // Yavaşlayarak uzaklaşır.
        float yol = yas * (1 - yas / (2 * (float)p.Omur));
        PointF m = Kay(new PointF(p.P.X + p.H.X * yol, p.P.Y + p.H.Y * yol), dx, dy);
        Color c = Renk(p.Renk, taze, sn);
        if (Kivilcim)
        {
            float r = p.Boy * (.4f + .6f * taze);
            using (var f = new SolidBrush(R.Saydam(c, (int)(60 * taze)))) g.FillEllipse(f, m.X - r * 2.5f, m.Y - r * 2.5f, r * 5, r * 5);
            using (var f = new SolidBrush(R.Saydam(Color.White, (int)(240 * taze)))) g.FillEllipse(f, m.X - r, m.Y - r, r * 2, r * 2);
            return;
        }
        float aci = p.Aci + p.Don * yas, boy = p.Boy * (.6f + .4f * taze);
        var uc = new PointF[3];
        for (int k = 0; k < 3; k++)
            uc[k] = new PointF(m.X + (float)Math.Cos(aci + k * 2.0944) * boy, m.Y + (float)Math.Sin(aci + k * 2.0944) * boy);
        using (var f = new SolidBrush(R.Saydam(c, (int)(210 * taze)))) g.FillPolygon(f, uc);
    }
}
