using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// The grid of catalogue cards. It is the only place Kutu cards are made: a card is created the
/// first time it is laid out, so a long pack list builds only the Sayfa cards it shows. Suz
/// narrows the list, and the cards' events go on to the page (PackIstek, DepoSilIstek,
/// Degisim). A click on a card opens its detail window.
/// </summary>
class KutuIzgara : Blok
{
    public Action Yerlesim, Degisim;
    public Action<KatalogOge> PackIstek, DepoSilIstek;
    /// <summary>Cards shown at once; "Daha fazla göster" adds as many again. 0 shows all.</summary>
    public int Sayfa;

    const int B = 14;
    readonly List<KatalogOge> ogeler;
    readonly Kutu[] kartlar;
    readonly bool tema;
    readonly Dugme daha;
    List<int> suzulen;
    int acilan = 1;

    public KutuIzgara(IEnumerable<KatalogOge> ogeler, bool tema)
    {
        this.ogeler = ogeler.ToList();
        this.tema = tema;
        kartlar = new Kutu[this.ogeler.Count];
        suzulen = Enumerable.Range(0, this.ogeler.Count).ToList();
        daha = new Dugme("Daha fazla göster", "\uE70D") { Ikincil = true, Visible = false };
        daha.Click += (s, e) => { acilan++; if (Yerlesim != null) Yerlesim(); };
        Controls.Add(daha);
    }

    /// <param name="g">Izgaranın kullanabileceği tam genişlik</param>
    public override int Yerlestir(int g)
    {
        // Önizlemeli kartlar dört sütuna kadar çıkar, düz kartlar üçe.
        int sutun = Math.Max(1, Math.Min(tema ? 4 : 3, (g + B) / ((tema ? 280 : 300) + B)));
        int w = (g - B * (sutun - 1)) / sutun;
        int n = Sayfa > 0 ? Math.Min(suzulen.Count, acilan * Sayfa) : suzulen.Count;
        var gorunen = new HashSet<int>(suzulen.Take(n));
        for (int i = 0; i < kartlar.Length; i++)
            if (kartlar[i] != null && !gorunen.Contains(i)) kartlar[i].Visible = false;

        int y = 0, yeni = 0;
        for (int s = 0; s < n; s += sutun)
        {
            // Satırdaki kartlar en uzununun boyunu alır; kutular hizalı kalsın.
            int son = Math.Min(n, s + sutun), h = 0;
            for (int j = s; j < son; j++) h = Math.Max(h, Kart(suzulen[j], ref yeni).Yukseklik(w));
            for (int j = s; j < son; j++)
            {
                Kutu k = kartlar[suzulen[j]];
                k.SetBounds((j - s) * (w + B), y, w, h);
                k.Visible = true;
            }
            y += h + B;
        }

        // Visible okunmaz: ızgara henüz görünmüyorken hep false döner.
        bool kalan = n < suzulen.Count;
        daha.Visible = kalan;
        if (kalan)
        {
            daha.Text = "Daha fazla göster (" + (suzulen.Count - n) + ")";
            int dw = daha.TercihGenislik();
            daha.SetBounds((g - dw) / 2, y, dw, 38);
            y += 38 + B;
        }
        // Arama hiçbir şey bırakmadıysa tek satırlık yazı.
        if (n == 0) return ogeler.Count > 0 ? 24 : 0;
        return y - B;
    }

    Kutu Kart(int i, ref int yeni)
    {
        if (kartlar[i] != null) return kartlar[i];
        Kutu k = new Kutu(ogeler[i]);
        // Aynı anda gelen kartlar art arda belirir; gecikme on iki karttan sonra artmaz.
        k.Giris(Math.Min(yeni++, 12) * 0.04f);
        k.Degisti += x => { if (Degisim != null) Degisim(); else HepsiniCiz(); };
        k.PackIstendi += x => { if (PackIstek != null) PackIstek(x.O); };
        k.DepoSilIstendi += x => { if (DepoSilIstek != null) DepoSilIstek(x.O); };
        k.DetayIstendi += x => Detay(x.O);
        kartlar[i] = k;
        Controls.Add(k);
        return k;
    }

