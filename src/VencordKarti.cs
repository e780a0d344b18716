/*
 * Control card for the Discord bridge. Each Yerlestir reads VencordY.DiscordVar and Kurulu to
 * choose buttons: without Discord, only download shows; with Discord but not installed, only Kur
 * shows; once installed, restart, repair, remove and open-folder show. Install, remove and restart
 * go to host actions. Opening the folder and the download page are handled here. OnPaint picks a
 * coloured status line from the same state plus Bekliyor and KopruCanli.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

// Control panel for QuaraNix's own Discord bridge: install, repair, uninstall, restart.
class VencordKarti : Blok
{
    readonly Dugme kur, onar, kaldir, yeniden, klasor, indir;
    public Action Kur, Kaldir, Yeniden;

    public VencordKarti()
    {
        kur = new Dugme("Kur", "\uE896") { Renk = R.Hex("#5865f2"), YaziRengi = Color.White };
        onar = new Dugme("Onar", "\uE90F") { Ikincil = true };
        kaldir = new Dugme("Kaldır", "\uE74D") { Ikincil = true };
        yeniden = new Dugme("Discord'u yeniden başlat", "\uE72C") { Ikincil = true };
        klasor = new Dugme("Tema klasörünü aç", "\uE8B7") { Ikincil = true };
        indir = new Dugme("Discord'u indir", "\uE896") { Renk = R.Hex("#5865f2"), YaziRengi = Color.White };

        kur.Click  += (s, e) => { if (Kur != null) Kur(); };
        // Repair reuses the install action; no separate repair callback exists.
        onar.Click += (s, e) => { if (Kur != null) Kur(); };
        kaldir.Click += (s, e) => { if (Kaldir != null) Kaldir(); };
        yeniden.Click += (s, e) => { if (Yeniden != null) Yeniden(); };
        klasor.Click += (s, e) =>
        {
            try
            {
                // The folder is created first so Explorer has something to open on first use. Any
                // failure is ignored silently.
                Directory.CreateDirectory(VencordY.TemaKlasoru);
                Process.Start("explorer.exe", "\"" + VencordY.TemaKlasoru + "\"");
            }
            catch { }
        };
        indir.Click += (s, e) =>
        {
            // UseShellExecute makes the system open the URL in the default browser.
            try { Process.Start(new ProcessStartInfo("https://discord.com/download") { UseShellExecute = true }); } catch { }
        };

        Controls.AddRange(new Control[] { kur, onar, kaldir, yeniden, klasor, indir });
    }

    public override int Yerlestir(int g)
    {
        // State is read on every layout, so the host must run Yerlestir again after installing or
        // removing.
        bool var = VencordY.DiscordVar, kurulu = VencordY.Kurulu;
        indir.Visible = !var;
        kur.Visible = var && !kurulu;
        onar.Visible = kaldir.Visible = yeniden.Visible = klasor.Visible = kurulu;

        int x = 24;
        // This list sets the left-to-right order; hidden buttons take no space.
        foreach (Dugme d in new[] { indir, kur, yeniden, onar, kaldir, klasor })
        {
            if (!d.Visible) continue;
            d.Size = new Size(d.TercihGenislik(), 40);
            d.Location = new Point(x, 132);
            x += d.Width + 10;
        }
        // The height is fixed at 196 whatever the width.
        return 196;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(R.Zemin);
        R.Kutu(g, new RectangleF(0.5f, 0.5f, Width - 1, Height - 1), 14, R.Kart, R.Kenar);
        R.LogoCiz(g, "discord", new Rectangle(24, 18, 30, 30), false);
        R.Yaz(g, "QuaraNix Discord", R.Y(15, true), new Rectangle(64, 18, Width - 88, 32),
            R.Metin, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);

        string durum;
        Color renk;
        // Checks run in priority order: Discord missing (red), not installed (yellow), changes
        // pending a restart (yellow), otherwise installed (green). The dot and the text share the
        // chosen colour.
        if (!VencordY.DiscordVar) { durum = "Discord bulunamadı"; renk = R.Kirmizi; }
        else if (!VencordY.Kurulu) { durum = VencordY.EskiVencordVar ? "Kurulu değil · bilgisayardaki ayrı Vencord kurulumu, kurarken kaldırılır" : "Kurulu değil"; renk = R.Sari; }
        else if (VencordY.Bekliyor) { durum = "Kurulu · bazı değişiklikler Discord yeniden başlayınca uygulanır"; renk = R.Sari; }
        else { durum = VencordY.KopruCanli ? "Kurulu · Discord açık, değişiklikler anında uygulanıyor" : "Kurulu"; renk = R.Yesil; }
        using (SolidBrush f = new SolidBrush(renk))
        { g.SmoothingMode = SmoothingMode.AntiAlias; g.FillEllipse(f, 24, 61, 9, 9); }
        R.Yaz(g, durum, R.Y(10.5f, true), new Rectangle(42, 56, Width - 66, 22),
            renk, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);

        R.Yaz(g, "QuaraNix'in kendi Discord köprüsü: eklenti, tema ve yazı fontları Discord'u kapatmadan uygulanır. " +
            "Discord'un kendi dosyaları değiştirilmez; başka bir istemci (Vencord vb.) kullanılmaz.",
            R.Y(10, false),
            new Rectangle(24, 84, Width - 48, 40), R.Ikincil, TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
    }
}
