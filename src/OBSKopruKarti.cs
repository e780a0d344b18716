using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

// OBS köprüsünün kartı: OBS'yi yükle, köprüyü kur, onar, kaldır.
class OBSKopruKarti : Blok
{
    readonly Dugme yukle, kur, onar, kaldir;
    // Yerlestir okur; OnPaint yalnız çizer (düğmelerin her karesinde yeniden boyanır).
    bool obsVar, kurulu, acik;
    public Action Yukle, Kur, Kaldir;

    public OBSKopruKarti()
    {
        yukle = new Dugme("OBS'yi yükle", "\uE896");
        kur = new Dugme("Köprüyü kur", "\uE896");
        onar = new Dugme("Onar", "\uE90F") { Ikincil = true };
        kaldir = new Dugme("Kaldır", "\uE74D") { Ikincil = true };

        yukle.Click += (s, e) => { if (Yukle != null) Yukle(); };
        kur.Click += (s, e) => { if (Kur != null) Kur(); };
        // Onarım kurulumla aynı işi yapar.
        onar.Click += (s, e) => { if (Kur != null) Kur(); };
        kaldir.Click += (s, e) => { if (Kaldir != null) Kaldir(); };

        Controls.AddRange(new Control[] { yukle, kur, onar, kaldir });
    }

    public override int Yerlestir(int g)
    {
        // OBS yoksa yükle; varsa ve köprü kurulu değilse kur; kuruluysa onar ve kaldır.
        obsVar = OBSMotoru.OBSYolu() != null;
        kurulu = obsVar && OBSKopru.Kurulu;
        acik = kurulu && OBSMotoru.OBSAcik();
        yukle.Visible = !obsVar;
        kur.Visible = obsVar && !kurulu;
        onar.Visible = kaldir.Visible = kurulu;

        int x = 24;
        foreach (Dugme d in new[] { yukle, kur, onar, kaldir })
        {
            if (!d.Visible) continue;
            d.Size = new Size(d.TercihGenislik(), 40);
            d.Location = new Point(x, 132);
            x += d.Width + 10;
        }
        return 196;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(R.Zemin);
        R.Kutu(g, new RectangleF(0.5f, 0.5f, Width - 1, Height - 1), 14, R.Kart, R.Kenar);
        R.LogoCiz(g, "obs", new Rectangle(24, 18, 30, 30), false);
        R.Yaz(g, "QuaraNix OBS köprüsü", R.Y(15, true), new Rectangle(64, 18, Width - 88, 32),
            R.Metin, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);

        string durum;
        Color renk;
        if (!obsVar) { durum = "OBS Studio bulunamadı"; renk = R.Kirmizi; }
        else if (!kurulu) { durum = "Kurulu değil"; renk = R.Sari; }
        else { durum = acik ? "Kurulu · OBS açık" : "Kurulu · OBS kapalı"; renk = R.Yesil; }
        using (SolidBrush f = new SolidBrush(renk))
        { g.SmoothingMode = SmoothingMode.AntiAlias; g.FillEllipse(f, 24, 61, 9, 9); }
        R.Yaz(g, durum, R.Y(10.5f, true), new Rectangle(42, 56, Width - 66, 22),
            renk, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);

        R.Yaz(g, "QuaraNix paneli OBS'nin içine bir dock olarak eklenir ve OBS'ye WebSocket ile bağlanır; " +
            "OBS'nin koyu teması QuaraNix renklerine geçer. Kaldırınca OBS eski hâline döner.",
            R.Y(10, false),
            new Rectangle(24, 84, Width - 48, 40), R.Ikincil, TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
    }
}
