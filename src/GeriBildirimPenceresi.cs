/*
 * Shows a modal form where a signed-in user writes up to 2000 characters of feedback of one of
 * four kinds and posts it to the site. The constructor takes a title and a hint from the type key
 * and lays out the text box and buttons. OnPaint draws the title, the hint and a status line,
 * which typing, validation and the send result all update through durum and durumRengi. Gonder
 * validates on the UI thread, posts from a thread-pool thread and marshals the result back with
 * BeginInvoke. Ac shows the form and, after a successful send, a thank-you notice.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

class GeriBildirimPenceresi : Form {
    const int G = 560;

    /// <summary>
    /// Each entry maps a type key to its window title (index 0) and its hint line (index 1); the
    /// key itself is sent as the tur field.
    /// </summary>
    static readonly Dictionary<string, string[]> Turler = new Dictionary<string, string[]> {
        { "hata", new[] { "Hata bildir", "Ne oldu, ne yapıyordun? Hata mesajı çıktıysa aynen yaz." } },
        { "bug", new[] { "Bug bildir", "Hangi sayfada, ne garip davrandı? Adım adım yazarsan hızlı düzeltiriz." } },
        { "oneri", new[] { "Öneri bildir", "QuaraNix'e ne eklensin ya da ne değişsin?" } },
        { "yorum", new[] { "Yorum bildir", "QuaraNix hakkında düşündüklerini yaz." } }
    };

    readonly string tur, baslik, aciklama;
    readonly TextBox kutu;
    readonly Dugme gonder;
    bool gonderildi;
    string durum = "";
    Color durumRengi = R.Soluk;

    [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(IntPtr h, int a, ref int v, int boy);
    [System.Runtime.InteropServices.DllImport("uxtheme.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    static extern int SetWindowTheme(IntPtr h, string uygulama, string kimlik);

    GeriBildirimPenceresi(string tur) {
        // An unknown key falls back to the comment type, so the two lookups below always find an
        // entry.
        this.tur = Turler.ContainsKey(tur) ? tur : "yorum";
        baslik = Turler[this.tur][0];
        aciklama = Turler[this.tur][1];
        Text = "QuaraNix";
        ShowIcon = false; ShowInTaskbar = false; MaximizeBox = false; MinimizeBox = false;
        FormBorderStyle = FormBorderStyle.FixedDialog; StartPosition = FormStartPosition.CenterParent;
        BackColor = R.Zemin; ForeColor = R.Metin; Font = R.Y(10.5f);
        KeyPreview = true; DoubleBuffered = true;

        kutu = new TextBox {
            Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true, MaxLength = 2000,
            BackColor = R.KartUst, ForeColor = R.Metin, BorderStyle = BorderStyle.FixedSingle,
            Font = R.Y(11f), Bounds = new Rectangle(28, 92, G - 56, 200)
        };
        // Each edit replaces any earlier error with a character counter in the muted colour, e.g.
        // 42 / 2000; Invalidate is needed because the status is painted, not a control.
        kutu.TextChanged += delegate { durum = kutu.TextLength + " / 2000"; durumRengi = R.Soluk; Invalidate(); };
        Controls.Add(kutu);

        // The buttons sit 34 pixels below the 200-pixel text box that starts at 92, which leaves
        // room for the status line drawn at 298.
        int butonY = 92 + 200 + 34;
        gonder = new Dugme("Gönder", null) { Renk = R.Vurgu, YaziRengi = Color.Black };
        gonder.Size = new Size(Math.Max(110, gonder.TercihGenislik()), 40);
        gonder.Location = new Point(G - 28 - gonder.Width, butonY);
        gonder.Click += delegate { Gonder(); };
        Controls.Add(gonder);
        Dugme vazgec = new Dugme("Vazgeç", null) { Ikincil = true };
        vazgec.Size = new Size(Math.Max(100, vazgec.TercihGenislik()), 40);
        vazgec.Location = new Point(gonder.Left - 10 - vazgec.Width, butonY);
        vazgec.Click += delegate { Close(); };
        Controls.Add(vazgec);

        ClientSize = new Size(G, butonY + 40 + 24);
        // Ctrl+Return sends and suppresses the keypress, so no newline reaches the multiline box;
        // it is ignored while the button is disabled, so a pending send cannot start again. A
        // plain Return still types a newline.
        KeyDown += delegate(object s, KeyEventArgs a) {
            if (a.KeyCode == Keys.Escape) Close();
            else if (a.KeyCode == Keys.Return && a.Control) { a.SuppressKeyPress = true; if (gonder.Enabled) Gonder(); }
        };
    }

    void Gonder() {
        string metin = kutu.Text.Trim();
        // The text is trimmed first, so fewer than three non-blank characters only shows a warning
        // and nothing is sent.
        if (metin.Length < 3) { durum = "Birkaç kelime yaz."; durumRengi = R.Sari; Invalidate(); return; }
        if (!Hesap.Girisli) { durum = "Göndermek için QuaraNix'e giriş yapmış olman gerekiyor."; durumRengi = R.Kirmizi; Invalidate(); return; }
        // The button and the box are locked before the request and unlocked only on failure, so
        // the text cannot change while a send is pending.
        gonder.Enabled = false; kutu.ReadOnly = true;
        durum = "Gönderiliyor..."; durumRengi = R.Soluk; Invalidate();
        string govde = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(
            new Dictionary<string, object> { { "tur", tur }, { "metin", metin }, { "surum", Guncelleyici.BuSurum } });
        // The token is read here on the UI thread, and the worker captures it together with the
        // already serialized body.
        string token = Hesap.Token;
        System.Threading.ThreadPool.QueueUserWorkItem(delegate {
            string hata = null;
            try {
                int kod;
                string cevap = CfSite.Istek("POST", "/api/geri-bildirim", govde, token, out kod);
                // For a non-200 reply the message comes from the response's hata field, or, if
                // that is empty, from a generic text with the status code, e.g. 500.
                if (kod != 200) { hata = Veri.S(Veri.Json(cevap), "hata"); if (hata == "") hata = "Site hata verdi (" + kod + ")"; }
            } catch (Exception ex) { hata = "QuaraNix sitesine ulaşılamadı: " + ex.Message; }
            try {
                // The result is handled on the UI thread; the catch covers a form that was closed
                // and disposed before the request ended, where BeginInvoke throws.
                BeginInvoke((Action)delegate {
                    if (hata == null) { gonderildi = true; Close(); return; }
                    gonder.Enabled = true; kutu.ReadOnly = false;
                    durum = hata; durumRengi = R.Kirmizi; Invalidate();
                });
            } catch { }
        });
    }

    protected override void OnHandleCreated(EventArgs e) {
        base.OnHandleCreated(e);
        int koyu = 1;
        try { if (DwmSetWindowAttribute(Handle, 20, ref koyu, sizeof(int)) != 0) DwmSetWindowAttribute(Handle, 19, ref koyu, sizeof(int)); } catch { }
        int zemin = 0x00150F0C; try { DwmSetWindowAttribute(Handle, 35, ref zemin, sizeof(int)); } catch { }
    }

    protected override void OnShown(EventArgs e) {
        base.OnShown(e);
        try { SetWindowTheme(kutu.Handle, "DarkMode_Explorer", null); } catch { }
        kutu.Focus();
    }

    protected override void OnPaint(PaintEventArgs e) {
        base.OnPaint(e);
        const TextFormatFlags f = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding;
        R.Yaz(e.Graphics, baslik, R.Y(14, true), new Rectangle(28, 22, G - 56, 32), R.Metin, f);
        R.Yaz(e.Graphics, aciklama, R.Y(10), new Rectangle(28, 58, G - 56, 30), R.Ikincil, f);
        // The status line sits 6 pixels below the text box and ends in an ellipsis, so a long
        // error shows only its start.
        R.Yaz(e.Graphics, durum, R.Y(9), new Rectangle(28, 92 + 200 + 6, G - 56, 22), durumRengi, f);
    }

    public static void Ac(IWin32Window sahip, string tur) {
        bool gitti;
        // The flag is copied out inside the using block, so the confirmation opens after the
        // feedback form has closed.
        using (GeriBildirimPenceresi p = new GeriBildirimPenceresi(tur)) { p.ShowDialog(sahip); gitti = p.gonderildi; }
        if (gitti) Diyalog.Bilgi(sahip, "Gönderildi", "Teşekkürler! Yazdığın QuaraNix ekibine ulaştı.");
    }
}
