/*
 * Builds a small dark modal dialog entirely in code and exposes it through static helpers for a
 * confirmation, a two-way choice, a one-button notice and a text prompt. The constructor stacks
 * the message, an optional text box and the buttons from top to bottom, then sizes the form to
 * fit. The title and message are painted, not held in controls. Buttons and keys set sonuc and
 * secim and close the form, and each helper reads those fields after ShowDialog returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

class Diyalog : Form {
    [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(IntPtr h, int a, ref int v, int boy);

    const int G = 480;
    readonly string baslik, metin;
    readonly TextBox girdi;
    bool sonuc;
    int secim = -1;

    Diyalog(string baslik, string metin, string evet, string hayir, Color renk, string varsayilan, bool girdiVar) {
        this.baslik = baslik; this.metin = metin;
        Text = "QuaraNix";
        ShowIcon = false; ShowInTaskbar = false; MaximizeBox = false; MinimizeBox = false;
        FormBorderStyle = FormBorderStyle.FixedDialog; StartPosition = FormStartPosition.CenterParent;
        BackColor = R.Zemin; ForeColor = R.Metin; Font = R.Y(10.5f);
        KeyPreview = true; DoubleBuffered = true;

        // The message height is measured with the same font and width that OnPaint uses; for a
        // message 40 pixels high, y = 66 + 40 + 22 = 128.
        int y = 66 + R.MetinYuksekligi(metin, R.Y(10.5f), G - 56) + 22;
        if (girdiVar) {
            girdi = new TextBox {
                Text = varsayilan ?? "", BackColor = R.KartUst, ForeColor = R.Metin,
                BorderStyle = BorderStyle.FixedSingle, Font = R.Y(11.5f),
                Bounds = new Rectangle(28, y, G - 56, 30)
            };
            Controls.Add(girdi);
            y += 48;
        }

        // The primary button is right-aligned 28 pixels from the edge and is at least 110 wide;
        // its text is white only on the red colour and black on any other.
        Dugme Evet = new Dugme(evet, null) { Renk = renk, YaziRengi = (renk == R.Kirmizi) ? Color.White : Color.Black };
        Evet.Size = new Size(Math.Max(110, Evet.TercihGenislik()), 40);
        Evet.Location = new Point(G - 28 - Evet.Width, y);
        Evet.Click += delegate { sonuc = true; secim = 1; Close(); };
        Controls.Add(Evet);

        if (hayir != null) {
            Dugme h = new Dugme(hayir, null) { Ikincil = true };
            h.Size = new Size(Math.Max(100, h.TercihGenislik()), 40);
            // It sits 10 pixels left of the primary button and sets secim to 0 while leaving sonuc
            // false.
            h.Location = new Point(Evet.Left - 10 - h.Width, y);
            h.Click += delegate { secim = 0; Close(); };
            Controls.Add(h);
        }
        // With a text box in the 128 example, the buttons sit at 176 and the client height is 176
        // + 40 + 24 = 240.
        ClientSize = new Size(G, y + 40 + 24);

        // Escape closes without changing sonuc or secim, so the helpers return their defaults;
        // Return acts like the primary button in every mode, including the text prompt.
        KeyDown += delegate(object s, KeyEventArgs a) {
            if (a.KeyCode == Keys.Return) { sonuc = true; secim = 1; Close(); }
            else if (a.KeyCode == Keys.Escape) Close();
        };
    }

    protected override void OnHandleCreated(EventArgs e) {
        base.OnHandleCreated(e);
        int koyu = 1;
        // If attribute 20 returns a nonzero HRESULT, the same value is retried with attribute 19;
        // native call exceptions are ignored so the dialog still opens.
        try { if (DwmSetWindowAttribute(Handle, 20, ref koyu, sizeof(int)) != 0) DwmSetWindowAttribute(Handle, 19, ref koyu, sizeof(int)); } catch { }
        int zemin = 0x00150F0C; try { DwmSetWindowAttribute(Handle, 35, ref zemin, sizeof(int)); } catch { }
    }

    protected override void OnShown(EventArgs e) {
        base.OnShown(e);
        if (girdi != null) { girdi.Focus(); girdi.SelectAll(); }
    }

    protected override void OnPaint(PaintEventArgs e) {
        base.OnPaint(e);
        const TextFormatFlags tek = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding;
        R.Yaz(e.Graphics, baslik, R.Y(14, true), new Rectangle(28, 22, G - 56, 32), R.Metin, tek);
        R.Yaz(e.Graphics, metin, R.Y(10.5f), new Rectangle(28, 66, G - 56, ClientSize.Height - 66), R.Ikincil,
              TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
    }

    public static bool Sor(IWin32Window sahip, string baslik, string metin, string evet, string hayir = "Vazgeç", Color? renk = null) {
        using (Diyalog d = new Diyalog(baslik, metin, evet, hayir, renk ?? R.Vurgu, null, false)) {
            d.ShowDialog(sahip);
            return d.sonuc;
        }
    }

    // 1 = birinci, 0 = ikinci, -1 = vazgeçildi
    public static int Sec(IWin32Window sahip, string baslik, string metin, string bir, string iki) {
        using (Diyalog d = new Diyalog(baslik, metin, bir, iki, R.Vurgu, null, false)) {
            d.ShowDialog(sahip);
            return d.secim;
        }
    }

    public static void Bilgi(IWin32Window sahip, string baslik, string metin) {
        // A null second label leaves only one button, and the result is discarded.
        Sor(sahip, baslik, metin, "Tamam", null);
    }

    // Vazgeçilince null döner
    public static string Girdi(IWin32Window sahip, string baslik, string metin, string varsayilan, string evet) {
        using (Diyalog d = new Diyalog(baslik, metin, evet, "Vazgeç", R.Vurgu, varsayilan, true)) {
            d.ShowDialog(sahip);
            // The trimmed text comes back only when the primary button or Return closed the
            // dialog.
            return d.sonuc ? d.girdi.Text.Trim() : null;
        }
    }
}
