/*
 * A left navigation control built from a tree of MenuOge items: a header card, then application
 * entries, each of which may have one level of sub-items. The constructor fills Ogeler once. Which
 * entries appear depends on Deneysel.Acik and PackMotoru.Acik at construction. OnPaint lays items
 * out top to bottom and records every drawn rectangle in alanlar. The mouse handlers hit-test
 * against those rectangles, so clicks follow the last paint. Secili holds the selected key, and
 * Sec updates it and raises Secildi. SeciliAlan repeats OnPaint's layout arithmetic so the
 * animated highlight can find its target.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

// Sol ana menü: her uygulamanın altında alt menüler, seçili olan vurgulanır.
internal class MenuOge
{
    public string Anahtar, Metin, Ikon, Rozet, Logo;
    /// <summary>
    /// Pasif items are dimmed and ignore hover and clicks. Acik decides whether Alt is drawn. Ana
    /// selects the tall header layout.
    /// </summary>
    public bool Pasif, Acik, Ana;
    /// <summary>
    /// OnPaint draws Alt only for top-level items, so deeper nesting would not appear.
    /// </summary>
    public List<MenuOge> Alt = new List<MenuOge>();
}

internal class YanMenu : Control
{
    public readonly List<MenuOge> Ogeler = new List<MenuOge>();
    /// <summary>
    /// May name a sub-item, such as "windows/cursor", as well as a top-level item.
    /// </summary>
    public string Secili = "ana";
    /// <summary>
    /// Raised by Sec, for both clicks and direct calls from outside.
    /// </summary>
    public event Action<string> Secildi;

    /// <summary>
    /// Cleared and rebuilt on every paint, pairing each drawn item with its clickable rectangle.
    /// </summary>
    private readonly List<Tuple<MenuOge, Rectangle>> alanlar = new List<Tuple<MenuOge, Rectangle>>();
    private readonly Dictionary<MenuOge, Gecis> parlama = new Dictionary<MenuOge, Gecis>();
    /// <summary>
    /// One hover transition per item, created on first need and kept for the control's lifetime.
    /// </summary>
    private Gecis Parlama(MenuOge o) { Gecis c; if (!parlama.TryGetValue(o, out c)) parlama[o] = c = new Gecis(this, 0); return c; }
    private MenuOge uzerinde;
    /// <summary>
    /// Created on the first paint that has a visible selection.
    /// </summary>
    private Gecis gostergeY, gostergeH;

    /// <summary>
    /// Static, so all instances share one cached image, reloaded only when the file's last-write
    /// time changes.
    /// </summary>
    private static Image avatar;
    private static DateTime avatarZaman;

    public YanMenu()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        BackColor = R.Yan;
        Ogeler.Add(new MenuOge { Anahtar = "ana", Metin = "QuaraNix", Ana = true });
        var sablon = new[] { new[] { "fivem", "FiveM" }, new[] { "discord", "Discord" }, new[] { "windows", "Windows" }, new[] { "obs", "OBS" }, new[] { "spotify", "Spotify" } };
        foreach (var s in sablon)
        {
            if (s[0] == "obs" && !Deneysel.Acik) continue;
            // Only the last template entry is created as Pasif with a badge, and its plugins child
            // inherits Pasif.
            bool yakin = s[0] == "spotify";
            // Only the first application entry starts expanded.
            var m = new MenuOge { Anahtar = s[0], Metin = s[1], Logo = s[0], Pasif = yakin,
                Rozet = yakin ? "Yakında" : null, Acik = s[0] == "fivem" };
            if (s[0] == "windows")
            {
                m.Alt.Add(new MenuOge { Anahtar = "windows/cursor", Metin = "İmleç izi", Ikon = "\uE7C9" });
                m.Alt.Add(new MenuOge { Anahtar = "windows/taskbar", Metin = "Görev çubuğu", Ikon = "\uE75B" });
                m.Alt.Add(new MenuOge { Anahtar = "windows/library", Metin = "Arka plan kütüphanesi", Ikon = "\uE8B9" });
            }
            else if (s[0] == "fivem")
            {
                m.Alt.Add(new MenuOge { Anahtar = "fivem/commands", Metin = "F8 Komutları", Ikon = "\uE756" });
                if (PackMotoru.Acik) m.Alt.Add(new MenuOge { Anahtar = "fivem/packs", Metin = "Pack'ler", Ikon = "\uE7B8" });
            }
            else if (s[0] != "obs")
            {
                m.Alt.Add(new MenuOge { Anahtar = s[0] + "/plugins", Metin = "Eklentiler", Ikon = "\uEA86", Pasif = yakin });
                if (s[0] == "discord") m.Alt.Add(new MenuOge { Anahtar = "discord/themes", Metin = "Temalar", Ikon = "\uE790" });
                if (s[0] == "discord") m.Alt.Add(new MenuOge { Anahtar = "discord/library", Metin = "Arka plan kütüphanesi", Ikon = "\uE8B9" });
            }
            Ogeler.Add(m);
        }
    }

    private static Image Avatar()
    {
        try
        {
            string yol = Hesap.AvatarDosyasi;
            // A missing file maps to DateTime.MinValue, which clears the cached image on the next
            // comparison.
            var zaman = File.Exists(yol) ? File.GetLastWriteTimeUtc(yol) : DateTime.MinValue;
            if (zaman != avatarZaman)
            {
                avatarZaman = zaman;
                if (avatar != null) avatar.Dispose();
                // Reading the bytes into a MemoryStream keeps the file itself unlocked while the
                // image is in use.
                avatar = zaman == DateTime.MinValue ? null : Image.FromStream(new MemoryStream(File.ReadAllBytes(yol)));
            }
        }
        catch { avatar = null; }
        // The cache is kept after logout, but nothing is returned while Hesap.Girisli is false.
        return Hesap.Girisli ? avatar : null;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        // Takes the first rectangle from the last paint that contains the pointer.
        var alan = alanlar.Where(a => a.Item2.Contains(e.Location)).Select(a => a.Item1).FirstOrDefault();
        if (alan != uzerinde)
        {
            if (uzerinde != null) Parlama(uzerinde).Git(0);
            uzerinde = alan;
            // Pasif items get neither the hand cursor nor a hover glow.
            Cursor = alan != null && !alan.Pasif ? Cursors.Hand : Cursors.Default;
            if (alan != null && !alan.Pasif) Parlama(alan).Git(1);
            Invalidate();
        }
        base.OnMouseMove(e);
    }

    protected override void OnMouseLeave(EventArgs e) { if (uzerinde != null) Parlama(uzerinde).Git(0); uzerinde = null; Invalidate(); base.OnMouseLeave(e); }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        var alan = alanlar.Where(a => a.Item2.Contains(e.Location)).Select(a => a.Item1).FirstOrDefault();
        if (alan == null || alan.Pasif) return;
        // Clicking a parent that is not selected opens it, while clicking the selected parent
        // toggles it. For example, with Secili "fivem" and Acik true, a click closes it.
        if (alan.Alt.Count > 0) alan.Acik = Secili != alan.Anahtar || !alan.Acik;
        Sec(alan.Anahtar);
    }

    public void Sec(string anahtar)
    {
        // Opens every parent that owns the key, so selecting a sub-item from code makes it
        // visible.
        foreach (var o in Ogeler)
            if (o.Alt.Any(a => a.Anahtar == anahtar)) o.Acik = true;
        Secili = anahtar;
        Invalidate();
        if (Secildi != null) Secildi(anahtar);
    }

    const int AnaH = 92;

    /// <summary>
    /// Walks the same vertical steps as OnPaint: the header takes AnaH + 46 (the 22 gap plus the 24
    /// label). Items step 42, sub-items 38, with a 4px gap after each group. Selecting the first
    /// app gives y 18 + 138 = 156. The result is Empty when the key is not drawn, e.g. a sub-item
    /// under a closed parent.
    /// </summary>
    private Rectangle SeciliAlan()
    {
        int y = 18, x = 14, w = Width - 28;
        foreach (var o in Ogeler)
        {
            if (o.Ana)
            {
                if (Secili == o.Anahtar) return new Rectangle(x, y, w, AnaH);
                y += AnaH + 46;
            }
            else
            {
                if (Secili == o.Anahtar) return new Rectangle(x, y, w, 40);
                y += 42;
                if (o.Acik) foreach (var alt in o.Alt) { if (Secili == alt.Anahtar) return new Rectangle(x, y, w, 36); y += 38; }
                y += 4;
            }
        }
        return Rectangle.Empty;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(R.Yan);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Must be cleared before drawing, or stale rectangles from earlier layouts would keep
        // catching clicks.
        alanlar.Clear();
        int y = 18, x = 14, w = Width - 28;

        var sa = SeciliAlan();
        if (!sa.IsEmpty)
        {
            // On first use the values jump straight to the target, so the highlight does not slide
            // in from y 0.
            if (gostergeY == null) { gostergeY = new Gecis(this, 0) { Yay = true }; gostergeH = new Gecis(this, 0) { Yay = true }; gostergeY.Hemen(sa.Y); gostergeH.Hemen(sa.Height); }
            // Retargeted on every paint, so a selection change makes the highlight glide and
            // resize toward the new rectangle.
            gostergeY.Git(sa.Y); gostergeH.Git(sa.Height);
            var rg = new RectangleF(sa.X, gostergeY.Deger, sa.Width, gostergeH.Deger);
            using (var yol = R.Yuvarlak(rg, 10))
            using (var fc = R.Gradyan(rg, 46))
                g.FillPath(fc, yol);
            // A 3px accent stripe on the left edge, inset 8px top and bottom, at least 2px tall.
            using (var ic = R.Gradyan(new RectangleF(rg.X, rg.Y + 8, 3, Math.Max(2, rg.Height - 16)), 255, 90))
                g.FillRectangle(ic, rg.X, rg.Y + 8, 3, Math.Max(2, rg.Height - 16));
        }

        foreach (var o in Ogeler)
        {
            if (o.Ana)
            {
                var r = new Rectangle(x, y, w, AnaH);
                // The selected header's background comes from the indicator above; Arka adds only
                // the hover glow.
                Arka(g, r, o, Secili == o.Anahtar);
                // QuaraNix logosu, sol üstte
                var logo = R.Logo("quaranix");
                if (logo != null) { g.InterpolationMode = InterpolationMode.HighQualityBicubic; g.DrawImage(logo, new Rectangle(r.X + 8, r.Y + 6, 40, 40)); }
                // Without a logo the title moves left to x + 12.
                R.GradyanYazi(g, "QuaraNix", R.Y(17, true), new Rectangle(r.X + (logo != null ? 54 : 12), r.Y + 4, r.Width - 64, 44));
                // Profil: avatar + ad, altta
                var av = new Rectangle(r.X + 14, r.Y + 54, 28, 28);
                var img = Avatar();
                using (var yol = new GraphicsPath())
                {
                    yol.AddEllipse(av);
                    if (img != null)
                    {
                        // The avatar is clipped to the circle, and the previous clip is restored
                        // afterwards. Graphics.Clip hands back a copy, so that copy is disposed
                        // after use.
                        var onceki = g.Clip;
                        g.SetClip(yol, CombineMode.Intersect);
                        g.DrawImage(img, av);
                        g.Clip = onceki; onceki.Dispose();
                    }
                    else using (var dol = new SolidBrush(R.Saydam(R.Vurgu, 60))) g.FillPath(dol, yol);
                    using (var kal = new Pen(R.Saydam(R.Vurgu, 140), 1.5f)) g.DrawEllipse(kal, av);
                }
                R.Yaz(g, Hesap.Girisli ? (Hesap.Ad ?? "") : "Giriş yapılmadı", R.Y(10, true), new Rectangle(av.Right + 10, av.Y - 1, r.Width - 60, 18),
                    Hesap.Girisli ? R.Metin : R.Soluk, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
                // Logged in: "pro" and "beta" roles get their own label, and any other role shows
                // "Üye".
                R.Yaz(g, Hesap.Girisli ? (Hesap.Rol == "pro" ? "Pro" : Hesap.Rol == "beta" ? "Beta" : "Üye") : "Hesap için Ana Sayfa", R.Y(8.5f, false), new Rectangle(av.Right + 10, av.Y + 15, r.Width - 60, 16),
                    R.Soluk, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
                // The whole header card is clickable and selects the "ana" key.
                alanlar.Add(Tuple.Create(o, r));
                y += AnaH + 22;
                R.Yaz(g, "UYGULAMALAR", R.Y(8.5f, true), new Rectangle(x + 14, y, w, 16), R.Soluk);
                y += 24;
                continue;
            }
            Rectangle rc = new Rectangle(x, y, w, 40);
            Oge(g, rc, o, 0);
            y += 42;
            if (o.Acik)
            {
                foreach (var alt in o.Alt)
                {
                    Oge(g, new Rectangle(x, y, w, 36), alt, 1);
                    y += 38;
                }
            }
            y += 4;
        }

        // Alt: alan adı ve sürüm
        R.Yaz(g, "quaranix.example", R.Y(9, false), new Rectangle(x + 14, Height - 46, w, 18), R.Soluk);
        // The version line is left blank while Veri.Surum is empty.
        R.Yaz(g, Veri.Surum != "" ? "Sürüm " + Veri.Surum : "", R.Y(8.5f, false), new Rectangle(x + 14, Height - 28, w, 18), R.Soluk);
    }

    private void Arka(Graphics g, Rectangle r, MenuOge o, bool secili)
    {
        // Selected items get no glow here because the sliding indicator already marks them. Glow
        // alpha scales from 0 to 14 with the hover value.
        if (!secili)
        {
            float pr = Parlama(o).Deger;
            if (pr > 0.01f && !o.Pasif)
                R.Kutu(g, r, 10, R.Saydam(Color.White, (int)(14 * pr)));
        }
    }

    private void Oge(Graphics g, Rectangle r, MenuOge o, int seviye)
    {
        bool secili = Secili == o.Anahtar;
        Arka(g, r, o, secili);
        // Indent is 14px at level 0 and 36px at level 1; the label always starts 30px after it.
        int sol = 14 + seviye * 22;
        // Pasif wins over selection. Otherwise top-level and selected items use the main text
        // colour, and unselected sub-items the secondary one.
        var renk = o.Pasif ? R.Soluk : secili ? R.Metin : seviye == 0 ? R.Metin : R.Ikincil;
        // Items with a Logo draw the logo; the others draw their icon glyph, in the accent colour
        // when selected.
        if (o.Logo != null)
            R.LogoCiz(g, o.Logo, new Rectangle(r.X + sol, r.Y + (r.Height - 22) / 2, 22, 22), false);
        else
            R.Yaz(g, o.Ikon, R.Ikon(seviye == 0 ? 12.5f : 11), new Rectangle(r.X + sol, r.Y, 24, r.Height), secili ? R.Vurgu : renk, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        R.Yaz(g, o.Metin, seviye == 0 ? R.Y(11.5f, true) : R.Y(10.5f, false),
            new Rectangle(r.X + sol + 30, r.Y, r.Width - sol - 30, r.Height), renk, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);

        // Space on the right is taken from the edge inward: 20px for the expand arrow when there
        // are children, then the badge ends where that space begins.
        int xr = r.Right - 12;
        if (o.Alt.Count > 0)
        {
            R.Yaz(g, o.Acik ? "\uE70D" : "\uE76C", R.Ikon(8), new Rectangle(xr - 12, r.Y, 14, r.Height), o.Pasif ? R.Soluk : R.Ikincil, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            xr -= 20;
        }
        if (o.Rozet != null)
        {
            // Badge width is the measured text plus 12px padding.
            int gn = TextRenderer.MeasureText(o.Rozet, R.Y(8, true)).Width + 12;
            var rz = new Rectangle(xr - gn, r.Y + (r.Height - 20) / 2, gn, 20);
            R.Kutu(g, rz, 10, R.Saydam(R.Soluk, 40));
            R.Yaz(g, o.Rozet, R.Y(8, true), rz, R.Ikincil, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
        // Pasif items are registered too; the mouse handlers skip them after the hit test.
        alanlar.Add(Tuple.Create(o, r));
    }
}
