/*
 * Search strip: a borderless TextBox sits inside a painted rounded field, with pill-shaped filter
 * buttons drawn to its right. Each edit fires Degisti at once and restarts a 180 ms timer, and
 * when typing pauses long enough the timer calls Bildir, which hands the text and Secili to Ara. A
 * filter click calls Bildir directly. Yerlestir must run before filters can be clicked or painted,
 * because it fills the dugmeler rectangles that hit-testing and OnPaint both read. Doldur loads
 * text without firing either callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// A single search box: type any part of a name, optionally filter by category.
// The host gets the search text and selected category via Ara / Degisti.
class AramaKutusu : Blok
{
    readonly TextBox kutu;
    readonly Timer bekle = new Timer { Interval = 180 }; // small wait for continued typing
    readonly List<Rectangle> dugmeler = new List<Rectangle>();
    /// <summary>
    /// Index into dugmeler of the filter under the mouse, or -1 for none; a repaint happens only
    /// when it changes.
    /// </summary>
    int uzerinde = -1;

    public string[] Suzgecler = new[] { "Tümü", "Açık olanlar" };
    public Action<string, int> Ara;          // text, selected filter index
    public Action<string> Degisti;           // text only, fires immediately while typing
    /// <summary>
    /// -1 means no filter is selected, which is reachable only through the Anahtarli toggle; Bildir
    /// passes it on unchanged.
    /// </summary>
    public int Secili;
    public bool Anahtarli;                   // clicking the active filter clears it
    public string Ipucu;
    bool sessiz;                              // suppresses Degisti while loading a saved value

    // The search box you are in right now.
    static TextBox odakli;
    public static bool Yaziliyor { get { TextBox t = odakli; return t != null && !t.IsDisposed && t.Focused; } }

    public AramaKutusu(string ipucu)
    {
        Ipucu = ipucu;

        kutu = new TextBox
        {
            BorderStyle = BorderStyle.None, BackColor = R.Kart, ForeColor = R.Metin,
            Font = R.Y(11, false),
        };
        Controls.Add(kutu);

        // The cue banner needs the native handle, so it is set when the handle is created. A
        // wParam of 1 keeps the hint visible while the box is focused. Ipucu is read only at that
        // moment.
        kutu.HandleCreated += (s, e) => SendMessage(kutu.Handle, EM_SETCUEBANNER, (IntPtr)1, Ipucu);

        kutu.TextChanged += (s, e) =>
        {
            // Returning here also skips the timer restart, so Doldur triggers neither Degisti nor
            // Ara.
            if (sessiz) return;
            // tell the caller about the search text immediately so the list appears while typing
            if (Degisti != null) Degisti(kutu.Text);
            // Stop then Start resets the countdown. For example, five letters typed 100 ms apart
            // give five Degisti calls but only one Ara call, 180 ms after the last letter.
            bekle.Stop();
            bekle.Start();
        };
        kutu.GotFocus += (s, e) => { odakli = kutu; };
        // Repaints so the field border switches to or from the focused tint.
        kutu.GotFocus += (s, e) => Invalidate();
        kutu.LostFocus += (s, e) => Invalidate();
        bekle.Tick += (s, e) => { bekle.Stop(); Bildir(); };
    }

    void Bildir() { if (Ara != null) Ara(kutu.Text, Secili); }

    public void Doldur(string yazi)
    {
        sessiz = true;
        kutu.Text = yazi ?? "";
        sessiz = false;
    }

    // Focuses the box with the caret at the end.
    public void Odakla()
    {
        if (kutu.IsDisposed) return;
        kutu.Focus();
        kutu.SelectionStart = kutu.TextLength;
    }

    int SuzgecGenisligi()
    {
        int toplam = 0;
        foreach (string s in Suzgecler)
            toplam += TextRenderer.MeasureText(s, R.Y(10, true)).Width + 28 + 8;
        return toplam;
    }

    public override int Yerlestir(int g)
    {
        int sk = SuzgecGenisligi();
        // The text starts at x 44, just past the search glyph, and stops short of the filter area.
        // For example, g 600 with sk 200 gives a width of 324, and the width never drops below 50.
        kutu.SetBounds(44, 12, Math.Max(50, g - sk - 76), 24);
        dugmeler.Clear();
        int x = g - sk + 8;
        foreach (string s in Suzgecler)
        {
            int w = TextRenderer.MeasureText(s, R.Y(10, true)).Width + 28;
            dugmeler.Add(new Rectangle(x, 6, w, 34));
            x += w + 8;
        }
        return 46;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        int yeni = dugmeler.FindIndex(r => r.Contains(e.Location));
        if (yeni != uzerinde)
        {
            uzerinde = yeni;
            Cursor = yeni >= 0 ? Cursors.Hand : Cursors.IBeam;
            Invalidate();
        }
        base.OnMouseMove(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        uzerinde = -1;
        Invalidate();
        base.OnMouseLeave(e);
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        int i = dugmeler.FindIndex(r => r.Contains(e.Location));
        if (i >= 0)
        {
            if (Anahtarli)
            {
                // Toggle mode: clicking the active filter clears it to -1, and clicking another
                // filter selects it.
                Secili = Secili == i ? -1 : i;
                Invalidate();
                Bildir();
            }
            else if (i != Secili)
            {
                // In normal mode a click on the filter that is already selected does nothing.
                Secili = i;
                Invalidate();
                Bildir();
            }
        }
        else kutu.Focus(); // clicking anywhere in the box puts you in it
        base.OnMouseClick(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(R.Zemin);

        int sk = SuzgecGenisligi();
        RectangleF alan = new RectangleF(0.5f, 0.5f, Width - sk - 14, Height - 1);
        R.Kutu(g, alan, 12, R.Kart, kutu.Focused ? R.Saydam(R.Vurgu, 120) : R.Kenar);
        R.Yaz(g, "\uE721", R.Ikon(11), new Rectangle(16, 0, 20, Height), R.Ikincil, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);

        for (int i = 0; i < dugmeler.Count; i++)
        {
            Rectangle r = dugmeler[i];
            bool secili = i == Secili;
            R.Kutu(g, r, 17, secili ? R.Saydam(R.Vurgu, 40) : i == uzerinde ? R.KartUst : R.Kart,
                secili ? R.Saydam(R.Vurgu, 150) : R.Kenar);
            R.Yaz(g, Suzgecler[i], R.Y(10, true), r, secili ? R.Vurgu : R.Ikincil,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    static extern IntPtr SendMessage(IntPtr h, int m, IntPtr w, string l);
    const int EM_SETCUEBANNER = 0x1501;
}
