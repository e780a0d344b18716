/*
 * Draws one catalog item as an owner-painted card and turns left clicks on it into toggles or
 * events. Height and drawing come in three shapes: a compact card (Genis false), a wide row (Genis
 * true), and a detail window (Pencerede). Yukseklik and IcerikYuksekligi repeat the pixel offsets
 * that Ciz uses, so a change to one must be made to the other. Ciz and its helpers store the hit
 * rectangles for the toggle, the star, the delete button and the media arrows on every paint, and
 * OnMouseClick tests clicks against those rectangles. Four Gecis values drive hover lift, on/off
 * state, the entrance fade and a one-time shine, and a lazily created Timer steps video frames
 * through kareNo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

internal class Kutu : Control
{
    /// <summary>
    /// The catalog item this control shows; every layout, label and click decision reads from it.
    /// </summary>
    public readonly KatalogOge O;
    /// <summary>
    /// Selects the wide layout; Ciz reaches its window-specific branch only when this is also set.
    /// </summary>
    public bool Genis;
    /// <summary>
    /// True when the control sits in the detail window; playback then follows the selected media
    /// instead of the hover.
    /// </summary>
    public bool Pencerede;
    /// <summary>
    /// Hover flag set by OnMouseEnter and cleared by OnMouseLeave; on a card it decides whether
    /// video plays.
    /// </summary>
    private bool uzerinde;
    /// <summary>
    /// Toggle hit area, recalculated by Ust on each paint and inflated by 6px in OnMouseClick.
    /// </summary>
    private Rectangle dugmeAlani;
    /// <summary>
    /// Delete-button hit area; it is set only in the wide layout and stays Empty when there is
    /// nothing stored.
    /// </summary>
    private Rectangle silAlani;
    /// <summary>
    /// Star hit area; it is set only when the compact pack layout is drawn, which matches the
    /// O.Pack &amp;&amp; !Genis guard in OnMouseClick.
    /// </summary>
    private Rectangle yildizAlani;
    /// <summary>
    /// Inner padding in pixels, shared by the height formulas and the drawing code.
    /// </summary>
    private const int P = 18;
    /// <summary>
    /// Hover progress, 0 at rest and 1 fully hovered, used for the lift, the shadow and the colour
    /// mixes.
    /// </summary>
    private readonly Gecis ustte;
    private readonly Gecis acikG;
    private readonly Gecis giris;
    private readonly Gecis parilti;
    public event Action<Kutu> GenisDegisti;
    public event Action<Kutu> Degisti;
    public event Action<Kutu> PackIstendi;
    public event Action<Kutu> DepoSilIstendi;
    public event Action<Kutu> DetayIstendi;

    private bool DepoBaglantisi
    {
        get
        {
            // True for a pack that has a stored copy but is not currently on; it adds the 30px
            // delete row to the height and draws the delete button.
            return O.Pack && PackMotoru.Kayitli(O.Id) && !Veri.Acik(O.Id);
        }
    }

    // Pencerede: tıklanan (açık olan). Kutuda: üzerine gelinen.
    private PackMedya Oynayan
    {
        // In the window, medyaNo is clamped to the last index so a shorter media list cannot index
        // out of range. On a card, hover gives the item's video and no hover gives null, which
        // stops playback.
        get
        {
            if (Pencerede)
            {
                return O.Medya.Count > 0 ? O.Medya[Math.Min(medyaNo, O.Medya.Count - 1)] : null;
            }
            return uzerinde ? O.Video : null;
        }
    }

    // Videoyu yalnız videolu kart oynatır; imleçten başkası ona karışmaz.
    private void OynatGuncelle()
    {
        // With no media, or media that is not a video, the timer is stopped and the frame counter
        // goes back to 0 so the next start begins at the first frame.
        PackMedya m = Oynayan;
        if (m == null || !m.VideoMu)
        {
            if (oynat != null)
            {
                oynat.Stop();
            }
            kareNo = 0;
            return;
        }
        // The timer is created only when a video first needs it; each tick advances kareNo and
        // repaints, and MedyaCiz turns kareNo into a frame rectangle.
        if (oynat == null)
        {
            oynat = new Timer();
            oynat.Tick += (s, e) =>
            {
                kareNo++;
                Invalidate();
            };
        }
        // The frame rate sets the interval, floored at 30ms: 24 fps gives 1000/24 = 41ms, while 60
        // fps gives 16, which is raised to 30.
        oynat.Interval = Math.Max(30, 1000 / m.Fps);
        // A timer that is already running keeps its frame position; kareNo is reset only when
        // playback starts from a stop.
        if (!oynat.Enabled)
        {
            kareNo = 0;
            oynat.Start();
        }
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        // In the window, playback does not wait for hover, so it starts as soon as the handle
        // exists.
        if (Pencerede)
        {
            OynatGuncelle();
        }
    }

    protected override void Dispose(bool d)
    {
        // The frame timer is created by this control and disposed here along with it.
        if (d && oynat != null)
        {
            oynat.Dispose();
        }
        base.Dispose(d);
    }

    private Timer oynat;
    private int kareNo;

    public Kutu(KatalogOge o)
    {
        // The entrance and shine start at 1 (already finished), so a card that never gets a Giris
        // call is fully visible and shows no shine until it is hovered.
        ustte = new Gecis(this, 0f) { Sure = 0.22f };
        acikG = new Gecis(this, 0f) { Yay = true };
        giris = new Gecis(this, 0f) { Sure = 0.42f };
        giris.Hemen(1f);
        parilti = new Gecis(this, 0f) { Sure = 1.1f };
        parilti.Hemen(1f);   // geçmiş animasyonu: hiç oynamadan sayılır
        // Önceden açık bir şey doğrudan açık doğsun; açılma animasyonu oynamasın.
        acikG.Hemen(Veri.Acik(o.Id) ? 1f : 0f);
        // O is assigned after the Gecis setup; acikG reads its start state from the constructor
        // argument o, not from O.
        O = o;
        Cursor = Cursors.Hand;
        // User paint with double buffering lets OnPaint draw the whole card, and ResizeRedraw
        // repaints on every size change, which recomputes the hit areas.
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        BackColor = R.Zemin;
    }

    private bool Kullanilabilir
    {
        get
        {
            return Kurulum.Kurulu && !Veri.Uyumsuz.Contains(O.Id);
        }
    }

    private Rectangle solOk;
    private Rectangle sagOk;
    private int medyaNo;

    /// <summary>
    /// Gives the height of the preview strip on compact cards only: 0 for non-theme items and for
    /// the wide layout. For example, width 320 gives 180 for a pack (16:9) and 134 for a theme
    /// (0.42).
    /// </summary>
    private int OnizlemeYuksekligi(int w)
    {
        if (!O.Tema)
        {
            return 0;
        }
        if (Genis)
        {
            return 0;
        }
        return (int)(w * (O.Pack ? 9.0 / 16.0 : 0.42));
    }

    /// <summary>
    /// Returns the height the caller should give the control at width w. It must match where Ciz
    /// places things, or content is clipped or leaves empty space.
    /// </summary>
    public int Yukseklik(int w)
    {
        if (Pencerede)
        {
            // In the window: a 16:9 preview for themes, then the content block laid out inside the
            // padding.
            return (O.Tema ? w * 9 / 16 : 0) + IcerikYuksekligi(w - 2 * P) + 2 * P;
        }

        if (!Genis)
        {
            if (O.Pack)
            {
                // A compact pack is the preview plus 98px, which covers the title row at h+12 and
                // the category chips at h+52 and below.
                return OnizlemeYuksekligi(w) + 98;
            }
            if (!O.Tema)
            {
                // Compact cards without a preview have a fixed height; their tags are anchored to
                // the bottom edge in Ciz.
                return 132;
            }
            return OnizlemeYuksekligi(w) + 96;
        }

        // A wide theme row places the preview beside the text, so the taller of the two sets the
        // height. For example, w=700 gives a preview 364 wide and 204 high, and a text column
        // 700-364-54 = 282 wide, where 54 is 18+18 around the preview plus P on the right.
        if (O.Tema)
        {
            int onizWidth = (int)(w * 0.52);
            int onizH = onizWidth * 9 / 16;
            int icerikWidth = w - onizWidth - 54;
            return Math.Max(onizH + 2 * P, IcerikYuksekligi(icerikWidth) + 2 * P);
        }
        return IcerikYuksekligi(w - 2 * P) + 2 * P;
    }

    private int IcerikYuksekligi(int w)
    {
        // 22+16 equals the 38px step after the title row in Ciz, followed by the short text at the
        // 10.5pt size Ciz draws it in.
        int h = 22 + 16 + R.MetinYuksekligi(O.Kisa, R.Y(10.5f), w);
        if (O.Detay != "")
        {
            h += 12 + R.MetinYuksekligi(O.Detay, R.Y(10.5f), w);
        }
        // 42 is the 16px gap plus the 26px tag row that Ciz adds around Etiketler.
        h += 42;
        if (O.Renkler.Length > 0 && O.Tema)
        {
            // The colour swatch row: a 14px gap plus 26px swatches, drawn only for themes that
            // have colours.
            h += 40;
        }
        // Each warning line takes 24px. Notlar is called again in Ciz, so the count here and the
        // lines drawn stay the same.
        h += Notlar().Count * 24;
        if (DepoBaglantisi)
        {
            h += 30;
        }
        return h;
    }

    /// <summary>
    /// Builds the yellow warning lines for the wide layout, in order: another pack is installed,
    /// FiveM closes during install and removal, sound needs admin rights, the item is incompatible,
    /// and each required item that is off. The list is empty when none of these apply.
    /// </summary>
    private List<string> Notlar()
    {
        List<string> n = new List<string>();
        if (O.Pack && PackMotoru.KuruluId != null && PackMotoru.KuruluId != O.Id)
        {
            // Falls back to a generic name when the installed pack's id is not in the catalog.
            KatalogOge kurulu = Veri.Bul(PackMotoru.KuruluId);
            n.Add("Şu an " + (kurulu != null ? kurulu.Ad : "başka bir pack") + " kurulu; bunu yüklemek için önce onu kaldır.");
        }
        if (O.Pack)
        {
            n.Add("Kurarken ve kaldırırken FiveM kapatılır.");
        }
        if (O.Pack && Array.Exists(O.Icerik, x => x == "Ses"))
        {
            n.Add("Ses dosyaları GTA'nın klasörüne kurulur; kurarken yönetici izni istenir.");
        }
        if (Veri.Uyumsuz.Contains(O.Id))
        {
            n.Add("Bu FiveM sürümüyle uyumsuz, şimdilik kapalı. QuaraNix güncellemesiyle geri gelecek.");
        }
        foreach (string gr in O.Gerektirir)
        {
            // Only requirements that are currently off produce a line; met requirements are
            // skipped.
            if (!Veri.Acik(gr))
            {
                KatalogOge g = Veri.Bul(gr);
                n.Add((g != null ? g.Ad : gr) + " açık değilken görünmez.");
            }
        }
        return n;
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        uzerinde = true;
        ustte.Git(1f);
        // Setting the shine to 0 and then aiming it at 1 restarts the sweep on every entry, even
        // if the previous sweep had not finished.
        parilti.Hemen(0f);
        parilti.Git(1f);
        OynatGuncelle();
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        uzerinde = false;
        ustte.Git(0f);
        OynatGuncelle();
        // A repaint is needed so a card that was playing video goes back to its still image.
        Invalidate();
        base.OnMouseLeave(e);
    }

    // Kart ekrana ilk gelişi: birkaç kart birden değil, art arda; 0..1'e doğru belirir.
    public void Giris(float gecikme)
    {
        // Sets the entrance to 0 immediately, then animates it to 1 after the given delay, so
        // callers can stagger cards by passing growing delays.
        giris.Hemen(0f);
        giris.Gecikme = gecikme;
        giris.Git(1f);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        // An eased entrance value of almost 1 paints directly, so the bitmap pass below costs
        // nothing once the card has fully appeared.
        float g = Animasyon.Yumusak(giris.Deger);
        if (g >= 0.999f)
        {
            Ciz(e.Graphics);
            return;
        }

        // İçerik önce tamponda çizilir, belirip aşağıdan gelme ondan sonra uygulanır;
        // böylece çizim kodu hiç değişmez.
        e.Graphics.Clear(R.Zemin);
        // Near 0, or with no area to allocate a bitmap, only the background is shown.
        if (g <= 0.001f || Width <= 0 || Height <= 0)
        {
            return;
        }
        using (Bitmap iz = new Bitmap(Width, Height))
        {
            using (Graphics gz = Graphics.FromImage(iz))
            {
                Ciz(gz);
            }
            using (ImageAttributes att = new ImageAttributes())
            {
                // A default ColorMatrix is the identity, so setting Matrix33 only scales alpha.
                // g=0.5 draws the card at half opacity, 11px lower (22*(1-0.5)).
                att.SetColorMatrix(new ColorMatrix { Matrix33 = g });
                e.Graphics.DrawImage(iz, new Rectangle(0, (int)(22 * (1f - g)), Width, Height),
                                     0, 0, Width, Height, GraphicsUnit.Pixel, att);
            }
        }
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        // Only left clicks act. The checks below run in priority order, and each one that matches
        // ends the handler.
        if (e.Button != MouseButtons.Left)
        {
            return;
        }

        // The arrow rectangles come from the last MedyaCiz paint and are Empty when there is one
        // media item or fewer.
        if (Pencerede && O.Medya.Count > 1 && (solOk.Contains(e.Location) || sagOk.Contains(e.Location)))
        {
            // Wraps in both directions by adding the count before the modulo: with 3 items, left
            // from 0 gives (0-1+3)%3 = 2, and right from 2 gives 0.
            medyaNo = (medyaNo + (sagOk.Contains(e.Location) ? 1 : -1) + O.Medya.Count) % O.Medya.Count;
            // The new media starts from its first frame; OynatGuncelle then sets the interval for
            // its frame rate.
            kareNo = 0;
            OynatGuncelle();
            Invalidate();
            return;
        }

        // Genis is checked as well as the rectangle, because silAlani is reset only in the wide
        // layout.
        if (Genis && DepoBaglantisi && silAlani.Contains(e.Location))
        {
            if (DepoSilIstendi != null)
            {
                DepoSilIstendi(this);
            }
            return;
        }

        // Yıldız: paketin favoriye alınışı — dosyalara hiç dokunmaz, tıklama indirme/aç-kapa
        // sanılmasın diye önce gelir.
        if (O.Pack && !Genis && RectEk.Inflate(yildizAlani, 4).Contains(e.Location))
        {
            PackFavori.Degistir(O.Id);
            Invalidate();
            return;
        }

        // The toggle accepts clicks up to 6px outside its drawn edge.
        if (RectEk.Inflate(dugmeAlani, 6).Contains(e.Location))
        {
            // Packs do not toggle here; whoever subscribes to PackIstendi handles them.
            if (O.Pack)
            {
                if (PackIstendi != null)
                {
                    PackIstendi(this);
                }
                return;
            }
            if (O.Windows)
            {
                try
                {
                    // When saving fails, the error is shown and Degisti is not raised, so
                    // listeners only hear about state that changed.
                    Veri.Degistir(O.Id, !Veri.Acik(O.Id));
                }
                catch (Exception ex)
                {
                    Diyalog.Bilgi(FindForm(), "Kaydedilemedi", ex.Message);
                    return;
                }
                if (Degisti != null)
                {
                    Degisti(this);
                }
                return;
            }
            if (O.Discord)
            {
                // Discord items can only be switched once the Discord client side reports itself
                // as installed.
                if (!VencordY.Kurulu)
                {
                    Diyalog.Bilgi(FindForm(), "Önce QuaraNix Discord'u kur", "Sol menüde Discord'a tıklayıp QuaraNix Discord'u kur; sonra eklenti ve temaları buradan açarsın.");
                    return;
                }
                try
                {
                    Veri.Degistir(O.Id, !Veri.Acik(O.Id));
                }
                catch (Exception ex)
                {
                    Diyalog.Bilgi(FindForm(), "Kaydedilemedi", ex.Message);
                    return;
                }
                if (Degisti != null)
                {
                    Degisti(this);
                }
                return;
            }
            // Incompatible FiveM items ignore the click; Ust already shows them a red label
            // instead of a toggle.
            if (Veri.Uyumsuz.Contains(O.Id))
            {
                return;
            }
            if (!Kurulum.Kurulu)
            {
                MessageBox.Show(FindForm(), "Önce QuaranixF'i kur: sol menüde FiveM'e tıkla.", "QuaraNix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            try
            {
                Veri.Degistir(O.Id, !Veri.Acik(O.Id));
            }
            catch (Exception ex)
            {
                MessageBox.Show(FindForm(), "Kaydedilemedi: " + ex.Message, "QuaraNix", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (Degisti != null)
            {
                Degisti(this);
            }
            return;
        }

        // Pencerede detay zaten açık; başka yere tıklamak bir şey yapmaz.
        if (Pencerede)
        {
            return;
        }

        // On a card, a click anywhere outside the controls asks for the detail view.
        if (DetayIstendi != null)
        {
            DetayIstendi(this);
        }
    }

    private void Ciz(Graphics g)
    {
        g.Clear(R.Zemin);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // The target state is read fresh on each paint, and acikG is aimed at it, so a change made
        // elsewhere animates on the next repaint.
        bool acik = Veri.Acik(O.Id);
        acikG.Git(acik ? 1f : 0f);
        float ustl = Animasyon.Yumusak(ustte.Deger);
        // acikG can go outside 0..1 (Ust lets the knob travel from -0.15 to 1.15), so the value is
        // clamped before it is used for colour and alpha.
        float acikl = Math.Max(0f, Math.Min(1f, acikG.Deger));

        // Üzerine gelinince kart biraz yukarı kalkar ve altındaki gölge belirginleşir.
        float yukari = Pencerede ? 0f : 4f;
        // The card body is 4px shorter than the control, which leaves room for the lift.
        RectangleF r0 = new RectangleF(0.5f, 0.5f, Width - 1, Height - 1 - yukari);
        if (!Pencerede)
        {
            R.Golge(g, new RectangleF(0, yukari, Width, Height - yukari - 2f), 14f, ustl);
            // The shadow is drawn before the shift. At rest the card sits 4px down, and fully
            // hovered it is shifted by 0, so it rises 4px.
            g.TranslateTransform(0f, yukari - 4f * ustl);
        }
        R.Kutu(g, r0, 14, R.Karistir(R.Kart, R.KartUst, ustl), R.Karistir(R.Kenar, R.Vurgu, ustl * 0.3f));
        using (GraphicsPath yol = R.Yuvarlak(r0, 14))
        {
            // Açıkken kenar da açılsın, animasyonla birlikte.
            if (acikl > 0.01f)
            {
                using (LinearGradientBrush fircaKenar = R.Gradyan(r0, (int)(230 * acikl), 35f))
                using (Pen kalem = new Pen(fircaKenar, 1.4f))
                {
                    g.DrawPath(kalem, yol);
                }
            }
            // Üzerine gelinince bir defa soldan sağa geçen ince ışık.
            float ilerl = parilti.Deger;
            if (ilerl < 0.99f)
            {
                Region eski = g.Clip;
                g.SetClip(yol);
                // The band's centre travels from -160 to Width+160 with easing, so the 180px-wide
                // band starts and ends fully off the card.
                float px = -160f + (Width + 320f) * Animasyon.Yumusak(ilerl);
                RectangleF pr = new RectangleF(px - 90f, 0f, 180f, Height);
                using (LinearGradientBrush lg = new LinearGradientBrush(pr, Color.Transparent, Color.Transparent, 20f))
                {
                    ColorBlend cb = new ColorBlend();
                    cb.Colors = new[] { Color.FromArgb(0, 255, 255, 255), Color.FromArgb(30, 255, 255, 255), Color.FromArgb(0, 255, 255, 255) };
                    cb.Positions = new[] { 0f, 0.5f, 1f };
                    lg.InterpolationColors = cb;
                    g.FillRectangle(lg, pr);
                }
                // The clip is put back, and the saved region is disposed because g.Clip returns a
                // new Region.
                g.Clip = eski; eski.Dispose();
            }
        }

        // Açıkken üstte ince bir renk şeridi.
        if (acikl > 0.01f)
        {
            using (LinearGradientBrush lb = new LinearGradientBrush(new RectangleF(0, 0, Width, 3), R.Saydam(R.Vurgu, 0), R.Saydam(R.Vurgu, (int)(200 * acikl)), 0f))
            {
                ColorBlend cb = new ColorBlend();
                cb.Colors = new[] { R.Saydam(R.Vurgu, 0), R.Saydam(R.Vurgu, (int)(200 * acikl)), R.Saydam(R.Vurgu2, (int)(200 * acikl)), R.Saydam(R.Vurgu2, 0) };
                cb.Positions = new[] { 0f, 0.35f, 0.65f, 1f };
                lb.InterpolationColors = cb;
                // The stripe spans from 22px in on each side, 2px tall, fading out at both ends
                // with full strength in the middle 30%.
                g.FillRectangle(lb, 22, 1, Width - 44, 2);
            }
        }

        if (O.Pack && !Genis)
        {
            // Compact pack: preview with rounded top corners only, star, title row and category
            // chips.
            int h = OnizlemeYuksekligi(Width);
            RectangleF o = new RectangleF(1, 1, Width - 2, h);
            using (GraphicsPath yk = UstYuvarlak(o, 13))
            {
                Region eski = g.Clip;
                g.SetClip(yk);
                Onizleme(g, o);
                g.Clip = eski; eski.Dispose();
            }
            bool fav = PackFavori.Var(O.Id);
            // The star sits 12px from the right edge and 10px from the top, so it overlays the
            // preview.
            yildizAlani = new Rectangle(Width - 12 - 32, 10, 32, 32);
            // A favourite always shows its star; otherwise the star fades in with hover.
            if (fav || ustl > 0.01f)
            {
                using (SolidBrush fircaYildiz = new SolidBrush(Color.FromArgb(fav ? 200 : (int)(170 * ustl), 10, 12, 16)))
                {
                    g.FillEllipse(fircaYildiz, yildizAlani);
                }
                TextRenderer.DrawText(g, fav ? "\uE735" : "\uE734", R.Ikon(12), yildizAlani,
                    fav ? R.Hex("#f59e0b") : Color.FromArgb((int)(255 * Math.Max(ustl, 0.2f)), 255, 255, 255),
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
            // These y offsets (h+12, h+52) are what the +98 in Yukseklik accounts for.
            Ust(g, new Rectangle(P, h + 12, Width - 2 * P, 30), acik);
            PackEtiketleri(g, P, h + 52, Width - 2 * P);
            return;
        }

        if (O.Tema && !Genis)
        {
            int h = OnizlemeYuksekligi(Width);
            RectangleF o = new RectangleF(1, 1, Width - 2, h);
            using (GraphicsPath yk = UstYuvarlak(o, 13))
            {
                Region eski = g.Clip;
                g.SetClip(yk);
                Onizleme(g, o);
                g.Clip = eski; eski.Dispose();
            }
            Ust(g, new Rectangle(P, h + 14, Width - 2 * P, 30), acik);
            // The short text is limited to its box height and ends with an ellipsis if it is
            // longer.
            R.Yaz(g, O.Kisa, R.Y(10), new Rectangle(P, h + 50, Width - 2 * P, 36), R.Ikincil, TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
            return;
        }

        if (!Genis)
        {
            Ust(g, new Rectangle(P, 16, Width - 2 * P, 30), acik);
            R.Yaz(g, O.Kisa, R.Y(10), new Rectangle(P, 52, Width - 2 * P, 38), R.Ikincil, TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
            // Tags are placed 40px above the bottom, which fits the fixed 132px height of this
            // card.
            Etiketler(g, P, Height - 16 - 24, false);
            return;
        }

        // Wide layout: the content column starts at P, and a preview can move it down (window) or
        // to the right (wide theme row).
        int x = P;
        int genisGenislik = Width - 2 * P;
        int y = P;
        if (Pencerede && O.Tema)
        {
            // In the window, a theme gets a full-width 16:9 header and the content begins below
            // it.
            int h = Width * 9 / 16;
            RectangleF o = new RectangleF(1, 1, Width - 2, h);
            using (GraphicsPath yk = UstYuvarlak(o, 13))
            {
                Region eski = g.Clip;
                g.SetClip(yk);
                Onizleme(g, o);
                g.Clip = eski; eski.Dispose();
            }
            y = h + P;
        }
        else if (O.Tema)
        {
            int w = (int)(Width * 0.52);
            int h = w * 9 / 16;
            RectangleF o = new RectangleF(18, 18, w, h);
            using (GraphicsPath yol = R.Yuvarlak(o, 10))
            {
                Region eski = g.Clip;
                g.SetClip(yol);
                Onizleme(g, o);
                g.Clip = eski; eski.Dispose();
            }
            // In the wide row the preview takes 52% of the width on the left, and the text column
            // starts 18px after it.
            x = 18 + w + 18;
            genisGenislik = Width - x - P;
        }

        Ust(g, new Rectangle(x, y, genisGenislik, 30), acik);
        y += 38;
        // Text heights are measured at the same width used for drawing, which is how
        // IcerikYuksekligi reaches the same total.
        int j = R.MetinYuksekligi(O.Kisa, R.Y(10.5f), genisGenislik);
        R.Yaz(g, O.Kisa, R.Y(10.5f), new Rectangle(x, y, genisGenislik, j), R.Metin, TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
        y += j;

        if (O.Detay != "")
        {
            y += 12;
            j = R.MetinYuksekligi(O.Detay, R.Y(10.5f), genisGenislik);
            R.Yaz(g, O.Detay, R.Y(10.5f), new Rectangle(x, y, genisGenislik, j), R.Ikincil, TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
            y += j;
        }

        if (O.Renkler.Length > 0 && O.Tema)
        {
            y += 14;
            // One 26px swatch per colour, placed 34px apart.
            for (int i = 0; i < O.Renkler.Length; i++)
            {
                R.Kutu(g, new RectangleF(x + i * 34, y, 26, 26), 13, O.Renkler[i], R.Saydam(Color.White, 40));
            }
            y += 26;
        }

        y += 16;
        Etiketler(g, x, y, true);
        y += 26;

        foreach (string n in Notlar())
        {
            R.Yaz(g, "\uE7BA", R.Ikon(10), new Rectangle(x, y + 6, P, P), R.Sari, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
            R.Yaz(g, n, R.Y(10), new Rectangle(x + 22, y + 4, genisGenislik - 22, 20), R.Sari, TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
            y += 24;
        }

        // Reset on every wide paint so an old delete area cannot be hit after the stored copy is
        // gone.
        silAlani = Rectangle.Empty;
        if (DepoBaglantisi)
        {
            // The size is whole megabytes with a minimum of 1: 500 KB shows as 1 MB, and 5.9 MB
            // shows as 5 MB.
            string silYazi = (O.Yerel ? "QuaraNix'ten sil (" : "Kayıtlı kopyayı sil (") + Math.Max(1, PackMotoru.KayitliBoy(O.Id) / 1048576) + " MB)";
            int gen = TextRenderer.MeasureText(silYazi, R.Y(9.5f)).Width + 20;
            silAlani = new Rectangle(x, y + 6, gen, 24);
            R.Kutu(g, silAlani, 12, R.Saydam(R.Kirmizi, 22), R.Saydam(R.Kirmizi, 90));
            R.Yaz(g, silYazi, R.Y(9.5f), silAlani, R.Kirmizi, TextFormatFlags.NoPadding | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }

    // Yalnız üst köşeleri yuvarlık dikdörtgen: önizlemenin alt köşeleri düz kalsın.
    private static GraphicsPath UstYuvarlak(RectangleF r, float c)
    {
        // Two arcs form the top corners; the line along the bottom, together with CloseFigure,
        // adds straight right, bottom and left edges.
        GraphicsPath yol = new GraphicsPath();
        float capi = c * 2;
        yol.AddArc(r.X, r.Y, capi, capi, 180, 90);
        yol.AddArc(r.Right - capi, r.Y, capi, capi, 270, 90);
        yol.AddLine(r.Right, r.Bottom, r.X, r.Bottom);
        yol.CloseFigure();
        return yol;
    }

    private void Ust(Graphics g, Rectangle r, bool acik)
    {
        // Draws the title row and its control at the right: normally a 46x26 switch centred
        // vertically, with the title using the space to its left.
        int GENIS = 46, YUKSEK = 26;
        dugmeAlani = new Rectangle(r.Right - GENIS, r.Y + (r.Height - YUKSEK) / 2, GENIS, YUKSEK);

        // For incompatible items the switch is replaced by a red label sized to its text, and
        // dugmeAlani is set to that label.
        if (Veri.Uyumsuz.Contains(O.Id))
        {
            int uzun = TextRenderer.MeasureText("Uyumsuz", R.Y(9, true)).Width + 18;
            dugmeAlani = new Rectangle(r.Right - uzun, r.Y + 3, uzun, 24);
            R.Kutu(g, dugmeAlani, 12, R.Saydam(R.Kirmizi, 40), R.Saydam(R.Kirmizi, 120));
            R.Yaz(g, "Uyumsuz", R.Y(9, true), dugmeAlani, R.Kirmizi, TextFormatFlags.NoPadding | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
        else
        {
            // A pack is ready when no pack is installed or this one is; other items need their
            // platform, and Windows items are always ready.
            bool hazir = O.Pack
                ? (PackMotoru.KuruluId == null || PackMotoru.KuruluId == O.Id)
                : (O.Windows || (O.Discord ? VencordY.Kurulu : Kurulum.Kurulu));
            float aralik = acikG.Deger;
            float acikl = Math.Max(0f, Math.Min(1f, aralik));
            Color izgara = R.Karistir(R.Kenar, R.Vurgu, acikl);
            if (!hazir)
            {
                // When not ready, the track is mixed halfway toward the card colour so it looks
                // dimmed.
                izgara = R.Karistir(izgara, R.Kart, 0.5f);
            }
            R.Kutu(g, dugmeAlani, YUKSEK / 2, izgara, null);

            // Açıkken renk akışkanca dolsun; başparmak aralık değeri ile birlikte zıplamadan kayar.
            if (hazir && acikl > 0.01f)
            {
                using (GraphicsPath yol = R.Yuvarlak(dugmeAlani, YUKSEK / 2))
                using (LinearGradientBrush fircaOnay = R.Gradyan(dugmeAlani, (int)(255 * acikl), 0f))
                {
                    g.FillPath(fircaOnay, yol);
                }
            }

            float daire = YUKSEK - 8;
            // The knob moves 46-18-8 = 20px: at 0 it sits at X+4, at 1 at X+24, leaving 4px on the
            // right. The clamp lets an overshooting animation push it slightly beyond.
            float sol = dugmeAlani.X + 4 + (GENIS - daire - 8) * Math.Max(-0.15f, Math.Min(1.15f, aralik));
            // The knob widens by up to 25% with distance from the nearest end: 18px at 0 or 1,
            // 20.25px at 0.125, and 22.5px at 0.5. The draw call below keeps it centred while it
            // widens.
            float buyV = daire * (1f + 0.25f * Math.Min(1f, Math.Abs(aralik - (aralik > 0.5f ? 1f : 0f)) * 4f));
            using (SolidBrush topFircasi = new SolidBrush(R.Karistir(hazir ? R.Metin : R.Soluk, Color.White, acikl)))
            {
                g.FillEllipse(topFircasi, sol - (buyV - daire) / 2f, dugmeAlani.Y + 4, buyV, daire);
            }
        }

        // The title box ends 10px before the control and is cut with an ellipsis if it is too
        // long.
        R.Yaz(g, O.Ad, R.Y(12.5f, true), new Rectangle(r.X, r.Y, dugmeAlani.X - r.X - 10, r.Height), R.Metin, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
    }

    private void PackEtiketleri(Graphics g, int x, int y, int w)
    {
        // The size label is right-aligned, and the chips fill from the left up to 8px before it.
        string boy = O.Boy > 0 ? Math.Max(1, O.Boy / 1048576) + " MB" : "";
        int boyGenis = boy != "" ? TextRenderer.MeasureText(boy, R.Y(8.5f)).Width + 4 : 0;
        if (boy != "")
        {
            R.Yaz(g, boy, R.Y(8.5f), new Rectangle(x + w - boyGenis, y, boyGenis, 24), R.Soluk, TextFormatFlags.NoPadding | TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
        }
        int sinir = x + w - boyGenis - 8;
        int ak = x;
        // İçerik listesi boşsa yerine pack'in ne olduğu yazılır.
        string[] kategoriler = O.Icerik.Length > 0
            ? O.Icerik
            : new[] { O.Yerel ? "Senin pack'in" : "FiveM ayarları" };
        for (int i = 0; i < kategoriler.Length; i++)
        {
            string k = kategoriler[i];
            int gen = TextRenderer.MeasureText(k, R.Y(8.5f, true)).Width + 16;
            string artik = "+" + (kategoriler.Length - i);
            int artikGen = TextRenderer.MeasureText(artik, R.Y(8.5f, true)).Width + 14;
            // Unless this is the last chip, it must also leave room for a "+N" chip. The first
            // chip that does not fit is replaced by "+N", counting itself and everything after it:
            // with 5 categories of which 3 fit, it shows "+2".
            if (ak + gen > sinir - (i < kategoriler.Length - 1 ? artikGen + 6 : 0))
            {
                if (ak + artikGen <= sinir)
                {
                    Rectangle ar = new Rectangle(ak, y + 1, artikGen, 22);
                    R.Kutu(g, ar, 11, R.Saydam(R.Soluk, 30), null);
                    R.Yaz(g, artik, R.Y(8.5f, true), ar, R.Ikincil, TextFormatFlags.NoPadding | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }
                break;
            }
            // Sound uses the main accent, minimap and sky use the second accent, and all other
            // categories use the secondary colour.
            Color c = k == "Ses" ? R.Vurgu : (k == "Minimap" || k == "Gökyüzü") ? R.Vurgu2 : R.Ikincil;
            Rectangle r = new Rectangle(ak, y + 1, gen, 22);
            R.Kutu(g, r, 11, R.Saydam(c, 26), R.Saydam(c, 70));
            R.Yaz(g, k, R.Y(8.5f, true), r, c, TextFormatFlags.NoPadding | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            ak += gen + 6;
        }
    }

    /// <summary>
    /// Builds a list of labelled chips and draws them in one row. hepsi (wide layout) allows more
    /// content and tag chips than compact cards.
    /// </summary>
    private void Etiketler(Graphics g, int x, int y, bool hepsi)
    {
        List<KeyValuePair<string, Color>> k = new List<KeyValuePair<string, Color>>();
        if (O.Pack)
        {
            // The size chip uses whole megabytes with a minimum of 1, so a Boy of 0 still shows "1
            // MB".
            k.Add(new KeyValuePair<string, Color>(Math.Max(1, O.Boy / 1048576) + " MB", R.Ikincil));
            foreach (string icerik in O.Icerik.Take(hepsi ? 6 : 2))
            {
                k.Add(new KeyValuePair<string, Color>(icerik, icerik == "Ses" ? R.Vurgu : R.Ikincil));
            }
            if (O.Mods)
            {
                k.Add(new KeyValuePair<string, Color>("Pure sunucularda kısmen", R.Sari));
            }
            if (O.Kisisel)
            {
                k.Add(new KeyValuePair<string, Color>("Kişisel", R.Ikincil));
            }
            if (O.Yerel)
            {
                // Status chips are inserted at the front so they stay visible when the row
                // overflows.
                k.Insert(0, new KeyValuePair<string, Color>("Yerel", R.Vurgu));
            }
            else if (!Veri.Acik(O.Id) && PackMotoru.Kayitli(O.Id))
            {
                k.Insert(0, new KeyValuePair<string, Color>("Bilgisayarında kayıtlı", R.Yesil));
            }
        }
        else if (O.Discord)
        {
            if (O.Id.StartsWith("dcx:"))
            {
                k.Add(new KeyValuePair<string, Color>("QuaraNix'e özel", R.Vurgu));
            }
            // "dcx:" items already get the "QuaraNix'e özel" chip, so their "QuaraNix" tag is
            // skipped.
            foreach (string t in O.Etiketler.Where(t => !O.Id.StartsWith("dcx:") || t != "QuaraNix").Take(hepsi ? 4 : 2))
            {
                k.Add(new KeyValuePair<string, Color>(t, R.Ikincil));
            }
            if (O.Tur == "css" && O.Id.StartsWith("dct:"))
            {
                k.Add(new KeyValuePair<string, Color>("Bilgisayarındaki tema", R.Ikincil));
            }

            if (O.Tur == "css")
            {
                string klasor = VencordY.TemaKlasoru;
                // For "dcs:" ids, the text after the four-character prefix names a site theme
                // file; other themes use their own file name, or an empty one.
                string dosya = O.Id.StartsWith("dcs:")
                    ? VencordY.SiteTemaDosyasi(O.Id.Substring(4))
                    : O.Dosya ?? "";
                TemaSaglik.Durum saglik = TemaSaglik.Al(System.IO.Path.Combine(klasor, dosya));
                // Missing referenced files put a red chip first. In the wide layout up to three of
                // them are listed, with absolute URLs shortened to host plus path.
                if (saglik != null && saglik.Kayip.Count > 0)
                {
                    k.Insert(0, new KeyValuePair<string, Color>("Bozuk: " + saglik.Kayip.Count + " dosyası artık yok", R.Kirmizi));
                    if (hepsi)
                    {
                        foreach (string kayip in saglik.Kayip.Take(3))
                        {
                            Uri u;
                            k.Add(new KeyValuePair<string, Color>("Yok: " + (Uri.TryCreate(kayip, UriKind.Absolute, out u) ? u.Host + u.AbsolutePath : kayip), R.Kirmizi));
                        }
                    }
                }
                else if (saglik != null && saglik.Onarilan > 0)
                {
                    k.Insert(0, new KeyValuePair<string, Color>("Bozuk adresler onarıldı", R.Yesil));
                }
            }
        }
        if (O.Tur == "css" && !O.Discord)
        {
            k.Add(new KeyValuePair<string, Color>("CSS tema", R.Ikincil));
        }
        else if (O.Tur == "js")
        {
            k.Add(new KeyValuePair<string, Color>("JavaScript tema", R.Ikincil));
        }
        foreach (string gr in O.Gerektirir)
        {
            KatalogOge gerek = Veri.Bul(gr);
            k.Add(new KeyValuePair<string, Color>("Gerekir: " + (gerek != null ? gerek.Ad : gr), R.Ikincil));
        }
        if (hepsi && !O.Discord && !O.Pack)
        {
            k.Add(new KeyValuePair<string, Color>("QuaraNix", R.Vurgu));
        }
        foreach (KeyValuePair<string, Color> e in k)
        {
            int gen = TextRenderer.MeasureText(e.Key, R.Y(9)).Width + 16;
            // Drawing stops at the first chip that would pass Width-P, so later chips are dropped
            // even if they are shorter.
            if (x + gen > Width - P)
            {
                return;
            }
            Rectangle r = new Rectangle(x, y, gen, 24);
            R.Kutu(g, r, 12, R.Saydam(e.Value, 26), R.Saydam(e.Value, 70));
            R.Yaz(g, e.Key, R.Y(9), r, e.Value, TextFormatFlags.NoPadding | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            x += gen + 6;
        }
    }

    private void Onizleme(Graphics g, RectangleF a)
    {
        // A pack with media draws media; any other item uses its image if there is one, otherwise
        // a generated placeholder.
        if (O.Pack && O.Medya.Count > 0)
        {
            MedyaCiz(g, a);
            return;
        }

        Image resim = Veri.Resim(O);
        if (resim != null)
        {
            R.Kapla(g, resim, a);
            Golge(g, a);
            return;
        }

        // Missing item colours fall back to theme colours, so the placeholder works with zero to
        // three colours.
        Color ilk = O.Renkler.Length > 0 ? O.Renkler[0] : R.Kart;
        Color ikinci = O.Renkler.Length > 1 ? O.Renkler[1] : R.Vurgu;
        Color ucuncu = O.Renkler.Length > 2 ? O.Renkler[2] : R.Ikincil;
        using (LinearGradientBrush fircaArka = new LinearGradientBrush(a, R.Karistir(ilk, ikinci, 0.25f), R.Karistir(ilk, Color.Black, 0.35f), 60f))
        {
            g.FillRectangle(fircaArka, a);
        }
        Leke(g, new RectangleF(a.Right - a.Width * 0.55f, a.Y - a.Height * 0.3f, a.Width * 0.70f, a.Height * 1.1f), ikinci, 120);
        Leke(g, new RectangleF(a.X - a.Width * 0.2f, a.Bottom - a.Height * 0.6f, a.Width * 0.6f, a.Height * 0.9f), ucuncu, 80);

        // The mock layout is designed for a 140px-tall preview and scaled from there: a 70px
        // preview gives a factor of 0.5.
        float olcek = a.Height / 140f;
        Color blok = R.Saydam(R.Karistir(ilk, Color.Black, 0.2f), 190);
        // JavaScript items show a sidebar with four lines (the first highlighted) next to a 2x2
        // grid; all others show a header bar, a left panel, a block and a button.
        if (O.Tur == "js")
        {
            R.Kutu(g, new RectangleF(a.X + 10 * olcek, a.Y + 10 * olcek, 46 * olcek, a.Height - 20 * olcek), 6 * olcek, blok, null);
            for (int i = 0; i < 4; i++)
            {
                R.Kutu(g, new RectangleF(a.X + 16 * olcek, a.Y + (22 + i * 16) * olcek, 34 * olcek, 8 * olcek), 3 * olcek, R.Saydam(i == 0 ? ikinci : Color.White, i == 0 ? 220 : 60), null);
            }
            float refX = a.X + 66 * olcek;
            float genis = (a.Right - refX - 10 * olcek - 8 * olcek) / 2f;
            float yuks = (a.Height - 20 * olcek - 8 * olcek) / 2f;
            for (int i = 0; i < 4; i++)
            {
                R.Kutu(g, new RectangleF(refX + (i % 2) * (genis + 8 * olcek), a.Y + 10 * olcek + (i / 2) * (yuks + 8 * olcek), genis, yuks), 6 * olcek, blok, R.Saydam(ikinci, 60));
            }
        }
        else
        {
            R.Kutu(g, new RectangleF(a.X + 12 * olcek, a.Y + 12 * olcek, a.Width - 24 * olcek, 14 * olcek), 4 * olcek, blok, null);
            R.Kutu(g, new RectangleF(a.X + 12 * olcek, a.Y + 34 * olcek, a.Width * 0.45f, a.Height - 46 * olcek), 6 * olcek, blok, R.Saydam(ikinci, 70));
            R.Kutu(g, new RectangleF(a.X + 20 * olcek + a.Width * 0.45f, a.Y + 34 * olcek, a.Width * 0.55f - 32 * olcek, 40 * olcek), 6 * olcek, blok, null);
            R.Kutu(g, new RectangleF(a.X + 20 * olcek + a.Width * 0.45f, a.Y + 82 * olcek, 60 * olcek, 14 * olcek), 7 * olcek, R.Saydam(ikinci, 230), null);
        }
    }

    private void MedyaCiz(Graphics g, RectangleF a)
    {
        // Falls back to the cover when nothing is playing, so idle cards still show the pack's
        // image.
        PackMedya m = Oynayan ?? O.Kapak;
        Image resim = null;
        Rectangle kare = Rectangle.Empty;
        // Video frames are taken from the large cached sheet only while in the window or hovered;
        // the current frame rectangle comes from kareNo.
        if (m != null && m.VideoMu && (Pencerede || uzerinde))
        {
            resim = MedyaOnbellek.Buyuk(m.Adres, m.Sha, this);
            if (resim != null)
            {
                kare = m.KareAlani(kareNo);
            }
        }
        // Video oynamıyorsa durağan resim gösterilir.
        if (resim == null && m != null)
        {
            // Still images use the large version in the window and the small one on cards.
            resim = Pencerede
                ? MedyaOnbellek.Buyuk(m.ResimAdres, m.ResimSha, this)
                : MedyaOnbellek.Kucuk(m.ResimAdres, m.ResimSha, this);
            if (resim != null)
            {
                // Ayrı kapak yoksa videonun ilk karesi gösterilir.
                kare = m.VideoMu && m.KapakAdres == ""
                    ? m.KareAlani(0)
                    : new Rectangle(0, 0, resim.Width, resim.Height);
            }
        }
        if (resim != null)
        {
            MedyaOnbellek.Ciz(g, resim, kare, a);
        }
        else
        {
            // When the cache has no image yet, a dark fill with an icon is drawn instead.
            using (SolidBrush fircaGri = new SolidBrush(R.Karistir(R.Kart, Color.Black, 0.35f)))
            {
                g.FillRectangle(fircaGri, a);
            }
            R.Yaz(g, "\uEB9F", R.Ikon(20), Rectangle.Round(a), R.Soluk, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
        Golge(g, a);

        // The play badge always appears on cards that have a video; in the window it is hidden
        // only while a video frame is actually playing.
        if (O.Video != null && (!Pencerede || m == null || !m.VideoMu || resim == null || oynat == null || !oynat.Enabled))
        {
            RectangleF d = new RectangleF(a.X + 10, a.Y + 10, 30, 30);
            using (SolidBrush fircaDaire = new SolidBrush(Color.FromArgb(150, 0, 0, 0)))
            {
                g.FillEllipse(fircaDaire, d);
            }
            R.Yaz(g, "\uE768", R.Ikon(11), Rectangle.Round(d), Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        // The arrows are cleared each paint so OnMouseClick only finds them when they were drawn.
        solOk = Rectangle.Empty;
        sagOk = Rectangle.Empty;
        if (Pencerede && O.Medya.Count > 1)
        {
            int d = 38;
            int dy = (int)(a.Y + a.Height / 2 - d / 2);
            solOk = new Rectangle((int)a.X + 12, dy, d, d);
            sagOk = new Rectangle((int)a.Right - 12 - d, dy, d, d);
            foreach (Rectangle r in new[] { solOk, sagOk })
            {
                using (SolidBrush fircaOklar = new SolidBrush(Color.FromArgb(160, 0, 0, 0))) { g.FillEllipse(fircaOklar, r); }
                R.Yaz(g, r == solOk ? "\uE76B" : "\uE76C", R.Ikon(12), r, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
            // The position counter is 1-based, for example "2 / 5".
            string konum = (medyaNo + 1) + " / " + O.Medya.Count;
            int kw = TextRenderer.MeasureText(konum, R.Y(9, true)).Width + 16;
            RectangleF kr = new RectangleF(a.Right - kw - 12, a.Bottom - 34, kw, 24);
            R.Kutu(g, kr, 12, Color.FromArgb(160, 0, 0, 0), null);
            R.Yaz(g, konum, R.Y(9, true), Rectangle.Round(kr), Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }

    /// <summary>
    /// Fills an ellipse with a radial fade from alpha a at the centre to fully clear at the edge.
    /// </summary>
    private static void Leke(Graphics g, RectangleF r, Color c, int a)
    {
        using (GraphicsPath yol = new GraphicsPath())
        {
            yol.AddEllipse(r);
            using (PathGradientBrush flk = new PathGradientBrush(yol))
            {
                flk.CenterColor = R.Saydam(c, a);
                flk.SurroundColors = new[] { R.Saydam(c, 0) };
                g.FillPath(flk, yol);
            }
        }
    }

    /// <summary>
    /// Darkens the bottom 40px of the preview, from clear to alpha 90, so the shade is strongest at
    /// the bottom edge.
    /// </summary>
    private static void Golge(Graphics g, RectangleF a)
    {
        RectangleF r = new RectangleF(a.X, a.Bottom - 40, a.Width, 41);
        using (LinearGradientBrush f = new LinearGradientBrush(r, Color.FromArgb(0, 0, 0, 0), Color.FromArgb(90, 0, 0, 0), 90f))
        {
            g.FillRectangle(f, a.X, a.Bottom - 40, a.Width, 40);
        }
    }
}
