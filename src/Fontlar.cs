using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

// Discord yazı fontu (Fontlar sayfası): seçilen font ve yazı rengi bir Vencord tema dosyasına yazılır.
internal static class YaziTemasi {
    public const string Dosya = "quaranix-yazi.theme.css";
    /// <summary>
    /// Set before the read, so a failed or partial load is never retried and the fields keep what
    /// they had reached.
    /// </summary>
    private static bool yuklendi;

    private static string AyarYolu { get { return Path.Combine(Yol.Cf, "discord-yazi.json"); } }

    public static void Yukle() {
        if (yuklendi) return;
        yuklendi = true;
        try {
            // A missing file or JSON that does not parse leaves every setting at "", which means
            // the client's own font and color.
            if (!File.Exists(AyarYolu)) return;
            var d = Veri.Json(File.ReadAllText(AyarYolu));
            if (d == null) return;
            Font = Veri.S(d, "font");
            Renk = Veri.S(d, "renk");
            MesajFont = Veri.S(d, "mesaj_font");
            // A stored color that is not lowercase "#rrggbb" is dropped back to "".
            if (!GecerliRenk(Renk)) Renk = "";
        } catch { }
    }

    /// <summary>
    /// Only lowercase hex passes, so callers lowercase first. Null counts as "".
    /// </summary>
    private static bool GecerliRenk(string r) { return Regex.IsMatch(r ?? "", "^#[0-9a-f]{6}$"); }

    // Aile adı CSS'e girdiği için sıkı denetlenir.
    private static bool GecerliAile(string a) { return Regex.IsMatch(a ?? "", "^[A-Za-z0-9 ]{1,30}$"); }

    private static string FontKlasoru { get { return Path.Combine(Yol.Cf, "fontlar"); } }

