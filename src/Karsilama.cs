/*
 * Draws two Blok parts of the home page: a greeting card and a list of update notes. Each part's
 * Yerlestir returns the height needed for a given width, and its OnPaint draws inside that height,
 * so both steps must measure text the same way. GuncellemeListesi keeps them in step by running
 * one Diz method both to measure, with no Graphics, and to draw.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

// Ana sayfanın karşılama kartı: logo ve kullanıcının adıyla selam.
class Karsilama : Blok
{
    const string Alt = "FiveM, Discord ve Windows'u tek yerden düzenle. Soldaki menüden bir uygulama seç; yaptığın seçimler giriş yaptıysan buluta yedeklenir.";

    /// <summary>
    /// The text is measured at the width minus 132, the same width OnPaint wraps it to from x 108,
    /// so the height fits the drawn text. For example, 40 px of text gives 62 + 40 + 24 = 126, and
    /// anything under 116 is raised to 116.
    /// </summary>
    public override int Yerlestir(int g) { return Math.Max(116, 62 + R.MetinYuksekligi(Alt, R.Y(10.5f), g - 132) + 24); }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(R.Zemin);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        RectangleF k = new RectangleF(0.5f, 0.5f, Width - 1, Height - 1);
        R.Kutu(g, k, 16, R.Kart, R.Kenar);
        // A faint brand wash over the card, strongest at the left.
        using (var f = R.Gradyan(k, 28))
        using (var yol = R.Yuvarlak(k, 16)) g.FillPath(f, yol);
        R.LogoCiz(g, "quaranix", new Rectangle(26, 26, 64, 64), false);
        // The name is used only when the user is signed in and the name is non-empty; otherwise
        // the general welcome is shown.
        string ad = Hesap.Girisli && !string.IsNullOrEmpty(Hesap.Ad) ? Hesap.Ad : null;
        R.GradyanYazi(g, ad != null ? "Merhaba, " + ad : "QuaraNix'e hoş geldin", R.Y(18, true), new Rectangle(108, 20, Width - 132, 38));
        R.Yaz(g, Alt, R.Y(10.5f), new Rectangle(108, 62, Width - 132, Height - 70), R.Ikincil,
            TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
    }
}

// Sitenin güncelleme notları: tarih, başlık ve sarılan açıklama; yoksa tek satır.
class GuncellemeListesi : Blok
{
    public override int Yerlestir(int g) { return Diz(null, g); }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.Clear(R.Zemin);
        Diz(e.Graphics, Width);
    }

    /// <summary>
    /// Measures (g null) or draws the list with the same steps, so Yerlestir and OnPaint always
    /// agree. Rows are 20 px apart inside a card with 22 px padding and a rule between rows.
    /// </summary>
    int Diz(Graphics g, int w)
    {
        var liste = Veri.Guncellemeler;
        if (liste.Count == 0)
        {
            if (g != null) R.Yaz(g, "Henüz güncelleme notu yok.", R.Y(10.5f), new Rectangle(0, 0, w, 22), R.Soluk, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            return 22;
        }
        int ic = w - 44, y = 22;
        if (g != null)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            R.Kutu(g, new RectangleF(0.5f, 0.5f, w - 1, Height - 1), 14, R.Kart, R.Kenar);
        }
        for (int i = 0; i < liste.Count; i++)
        {
            // Each entry is three strings: s[0] is a tag drawn before the title and skipped when
            // empty, s[1] is the title, and s[2] is an optional wrapped description.
            string[] s = liste[i];
            if (i > 0)
            {
                // The rule sits 10 px above this row, in the middle of the 20 px gap that closed
                // the previous row.
                if (g != null) using (var p = new Pen(R.Kenar)) g.DrawLine(p, 22, y - 10, w - 22, y - 10);
            }
            // An empty tag gives 0, so the title starts at x 22.
            int tw = s[0] == "" ? 0 : TextRenderer.MeasureText(s[0], R.Y(9.5f, true)).Width + 12;
            if (g != null)
            {
                if (tw > 0) R.Yaz(g, s[0], R.Y(9.5f, true), new Rectangle(22, y + 2, tw, 20), R.Vurgu, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
                R.Yaz(g, s[1], R.Y(11, true), new Rectangle(22 + tw, y, ic - tw, 22), R.Metin, TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
            }
            y += 26;
            if (s[2] != "")
            {
                int h = R.MetinYuksekligi(s[2], R.Y(10), ic);
                if (g != null) R.Yaz(g, s[2], R.Y(10), new Rectangle(22, y, ic, h), R.Ikincil, TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
                y += h;
            }
            y += 20;
        }
        // For example, one entry with no description gives 22 + 26 + 20 + 2 = 70 px.
        return y + 2;
    }
}
