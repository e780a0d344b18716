/*
 * Account card with four buttons whose clicks go to the public Action fields set by the host.
 * Yerlestir and OnPaint read Hesap state every time, so after a sign-in change the host must lay
 * out and repaint the card again. The avatar is loaded only once, in the constructor.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

// Account card: Discord sign-in and cloud backup of selections.
class HesapKarti : Blok
{
    readonly Dugme giris, yedekle, geri, cikis;
    public Action Giris, Yedekle, GeriYukle, Cikis;
    Image avatar;

    public HesapKarti()
    {
        giris = new Dugme("Discord ile giriş yap") { Renk = R.Hex("#5865f2"), YaziRengi = Color.White };
        yedekle = new Dugme("Şimdi yedekle", "\uE753") { Renk = R.Vurgu };
        geri = new Dugme("Buluttan geri yükle", "\uE777") { Ikincil = true };
        cikis = new Dugme("Çıkış yap") { Ikincil = true };
        giris.Click += (s, e) => { if (Giris != null) Giris(); };
        yedekle.Click += (s, e) => { if (Yedekle != null) Yedekle(); };
        geri.Click += (s, e) => { if (GeriYukle != null) GeriYukle(); };
        cikis.Click += (s, e) => { if (Cikis != null) Cikis(); };
        Controls.AddRange(new Control[] { giris, yedekle, geri, cikis });
        try
        {
            // The file is read into memory first, so the image does not hold the file open. Any
            // failure leaves avatar null, and painting then falls back to the initial or the logo.
            if (Hesap.Girisli && File.Exists(Hesap.AvatarDosyasi))
                avatar = Image.FromStream(new MemoryStream(File.ReadAllBytes(Hesap.AvatarDosyasi)));
        }
        catch { }
    }

    public override int Yerlestir(int g)
    {
        bool girisli = Hesap.Girisli;
        giris.Visible = !girisli;
        // Disabled while a sign-in is pending, so repeated clicks are ignored.
        giris.Enabled = !Hesap.GirisBekleniyor;
        yedekle.Visible = geri.Visible = cikis.Visible = girisli;
        int x = 24;
        // Visible buttons are packed left to right from x 24 at y 106 with 10 px gaps. Signed out,
        // only the sign-in button shows; signed in, the other three show.
        foreach (Dugme d in new[] { giris, yedekle, geri, cikis })
        {
            if (!d.Visible) continue;
            d.Size = new Size(d.TercihGenislik(), 40);
            d.Location = new Point(x, 106);
            x += d.Width + 10;
        }
        return 168;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(R.Zemin);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        R.Kutu(g, new RectangleF(0.5f, 0.5f, Width - 1, Height - 1), 14, R.Kart, R.Kenar);
        Rectangle av = new Rectangle(24, 20, 48, 48);
        if (Hesap.Girisli && avatar != null)
        {
            using (GraphicsPath daire = new GraphicsPath())
            {
                daire.AddEllipse(av);
                // The current clip is saved and restored so the circular clip does not cut later
                // drawing. Graphics.Clip returns a new Region, which is why it is disposed.
                Region onceki = g.Clip;
                g.SetClip(daire);
                g.DrawImage(avatar, av);
                g.Clip = onceki; onceki.Dispose();
            }
        }
        else if (Hesap.Girisli)
        {
            // No avatar image: draw the name's initial in a circle instead of a blank space.
            using (SolidBrush f = new SolidBrush(R.Hex("#5865f2"))) g.FillEllipse(f, av);
            // Uses the uppercased first character of the name, or "?" when the name is empty.
            R.Yaz(g, ((string.IsNullOrEmpty(Hesap.Ad) ? "?" : Hesap.Ad).Substring(0, 1)).ToUpperInvariant(), R.Y(16, true), av, Color.White,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
        else R.LogoCiz(g, "discord", av, false);

        string baslik, alt;
        if (Hesap.Girisli)
        {
            // The role is appended after a dot only when RolAdi is non-empty.
            baslik = Hesap.Ad + (Hesap.RolAdi != "" ? "  ·  " + Hesap.RolAdi : "");
            alt = "Seçimlerin otomatik olarak buluta yedekleniyor" +
                  (Hesap.SonYedek != "" ? " · son yedek " + Hesap.SonYedek : "") +
                  ". Discord'u silip kursan ya da bilgisayarı sıfırlasan bile buradan geri getirebilirsin.";
        }
        else if (Hesap.GirisBekleniyor) { baslik = "Giriş bekleniyor"; alt = "Tarayıcıda açılan Discord sayfasında izin ver; sonra buraya dön."; }
        else { baslik = "Bulut yedek"; alt = "Discord ile giriş yap: FiveM ve Discord eklenti/tema seçimlerin otomatik yedeklenir; yeni kurulumda tek tıkla geri gelir."; }
        R.Yaz(g, baslik, R.Y(14, true), new Rectangle(86, 20, Width - 110, 28),
            R.Metin, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
        R.Yaz(g, alt, R.Y(10, false), new Rectangle(86, 50, Width - 110, 44), R.Ikincil,
            TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
    }
}
