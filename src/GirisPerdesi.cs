/*
 * Full-window sign-in screen. Kart computes a centred card from the current size, and both layout
 * and painting use it. The button forwards clicks to GirisYap. The host sets Bekliyor, Hata and
 * Mesaj, and painting reads these to choose the message and to enable or disable the button.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

// Full-window login: one card with the logo and a Discord sign-in button.
class GirisPerdesi : Control
{
    readonly Dugme giris;
    public Action GirisYap;
    public bool Bekliyor;            // browser open, waiting for the redirect
    public bool Hata;
    public string Mesaj = "";

    public GirisPerdesi()
    {
        // Double buffered, and repainted on every resize so the card re-centres.
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                 ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        BackColor = R.Zemin;
        giris = new Dugme("Discord ile giriş yap") { Renk = R.Hex("#5865f2"), YaziRengi = Color.White };
        giris.Click += (s, e) => { if (GirisYap != null) GirisYap(); };
        Controls.Add(giris);
    }

    Rectangle Kart
    {
        get
        {
            // Width is capped at 560 and leaves 30 px on each side when narrower. For example,
            // Height 800 gives a top of (800 - 400) / 2 - 20 = 180, and the top never goes above
            // 20.
            int w = Math.Min(560, Width - 60), h = 400;
            return new Rectangle((Width - w) / 2, Math.Max(20, (Height - h) / 2 - 20), w, h);
        }
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        Rectangle k = Kart;
        // The button is at least 240 wide and sits at k.Y + 262, centred, between the description
        // and the message.
        giris.Size = new Size(Math.Max(240, giris.TercihGenislik()), 44);
        giris.Location = new Point(k.X + (k.Width - giris.Width) / 2, k.Y + 262);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(R.Zemin);
        g.SmoothingMode = SmoothingMode.AntiAlias;

        // Enabled is set during paint, so a change to Bekliyor takes effect only after the control
        // repaints.
        giris.Enabled = !Bekliyor;
        Rectangle k = Kart;
        R.Kutu(g, new RectangleF(k.X + 0.5f, k.Y + 0.5f, k.Width - 1, k.Height - 1), 16, R.Kart, R.Kenar);
        R.LogoCiz(g, "quaranix", new Rectangle(k.X + (k.Width - 96) / 2, k.Y + 30, 96, 96), false);
        R.Yaz(g, "QuaraNix Beta", R.Y(20, true), new Rectangle(k.X + 20, k.Y + 140, k.Width - 40, 36),
            R.Metin, TextFormatFlags.HorizontalCenter);
        R.Yaz(g, "QuaraNix ücretsiz. Discord hesabınla giriş yap, her şey açılsın; seçimlerin de buluta yedeklenir.", R.Y(10.5f, false),
            new Rectangle(k.X + 40, k.Y + 184, k.Width - 80, 60), R.Ikincil,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.WordBreak);

        // While waiting, the fixed waiting text replaces Mesaj, and error styling is applied only
        // when not waiting.
        string m = Bekliyor ? "Tarayıcıda Discord ile giriş bekleniyor..." : Mesaj;
        if (!string.IsNullOrEmpty(m))
            R.Yaz(g, m, R.Y(10, !Bekliyor && Hata), new Rectangle(k.X + 30, k.Y + 320, k.Width - 60, 60),
                Hata && !Bekliyor ? R.Kirmizi : R.Ikincil, TextFormatFlags.HorizontalCenter | TextFormatFlags.WordBreak);
    }
}
