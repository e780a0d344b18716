/*
 * Builds the parts of a settings page that lay themselves out from the top down. Each Blok
 * reports, through Yerlestir, the height it needs for a given width; Yuva and Sayfa call this on
 * their children and then set the children's bounds themselves. Sayfa stacks its visible children
 * with a gap, and Yuva holds one swappable child and passes the width straight through. Baslik and
 * Paragraf size themselves by measuring wrapped text. Dugme is a separate owner-drawn button with
 * hover and click-ripple animations.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

// Sayfadaki bütün ayar öğelerinin ortak hali: Çizmeye hazır tuval ve verildiği
// genişliğe oturup ne kadar yer tuttuğunu söyleyen Yerlestir.
internal abstract class Blok : Control {
    protected Blok() {
        // Owner drawing with double buffering; ResizeRedraw makes a width change from layout
        // repaint the whole block, so wrapped text is drawn again.
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                 ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        BackColor = R.Zemin;
    }

    // Fare bloğa girince, form etkinse en yakın kaydırma paneli odağı alır.
    protected override void OnMouseEnter(EventArgs e) {
        base.OnMouseEnter(e);
        Form f = FindForm();
        // Etkin form değilse buraya dokunma.
        if (f == null || Form.ActiveForm != f) return;
        // Arama kutusuna yazılırken odağı ondan alma.
        if (AramaKutusu.Yaziliyor) return;
        // Walks up the parent chain and focuses only the nearest KaydirPanel, stopping at the
        // first match.
        for (Control p = Parent; p != null; p = p.Parent)
            if (p is KaydirPanel) { p.Focus(); break; }
    }

    /// <summary>
    /// Given the available width, returns the height the block wants; the container then applies
    /// the bounds.
    /// </summary>
    public abstract int Yerlestir(int genislik);
}

// Değişebilen tek parça olan yuva. Bölüm geçişinde buraya giren
// yeni sayfaya devredilir, eskisi yıkılır. Kendisi hiçbir şey çizmez.
internal class Yuva : Blok {
    private Blok ic;

    /// <summary>
    /// The new block is added before the old one is removed and disposed, all inside a suspended
    /// layout. Passing null just drops the current block, after which Yerlestir returns 0.
    /// </summary>
    public void Koy(Blok b) {
        SuspendLayout();
        Blok eski = ic;
        ic = b;
        if (b != null) Controls.Add(b);
        if (eski != null) { Controls.Remove(eski); eski.Dispose(); }
        ResumeLayout(false);
    }

    /// <summary>
    /// The height is the child's own at the same width, and the child fills the slot from (0,0).
    /// </summary>
    public override int Yerlestir(int g) {
        if (ic == null) return 0;
        int y = ic.Yerlestir(g);
        ic.SetBounds(0, 0, g, y);
        return y;
    }
}

// Bölüm sayfası: içindeki görünür öğeleri aralarında boşluk bırakarak üst
// üste koyar; yüksekliği bunların toplamıdır.
internal class Sayfa : Blok {
    public int Bosluk = 18;

    public override int Yerlestir(int genislik) {
        int y = 0;
        foreach (Control c in Controls) {
            // Hidden controls take neither space nor a gap.
            if (!c.Visible) continue;
            Blok b = (Blok)c;
            int h = b.Yerlestir(genislik);
            b.SetBounds(0, y, genislik, h);
            y += h + Bosluk;
        }
        // Removes the gap added after the last item; with nothing visible, Max keeps the result at
        // 0. For example, heights 40 and 60 with Bosluk 18 give 40 + 18 + 60 = 118.
        return Math.Max(0, y - Bosluk);
    }
}

// Sayfanın başlığı: bölüm adı ve isteğe bağlı bir açıklama.
internal class Baslik : Blok {
    private string metin, alt;

    public Baslik(string metin, string alt = null) { this.metin = metin; this.alt = alt; }

    public override int Yerlestir(int g) {
        // 26 px for the title line, plus a 6 px gap and the wrapped description height when there
        // is one; OnPaint draws the description from y 32, which is 26 + 6.
        return 26 + (alt != null ? 6 + R.MetinYuksekligi(alt, R.Y(10), g) : 0);
    }

    protected override void OnPaint(PaintEventArgs e) {
        R.Yaz(e.Graphics, metin.ToUpperInvariant(), R.Y(10.5f, true), new Rectangle(0, 4, Width, 22), R.Ikincil,
              TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
        if (alt != null)
            R.Yaz(e.Graphics, alt, R.Y(10), new Rectangle(0, 32, Width, Height - 32), R.Soluk,
                TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
    }
}

// Uzun düz yazı. Cümleler ekran genişliğine göre sarılsın diye blok haline getirildi.
internal class Paragraf : Blok {
    private string metin;
    private Color renk;

    public Paragraf(string metin, Color? renk = null) { this.metin = metin; this.renk = renk ?? R.Ikincil; }

    /// <summary>
    /// Measures with the same font and width that OnPaint uses, so the wrapped text fits the bounds
    /// it is given.
    /// </summary>
    public override int Yerlestir(int g) { return R.MetinYuksekligi(metin, R.Y(10.5f), g); }

    protected override void OnPaint(PaintEventArgs e) {
        R.Yaz(e.Graphics, metin, R.Y(10.5f), ClientRectangle, renk,
              TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
    }
}

// Uygulamanın düğmeleri: yuvarlak köşeli, renkli ve kendi çiziliyor.
internal class Dugme : Control {
    public string Ikon;
    public bool Ikincil;
    public Color Renk = R.Vurgu, YaziRengi = Color.Black;

    private bool uzerinde, basili;
    private Point dalgaMerkez;
    private readonly Gecis ustte, dalga;

    public Dugme(string metin, string ikon = null) {
        // ustte follows hover from 0 to 1, and dalga holds the progress of the click ripple.
        ustte = new Gecis(this, 0, null);
        dalga = new Gecis(this, 0, null) { Sure = 0.6f };
        // Starts the ripple at 1 so that nothing is drawn before the first click, because OnPaint
        // draws it only below 0.995.
        dalga.Hemen(1);
        Text = metin; Ikon = ikon;
        Cursor = Cursors.Hand;
        Font = R.Y(10.5f, true);
        SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor |
                 ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        BackColor = Color.Transparent;
        this.Size = new Size(TercihGenislik(), 38);
    }

    public int TercihGenislik() {
        // Text width plus 36 px of padding, plus 24 px when there is an icon, which matches the 24
        // px step OnPaint uses to shift the text.
        return TextRenderer.MeasureText(Text, R.Y(10.5f, true)).Width + 36 + (Ikon != null ? 24 : 0);
    }

    protected override void OnMouseEnter(EventArgs e) { uzerinde = true; ustte.Git(1); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { uzerinde = basili = false; ustte.Git(0); base.OnMouseLeave(e); }
    protected override void OnMouseDown(MouseEventArgs e) {
        // Each press restarts the ripple from 0 at the press point.
        basili = true; dalgaMerkez = e.Location; dalga.Hemen(0); dalga.Git(1);
        base.OnMouseDown(e);
    }
    protected override void OnMouseUp(MouseEventArgs e) { basili = false; Invalidate(); base.OnMouseUp(e); }

    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics;
        // Clears to the parent's back color so the rounded corners blend in, or to R.Zemin when
        // there is no parent.
        g.Clear(Parent != null ? Parent.BackColor : R.Zemin);
        Color dolgu, yazi;
        float u = ustte.Deger;
        if (Ikincil) { dolgu = R.Karistir(R.KartUst, R.Kenar, u); yazi = Enabled ? R.Metin : R.Soluk; }
        else {
            // Disabled wins first, then pressed, which is mixed toward black by 0.2; otherwise the
            // color is mixed toward white by 0.15 × u, reaching 0.15 at full hover.
            dolgu = !Enabled ? R.Kenar : basili ? R.Karistir(Renk, Color.Black, 0.2f)
                                                : R.Karistir(Renk, Color.White, 0.15f * u);
            yazi = Enabled ? YaziRengi : R.Soluk;
        }
        RectangleF r = new RectangleF(0.5f, 0.5f, Width - 1, Height - 1);
        R.Kutu(g, r, 9, dolgu, Ikincil ? R.Kenar : (Color?)null);
        using (var path = R.Yuvarlak(r, 9)) {
            // Birincil düğmenin ışıması: hafif bir gradyan ve üzerine gelince biraz ışık.
            if (!Ikincil && Enabled && Renk == R.Vurgu) {
                using (var fırça = R.Gradyan(r, 255, 0,
                    null, Color.FromArgb(167, 139, 250))) g.FillPath(fırça, path);
                if (u > 0.01f)
                    using (var f = new SolidBrush(Color.FromArgb((int)(36 * u), Color.White))) g.FillPath(f, path);
            }
            float ilerleme = dalga.Deger;
            if (ilerleme < 0.995f) {
                var önce = g.Clip;
                g.SetClip(path);
                // The radius grows toward the diagonal so the ripple can reach every corner from
                // any press point; a 120×38 button gives about 125.9 px at full progress.
                float buy = (float)Math.Sqrt(Width * Width + Height * Height) * Animasyon.Yumusak(ilerleme);
                // Alpha falls from 80 to 0 as progress rises.
                using (var f = new SolidBrush(Color.FromArgb((int)(80 * (1 - ilerleme)), Color.White)))
                    g.FillEllipse(f, dalgaMerkez.X - buy, dalgaMerkez.Y - buy, buy * 2, buy * 2);
                g.Clip = önce; önce.Dispose();
            }
        }
        // Centers the icon and text as one group. With width 160, text 80 and an icon, sol = (160
        // − 104) / 2 = 28, and the text starts at 52.
        int sol = (Width - (TextRenderer.MeasureText(Text, Font).Width + (Ikon != null ? 24 : 0))) / 2;
        if (Ikon != null) {
            R.Yaz(g, Ikon, R.Ikon(11), new Rectangle(sol, 0, 20, Height), yazi,
                  TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            sol += 24;
        }
        R.Yaz(g, Text, Font, new Rectangle(sol, 0, Width - sol, Height), yazi,
              TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    }
}
