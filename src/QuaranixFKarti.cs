/*
 * A settings card that installs, launches, repairs or removes QuaranixF through Kurulum, showing
 * only the buttons that fit the current install state. Install, repair and remove all go through
 * Is. Is asks Kurulum.FivemKapat for permission and locks the form while the work runs. It then
 * reports the outcome in a message box and fires the Yenile callback. Yerlestir shows or hides the
 * buttons, lays them out, and returns the card height. OnPaint derives a coloured status line from
 * Kurulum and Veri.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

// QuaranixF kurulum kartı.
internal class QuaranixFKarti : Blok
{
    /// <summary>
    /// Yerlestir shows kur only when not installed, and shows the other three only when installed.
    /// </summary>
    private readonly Dugme kur;
    private readonly Dugme onar;
    private readonly Dugme kaldir;
    private readonly Dugme oyna;

    /// <summary>
    /// Is calls this after each operation that gets past FivemKapat, whether the operation
    /// succeeded, returned an error or threw.
    /// </summary>
    public Action Yenile;

    public QuaranixFKarti()
    {
        kur = new Dugme("Kur", "\uE896") { Renk = R.Vurgu };
        oyna = new Dugme("QuaranixF'i aç", "\uE768") { Renk = R.Vurgu };
        onar = new Dugme("Onar", "\uE90F") { Ikincil = true };
        kaldir = new Dugme("Kaldır", "\uE74D") { Ikincil = true };

        kur.Click += delegate { Calistir(true); };
        onar.Click += delegate { Calistir(false); };
        // Any answer other than Yes returns before Is, so nothing is closed or removed.
        kaldir.Click += delegate
        {
            if (MessageBox.Show(FindForm(), "QuaranixF ve masaüstündeki kısayolu silinsin mi?\n" +
                "Eklenti ve tema seçimlerin de silinir. Normal FiveM'e dokunulmaz.",
                "QuaraNix", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // Kaldir returns null on success or error text. The empty ek makes the success message
            // exactly the first string.
            Is(() => Kurulum.Kaldir(), "QuaranixF kaldırıldı.", "");
        };
        oyna.Click += delegate
        {
            // Launching bypasses Is: nothing is closed first, the form stays enabled and Yenile is
            // not called.
            try { Kurulum.Baslat(); }
            catch (Exception x) { MessageBox.Show(FindForm(), "Açılamadı: " + x.Message, "QuaraNix", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        };
        Controls.AddRange(new Control[] { kur, oyna, onar, kaldir });
    }

    private void Calistir(bool sifirla)
    {
        // The initial value is required because the notAl lambda reads not, which must be
        // definitely assigned when the lambda is created.
        string not = "";
        // The lambda assigns `not` through its out parameter, and notAl reads it only after islem
        // has run, so the success message ends with whatever Kurulum.Kur wrote. True installs;
        // false repairs.
        Is(() => Kurulum.Kur(sifirla, out not),
            sifirla ? "QuaranixF kuruldu. Masaüstündeki QuaranixF, FiveM'i QuaraNix menüsüyle açar." : "QuaranixF onarıldı.",
            null, () => not);
    }

    /// <summary>
    /// Nothing runs, and Yenile is not called, if FivemKapat returns false. islem returns null on
    /// success or error text to show as a warning.
    /// </summary>
    private void Is(Func<string> islem, string bitti, string ek, Func<string> notAl = null)
    {
        // f is dereferenced unconditionally below, so the card must sit on a form when clicked.
        var f = FindForm();
        if (!Kurulum.FivemKapat(f)) return;
        f.UseWaitCursor = true;
        // The form stays disabled while the work runs and is always re-enabled in finally, even
        // when islem throws.
        f.Enabled = false;
        try
        {
            var hata = islem();
            // On success, notAl overrides ek when given. Calistir passes null for ek and supplies
            // notAl instead.
            if (hata != null) MessageBox.Show(f, hata, "QuaraNix", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else MessageBox.Show(f, bitti + (notAl != null ? notAl() : ek), "QuaraNix", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception x) { MessageBox.Show(f, "Hata: " + x.Message, "QuaraNix", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        finally { f.Enabled = true; f.UseWaitCursor = false; }
        // Runs after finally, so the form is already enabled again when the refresh happens.
        if (Yenile != null) Yenile();
    }

    /// <summary>
    /// Visible buttons are placed left to right from x 24, each TercihGenislik wide with a 10px
    /// gap. Row y 132 sits below the description text, which OnPaint ends at 124.
    /// </summary>
    public override int Yerlestir(int g)
    {
        bool kurulu = Kurulum.Kurulu;
        kur.Visible = !kurulu; oyna.Visible = kurulu; onar.Visible = kurulu; kaldir.Visible = kurulu;
        int x = 24, y = 132;
        foreach (var d in new[] { kur, oyna, onar, kaldir })
            if (d.Visible) { d.Size = new Size(d.TercihGenislik(), 40); d.Location = new Point(x, y); x += d.Width + 10; }
        // kur can be visible yet disabled when Kurulum.FiveMVar is false.
        kur.Enabled = Kurulum.FiveMVar;
        // 196 = row top 132 + 52 for the 40px buttons and spacing + 12 bottom margin.
        return 132 + 52 + 12;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var gr = e.Graphics;
        gr.Clear(R.Zemin);
        R.Kutu(gr, new RectangleF(0.5f, 0.5f, Width - 1, Height - 1), 14, R.Kart, R.Kenar);
        R.Yaz(gr, "QuaranixF", R.Y(15, true), new Rectangle(24, 18, Width - 48, 32), R.Metin);

        string not; Color c;
        // The checks run in priority order, so a missing FiveMVar outranks every install state.
        // The update notice needs both versions non-empty and the installed one sorting first
        // ordinally, e.g. "1.2" before "1.3".
        if (!Kurulum.FiveMVar) { not = "FiveM bulunamadı"; c = R.Kirmizi; }
        else if (!Kurulum.Kurulu) { not = "Kurulu değil"; c = R.Sari; }
        else if (Veri.Cekirdek == false) { not = "Kurulu · bu FiveM sürümüyle henüz uyumsuz (FiveM'in kendi menüsü açılır)"; c = R.Sari; }
        else if (Veri.KuruluSurum != "" && Veri.Surum != "" && string.CompareOrdinal(Veri.KuruluSurum, Veri.Surum) < 0)
        { not = "Kurulu · yeni sürüm hazır (" + Veri.Surum + "): Onar'a bas"; c = R.Vurgu; }
        else { not = "Kurulu · masaüstünde QuaranixF"; c = R.Yesil; }
        // The 9px dot at y 61 is centred against the 22px status text row that starts at y 56.
        using (var b = new SolidBrush(c)) { gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias; gr.FillEllipse(b, 24, 61, 9, 9); }
        R.Yaz(gr, not, R.Y(10.5f, true), new Rectangle(42, 56, Width - 66, 22), c);
        // NoPrefix keeps any '&' literal, and WordBreak wraps the text inside the 40px high box.
        R.Yaz(gr, "FiveM aynı kalır: QuaranixF, FiveM'i QuaraNix menüsüyle açar; normal FiveM kısayolu orijinal menüyü açar. Favoriler, geçmiş ve ayarlar ikisinde ortak. FiveM'in dosyalarına dokunulmaz.",
            R.Y(10, false), new Rectangle(24, 84, Width - 48, 40), R.Ikincil,
            TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
    }
}