    // Bilgisayardan eklenen fontlar.
    public static List<string> YerelFontlar() {
        try {
            // Returns file names only, filtered by font extension without regard to case and
            // sorted by name. Any I/O error gives an empty list.
            return Directory.Exists(FontKlasoru)
                ? Directory.GetFiles(FontKlasoru).Where(f =>
                        Regex.IsMatch(f, @"\.(ttf|otf|woff2?)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                    .Select(Path.GetFileName).OrderBy(x => x).ToList()
                : new List<string>();
        } catch { return new List<string>(); }
    }

    // Font dosyasını font klasörüne kopyalar; dönen dosya adı "yerel:" kimliği oluyor.
    public static string YerelFontEkle(string dosya) {
        var fi = new FileInfo(dosya);
        // The limit is 4 * 1024 * 1024 = 4194304 bytes. FileInfo.Length throws if the file does
        // not exist.
        if (fi.Length > 4 * 1024 * 1024L) throw new Exception("Font dosyası çok büyük (en fazla 4 MB).");
        // "My Font (Bold).TTF" becomes "My_Font_Bold" + ".ttf". A later import with the same
        // cleaned name replaces the earlier file.
        var ad = Regex.Replace(
            Path.GetFileNameWithoutExtension(dosya), "[^A-Za-z0-9_-]+", "_").Trim('_');
        if (ad == "") ad = "font";
        ad += fi.Extension.ToLowerInvariant();
        Directory.CreateDirectory(FontKlasoru);
        File.Copy(dosya, Path.Combine(FontKlasoru, ad), true);
        return ad;
    }

    /// <summary>
    /// Returns the CSS that loads the font and gives its family through aile. An empty aile means
    /// the font cannot be used, and callers then clear the choice.
    /// </summary>
    private static string FontOnEki(string font, out string aile) {
        aile = "";
        if (string.IsNullOrEmpty(font)) return "";
        if (font.StartsWith("yerel:")) {
            // Yerel dosya CSS'e data URL olarak gömülür.
            var dosya = Path.GetFileName(font.Substring(6));
            var yol = Path.Combine(FontKlasoru, dosya);
            if (!File.Exists(yol)) return "";
            var uz = Path.GetExtension(dosya).ToLowerInvariant().TrimStart('.');
            // "My_Font_Bold.ttf" gives "CF Yerel My Font Bold". It is cut to 30 characters, the
            // same bound GecerliAile applies.
            aile = "CF Yerel " + Regex.Replace(
                Path.GetFileNameWithoutExtension(dosya), "[^A-Za-z0-9 ]+", " ").Trim();
            if (aile.Length > 30) aile = aile.Substring(0, 30).Trim();
            // The whole file is inlined, so a 4 MB font adds about 5.6 MB of base64 to the CSS.
            // The MIME subtype is the extension, e.g. font/woff2.
            return "@font-face { font-family: \"" + aile + "\"; src: url(data:font/"
                + uz + ";base64," + Convert.ToBase64String(File.ReadAllBytes(yol))
                + "); font-display: swap; }\n";
        }
        // Catalog ids carry the "dcf:" prefix, while the stored font is the id without it.
        var f = Veri.DiscordFontlar.FirstOrDefault(o => o.Id == "dcf:" + font);
        if (f == null || !GecerliAile(f.Aile)) return "";
        aile = f.Aile;
        // Adres CSS'e girdiği için yalnız Google Fonts css2 biçimi @import edilir.
        if (!string.IsNullOrEmpty(f.Dosya) && Regex.IsMatch(f.Dosya,
            @"^https://fonts\.googleapis\.com/css2\?family=[A-Za-z0-9+:;@,.&=]+$"))
            return "@import url(\"" + f.Dosya + "\");\n";
        // A catalog font without an accepted address still returns its family, so the CSS names it
        // with no loading rule.
        return "";
    }

    /// <summary>
    /// Builds the summary line, for example "&lt;font name&gt; · kırmızı". A valid color not in
    /// Renkler shows as "özel renk".
    /// </summary>
    public static string Ozet() {
        Yukle();
        var secili = Veri.DiscordFontlar.FirstOrDefault(o => o.Id == "dcf:" + Font);
        string f = Font.StartsWith("yerel:") ? Path.GetFileNameWithoutExtension(Font.Substring(6))
            : Font == "" || secili == null ? "Discord'un fontu" : secili.Ad;
        var r = Renkler.FirstOrDefault(x => x[1] == Renk);
        return f + " · " + (Renk == "" ? "kendi rengi" : r != null ? r[0].ToLowerInvariant() : "özel renk");
    }

    /// <summary>
    /// Yukle runs first, so the message font kept is the saved one rather than the initial "".
    /// </summary>
    public static void Ayarla(string font, string renk) {
        Yukle();
        Ayarla(font, renk, MesajFont);
    }

    // Aynı dosyada iki font ailesi (yazı fontu + mesaj fontu) taşınır.
    public static void Ayarla(string font, string renk, string mesajFont) {
        Yukle();
        mesajFont = mesajFont ?? "";
        string mesajAile;
        // The message font is resolved before anything is saved. A choice that cannot be used is
        // stored as "".
        var mesajOn = FontOnEki(mesajFont, out mesajAile);
        if (mesajAile == "") mesajFont = "";
        MesajFont = mesajFont;
        font = font ?? ""; renk = (renk ?? "").ToLowerInvariant();
        if (!GecerliRenk(renk)) renk = "";
        string aile, on = FontOnEki(font, out aile);
        if (aile == "") font = "";
        // When both fonts are the same, the prefixes match and the prefix is written only once.
        // Two empty prefixes also stay "". An @import must come before any @font-face rule, so a
        // message font's @import goes first.
        if (on != mesajOn) on = mesajOn.StartsWith("@import") ? mesajOn + on : on + mesajOn; // aynı önek iki kez yazılmasın
        Font = font; Renk = renk;
        Directory.CreateDirectory(Yol.Cf);
        // Settings are saved even when every value has been normalised to "".
        File.WriteAllText(AyarYolu, new JavaScriptSerializer().Serialize(
            new Dictionary<string, object> { { "font", Font }, { "renk", Renk }, { "mesaj_font", MesajFont } }));

        // The theme file is written only when there is something to apply. Otherwise the file is
        // left in place and only switched off below.
        bool acik = aile != "" || renk != "" || mesajAile != "";
        if (acik) {
            Directory.CreateDirectory(VencordY.TemaKlasoru);
            var y = Path.Combine(VencordY.TemaKlasoru, Dosya);
            var css = on + Css(aile, renk, mesajAile);
            // İçerik aynıysa dosyaya yazılmaz
            if (!File.Exists(y) || File.ReadAllText(y) != css)
                File.WriteAllText(y, css, new UTF8Encoding(false));
        }
        // The theme is toggled only when its state differs from acik.
        if (VencordY.TemaAcik(Dosya) != acik) VencordY.TemaDegistir(Dosya, acik);
    }

    /// <summary>
    /// Uses Rec. 601 luma. For #9aa0aa, (0.299*154 + 0.587*160 + 0.114*170) / 255 ≈ 0.62, which is
    /// not dark. #000000 gives 0, which is dark. Callers pass only non-empty colors.
    /// </summary>
    private static bool Koyu(string renk) {
        var c = R.Hex(renk);
        return (0.299 * c.R + 0.587 * c.G + 0.114 * c.B) / 255.0 < 0.5;
    }

    public static string Css(string aile, string renk) { return Css(aile, renk, ""); }

    public static string Css(string aile, string renk, string mesajAile) {
        // The prefix goes in front of both selectors. This sets the variables on the three regions
        // and on any theme-class element inside them.
        Func<string, string> g = on => on + ":is(nav[class^=\"container_\"], nav[class*=\"privateChannels_\"], [class^=\"page_\"]),\n"
            + on + ":is(nav[class^=\"container_\"], nav[class*=\"privateChannels_\"], [class^=\"page_\"]) :is(.theme-dark, .theme-darker, .theme-midnight, .theme-light)";
        // With a dark text color, the color rule and the light backgrounds below apply only when
        // body has data-quaranix-tema.
        bool koyu = renk != "" && Koyu(renk);
        var s = new StringBuilder();
        s.Append("/**\n * @name QuaraNix Yazı Fontu\n * @description QuaraNix'in Fontlar sayfasında seçilen font ve yazı rengi.\n * @author QuaraNix\n */\n");
        s.Append("/* Bu dosyayı QuaraNix yazar (Discord · Fontlar); elle yapılan değişiklik bir sonraki seçimde kaybolur.\n");
        s.Append("   Ayarlara, profil kısmına, açılır kartlara ve sunucu listesine dokunmaz; kullanıcı adları kendi fontunda kalır. */\n\n");
        if (aile != "") {
            // The chosen family comes first. The rest are fallbacks if it does not load.
            var aileler = "\"" + aile + "\", \"gg sans\", \"Noto Sans\", \"Helvetica Neue\", Helvetica, Arial, sans-serif";
            s.Append(g("")).Append(" {\n");
            s.Append("  --font-primary: ").Append(aileler).Append(" !important;\n");
            s.Append("  --font-display: ").Append(aileler).Append(" !important;\n");
            s.Append("  --font-headline: ").Append(aileler).Append(" !important;\n}\n");
            s.Append("\n/* Kullanıcı adları kendi fontunda (ad stili seçenlerin fontu Discord'un kendi kuralıyla gelir) */\n");
            s.Append(":is(nav[class^=\"container_\"], nav[class*=\"privateChannels_\"], [class^=\"page_\"])");
            s.Append(" :is([class*=\"username_\"]:not([class*=\"dnsFont_\"]), [class*=\"nameAndDecorators_\"]) {\n");
            s.Append("  --font-primary: ").Append("\"gg sans\", \"Noto Sans\", \"Helvetica Neue\", Helvetica, Arial, sans-serif")
                .Append(" !important;\n  font-family: ").Append("\"gg sans\", \"Noto Sans\", \"Helvetica Neue\", Helvetica, Arial, sans-serif")
                .Append(" !important;\n}\n");
        }
        if (mesajAile != "") {
            var aileler = "\"" + mesajAile + "\", \"gg sans\", \"Noto Sans\", \"Helvetica Neue\", Helvetica, Arial, sans-serif";
            s.Append("\n/* Mesaj fontu: mesajlar ve embed'ler */\n");
            s.Append(":is([class*=\"messageContent_\"], [class*=\"markup_\"], [class*=\"embedTitle_\"], [class*=\"embedDescription_\"]");
            s.Append(", [class*=\"embedFieldName_\"], [class*=\"embedFieldValue_\"], [class*=\"embedFooterText_\"], [class*=\"repliedTextContent_\"]) {\n");
            s.Append("  font-family: ").Append(aileler).Append(" !important;\n}\n");
        }
        if (renk != "") {
            // 100 or more gives the plain color. r(62) with #ff7eb6 gives "color-mix(in srgb,
            // #ff7eb6 62%, transparent)".
            Func<int, string> r = y => y >= 100 ? renk : "color-mix(in srgb, " + renk + " " + y + "%, transparent)";
            // Tam renkte yazılan değişkenler
            string[] tam = { "--text-default", "--text-normal", "--text-strong", "--header-primary",
                "--interactive-text-hover", "--interactive-text-active",
                "--interactive-icon-hover", "--interactive-icon-active", "--interactive-hover", "--interactive-active" };
            // %80 saydamlıkla yazılan ikincil değişkenler
            string[] yarim = { "--text-subtle", "--header-secondary",
                "--interactive-text-default", "--interactive-icon-default", "--interactive-normal",
                "--channels-default" };
            s.Append(koyu ? "\n/* Koyu renk: sadece QuaraNix teması açıkken */\n" : "\n");
            s.Append(g(koyu ? "body[data-quaranix-tema] " : "")).Append(" {\n");
            foreach (var k in tam) s.Append("  ").Append(k).Append(": ").Append(r(100)).Append(" !important;\n");
            foreach (var k in yarim) s.Append("  ").Append(k).Append(": ").Append(r(80)).Append(" !important;\n");
            s.Append("  --text-muted: ").Append(r(62)).Append(" !important;\n");
            s.Append("  --interactive-muted: ").Append(r(42)).Append(" !important;\n");
            // Koyu yazıda zeminler açık renge çekilir.
            if (koyu) s.Append("  --background-base-lowest: rgb(246 247 252 / 0.30) !important;\n  --background-base-lower: rgb(246 247 252 / 0.42) !important;\n  --background-base-low: rgb(246 247 252 / 0.50) !important;\n  --background-secondary-alt: rgb(246 247 252 / 0.55) !important;\n  --background-surface-high: rgb(250 250 253 / 0.72) !important;\n  --background-surface-higher: rgb(250 250 253 / 0.92) !important;\n  --background-surface-highest: rgb(252 252 254 / 0.95) !important;\n");
            s.Append("}\n");
        }
        if (koyu) {
            s.Append("\n/* Koyu yazı: cam kutular ve zeminler açık renk, yazı gölgesi açık (QuaraNix teması açıkken) */\n");
            s.Append("body[data-quaranix-tema]" + " { --cf-cam-renk: 246 247 252; --cf-cam-saydam: 0.55; }\n");
            s.Append("body[data-quaranix-tema]" + " [class^=\"page_\"] { background-color: rgb(246 247 252 / 0.32) !important; }\n");
            s.Append("body[data-quaranix-tema]" + " nav[class^=\"container_\"], ");
            s.Append("body[data-quaranix-tema]" + " nav[class*=\"privateChannels_\"], ");
            s.Append("body[data-quaranix-tema]" + " [class^=\"members_\"] { background-color: rgb(246 247 252 / 0.22) !important; }\n");
            s.Append("body[data-quaranix-tema]" + " ");
            s.Append(":is(nav[class^=\"container_\"], nav[class*=\"privateChannels_\"], [class^=\"page_\"])");
            s.Append(" :is([class^=\"messageContent_\"], [class^=\"username_\"], [class^=\"name_\"]) { text-shadow: 0 0 6px rgb(255 255 255 / 0.6) !important; }\n");
        }
        return s.ToString();
    }

    // QuaraNix site teması dosyası var mı.
    public static bool TemaVar {
        // Any error while building the path or checking it reports false.
        get { try { return File.Exists(Path.Combine(VencordY.TemaKlasoru, VencordY.SiteTemaDosyasi("quaranix"))); } catch { return false; } }
    }

    public static bool KoyuMu(string renk) { return renk != "" && Koyu(renk); }

    /// <summary>
    /// "" means no choice, so the client's own font or color applies.
    /// </summary>
    public static string Font = "", Renk = "", MesajFont = "";

    /// <summary>
    /// Each entry is {display name, hex}. The hex must be lowercase to pass GecerliRenk and to
    /// match in Ozet. "" is the client's own color.
    /// </summary>
    public static readonly string[][] Renkler = {
        new[] { "Discord'un kendi", "" }, new[] { "Siyah", "#000000" }, new[] { "Beyaz", "#ffffff" },
        new[] { "Krem", "#f5e6c8" }, new[] { "Gri", "#9aa0aa" }, new[] { "Pembe", "#ff7eb6" },
        new[] { "Kırmızı", "#ff4d5e" }, new[] { "Turuncu", "#ff9f43" }, new[] { "Sarı", "#ffd43b" },
        new[] { "Yeşil", "#51cf66" }, new[] { "Turkuaz", "#22d3ee" }, new[] { "Mavi", "#4dabf7" },
        new[] { "Mor", "#a78bfa" },
    };
}

// Google Fonts önizlemesi: fontun TTF'i arka planda indirilip önbelleğe alınır ve yüklenir;
// css2 yanıtında 400 ağırlığı varsa o, yoksa ilk blok kullanılır.
internal static class GoogleFontOnizleme {
    // Önizleme yüklendiğinde haber verilir.
    public static Action Yuklendi;

    /// <summary>
    /// Keyed by preview name. istendi makes each id download at most once per process, and a failed
    /// attempt is not retried.
    /// </summary>
    private static readonly Dictionary<string, FontFamily> aileler
        = new Dictionary<string, FontFamily>();
    private static readonly HashSet<string> istendi
        = new HashSet<string>();
    // FontFamily nesneleri geçerli kalsın diye koleksiyonlar süreç boyunca tutulur.
    private static readonly List<PrivateFontCollection> koleksiyonlar
        = new List<PrivateFontCollection>();
    // Aynı anda en çok üç font indirilir.
    private static readonly Semaphore sira = new Semaphore(3, 3);

    private static string Klasor { get { return Path.Combine(Yol.Cf, "font-onbellek"); } }

    // Önizleme henüz yoksa null döner ve indirme arkada başlar.
    public static FontFamily Al(KatalogOge o) {
        if (o == null || string.IsNullOrEmpty(o.Dosya)) return null;
        string id = Veri.OnizlemeAdi(o.Id);
        lock (aileler) {
            FontFamily f;
            if (aileler.TryGetValue(id, out f)) return f;
            // Add returns false once the id has been requested, so callers get null until the
            // family is ready.
            if (!istendi.Add(id)) return null;
        }
        var css = o.Dosya;
        ThreadPool.QueueUserWorkItem(_ => {
            // WaitOne sits outside the try, so Release in finally always pairs with a slot
            // actually taken.
            sira.WaitOne();
            try {
                string yol = Path.Combine(Klasor, id + ".ttf");
                if (!File.Exists(yol)) {
                    // Yalnız Google Fonts css2 adresleri indirilir.
                    if (!Regex.IsMatch(css,
                        @"^https://fonts\.googleapis\.com/css2\?family=[A-Za-z0-9+:;@,.&=]+$")) return;
                    string bloklar;
                    using (var c = new WebClient { Encoding = Encoding.UTF8 }) {
                        c.Headers["User-Agent"] = "QuaraNix";
                        bloklar = c.DownloadString(css);
                    }
                    // Each match holds a weight and a fonts.gstatic.com .ttf address. The lazy
                    // [^}]*? keeps a match inside one @font-face block.
                    var eslesmeler = Regex.Matches(bloklar,
                        @"font-weight:\s*(\d+);[^}]*?src:\s*url\((https://fonts\.gstatic\.com/[A-Za-z0-9/_.\-]+\.ttf)\)");
                    if (eslesmeler.Count == 0) return;
                    // Weight 400 is preferred. If there is none, the first block is used.
                    var m = eslesmeler.Cast<Match>()
                        .FirstOrDefault(x => x.Groups[1].Value == "400") ?? eslesmeler[0];
                    byte[] bayt;
                    using (var c = new WebClient()) {
                        c.Headers["User-Agent"] = "QuaraNix";
                        bayt = c.DownloadData(m.Groups[2].Value);
                    }
                    // Accepts only 1000 bytes up to 4 MB.
                    if (bayt.Length < 1000 || bayt.Length > 4 * 1024 * 1024) return;
                    Directory.CreateDirectory(Klasor);
                    var gecici = yol + ".tmp"; // yarım dosya kalmasın
                    File.WriteAllBytes(gecici, bayt);
                    // The target is deleted first because File.Move throws when the destination
                    // exists.
                    if (File.Exists(yol)) File.Delete(yol);
                    File.Move(gecici, yol);
                }
                var kol = new PrivateFontCollection();
                kol.AddFontFile(yol);
                if (kol.Families.Length == 0) return;
                // This is done under the same lock Al reads with, since it runs on a pool thread.
                lock (aileler) { koleksiyonlar.Add(kol); aileler[id] = kol.Families[0]; }
                // The handler is copied to a local so it cannot become null between the check and
                // the call. It runs on a thread-pool thread, not the UI thread.
                var guncelle = Yuklendi;
                if (guncelle != null) guncelle();
            } catch { } finally { sira.Release(); }
        });
        return null;
    }
}
