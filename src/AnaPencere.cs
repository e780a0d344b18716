/*
 * Main window of a WinForms app: a left menu, a top bar and a scrolling body, with a login curtain
 * laid over them when there is no valid sign-in. Navigation goes through Goster, which disposes
 * the current Sayfa, builds a fresh one for the page key in anahtar, and lays it out with
 * Yerlestir. Slow work runs on ThreadPool threads and comes back through BeginInvoke. Long user
 * actions go through Arkada, which disables the window and rebuilds the page when done. A 2-second
 * timer drives Denetle, whose tik counter spaces out periodic checks. The constructor loads the
 * account, catalog and settings before the first Goster("ana"), then starts the timer and a site
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

/// <summary>Ana pencere: aç/kapat, hesap, tema, app sayfaları.</summary>
class AnaPencere : Form
{
    private const bool TestDerlemesi = false;

    /// <summary>
    /// Login curtain docked over all other controls. It is visible whenever there is no valid
    /// sign-in. PerdeGoster shows it with a message, and PerdeGiris hides it after a successful
    /// login.
    /// </summary>
    private GirisPerdesi perde;

    /// <summary>Bulut yedeği hazırlanırken arka arkaya isteği engellemek için.</summary>
    private int yedekleniyor;

    /// <summary>
    /// Page currently hosted in govde. Goster disposes it and creates a new one on every
    /// navigation, so any child control captured before a Goster call is dead afterwards.
    /// </summary>
    private Sayfa sayfa;
    private readonly YanMenu menu = new YanMenu();
    private readonly UstCubuk ust = new UstCubuk();
    /// <summary>
    /// Scrolling host for sayfa. Its Padding gives the page margins; Yerlestir subtracts them when
    /// it computes the page width and the scroll size.
    /// </summary>
    private readonly KaydirPanel govde = new KaydirPanel();
    /// <summary>
    /// Key of the page on screen, e.g. "fivem/packs" or "discord/library". Many background
    /// callbacks compare against it before rebuilding, so a callback that arrives after the user
    /// has moved to another page does nothing visible.
    /// </summary>
    private string anahtar = "ana";

    /// <summary>
    /// Set by DegisiklikSonrasi when the reload-relevant selections change while the helper process
    /// runs. Cleared by the reload button, or by Denetle when it finds the helper closed.
    /// YenidenDurumu shows the top-bar reload button from this flag.
    /// </summary>
    private bool yenilemeBekliyor;
    /// <summary>
    /// Every tick calls Denetle, whose tik counter counts passes. With 2000 ms ticks, tik % 15
    /// comes round about every 30 s, % 150 about every 5 min and % 900 about every 30 min. The
    /// spacing stretches when a pass is still running and a tick is skipped.
    /// </summary>
    private readonly System.Windows.Forms.Timer zamanlayici = new System.Windows.Forms.Timer { Interval = 2000 };
    /// <summary>
    /// 0/1 guard used with Interlocked.Exchange so only one Denetle pass runs at a time. The
    /// UI-thread part of the pass resets it.
    /// </summary>
    private int denetleniyor;
    /// <summary>
    /// Count of finished Denetle passes. The worker reads it to pick which periodic checks to run;
    /// the UI thread increments it at the end of each pass.
    /// </summary>
    private int tik;

    /// <summary>
    /// Start time of the last SiteyiYenile. Goster compares against it to refresh at most once a
    /// minute on page changes.
    /// </summary>
    private DateTime sonSite = DateTime.MinValue;
    /// <summary>
    /// 0/1 guard so only one site refresh is in flight. It is cleared on the UI thread when the
    /// result arrives, or in the catch when BeginInvoke fails.
    /// </summary>
    private int siteYenileniyor;
    /// <summary>
    /// Summary text from the last cloud restore. Arkada shows it as the success text when the
    /// caller passes null for basariMetin, as BuluttanGeriYukle does.
    /// </summary>
    private string sonGeriYukleme;
    /// <summary>
    /// Current extra downward offset, in pixels, of the page during the entry slide. Yerlestir adds
    /// it to the page top; the animation in Goster moves it from 14 to 0.
    /// </summary>
    private int girisKaydir;
    /// <summary>
    /// A single animation object, created lazily and reused for every page's entry slide. Its
    /// callback always works on whichever sayfa is current.
    /// </summary>
    private Gecis sayfaGiris;
    /// <summary>
    /// Makes the automatic invite opening for a gated creator happen once per window lifetime, not
    /// on every rebuild of the pack page.
    /// </summary>
    private bool yapimciYonlendirildi;
    /// <summary>
    /// Selected tab on the pack page. It starts empty, which PackSayfasi replaces with the first
    /// tab.
    /// </summary>
    private string packSekme = "";
    /// <summary>
    /// True while TaramaSonucuGoster is handling a pack conflict, so that Denetle does not start
    /// another PackMotoru.Tara during the prompt.
    /// </summary>
    private bool packSorusuAcik;

    /// <summary>
    /// Continuation token from the library search. Null means there are no more pages; an empty
    /// token from the server is stored as null.
    /// </summary>
    private string kutDevam;
    /// <summary>
    /// Selected tag of the background library. KutAyarOku may replace it with the saved value.
    /// </summary>
    private string kutEtiket = "livewallpaper";
    private string kutKelime = "";
    /// <summary>
    /// Error text from the last library search. SonucBlogu shows it with a retry banner.
    /// </summary>
    private string kutHata;
    private string kutKelimeYazi = "";
    /// <summary>
    /// KutAnahtar of the result set now in kutVideolar. When it differs from the current
    /// KutAnahtar, the shown results are stale and a new search is due.
    /// </summary>
    private string kutSorgu;
    /// <summary>
    /// Whether the server-side filter is on. It is sent as "suz=0" only when off, and persisted by
    /// KutAyarYaz.
    /// </summary>
    private bool kutSuz = true;
    /// <summary>
    /// Stays null until KutAyarOku runs once, then holds the tag buttons in display order.
    /// </summary>
    private List<string> kutEtiketler;
    /// <summary>
    /// Volatile because it is read by worker-side code paths and set on the UI thread. It blocks
    /// overlapping searches.
    /// </summary>
    private volatile bool kutYukleniyor;
    /// <summary>
    /// Accumulated search results. Each entry is a JSON object read with Veri.S for "id", "baslik"
    /// and "sure". A fresh search clears it; "more" pages append to it.
    /// </summary>
    private List<Dictionary<string, object>> kutVideolar = new List<Dictionary<string, object>>();
    /// <summary>
    /// Yuva holders let the results, the suggestions and the downloads be swapped in place with
    /// Koy, without rebuilding the whole page. They are recreated on each library page build.
    /// </summary>
    private Yuva kutSonucYuva;
    private Yuva kutOneriYuva;
    private Yuva kutIndirilenYuva;
    /// <summary>İnen videoların yüzdesini listede güncel tutmak için.</summary>
    private System.Windows.Forms.Timer kutIndirSaat;
    /// <summary>
    /// Ids of videos already downloaded, refreshed from YtIndirici.Liste. Used to mark tiles and to
    /// pick local playback over streaming.
    /// </summary>
    private HashSet<string> kutIndirilenler = new HashSet<string>();
    /// <summary>
    /// Whether the tag entry box is open. kutEtiketOdak asks for it to be focused once, after the
    /// next build.
    /// </summary>
    private bool kutEtiketGir;
    private bool kutEtiketOdak;
    private string kutEtiketYazi = "";
    /// <summary>
    /// Cleaned text for which kutOneriler were fetched. A mismatch with the current text means the
    /// suggestions belong to older input.
    /// </summary>
    private string kutOneriSorgu;
    private string[] kutOneriler = new string[0];
    private volatile bool kutOneriYukleniyor;
    /// <summary>
    /// Lazily drawn, shared across windows and never disposed.
    /// </summary>
    private static Image gokkusagiResmi;
    private string temaSekme = "quaranix";
    /// <summary>
    /// Non-null only while the theme editor panel is open over the body.
    /// </summary>
    private TemaDuzenleyici duzenleyici;
    private string duzenleTema = "kendi";
    /// <summary>
    /// Window state before the editor maximised the window, so closing the editor can restore it.
    /// </summary>
    private FormWindowState duzenleyiciOncesi;
    /// <summary>
    /// Makes the restart-for-update question appear at most once per session.
    /// </summary>
    private bool guncellemeSoruldu;
    /// <summary>
    /// Last snapshot of YenilemeDurumu. DegisiklikSonrasi compares against it to detect changes
    /// that need a helper reload.
    /// </summary>
    private string sonYenilemeDurumu;

    /// <summary>
    /// Starting tag list, used when no saved library settings exist or they cannot be read.
    /// </summary>
    private static readonly string[] KutVarsayilan = { "livewallpaper", "wallpaperanimado", "animewallpaper", "wallpaperengine", "4kwallpaper", "aesthetic", "lofi", "cyberpunk", "amoled", "synthwave" };
    /// <summary>
    /// Serialises creating the cover cache folder and writing files, since KapakResmi runs from
    /// several threads.
    /// </summary>
    private static readonly object kapakKilit = new object();

    /// <summary>
    /// Native DWM call. It returns an HRESULT, 0 on success, which OnHandleCreated uses to choose a
    /// fallback attribute.
    /// </summary>
    [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
    private static extern int DwmSetWindowAttribute(IntPtr h, int a, ref int v, int boy);

    /// <summary>
    /// Builds the layout, wires events, loads the account and data, then shows the home page.
    /// Hesap.Yukle must run before any Hesap.Girisli check. The catalog and settings loads come
    /// before Goster("ana"), so the first page has data. The timer starts only after that.
    /// </summary>
    public AnaPencere()
    {
        Text = "QuaraNix";
        try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
        ShowIcon = false;
        BackColor = R.Zemin;
        ForeColor = R.Metin;
        Font = R.Y(10.0f);
        StartPosition = FormStartPosition.CenterScreen;
        // Default client size; MinimumSize below keeps the body wide enough for Yerlestir, which
        // skips layout under 200 px of usable width.
        ClientSize = new Size(1180, 760);
        MinimumSize = new Size(940, 600);
        DoubleBuffered = true;

        menu.Dock = DockStyle.Left;
        menu.Width = 248;
        ust.Dock = DockStyle.Top;
        ust.Height = 96;
        govde.Dock = DockStyle.Fill;
        govde.BackColor = R.Zemin;
        // These margins are the only horizontal space Yerlestir removes from the body width.
        govde.Padding = new Padding(36, 22, 36, 36);

        var icerik = new Panel { Dock = DockStyle.Fill, BackColor = R.Zemin };
        // WinForms docks controls in reverse order of the Controls collection. Adding the Fill
        // body before the Top bar makes the bar take its strip first, and the same holds for the
        // menu versus the content panel.
        icerik.Controls.Add(govde);
        icerik.Controls.Add(ust);
        Controls.Add(icerik);
        Controls.Add(menu);

        // Menu selections go straight to Goster with the chosen key.
        menu.Secildi += a => Goster(a);
        govde.Resize += (s, _) => Yerlestir();
        // The theme change event may arrive off the UI thread, so it is marshalled. The catch
        // covers BeginInvoke throwing when the window handle does not exist yet or is gone.
        TemaSaglik.Degisti += () => { try { BeginInvoke(new Action(() => { foreach (Control c in sayfa.Controls) c.Invalidate(true); })); } catch { } };
        ust.DiscordYeniden.Click += (s, _) => DiscordYenidenBaslat();

        Hesap.Yukle();
        Guncelleyici.Temizle();
        // The curtain is added last and brought to the front so it covers the menu and content.
        // Its login button runs PerdeGiris.
        perde = new GirisPerdesi { Dock = DockStyle.Fill, GirisYap = PerdeGiris };
        Controls.Add(perde);
        perde.BringToFront();
        perde.Visible = !Hesap.Girisli;
        // An expired login shows the curtain with an explanation even though a token is stored.
        if (Hesap.GirisEskidi)
        {
            perde.Visible = true;
            perde.Mesaj = "Güvenliğin için QuaraNix 3 günde bir Discord girişini yeniler. Devam etmek için tekrar giriş yap.";
        }
        // A stored token is checked in the background; only a 401 brings the curtain back.
        if (Hesap.Girisli) OturumuDogrula();
        if (ImlecAyar.Oku().Acik && Hesap.Girisli) ImlecPenceresi.Baslat();
        if (Hesap.Girisli) GorevCubugu.Baslat();
        if (Hesap.Girisli) { try { DuvarMotoru.Denetle(); } catch { } }
        // The KayitAyar setting is switched off and saved on every start, so it never stays on
        // across launches.
        try { KayitAyar k = KayitAyar.Oku(); if (k.Acik) { k.Acik = false; k.Yaz(); } } catch { }
        TamYedek.IlkYedek();
        if (Hesap.Girisli && Deneysel.Acik) OBSMotoru.Baslat();
        DiscordEtkinlik.Baslat();
        GuncellemeBildirici.Baslat();
        // Sends "/yenile" to the helper. On success the pending-reload flag is cleared at once;
        // otherwise the user is told the change will appear on the next launch.
        ust.Yeniden.Click += (s, _) =>
        {
            if (Yardimci.Gonder("/yenile")) { yenilemeBekliyor = false; YenidenDurumu(); }
            else MessageBox.Show(this, "QuaranixF şu an açık değil; değişiklikler FiveM'i QuaranixF ile bir sonraki açışında görünür.", "QuaraNix",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        };
        zamanlayici.Tick += (s, _) => Denetle();
        // Drag and drop is wired only when the pack engine is on. The binding is recursive and
        // also covers controls added later.
        if (PackMotoru.Acik) SurukleBirakBagla(this);
        Veri.KatalogYukle();
        Veri.AyarYenile();
        Veri.UyumYukle();
        // The first page is built after the catalog, settings and compatibility data are loaded;
        // the site refresh that follows may rebuild it if data changed.
        Goster("ana");
        zamanlayici.Start();
        SiteyiYenile();
    }

    /// <summary>Site listelerini arka planda yeniler.</summary>
    private void SiteyiYenile()
    {
        // Interlocked.Exchange returns the previous value, so a result of 1 means a refresh is
        // already running and this call returns at once.
        if (Interlocked.Exchange(ref siteYenileniyor, 1) == 1) return;
        sonSite = DateTime.Now;
        ThreadPool.QueueUserWorkItem(_ =>
        {
            string hata;
            // Runs on a pool thread. It reports whether the catalog data changed and hands back an
            // error text, or null.
            var degisti = Veri.SitedenYenile(out hata);
            try
            {
                BeginInvoke(new Action(() =>
                {
                    // The guard is cleared before anything else on the UI thread, so a Goster
                    // below that wants another refresh is not blocked.
                    siteYenileniyor = 0;
                    /* Oturum sona ermiş ya da hesap erken erişim listesinden çıkmış: perdeyi göster. */
                    if (hata != null && hata.Contains("(401)") && !perde.Visible)
                    {
                        Hesap.Dogrula();
                        if (!Hesap.Girisli)
                            PerdeGoster("Oturumun sona erdi ya da hesabın erken erişim listesinde değil. Tekrar giriş yap.");
                    }
                    // Compared before overwriting, so a change in error state alone, such as going
                    // from failure to success, rebuilds the page and removes or adds the warning
                    // banner.
                    var hataDegisti = Veri.SiteHatasi != hata;
                    Veri.SiteHatasi = hata;
                    if (degisti)
                    {
                        // Changed data is reloaded and the reload snapshot is retaken, so the new
                        // state is not later mistaken for a user change by DegisiklikSonrasi.
                        Veri.KatalogYukle();
                        sonYenilemeDurumu = YenilemeDurumu();
                        menu.Invalidate();
                    }
                    // Rebuilding the current key redraws whatever page is open with the new data
                    // or error state.
                    if (degisti || hataDegisti) Goster(anahtar);
                }));
            }
            catch { siteYenileniyor = 0; }
        });
    }

    /// <summary>Pencere çubuğunu koyu yapar, köşeleri yuvarlar ve başlık rengini zemine uydurur.</summary>
    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        // A value of 1 switches the dark-mode attribute on.
        int r = 1;
        /* Koyu mod özniteliği yeni Windows'ta 20, eski sürümlerde 19. */
        try { if (DwmSetWindowAttribute(Handle, 20, ref r, 4) != 0) DwmSetWindowAttribute(Handle, 19, ref r, 4); } catch { }
        // Both DWM calls ignore errors and exceptions, so the window still opens where an
        // attribute is not supported.
        int renk = 0x150F0C;
        try { DwmSetWindowAttribute(Handle, 35, ref renk, 4); }
        catch { }
    }

    /// <summary>
    /// Rebuilds the page for key k. With yerindeKal, a rebuild of the same page keeps the scroll
    /// position and skips the entry slide; that is how in-place updates avoid jumping to the top.
    /// Every call disposes the old page and its child controls.
    /// </summary>
    private void Goster(string k, bool yerindeKal = false)
    {
        // Navigating anywhere but the themes page while the editor is open tears the editor down,
        // the same way DuzenleyiciKapat does.
        if (duzenleyici != null && k != "discord/themes")
        {
            var eski = duzenleyici;
            duzenleyici = null;
            try { eski.Parent.Controls.Remove(eski); eski.Dispose(); } catch { }
            ust.Visible = true;
            // The window goes back to Normal only if it was not maximised before the editor
            // started.
            if (duzenleyiciOncesi != FormWindowState.Maximized) WindowState = FormWindowState.Normal;
        }
        /* Son yenilemeden bu yana bir dakika geçtiyse sayfa değişirken listeyi tazele. */
        if (k != anahtar && (DateTime.Now - sonSite).TotalSeconds > 60)
            SiteyiYenile();
        // In-place mode needs the same key and an existing page; a first build or a different key
        // always gets the slide.
        bool yerindeKalacak = yerindeKal && k == anahtar && sayfa != null;
        // AutoScrollPosition reads back negative offsets but is set with positive ones, so the
        // value is negated here and assigned back unchanged below.
        int eskiKaydirma = -govde.AutoScrollPosition.Y;
        anahtar = k;
        // Layout is suspended while the old page is removed and the new one filled, so the body
        // does not lay out the half-built page.
        govde.SuspendLayout();
        if (sayfa != null) { govde.Controls.Remove(sayfa); sayfa.Dispose(); }
        sayfa = new Sayfa();
        // Unknown keys, including "ana", fall through to the home page.
        switch (k)
        {
            case "fivem": FiveMSayfasi(); break;
            // With the pack engine off, the pack key shows the main game page instead.
            case "fivem/packs": if (PackMotoru.Acik) PackSayfasi(); else FiveMSayfasi(); break;
            case "fivem/commands": KomutSayfasi(); break;
            case "fivem/plugins": EklentiSayfasi(); break;
            case "fivem/themes": TemaSayfasi(); break;
            case "discord": DiscordSayfasi(); break;
            case "discord/plugins": DiscordEklentiSayfasi(); break;
            case "discord/themes": DiscordTemaSayfasi(); break;
            // These keys set the themes tab and reuse the themes builder, but anahtar stays
            // "discord/fonts" or "discord/custom". Tab clicks then navigate to "discord/themes".
            case "discord/fonts": temaSekme = "fontlar"; DiscordTemaSayfasi(); break;
            case "discord/custom": temaSekme = "kendi"; DiscordTemaSayfasi(); break;
            case "discord/library": ArkaPlanKutuphanesi(); break;
            case "windows/library": ArkaPlanKutuphanesi(); break;
            case "windows": WindowsSayfasi(); break;
            case "windows/cursor": ImlecSayfasi(); break;
            case "windows/taskbar": GorevCubuguSayfasi(); break;
            case "obs": OBSSayfasi(); break;
            default: AnaSayfa(); break;
        }
        // Scrolling is reset before the new page is added, so Yerlestir computes the page top from
        // a zero offset.
        govde.AutoScrollPosition = new Point();
        govde.Controls.Add(sayfa);
        govde.ResumeLayout();
        if (yerindeKalacak)
        {
            /* İçerik aynı yerde kalır; giriş kaydırması yapılmaz. */
            girisKaydir = 0;
            // A running slide is jumped to its end, so girisKaydir stays 0 and the page does not
            // move.
            if (sayfaGiris != null) sayfaGiris.Hemen(1f);
            Yerlestir();
            govde.AutoScrollPosition = new Point(0, eskiKaydirma);
            ust.Invalidate();
        }
        else
        {
            // The page is laid out 14 px lower and then slides up into place.
            girisKaydir = 14;
            Yerlestir();
            if (sayfaGiris == null)
                sayfaGiris = new Gecis(null, 0f, () =>
                {
                    // The callback can fire after the page was replaced or disposed; it then does
                    // nothing.
                    if (sayfa == null || sayfa.IsDisposed) return;
                    // The remaining offset is 14 × (1 − eased progress), rounded. At progress 0 it
                    // is 14 and at 1 it is 0. If Yumusak returns 0.5, the remaining offset is 7
                    // and the page moves up by the difference from the previous value.
                    int kalan = (int)Math.Round(14f * (1f - Animasyon.Yumusak(sayfaGiris.Deger)));
                    if (kalan == girisKaydir) return;
                    sayfa.Top += kalan - girisKaydir;
                    girisKaydir = kalan;
                }) { Sure = .24f };
            // Hemen(0) resets the shared animation to the start before Git(1) runs it again for
            // the new page.
            sayfaGiris.Hemen(0f);
            sayfaGiris.Git(1f);
            ust.Giris();
            ust.Invalidate();
        }
    }

    /// <summary>
    /// Sizes the page to the body width and updates the scroll range. Callers use it after any
    /// change that alters page height: filtering, Yuva swaps, resizing.
    /// </summary>
    private void Yerlestir()
    {
        if (sayfa == null) return;
        int w = govde.ClientSize.Width - govde.Padding.Horizontal;
        // Below 200 px of usable width, as while the window is being minimised, layout is skipped
        // so blocks are not squeezed.
        if (w < 200) return;
        Point kaydirma = govde.AutoScrollPosition;
        // Sayfa.Yerlestir lays out the children for the width and returns the total height.
        int h = sayfa.Yerlestir(w);
        // The top adds the current scroll offset, which is zero or negative, and the entry-slide
        // offset.
        sayfa.SetBounds(govde.Padding.Left, govde.Padding.Top + kaydirma.Y + girisKaydir, w, h);
        // The minimum scroll size is the page height plus vertical padding, so the last block
        // keeps its bottom margin when scrolled to the end.
        govde.AutoScrollMinSize = new Size(0, h + govde.Padding.Vertical);
        /* Kaydırma çubuğu görününce genişlik daralır; yerleşimi yeni genişlikle tekrarla. */
        int v = govde.ClientSize.Width - govde.Padding.Horizontal;
        if (v != w && v > 200) { h = sayfa.Yerlestir(v); sayfa.SetBounds(govde.Padding.Left, govde.Padding.Top + kaydirma.Y + girisKaydir, v, h); }
        // Horizontal scrolling is forced off and the X offset reset, since pages are always laid
        // out to the visible width.
        if (govde.HorizontalScroll.Visible || govde.AutoScrollPosition.X != 0)
        { govde.AutoScrollPosition = new Point(0, -govde.AutoScrollPosition.Y); govde.HorizontalScroll.Visible = false; }
        sayfa.Invalidate(true);
    }

    /// <summary>
    /// Adds a block to the page being built; only valid between Goster creating sayfa and the page
    /// builder returning.
    /// </summary>
    private void Ekle(Blok b) => sayfa.Controls.Add(b);

    /// <summary>
    /// Home page: site warning, welcome, account card, app tiles, feedback links, update list and a
    /// notice.
    /// </summary>
    private void AnaSayfa()
    {
        ust.Metin = "Ana Sayfa";
        ust.Alt = "QuaraNix'e hoş geldin";

        SiteUyarisi();
        Ekle(new Karsilama());

        Ekle(new Baslik("Hesap"));
        Ekle(new HesapKarti
        {
            Giris = GirisYap,
            Yedekle = () => BulutaYedekle(true),
            GeriYukle = BuluttanGeriYukle,
            Cikis = () =>
            {
                // The order matters: sign out, repaint the menu, rebuild the page for the
                // signed-out state, then raise the curtain with its message.
                if (!Diyalog.Sor(this, "Çıkış yapılsın mı?", "Bulut yedeğin silinmez; tekrar giriş yapınca geri gelir.", "Çıkış yap", "Vazgeç")) return;
                Hesap.Cikis();
                menu.Invalidate();
                Goster(anahtar);
                PerdeGoster("Çıkış yapıldı. QuaraNix'i kullanmak için tekrar giriş yap.");
            },
        });

        Ekle(new Baslik("Uygulamalar"));
        Ekle(new UygulamaKutulari { Ac = k => menu.Sec(k) });

        Ekle(new Baslik("Bize yaz", "Yazdıkların doğrudan QuaraNix ekibine gider"));
        // Each tuple is key, label, icon string and a function for the subtitle; the key is passed
        // to the feedback window.
        Ekle(new Baglantilar(k => GeriBildirimPenceresi.Ac(this, k),
            Tuple.Create<string, string, string, Func<string>>("hata", "Hata bildir", "\uE783", () => "Bir şey çalışmıyor"),
            Tuple.Create<string, string, string, Func<string>>("bug", "Bug bildir", "\uEBE8", () => "Garip davranış, görüntü bozukluğu"),
            Tuple.Create<string, string, string, Func<string>>("oneri", "Öneri bildir", "\uE82F", () => "Eklenmesini istediğin bir şey"),
            Tuple.Create<string, string, string, Func<string>>("yorum", "Yorum bildir", "\uE8BD", () => "Düşüncelerin, beğendiklerin")));

        Ekle(new Baslik("Güncellemeler"));
        Ekle(new GuncellemeListesi());

        Ekle(new Paragraf("Resmi kaynaklar: anasite.example ve QuaraNix Discord sunucusu. QuaraNix'i başka bir yerden indirdiysen sil ve virüs taraması yap.", R.Soluk));
    }

    /// <summary>
    /// Main game page: helper card, page links, shortcuts, game folder status and a repair banner.
    /// </summary>
    private void FiveMSayfasi()
    {
        ust.Metin = "FiveM";
        ust.Alt = "F8 komutları ve grafik / ses pack'leri";

        SiteUyarisi();
        // The card rebuilds in place, so its own refresh keeps the scroll position.
        Ekle(new QuaranixFKarti { Yenile = () => Goster(anahtar, true) });
        Ekle(new SayfaBaglantilari(k => menu.Sec(k)));
        Ekle(new Baslik("Kısayollar"));
        var kisayollar = new List<Tuple<string, string, string, Func<string>>>
        {
            Tuple.Create<string, string, string, Func<string>>("fivem/commands", "F8 Komutları", "\uE756", () => Veri.Komutlar.Count + " komut"),
        };
        if (PackMotoru.Acik)
            kisayollar.Add(Tuple.Create<string, string, string, Func<string>>("fivem/packs", "Pack'ler", "\uE7B8", () => PackMotoru.KuruluId == null ? Veri.Packler.Count + " pack" : "Bir pack kurulu"));
        Ekle(new Baglantilar(k => menu.Sec(k), kisayollar.ToArray()));

        // The subtitle shows the game folder when it is valid, otherwise "not found" with the path
        // that was tried.
        Ekle(new Baslik("FiveM klasörü", Yol.FiveMGecerli(Yol.FiveMApp) ? Yol.FiveMApp : "Bulunamadı (" + Yol.FiveMApp + ")"));
        // When a valid folder exists, the button becomes secondary and offers to choose another
        // one.
        Ekle(new DugmeSatiri(new Dugme(Yol.FiveMGecerli(Yol.FiveMApp) ? "Başka klasör seç" : "FiveM klasörünü seç", "\uE8B7") { Ikincil = Yol.FiveMGecerli(Yol.FiveMApp) }) { Tik = i => FiveMKlasoruSec() });

        Ekle(new Baslik("Sorun mu var?", "FiveM açılmıyor, siyah ekran ya da hata veriyorsa FiveM'i baştan kur."));
        Ekle(new Bant("FiveM'i onar: kurulu pack kaldırılır, FiveM'in dosyaları silinir ve FiveM kendini baştan indirir. GTA yolun, FiveM ayarların, tuşların ve GTA'nın oyun dosyaları (15 GB'lık game-storage) silinmez; tekrar indirmezsin.", R.Vurgu, "FiveM'i onar", FivemOnar));
    }

    /// <summary>
    /// Confirms, closes the game through Kurulum.FivemKapat and stops there if that returns false,
    /// then runs the repair in the background.
    /// </summary>
    private void FivemOnar()
    {
        if (!Diyalog.Sor(this, "FiveM onarılsın mı?", "Kurulu pack kaldırılacak, FiveM'in kendi dosyaları silinip baştan indirilecek (birkaç dakika sürer, yaklaşık 1 GB).\n\nKalanlar: GTA yolun, FiveM ayarların ve tuşların, favori sunucuların, GTA'nın oyun dosyaları. Sunucu önbelleği silinir; sunuculara ilk girişte dosyalar yeniden iner.",
            "Onar", "Vazgeç", R.Kirmizi)) return;
        if (!Kurulum.FivemKapat(this)) return;
        Arkada(durum => Kurulum.FivemOnar(durum), "FiveM yeniden kuruluyor", "FiveM açıldı ve eksik dosyalarını indiriyor. Bitince normal açılır; ilk açılış biraz uzun sürebilir.");
    }

    /// <summary>
    /// Command catalog grouped by category. Clicking a card copies the command, as the subtitle
    /// tells the user.
    /// </summary>
    private void KomutSayfasi()
    {
        ust.Metin = "FiveM · F8 Komutları";
        ust.Alt = "Karta tıkla, komut kopyalansın; oyunda F8'e basıp yapıştır (Ctrl+V) ve Enter";

        SiteUyarisi();
        // With no commands loaded yet, only a note is shown.
        if (Veri.Komutlar.Count == 0)
        {
            Ekle(new Paragraf("Komut listesi henüz alınamadı; QuaraNix sitesine bağlanınca gelir.", R.Soluk));
            return;
        }
        Ekle(new Paragraf("Tuş atamalarında tuşu değiştirmek istersen yapıştırdıktan sonra komuttaki harfi düzeltmen yeter (ör. keyboard L yerine keyboard K).", R.Ikincil));
        // Each category entry is used as key at index 0, title at 1 and subtitle at 2. Categories
        // with no matching command are skipped.
        foreach (string[] kat in Veri.KomutKategorileri)
        {
            List<FiveMKomut> grup = Veri.Komutlar.Where(k => k.Kategori == kat[0]).ToList();
            if (grup.Count == 0) continue;
            Ekle(new Baslik(kat[1], kat[2]));
            Ekle(new KomutIzgara(grup));
        }
    }

    /// <summary>Site okunamıyorsa durumu söyle; sessizce boş listeye düşme.</summary>
    private void SiteUyarisi()
    {
        if (Veri.SiteHatasi == null) return;
        // With no plugins and no themes at all there is no saved list to fall back on, so the
        // stronger message names the site address; otherwise the saved list is shown.
        Ekle(new Bant(Veri.Eklentiler.Count + Veri.Temalar.Count == 0
            ? "QuaraNix sitesine ulaşılamadı (" + CfSite.Adres + "), eklenti ve tema listesi alınamadı. İnternet bağlantını kontrol et."
            : "QuaraNix sitesine ulaşılamadı; son kaydedilen liste gösteriliyor.",
            R.Sari, "Tekrar dene", () => SiteyiYenile()));
    }

    /// <summary>Eklenti ve tema sayfaları için ortak durum.</summary>
    private void UyariEkle()
    {
        SiteUyarisi();
        if (!Kurulum.Kurulu)
        {
            Ekle(new Bant("QuaranixF kurulu değil. Eklenti ve temaları açmak için önce kur.", R.Sari, "Kur sayfasına git", () => menu.Sec("fivem")));
            return;
        }
        if (Veri.Cekirdek == false)
            Ekle(new Bant("Bu FiveM sürümü QuaraNix'in bu sürümüyle henüz uyumlu değil: QuaranixF şimdilik FiveM'in kendi menüsüyle açılır.", R.Sari));
    }

    /// <summary>
    /// One search box filters every given grid. The filter index is turned into a bool (index 1
    /// means the second filter), and the page is relaid out because grid heights change.
    /// </summary>
    private AramaKutusu AramaEkle(string ipucu, params KutuIzgara[] izgaralar)
    {
        var ara = new AramaKutusu(ipucu);
        ara.Ara = (t, f) => { foreach (var g in izgaralar) g.Suz(t, f == 1); Yerlestir(); };
        Ekle(ara);
        return ara;
    }

    /// <summary>
    /// Every catalog grid gets the same wiring: relayout when its size changes, and
    /// DegisiklikSonrasi after a toggle.
    /// </summary>
    private KutuIzgara Izgara(IEnumerable<KatalogOge> ogeler, bool tema)
        => new KutuIzgara(ogeler, tema) { Yerlesim = Yerlestir, Degisim = () => DegisiklikSonrasi() };

    private void EklentiSayfasi()
    {
        ust.Metin = "FiveM · Eklentiler";
        ust.Alt = "Düğmeyle aç/kapat; ayrıntılar için kutuya tıkla";
        UyariEkle();
        var izgara = Izgara(Veri.Eklentiler, false);
        AramaEkle("FiveM eklentilerinde ara", izgara);
        Ekle(izgara);
    }

    /// <summary>
    /// CSS and layout themes are split by Tur into two grids that share one search box.
    /// </summary>
    private void TemaSayfasi()
    {
        ust.Metin = "FiveM · Temalar";
        ust.Alt = "Aynı anda bir CSS teması açık olabilir; düzen temaları ayrıca açılır";
        UyariEkle();
        var css = Izgara(Veri.Temalar.Where(t => t.Tur == "css"), true);
        var js = Izgara(Veri.Temalar.Where(t => t.Tur == "js"), true);
        AramaEkle("FiveM temalarında ara", css, js);
        Ekle(new Baslik("CSS temaları", "Renkler ve arka plan. Anında uygulanır."));
        Ekle(css);
        Ekle(new Baslik("Düzen temaları", "Menünün yerleşimini değiştirir (JavaScript). Değişince menü yenilenir."));
        Ekle(js);
    }

    /// <summary>
    /// Pack page with one tab per creator from the site, then fixed tabs: local, favourites,
    /// backups, full backup and application. Each tab returns early after adding its own content.
    /// </summary>
    private void PackSayfasi()
    {
        ust.Metin = "FiveM · Pack'ler";
        ust.Alt = "Grafik, efekt ve ses paketleri; aynı anda bir pack kurulu olabilir";

        SiteUyarisi();
        var sekmeler = new List<SekmeSatiri.Sekme>();
        foreach (var y in Veri.Yapimcilar)
            sekmeler.Add(new SekmeSatiri.Sekme { Anahtar = y.Id, Metin = y.Ad, Renk = y.Renk, Resim = Veri.YapimciResim(y.Id, "avatar"), Yuvarlak = true });
        sekmeler.Add(new SekmeSatiri.Sekme { Anahtar = "yerel", Metin = "Yerel pack'ler", Renk = R.Vurgu2, Resim = R.Logo("fivem") });
        sekmeler.Add(new SekmeSatiri.Sekme { Anahtar = "favoriler", Metin = "Favoriler", Renk = R.Hex("#f59e0b"), Simge = "\uE735" });
        sekmeler.Add(new SekmeSatiri.Sekme { Anahtar = "yedekler", Metin = "Yedekler", Renk = R.Hex("#8d97a9"), Simge = "\uE81C" });
        sekmeler.Add(new SekmeSatiri.Sekme { Anahtar = "tamyedek", Metin = "Tam yedek", Renk = R.Hex("#22c55e"), Simge = "\uE8F1" });
        sekmeler.Add(new SekmeSatiri.Sekme { Anahtar = "basvuru", Metin = "Pack başvurusu", Renk = R.Vurgu, Resim = R.Logo("quaranix") });
        // A stale or empty tab key, such as a creator no longer listed, falls back to the first
        // tab.
        if (!sekmeler.Any(x => x.Anahtar == packSekme)) packSekme = sekmeler[0].Anahtar;
        // Clicking the selected tab does nothing; other tabs rebuild the page with the new key.
        Ekle(new SekmeSatiri(sekmeler, packSekme, k => { if (k == packSekme) return; packSekme = k; Goster(anahtar); }));
        // The favourites callback rebuilds only while the favourites tab is on screen. BeginInvoke
        // is used because the change may be raised outside the UI thread's normal flow.
        PackFavori.Degisti = () =>
        {
            if (anahtar == "fivem/packs" && packSekme == "favoriler")
                try { BeginInvoke(new Action(() => Goster(anahtar))); } catch { }
        };

        if (!Yol.FiveMGecerli(Yol.FiveMApp))
            Ekle(new Bant("FiveM bulunamadı (" + Yol.FiveMApp + "). FiveM başka bir klasöre kuruluysa klasörünü seç; pack'ler oraya kurulur.",
                R.Sari, "FiveM klasörünü seç", () => FiveMKlasoruSec()));

        // Packs from the site, as opposed to those added locally.
        var site = Veri.Packler.Where(o => !o.Yerel).ToList();
        if (packSekme == "favoriler")
        {
            // Favourites are taken from all packs, local or not.
            var liste = Veri.Packler.Where(o => PackFavori.Var(o.Id)).ToList();
            if (liste.Count == 0)
            {
                Ekle(new Paragraf("Henüz favori pack yok. Bir pack kartının sağ üstündeki yıldıza bas; burada toplanır.", R.Soluk));
                return;
            }
            var izgara = PackIzgarasi(liste);
            AramaEkle("Favorilerinde ara", izgara).Suzgecler = new[] { "Tümü", "Kurulu" };
            Ekle(izgara);
            return;
        }
        if (packSekme == "yedekler")
        {
            Ekle(new Bant("Bir pack kurarken FiveM'de önceden duran pack (elle kurduğun ya da QuaraNix'in tanımadığı dosyalar) silinmez: birebir kopyası buraya alınır. İstediğinde tek tuşla geri yüklersin; gerekmiyorsa QuaraNix'ten silebilirsin.", R.Vurgu));
            // Only entries flagged as backups appear here; the local tab excludes them.
            var liste = Veri.Packler.Where(o => o.Yedek).ToList();
            if (liste.Count == 0) { Ekle(new Paragraf("Henüz yedek yok.", R.Soluk)); return; }
            var izgara = PackIzgarasi(liste);
            AramaEkle("Yedeklerde ara", izgara).Suzgecler = new[] { "Tümü", "Kurulu" };
            Ekle(izgara);
            return;
        }
        if (packSekme == "tamyedek") { TamYedekSekmesi(); return; }
        // Looked up before the special tabs are handled; it is null for those tab keys.
        var yapimci = Veri.Yapimcilar.FirstOrDefault(x => x.Id == packSekme);
        if (packSekme == "yerel")
        {
            Ekle(new Bant("FiveM klasörüne girip dosya kopyalamana gerek yok: pack'ini (klasör ya da WinRAR / 7-Zip / zip arşivi, açmadan) bu pencereye sürükle bırak ya da aşağıdan ekle. Pack Motoru her dosyanın oyunda nereye gittiğini kendisi bulur; ses dosyaları GTA'nın klasörüne kurulur. Üzerine yazılanlar yedeklenir, kaldırınca geri konur.", R.Vurgu));
            Ekle(new DugmeSatiri(new Dugme("Klasörden ekle", "\uE8B7") { Renk = R.Vurgu },
                new Dugme("Arşivden ekle (.rar / .7z / .zip / .rpf)", "\uE8E5") { Ikincil = true }) { Tik = PackEkle });
            var yerel = Veri.Packler.Where(o => o.Yerel && !o.Yedek).ToList();
            if (yerel.Count == 0) { Ekle(new Paragraf("Henüz kendi pack'ini eklemedin. Eklediklerin sadece bu bilgisayarda durur, siteye gönderilmez.", R.Soluk)); return; }
            var izgara = PackIzgarasi(yerel);
            AramaEkle("Pack'lerinde ara", izgara).Suzgecler = new[] { "Tümü", "Kurulu" };
            Ekle(izgara);
            return;
        }
        if (packSekme == "basvuru")
        {
            // A display-only creator object, so the application tab can reuse the creator banner
            // layout.
            var cf = new Veri.Yapimci
            {
                Id = "quaranix",
                Ad = "Pack başvurusu",
                Renk = R.Vurgu,
                Davet = Veri.QuaraNixDavet,
                Aciklama = "Kendi yaptığın pack'leri QuaraNix'te yayınlamak ister misin? Demirkanat gibi kendi sayfan olur; pack'lerin görselleri ve videolarıyla listelenir, herkes tek tuşla kurar. Başvurmak için QuaraNix Discord sunucusuna gel ve başvuru kanalına yaz.",
            };
            Ekle(new YapimciAfis(cf, 0, new[] { "Kendi sayfan", "Görsel ve video", "Tek tuşla kurulum" }, R.Logo("quaranix"), "Discord'da başvur") { DiscordAc = () => DavetAc(cf) });
            Ekle(new Baslik("Nasıl başvurulur?"));
            Ekle(new Paragraf(
                "1. Discord'da başvur düğmesine bas; QuaraNix sunucusu Discord uygulamasında açılır.\n2. Başvuru kanalına pack'lerinin adını, kısa bir tanıtımını ve birkaç görsel ya da video at.\n3. Pack'lerin sadece senin yaptığın ya da yapımcısının izin verdiği dosyalardan oluşmalı.\n4. Onaylanınca sayfan açılır; yeni pack'lerini aynı kanaldan gönderirsin, Pack Motoru otomatik ekler.",
                R.Ikincil));
            if (!Veri.DiscordDavetiMi(Veri.QuaraNixDavet))
                Ekle(new Paragraf("QuaraNix Discord davet bağlantısı henüz ayarlanmadı.", R.Sari));
            return;
        }
        // When no creator matches the tab, only a note is shown.
        if (yapimci == null)
        {
            Ekle(new Paragraf("Pack listesi henüz alınamadı; QuaraNix sitesine bağlanınca gelir.", R.Soluk));
            return;
        }
        var yapimciPackleri = site.Where(o => o.Yapimci == yapimci.Id).ToList();
        Ekle(new YapimciAfis(yapimci, yapimciPackleri.Count) { DiscordAc = () => DavetAc(yapimci) });
        // Gated creators only show packs to members of their Discord server. YenidenGiris means
        // the stored login lacks the permission to see servers, so the user must sign in again
        // before membership can be checked.
        if (yapimci.SunucuSarti && !yapimci.Uye)
        {
            if (yapimci.YenidenGiris)
                Ekle(new Bant(yapimci.Ad + " pack'leri sadece " + yapimci.Ad + " Discord sunucusundakilere açık. Sunucuda olup olmadığını görebilmemiz için QuaraNix'e bir kere yeniden Discord ile giriş yapman gerekiyor (sunucuları görme izni eklendi).", yapimci.Renk, "Yeniden giriş yap", () => YenidenGirisYap()));
            else
            {
                Ekle(new Bant(yapimci.Ad + " pack'leri sadece " + yapimci.Ad + " Discord sunucusundakilere açık. Sunucusu Discord'da açıldı: katıl, sonra buradan kontrol et; katıldıysan pack'ler hemen açılır.", yapimci.Renk, "Katıldım, kontrol et", () => UyelikKontrol(yapimci)));
                // Opens the invite at most once per window lifetime. It is deferred with
                // BeginInvoke so it runs after the page build has finished.
                if (!yapimciYonlendirildi)
                {
                    yapimciYonlendirildi = true;
                    var yy = yapimci;
                    BeginInvoke(new Action(() => DavetAc(yy)));
                }
            }
        }
        if (yapimciPackleri.Count == 0)
            Ekle(new Paragraf(yapimci.Ad + " pack'leri henüz yüklenmedi; eklendiğinde burada görünecek.", R.Soluk));
        else
        {
            var izgara = PackIzgarasi(yapimciPackleri);
            AramaEkle(yapimci.Ad + " pack'lerinde ara", izgara).Suzgecler = new[] { "Tümü", "Kurulu" };
            Ekle(izgara);
        }
    }

    /// <summary>Sunucunun davetini Discord'da açar (Discord varsa doğrudan, yoksa tarayıcıda).</summary>
    private void DavetAc(Veri.Yapimci y)
    {
        // Without a valid invite, an information box is shown instead.
        if (!Veri.DiscordDavetiMi(y.Davet))
        { Diyalog.Bilgi(this, "Davet bağlantısı yok", "Bu sunucunun davet bağlantısı henüz ayarlanmadı."); return; }
        // The invite code is the text after the last slash; an invite ending in "/abc" gives
        // "abc".
        string kod = y.Davet.Substring(y.Davet.LastIndexOf('/') + 1);
        if (VencordY.DiscordVar)
        {
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("discord://-/invite/" + kod) { UseShellExecute = true }); return; }
            catch { /* Discord protokolü kayıtlı değilse tarayıcıya düş */ }
        }
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(y.Davet) { UseShellExecute = true }); }
        catch (Exception e) { Diyalog.Bilgi(this, "Açılamadı", "Discord açılamadı: " + e.Message + "\n" + y.Davet); }
    }

    /// <summary>Pack yapımcısının Discord sunucusunda olup olmadığını siteye sorar.</summary>
    private void UyelikKontrol(Veri.Yapimci y)
    {
        Arkada(durum =>
        {
            durum("Discord sunucusu kontrol ediliyor...");
            int kod;
            var cevap = Veri.Json(CfSite.Istek("POST", "/api/uyelik/yenile", null, Hesap.Token, out kod));
            // On rate limiting or server errors the site's own "hata" message is preferred, when
            // it sent one.
            if (kod == 429 || kod >= 500)
                return Veri.S(cevap, "hata") != "" ? Veri.S(cevap, "hata") : "Site cevap vermedi (" + kod + ").";
            if (kod != 200) return "Kontrol edilemedi (" + kod + ").";
            // A "yenidenGiris" reply still refreshes site data, so the page shows the re-login
            // banner, and then returns the re-login instruction as the error.
            if (cevap != null && cevap.ContainsKey("yenidenGiris"))
            {
                string h; Veri.SitedenYenile(out h);
                return "Sunucuları görebilmemiz için QuaraNix'e bir kere yeniden giriş yapman gerekiyor; sayfadaki \"Yeniden giriş yap\" düğmesini kullan.";
            }
            string hata;
            // The site data is refreshed so the creator's Uye flag is current when the page
            // rebuilds.
            Veri.SitedenYenile(out hata);
            object uv;
            var uyelik = cevap != null && cevap.TryGetValue("uyelik", out uv) ? uv as Dictionary<string, object> : null;
            object v;
            // Success needs the "uyelik" map to hold this creator's id with a boolean true;
            // anything else, including a missing map, is reported as not found.
            if (uyelik == null || !uyelik.TryGetValue(y.Id, out v) || !(v is bool) || !(bool)v)
                return "Seni " + y.Ad + " Discord sunucusunda göremedik. Katıldıysan birkaç saniye bekleyip tekrar dene; QuaraNix'e giriş yaptığın Discord hesabıyla katılman gerekiyor.";
            return null;
        }, y.Ad + " pack'leri açıldı", "Sunucudasın; " + y.Ad + " pack'lerini tek tuşla kurabilirsin.");
    }

    /// <summary>
    /// Runs the browser login in the background and refreshes site data. The extra success text is
    /// built after the catalog reload and names the first creator still gated.
    /// </summary>
    private void YenidenGirisYap()
    {
        Arkada(durum =>
        {
            durum("Tarayıcıda Discord girişi bekleniyor...");
            string hata = Hesap.Giris(durum);
            if (hata != null) return hata;
            string h;
            Veri.SitedenYenile(out h);
            return null;
        }, "Giriş yenilendi", "Discord girişin yenilendi.", () =>
        {
            var eksik = Veri.Yapimcilar.FirstOrDefault(x => x.SunucuSarti && !x.Uye);
            if (eksik != null) return eksik.Ad + " sunucusunda görünmüyorsun; sunucuya katılıp \"Katıldım, kontrol et\"e bas.";
            return "Pack'ler açıldı.";
        });
    }

    /// <summary>
    /// Pack grid on top of the shared catalog grid: it adds the install and remove request and
    /// deleting the stored copy.
    /// </summary>
    private KutuIzgara PackIzgarasi(IEnumerable<KatalogOge> ogeler)
    {
        var izgara = Izgara(ogeler, true);
        izgara.Sayfa = 48;
        izgara.PackIstek = PackIste;
        // Deleting the stored copy asks first, with wording that depends on whether the pack is
        // local. The catalog is reloaded and the page rebuilt even when deletion failed.
        izgara.DepoSilIstek = o =>
        {
            if (!Diyalog.Sor(this, o.Ad, o.Yerel
                ? "Bu pack QuaraNix'ten silinsin mi?\nBilgisayarındaki asıl dosyalarına dokunulmaz; sadece QuaraNix'in kopyası silinir."
                : "Bilgisayarında saklanan kopya silinsin mi?\nTekrar yüklemek istersen yeniden indirilir.", "Sil", "Vazgeç", R.Kirmizi)) return;
            try { PackMotoru.DepoSil(o.Id); }
            catch (Exception e) { Diyalog.Bilgi(this, "Silinemedi", e.Message); }
            Veri.KatalogYukle();
            Goster(anahtar);
        };
        return izgara;
    }

    /// <summary>
    /// hangisi 0 picks a folder; any other value picks one or more archive files. The proposed name
    /// comes from the folder or the first file and can be edited before adding.
    /// </summary>
    private void PackEkle(int hangisi)
    {
        string[] kaynaklar;
        string ad;
        if (hangisi == 0)
        {
            string klasor = KlasorSecici.Sec(this, "Pack klasörünü seç");
            if (klasor == null) return;
            kaynaklar = new[] { klasor };
            // The trailing backslash is trimmed first so a path ending in "\mypack\" yields
            // "mypack", not an empty name.
            ad = Path.GetFileName(klasor.TrimEnd('\\'));
        }
        else
        {
            var d = new OpenFileDialog { Title = "Pack dosyalarını seç", Filter = "FiveM pack (WinRAR, 7-Zip, zip, rpf)|*.zip;*.rar;*.7z;*.rpf|Tüm dosyalar|*.*", Multiselect = true };
            using (d)
            {
                if (d.ShowDialog(this) != DialogResult.OK) return;
                kaynaklar = d.FileNames;
                ad = Path.GetFileNameWithoutExtension(d.FileNames[0]);
            }
        }
        ad = Diyalog.Girdi(this, "Pack'e bir ad ver", "QuaraNix'te bu adla görünecek.", ad, "Ekle");
        // A blank or cancelled name aborts; the trimmed name is used for both the engine and the
        // success title.
        if (string.IsNullOrWhiteSpace(ad)) return;
        Arkada(durum => PackMotoru.YerelEkle(kaynaklar, ad.Trim(), durum), ad.Trim() + " eklendi",
            "Artık kutusundaki düğmeyle FiveM'e yükleyebilirsin.", () => PackMotoru.SonEklemeNotu);
    }

    /// <summary>Uzun işi arka planda yapar; bu sırada pencere kilitlenir, durum üst çubukta yazılır.</summary>
    private void Arkada(Func<Action<string>, string> isi, string basariBaslik, string basariMetin, Func<string> basariEk = null)
    {
        // The top-bar subtitle is saved because status updates overwrite it.
        string eskiAlt = ust.Alt;
        Enabled = false;
        UseWaitCursor = true;
        // Status updates are marshalled to the top bar from the worker thread. Failures, such as a
        // closed window, are ignored.
        Action<string> durum = m =>
        {
            try { BeginInvoke(new Action(() => { ust.Alt = m; ust.Invalidate(); })); } catch { }
        };
        ThreadPool.QueueUserWorkItem(_ =>
        {
            string hata;
            try { hata = isi(durum); }
            catch (Exception e) { hata = e.Message; }
            BeginInvoke(new Action(() =>
            {
                Enabled = true;
                UseWaitCursor = false;
                ust.Alt = eskiAlt;
                // Catalog data is reloaded after every job, so the rebuilt page shows what the job
                // changed.
                Veri.KatalogYukle();
                if (hata != null) Diyalog.Bilgi(this, "Olmadı", hata);
                else
                {
                    string ek = null;
                    // The extra text is computed on the UI thread after the reload; any exception
                    // from it is ignored and no extra text is shown.
                    try { ek = basariEk != null ? basariEk() : null; } catch { }
                    // A null basariMetin falls back to sonGeriYukleme, then to an empty string.
                    Diyalog.Bilgi(this, basariBaslik, (basariMetin ?? sonGeriYukleme ?? "") + (string.IsNullOrEmpty(ek) ? "" : "\n\n" + ek));
                }
                Goster(anahtar);
            }));
        });
    }

    /// <summary>
    /// Enables dropping on a control and all its descendants. The ControlAdded hook covers controls
    /// added later, including each new page that Goster puts into govde.
    /// </summary>
    private void SurukleBirakBagla(Control c)
    {
        c.AllowDrop = true;
        c.DragEnter += SurukleGir;
        c.DragOver += SurukleGir;
        c.DragDrop += Birak;
        foreach (Control alt in c.Controls) SurukleBirakBagla(alt);
        c.ControlAdded += (s, e) => SurukleBirakBagla(e.Control);
    }

    /// <summary>
    /// A folder, or a file ending in one of the listed extensions, compared case-insensitively.
    /// </summary>
    private static bool PackGibi(string y)
        => Directory.Exists(y) || new[] { ".zip", ".rar", ".7z", ".rpf" }.Any(u => y.EndsWith(u, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Shows the copy cursor only when the window is enabled and every dropped item looks like a
    /// pack; one unsuitable item rejects the whole drop.
    /// </summary>
    private void SurukleGir(object s, DragEventArgs e)
    {
        var dosyalar = e.Data.GetDataPresent(DataFormats.FileDrop) ? e.Data.GetData(DataFormats.FileDrop) as string[] : null;
        e.Effect = !Enabled || dosyalar == null || dosyalar.Length == 0 || !dosyalar.All(PackGibi) ? DragDropEffects.None : DragDropEffects.Copy;
    }

    /// <summary>
    /// Checks the same conditions as the drag-over handler again, then defers the work with
    /// BeginInvoke so the drop handler returns before any dialog opens.
    /// </summary>
    private void Birak(object s, DragEventArgs e)
    {
        var dosyalar = e.Data.GetDataPresent(DataFormats.FileDrop) ? e.Data.GetData(DataFormats.FileDrop) as string[] : null;
        if (!Enabled || dosyalar == null || dosyalar.Length == 0 || !dosyalar.All(PackGibi)) return;
        BeginInvoke(new Action(() =>
        {
            // Switches to the pack page first, so the rebuild after the add shows the new pack.
            if (anahtar != "fivem/packs") Goster("fivem/packs");
            string ad = Directory.Exists(dosyalar[0]) ? Path.GetFileName(dosyalar[0].TrimEnd('\\')) : Path.GetFileNameWithoutExtension(dosyalar[0]);
            ad = Diyalog.Girdi(this, "Pack'e bir ad ver", "QuaraNix'te bu adla görünecek.", ad, "Ekle");
            if (string.IsNullOrWhiteSpace(ad)) return;
            Arkada(durum => PackMotoru.YerelEkle(dosyalar, ad.Trim(), durum), ad.Trim() + " eklendi",
                "Kutusundaki düğmeyle FiveM'e yükleyebilirsin; başka bir pack kuruluysa onun yerine geçer.", () => PackMotoru.SonEklemeNotu);
        }));
    }

    /// <summary>
    /// Handles a pack scan result from Denetle: reloads data, refreshes the view, then either shows
    /// the scan's message or resolves a conflict between the new pack and the old one.
    /// </summary>
    private void TaramaSonucuGoster(PackMotoru.TaramaSonucu t)
    {
        Veri.KatalogYukle();
        if (anahtar == "fivem/packs") Goster(anahtar);
        else { foreach (Control c in sayfa.Controls) c.Invalidate(true); menu.Invalidate(); }
        if (t.YeniId == null)
        {
            if (t.Baslik != null) Diyalog.Bilgi(this, t.Baslik, t.Mesaj);
            return;
        }
        // The flag stops Denetle from scanning again during the prompt. The finally block clears
        // it on every path, including the early return when closing the game is refused.
        packSorusuAcik = true;
        try
        {
            var yeni = Veri.Bul(t.YeniId);
            var eski = Veri.Bul(t.EskiId);
            string yeniAd = yeni != null ? yeni.Ad : "Yeni pack";
            string eskiAd = eski != null ? eski.Ad : "Önceki pack";
            if (!Kurulum.FivemKapat(this)) return;
            // CakismaCoz is called with true. The success text tells the user the old pack stays
            // available.
            Arkada(durum => PackMotoru.CakismaCoz(t, true, durum), yeniAd + " açıldı",
                eskiAd + " kapatıldı; aynı anda tek pack açık olur. " + eskiAd + " Pack'ler sayfasında duruyor, istediğinde tek tuşla geri açarsın.");
        }
        finally { packSorusuAcik = false; }
    }

    /// <summary>
    /// Returns true only when a folder was picked and Yol.FiveMAyarla accepted it by returning
    /// null; the page is rebuilt so the new path shows.
    /// </summary>
    private bool FiveMKlasoruSec()
    {
        string klasor = KlasorSecici.Sec(this, "FiveM klasörünü seç (içinde FiveM.exe ve FiveM.app olan klasör)");
        if (klasor == null) return false;
        string hata = Yol.FiveMAyarla(klasor);
        if (hata != null) { Diyalog.Bilgi(this, "FiveM bulunamadı", hata); return false; }
        Diyalog.Bilgi(this, "FiveM bulundu", "FiveM klasörü: " + Yol.FiveMApp + "\nPack'ler artık buraya kurulur.");
        Goster(anahtar);
        return true;
    }

    /// <summary>
    /// Full-backup tab. While it is on screen, changes from TamYedek rebuild the page, which also
    /// refreshes the running status shown in place of the button.
    /// </summary>
    private void TamYedekSekmesi()
    {
        TamYedek.Degisti = () =>
        {
            if (anahtar == "fivem/packs" && packSekme == "tamyedek")
                try { BeginInvoke(new Action(() => Goster(anahtar))); } catch { }
        };
        Ekle(new Bant("FiveM'in pack'lerin dosya attığı klasörlerinin (mods, citizen\\common\\data, shader ve platform klasörleri, plugins) birebir kopyası. FiveM'in tamamı alınmaz, o yüzden hızlıdır ve az yer kaplar. QuaraNix ilk açıldığında ilk yedeği kendisi alır, o yedek hiç silinmez. Bir şey bozulursa yedeği seçip Geri yükle'ye bas: FiveM o günkü hâline döner.", R.Hex("#22c55e")));
        if (!Yol.FiveMGecerli(Yol.FiveMApp))
        {
            Ekle(new Paragraf("FiveM bulunamadı; önce FiveM klasörünü seç.", R.Sari));
            return;
        }
        // While a backup runs, its latest status text replaces the start button.
        if (TamYedek.Suruyor)
            Ekle(new Paragraf(TamYedek.SonDurum ?? "Tam yedek alınıyor...", R.Vurgu));
        else
            Ekle(new DugmeSatiri(new Dugme("Şimdi tam yedek al", "\uE8F1") { Renk = R.Hex("#22c55e") })
            {
                Tik = _ => Arkada(d => TamYedek.Al("elle", d), "Tam yedek alındı", "FiveM'in şu anki hâli yedeklendi.")
            });

        string oncesi = TamYedek.PackOncesi;
        // PackOncesi holds "sor", "her_zaman" or "hic". The subtitle and the highlighted button
        // follow it, and any other value is described as asking.
        Ekle(new Baslik("Pack kurarken", oncesi == "her_zaman" ? "Her pack kurulumundan önce kendiliğinden tam yedek alınıyor."
            : oncesi == "hic" ? "Pack kurarken tam yedek alınmıyor." : "Her pack kurulumunda tam yedek alınsın mı diye soruluyor."));
        Ekle(new DugmeSatiri(new Dugme("Her seferinde sor", null) { Renk = R.Vurgu, Ikincil = oncesi != "sor" },
            new Dugme("Hep yedek al", null) { Renk = R.Vurgu, Ikincil = oncesi != "her_zaman" },
            new Dugme("Hiç alma", null) { Renk = R.Vurgu, Ikincil = oncesi != "hic" })
        {
            Tik = i =>
            {
                // Button index maps 0 to "sor", 1 to "her_zaman" and 2 to "hic".
                TamYedek.PackOncesi = i == 0 ? "sor" : i == 1 ? "her_zaman" : "hic";
                Goster(anahtar);
            }
        });

        var kayitlar = TamYedek.Liste();
        Ekle(new Baslik("Yedekler", kayitlar.Count == 0 ? "Henüz tam yedek yok." : kayitlar.Count + " yedek · ilk yedek ve en yeni 5 yedek saklanır"));
        foreach (var kayit in kayitlar)
        {
            var kk = kayit;
            // Each row gets restore and delete actions; delete asks first, shows any error text
            // and rebuilds the tab.
            Ekle(new TamYedekSatiri(kk, () => TamYedekGeriYukle(kk), () =>
            {
                if (!Diyalog.Sor(this, "Tam yedeği sil", kk.Tarih.ToString("dd.MM.yyyy HH:mm") + " tarihli tam yedek silinsin mi? Geri alınamaz.", "Sil", "Vazgeç", R.Kirmizi)) return;
                string hata = TamYedek.Sil(kk.Id);
                if (hata != null) Diyalog.Bilgi(this, "Olmadı", hata);
                Goster(anahtar);
            }));
        }
    }

    /// <summary>
    /// Confirms, closes the game through Kurulum.FivemKapat and stops if that fails, then restores
    /// in the background.
    /// </summary>
    private void TamYedekGeriYukle(TamYedek.Kayit k)
    {
        if (!Diyalog.Sor(this, "Tam yedeği geri yükle", "FiveM'in pack klasörleri " + k.Tarih.ToString("dd.MM.yyyy HH:mm") + " tarihindeki hâline dönecek.\nÖnce şu anki hâlin de yedeklenir, istersen geri dönebilirsin. QuaraNix'le kurulu pack varsa kaldırılır.\nFiveM açıksa kapatılır.", "Geri yükle", "Vazgeç")) return;
        if (!Kurulum.FivemKapat(this)) return;
        Arkada(d => TamYedek.GeriYukle(k.Id, d), "Geri yüklendi",
            "FiveM " + k.Tarih.ToString("dd.MM.yyyy HH:mm") + " tarihindeki hâline döndü. Şu anki hâlin de Tam yedek'e kaydedildi.");
    }

    /// <summary>Pack kurmadan önce tam yedek alınıp alınmayacağını ayara göre belirler; vazgeçilirse false.</summary>
    private bool PackOncesiYedekSor(out bool al)
    {
        al = false;
        string ayar = TamYedek.PackOncesi;
        if (ayar == "hic" || !Yol.FiveMGecerli(Yol.FiveMApp)) return true;
        if (ayar == "her_zaman") { al = true; return true; }
        int secim = Diyalog.Sec(this, "Önce tam yedek alınsın mı?", "Pack kurmadan önce FiveM'in pack klasörlerinin tam yedeği alınsın mı? Bir şey bozulursa Pack'ler > Tam yedek'ten tek tuşla eski hâline dönersin.\nSadece pack klasörleri yedeklenir, birkaç saniye sürer. Bu sorunun ayarı da Tam yedek sekmesinde.", "Yedek al ve kur", "Yedeksiz kur");
        if (secim < 0) return false;
        // Diyalog.Sec returns 1 for the first button, as it also does in IndirBaslat, so the "back
        // up and install" button sets al; a negative result means cancel.
        al = secim == 1;
        return true;
    }

    /// <summary>
    /// Library settings file inside Yol.Cf, under a "discord" folder.
    /// </summary>
    private static string KutDosya => Path.Combine(Yol.Cf, "discord", "kutuphane.json");

    /// <summary>
    /// Identifies a search: tag "lofi", no word and the filter on give "lofi||1". Results are
    /// reused only while this key stays the same.
    /// </summary>
    private string KutAnahtar() => kutEtiket + "|" + kutKelime + "|" + (kutSuz ? "1" : "0");

    /// <summary>
    /// Lowercases with Turkish culture rules, so "I" becomes "ı". It then keeps only letters,
    /// digits and underscores, and cuts to 40 characters: "Lo-Fi 4K!" becomes "lofi4k". Null gives
    /// an empty string.
    /// </summary>
    private static string EtiketTemizle(string s)
    {
        s = Regex.Replace((s ?? "").ToLower(CultureInfo.GetCultureInfo("tr-TR")), @"[^\p{L}\p{N}_]", "");
        return s.Length <= 40 ? s : s.Substring(0, 40);
    }

    private void KutAyarOku()
    {
        // Runs once per window. The defaults are set first, so a missing or unreadable file leaves
        // them in place.
        if (kutEtiketler != null) return;
        kutEtiketler = new List<string>(KutVarsayilan);
        try
        {
            if (!File.Exists(KutDosya)) return;
            var vt = Veri.Json(File.ReadAllText(KutDosya));
            if (vt == null) return;
            if (vt.ContainsKey("etiketler"))
                kutEtiketler = Veri.Dizgiler(vt, "etiketler").Select(EtiketTemizle).Where(e => e.Length >= 2).Distinct().ToList();
            if (vt.ContainsKey("secili")) kutEtiket = EtiketTemizle(Veri.S(vt, "secili"));
            // Only a real boolean is taken for the filter; other types keep the current value.
            if (vt.ContainsKey("suzgec") && vt["suzgec"] is bool) kutSuz = (bool)vt["suzgec"];
        }
        catch { }
    }

    /// <summary>
    /// Writes tags, selected tag and filter as JSON, creating the folder first; any failure is
    /// silently ignored.
    /// </summary>
    private void KutAyarYaz()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(KutDosya));
            File.WriteAllText(KutDosya, new JavaScriptSerializer().Serialize(new Dictionary<string, object>
            {
                { "etiketler", kutEtiketler.ToArray() },
                { "secili", kutEtiket },
                { "suzgec", kutSuz },
            }));
        }
        catch { }
    }

    /// <summary>
    /// The library page serves both Windows and Discord; this tells which one is open.
    /// </summary>
    private bool KutWin => anahtar == "windows/library";

    /// <summary>
    /// True only when a library page is open and the holder has not been disposed, so callbacks
    /// that arrive after leaving the page do nothing.
    /// </summary>
    private bool KutSayfada(Yuva y)
        => (anahtar == "discord/library" || anahtar == "windows/library") && y != null && !y.IsDisposed;

    /// <summary>
    /// Builds the "selected" test once per render from a single settings read, instead of reading
    /// the settings for every tile.
    /// </summary>
    private Func<string, bool> KutSecili()
    {
        if (KutWin)
        {
            var duvar = DuvarAyar.Oku();
            // On Windows a video counts as selected when any screen with a file uses it, either by
            // its YouTube id or by a file named after that id.
            return vid => duvar.Ekranlar.Any(e => e.Dosya != "" && (e.Youtube == vid || Path.GetFileNameWithoutExtension(e.Dosya) == vid));
        }
        var ar = ArkaPlan.Oku();
        // For Discord, it is selected when streaming the same YouTube id, or when playing a
        // downloaded file whose name equals the id.
        return vid => ar.Youtube == vid && (ar.Tur == "youtube" || ar.Kaynak == "youtube")
            || ar.Tur == "dosya" && kutIndirilenler.Contains(vid) && Path.GetFileNameWithoutExtension(ar.Dosya) == vid;
    }

    /// <summary>
    /// Starts a background search for the current tag, word and filter, or fetches the next page
    /// when dahaFazla is set. The fields are copied before queueing, because the user may change
    /// them while the request runs.
    /// </summary>
    private void KutuphaneAra(bool dahaFazla)
    {
        if (kutYukleniyor) return;
        string sorgu = KutAnahtar();
        // A fresh search for the key already loaded is skipped; a "more" request without a
        // continuation token is skipped too.
        if (!dahaFazla && sorgu == kutSorgu) return;
        if (dahaFazla && kutDevam == null) return;
        kutYukleniyor = true;
        kutHata = null;
        string devam = dahaFazla ? kutDevam : null;
        string etiket = kutEtiket;
        string kelime = kutKelime;
        bool suz = kutSuz;
        ThreadPool.QueueUserWorkItem(_ =>
        {
            Dictionary<string, object> cevap = null;
            string hata = null;
            try
            {
                // Tag and word are always sent; the filter is sent only when off, and the token
                // only when paging.
                string yol = "/api/arkaplan/ara?etiket=" + Uri.EscapeDataString(etiket) + "&q=" + Uri.EscapeDataString(kelime)
                    + (suz ? "" : "&suz=0") + (devam != null ? "&devam=" + Uri.EscapeDataString(devam) : "");
                cevap = Veri.Json(CfSite.Metin(yol));
            }
            catch (WebException e)
            {
                var yanit = e.Response as HttpWebResponse;
                hata = yanit != null && (int)yanit.StatusCode == 429 ? "Çok hızlı arıyorsun; birkaç saniye bekle." : "Arka plan kütüphanesine ulaşılamadı. İnternetini kontrol edip tekrar dene.";
            }
            catch { hata = "Arka plan kütüphanesine ulaşılamadı."; }
            try
            {
                BeginInvoke(new Action(() =>
                {
                    kutYukleniyor = false;
                    // If the tag, word or filter changed during the request, the result is dropped
                    // and a search for the current key starts instead.
                    if (sorgu != KutAnahtar()) { KutuphaneAra(false); SonucGuncelle(); return; }
                    if (hata != null) kutHata = hata;
                    else
                    {
                        // A fresh search replaces the list; paging appends, skipping ids already
                        // present, so overlapping pages do not duplicate tiles.
                        if (!dahaFazla) kutVideolar.Clear();
                        var gorulen = new HashSet<string>(kutVideolar.Select(v => Veri.S(v, "id")));
                        foreach (var v in Veri.Liste(cevap, "videolar"))
                            if (gorulen.Add(Veri.S(v, "id"))) kutVideolar.Add(v);
                        // kutSorgu is set only on success, so after an error the same key can be
                        // searched again.
                        kutDevam = Veri.S(cevap, "devam");
                        if (kutDevam == "") kutDevam = null;
                        kutSorgu = sorgu;
                    }
                    SonucGuncelle();
                }));
            }
            catch { kutYukleniyor = false; }
        });
    }

    /// <summary>
    /// Swaps new results into the holder and relays out, only while the library page is open.
    /// </summary>
    private void SonucGuncelle()
    {
        if (!KutSayfada(kutSonucYuva)) return;
        kutSonucYuva.Koy(SonucBlogu());
        Yerlestir();
    }

    /// <summary>
    /// Builds the results block: optional error banner, a loading note, or the tile grid with a
    /// "more" button while a token exists.
    /// </summary>
    private Blok SonucBlogu()
    {
        var secili = KutSecili();
        var blok = new Sayfa();
        if (kutHata != null)
            blok.Controls.Add(new Bant(kutHata, R.Sari, "Tekrar dene", () => { kutSorgu = null; KutuphaneAra(false); SonucGuncelle(); }));
        // The loading note replaces the grid only when a different query is loading; while more
        // pages of the same query load, the existing tiles stay.
        if (kutYukleniyor && kutSorgu != KutAnahtar())
        {
            blok.Controls.Add(new Paragraf("YouTube'da aranıyor...", R.Soluk));
            return blok;
        }
        // The empty text depends on the state: nothing to search, an empty page that can still
        // load more, or no match at all, with a hint to turn off the filter when it is on.
        var izgara = new KareIzgara
        {
            Sutun = 3,
            Bos = kutEtiket == "" && kutKelime == "" ? "Bir etiket seç ya da kelime yaz."
                : kutDevam != null ? "Bu sayfada uygun video çıkmadı; \"Daha fazla göster\"e bas ya da başka bir kelime dene."
                : "Bu aramada uygun video çıkmadı. Başka bir kelime ya da etiket dene" + (kutSuz ? " (ya da filtreyi kapat)." : "."),
        };
        foreach (var v in kutVideolar)
        {
            var video = v;
            string vid = Veri.S(video, "id");
            string baslik = Veri.S(video, "baslik");
            // Covers load lazily through KapakResmi. A tile click selects the video as background;
            // the corner button starts or manages a download.
            izgara.Ogeler.Add(new KareIzgara.Oge
            {
                Ad = baslik,
                Rozet = Veri.S(video, "sure"),
                Secili = secili(vid),
                Resim = () => KapakResmi(vid),
                Tik = () => KutuphanedenSec(vid, baslik),
                Kose = () => KoseYazi(vid),
                KoseTik = () => IndirBaslat(vid, baslik, Veri.S(video, "sure")),
            });
        }
        blok.Controls.Add(izgara);
        if (kutDevam != null)
            blok.Controls.Add(new DugmeSatiri(new Dugme(kutYukleniyor ? "Yükleniyor..." : "Daha fazla göster", "") { Ikincil = true })
            {
                // Deferred with BeginInvoke so the search and the block swap, which disposes this
                // button, happen after the click handler returns.
                Tik = _ => BeginInvoke(new Action(() => { KutuphaneAra(true); SonucGuncelle(); }))
            });
        return blok;
    }

    /// <summary>
    /// Fetches tag suggestions for the typed text, one request at a time. When the text changed
    /// during the request, the completion asks again for the latest text.
    /// </summary>
    private void EtiketOner()
    {
        string yazi = EtiketTemizle(kutEtiketYazi);
        if (kutOneriYukleniyor || yazi == kutOneriSorgu) return;
        // Text shorter than 2 characters clears the suggestions without a request.
        if (yazi.Length < 2) { kutOneriler = new string[0]; kutOneriSorgu = yazi; return; }
        kutOneriYukleniyor = true;
        ThreadPool.QueueUserWorkItem(_ =>
        {
            string[] liste = null;
            try { liste = Veri.Dizgiler(Veri.Json(CfSite.Metin("/api/arkaplan/etiket?q=" + Uri.EscapeDataString(yazi))), "etiketler"); }
            catch { }
            try
            {
                BeginInvoke(new Action(() =>
                {
                    kutOneriYukleniyor = false;
                    // A failed request leaves an empty suggestion list, but it is still recorded
                    // for this text, so the same text is not retried until it changes.
                    kutOneriler = liste ?? new string[0];
                    kutOneriSorgu = yazi;
                    if (yazi != EtiketTemizle(kutEtiketYazi)) EtiketOner();
                    OneriGuncelle();
                }));
            }
            catch { kutOneriYukleniyor = false; }
        });
    }

    private void OneriGuncelle()
    {
        if (!KutSayfada(kutOneriYuva)) return;
        kutOneriYuva.Koy(OneriBlogu());
        Yerlestir();
    }

    /// <summary>
    /// Builds the suggestion chips: the typed text itself first, then fetched suggestions if they
    /// belong to the current text, without duplicates and capped at 13.
    /// </summary>
    private Blok OneriBlogu()
    {
        var blok = new Sayfa { Bosluk = 10 };
        string yazi = EtiketTemizle(kutEtiketYazi);
        var oneriler = new List<string>();
        if (yazi.Length >= 2) oneriler.Add(yazi);
        if (kutOneriSorgu == yazi)
            foreach (var o in kutOneriler)
                if (!oneriler.Contains(o)) oneriler.Add(o);
        if (oneriler.Count > 13) oneriler = oneriler.Take(13).ToList();
        if (oneriler.Count == 0)
        {
            blok.Controls.Add(new Paragraf("En az 2 harf yaz; YouTube'daki benzer etiketler burada çıkar.", R.Soluk));
            return blok;
        }
        // The heading shows "searching" while a request runs or the suggestions are for older
        // text.
        blok.Controls.Add(new Paragraf(kutOneriYukleniyor || kutOneriSorgu != yazi ? "Benzer etiketler aranıyor..." : "Eklemek istediğin etikete tıkla:", R.Soluk));
        // Tags already in the list are marked differently from new ones; clicking either goes
        // through EtiketEkle.
        blok.Controls.Add(new DugmeSatiri(oneriler.Select(o => new Dugme((kutEtiketler.Contains(o) ? "✓ #" : "+ #") + o, null) { Renk = R.Yesil, Ikincil = true }).ToArray())
        {
            Tik = i =>
            {
                string e = oneriler[i];
                // EtiketEkle rebuilds the page and disposes this chip row, so it is deferred until
                // the click handler has returned.
                BeginInvoke(new Action(() => EtiketEkle(e)));
            }
        });
        return blok;
    }

    /// <summary>
    /// Adds a cleaned tag of at least 2 characters if new, selects it, closes the entry box, saves
    /// settings, starts a fresh search and rebuilds the page in place.
    /// </summary>
    private void EtiketEkle(string e)
    {
        e = EtiketTemizle(e);
        if (e.Length < 2) return;
        if (!kutEtiketler.Contains(e)) kutEtiketler.Add(e);
        kutEtiket = e;
        kutEtiketGir = false;
        kutEtiketOdak = false;
        kutEtiketYazi = "";
        kutOneriler = new string[0];
        kutOneriSorgu = null;
        KutAyarYaz();
        kutDevam = null;
        KutuphaneAra(false);
        Goster(anahtar, true);
    }

    /// <summary>
    /// Corner text for a tile: a running download shows its whole percent, or an ellipsis while the
    /// percentage is negative; otherwise one of two icon strings depending on whether the video is
    /// downloaded.
    /// </summary>
    private string KoseYazi(string id)
    {
        YtIndirici.Is isi;
        if (YtIndirici.Isler.TryGetValue(id, out isi))
            return isi.Yuzde >= 0 ? (int)isi.Yuzde + "%" : "…";
        return kutIndirilenler.Contains(id) ? "\uE73E" : "\uE896";
    }

    /// <summary>
    /// Off the library page only the downloaded-id set is refreshed. On it, the downloads block and
    /// the results are rebuilt so tile marks stay in step.
    /// </summary>
    private void IndirilenGuncelle()
    {
        if (!KutSayfada(kutIndirilenYuva))
        {
            kutIndirilenler = new HashSet<string>(YtIndirici.Liste().Select(k => k.Id));
            return;
        }
        kutIndirilenYuva.Koy(IndirilenBlogu());
        if (kutSonucYuva != null && !kutSonucYuva.IsDisposed) kutSonucYuva.Koy(SonucBlogu());
        Yerlestir();
    }

    /// <summary>
    /// Lists running downloads first and then finished ones. Jobs whose id is already in the
    /// finished list are left out, so no video appears twice.
    /// </summary>
    private Blok IndirilenBlogu()
    {
        var ar = ArkaPlan.Oku();
        var duvar = DuvarAyar.Oku();
        bool win = KutWin;
        var kayitlar = YtIndirici.Liste();
        kutIndirilenler = new HashSet<string>(kayitlar.Select(k => k.Id));
        var isler = YtIndirici.Isler.Values.Where(i => !kutIndirilenler.Contains(i.Id)).ToList();
        var blok = new Sayfa { Bosluk = 10 };
        if (kayitlar.Count == 0 && isler.Count == 0)
        {
            blok.Controls.Add(new Baslik("İndirilenler", "Henüz indirdiğin video yok. Videoların sağ altındaki indirme düğmesine bas: video bilgisayarına iner ve " + (win ? "masaüstünde" : "Discord'da") + " kendi oynatıcımızla oynar. YouTube'un düğmeleri çıkmaz, interneti yavaş olan da takılmadan izler."));
            return blok;
        }
        blok.Controls.Add(new Baslik("İndirilenler", kayitlar.Count + " video · " + YtIndirici.Boy(kayitlar.Sum(k => k.Boyut)) + " · kendi oynatıcımızla oynar, internet gerekmez. Silmek için sağ alttaki çöp kutusuna bas."));
        var izgara = new KareIzgara { Sutun = 4 };
        foreach (var i in isler)
        {
            var ii = i;
            izgara.Ogeler.Add(new KareIzgara.Oge
            {
                Ad = ii.Baslik,
                Rozet = "İndiriliyor",
                RozetRenk = Color.FromArgb(220, 40, 110, 200),
                Resim = () => KapakResmi(ii.Id),
                Tik = () => IndirBaslat(ii.Id, ii.Baslik, ""),
                Kose = () => KoseYazi(ii.Id),
                KoseTik = () => IndirBaslat(ii.Id, ii.Baslik, ""),
            });
        }
        foreach (var k in kayitlar)
        {
            var kk = k;
            izgara.Ogeler.Add(new KareIzgara.Oge
            {
                Ad = kk.Baslik,
                Rozet = (kk.Kalite != "" ? kk.Kalite + " · " : "") + YtIndirici.Boy(kk.Boyut),
                Secili = win ? duvar.Ekranlar.Any(x => string.Equals(x.Dosya, kk.Dosya, StringComparison.OrdinalIgnoreCase))
                    : ar.Tur == "dosya" && string.Equals(ar.Dosya, kk.Dosya, StringComparison.OrdinalIgnoreCase),
                Resim = () => KapakResmi(kk.Id),
                Tik = () => IndirileniSec(kk),
                Kose = () => "\uE74D",
                KoseTik = () => IndirileniSil(kk),
            });
        }
        blok.Controls.Add(izgara);
        return blok;
    }

    /// <summary>
    /// Deletes a downloaded video. If it is in use, the background is first switched back to
    /// streaming the same YouTube id, so the background keeps working while the file goes away.
    /// </summary>
    private void IndirileniSil(YtIndirici.Kayit k)
    {
        var ar = ArkaPlan.Oku();
        var duvar = DuvarAyar.Oku();
        bool discordda = ar.Tur == "dosya" && string.Equals(ar.Dosya, k.Dosya, StringComparison.OrdinalIgnoreCase);
        var ekranlar = duvar.Ekranlar.Where(x => string.Equals(x.Dosya, k.Dosya, StringComparison.OrdinalIgnoreCase)).ToList();
        bool masaustunde = ekranlar.Count > 0;
        if (!Diyalog.Sor(this, "Silinsin mi?", "\"" + k.Baslik + "\" bilgisayarından silinir (" + YtIndirici.Boy(k.Boyut) + ")."
            + (discordda || masaustunde ? " Şu an " + (discordda && masaustunde ? "Discord'un ve masaüstünün" : discordda ? "Discord'un" : "masaüstünün")
                + " arka planı bu; silinince video arkada yeniden iner, o sırada kapak resmi durur." : ""), "Sil", "Vazgeç", R.Kirmizi)) return;
        if (discordda)
        {
            // The Discord background switches back to streaming the same video.
            ar.Tur = "youtube";
            ar.Youtube = k.Id;
            ar.Dosya = "";
            ar.Kaynak = "youtube";
            ar.Ad = "YouTube · " + k.Baslik;
            try { ar.Yaz(); } catch { }
        }
        if (masaustunde)
        {
            // Desktop screens get the cover image as their file and a "(hazırlanıyor)" name, which
            // DuvarDurumu recognises to say the video is downloading again.
            string kapak = YtArkaPlan.KapakAl(k.Id);
            foreach (var e in ekranlar)
            {
                e.Youtube = k.Id;
                e.Kaynak = "youtube";
                e.Ad = "YouTube · " + k.Baslik + " (hazırlanıyor)";
                e.Dosya = kapak ?? "";
            }
            // If the desktop background is off, its screen entries are cleared and the original
            // wallpaper restored for every screen.
            if (!duvar.Acik) { duvar.Ekranlar.Clear(); duvar.OrijinaleDon("*"); }
            try { duvar.Yaz(); } catch { }
        }
        // Waits 1800 ms when the desktop used the file, 600 ms when only Discord did, and not at
        // all otherwise, before deleting.
        if (discordda || masaustunde) Thread.Sleep(masaustunde ? 1800 : 600);
        YtIndirici.Sil(k.Id);
        IndirilenGuncelle();
    }

    /// <summary>
    /// Tile action for a video. If a download for it runs, it offers to stop it; if the video is
    /// already downloaded, it selects it; otherwise it asks for quality and downloads in the
    /// background.
    /// </summary>
    private void IndirBaslat(string id, string baslik, string sure)
    {
        YtIndirici.Is suren;
        if (YtIndirici.Isler.TryGetValue(id, out suren))
        {
            if (Diyalog.Sor(this, "İndirme sürüyor", "\"" + baslik + "\" indiriliyor (" + suren.Durum + "). Durdurulsun mu?", "Durdur", "Devam etsin"))
                YtIndirici.Durdur(suren);
            return;
        }
        if (kutIndirilenler.Contains(id)) { KutuphanedenSec(id, baslik); return; }
        // The job is registered before the quality lookup, so its tile already shows the ellipsis
        // and a second click finds it running.
        var isi = new YtIndirici.Is { Id = id, Baslik = baslik };
        YtIndirici.Isler[id] = isi;
        if (kutIndirSaat == null)
        {
            // A 500 ms timer repaints the grids while any job exists, so percentages move; it
            // stops itself once no jobs remain.
            kutIndirSaat = new System.Windows.Forms.Timer { Interval = 500 };
            kutIndirSaat.Tick += (s, e) =>
            {
                if (YtIndirici.Isler.Count == 0) { kutIndirSaat.Stop(); return; }
                if ((anahtar == "discord/library" || anahtar == "windows/library") && sayfa != null && !sayfa.IsDisposed)
                    foreach (var g in Altlar(sayfa).OfType<KareIzgara>()) g.Invalidate();
            };
        }
        kutIndirSaat.Start();
        IndirilenGuncelle();
        // Removing the job and refreshing the lists is the single end path for cancel, failure and
        // success.
        Action bitir = () => { YtIndirici.Isler.Remove(id); IndirilenGuncelle(); };
        ThreadPool.QueueUserWorkItem(_ =>
        {
            List<YtIndirici.Secenek> secenek = null;
            string hata = null;
            // Quality options are looked up off the UI thread; their progress goes into the job's
            // status text.
            try { secenek = YtIndirici.Secenekler(id, d => isi.Durum = d); }
            catch (Exception e) { hata = e.Message; }
            try
            {
                BeginInvoke(new Action(() =>
                {
                    if (hata != null) { bitir(); Diyalog.Bilgi(this, "İndirilemedi", hata); return; }
                    // The first option is the default when only one exists. Its Kesit flag adds a
                    // note that only the first 5 minutes are downloaded.
                    var sec = secenek[0];
                    string metin = "\"" + baslik + "\"" + (sure != "" ? " (" + sure + ")" : "") + "\n\n"
                        + (secenek[0].Kesit ? "Video uzun; arka plan için ilk 5 dakikası iner ve Discord'da döngüde oynar. " : "")
                        + "Sadece görüntü iner (arka plan zaten sessiz). İnen video kendi oynatıcımızla oynar (Discord'da da, masaüstünde de).";
                    if (secenek.Count > 1)
                    {
                        int d = Diyalog.Sec(this, "Hangi kalitede indirilsin?", metin,
                            secenek[0].Kalite + " · " + YtIndirici.Boy(secenek[0].Tahmini), secenek[1].Kalite + " · " + YtIndirici.Boy(secenek[1].Tahmini));
                        if (d < 0) { bitir(); return; }
                        // Sec returns 1 for the first button, which shows option 0; any other
                        // non-negative value means option 1.
                        sec = d == 1 ? secenek[0] : secenek[1];
                    }
                    else if (!Diyalog.Sor(this, "İndirilsin mi?", metin, "İndir (" + sec.Kalite + " · " + YtIndirici.Boy(sec.Tahmini) + ")", "Vazgeç"))
                    { bitir(); return; }
                    isi.Yuzde = 0;
                    isi.Durum = "Başlıyor...";
                    // The download itself runs on another pool thread. Cancellation from Durdur
                    // ends it silently; other errors are shown after the job is cleared.
                    ThreadPool.QueueUserWorkItem(__ =>
                    {
                        string indirmeHatasi = null;
                        try { YtIndirici.Indir(isi, sec, sure); }
                        catch (OperationCanceledException) { }
                        catch (Exception e) { indirmeHatasi = e.Message; }
                        try
                        {
                            BeginInvoke(new Action(() =>
                            {
                                bitir();
                                if (indirmeHatasi != null) Diyalog.Bilgi(this, "İndirilemedi", indirmeHatasi);
                            }));
                        }
                        catch { }
                    });
                }));
            }
            catch { }
        });
    }

    /// <summary>
    /// Yields every descendant depth-first: each control first, then its children.
    /// </summary>
    private static IEnumerable<Control> Altlar(Control c)
    {
        foreach (Control x in c.Controls)
        {
            yield return x;
            foreach (var d in Altlar(x)) yield return d;
        }
    }

    /// <summary>
    /// Cover image for a YouTube id, cached on disk. Ids must be exactly 11 word characters or
    /// hyphens, otherwise null; any download or decode failure also returns null.
    /// </summary>
    private static Image KapakResmi(string id)
    {
        if (!Regex.IsMatch(id ?? "", @"^[\w-]{11}$")) return null;
        string yol = Path.Combine(Yol.Onbellek, "yt-kapak", id + ".jpg");
        try
        {
            if (!File.Exists(yol))
            {
                byte[] veri;
                using (var wc = new WebClient()) veri = wc.DownloadData("https://i.ytimg.com/vi/" + id + "/mqdefault.jpg");
                // Folder creation and the file write happen under one static lock, because several
                // threads may load covers at once.
                lock (kapakKilit)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(yol));
                    File.WriteAllBytes(yol, veri);
                }
            }
            // The file is read into memory and copied into a new Bitmap; GDI+ needs the source
            // stream while an image is alive, so the copy allows both streams to close and leaves
            // the file unlocked.
            using (var ms = new MemoryStream(File.ReadAllBytes(yol)))
            using (var img = Image.FromStream(ms))
                return new Bitmap(img);
        }
        catch { return null; }
    }

    /// <summary>
    /// Background library, shared by the Windows and Discord menu keys. Order: settings load,
    /// desktop status (Windows only), help banner, downloads, search box, tag row, tag entry,
    /// results. A search starts here when the shown results are stale.
    /// </summary>
    private void ArkaPlanKutuphanesi()
    {
        KutAyarOku();
        bool win = KutWin;
        ust.Metin = win ? "Windows · Arka plan kütüphanesi" : "Discord · Arka plan kütüphanesi";
        ust.Alt = "YouTube'daki canlı duvar kağıtları; tıkla, " + (win ? "masaüstünün" : "Discord'unun") + " arka planı olsun";
        SiteUyarisi();
        var ar = ArkaPlan.Oku();
        if (win) DuvarDurumu();
        Ekle(new Bant("Bir etiket seç, istersen yanına kelime yaz (black, anime, araba...). Kendi etiketini \"+ Etiket ekle\" ile ekleyebilirsin. Filtre açıkken kurulum, indirme ve anlatım videoları gelmez; Shorts ve canlı yayınlar hiç gelmez. Tıkladığın video "
            + (win ? "masaüstünün arka planı olur: önce kapak resmi gelir, video arkada iner (uzunsa ilk 5 dakikası) ve simgelerin arkasında sessiz döner." : "Kendi Teman'ın arka planı olur; sessiz ve kesintisiz döner."), R.Vurgu));
        kutIndirilenYuva = new Yuva();
        kutIndirilenYuva.Koy(IndirilenBlogu());
        Ekle(kutIndirilenYuva);

        var ara = new AramaKutusu("Kelime ara: black, anime, araba, şehir...");
        // A single toggle filter; Secili 0 means the filter is on, -1 off.
        ara.Suzgecler = new[] { kutSuz ? "Filtre açık" : "Filtre kapalı" };
        ara.Anahtarli = true;
        ara.Secili = kutSuz ? 0 : -1;
        ara.Doldur(kutKelimeYazi);
        ara.Degisti = t => kutKelimeYazi = t;
        ara.Ara = (t, s) =>
        {
            string kelime = (t ?? "").Trim();
            // Filter index 0 means on. Toggling saves the setting, searches again and rebuilds the
            // page so the toggle label changes.
            bool suz = s == 0;
            if (suz != kutSuz)
            {
                kutSuz = suz;
                KutAyarYaz();
                kutKelime = kelime;
                kutDevam = null;
                KutuphaneAra(false);
                BeginInvoke(new Action(() => Goster(anahtar, true)));
                return;
            }
            // Submitting the same word again does nothing; a new word searches and swaps only the
            // results block.
            if (kelime == kutKelime) return;
            kutKelime = kelime;
            kutDevam = null;
            KutuphaneAra(false);
            SonucGuncelle();
        };
        Ekle(ara);

        // n is the number of tag buttons at build time. Click indexes below n pick a tag, index n
        // toggles the entry box, and the index after that removes the selected tag.
        int n = kutEtiketler.Count;
        var dugmeler = kutEtiketler.Select(e => new Dugme("#" + e, null) { Renk = R.Vurgu, Ikincil = e != kutEtiket }).ToList();
        dugmeler.Add(new Dugme(kutEtiketGir ? "Vazgeç" : "+ Etiket ekle", null) { Ikincil = !kutEtiketGir, Renk = R.Yesil });
        if (kutEtiketler.Contains(kutEtiket))
            dugmeler.Add(new Dugme("#" + kutEtiket + " etiketini kaldır", null) { Ikincil = true, Renk = R.Kirmizi });
        Ekle(new DugmeSatiri(dugmeler.ToArray())
        {
            Tik = i => BeginInvoke(new Action(() =>
            {
                if (i < n)
                {
                    string k = kutEtiketler[i];
                    if (k == kutEtiket) return;
                    kutEtiket = k;
                    KutAyarYaz();
                    kutDevam = null;
                    KutuphaneAra(false);
                }
                else if (i == n)
                {
                    kutEtiketGir = !kutEtiketGir;
                    kutEtiketOdak = kutEtiketGir;
                    if (!kutEtiketGir) { kutEtiketYazi = ""; kutOneriler = new string[0]; kutOneriSorgu = null; }
                }
                else
                {
                    int yer = kutEtiketler.IndexOf(kutEtiket);
                    kutEtiketler.Remove(kutEtiket);
                    // After removing, the tag at the same index is selected, clamped to the list.
                    // With [a, b, c], removing b selects c, and removing c selects b. An empty
                    // list selects "" and shows the empty-state text.
                    kutEtiket = kutEtiketler.Count == 0 ? "" : kutEtiketler[Math.Min(Math.Max(yer, 0), kutEtiketler.Count - 1)];
                    KutAyarYaz();
                    kutDevam = null;
                    KutuphaneAra(false);
                }
                // Every tag-row action ends with an in-place rebuild, deferred with BeginInvoke so
                // it runs after the click handler.
                Goster(anahtar, true);
            }))
        });

        kutOneriYuva = null;
        AramaKutusu etiketKutusu = null;
        if (kutEtiketGir)
        {
            etiketKutusu = new AramaKutusu("Etiket yaz: araba, anime, neon, yağmur, şehir...") { Suzgecler = new string[0] };
            etiketKutusu.Doldur(kutEtiketYazi);
            // Typing only redraws the suggestion block; fetching waits until the box's search
            // action calls EtiketOner.
            etiketKutusu.Degisti = t => { kutEtiketYazi = t ?? ""; OneriGuncelle(); };
            etiketKutusu.Ara = (t, s) => EtiketOner();
            Ekle(etiketKutusu);
            kutOneriYuva = new Yuva();
            kutOneriYuva.Koy(OneriBlogu());
            Ekle(kutOneriYuva);
        }
        if (!win && ar.Tur == "youtube")
            Ekle(new Paragraf("Şu anki arka planın: " + ar.Ozet(), R.Ikincil));
        // A new search starts only when the results are stale, nothing is loading and no error is
        // shown, so a failing search does not loop on every rebuild.
        if (kutSorgu != KutAnahtar() && !kutYukleniyor && kutHata == null) KutuphaneAra(false);
        kutSonucYuva = new Yuva();
        kutSonucYuva.Koy(SonucBlogu());
        Ekle(kutSonucYuva);
        // Focus is requested once after the page exists; the flag is cleared so later rebuilds do
        // not steal focus.
        if (kutEtiketOdak && etiketKutusu != null)
        {
            kutEtiketOdak = false;
            var ek = etiketKutusu;
            BeginInvoke(new Action(() => ek.Odakla()));
        }
    }

    /// <summary>
    /// Tile click. On Windows it goes to DuvarSec. For Discord, a downloaded video plays from its
    /// file; otherwise the background streams the YouTube id, with the title cut to 60 characters
    /// plus an ellipsis.
    /// </summary>
    private void KutuphanedenSec(string id, string baslik)
    {
        if (KutWin) { DuvarSec(id, baslik); return; }
        if (kutIndirilenler.Contains(id))
        {
            var kayit = YtIndirici.Bul(id);
            if (kayit != null) { IndirileniSec(kayit); return; }
        }
        var ar = ArkaPlan.Oku();
        ar.Tur = "youtube";
        ar.Youtube = id;
        ar.Dosya = "";
        ar.Kaynak = "youtube";
        ar.Ad = "YouTube · " + (baslik.Length > 60 ? baslik.Substring(0, 60) + "…" : baslik);
        ArkaPlanUygula(ar);
        // YtArkaPlan.Denetle runs on a pool thread after the background is saved, and its errors
        // are ignored.
        ThreadPool.QueueUserWorkItem(_ => { try { YtArkaPlan.Denetle(); } catch { } });
    }

    /// <summary>
    /// Plays a downloaded video. On Windows it goes through screen selection; for Discord the
    /// background becomes the local file.
    /// </summary>
    private void IndirileniSec(YtIndirici.Kayit k)
    {
        string ad = "İndirilen · " + (k.Baslik.Length > 60 ? k.Baslik.Substring(0, 60) + "…" : k.Baslik);
        if (KutWin) { DuvarUygula(k.Dosya, k.Id, "yerel", ad); return; }
        var ar = ArkaPlan.Oku();
        ar.Tur = "dosya";
        ar.Dosya = k.Dosya;
        ar.Youtube = "";
        ar.Kaynak = "yerel";
        ar.Ad = ad;
        ArkaPlanUygula(ar);
    }

    /// <summary>
    /// The history entry is added first, then the setting is saved. A failed save stops here.
    /// Otherwise the custom theme is switched on, with "dcs:quaranix" turned off first if it is on.
    /// </summary>
    private void ArkaPlanUygula(ArkaPlan y)
    {
        try { y.GecmiseEkle(); } catch { }
        try { y.Yaz(); }
        catch (Exception e) { Diyalog.Bilgi(this, "Kaydedilemedi", e.Message); return; }
        var tema = Veri.DiscordTemalar.FirstOrDefault(o => o.Id == "dcs:kendi");
        if (tema != null && !Veri.Acik(tema.Id))
        {
            try
            {
                if (Veri.Bul("dcs:quaranix") != null && Veri.Acik("dcs:quaranix")) Veri.Degistir("dcs:quaranix", false);
                Veri.Degistir(tema.Id, true);
            }
            catch (Exception e) { Diyalog.Bilgi(this, "Tema açılamadı", e.Message); }
            DegisiklikSonrasi();
        }
        // The in-place rebuild is deferred, so it runs after the caller's click handling.
        BeginInvoke(new Action(() => Goster(anahtar, true)));
    }

    /// <summary>
    /// Desktop status header on the Windows library page: warnings for a missing player component
    /// or a conflicting wallpaper app, one line per screen when on, and pick-file and switch-off
    /// buttons.
    /// </summary>
    private void DuvarDurumu()
    {
        var duvar = DuvarAyar.Oku();
        var ekranlar = MasaEkrani.Liste();
        if (!DuvarMotoru.OynaticiVar)
            Ekle(new Bant("Video arka plan için Windows Media Player bileşeni gerekiyor ve bu bilgisayarda yok. Ayarlar > Uygulamalar > İsteğe bağlı özellikler'den \"Windows Media Player Legacy\"yi ekle. Resim arka planlar yine çalışır.", R.Sari));
        if (duvar.Acik && DuvarMotoru.WallpaperEngineAcik)
            Ekle(new Bant("Wallpaper Engine açık. QuaraNix'in videosu onun üstünde oynar ama ikisi birlikte ekran kartını boşuna yorar; Wallpaper Engine'i kapatman iyi olur.", R.Sari));
        Ekle(new Baslik("Masaüstü arka planın", duvar.Acik
            ? "Video arka plan simgelerin arkasında oynar: masaüstü o ekranda görünüyorsa oynar, pencereler ya da oyun ekranı tamamen kaplayınca durur."
            : "Kapalı: Windows'un kendi duvar kağıdı duruyor. Aşağıdan bir video seç ya da bilgisayarından ekle." + (ekranlar.Count > 1 ? " Birden fazla ekranın var; seçince hangi ekrana koyacağını sorar." : "")));
        if (duvar.Acik)
            foreach (var m in ekranlar)
            {
                var ekran = duvar.Cozum(m.Kimlik);
                // A screen without its own entry shows the Windows wallpaper. A name carrying
                // "(hazırlanıyor)" gets the note that the video is still downloading.
                string ad = ekran == null ? "Windows'un kendi duvar kağıdı"
                    : (ekran.Ad != "" ? ekran.Ad : Path.GetFileName(ekran.Dosya)) + (ekran.Ad.Contains("(hazırlanıyor)") ? " · video iniyor, inince kendiliğinden geçer" : "");
                Ekle(new Paragraf((ekranlar.Count > 1 ? m.No + ". ekran · " + m.Ad + (m.Ana ? " (ana)" : "") + ": " : "Şu an: ") + ad, R.Ikincil));
            }
        var satir = duvar.Acik
            ? new DugmeSatiri(new Dugme("Bilgisayarından seç", "\uE8E5") { Renk = R.Vurgu }, new Dugme("Kapat", "\uE711") { Ikincil = true, Renk = R.Kirmizi })
            : new DugmeSatiri(new Dugme("Bilgisayarından seç", "\uE8E5") { Renk = R.Vurgu });
        satir.Tik = n => BeginInvoke(new Action(() =>
        {
            // Button 0 picks a file; the only other button, shown only when on, switches a screen
            // off.
            if (n == 0) { DuvarDosyaSec(); return; }
            DuvarKapat();
        }));
        Ekle(satir);
    }

    /// <summary>Birden fazla ekran varsa hangisinin seçileceğini sorar; tek ekranda "*" döner, vazgeçilirse null.</summary>
    private string EkranSec(string baslik, Func<MasaEkrani.Bilgi, bool> uygun = null)
    {
        var ekranlar = MasaEkrani.Liste();
        if (uygun != null)
        {
            var uyanlar = ekranlar.Where(uygun).ToList();
            if (uyanlar.Count == 1) return uyanlar[0].Kimlik;
        }
        if (ekranlar.Count <= 1) return "*";
        var duvar = DuvarAyar.Oku();
        var resimler = new Dictionary<string, Image>();
        foreach (var m in ekranlar)
        {
            Image resim = null;
            var ekran = duvar.Cozum(m.Kimlik);
            if (ekran != null && ekran.Youtube != "") resim = KapakResmi(ekran.Youtube);
            if (resim == null && ekran != null) resim = KucukResim(ekran.Dosya);
            if (resim == null) resim = KucukResim(MasaEkrani.Resim(m.Kimlik));
            if (resim != null) resimler[m.Kimlik] = resim;
        }
        try
        {
            using (var secici = new EkranSecici(baslik, ekranlar, resimler))
            {
                secici.ShowDialog(this);
                return secici.Secim;
            }
        }
        finally { foreach (var r in resimler.Values) r.Dispose(); }
    }

    /// <summary>
    /// Thumbnail of an image file, at most 360 px wide: 1920×1080 becomes 360×202, smaller images
    /// keep their size. Videos, missing files and unreadable images give null.
    /// </summary>
    private static Image KucukResim(string yol)
    {
        try
        {
            if (string.IsNullOrEmpty(yol) || !File.Exists(yol) || ArkaPlan.VideoMu(yol)) return null;
            using (var ms = new MemoryStream(File.ReadAllBytes(yol)))
            using (var img = Image.FromStream(ms))
            {
                double oran = Math.Min(1d, 360d / img.Width);
                return new Bitmap(img, Math.Max(1, (int)(img.Width * oran)), Math.Max(1, (int)(img.Height * oran)));
            }
        }
        catch { return null; }
    }

    /// <summary>
    /// Picks a local video or image and applies it through DuvarUygula with no YouTube id.
    /// </summary>
    private void DuvarDosyaSec()
    {
        var d = new OpenFileDialog { Title = "Masaüstü arka planı seç", Filter = "Video ya da resim (*.mp4;*.m4v;*.mov;*.wmv;*.jpg;*.jpeg;*.png;*.bmp)|*.mp4;*.m4v;*.mov;*.wmv;*.jpg;*.jpeg;*.png;*.bmp" };
        string yol;
        using (d) { if (d.ShowDialog(this) != DialogResult.OK) return; yol = d.FileName; }
        DuvarUygula(yol, "", "yerel", "Dosya · " + Path.GetFileName(yol));
    }

    /// <summary>
    /// Picks a library video for the desktop. A prepared file is applied at once; otherwise the
    /// cover is fetched in the background and shown as the wallpaper while the video is downloaded.
    /// </summary>
    private void DuvarSec(string id, string baslik)
    {
        string ad = "YouTube · " + (baslik.Length > 60 ? baslik.Substring(0, 60) + "…" : baslik);
        string hazir = YtArkaPlan.HazirDosya(id);
        if (hazir != null) { DuvarUygula(hazir, id, "youtube", ad); return; }
        // The player check comes before the screen question, so nothing is asked when video cannot
        // play.
        if (!DuvarMotoru.OynaticiVar) { OynaticiYok(); return; }
        string kimlik = EkranSec("Hangi ekrana koyalım?");
        if (kimlik == null) return;
        ThreadPool.QueueUserWorkItem(_ =>
        {
            string kapak = YtArkaPlan.KapakAl(id);
            try
            {
                BeginInvoke(new Action(() =>
                {
                    if (kapak == null)
                    {
                        Diyalog.Bilgi(this, "Seçilemedi", "Videonun kapak resmi alınamadı. İnternetini kontrol edip tekrar dene.");
                        return;
                    }
                    DuvarKoy(kimlik, kapak, id, "youtube", ad + " (hazırlanıyor)");
                    ThreadPool.QueueUserWorkItem(__ => { try { YtArkaPlan.Denetle(); } catch { } });
                }));
            }
            catch { }
        });
    }

    private void OynaticiYok()
    {
        Diyalog.Bilgi(this, "Video oynatılamıyor", "Bu bilgisayarda Windows Media Player bileşeni yok. Ayarlar > Uygulamalar > İsteğe bağlı özellikler'den \"Windows Media Player Legacy\"yi ekle.");
    }

    /// <summary>
    /// Refuses videos when the player component is missing, then asks for a screen; a cancelled
    /// question stops there.
    /// </summary>
    private void DuvarUygula(string dosya, string youtube, string kaynak, string ad)
    {
        if (ArkaPlan.VideoMu(dosya) && !DuvarMotoru.OynaticiVar) { OynaticiYok(); return; }
        string kimlik = EkranSec("Hangi ekrana koyalım?");
        if (kimlik == null) return;
        DuvarKoy(kimlik, dosya, youtube, kaynak, ad);
    }

    /// <summary>
    /// Stores the choice for the screen and sets the matching still image. The Windows wallpaper is
    /// saved once before the first change, so it can be restored later.
    /// </summary>
    private void DuvarKoy(string kimlik, string dosya, string youtube, string kaynak, string ad)
    {
        bool video = ArkaPlan.VideoMu(dosya);
        var duvar = DuvarAyar.Oku();
        if (!duvar.OrijinalVar) duvar.OrijinaliSakla();
        // "*" replaces every screen entry; a specific screen replaces only its own entry.
        if (kimlik == "*") duvar.Ekranlar.Clear();
        else duvar.Ekranlar.RemoveAll(e => e.Kimlik == kimlik);
        duvar.Ekranlar.Add(new DuvarAyar.Ekran { Kimlik = kimlik, Dosya = dosya, Youtube = youtube, Kaynak = kaynak, Ad = ad });
        try { duvar.Yaz(); }
        catch (Exception e) { Diyalog.Bilgi(this, "Kaydedilemedi", e.Message); return; }
        // For a video the still image is the cached jpg named after the YouTube id, if any; a
        // local video has none. For an image the file itself is used. Nothing is set when the file
        // does not exist.
        string resim = video ? (youtube != "" ? Path.Combine(YtArkaPlan.Klasor, youtube + ".jpg") : null) : dosya;
        if (resim != null && File.Exists(resim)) MasaEkrani.ResimKoy(kimlik, resim, true);
        // Only videos need the playback engine, which is started on a pool thread.
        if (video) ThreadPool.QueueUserWorkItem(_ => DuvarMotoru.Baslat());
        Goster(anahtar, true);
    }

    /// <summary>
    /// Switches one screen's background off, or all of them. With no screen using a background, the
    /// stored entries are cleared and saved.
    /// </summary>
    private void DuvarKapat()
    {
        var duvar = DuvarAyar.Oku();
        var dolu = MasaEkrani.Liste().Where(m => duvar.Cozum(m.Kimlik) != null).ToList();
        if (dolu.Count == 0)
        {
            duvar.Ekranlar.Clear();
            try { duvar.Yaz(); } catch { }
            Goster(anahtar, true);
            return;
        }
        // With several filled screens, the user picks one of them; with one, it is used directly.
        string kimlik = dolu.Count > 1 ? EkranSec("Hangi ekranın arka planı kapansın?", m => duvar.Cozum(m.Kimlik) != null) : dolu[0].Kimlik;
        if (kimlik == null) return;
        if (kimlik == "*") duvar.Ekranlar.Clear();
        else
        {
            // When an all-screens entry with a file exists, the removed screen gets an entry of
            // its own with no file.
            bool hepsiIcin = duvar.Ekranlar.Any(x => x.Kimlik == "*" && x.Dosya != "");
            duvar.Ekranlar.RemoveAll(x => x.Kimlik == kimlik);
            if (hepsiIcin) duvar.Ekranlar.Add(new DuvarAyar.Ekran { Kimlik = kimlik });
            if (!duvar.Acik) duvar.Ekranlar.Clear();
        }
        // The original wallpaper comes back for that screen, or for all screens once the feature
        // is off.
        duvar.OrijinaleDon(duvar.Acik ? kimlik : "*");
        try { duvar.Yaz(); } catch { }
        Goster(anahtar, true);
    }

    /// <summary>
    /// Install, swap or remove request from a pack tile. Checks in order: valid game folder,
    /// creator membership, then one of three paths: swap, remove or install. Each path confirms and
    /// closes the game before running in Arkada.
    /// </summary>
    private void PackIste(KatalogOge o)
    {
        if (!Yol.FiveMGecerli(Yol.FiveMApp))
        {
            if (!Diyalog.Sor(this, "FiveM bulunamadı", "FiveM'i varsayılan yerinde (" + Yol.FiveMApp + ") bulamadık. FiveM kuruluysa klasörünü seç: içinde FiveM.exe ve FiveM.app olan klasör.", "Klasörü seç", "Vazgeç")) return;
            if (!FiveMKlasoruSec()) return;
        }
        // Local packs and packs without a creator skip the membership check.
        var yapimci = string.IsNullOrEmpty(o.Yapimci) || o.Yerel ? null : Veri.Yapimcilar.FirstOrDefault(x => x.Id == o.Yapimci);
        // The gate does not apply to the pack already installed, so it can still be removed.
        if (yapimci != null && yapimci.SunucuSarti && !yapimci.Uye && PackMotoru.KuruluId != o.Id)
        {
            if (yapimci.YenidenGiris)
            {
                if (Diyalog.Sor(this, o.Ad, yapimci.Ad + " pack'leri " + yapimci.Ad + " Discord sunucusundakilere açık. Sunucuda olduğunu görebilmemiz için QuaraNix'e bir kere yeniden giriş yapman gerekiyor.", "Yeniden giriş yap", "Vazgeç"))
                { YenidenGirisYap(); return; }
            }
            else if (Diyalog.Sor(this, o.Ad, yapimci.Ad + " pack'lerini kullanmak için " + yapimci.Ad + " Discord sunucusunda olman gerekiyor. Sunucuya katıldıktan sonra " + yapimci.Ad + " sayfasındaki \"Katıldım, kontrol et\" düğmesine bas.", "Sunucuya katıl", "Vazgeç"))
                DavetAc(yapimci);
            return;
        }
        // Only one pack can be installed. A different installed pack leads to the swap path, which
        // may take a full backup before installing.
        string kurulu = PackMotoru.KuruluId;
        if (kurulu != null && kurulu != o.Id)
        {
            bool yd;
            var eski = Veri.Bul(kurulu);
            string eskiAd = eski != null ? eski.Ad : "Kurulu pack";
            if (!Diyalog.Sor(this, o.Ad, eskiAd + " FiveM'den kaldırılıp yerine " + o.Ad + " yüklensin mi?\nAynı anda tek pack olabilir. " + eskiAd + " bilgisayarında saklanır, istediğinde geri yüklersin.\nFiveM açıksa kapatılır.", "Pack'i değiştir", "Vazgeç")) return;
            if (!PackOncesiYedekSor(out yd)) return;
            if (!Kurulum.FivemKapat(this)) return;
            Arkada(durum =>
            {
                if (yd)
                {
                    string hata = TamYedek.Al("pack", durum);
                    // A failed backup stops the install and appends a note that the pack was not
                    // installed.
                    if (hata != null) return hata + "\nPack kurulmadı.";
                }
                return PackMotoru.Kur(o.Id, durum);
            }, o.Ad + " FiveM'e yüklendi", eskiAd + " kaldırıldı. FiveM'i açınca yeni pack görünür.");
            return;
        }
        // Clicking the installed pack removes it; that path asks no backup question.
        bool kaldir = kurulu == o.Id;
        bool kayitli = PackMotoru.Kayitli(o.Id);
        if (kaldir)
        {
            if (!Diyalog.Sor(this, o.Ad, "FiveM'den kaldırılsın mı?\nFiveM eski hâline döner. Pack bilgisayarında saklanır; tekrar yüklerken indirmen gerekmez.", "FiveM'den kaldır", "Vazgeç", R.Kirmizi)) return;
        }
        else if (!Diyalog.Sor(this, o.Ad, (o.Yerel ? "Kendi eklediğin pack FiveM'e yüklenecek."
            : kayitli ? "Bilgisayarındaki kayıtlı kopyadan yüklenecek (değişen dosya varsa sadece o indirilir)."
            : Math.Max(1L, o.Boy / 1048576L) + " MB indirilip FiveM'e yüklenecek.") + "\nFiveM açıksa kapatılır.", "FiveM'e yükle", "Vazgeç")) return;
        bool yedekAl = false;
        if (!kaldir && !PackOncesiYedekSor(out yedekAl)) return;
        if (!Kurulum.FivemKapat(this)) return;
        Arkada(durum =>
        {
            if (kaldir) return PackMotoru.Kaldir(durum);
            if (yedekAl)
            {
                string hata = TamYedek.Al("pack", durum);
                if (hata != null) return hata + "\nPack kurulmadı.";
            }
            return PackMotoru.Kur(o.Id, durum);
        }, kaldir ? o.Ad + " kaldırıldı" : o.Ad + " FiveM'e yüklendi",
            kaldir ? "FiveM eski hâline döndü; pack bilgisayarında saklanıyor." : "FiveM'i açınca görünür.");
    }

    /// <summary>
    /// Runs after any toggle: repaints grids, relays out and repaints the menu. If the
    /// reload-relevant snapshot changed while the helper is open, it marks a reload as pending.
    /// </summary>
    private void DegisiklikSonrasi()
    {
        foreach (Control c in sayfa.Controls)
        {
            var izgara = c as KutuIzgara;
            if (izgara != null) izgara.HepsiniCiz();
        }
        Yerlestir();
        menu.Invalidate();
        string durum = YenilemeDurumu();
        if (durum != sonYenilemeDurumu && Yardimci.Acik()) yenilemeBekliyor = true;
        sonYenilemeDurumu = durum;
        YenidenDurumu();
    }

    /// <summary>Yeni QuaraNix sürümü hazırsa yeniden başlatmayı teklif et; reddederse çıkışta uygulanır.</summary>
    private void ProgramGuncellemesiHazir()
    {
        if (guncellemeSoruldu || Guncelleyici.Bekleyen == null) return;
        guncellemeSoruldu = true;
        if (!Diyalog.Sor(this, "QuaraNix güncellemesi hazır",
            "Yeni sürüm" + (Guncelleyici.Surum != "" ? " (" + Guncelleyici.Surum + ")" : "") + " indirildi ve doğrulandı. Şimdi yeniden başlatılsın mı? \"Sonra\" dersen QuaraNix kapanınca kendini günceller.",
            "Yeniden başlat", "Sonra")) return;
        if (!Guncelleyici.Uygula())
        { Diyalog.Bilgi(this, "Güncellenemedi", "QuaraNix'in dosyası değiştirilemedi (klasör yazmaya kapalı olabilir). Siteden yeni sürümü indirebilirsin."); return; }
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                Application.ExecutablePath, "--yeniden")
            { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
        }
        catch { }
        Application.Exit();
    }

    /// <summary>Pencere kapanırken bekleyen güncellemeyi uygular.</summary>
    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // The pending update is applied on close; failures are ignored, so closing is never
        // blocked.
        try { Guncelleyici.Uygula(); } catch { }
        base.OnFormClosed(e);
    }

    /// <summary>
    /// Raises the curtain over everything with a message and clears any waiting state.
    /// </summary>
    private void PerdeGoster(string mesaj)
    {
        perde.Mesaj = mesaj;
        perde.Bekliyor = false;
        perde.Visible = true;
        perde.BringToFront();
        perde.Invalidate(true);
    }

    /// <summary>
    /// Runs the browser login in the background; a second click while waiting is ignored. A login
    /// that succeeds but gets 401 from Dogrula means the account is not on the access list.
    /// </summary>
    private void PerdeGiris()
    {
        if (perde.Bekliyor) return;
        perde.Bekliyor = true;
        perde.Mesaj = "Tarayıcıda açılan Discord sayfasında izin ver; sonra buraya dön.";
        perde.Invalidate(true);
        ThreadPool.QueueUserWorkItem(_ =>
        {
            var hata = Hesap.Giris(m => { });
            if (hata == null && Hesap.Dogrula() == 401)
                hata = "Bu Discord hesabı QuaraNix erken erişim listesinde değil. Davet için QuaraNix'in sahibine yaz.";
            try { BeginInvoke(new Action(() =>
            {
                perde.Bekliyor = false;
                if (hata != null) { perde.Mesaj = hata; perde.Hata = true; perde.Invalidate(true); return; }
                perde.Hata = false;
                perde.Visible = false;
                Activate();
                // Services that the constructor starts only when signed in are started here after
                // a successful login, followed by a site refresh and the home page.
                if (ImlecAyar.Oku().Acik) ImlecPenceresi.Baslat();
                GorevCubugu.Baslat();
                if (Deneysel.Acik) OBSMotoru.Baslat();
                Veri.KatalogYukle();
                menu.Invalidate();
                SiteyiYenile();
                Goster("ana");
            })); }
            catch { perde.Bekliyor = false; }
        });
    }

    /// <summary>Kayıtlı token'ın hâlâ geçerli olduğunu tek istekle doğrular.</summary>
    private void OturumuDogrula()
    {
        ThreadPool.QueueUserWorkItem(_ =>
        {
            int kod = Hesap.Dogrula();
            try { BeginInvoke(new Action(() =>
            {
                if (kod == 401) PerdeGoster("Oturumun sona erdi ya da hesabın erken erişim listesinde değil. Tekrar giriş yap.");
                else if (kod == 200) Goster(anahtar);
            })); }
            catch { }
        });
    }

    /// <summary>
    /// Account-card login. The waiting flag is shown by rebuilding the page. After a successful
    /// login, a second background step fetches the cloud backup, offers to restore it, or uploads
    /// the current selections when the site reports no backup.
    /// </summary>
    private void GirisYap()
    {
        if (Hesap.GirisBekleniyor) return;
        Hesap.GirisBekleniyor = true;
        Goster(anahtar);
        ThreadPool.QueueUserWorkItem(_ =>
        {
            var hata = Hesap.Giris(m => { });
            try { BeginInvoke(new Action(() =>
            {
                Hesap.GirisBekleniyor = false;
                if (hata != null)
                {
                    Diyalog.Bilgi(this, "Giriş yapılamadı", hata);
                }
                else
                {
                    Activate();
                    /* Bulutta yedek varsa geri yüklemeyi sor; site yedek yok derse şimdiki seçimleri yedekle. */
                    ThreadPool.QueueUserWorkItem(__ =>
                    {
                        Dictionary<string, object> vt;
                        // "No backup" is detected by comparing the returned message with
                        // Hesap.YedekYokMesaji; other errors neither restore nor upload.
                        bool yok = Hesap.YedekAl(out vt) == Hesap.YedekYokMesaji;
                        try { BeginInvoke(new Action(() =>
                        {
                            if (vt != null && Diyalog.Sor(this, "Hoş geldin, " + Hesap.Ad,
                                "Bulutta yedeğin var" + (Veri.S(vt, "sunucuTarihi") != "" ? " (" + Veri.S(vt, "sunucuTarihi")
                                    .Replace("T", " ").Substring(0, 16) + ")" : "") + ". Şimdi geri yüklensin mi?",
                                "Geri yükle", "Şimdi değil"))
                                Diyalog.Bilgi(this, "Geri yüklendi", Hesap.Uygula(vt));
                            else if (yok) BulutaYedekle(false);
                            Goster(anahtar);
                        })); }
                        catch { }
                    });
                }
                Goster(anahtar);
            })); }
            catch { Hesap.GirisBekleniyor = false; }
        });
    }

    /// <summary>Eklenti/tema seçimlerini buluta yedekler. Giriş yoksa bir şey yapmaz.</summary>
    /// <param name="elle">Kullanıcı düğmeye bastı mı; öyleyse sonuç gösterilir</param>
    private void BulutaYedekle(bool elle)
    {
        if (!Hesap.Girisli || Interlocked.Exchange(ref yedekleniyor, 1) == 1) return;
        Dictionary<string, object> vt;
        try { vt = Hesap.YedekTopla(); }
        catch { yedekleniyor = 0; return; }
        ThreadPool.QueueUserWorkItem(_ =>
        {
            var hata = Hesap.Yedekle(vt, elle);
            try { BeginInvoke(new Action(() =>
            {
                yedekleniyor = 0;
                if (elle) Diyalog.Bilgi(this, hata == null ? "Yedeklendi" : "Yedeklenemedi",
                    hata ?? "Seçimlerin buluta kaydedildi (" + Hesap.SonYedek + ").");
                // Only the account card is repainted, and only on the home page where it exists.
                if (anahtar == "ana") foreach (Control c in sayfa.Controls) if (c is HesapKarti) c.Invalidate();
            })); }
            catch { yedekleniyor = 0; }
        });
    }

    /// <summary>
    /// Restores from the cloud inside Arkada. Fetching runs on the worker; applying runs on the UI
    /// thread through Invoke, which blocks the worker until the summary is ready.
    /// </summary>
    private void BuluttanGeriYukle()
    {
        if (!Diyalog.Sor(this, "Buluttan geri yüklensin mi?", "FiveM ve Discord eklenti/tema seçimlerin buluttaki yedekle değiştirilir. Discord açıksa yeniden başlatman gerekir.", "Geri yükle", "Vazgeç")) return;
        Arkada(durum =>
        {
            Dictionary<string, object> vt;
            durum("Yedek alınıyor...");
            var hata = Hesap.YedekAl(out vt);
            if (hata != null) return hata;
            string ozet = null;
            Invoke(new Action(() => ozet = Hesap.Uygula(vt)));
            // The summary is stored where Arkada reads its success text, since null is passed as
            // basariMetin.
            sonGeriYukleme = ozet;
            return null;
        }, "Geri yüklendi", null);
    }

    /// <summary>
    /// One periodic pass. The worker runs the slow checks on staggered tik schedules; the UI thread
    /// then applies their results, repaints and bumps tik. Errors in each check are ignored
    /// separately, so one failing check does not stop the others.
    /// </summary>
    private void Denetle()
    {
        if (Interlocked.Exchange(ref denetleniyor, 1) == 1) return;
        ThreadPool.QueueUserWorkItem(_ =>
        {
            bool acik = Yardimci.Acik();
            bool guncel = false;
            // tik % 150 == 0 runs about every 5 minutes, including the first pass at tik 0.
            if (tik % 150 == 0) { try { guncel = VencordY.Guncelle(); } catch { } }
            try { YtArkaPlan.Denetle(); } catch { }
            // The wallpaper engine check runs every third pass, about every 6 s, and only when
            // signed in.
            if (Hesap.Girisli && tik % 3 == 0) { try { DuvarMotoru.Denetle(); } catch { } }
            bool yeniSurum = false;
            // The update check runs on pass 2, shortly after start, then about every 30 minutes,
            // and only while no update is already waiting.
            if (tik == 2 || tik % 900 == 0)
            {
                if (Guncelleyici.Bekleyen == null)
                    try { yeniSurum = Guncelleyici.Denetle(); } catch { }
            }
            Dictionary<string, bool> goc = null;
            if (tik % 15 == 0) { try { goc = VencordY.TemaGocuHazirla(); } catch { } }
            PackMotoru.TaramaSonucu tarama = null;
            /* Bir pack sorusu açıkken yeni tarama yapılmaz. */
            if (PackMotoru.Acik && tik % 5 == 1 && !packSorusuAcik)
                try { tarama = PackMotoru.Tara(); } catch { }
            if (tik % 150 == 0) { try { VencordY.OzelEklentileriGuncelle(); } catch { } }
            // Offset by 3 from the plugin update so both are not done on the same pass.
            if (tik % 150 == 3) { try { VencordY.SiteTemalariniGuncelle(); } catch { } }
            try
            {
                BeginInvoke(new Action(() =>
                {
                    // The guard is cleared first, so the next tick can queue a pass even if
                    // something below throws.
                    denetleniyor = 0;
                    if (yeniSurum) ProgramGuncellemesiHazir();
                    if (tarama != null) TaramaSonucuGoster(tarama);
                    // After a theme migration, the local theme list is reloaded and the page
                    // marked for repainting.
                    if (goc != null) { try { VencordY.TemaGocuUygula(goc); } catch { } Veri.DiscordYerelTemalar = VencordY.YerelTemalar(); guncel = true; }
                    if (!acik && yenilemeBekliyor) { yenilemeBekliyor = false; YenidenDurumu(); }
                    // The single "|" makes VencordY.Denetle run on every pass even when guncel is
                    // already true.
                    if (VencordY.Denetle() | guncel)
                    {
                        foreach (Control c in sayfa.Controls) c.Invalidate(true);
                        menu.Invalidate();
                    }
                    if (tik % 30 == 0) VencordY.SurumleriOnar();
                    YenidenDurumu();
                    // tik is incremented before the test, so the automatic backup runs every 15
                    // passes, about every 30 s.
                    if (++tik % 15 == 0) BulutaYedekle(false);
                    bool site = Veri.AyarYenile();
                    // Snapshots the incompatible list and the core flag before and after
                    // UyumYukle; any difference rebuilds the page, while a settings change alone
                    // only repaints.
                    string eski = string.Join(",", Veri.Uyumsuz) + Veri.Cekirdek;
                    Veri.UyumYukle();
                    bool uyumDegisti = eski != string.Join(",", Veri.Uyumsuz) + Veri.Cekirdek;
                    if (site) sonYenilemeDurumu = YenilemeDurumu();
                    if (site || uyumDegisti)
                    {
                        if (uyumDegisti) Goster(anahtar);
                        else { foreach (Control c in sayfa.Controls) c.Invalidate(true); menu.Invalidate(); }
                    }
                }));
            }
            catch { denetleniyor = 0; }
        });
    }

    /// <summary>
    /// Takes the reload snapshot and relays out once the window has its final size.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        sonYenilemeDurumu = YenilemeDurumu();
        Yerlestir();
    }

    protected override void OnResizeEnd(EventArgs e)
    {
        base.OnResizeEnd(e);
        Yerlestir();
    }

    /// <summary>
    /// Comma-joined "id=state" pairs for every plugin and theme flagged Yenile; DegisiklikSonrasi
    /// compares two of these strings to spot changes that need a helper reload.
    /// </summary>
    private static string YenilemeDurumu()
        => string.Join(",", Veri.Eklentiler.Concat(Veri.Temalar).Where(o => o.Yenile)
            .Select(o => o.Id + "=" + Veri.Acik(o.Id)));

    /// <summary>
    /// Shows the helper reload button while a reload is pending, and the Discord restart button
    /// while a restart is pending and Discord is open. The top bar is rearranged only when either
    /// visibility changes.
    /// </summary>
    private void YenidenDurumu()
    {
        bool goster = yenilemeBekliyor;
        bool discord = VencordY.Bekliyor && VencordY.DiscordAcik;
        if (ust.Yeniden.Visible != goster || ust.DiscordYeniden.Visible != discord)
        {
            ust.Yeniden.Visible = goster;
            ust.DiscordYeniden.Visible = discord;
            ust.Duzenle();
        }
    }

    /// <summary>
    /// Discord overview: install card and shortcuts whose subtitles are computed when drawn.
    /// </summary>
    private void DiscordSayfasi()
    {
        ust.Metin = "Discord";
        ust.Alt = "Eklentiler, temalar ve yazı fontları, Discord'u kapatmadan";

        SiteUyarisi();
        Ekle(new VencordKarti { Kur = VencordKur, Kaldir = DiscordKaldir, Yeniden = DiscordYenidenBaslat });

        Ekle(new Baslik("Kısayollar"));
        // The plugin count covers both the regular and the custom lists, as open out of total.
        Ekle(new Baglantilar(k => menu.Sec(k),
            Tuple.Create<string, string, string, Func<string>>("discord/plugins", "Eklentiler", "\uEA86", () => Veri.DiscordEklentiler.Concat(Veri.DiscordOzelEklentiler).Count(o => Veri.Acik(o.Id)) + " / " + (Veri.DiscordEklentiler.Count + Veri.DiscordOzelEklentiler.Count) + " açık"),
            Tuple.Create<string, string, string, Func<string>>("discord/themes", "Temalar", "\uE790", () => VencordY.AcikTemaSayisi + " tema açık"),
            Tuple.Create<string, string, string, Func<string>>("discord/fonts", "Fontlar", "\uE8D2", () => YaziTemasi.Ozet()),
            Tuple.Create<string, string, string, Func<string>>("discord/custom", "Kendi Teman", "\uE91B", () => ArkaPlan.Oku().Ozet())));
    }

    /// <summary>Discord sayfalarının ortak kısa uyarısı.</summary>
    private void DiscordUyari()
    {
        SiteUyarisi();
        if (!VencordY.DiscordVar)
            Ekle(new Bant("Bu bilgisayarda Discord bulunamadı.", R.Sari, "Discord sayfasına git", () => menu.Sec("discord")));
        else if (!VencordY.Kurulu)
            Ekle(new Bant("QuaraNix Discord kurulu değil. Eklenti ve temaları açmak için önce kur.", R.Sari, "Discord sayfasına git", () => menu.Sec("discord")));
    }

    /// <summary>
    /// Custom and regular plugin grids share one search box. Headings are added only when both
    /// lists have entries; otherwise the non-empty grid, or the regular one, is added alone.
    /// </summary>
    private void DiscordEklentiSayfasi()
    {
        ust.Metin = "Discord · Eklentiler";
        ust.Alt = "Eklentiler Discord açıkken uygulanır; yeniden başlatma gerekirse sağ üstte düğme çıkar";

        DiscordUyari();
        if (Veri.DiscordEklentiler.Count == 0 && Veri.DiscordOzelEklentiler.Count == 0)
        {
            Ekle(new Paragraf("Eklenti listesi henüz alınamadı.", R.Soluk));
            return;
        }
        var ozel = Izgara(Veri.DiscordOzelEklentiler, false);
        var vencord = Izgara(Veri.DiscordEklentiler, false);
        AramaEkle((Veri.DiscordEklentiler.Count + Veri.DiscordOzelEklentiler.Count) + " eklentide ara (ad, açıklama, etiket)",
            ozel, vencord);
        /* Özel eklentiler yukarıda, ayrı başlıkla. */
        if (Veri.DiscordOzelEklentiler.Count > 0 && Veri.DiscordEklentiler.Count > 0)
        {
            Ekle(new Baslik("QuaraNix eklentileri", "Sadece QuaraNix'te; Discord'u kapatmadan açılır."));
            Ekle(ozel);
            Ekle(new Baslik("Diğer eklentiler"));
            Ekle(vencord);
        }
        else Ekle(Veri.DiscordOzelEklentiler.Count > 0 ? ozel : vencord);
    }

    /// <summary>
    /// Themes page with five tabs. Three of them hand over to their own builders and then override
    /// the title; the remaining ones list local or site themes. Tab clicks always navigate to
    /// "discord/themes".
    /// </summary>
    private void DiscordTemaSayfasi()
    {
        var sekmeler = new List<SekmeSatiri.Sekme>
        {
            new SekmeSatiri.Sekme { Anahtar = "quaranix", Metin = "QuaraNix temaları", Renk = R.Vurgu, Resim = R.Logo("quaranix") },
            new SekmeSatiri.Sekme { Anahtar = "kendi", Metin = "Kendi Teman", Renk = R.Vurgu2, Simge = "\uE790" },
            new SekmeSatiri.Sekme { Anahtar = "fontlar", Metin = "Fontlar", Renk = R.Hex("#a78bfa"), Simge = "\uE8D2" },
            new SekmeSatiri.Sekme { Anahtar = "yerel", Metin = "Yerel temalar", Renk = R.Hex("#8d97a9"), Simge = "\uE8B7" },
            new SekmeSatiri.Sekme { Anahtar = "duzenleyici", Metin = "Tema düzenleyici", Renk = R.Hex("#f59e0b"), Simge = "\uE70F" },
        };
        // An unknown tab key falls back to the site themes tab.
        if (!sekmeler.Any(x => x.Anahtar == temaSekme)) temaSekme = "quaranix";
        Ekle(new SekmeSatiri(sekmeler, temaSekme, k => { if (k == temaSekme) return; temaSekme = k; Goster("discord/themes"); }));
        if (temaSekme == "kendi") { KendiTemaSayfasi(); ust.Metin = "Discord · Temalar · Kendi Teman"; return; }
        if (temaSekme == "fontlar") { DiscordFontSayfasi(); ust.Metin = "Discord · Temalar · Fontlar"; return; }
        if (temaSekme == "duzenleyici") { DuzenleyiciSekmesi(); return; }
        ust.Metin = "Discord · Temalar";
        ust.Alt = "Temalar tek tıkla iner ve Discord'u kapatmadan uygulanır; aynı anda birden fazla tema açık olabilir";

        DiscordUyari();
        if (temaSekme == "yerel")
        {
            // Local themes are read again on every build, so files dropped into the folder appear
            // on the next visit.
            Veri.DiscordYerelTemalar = VencordY.YerelTemalar();
            Ekle(new Baslik("Bilgisayarındaki temalar", "Tema klasörüne attığın ya da buradan eklediğin .css temaları burada görünür."));
            Ekle(new DugmeSatiri(new Dugme("Tema dosyası ekle (.css)", "\uE8E5") { Renk = R.Vurgu },
                new Dugme("Tema klasörünü aç", "\uE8B7") { Ikincil = true }) { Tik = n =>
                {
                    // Button 1 opens the theme folder, creating it first; button 0 copies the
                    // chosen .css files into it.
                    if (n == 1)
                    {
                        try { Directory.CreateDirectory(VencordY.TemaKlasoru); System.Diagnostics.Process.Start("explorer.exe", "\"" + VencordY.TemaKlasoru + "\""); } catch { }
                        return;
                    }
                    var o = new OpenFileDialog { Title = "Discord teması seç", Filter = "Discord teması (*.css)|*.css", Multiselect = true };
                    using (o)
                    {
                        if (o.ShowDialog(this) != DialogResult.OK) return;
                        try
                        {
                            Directory.CreateDirectory(VencordY.TemaKlasoru);
                            foreach (var d in o.FileNames)
                            {
                                var taban = Path.GetFileNameWithoutExtension(d);
                                // Each copied file must end in ".theme.css": "dark.css" becomes
                                // "dark.theme.css", while "dark.theme.css" keeps its name.
                                // Existing files are overwritten.
                                var hedef = Path.Combine(VencordY.TemaKlasoru, (taban.EndsWith(".theme", StringComparison.OrdinalIgnoreCase) ? taban : taban + ".theme") + ".css");
                                File.Copy(d, hedef, true);
                            }
                        }
                        catch (Exception e) { Diyalog.Bilgi(this, "Eklenemedi", e.Message); return; }
                        Goster("discord/themes");
                    }
                } });
            var yizgara = Izgara(Veri.DiscordYerelTemalar, true);
            AramaEkle("Yerel temalarda ara", yizgara);
            if (Veri.DiscordYerelTemalar.Count == 0) Ekle(new Paragraf("Henüz yerel tema yok.", R.Soluk));
            else Ekle(yizgara);
            return;
        }
        var izgara = Izgara(Veri.DiscordTemalar, true);
        AramaEkle("QuaraNix temalarında ara", izgara);
        if (Veri.DiscordTemalar.Count == 0) Ekle(new Paragraf("Tema listesi henüz alınamadı; QuaraNix sitesine bağlanınca gelir.", R.Soluk));
        else Ekle(izgara);
    }

    /// <summary>
    /// Windows overview page: three shortcuts with live subtitles.
    /// </summary>
    private void WindowsSayfasi()
    {
        ust.Metin = "Windows";
        ust.Alt = "Windows'un kendisine QuaraNix dokunuşları; oyunlarda devre dışı kalır";

        Ekle(new Baslik("Kısayollar"));
        Ekle(new Baglantilar(k => menu.Sec(k),
            Tuple.Create<string, string, string, Func<string>>("windows/cursor", "İmleç izi", "\uE7C9", () => ImlecAyar.Oku().Acik ? "Açık" : "Kapalı"),
            Tuple.Create<string, string, string, Func<string>>("windows/taskbar", "Görev çubuğu", "\uE75B", () => GorevCubugu.Ozet()),
            Tuple.Create<string, string, string, Func<string>>("windows/library", "Arka plan kütüphanesi", "\uE8B9", () => DuvarAyar.Oku().Ozet())));
    }

    /// <summary>
    /// Taskbar page: icon position and appearance, plus an image section on the new taskbar. Each
    /// choice re-reads the settings, applies them and repaints.
    /// </summary>
    private void GorevCubuguSayfasi()
    {
        ust.Metin = "Windows · Görev çubuğu";
        ust.Alt = "Simgeleri sola al, görev çubuğunu saydamlaştır; QuaraNix kapansa da açık kalır";

        var ayar = GorevCubugu.Oku();
        bool sayda = GorevCubugu.SaydamlikCalisir;
        if (sayda && GorevCubugu.YeniCubuk)
            Ekle(new Bant("Simgeleri sola almak Windows'un kendi ayarıdır, anında uygulanır. Windows 11'in yeni görev çubuğu arka planını kendisi çizdiği için saydamlığı QuaraNix'in görev çubuğu motoru yapar: Windows'un kendi XAML tanılama arayüzüyle Explorer'a bağlanır ve sadece arka planı değiştirir. Normal'e dönünce Windows'un görünümü geri gelir. Windows açılışına eklenmez; QuaraNix'i açınca kendiliğinden başlar.", R.Vurgu));
        else if (sayda)
            Ekle(new Bant("Simgeleri sola almak Windows'un kendi ayarıdır, anında uygulanır. Saydamlık için küçük bir yardımcı arkada çalışır (QuaraNix kapansa da); Windows açılışına eklenmez, QuaraNix'i açınca kendiliğinden başlar.", R.Vurgu));
        else
            Ekle(new Bant("Simgeleri sola almak Windows'un kendi ayarıdır, anında uygulanır.", R.Vurgu));

        Ekle(new Baslik("Simgelerin yeri"));
        var konum = new SecimIzgara { Secili = () => GorevCubugu.Oku().Sol ? "sol" : "orta" };
        konum.Ogeler.Add(new SecimOge { Anahtar = "orta", Ad = "Ortada", Not = "Windows 11'in varsayılanı" });
        konum.Ogeler.Add(new SecimOge { Anahtar = "sol", Ad = "Solda", Not = "Windows 10 gibi" });
        konum.Secildi = o =>
        {
            var g = GorevCubugu.Oku();
            g.Sol = o.Anahtar == "sol";
            GorevCubugu.Uygula(g);
            foreach (Control c in sayfa.Controls) c.Invalidate();
        };
        Ekle(konum);

        Ekle(new Baslik("Görünüm"));
        if (!sayda)
        {
            // Where transparency does not work, a stored non-normal appearance is reset to
            // "normal" and applied, then only a notice is shown.
            if (ayar.Gorunum != "normal") { ayar.Gorunum = "normal"; try { GorevCubugu.Uygula(ayar); } catch { } }
            Ekle(new Bant("Saydamlık bu Windows sürümünde kullanılamıyor (derleme " + GorevCubugu.WindowsDerleme + ").", R.Sari));
            return;
        }
        var gorunum = new SecimIzgara { Secili = () => GorevCubugu.Oku().Gorunum };
        gorunum.Ogeler.Add(new SecimOge { Anahtar = "normal", Ad = "Normal", Not = "Windows'un kendisi" });
        gorunum.Ogeler.Add(new SecimOge { Anahtar = "saydam", Ad = "Tamamen saydam", Not = "Arkası görünür" });
        gorunum.Ogeler.Add(new SecimOge { Anahtar = "bulanik", Ad = "Buzlu cam", Not = "Arkası bulanık görünür" });
        bool resimVar = File.Exists(GorevCubugu.ResimDosyasi);
        // The image option exists only on the new taskbar. Without a saved image its thumbnail is
        // left empty.
        if (GorevCubugu.YeniCubuk)
            gorunum.Ogeler.Add(new SecimOge { Anahtar = "resim", Ad = "Kendi resmin", Not = resimVar ? "Yüklediğin resim" : "Önce aşağıdan resim yükle", Resim = resimVar ? GorevResmiKucuk() : null });
        gorunum.Secildi = o =>
        {
            // Choosing the image option before any image exists opens the loader instead of
            // switching.
            if (o.Anahtar == "resim" && !File.Exists(GorevCubugu.ResimDosyasi)) { GorevResmiYukle(); return; }
            var g = GorevCubugu.Oku();
            g.Gorunum = o.Anahtar;
            GorevCubugu.Uygula(g);
            foreach (Control c in sayfa.Controls) c.Invalidate();
        };
        Ekle(gorunum);

        if (!GorevCubugu.YeniCubuk) return;
        /* Görev çubuğunun gerçek boyutu yazılır ki uygun boyutta resim bulunabilsin. */
        var boy = GorevCubugu.CubukBoyutu();
        // Reduces the taskbar size to its simplest ratio with the gcd: 1920 × 48 has gcd 48 and
        // gives "40:1".
        int ebob = Ebob(boy.Width, boy.Height);
        string oran = (boy.Width / ebob) + ":" + (boy.Height / ebob);
        Ekle(new Baslik("Arka plan resmi", "Görev çubuğunun arkasına kendi resmini koy. Her boyutta resim olur; yükleyince Discord'daki afiş düzenleyici gibi istediğin kısmı seçersin."));
        Ekle(new Bant("Senin görev çubuğun " + boy.Width + " × " + boy.Height + " piksel (en-boy oranı " + oran + ", yaklaşık " + Math.Round((double)boy.Width / boy.Height) + ":1). En net sonuç için bu boyutta ya da iki katı (" + (boy.Width * 2) + " × " + (boy.Height * 2) + ") bir resim kullan. Yapay zekâya çizdirecek ya da internette arayacaksan bu boyutu yaz.",
            R.Vurgu, "Boyutu kopyala", () =>
            {
                try { Clipboard.SetText(boy.Width + "x" + boy.Height + " piksel, ultra geniş panoramik görev çubuğu arka planı (en-boy oranı " + oran + ")"); } catch { }
            }));
        if (resimVar) Ekle(new GorevResimOnizleme(GorevCubugu.ResimDosyasi, boy));
        var resimDugme = resimVar
            ? new DugmeSatiri(new Dugme("Yeni resim yükle", "\uE8E5") { Renk = R.Vurgu }, new Dugme("Kaldır", "\uE74D") { Ikincil = true })
            : new DugmeSatiri(new Dugme("Resim yükle", "\uE8E5") { Renk = R.Vurgu });
        // Button 0 loads a new image; the only other button deletes the file and, if the image
        // look was active, falls back to "normal".
        resimDugme.Tik = n =>
        {
            if (n == 0) { GorevResmiYukle(); return; }
            try { File.Delete(GorevCubugu.ResimDosyasi); } catch { }
            var g = GorevCubugu.Oku();
            if (g.Gorunum == "resim") { g.Gorunum = "normal"; GorevCubugu.Uygula(g); }
            Goster(anahtar);
        };
        Ekle(resimDugme);
    }

    /// <summary>
    /// Euclid's algorithm. Math.Max(1, …) keeps callers from dividing by zero when both sides are
    /// 0; for 1920 and 48 it returns 48.
    /// </summary>
    private static int Ebob(int a, int b) { while (b != 0) { int t = a % b; a = b; b = t; } return Math.Max(1, a); }

    /// <summary>
    /// 240 px wide preview, with height scaled from the source and at least 6: a 1920 × 48 image
    /// gives 240 × 6.
    /// </summary>
    private Image GorevResmiKucuk()
    {
        try
        {
            using (var oncul = new Bitmap(new MemoryStream(File.ReadAllBytes(GorevCubugu.ResimDosyasi))))
                return new Bitmap(oncul, new Size(240, Math.Max(6, 240 * oncul.Height / Math.Max(1, oncul.Width))));
        }
        catch { return null; }
    }

    /// <summary>Resim seçtirir, kırpıcıda istenen kısmı aldırır ve görev çubuğu resmi olarak kaydeder.</summary>
    private void GorevResmiYukle()
    {
        var d = new OpenFileDialog { Title = "Görev çubuğu için resim seç", Filter = "Resim (*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.webp)|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.webp" };
        string yol;
        using (d) { if (d.ShowDialog(this) != DialogResult.OK) return; yol = d.FileName; }
        Image kaynak;
        try { kaynak = Image.FromStream(new MemoryStream(File.ReadAllBytes(yol))); }
        catch { Diyalog.Bilgi(this, "Resim açılamadı", "Bu dosya okunamadı. PNG ya da JPG bir resim seç (WebP'yi Windows açamıyorsa PNG'ye çevir)."); return; }
        var boy = GorevCubugu.CubukBoyutu();
        Bitmap sonuc;
        using (kaynak)
        using (var pen = new GorevResimKirpici(kaynak, boy))
        {
            if (pen.ShowDialog(this) != DialogResult.OK) return;
            sonuc = pen.Sonuc;
        }
        try
        {
            Directory.CreateDirectory(Yol.Cf);
            string gecici = GorevCubugu.ResimDosyasi + ".yeni";
            using (sonuc) sonuc.Save(gecici, System.Drawing.Imaging.ImageFormat.Png);
            if (File.Exists(GorevCubugu.ResimDosyasi)) File.Delete(GorevCubugu.ResimDosyasi);
            File.Move(gecici, GorevCubugu.ResimDosyasi);
        }
        catch (Exception e) { Diyalog.Bilgi(this, "Kaydedilemedi", e.Message); return; }
        var ayar = GorevCubugu.Oku();
        ayar.Gorunum = "resim";
        // A new image switches the appearance to "resim" and applies it right away.
        GorevCubugu.Uygula(ayar);
        Goster(anahtar);
    }

    /// <summary>
    /// Cursor trail page. Each handler re-reads the settings before changing one field; kaydet
    /// saves, refreshes the preview and repaints the page.
    /// </summary>
    private void ImlecSayfasi()
    {
        ust.Metin = "Windows · İmleç izi";
        ust.Alt = "İmleç takibi: imlecin arkasında bir iz ve küçük üçgenler; oyunlarda ve tam ekranda görünmez";
        var ayar = ImlecAyar.Oku();
        var katalog = new KatalogOge
        {
            Id = "win:imlec", Ad = "İmleç Takibi", Uygulama = "windows", Tur = "eklenti",
            Kisa = "İmlecin arkasından ince, yumuşak bir iz (kurdele ya da ipek), çevresinde küçük üçgenler. Masaüstünde ve bütün pencerelerde.",
            Detay = "Fikir Blue Archive duvar kağıtlarının imleç izinden. Oyunlarda görünmez: imleç gizliyken (nişangâh), imleç bir pencereye kilitliyken ya da önde tam ekran bir uygulama varken çizilmez. Fare kancası kullanmaz. QuaraNix kapansa da çalışır; Windows açılışına eklenmez, QuaraNix'i açınca kendiliğinden başlar.",
        };
        var onizleme = new ImlecOnizleme();
        // kaydet uses whatever object ayar points to at call time, so handlers reassign ayar
        // before calling it.
        Action kaydet = () => { ayar.Yaz(); onizleme.AyarYenile(); foreach (Control c in sayfa.Controls) c.Invalidate(); };

        Ekle(Izgara(new[] { katalog }, false));

        Ekle(new Baslik("Canlı deneme", "Ayarları değiştirince kutuda hemen görürsün; masaüstündeki iz de aynısı."));
        Ekle(onizleme);

        Ekle(new Baslik("İz stili"));
        var stil = new SecimIzgara { Secili = () => ayar.Stil };
        foreach (var o in new[] {
            new { A = "yildiz", Ad = "Kuyruklu yıldız", Not = "Parlayan, uca doğru kalınlaşan" },
            new { A = "neon", Ad = "Neon", Not = "Beyaz çekirdek, titreşen hale" },
            new { A = "kivilcim", Ad = "Kıvılcım", Not = "İmleçten ışık noktaları saçar" },
            new { A = "kurdele", Ad = "Kurdele", Not = "İnce, yumuşak şerit" },
            new { A = "ipek", Ad = "İpek", Not = "Saç teli inceliğinde, yumuşak söner" }})
            stil.Ogeler.Add(new SecimOge { Anahtar = o.A, Ad = o.Ad, Not = o.Not });
        stil.Secildi = o => { ayar = ImlecAyar.Oku(); ayar.Stil = o.Anahtar; kaydet(); };
        Ekle(stil);

        Ekle(new Baslik("Renk"));
        var renk = new SecimIzgara { Secili = () => ayar.Renk };
        foreach (var o in new[] {
            new { A = "ba", Ad = "Blue Archive" }, new { A = "quaranix", Ad = "QuaraNix" },
            new { A = "beyaz", Ad = "Beyaz" }, new { A = "pembe", Ad = "Pembe" },
        }) { var ornek = new ImlecAyar { Renk = o.A }; renk.Ogeler.Add(new SecimOge { Anahtar = o.A, Ad = o.Ad, Renk = ornek.Renkler[1] }); }
        renk.Ogeler.Add(new SecimOge { Anahtar = "rgb", Ad = "RGB", Not = "Renkler akar", Resim = GokkusagiResmi() });
        renk.Ogeler.Add(new SecimOge { Anahtar = "ozel", Ad = "Özel renk", Ozel = true, Renk = ayar.Renk == "ozel" ? R.Hex(ayar.OzelRenk) : (Color?)null });
        renk.Secildi = o =>
        {
            ayar = ImlecAyar.Oku();
            if (o.Anahtar == "ozel")
            {
                var secilen = RenkSecici.Sec(this, R.Hex(ayar.OzelRenk));
                if (secilen == null) return;
                // Custom colours are stored as lowercase "#rrggbb". Cancelling the picker keeps
                // the previous colour and preset.
                ayar.OzelRenk = "#" + secilen.Value.R.ToString("x2") + secilen.Value.G.ToString("x2") + secilen.Value.B.ToString("x2");
            }
            ayar.Renk = o.Anahtar;
            kaydet();
            // The custom choice rebuilds the page, so its swatch shows the new colour.
            if (o.Anahtar == "ozel") Goster(anahtar);
        };
        Ekle(renk);

        Ekle(new Baslik("İz uzunluğu"));
        // A length button counts as selected when the stored length is within 0.01 of its value:
        // 0.2, 0.35 or 0.6.
        var uz = new DugmeSatiri(new Dugme("Kısa", null) { Ikincil = Math.Abs(ayar.Uzunluk - 0.2f) > 0.01f },
            new Dugme("Orta", null) { Ikincil = Math.Abs(ayar.Uzunluk - 0.35f) > 0.01f },
            new Dugme("Uzun", null) { Ikincil = Math.Abs(ayar.Uzunluk - 0.6f) > 0.01f });
        uz.Tik = n =>
        {
            ayar = ImlecAyar.Oku();
            ayar.Uzunluk = new[] { 0.2f, 0.35f, 0.6f }[n];
            kaydet();
            Goster(anahtar);
        };
        Ekle(uz);

        Ekle(new Baslik("Parçacıklar", "İmlecin çevresinde beliren küçük üçgenler (Kıvılcım'da ışık noktaları)."));
        var ucgen = new DugmeSatiri(new Dugme("Açık", null) { Ikincil = !ayar.Ucgen }, new Dugme("Kapalı", null) { Ikincil = ayar.Ucgen });
        ucgen.Tik = n =>
        {
            ayar = ImlecAyar.Oku();
            ayar.Ucgen = n == 0;
            kaydet();
            Goster(anahtar);
        };
        Ekle(ucgen);
    }

    /// <summary>OBS Studio'yu indirip kurar.</summary>
    private void OBSYukle()
    {
        if (!Diyalog.Sor(this, "OBS Studio yüklensin mi?", "OBS'nin resmi kurulum dosyası GitHub'dan (obsproject) indirilip sessizce kurulur. Windows yönetici izni isteyecek.", "Yükle", "Vazgeç"))
            return;
        Arkada(durum => OBSKopru.OBSYukle(durum), "OBS Studio yüklendi", "Şimdi köprüyü kurabilirsin.");
    }

    private void OBSKopruKur()
    {
        // If the app is running, the user must agree to close it before installing; if it is not,
        // no question is asked.
        if (OBSMotoru.OBSAcik() && !Diyalog.Sor(this, "OBS kapatılsın mı?", "Köprü OBS kapalıyken kurulur. Açık OBS pencereleri kapatılıp köprüyle yeniden açılacak. Kayıt ya da yayın açıksa önce durdur.", "Kapat ve kur", "Vazgeç"))
            return;
        Arkada(durum => OBSKopru.Kur(durum), "OBS köprüsü kuruldu", "OBS açılıyor. QuaraNix paneli OBS'nin içinde; görünmezse OBS'de Paneller (Docks) menüsünden QuaraNix'i işaretle.");
    }

    private void OBSKopruKaldir()
    {
        if (!Diyalog.Sor(this, "OBS köprüsü kaldırılsın mı?", "QuaraNix paneli OBS'den çıkarılır ve OBS eklentileri kapanır. OBS açıksa kapatılır.", "Kaldır", "Vazgeç", R.Kirmizi)) return;
        Arkada(durum => OBSKopru.Kaldir(durum), "OBS köprüsü kaldırıldı", "OBS normal hâline döndü.");
    }

    /// <summary>
    /// Page for the bridge and replay plugin. A stored bridge that is not running is started on
    /// entry. Without the bridge installed, only the card and a hint are shown.
    /// </summary>
    private void OBSSayfasi()
    {
        ust.Metin = "OBS Studio";
        ust.Alt = "Önce köprü, sonra eklentiler; hepsi OBS'nin içindeki QuaraNix panelinde de görünür";
        var ayar = OBSAyar.Oku();
        if (ayar.KopruKurulu && !OBSMotoru.Calisiyor) OBSMotoru.Baslat();

        Ekle(new OBSKopruKarti { Yukle = OBSYukle, Kur = OBSKopruKur, Kaldir = OBSKopruKaldir });
        if (!OBSKopru.Kurulu)
        {
            Ekle(new Bant(OBSMotoru.OBSYolu() == null ? "OBS Studio bu bilgisayarda yok. Yukarıdan QuaraNix ile yükleyebilirsin." : "Eklentiler köprüyle çalışır. Önce yukarıdan köprüyü kur.", R.Sari));
            return;
        }

        Ekle(new Baslik("OBS Eklentileri", "OBS'nin içindeki QuaraNix panelinde de aynı anda görünür"));
        // Minutes of buffer from stored seconds, at least 1: 300 s gives 5, and 30 s gives 0,
        // raised to 1.
        int maks = Math.Max(1, ayar.TamponSaniye / 60);
        var replay = new KatalogOge
        {
            Id = "obs:replay", Ad = "Geriye dönük kayıt", Uygulama = "obs", Tur = "eklenti",
            Kisa = "Alt+1 … Alt+0: o kadar dakika önceden kayda başlar, sen durdurana kadar sürer.",
            Detay = "OBS son " + maks + " dakikayı hafızada tutar. Alt+3'e basınca kayıt 3 dakika öncesinden başlar ve devam eder; aynı tuşa tekrar basınca, paneldeki Durdur'a ya da OBS'nin Kaydı Durdur düğmesine basınca biter. Geçmiş kısım ve kayıt tek videoda birleşir (ffmpeg ile, yeniden kodlamadan).",
        };
        Ekle(Izgara(new[] { replay }, false));

        // The duration, connection and behaviour sections appear only when the replay plugin is
        // on.
        if (!ayar.ReplayAcik) return;
        Ekle(new Baslik("En fazla kaç dakika geri", "OBS bu kadar dakikayı hafızada tutar; uzun süre daha çok RAM kullanır"));
        int[] maksler = { 1, 2, 3, 5, 10 };
        var sureler = new DugmeSatiri(maksler.Select(m => new Dugme(m + " dk", null) { Ikincil = maks != m }).ToArray());
        // Button index maps to 1, 2, 3, 5 or 10 minutes, stored as seconds.
        sureler.Tik = n =>
        {
            var a = OBSAyar.Oku();
            a.TamponSaniye = maksler[n] * 60;
            a.Yaz();
            Goster(anahtar);
        };
        Ekle(sureler);

        string durum = OBSMotoru.Durum();
        // A status starting with "Bağlı" is shown green, any other non-empty status yellow.
        if (durum != "") Ekle(new Bant(durum, durum.StartsWith("Bağlı") ? R.Yesil : R.Sari));

        Ekle(new Baslik("WebSocket bağlantısı", "Şifre boşsa OBS'nin kendi ayarındaki şifre kullanılır"));
        Ekle(new Bant("Adres: " + ayar.WsAdres + "   Şifre: " + (string.IsNullOrEmpty(ayar.Sifre) ? "OBS'den alınır" : "elle girildi"), R.Soluk));
        var baglan = new DugmeSatiri(new Dugme("Adresi değiştir", null) { Ikincil = true }, new Dugme("Şifre gir", null) { Ikincil = true }, new Dugme("Sıfırla", null) { Ikincil = true });
        // Button 0 edits the address (blank is ignored), button 1 sets the password (an empty one
        // is allowed and kept, cancel is not), and the last resets both to their defaults.
        baglan.Tik = n =>
        {
            var a = OBSAyar.Oku();
            if (n == 0)
            {
                var v = Diyalog.Girdi(this, "WebSocket adresi", "OBS WebSocket adresi:", a.WsAdres, "Kaydet");
                if (!string.IsNullOrWhiteSpace(v)) { a.WsAdres = v.Trim(); a.Yaz(); }
            }
            else if (n == 1)
            {
                var v = Diyalog.Girdi(this, "OBS şifresi", "WebSocket şifresini gir (OBS'dekini kullanmak için boş bırak):", "", "Kaydet");
                if (v != null) { a.Sifre = v; a.Yaz(); }
            }
            else { a.WsAdres = "ws://127.0.0.1:4455"; a.Sifre = ""; a.Yaz(); }
            Goster(anahtar);
        };
        Ekle(baglan);

        Ekle(new Baslik("OBS kapalıysa"));
        var davranis = new DugmeSatiri(new Dugme("Otomatik aç", null) { Ikincil = !ayar.OBSYokBaslat }, new Dugme("Açılmasını bekle", null) { Ikincil = ayar.OBSYokBaslat });
        davranis.Tik = n =>
        {
            var a = OBSAyar.Oku();
            a.OBSYokBaslat = n == 0;
            a.Yaz();
            Goster(anahtar);
        };
        Ekle(davranis);
    }

    /// <summary>İmleç sayfasındaki RGB seçeneği için gökkuşağı dairesi.</summary>
    private static Image GokkusagiResmi()
    {
        if (gokkusagiResmi != null) return gokkusagiResmi;
        var b = new Bitmap(96, 96, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
        using (var g = Graphics.FromImage(b))
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            for (int d = 0; d < 360; d += 3)
                using (var f = new SolidBrush(ImlecAyar.Gokkusagi(d, .85f))) g.FillPie(f, 8, 8, 80, 80, d - 90, 4);
            using (var c = new SolidBrush(Color.FromArgb(70, Color.White))) g.FillEllipse(c, 30, 30, 36, 36);
        }
        return gokkusagiResmi = b;
    }

    /// <summary>
    /// Custom theme page: theme toggle, background choice and a link to the editor. The choice
    /// buttons are YouTube link, file, scene picker and remove.
    /// </summary>
    private void KendiTemaSayfasi()
    {
        ust.Metin = "Discord · Kendi Teman";
        ust.Alt = "Cam kutular aynı kalır, DM'ler üste taşınmaz; arka planı sen seçersin";

        DiscordUyari();
        var ayar = ArkaPlan.Oku();
        var tema = Veri.DiscordTemalar.FirstOrDefault(o => o.Id == "dcs:kendi");
        Ekle(new Bant("Kendi temanı aç, sonra aşağıdan arka planını seç: bir YouTube videosu (sessiz, kesintisiz döner), bilgisayarındaki bir resim, gif ya da video, veya Wallpaper Engine'de yüklü duvar kağıtların. Seçtiğin dosyalar bilgisayarında kalır, hiçbir yere gönderilmez.", R.Vurgu));
        if (tema == null)
            Ekle(new Paragraf("Kendi Teman siteden henüz alınamadı; bağlantı gelince burada görünecek.", R.Soluk));
        else
            Ekle(Izgara(new[] { tema }, true));

        Ekle(new Baslik("Arka plan", "Şu an: " + ayar.Ozet()));
        var dugme = new DugmeSatiri(new Dugme("YouTube linki", "\uE714") { Renk = R.Vurgu }, new Dugme("Bilgisayarımdan", "\uE8B7") { Ikincil = true }, new Dugme("Wallpaper Engine'den seç", "\uE7F4") { Ikincil = true }, new Dugme("Kaldır", "\uE74D") { Ikincil = true });
        dugme.Tik = n =>
        {
            var ar = ArkaPlan.Oku();
            if (n == 0)
            {
                // The prompt is prefilled with the current video's short link when a YouTube
                // background is set.
                var v = Diyalog.Girdi(this, "YouTube linki", "Videonun linkini yapıştır (youtube.com/watch?v=..., youtu.be/..., shorts). Video sessiz ve kesintisiz döner.", ar.Tur == "youtube" ? "https://youtu.be/" + ar.Youtube : "", "Uygula");
                if (string.IsNullOrWhiteSpace(v)) return;
                // Links YoutubeKimligi cannot read are rejected with a message, and nothing is
                // saved.
                string kimlik = ArkaPlan.YoutubeKimligi(v);
                if (kimlik == null)
                {
                    Diyalog.Bilgi(this, "Link anlaşılmadı", "Bu bir YouTube video linki gibi görünmüyor. Videonun sayfasındaki adresi kopyalayıp yapıştır.");
                    return;
                }
                ar.Tur = "youtube";
                ar.Youtube = kimlik;
                ar.Dosya = "";
                ar.Kaynak = "youtube";
                ar.Ad = "YouTube · " + kimlik;
            }
            else if (n == 1)
            {
                var d = new OpenFileDialog { Title = "Arka plan seç", Filter = "Resim, gif ve video|*.jpg;*.jpeg;*.png;*.gif;*.webp;*.bmp;*.mp4;*.webm;*.m4v;*.mov|Tüm dosyalar|*.*" };
                using (d)
                {
                    if (d.ShowDialog(this) != DialogResult.OK) return;
                    if (!ArkaPlan.Destekli(d.FileName))
                    {
                        Diyalog.Bilgi(this, "Bu dosya olmaz", "Resim (jpg, png, gif, webp) ya da video (mp4, webm, mov) seç.");
                        return;
                    }
                    ar.Tur = "dosya";
                    ar.Dosya = d.FileName;
                    ar.Youtube = "";
                    ar.Kaynak = "yerel";
                    ar.Ad = Path.GetFileName(d.FileName);
                }
            }
            else if (n == 2)
            {
                var sec = WallpaperSecici.Sec(this);
                if (sec == null) return;
                // Scenes are stored with their folder and poster; other picks use the returned
                // file, where an exception aborts with a message and null aborts silently.
                if (sec.Sahne)
                {
                    ar.SahneAyarla(sec.Klasor, sec.Ad, ArkaPlan.SahnePosteri(sec.Klasor));
                }
                else
                {
                    string dosya;
                    try { dosya = sec.ArkaDosya; }
                    catch (Exception e) { Diyalog.Bilgi(this, "Sahne açılamadı", e.Message); return; }
                    if (dosya == null) return;
                    ar.Tur = "dosya";
                    ar.Dosya = dosya;
                    ar.Youtube = "";
                    ar.Kaynak = "we";
                    ar.Ad = sec.Ad + (sec.Oynar ? "" : " (sahne)");
                }
            }
            else { ar.Tur = ""; ar.Dosya = ""; ar.Youtube = ""; ar.Ad = ""; ar.Kaynak = ""; }
            try { ar.Yaz(); }
            catch (Exception e) { Diyalog.Bilgi(this, "Kaydedilemedi", e.Message); return; }
            // Removing the background does not switch the theme on. Choosing one does, turning
            // "dcs:quaranix" off first.
            if (ar.Tur != "" && tema != null && !Veri.Acik(tema.Id))
            {
                try
                {
                    if (Veri.Bul("dcs:quaranix") != null && Veri.Acik("dcs:quaranix")) Veri.Degistir("dcs:quaranix", false);
                    Veri.Degistir(tema.Id, true);
                }
                catch (Exception e) { Diyalog.Bilgi(this, "Tema açılamadı", e.Message); }
                DegisiklikSonrasi();
            }
            Goster(anahtar);
        };
        Ekle(dugme);
        Ekle(new Bant("Cam kutuları, fontları ve CSS'i Tema düzenleyicide Discord'unu canlı görerek ayarlarsın.", R.Vurgu,
            "Düzenleyiciye git", () => DuzenleyiciyeGit("kendi")));
    }

    /// <summary>Tema düzenleyici sekmesini verilen tema seçili olarak açar.</summary>
    public void DuzenleyiciyeGit(string tema)
    {
        duzenleTema = string.IsNullOrEmpty(tema) ? "kendi" : tema;
        temaSekme = "duzenleyici";
        if (anahtar != "discord/themes") menu.Sec("discord/themes");
        else Goster(anahtar);
    }

    /// <summary>
    /// Editor tab: pick which theme to edit, then start the editor.
    /// </summary>
    private void DuzenleyiciSekmesi()
    {
        ust.Metin = "Discord · Temalar · Tema düzenleyici";
        ust.Alt = "Discord'unu canlı görerek arka planı, cam kutuları, fontları ve CSS'i ayarla";
        DiscordUyari();

        Ekle(new Baslik("Hangi tema?", "Düzenleyeceğin tema Discord'da açılır; diğer QuaraNix temaları kapanır, fontun kalır."));
        var secim = new SecimIzgara { Secili = () => duzenleTema };
        secim.Ogeler.Add(new SecimOge
        {
            Anahtar = "kendi", Ad = "Kendi Teman", Not = "Kendi arka planın",
            Resim = Veri.DiscordTemalar.Where(o => o.Id == "dcs:kendi").Select(o => Veri.Resim(o)).FirstOrDefault(),
        });
        // Option keys drop the first 4 characters of the theme id, so "dcs:kendi" would give
        // "kendi", matching the fixed first option.
        foreach (var t in Veri.DiscordTemalar.Where(o => o.Id != "dcs:kendi"))
            secim.Ogeler.Add(new SecimOge
            {
                Anahtar = t.Id.Substring(4), Ad = t.Ad, Not = t.Kisa, Resim = Veri.Resim(t),
            });
        secim.Secildi = o => { duzenleTema = o.Anahtar; foreach (Control c in sayfa.Controls) c.Invalidate(); };
        Ekle(secim);

        Ekle(new Paragraf("Başlat'a basınca QuaraNix tam ekran olur ve Discord ortaya oturur. Solda arka plan ve CSS, sağda fontlar ve cam kutular; değiştirdikçe Discord'da hemen görürsün. Bitince üstteki \"Düzenleyiciden çık\"a bas; Discord eski yerine döner.", R.Ikincil));
        Ekle(new DugmeSatiri(new Dugme("Başlat", "\uE768") { Renk = R.Vurgu }) { Tik = n => DuzenleyiciBaslat() });
    }

    /// <summary>Düzenleyiciyi pencerenin içine yerleştirir ve pencereyi tam ekran yapar.</summary>
    private void DuzenleyiciBaslat()
    {
        if (duzenleyici != null) return;
        if (!VencordY.Kurulu)
        { Diyalog.Bilgi(this, "Önce QuaraNix Discord'u kur", "Sol menüde Discord'a tıklayıp QuaraNix Discord'u kur; sonra düzenleyiciyi başlatırsın."); return; }
        try { VencordY.DiscorduAc(); } catch { }
        // The state is saved before maximising, so closing can tell whether to restore it.
        duzenleyiciOncesi = WindowState;
        duzenleyici = new TemaDuzenleyici(duzenleTema, this) { Dock = DockStyle.Fill };
        duzenleyici.Kapandi = () => BeginInvoke(new Action(DuzenleyiciKapat));
        govde.Parent.Controls.Add(duzenleyici);
        duzenleyici.BringToFront();
        ust.Visible = false;
        WindowState = FormWindowState.Maximized;
        duzenleyici.Basla();
    }

    /// <summary>Paneli kaldırır, üst şeridi ve pencere boyutunu geri getirir.</summary>
    private void DuzenleyiciKapat()
    {
        if (duzenleyici == null) return;
        var eski = duzenleyici;
        duzenleyici = null;
        try { if (eski.Parent != null) eski.Parent.Controls.Remove(eski); eski.Dispose(); } catch { }
        ust.Visible = true;
        if (duzenleyiciOncesi != FormWindowState.Maximized
            && WindowState == FormWindowState.Maximized)
            WindowState = FormWindowState.Normal;
        Goster(anahtar);
    }

    /// <summary>
    /// Font and text colour page. Every change goes through ayarla, which requires the client,
    /// saves, repaints and refreshes the restart buttons.
    /// </summary>
    private void DiscordFontSayfasi()
    {
        ust.Metin = "Discord · Fontlar";
        ust.Alt = "QuaraNix teması açıkken yazıların fontu ve rengi; tema kapanınca Discord normale döner";

        DiscordUyari();
        YaziTemasi.Yukle();
        Action<string, string> ayarla = (font, renk) =>
        {
            if (!VencordY.Kurulu)
            { Diyalog.Bilgi(this, "Önce QuaraNix Discord'u kur", "Sol menüde Discord'a tıklayıp QuaraNix Discord'u kur; sonra yazı fontunu buradan seçersin."); return; }
            try { YaziTemasi.Ayarla(font, renk); }
            catch (Exception e) { Diyalog.Bilgi(this, "Kaydedilemedi", e.Message); return; }
            foreach (Control c in sayfa.Controls) c.Invalidate();
            menu.Invalidate();
            YenidenDurumu();
        };
        // A dark text colour only shows with the site theme on; the warning appears when it is
        // off.
        if (YaziTemasi.KoyuMu(YaziTemasi.Renk) && !VencordY.TemaAcik(VencordY.SiteTemaDosyasi("quaranix")))
            Ekle(new Bant("Seçtiğin koyu yazı rengi sadece QuaraNix teması açıkken görünür; şu an font geçerli, renk Discord'un kendisi.", R.Sari));

        Ekle(new Baslik("Font", "Discord'un ad stili fontları ve Google fontları. Kanallar, DM'ler, sohbet, üst çubuk ve üye listesi bu fonta geçer."));
        if (Veri.DiscordFontlar.Count == 0)
            Ekle(new Paragraf("Font listesi henüz alınamadı; QuaraNix sitesine bağlanınca gelir.", R.Soluk));
        else
        {
            // An empty font selects "ggsans"; local fonts select nothing in the site grids, since
            // their keys start with "yerel:".
            Func<string> secili = () => YaziTemasi.Font == "" ? "ggsans" : YaziTemasi.Font.StartsWith("yerel:") ? "" : YaziTemasi.Font;
            var fontlar = new SecimIzgara { Secili = secili };
            // Fonts without a download file go in the first grid; those with one are listed as
            // Google fonts.
            foreach (var f in Veri.DiscordFontlar.Where(x => string.IsNullOrEmpty(x.Dosya)))
                fontlar.Ogeler.Add(new SecimOge
                {
                    Anahtar = f.Id.Substring(4), Ad = f.Ad, Resim = Veri.Resim(f),
                    Not = f.Eksik != "" ? f.Eksik + " harfleri yok" : f.Kisa, NotRenk = f.Eksik != "" ? R.Sari : (Color?)null,
                });
            // The "ggsans" key is stored as an empty font, the same value the selection function
            // maps back.
            fontlar.Secildi = o => ayarla(o.Anahtar == "ggsans" ? "" : o.Anahtar, YaziTemasi.Renk);
            Ekle(fontlar);

            var google = Veri.DiscordFontlar.Where(x => !string.IsNullOrEmpty(x.Dosya)).ToList();
            if (google.Count > 0)
            {
                Ekle(new Baslik("Google fontları", google.Count + " font, hepsinde Türkçe harfler var. Seçince Discord fontu internetten yükler."));
                var gfontlar = new SecimIzgara { Secili = secili };
                foreach (var f in google)
                {
                    var onizlenen = f;
                    gfontlar.Ogeler.Add(new SecimOge
                    {
                        Anahtar = f.Id.Substring(4), Ad = f.Ad,
                        Not = f.Kisa.Replace(" (Google fontu)", ""),
                        Yazi = () => GoogleFontOnizleme.Al(onizlenen),
                    });
                }
                gfontlar.Secildi = o => ayarla(o.Anahtar, YaziTemasi.Renk);
                // Previews load in the background; when one arrives, the grid repaints if it still
                // exists.
                GoogleFontOnizleme.Yuklendi = () => { try { if (gfontlar.IsHandleCreated && !gfontlar.IsDisposed) gfontlar.BeginInvoke(new Action(gfontlar.Invalidate)); } catch { } };
                Ekle(gfontlar);
            }
        }

        Ekle(new Baslik("Bilgisayarındaki fontlar", "Kendi fontunu yükle (.ttf, .otf, .woff, .woff2); Discord'a gömülür, sadece senin bilgisayarında kalır."));
        Ekle(new DugmeSatiri(new Dugme("Bilgisayarımdan font yükle", "\uE8E5") { Renk = R.Vurgu }) { Tik = n =>
        {
            var d = new OpenFileDialog { Title = "Font dosyası seç", Filter = "Font (*.ttf;*.otf;*.woff;*.woff2)|*.ttf;*.otf;*.woff;*.woff2" };
            using (d)
            {
                if (d.ShowDialog(this) != DialogResult.OK) return;
                string ad;
                try { ad = YaziTemasi.YerelFontEkle(d.FileName); }
                catch (Exception e) { Diyalog.Bilgi(this, "Font eklenemedi", e.Message); return; }
                // An added local font is selected at once with a "yerel:" prefix, then the page is
                // rebuilt to list it.
                ayarla("yerel:" + ad, YaziTemasi.Renk);
                Goster(anahtar);
            }
        } });
        var yerel = YaziTemasi.YerelFontlar();
        if (yerel.Count > 0)
        {
            var fontlar = new SecimIzgara { Secili = () => YaziTemasi.Font };
            foreach (var dosya in yerel)
                fontlar.Ogeler.Add(new SecimOge { Anahtar = "yerel:" + dosya, Ad = Path.GetFileNameWithoutExtension(dosya), Not = "Bilgisayarından" });
            fontlar.Secildi = o => ayarla(o.Anahtar, YaziTemasi.Renk);
            Ekle(fontlar);
        }

        bool temaVar = YaziTemasi.TemaVar;
        Ekle(new Baslik("Yazı rengi", temaVar ? "Koyu bir renk seçersen yazılar okunsun diye cam kutular ve arka plan açık renge döner. Rol renkli adlar kendi renginde kalır." : "Kanallar, DM'ler, sohbet ve üye listesindeki yazıların rengi. Rol renkli adlar kendi renginde kalır."));
        var renk = new SecimIzgara();
        var discordRengi = new SecimOge { Anahtar = "", Ad = "Discord'un kendi rengi", Renk = R.Hex("#dbdee1") };
        SecimOge ozel = new SecimOge
        {
            Anahtar = "ozel",
            Ad = "Renk seç",
            Ozel = true,
        };
        renk.Ogeler.Add(discordRengi);
        renk.Ogeler.Add(ozel);
        // The selection function also updates the custom option's swatch and label from the stored
        // colour each time it is asked.
        renk.Secili = () =>
        {
            string deger = YaziTemasi.Renk;
            ozel.Renk = deger != "" ? (Color?)R.Hex(deger) : null;
            ozel.Ad = deger != "" ? "Seçili renk " + deger.ToUpperInvariant() : "Renk seç";
            return deger == "" ? "" : "ozel";
        };
        renk.Secildi = o =>
        {
            // Picking Discord's own colour stores an empty colour.
            if (!o.Ozel) { ayarla(YaziTemasi.Font, ""); return; }
            var secilen = RenkSecici.Sec(this, YaziTemasi.Renk != "" ? R.Hex(YaziTemasi.Renk) : R.Hex("#a78bfa"));
            if (secilen == null) return;
            if (!temaVar)
            {
                /* Tema yokken koyu yazı koyu Discord'da okunmaz. */
                double parlaklik = (0.299 * secilen.Value.R + 0.587 * secilen.Value.G + 0.114 * secilen.Value.B) / 255;
                if (parlaklik < 0.5)
                {
                    Diyalog.Bilgi(this, "Bu renk çok koyu", "Koyu yazı koyu Discord'da okunmaz. Daha açık bir renk seç.");
                    return;
                }
            }
            ayarla(YaziTemasi.Font, "#" + secilen.Value.R.ToString("x2") + secilen.Value.G.ToString("x2") + secilen.Value.B.ToString("x2"));
        };
        Ekle(renk);
    }

    /// <summary>Discord'u yeniden başlatır; Discord kapalıysa sormadan açar.</summary>
    private void DiscordYenidenBaslat()
    {
        if (!VencordY.DiscordAcik && !VencordY.Bekliyor)
        {
            try { VencordY.YenidenBaslat(m => { }); }
            catch { }
            return;
        }
        if (!Diyalog.Sor(this, "Discord yeniden başlatılsın mı?", "Discord kapatılıp açılır; açık sesli sohbetin varsa kısa bir süre düşersin.", "Yeniden başlat", "Vazgeç")) return;
        Arkada(durum => VencordY.YenidenBaslat(durum), "Discord yeniden başlatıldı", "Değişiklikler uygulandı.");
    }

    /// <summary>
    /// Installs or repairs the client after a question whose wording depends on the current state.
    /// An extra line appears when a separate older install exists.
    /// </summary>
    private void VencordKur()
    {
        if (!Diyalog.Sor(this, VencordY.Kurulu ? "QuaraNix Discord onarılsın mı?" : "QuaraNix Discord kurulsun mu?",
            "İstemci QuaraNix sitesinden indirilip Discord'a bağlanır; Discord kapanıp yeniden açılır." +
            (VencordY.EskiVencordVar ? "\nBilgisayardaki ayrı Vencord kurulumu kaldırılır (klasörü QuaraNix\\yedek'e taşınır)." : ""),
            VencordY.Kurulu ? "Onar" : "Kur", "Vazgeç")) return;
        Arkada(durum => VencordY.Kur(durum), "QuaraNix Discord kuruldu", "Discord açıldı. Eklenti ve temaları buradan aç; çoğu Discord'u kapatmadan uygulanır.");
    }

    /// <summary>
    /// Confirms with a red button, then removes the client in the background.
    /// </summary>
    private void DiscordKaldir()
    {
        if (!Diyalog.Sor(this, "QuaraNix Discord kaldırılsın mı?", "Discord normal hâline döner. Eklenti seçimlerin ve temaların bilgisayarında kalır; tekrar kurarsan geri gelir.", "Kaldır", "Vazgeç", R.Kirmizi)) return;
        Arkada(durum => VencordY.Kaldir(durum), "QuaraNix Discord kaldırıldı", "Discord normal hâliyle açıldı.");
    }
}