    /// <summary>
    /// Keeps the items whose name, texts, tags or contents hold metin (case and accents ignored),
    /// and with sadeceAcik only those that are on (for packs: installed). Paging starts over; the
    /// caller lays the page out again.
    /// </summary>
    public void Suz(string metin, bool sadeceAcik)
    {
        string m = (metin ?? "").Trim();
        suzulen = Enumerable.Range(0, ogeler.Count)
            .Where(i => Uyar(ogeler[i], m) && (!sadeceAcik || Veri.Acik(ogeler[i].Id))).ToList();
        acilan = 1;
        Invalidate();
    }

    static bool Uyar(KatalogOge o, string m)
    {
        if (m == "") return true;
        CompareInfo k = CultureInfo.InvariantCulture.CompareInfo;
        return new[] { o.Ad, o.Kisa, o.Detay }.Concat(o.Etiketler).Concat(o.Icerik)
            .Any(s => k.IndexOf(s ?? "", m, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0);
    }

    /// <summary>Repaints every card after a switch changed somewhere.</summary>
    public void HepsiniCiz()
    {
        foreach (Kutu k in kartlar) if (k != null) k.Invalidate();
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.Clear(R.Zemin);
        if (suzulen.Count == 0 && ogeler.Count > 0)
            R.Yaz(e.Graphics, "Aramana uyan bir şey yok.", R.Y(10.5f), new Rectangle(0, 2, Width, 22), R.Soluk, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
    }

    // Ayrıntı penceresi. Pack kurma ve kayıtlı kopyayı silme pencere kapandıktan sonra sayfaya
    // iletilir: ikisi de sayfayı baştan kurabilir.
    void Detay(KatalogOge o)
    {
        Action sonra = null;
        using (DetayPenceresi p = new DetayPenceresi(o))
        {
            p.Kart.Degisti += x => { p.Yerles(); x.Invalidate(); if (Degisim != null) Degisim(); else HepsiniCiz(); };
            p.Kart.PackIstendi += x => { sonra = () => { if (PackIstek != null) PackIstek(o); }; p.Close(); };
            p.Kart.DepoSilIstendi += x => { sonra = () => { if (DepoSilIstek != null) DepoSilIstek(o); }; p.Close(); };
            p.ShowDialog(FindForm());
        }
        if (sonra != null) sonra();
    }

    /// <summary>A dialog holding one wide card in its window layout, scrolling when it is taller than the screen.</summary>
    class DetayPenceresi : Form
    {
        [DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(IntPtr h, int a, ref int v, int boy);

        const int G = 720, K = 16;
        public readonly Kutu Kart;
        readonly Panel kaydir = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = R.Zemin };

        public DetayPenceresi(KatalogOge o)
        {
            Text = o.Ad; ShowIcon = false; ShowInTaskbar = false; MaximizeBox = false; MinimizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog; StartPosition = FormStartPosition.CenterParent;
            BackColor = R.Zemin; KeyPreview = true;
            Kart = new Kutu(o) { Genis = true, Pencerede = true };
            kaydir.Controls.Add(Kart);
            Controls.Add(kaydir);
            Yerles();
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };
        }

        public void Yerles()
        {
            int sinir = Screen.PrimaryScreen.WorkingArea.Height - 120;
            int w = G - 2 * K;
            int h = Kart.Yukseklik(w);
            // Sığmıyorsa kaydırma çubuğu kadar daralır.
            if (h + 2 * K > sinir) { w -= SystemInformation.VerticalScrollBarWidth; h = Kart.Yukseklik(w); }
            Kart.SetBounds(K, K + kaydir.AutoScrollPosition.Y, w, h);
            kaydir.AutoScrollMinSize = new Size(0, h + 2 * K);
            ClientSize = new Size(G, Math.Min(h + 2 * K, sinir));
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            int koyu = 1;
            try { if (DwmSetWindowAttribute(Handle, 20, ref koyu, sizeof(int)) != 0) DwmSetWindowAttribute(Handle, 19, ref koyu, sizeof(int)); } catch { }
            int zemin = 0x00150F0C; try { DwmSetWindowAttribute(Handle, 35, ref zemin, sizeof(int)); } catch { }
        }
    }
}
