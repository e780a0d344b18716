/*
 * Turns a command template into a FiveM console command and applies it. KomutPenceresi builds one
 * editor per template field and keeps the current values in a dictionary that all its handlers
 * share. After each change it rebuilds the preview through KomutMotoru.Olustur. Applying runs on a
 * thread-pool thread. KomutMotoru.Uygula either sends the text to a running FiveM through Yardimci
 * and polls for completion, or, when no FiveM process exists, rewrites fivem.cfg through CfgYaz.
 * TusAdlari converts captured keys and mouse buttons into FiveM key names and turns those names
 * back into readable labels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

/// <summary>Komut şablonundaki {alan} yerlerini alanların değerleriyle doldurur ve komutu FiveM'e uygular.</summary>
internal static class KomutMotoru {
    /// <summary>Testte gerçek FiveM ayarlarına dokunmamak için yol değiştirilir.</summary>
    public static string TestYolu;

    /// <summary>
    /// When TestYolu is null this is CitizenFX\fivem.cfg under the roaming application data folder.
    /// It is evaluated on every access, so setting TestYolu later takes effect immediately.
    /// </summary>
    public static string CfgYolu {
        get { return TestYolu ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CitizenFX", "fivem.cfg"); }
    }

    /// <summary>
    /// Fields are substituted in the order of k.Alanlar, and a field missing from degerler falls
    /// back to Varsayilan or an empty string. Placeholders not named by any field stay in the text.
    /// Example: Sablon "e {ad}" with ad = " dance\n" gives "e dance".
    /// </summary>
    public static string Olustur(FiveMKomut k, Dictionary<string, string> degerler) {
        string komut = k.Sablon;
        foreach (KomutAlani a in k.Alanlar) {
            string d;
            if (!degerler.TryGetValue(a.Ad, out d)) d = a.Varsayilan ?? "";
            // Tırnak ve satır atlamaları komutu bozar.
            d = (d ?? "").Replace("\"", "").Replace("\r", " ").Replace("\n", " ").Trim();
            // Replace changes every occurrence, so a placeholder used twice gets the same value in
            // both places.
            komut = komut.Replace("{" + a.Ad + "}", d);
        }
        return komut.Trim();
    }

    /// <returns>ok ve kullanıcıya gösterilecek açıklama</returns>
    public static Tuple<bool, string> Uygula(FiveMKomut k, string metin) {
        // A running FiveM process decides between sending the command live and persisting it to
        // the cfg file.
        if (Kurulum.FivemSurecleri().Length > 0) {
            if (!Yardimci.Acik()) {
                // The messages say the command was copied to the clipboard, but the copy itself is
                // done by KomutPenceresi.Uygula whenever the result is false.
                return Tuple.Create(false, "FiveM QuaranixF olmadan açılmış, QuaraNix komut gönderemiyor. Komut panoya kopyalandı: oyunda F8'e basıp yapıştır.");
            }
            // The value returned by KomutGonder is the mark that KomutTamam must reach before the
            // command counts as executed.
            long onceki;
            try { onceki = Yardimci.KomutGonder(metin); }
            catch (Exception e) {
                return Tuple.Create(false, "QuaranixF komutu almadı (" + e.Message + "). FiveM sayfasından Onar'a basman gerekebilir. Komut panoya kopyalandı: F8'e yapıştır.");
            }
            // Polls 25 times at 200 ms intervals, so it gives up after about five seconds.
            for (int i = 0; i < 25; i++) {
                System.Threading.Thread.Sleep(200);
                if (Yardimci.KomutTamam() >= onceki) {
                    return Tuple.Create(true, "FiveM'e uygulandı." + (k.Yeniden ? " Bu ayar FiveM yeniden açılınca etkili olur." : "") + (k.Sunucu ? " Sunucuda bu komutun kaynağı (emote menüsü) yoksa tuş bir şey yapmaz." : ""));
                }
            }
            return Tuple.Create(false, "FiveM komutu çalıştırmadı (oyun içindeyken menü komut alamıyor olabilir). Komut panoya kopyalandı: F8'e basıp yapıştır.");
        }
        // Commands flagged SadeceAcik cannot be persisted, so they are not written to the cfg.
        if (k.SadeceAcik) {
            return Tuple.Create(false, "Bu komut FiveM açıkken çalışır. FiveM'i QuaranixF ile açıp tekrar Uygula'ya bas ya da oyunda F8'e yapıştır (panoya kopyalandı).");
        }
        // CfgYaz returns null on success and a reason text on failure.
        var hata = CfgYaz(metin);
        if (hata != null) return Tuple.Create(false, hata + " Komut panoya kopyalandı: oyunda F8'e yapıştırabilirsin.");
        return Tuple.Create(true, "FiveM kapalı olduğu için FiveM'in ayarlarına yazıldı; FiveM'i açınca geçerli olur.");
    }

    /// <summary>FiveM kapalıyken komutu fivem.cfg'ye yazar; sorun olursa neden yazısı döner.</summary>
    public static string CfgYaz(string metin) {
        // The file must already exist; it is never created here.
        string yol = CfgYolu;
        if (!File.Exists(yol)) return "FiveM'in ayar dosyası bulunamadı (FiveM'i bir kez açıp kapat).";
        string metinCfg; string satirSonu;
        List<string> satirlar;
        try {
            metinCfg = File.ReadAllText(yol);
        } catch (Exception e) { return "FiveM'in ayar dosyası okunamadı: " + e.Message; }

        // Keeps CRLF if the file contains any CRLF. Lines are normalised to LF before splitting,
        // and trailing empty lines are dropped so the write below ends with exactly one line
        // ending.
        satirSonu = metinCfg.Contains("\r\n") ? "\r\n" : "\n";
        satirlar = new List<string>(metinCfg.Replace("\r\n", "\n").Split('\n'));
        while (satirlar.Count > 0 && satirlar[satirlar.Count - 1] == "") satirlar.RemoveAt(satirlar.Count - 1);

        var secenek = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        // Three accepted shapes are tested: a bind with a quoted action, an unbind, and a bare
        // "name value" pair. Only the first two are case-insensitive. For example, `bind keyboard
        // f5 "e dance"` matches the first.
        Match bind = Regex.Match(metin, @"^bind\s+(\S+)\s+(\S+)\s+""([^""]*)""$", secenek);
        Match unbind = Regex.Match(metin, @"^unbind\s+(\S+)\s+(\S+)$", secenek);
        Match seta = Regex.Match(metin, @"^([A-Za-z_][A-Za-z0-9_]*)\s+(\S+)$");
        if (bind.Success || unbind.Success) {
            Match m = bind.Success ? bind : unbind;
            // The prefix uppercases the device and key. In the example above it becomes `bind
            // KEYBOARD F5 `, and every existing line starting with it is removed, ignoring case.
            // An unbind stops after this removal.
            string bas = "bind " + m.Groups[1].Value.ToUpperInvariant() + " " + m.Groups[2].Value.ToUpperInvariant() + " ";
            satirlar.RemoveAll(l => l.StartsWith(bas, StringComparison.OrdinalIgnoreCase));
            if (bind.Success) {
                // bind'lar unbindall'dan sonra olmalı; daha sonraki bir satır aynı tuşu boşa çıkarmasın.
                int son = satirlar.FindLastIndex(l => l.StartsWith("bind ", StringComparison.OrdinalIgnoreCase));
                // With no existing bind, the new line goes right after an unbindall line. With
                // neither, it is appended. Example: for [unbindall, bind A, seta x] it is inserted
                // at index 2.
                if (son < 0) son = satirlar.FindIndex(l => l.Trim().Equals("unbindall", StringComparison.OrdinalIgnoreCase));
                satirlar.Insert(son < 0 ? satirlar.Count : son + 1, bas + "\"" + bind.Groups[3].Value + "\"");
            }
        } else if (seta.Success && !new[] { "quit", "connect", "disconnect", "storymode", "loadlevel", "say", "wait", "bind", "unbind", "rbind", "set", "seta", "exec" }.Contains(seta.Groups[1].Value.ToLowerInvariant())) {
            string ad = seta.Groups[1].Value;
            // Example: "cl_drawFPS 1" becomes `seta "cl_drawFPS" "1"`.
            string bas = "seta \"" + ad + "\" ";
            string satir = bas + "\"" + seta.Groups[2].Value + "\"";
            // Only the first matching seta line is replaced in place. Further duplicates are left
            // untouched.
            int i = satirlar.FindIndex(l => l.StartsWith(bas, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) satirlar[i] = satir; else satirlar.Add(satir);
        } else {
            return "Bu komut FiveM kapalıyken ayarlara yazılamıyor; FiveM açıkken uygula.";
        }

        try {
            // The current file is backed up under a timestamp suffix. A second backup in the same
            // second overwrites the first.
            string yedekKlasor = Path.Combine(Yol.Cf, "yedek", "fivem-cfg");
            Directory.CreateDirectory(yedekKlasor);
            File.Copy(yol, Path.Combine(yedekKlasor, "fivem.cfg." + DateTime.Now.ToString("yyyyMMdd-HHmmss")), true);
            // The yyyyMMdd-HHmmss suffix sorts chronologically as text, so descending order
            // followed by Skip(10) keeps the ten newest backups. Failures to delete are ignored.
            foreach (string eski in new List<string>(Directory.GetFiles(yedekKlasor, "fivem.cfg.*")).OrderByDescending(x => x).Skip(10))
                try { File.Delete(eski); } catch { }
            // The new text is written as UTF-8 without a BOM to a side file, which is then copied
            // over the original and deleted. Any exception in this block, including from the
            // backup, returns a message instead.
            File.WriteAllText(yol + ".quaranix", string.Join(satirSonu, satirlar) + satirSonu, new UTF8Encoding(false));
            File.Copy(yol + ".quaranix", yol, true);
            File.Delete(yol + ".quaranix");
        } catch (Exception e) {
            return "FiveM'in ayar dosyasına yazılamadı: " + e.Message;
        }
        return null;
    }
}

/// <summary>Bir komutun alanlarını düzenleyip komutu uygulayan pencere.</summary>
internal class KomutPenceresi : Form {
    /// <summary>
    /// degerler maps field names to current values. Every editor's handler writes into it, and
    /// Komut reads it.
    /// </summary>
    readonly FiveMKomut k;
    readonly Dictionary<string, string> degerler = new Dictionary<string, string>();
    readonly Label onizleme, durum;
    readonly Dugme uygula, kapat;
    /// <summary>
    /// yakalanan is the key button currently waiting for a key press, and yakalananAlan is its
    /// field name. yakalanan is null when no capture is active.
    /// </summary>
    Dugme yakalanan; string yakalananAlan;
    /// <summary>
    /// G is the client width. Content sits inside 28 px margins, so G - 56 is the usable width.
    /// </summary>
    const int G = 540;

    public KomutPenceresi(FiveMKomut k) {
        this.k = k;
        Text = "QuaraNix"; ShowIcon = false; ShowInTaskbar = false;
        MaximizeBox = false; MinimizeBox = false;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        BackColor = R.Zemin; ForeColor = R.Metin; Font = R.Y(10.5f);
        DoubleBuffered = true;
        KeyPreview = true;

        // y grows as controls are stacked, and the final ClientSize height is derived from it.
        int y = 22;
        Controls.Add(new Label { Text = k.Ad, Font = R.Y(14, true), ForeColor = R.Metin, AutoSize = false, Bounds = new Rectangle(28, y, G - 56, 32) });
        y += 38;
        int hk = R.MetinYuksekligi(k.Aciklama, R.Y(10.5f), G - 56);
        Controls.Add(new Label { Text = k.Aciklama, ForeColor = R.Ikincil, AutoSize = false, Bounds = new Rectangle(28, y, G - 56, hk + 4) });
        y += hk + 8;

        var notlar = new List<string>();
        if (k.Sunucu) notlar.Add("Bu komut sunucudaki emote menüsünden gelir (rpemotes / dpemotes); olmayan sunucuda tuş bir şey yapmaz.");
        if (k.SadeceAcik) notlar.Add("Sadece FiveM açıkken çalışır.");
        if (k.Yeniden) notlar.Add("FiveM yeniden açılınca etkili olur.");
        foreach (string n in notlar) {
            int h = R.MetinYuksekligi(n, R.Y(9.5f), G - 56);
            Controls.Add(new Label { Text = n, Font = R.Y(9.5f), ForeColor = R.Sari, AutoSize = false, Bounds = new Rectangle(28, y, G - 56, h + 2) });
            y += h + 4;
        }
        y += 10;

        foreach (KomutAlani a in k.Alanlar) {
            // Seeding with defaults lets the first preview show a complete command before any
            // edit.
            degerler[a.Ad] = a.Varsayilan ?? "";
            Controls.Add(new Label { Text = a.Etiket, Font = R.Y(10, true), ForeColor = R.Ikincil, AutoSize = false, Bounds = new Rectangle(28, y, G - 56, 20) });
            y += 24;
            // The handlers below capture alan and refer to this field's name through it.
            var alan = a;
            if (a.Tur == "tus") {
                // A "tus" field shows its current key as a label. Clicking the button puts it into
                // capture mode.
                var d = new Dugme(TusAdlari.Etiket(a.Varsayilan), "\uE765") { Ikincil = true, Font = R.Y(12, true) };
                d.Bounds = new Rectangle(28, y, 240, 44);
                d.Click += (s, e) => YakalamayaBasla(d, alan.Ad);
                Controls.Add(d);
                Controls.Add(new Label { Text = "Değiştirmek için bas, sonra klavyede bir tuşa bas.\nFarenin orta ve yan tuşları da olur.", Font = R.Y(9), ForeColor = R.Soluk, AutoSize = false, Bounds = new Rectangle(280, y + 2, G - 308, 42) });
                y += 56;
            } else if (a.Tur == "acik") {
                Action boya;
                var ac = new Dugme("Açık", null); var kp = new Dugme("Kapalı", null);
                ac.Bounds = new Rectangle(28, y, 110, 40); kp.Bounds = new Rectangle(146, y, 110, 40);
                // boya marks the active choice by drawing it as non-secondary. Any stored value
                // other than "true" shows Kapalı as selected.
                boya = () => { bool acik = degerler[alan.Ad] == "true"; ac.Ikincil = !acik; kp.Ikincil = acik; ac.Invalidate(); kp.Invalidate(); };
                ac.Click += (s, e) => { degerler[alan.Ad] = "true"; boya(); Yenile(); };
                kp.Click += (s, e) => { degerler[alan.Ad] = "false"; boya(); Yenile(); };
                Controls.Add(ac); Controls.Add(kp);
                boya();
                y += 52;
            } else if (a.Tur == "sayi") {
                // The default is parsed with the invariant culture. If parsing fails v stays 0,
                // and the clamp below then pulls it into range. Example: Min 10, Max 100, default
                // "abc" gives 10.
                decimal v; decimal.TryParse(a.Varsayilan, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v);
                var sayi = new NumericUpDown {
                    Minimum = (decimal)a.Min, Maximum = (decimal)a.Max, Increment = (decimal)a.Adim,
                    BackColor = R.KartUst, ForeColor = R.Metin, BorderStyle = BorderStyle.FixedSingle,
                    Font = R.Y(12), Bounds = new Rectangle(28, y, 160, 32),
                    Value = Math.Max((decimal)a.Min, Math.Min((decimal)a.Max, v))
                };
                // The value is cast to int, so the fraction is truncated: 2.7 is stored as "2".
                sayi.ValueChanged += (s, e) => { degerler[alan.Ad] = ((int)sayi.Value).ToString(System.Globalization.CultureInfo.InvariantCulture); Yenile(); };
                Controls.Add(sayi);
                Controls.Add(new Label { Text = a.Min + " ile " + a.Max + " arası", Font = R.Y(9), ForeColor = R.Soluk, AutoSize = false, Bounds = new Rectangle(200, y + 7, 200, 20) });
                y += 46;
            } else {
                // Any other field type gets free text capped at 200 characters. Olustur later
                // strips quotes and line breaks from it.
                var t = new TextBox {
                    Text = a.Varsayilan ?? "", BackColor = R.KartUst, ForeColor = R.Metin,
                    BorderStyle = BorderStyle.FixedSingle, Font = R.Y(11.5f),
                    Bounds = new Rectangle(28, y, G - 56, 30), MaxLength = 200
                };
                t.TextChanged += (s, e) => { degerler[alan.Ad] = t.Text; Yenile(); };
                Controls.Add(t);
                y += 44;
            }
        }

        Controls.Add(new Label { Text = "F8 komutu", Font = R.Y(10, true), ForeColor = R.Ikincil, AutoSize = false, Bounds = new Rectangle(28, y, 200, 20) });
        y += 24;
        // The preview is 118 px narrower than the content width, leaving room for the 110 px copy
        // button plus an 8 px gap.
        onizleme = new Label {
            Font = new Font("Consolas", 11), ForeColor = R.Vurgu, BackColor = R.Kart, AutoSize = false, AutoEllipsis = true,
            TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(10, 0, 10, 0),
            Bounds = new Rectangle(28, y, G - 56 - 118, 38)
        };
        Controls.Add(onizleme);
        var kopyala = new Dugme("Kopyala", "\uE8C8") { Ikincil = true };
        kopyala.Bounds = new Rectangle(28 + G - 56 - 110, y, 110, 38);
        kopyala.Click += (s, e) => {
            // Clipboard errors are swallowed, so a failed copy shows no message.
            try { Clipboard.SetText(Komut()); Durum("Kopyalandı: oyunda F8'e basıp yapıştır (Ctrl+V), Enter.", R.Yesil); } catch { }
        };
        Controls.Add(kopyala);
        y += 50;
        durum = new Label { Font = R.Y(9.5f), ForeColor = R.Ikincil, AutoSize = false, Bounds = new Rectangle(28, y, G - 56, 40) };
        Controls.Add(durum);
        y += 48;
        uygula = new Dugme("Uygula", "\uE768");
        // Uygula is right-aligned to the margin, and Vazgeç sits 10 px to its left.
        uygula.Size = new Size(130, 40); uygula.Location = new Point(G - 28 - 130, y);
        uygula.Click += (s, e) => Uygula();
        kapat = new Dugme("Vazgeç", null) { Ikincil = true };
        kapat.Size = new Size(110, 40); kapat.Location = new Point(G - 28 - 130 - 10 - 110, y);
        kapat.Click += (s, e) => Close();
        Controls.Add(uygula); Controls.Add(kapat);
        // The height is the last row's top plus the 40 px button height plus a 24 px bottom
        // margin.
        ClientSize = new Size(G, y + 40 + 24);

        // The hook walks the controls present at this moment, so it must run after every control
        // has been added.
        FareyiBagla(this);
        Yenile();
    }

    string Komut() { return KomutMotoru.Olustur(k, degerler); }

    void Yenile() { onizleme.Text = Komut(); }

    void Durum(string m, Color c) { durum.Text = m; durum.ForeColor = c; }

    void YakalamayaBasla(Dugme d, string alan) {
        // Starting a new capture first cancels the previous one, which restores that button's
        // label.
        if (yakalanan != null) YakalamayiBitir(null);
        yakalanan = d; yakalananAlan = alan;
        d.Text = "Bir tuşa bas…"; d.Ikincil = false; d.Invalidate();
        Durum("Klavyede ya da farenin orta / yan tuşunda istediğin tuşa bas. Vazgeçmek için Esc.", R.Ikincil);
    }

    /// <summary>
    /// A null deger means cancel: the stored value is kept and only the label and status are reset.
    /// </summary>
    void YakalamayiBitir(string deger) {
        if (yakalanan == null) return;
        if (deger != null) degerler[yakalananAlan] = deger;
        yakalanan.Text = TusAdlari.Etiket(degerler[yakalananAlan]);
        yakalanan.Ikincil = true; yakalanan.Invalidate();
        yakalanan = null;
        if (deger != null) Durum("Tuş: " + TusAdlari.Etiket(deger) + ". Şimdi Uygula'ya bas.", R.Ikincil);
        else Durum("", R.Ikincil);
        Yenile();
    }

    /// <summary>
    /// ProcessCmdKey runs before focused controls handle the key, so Tab, arrows and Enter can be
    /// captured instead of moving focus.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys tus) {
        if (yakalanan != null) {
            // Masking with KeyCode drops the modifier flags, so Shift+A is captured as A.
            Keys k = tus & Keys.KeyCode;
            if (k == Keys.Escape) { YakalamayiBitir(null); return true; }
            string ad = TusAdlari.Klavye(k);
            if (ad != null) YakalamayiBitir(ad);
            else Durum("Bu tuş FiveM'de kullanılamıyor, başka bir tuşa bas.", R.Sari);
            return true;
        }
        // Outside capture, Escape closes the window.
        if (tus == Keys.Escape) { Close(); return true; }
        return base.ProcessCmdKey(ref msg, tus);
    }

    /// <summary>
    /// Mouse events go to the control under the cursor, so MouseDown is hooked on the form and
    /// recursively on each child.
    /// </summary>
    void FareyiBagla(Control c) {
        c.MouseDown += (s, e) => {
            if (yakalanan == null) return;
            string ad = TusAdlari.Fare(e.Button);
            // Buttons that Fare does not map return null and are ignored while capturing.
            if (ad != null) YakalamayiBitir(ad);
        };
        foreach (Control ic in c.Controls) FareyiBagla(ic);
    }

    void Uygula() {
        // A pending capture is cancelled and the command text is built on the UI thread before the
        // work moves off it.
        if (yakalanan != null) YakalamayiBitir(null);
        string metin = Komut();
        // Disabling the button blocks a second apply while KomutMotoru.Uygula may sleep for about
        // five seconds on the worker thread.
        uygula.Enabled = false;
        Durum("Uygulanıyor…", R.Ikincil);
        System.Threading.ThreadPool.QueueUserWorkItem(delegate {
            Tuple<bool, string> s;
            try { s = KomutMotoru.Uygula(k, metin); }
            catch (Exception e) { s = Tuple.Create(false, "Uygulanamadı: " + e.Message); }
            try {
                // The result is marshalled back with BeginInvoke. Exceptions from it, for example
                // after the form's handle is gone, are ignored.
                BeginInvoke((Action)(() => {
                    uygula.Enabled = true;
                    // On failure the command is copied to the clipboard, which is what the failure
                    // messages tell the user.
                    if (!s.Item1) { try { Clipboard.SetText(metin); } catch { } }
                    Durum(s.Item2, s.Item1 ? R.Yesil : R.Sari);
                    // After a success the cancel button is relabelled Kapat.
                    if (s.Item1) { kapat.Text = "Kapat"; kapat.Invalidate(); }
                }));
            } catch { }
        });
    }

    protected override void OnHandleCreated(EventArgs e) {
        base.OnHandleCreated(e);
        int v = 1;
        // If the first attribute call returns nonzero, the same value is retried with the second
        // attribute id. Exceptions from either call are ignored.
        try { if (DwmSetWindowAttribute(Handle, 20, ref v, 4) != 0) DwmSetWindowAttribute(Handle, 19, ref v, 4); } catch { }
        int zemin = 0x00150F0C;
        try { DwmSetWindowAttribute(Handle, 35, ref zemin, 4); } catch { }
    }

    [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(IntPtr h, int a, ref int v, int boy);
}

/// <summary>Tuşun komuttaki adı ile klavyedeki hali arasındaki çeviri.</summary>
internal static class TusAdlari {
    /// <summary>
    /// Maps Keys to FiveM key names. It is filled once in the static constructor, and Etiket also
    /// searches it in reverse.
    /// </summary>
    static readonly Dictionary<Keys, string> tablo;

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    static extern uint MapVirtualKey(uint kod, uint tur);
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    static extern short GetAsyncKeyState(int vk);

    static TusAdlari() {
        tablo = new Dictionary<Keys, string>();
        // Letters take their enum names, A through Z.
        for (Keys k = Keys.A; k <= Keys.Z; k = k + 1) tablo[k] = k.ToString();
        // The digit row yields "0".."9", the numpad yields "NUMPAD0".."NUMPAD9", and the third
        // loop yields "F1".."F24".
        for (int i = 0; i <= 9; i++) { tablo[(Keys)(48 + i)] = i.ToString(); tablo[(Keys)(96 + i)] = "NUMPAD" + i; }
        for (int i = 1; i <= 24; i++) tablo[(Keys)(112 + i - 1)] = "F" + i;
        // A flat array alternating key and name, read two entries at a time below.
        object[] ozel = {
            Keys.Space,"SPACE", Keys.Return,"RETURN", Keys.Tab,"TAB", Keys.Back,"BACK",
            Keys.Insert,"INSERT", Keys.Delete,"DELETE", Keys.Home,"HOME", Keys.End,"END",
            Keys.Prior,"PAGEUP", Keys.Next,"PAGEDOWN",
            Keys.Left,"LEFT", Keys.Up,"UP", Keys.Right,"RIGHT", Keys.Down,"DOWN",
            Keys.LShiftKey,"LSHIFT", Keys.RShiftKey,"RSHIFT", Keys.LControlKey,"LCONTROL", Keys.RControlKey,"RCONTROL",
            Keys.LMenu,"LMENU", Keys.RMenu,"RMENU", Keys.Capital,"CAPITAL",
            Keys.Multiply,"MULTIPLY", Keys.Add,"ADD", Keys.Subtract,"SUBTRACT",
            Keys.Decimal,"DECIMAL", Keys.Divide,"DIVIDE", Keys.NumLock,"NUMLOCK", Keys.Scroll,"SCROLL", Keys.Pause,"PAUSE",
            Keys.LWin,"LWIN", Keys.RWin,"RWIN", Keys.Apps,"APPS",
            Keys.OemSemicolon,"OEM_1", Keys.Oemplus,"PLUS", Keys.Oemcomma,"COMMA", Keys.OemMinus,"MINUS",
            Keys.OemPeriod,"PERIOD", Keys.OemQuestion,"OEM_2", Keys.Oemtilde,"OEM_3", Keys.OemOpenBrackets,"OEM_4",
            Keys.OemPipe,"OEM_5", Keys.OemCloseBrackets,"OEM_6", Keys.OemQuotes,"OEM_7", Keys.OemBackslash,"OEM_102"
        };
        for (int i = 0; i < ozel.Length; i += 2) tablo[(Keys)ozel[i]] = (string)ozel[i + 1];
    }

    /// <summary>Klavye tuşu → FiveM'in tuş adı; çevrilemiyorsa null.</summary>
    public static string Klavye(Keys k) {
        // Windows Forms reports generic Shift, Ctrl and Alt, so the high bit of the right-hand
        // key's async state picks the side. Example: right Ctrl arrives as ControlKey and becomes
        // "keyboard RCONTROL". Otherwise the left variant is chosen.
        if (k == Keys.ShiftKey) k = (GetAsyncKeyState(0xA1) & 0x8000) != 0 ? Keys.RShiftKey : Keys.LShiftKey;
        else if (k == Keys.ControlKey) k = (GetAsyncKeyState(0xA3) & 0x8000) != 0 ? Keys.RControlKey : Keys.LControlKey;
        else if (k == Keys.Menu) k = (GetAsyncKeyState(0xA5) & 0x8000) != 0 ? Keys.RMenu : Keys.LMenu;
        string ad;
        // The "keyboard " prefix produces the two-part form that Etiket splits.
        return tablo.TryGetValue(k, out ad) ? ("keyboard " + ad) : null;
    }

    /// <summary>Fare üzerindeki yalnızca yan ve orta tuşlar; sol ve sağdakilere dokunulmaz.</summary>
    public static string Fare(MouseButtons b) {
        // Left and right return null, so ordinary clicks are never captured as keys.
        if (b == MouseButtons.Middle) return "MOUSE_BUTTON MOUSE_MIDDLE";
        if (b == MouseButtons.XButton1) return "MOUSE_BUTTON MOUSE_EXTRABTN1";
        if (b == MouseButtons.XButton2) return "MOUSE_BUTTON MOUSE_EXTRABTN2";
        return null;
    }

    /// <summary>"keyboard LSHIFT" biçimini okunabilir etikete çevirir.</summary>
    public static string Etiket(string deger) {
        // Only values with exactly two space-separated parts are translated. Anything else comes
        // back unchanged, and null comes back as an empty string.
        string[] p = (deger ?? "").Split(' ');
        if (p.Length != 2) return deger ?? "";
        if (p[0].Equals("MOUSE_BUTTON", StringComparison.OrdinalIgnoreCase)) {
            if (p[1] == "MOUSE_MIDDLE") return "Fare orta tuşu";
            if (p[1] == "MOUSE_EXTRABTN1") return "Fare yan tuşu 1";
            if (p[1] == "MOUSE_EXTRABTN2") return "Fare yan tuşu 2";
            return p[1];
        }
        // Examples: "keyboard LSHIFT" gives "Sol Shift", "keyboard NUMPAD7" gives "Num 7", and
        // "keyboard Q" gives "Q".
        string ad = p[1].ToUpperInvariant();
        Dictionary<string, string> ozel = new Dictionary<string, string> {
            {"SPACE","Boşluk"},{"RETURN","Enter"},{"BACK","Geri sil"},{"LSHIFT","Sol Shift"},{"RSHIFT","Sağ Shift"},
            {"LCONTROL","Sol Ctrl"},{"RCONTROL","Sağ Ctrl"},{"LMENU","Sol Alt"},{"RMENU","Alt Gr"},
            {"CAPITAL","Caps Lock"},{"DELETE","Delete"},{"INSERT","Insert"},{"PAGEUP","Page Up"},{"PAGEDOWN","Page Down"},
            {"LEFT","Sol ok"},{"RIGHT","Sağ ok"},{"UP","Yukarı ok"},{"DOWN","Aşağı ok"}
        };
        string c;
        if (ozel.TryGetValue(ad, out c)) return c;
        if (ad.StartsWith("NUMPAD")) return "Num " + ad.Substring(6);
        // Noktalama tuşlarının adı tuş düzenine göre değişir; gerçek karakter MapVirtualKey ile alınır.
        Keys kod = tablo.FirstOrDefault(x => x.Value == ad).Key;
        if (ad.StartsWith("OEM_") || ad == "PLUS" || ad == "COMMA" || ad == "MINUS" || ad == "PERIOD") {
            // Only the low 16 bits are kept. Results of 32 or below, such as control characters
            // and space, fall back to the raw name, for example "OEM_1". Printable results are
            // uppercased with the Turkish culture.
            uint karakter = MapVirtualKey((uint)kod, 2) & 0xFFFF;
            if (karakter > 32) return char.ToUpper((char)karakter, new System.Globalization.CultureInfo("tr-TR")).ToString();
        }
        return ad;
    }
}
