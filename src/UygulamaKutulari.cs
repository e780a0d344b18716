using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

// Ana sayfadaki uygulama kutuları: yan menüdeki uygulamalar, aynı kurallarla
// (OBS sadece deneysel modda, Spotify pasif ve "Yakında").
class UygulamaKutulari : Blok
{
    /// <summary>
    /// Receives the app key (fivem, discord, windows, obs) of the clicked tile.
    /// </summary>
    public Action<string> Ac;
    readonly List<string[]> ogeler = new List<string[]>();
    readonly List<Gecis> parlama = new List<Gecis>();
    int uzerinde = -1;
    const int Bosluk = 14, EnAz = 180, Boy = 112;

    public UygulamaKutulari()
    {
        // anahtar, ad, açıklama
        ogeler.Add(new[] { "fivem", "FiveM", "Eklenti, tema, F8 komutu" });
        ogeler.Add(new[] { "discord", "Discord", "Eklenti, tema ve arka plan" });
        ogeler.Add(new[] { "windows", "Windows", "İmleç izi, görev çubuğu" });
        if (Deneysel.Acik) ogeler.Add(new[] { "obs", "OBS", "Anlık tekrar ve köprü" });
        ogeler.Add(new[] { "spotify", "Spotify", "Henüz açılmadı" });
        foreach (var o in ogeler) parlama.Add(new Gecis(this) { Sure = 0.2f });
    }

    static bool Pasif(string anahtar) { return anahtar == "spotify"; }

    int Sutun { get { return Math.Max(1, Math.Min(ogeler.Count, (Width + Bosluk) / (EnAz + Bosluk))); } }

    /// <summary>
    /// Tiles fill the width in as many columns of at least 180 px as fit, then wrap. The 4 px top
    /// margin leaves room for the hover lift.
    /// </summary>
    Rectangle Alan(int i)
    {
        int n = Sutun, en = (Width - Bosluk * (n - 1)) / n;
        return new Rectangle(i % n * (en + Bosluk), 4 + i / n * (Boy + Bosluk), en, Boy);
    }

    public override int Yerlestir(int g)
    {
        int n = Math.Max(1, Math.Min(ogeler.Count, (g + Bosluk) / (EnAz + Bosluk)));
        int satir = (ogeler.Count + n - 1) / n;
        return 4 + satir * (Boy + Bosluk) - Bosluk + 6;
    }

    int Bul(Point p)
    {
        for (int i = 0; i < ogeler.Count; i++) if (Alan(i).Contains(p)) return i;
        return -1;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        int yeni = Bul(e.Location);
        // Passive tiles never glow.
        if (yeni >= 0 && Pasif(ogeler[yeni][0])) yeni = -1;
        if (yeni != uzerinde)
        {
            if (uzerinde >= 0) parlama[uzerinde].Git(0);
            uzerinde = yeni;
            if (yeni >= 0) parlama[yeni].Git(1);
            Cursor = yeni >= 0 ? Cursors.Hand : Cursors.Default;
        }
        base.OnMouseMove(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        if (uzerinde >= 0) parlama[uzerinde].Git(0);
        uzerinde = -1;
        base.OnMouseLeave(e);
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        int i = Bul(e.Location);
        // Ac switches the page and disposes this block, so it runs last.
        if (i >= 0 && !Pasif(ogeler[i][0]) && Ac != null) Ac(ogeler[i][0]);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(R.Zemin);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        for (int i = 0; i < ogeler.Count; i++)
        {
            bool pasif = Pasif(ogeler[i][0]);
            Rectangle r = Alan(i);
            float t = Animasyon.Yumusak(parlama[i].Deger);
            R.Golge(g, r, 14, t);
            r.Offset(0, -(int)Math.Round(4 * t));
            RectangleF k = new RectangleF(r.X + 0.5f, r.Y + 0.5f, r.Width - 1, r.Height - 1);
            R.Kutu(g, k, 14, R.Karistir(R.Kart, R.KartUst, t), R.Kenar);
            if (t > 0.01f)
                using (LinearGradientBrush kenar = R.Gradyan(k, (int)(230 * t), 35))
                using (Pen kalem = new Pen(kenar, 1.4f))
                using (GraphicsPath yol = R.Yuvarlak(k, 14)) g.DrawPath(kalem, yol);

            R.LogoCiz(g, ogeler[i][0], new Rectangle(r.X + 18, r.Y + 18, 36, 36), false);
            R.Yaz(g, ogeler[i][1], R.Y(13, true), new Rectangle(r.X + 18, r.Y + 62, r.Width - 36, 24), pasif ? R.Soluk : R.Metin,
                TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
            R.Yaz(g, ogeler[i][2], R.Y(9.5f), new Rectangle(r.X + 18, r.Y + 86, r.Width - 36, 18), R.Ikincil,
                TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
            if (pasif)
            {
                // "Yakında" badge, as on the menu row.
                int gn = TextRenderer.MeasureText("Yakında", R.Y(8, true)).Width + 12;
                var rz = new Rectangle(r.Right - 16 - gn, r.Y + 16, gn, 20);
                R.Kutu(g, rz, 10, R.Saydam(R.Soluk, 40));
                R.Yaz(g, "Yakında", R.Y(8, true), rz, R.Ikincil, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
            else
                R.Yaz(g, "\uE76C", R.Ikon(10), new Rectangle(r.Right - 34 + (int)(4 * t), r.Y + 18, 20, 36),
                    R.Karistir(R.Ikincil, R.Vurgu, t), TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
    }
}
