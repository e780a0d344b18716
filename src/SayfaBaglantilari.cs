/*
 * Draws a row of two or three clickable cards, and a click passes one of three route strings to
 * the ac callback. The third card is shown only while PackMotoru.Acik is true; Adet sets how many
 * cards Alan lays out, and both painting and hit-testing go through Alan. The hovered index in
 * uzerinde drives the highlight and the cursor. Each card shows a count of enabled catalog items,
 * or the installed pack.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

class SayfaBaglantilari : Blok {
    readonly Action<string> ac;
    int uzerinde = -1;

    public SayfaBaglantilari(Action<string> ac) {
        this.ac = ac;
    }

    static int Adet {
        get { return PackMotoru.Acik ? 3 : 2; }
    }

    Rectangle Alan(int i) {
        // An index past the visible count gets an empty rectangle, so with two cards the third hit
        // test never matches.
        if (i >= Adet) return Rectangle.Empty;
        const int bosluk = 14;
        // Cards share the width left after 14-pixel gaps: with Width 700 and three cards, each is
        // (700 − 28) / 3 = 224 wide and card i starts at i × 238.
        int g = (Width - bosluk * (Adet - 1)) / Adet;
        return new Rectangle(i * (g + bosluk), 0, g, Height);
    }

    /// <summary>
    /// The height is fixed at 96 for any width.
    /// </summary>
    public override int Yerlestir(int g) { return 96; }

    protected override void OnMouseMove(MouseEventArgs e) {
        int x = Alan(0).Contains(e.Location) ? 0 : Alan(1).Contains(e.Location) ? 1 : Alan(2).Contains(e.Location) ? 2 : -1;
        // Repainting and cursor changes happen only when the hovered card changes, not on every
        // mouse move.
        if (x != uzerinde) { uzerinde = x; Cursor = x >= 0 ? Cursors.Hand : Cursors.Default; Invalidate(); }
        base.OnMouseMove(e);
    }
    protected override void OnMouseLeave(EventArgs e) { uzerinde = -1; Invalidate(); base.OnMouseLeave(e); }
    protected override void OnMouseClick(MouseEventArgs e) {
        if (Alan(0).Contains(e.Location)) ac("fivem/plugins");
        else if (Alan(1).Contains(e.Location)) ac("fivem/themes");
        else if (Alan(2).Contains(e.Location)) ac("fivem/packs");
        base.OnMouseClick(e);
    }

    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics;
        g.Clear(R.Zemin);
        // Labels for all three cards are built even when only two are drawn. Counts show enabled
        // items over all items, e.g. 3 / 10. The pack card names the installed pack when the
        // catalog lookup finds it and uses a generic label when it does not.
        string[][] ogeler = new[] {
            new[] { "Eklentiler", "\uEA86", Veri.Eklentiler.Count(delegate(KatalogOge o) { return Veri.Acik(o.Id); }) + " / " + Veri.Eklentiler.Count + " açık" },
            new[] { "Temalar", "\uE790", Veri.Temalar.Count(delegate(KatalogOge o) { return Veri.Acik(o.Id); }) + " / " + Veri.Temalar.Count + " açık" },
            new[] { "Pack'ler", "\uE7B8", PackMotoru.KuruluId != null
                ? (Veri.Bul(PackMotoru.KuruluId) != null ? Veri.Bul(PackMotoru.KuruluId).Ad : "Bir pack") + " kurulu"
                : "Kurulu pack yok" }
        };
        for (int i = 0; i < Adet; i++) {
            Rectangle a = Alan(i);
            // The hovered card gets the upper card colour and a tinted accent border; the others
            // use the normal card and border colours.
            R.Kutu(g, new RectangleF(a.X + 0.5f, 0.5f, a.Width - 1, a.Height - 1), 14,
                uzerinde == i ? R.KartUst : R.Kart, uzerinde == i ? R.Saydam(R.Vurgu, 90) : R.Kenar);
            R.Yaz(g, ogeler[i][1], R.Ikon(18f), new Rectangle(a.X + 22, 0, 30, a.Height), R.Vurgu, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            R.Yaz(g, ogeler[i][0], R.Y(13, true), new Rectangle(a.X + 64, 22, a.Width - 100, 26), R.Metin, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            R.Yaz(g, ogeler[i][2], R.Y(10), new Rectangle(a.X + 64, 50, a.Width - 100, 22), R.Ikincil, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            R.Yaz(g, "\uE76C", R.Ikon(10f), new Rectangle(a.Right - 36, 0, 20, a.Height), R.Ikincil, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
    }
}
