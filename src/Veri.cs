/*
 * Loads a cached site catalogue into per-app item lists, reads and writes the on/off settings
 * file, and holds compatibility data. KatalogYukle clears and refills the lists from katalog.json
 * in the cache, or from the "katalog" section of yamalar.json when no cached catalogue exists.
 * SitedenYenile only refreshes the cached files and images, so the lists change only after a later
 * KatalogYukle. Acik and Degistir send prefixed ids to other components and keep every other id in
 * the acik map, which AyarYenile reloads only when the settings file's write time changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

static class Veri {
  public static List<FiveMKomut> Komutlar = new List<FiveMKomut>();
  /// <summary>
  /// Each entry comes from a "komut_kategorileri" element holding at least three values, all turned
  /// into strings.
  /// </summary>
  public static List<string[]> KomutKategorileri = new List<string[]>();
  /// <summary>
  /// MaxJsonLength is raised to int.MaxValue so a large catalogue is not rejected by the
  /// serializer's default length limit.
  /// </summary>
  static readonly JavaScriptSerializer js = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
  public static List<KatalogOge> Eklentiler = new List<KatalogOge>();
  public static List<KatalogOge> Temalar = new List<KatalogOge>();
  public static List<KatalogOge> Packler = new List<KatalogOge>();
  public static List<string[]> Guncellemeler = new List<string[]>();
  public static List<KatalogOge> DiscordEklentiler = new List<KatalogOge>();
  public static List<KatalogOge> DiscordTemalar = new List<KatalogOge>();
  public static List<KatalogOge> DiscordYerelTemalar = new List<KatalogOge>();
  public static List<KatalogOge> DiscordFontlar = new List<KatalogOge>();
  public static List<KatalogOge> DiscordOzelEklentiler = new List<KatalogOge>();
  public static string VencordSurum = "";
  public static string Surum = "";
  public static string KuruluSurum = "";
  /// <summary>
  /// Settings map from item id to value, filled from the file's "acik" object; it is replaced as a
  /// whole, not edited, on reload.
  /// </summary>
  static Dictionary<string, object> acik = new Dictionary<string, object>();
  /// <summary>
  /// Ids listed under "uyumsuz" in the compatibility file; Acik reports them as off whatever the
  /// settings say.
  /// </summary>
  public static HashSet<string> Uyumsuz = new HashSet<string>();
  /// <summary>
  /// Preview cache keyed by item id; failed or missing images are stored as null too, and the cache
  /// is emptied only by KatalogYukle.
  /// </summary>
  static readonly Dictionary<string, Image> resimler = new Dictionary<string, Image>();

  // ---- katalog ----

  public static string OnizlemeAdi(string id) { return (id ?? "").Replace(':', '_'); }

  /// <summary>
  /// A missing key or a null value gives "", so callers can compare with "" without null checks.
  /// </summary>
  public static string S(Dictionary<string, object> d, string k) {
    object v; if (!d.TryGetValue(k, out v) || v == null) return ""; return v.ToString();
  }
  /// <summary>
  /// Anything other than a JSON array gives an empty sequence, and array elements that are not
  /// objects are skipped.
  /// </summary>
  public static IEnumerable<Dictionary<string, object>> Liste(Dictionary<string, object> d, string k) {
    object v; if (!d.TryGetValue(k, out v) || !(v is object[])) return new Dictionary<string, object>[0];
    return ((object[])v).OfType<Dictionary<string, object>>();
  }
  /// <summary>
  /// An absent, non-array or empty value gives an empty array; otherwise each element is turned
  /// into its string form.
  /// </summary>
  public static string[] Dizgiler(Dictionary<string, object> d, string k) {
    object v; bool varmi = d.TryGetValue(k, out v);
    return (varmi && (v as object[]) != null && ((object[])v).Length > 0 ? (object[])v : new object[0]).Select(x => x.ToString()).ToArray();
  }

  /// <summary>
  /// Gives null when the text's top level is not a JSON object, for example an array; malformed
  /// text throws, so callers wrap it in try.
  /// </summary>
  public static Dictionary<string, object> Json(string metin) { return js.DeserializeObject(metin) as Dictionary<string, object>; }
  /// <summary>
  /// Stays null until UyumYukle finds a boolean "cekirdek" in the compatibility file.
  /// </summary>
  public static bool? Cekirdek;        // null henüz okunmadı
  public static string SiteHatasi;

  static string KatalogDosyasi { get { return Path.Combine(Yol.Onbellek, "katalog.json"); } }
  static string PackDosyasi { get { return Path.Combine(Yol.Onbellek, "packler.json"); } }

  /// <summary>
  /// Volatile so a read on another thread sees the latest assignment made by KatalogYukle.
  /// </summary>
  public static volatile string RpUygulama = "";
  public static volatile string RpGorsel = "quaranix";

  public static List<Yapimci> Yapimcilar = new List<Yapimci>();
  public static string QuaraNixDavet = "";
  /// <summary>
  /// Every list except DiscordYerelTemalar is cleared first, so a catalogue that fails to parse
  /// leaves them empty or only partly filled, since the outer catch swallows the error.
  /// </summary>
  public static void KatalogYukle() {
    Komutlar.Clear();
    KomutKategorileri.Clear();
    Eklentiler.Clear(); Temalar.Clear(); Guncellemeler.Clear(); Packler.Clear(); DiscordEklentiler.Clear(); DiscordTemalar.Clear(); DiscordFontlar.Clear(); DiscordOzelEklentiler.Clear();
    resimler.Clear();
    PackMotoru.SitePackler = SitePackleriOku();
    Yapimcilar = YapimcilariOku();
    // Each key re-reads and re-parses the catalogue file; any failure for one key only resets that
    // value.
    try { RpUygulama = File.Exists(KatalogDosyasi) ? S(Json(File.ReadAllText(KatalogDosyasi)), "rp_uygulama") : ""; } catch { RpUygulama = ""; }
    try { QuaraNixDavet = File.Exists(KatalogDosyasi) ? S(Json(File.ReadAllText(KatalogDosyasi)), "quaranix_davet") : ""; } catch { QuaraNixDavet = ""; }
    // An application id that is not 17 to 20 digits, such as "12ab", is cleared to "".
    if (!Regex.IsMatch(RpUygulama ?? "", @"^\d{17,20}$")) RpUygulama = "";
    try { RpGorsel = File.Exists(KatalogDosyasi) ? S(Json(File.ReadAllText(KatalogDosyasi)), "rp_gorsel") : ""; } catch { RpGorsel = ""; }
    // The value must be a Discord CDN https URL or a short asset key. Anything else, including an
    // absent catalogue, falls back to "quaranix".
    if (!Regex.IsMatch(RpGorsel ?? "", @"^(https://(cdn|media)\.discordapp\.(com|net)/[\w./?=&%-]+|[a-z0-9_]{1,32})$")) RpGorsel = "quaranix";
    Packler.AddRange(PackMotoru.Liste());
    KuruluSurum = "";
    try {
      string surumDosyasi = Path.Combine(Yol.Yama, "yamalar.json");
      // The version is taken by a regex on the raw text rather than a JSON parse, so the first
      // "surum" string value in the file wins.
      if (File.Exists(surumDosyasi)) { var sm = Regex.Match(File.ReadAllText(surumDosyasi), "\"surum\"\\s*:\\s*\"([^\"]*)\""); if (sm.Success) KuruluSurum = sm.Groups[1].Value; }
    } catch { }
    try {
      if (File.Exists(KatalogDosyasi)) {
        var k = Json(File.ReadAllText(KatalogDosyasi));
        foreach (var g in Liste(k, "guncellemeler")) Guncellemeler.Add(new[] { S(g, "tarih"), S(g, "baslik"), S(g, "metin") });
        var fk = Alt(Alt(k, "uygulamalar"), "fivem");
        Surum = S(fk, "surum");
        foreach (var e in Liste(fk, "eklentiler")) Eklentiler.Add(Oge(e));
        foreach (var t in Liste(fk, "temalar")) Temalar.Add(Oge(t));
        KomutlariOku(fk);
        var dk = Alt(Alt(k, "uygulamalar"), "discord");
        VencordSurum = S(dk, "vencord");
        // Varsayilan is true only for a JSON boolean true; the string "true" leaves it false.
        foreach (var e in Liste(dk, "eklentiler")) { var o = Oge(e); o.Uygulama = "discord"; o.Etiketler = Dizgiler(e, "etiketler"); object v; o.Varsayilan = e.TryGetValue("varsayilan", out v) && v is bool && (bool)v; DiscordEklentiler.Add(o); }
        foreach (var t in Liste(dk, "temalar")) { var o = Oge(t); o.Uygulama = "discord"; o.Dosya = S(t, "dosya"); o.Sha = S(t, "sha256"); o.Betik = S(t, "betik"); o.BetikSha = S(t, "betik_sha256"); o.Yerine = Dizgiler(t, "yerine"); object v; o.Seffaf = t.TryGetValue("seffaf", out v) && v is bool && (bool)v; DiscordTemalar.Add(o); }
        foreach (var f in Liste(dk, "fontlar")) { var o = Oge(f); o.Uygulama = "discord"; o.Aile = S(f, "aile"); o.Eksik = S(f, "eksik"); o.Dosya = S(f, "google"); DiscordFontlar.Add(o); }
        // Google fonts are added only with a non-empty "google" value and an id not already
        // present, so an entry under "fontlar" wins over one with the same id here.
        foreach (var f in Liste(dk, "fontlar_google")) { var o = Oge(f); o.Uygulama = "discord"; o.Aile = S(f, "aile"); o.Eksik = S(f, "eksik"); o.Dosya = S(f, "google"); if (o.Dosya != "" && !DiscordFontlar.Any(x => x.Id == o.Id)) DiscordFontlar.Add(o); }
        // Only ids of the form "dcx:" plus 1 to 30 lowercase letters, digits or underscores are
        // kept; "dcx:ses_ayar" passes, "dcx:Ses" does not.
        foreach (var e in Liste(dk, "quaranix_eklentiler")) { var o = Oge(e); o.Uygulama = "discord"; o.Etiketler = Dizgiler(e, "etiketler"); o.Dosya = S(e, "dosya"); o.Sha = S(e, "sha256"); if (o.Id.StartsWith("dcx:") && Regex.IsMatch(o.Id.Substring(4), @"^[a-z0-9_]{1,30}$")) DiscordOzelEklentiler.Add(o); }
        DiscordEklentiler.Sort((x, y) => string.Compare(x.Ad, y.Ad, StringComparison.OrdinalIgnoreCase));
      } else {
        string dosya = Path.Combine(Yol.Yama, "yamalar.json");
        // Without either file the lists stay empty and Surum keeps its earlier value.
        if (!File.Exists(dosya)) return;
        var k = Json(File.ReadAllText(dosya));
        Surum = S(k, "surum");
        var kat = Alt(k, "katalog");
        foreach (var e in Liste(kat, "eklentiler")) Eklentiler.Add(Oge(e));
        foreach (var t in Liste(kat, "temalar")) Temalar.Add(Oge(t));
        foreach (var g in Liste(k, "guncellemeler")) Guncellemeler.Add(new[] { S(g, "tarih"), S(g, "baslik"), S(g, "metin") });
      }
    } catch { }
  }

  public static bool DiscordDavetiMi(string u) { return Regex.IsMatch(u ?? "", @"^https://(discord\.gg|discord\.com/invite)/[A-Za-z0-9-]{2,40}$"); }
  static string YapimciKlasoru { get { return Path.Combine(Yol.Onbellek, "yapimci"); } }

  /// <summary>
  /// Makers whose id fails GuvenliAd are dropped; a missing name falls back to the id and a missing
  /// colour to R.Vurgu2. A "pack" value that Convert.ToInt32 cannot convert throws, and the catch
  /// then returns an empty list. Uye is true when no "sunucu" value is set, otherwise only when
  /// "uye" is boolean true.
  /// </summary>
  public static List<Yapimci> YapimcilariOku() {
    try {
      if (!File.Exists(KatalogDosyasi)) return new List<Yapimci>();
      var k = Json(File.ReadAllText(KatalogDosyasi));
      return Liste(Alt(Alt(k, "uygulamalar"), "fivem"), "yapimcilar").Where(y => GuvenliAd(S(y, "id"))).Select(y => new Yapimci {
        Id = S(y, "id"), Ad = S(y, "ad") != "" ? S(y, "ad") : S(y, "id"), Aciklama = S(y, "aciklama"),
        Renk = S(y, "renk") != "" ? R.Hex(S(y, "renk")) : R.Vurgu2,
        PackSayisi = y.ContainsKey("pack") ? Convert.ToInt32(y["pack"]) : 0,
        Davet = DiscordDavetiMi(S(y, "davet")) ? S(y, "davet") : "",
        SunucuSarti = S(y, "sunucu") != "",
        Uye = S(y, "sunucu") == "" || y.ContainsKey("uye") && y["uye"] is bool && (bool)y["uye"],
        YenidenGiris = y.ContainsKey("yenidenGiris") && y["yenidenGiris"] is bool && (bool)y["yenidenGiris"]
      }).ToList();
    } catch { return new List<Yapimci>(); }
  }

  // Yapımcı resmi önbellekte (yapimci/<id>_<afis|avatar>.<uzantı>) yoksa null
  public static Image YapimciResim(string id, string tur) {
    if (!GuvenliAd(id)) return null;
    // Extensions are tried in ResimUzantilari order, and the first file that exists is the only
    // one used.
    foreach (string a in ResimUzantilari) {
      string yol = Path.Combine(YapimciKlasoru, id + "_" + tur + a);
      if (!File.Exists(yol)) continue;
      DateTime zaman = File.GetLastWriteTimeUtc(yol);
      Tuple<DateTime, Image> onbellek;
      // Cached images are keyed by path and checked against the file's write time, so a file
      // replaced by SitedenYenile is decoded again.
      if (yapimciResimleri.TryGetValue(yol, out onbellek) && onbellek.Item1 == zaman) return onbellek.Item2;
      Image img = null;
      // The bytes are copied into memory first so the file itself is not held open by the image.
      try { img = Image.FromStream(new MemoryStream(File.ReadAllBytes(yol))); } catch { }
      // A failed decode is cached as null with that write time, so it is not retried until the
      // file changes.
      yapimciResimleri[yol] = Tuple.Create(zaman, img);
      return img;
    }
    return null;
  }

  /// <summary>
  /// Catalogue packs come first, then packler.json when PackMotoru.Acik is set. Ids must start with
  /// "pack_" and pass GuvenliAd; gorulen.Add runs only after both checks and keeps the first entry
  /// for a repeated id, so the catalogue's entry wins.
  /// </summary>
  public static List<Dictionary<string, object>> SitePackleriOku() {
    try {
      var kat = new List<Dictionary<string, object>>();
      if (File.Exists(KatalogDosyasi)) kat.AddRange(Liste(Alt(Alt(Json(File.ReadAllText(KatalogDosyasi)), "uygulamalar"), "fivem"), "packler"));
      if (PackMotoru.Acik && File.Exists(PackDosyasi)) { try { kat.AddRange(Liste(Json(File.ReadAllText(PackDosyasi)), "packler")); } catch { } }
      var gorulen = new HashSet<string>();
      return kat.Where(p => S(p, "id").StartsWith("pack_") && GuvenliAd(S(p, "id")) && gorulen.Add(S(p, "id"))).ToList();
    } catch { return new List<Dictionary<string, object>>(); }
  }

  static void KomutlariOku(Dictionary<string, object> f) {
    object kk;
    if (f.TryGetValue("komut_kategorileri", out kk) && kk is object[])
      foreach (object o in (object[])kk) { object[] a = o as object[]; if (a != null && a.Length >= 3) KomutKategorileri.Add(a.Select(x => x.ToString()).ToArray()); }
    // True only for a JSON boolean true; a missing key or any other type gives false.
    Func<Dictionary<string, object>, string, bool> b = (d, ad) => { object v; return d.TryGetValue(ad, out v) && v is bool && (bool)v; };
    // Values are parsed with the invariant culture, so 0.5 stays 0.5 on any system locale; a
    // missing or unparsable value gives the default, e.g. "max":"abc" becomes 100.
    Func<Dictionary<string, object>, string, double, double> sayi = (d, ad, v) => { object x; double s; return d.TryGetValue(ad, out x) && x != null && double.TryParse(Convert.ToString(x, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out s) ? s : v; };
    foreach (var m in Liste(f, "komutlar")) {
      var komut = new FiveMKomut { Id = S(m, "id"), Kategori = S(m, "kategori"), Ad = S(m, "ad"), Aciklama = S(m, "aciklama"),
        Sablon = S(m, "sablon"), Sunucu = b(m, "sunucu"), SadeceAcik = b(m, "acik"), Yeniden = b(m, "yeniden") };
      // boş ya da çok satırlı şablon alınmaz
      if (komut.Sablon == "" || komut.Sablon.IndexOfAny(new[] { '\r', '\n' }) >= 0) continue;
      // Fields are read only for commands whose template passed the check above.
      foreach (var a in Liste(m, "alanlar"))
        komut.Alanlar.Add(new KomutAlani { Ad = S(a, "ad"), Tur = S(a, "tur"), Etiket = S(a, "etiket"), Varsayilan = S(a, "varsayilan"),
          Min = sayi(a, "min", 0), Max = sayi(a, "max", 100), Adim = sayi(a, "adim", 1) });
      Komutlar.Add(komut);
    }
  }

  /// <summary>
  /// A null map, missing key or non-object value gives a new empty map, so chains like Alt(Alt(k,
  /// ...), ...) never yield null.
  /// </summary>
  public static Dictionary<string, object> Alt(Dictionary<string, object> d, string k) {
    object v; return (d != null && d.TryGetValue(k, out v) && v is Dictionary<string, object>) ? (Dictionary<string, object>)v : new Dictionary<string, object>();
  }

  // Site kataloğunu önbelleğe alır; dönen: önbellek değişti mi
  public static bool SitedenYenile(out string hata) {
    hata = null;
    try {
      string json = CfSite.Metin("/api/katalog");
      var k = Json(json);
      // A null parse is turned into an exception so the caller gets a message in hata.
      if (k == null) throw new Exception("katalog okunamadı");
      Directory.CreateDirectory(Path.Combine(Yol.Onbellek, "onizleme"));
      // Change is judged by comparing the raw downloaded text with the cached text, not the parsed
      // content.
      bool degisti = !File.Exists(KatalogDosyasi) || File.ReadAllText(KatalogDosyasi) != json;
      var fk = Alt(Alt(k, "uygulamalar"), "fivem");
      var dk = Alt(Alt(k, "uygulamalar"), "discord");
      var dtemalar = Liste(dk, "temalar");
      var onizlemeli = Liste(fk, "eklentiler").Concat(Liste(fk, "temalar")).Concat(Liste(fk, "packler")).Concat(dtemalar).Concat(Liste(dk, "fontlar"));
      foreach (var e in onizlemeli) {
        string url = S(e, "onizleme"), sha = S(e, "onizleme_sha256");
        // Colons in ids become underscores before the name check, e.g. "dct:koyu" gives the file
        // name "dct_koyu.jpg".
        string ad = OnizlemeAdi(S(e, "id"));
        if (url == "" || !GuvenliAd(ad)) continue;
        string yol = Path.Combine(Yol.Onbellek, "onizleme", ad + ".jpg");
        // Without a hash the cached file is kept as it is.
        if (File.Exists(yol) && (sha == "" || CfSite.Sha256(File.ReadAllBytes(yol)) == sha)) continue;
        // This download has no local catch, so a failure here ends the whole refresh with hata set
        // and katalog.json left as it was.
        byte[] d = CfSite.Indir(url, 15000);
        if (sha != "" && CfSite.Sha256(d) != sha) continue;          // bozuk indirme: öncekini ezme, sonraya kalsın
        File.WriteAllBytes(yol, d);
        degisti = true;
      }
      foreach (var y in Liste(fk, "yapimcilar")) {
        string id = S(y, "id");
        if (!GuvenliAd(id)) continue;
        foreach (string tur in new[] { "afis", "avatar" }) {
          string url = S(y, tur), sha = S(y, tur + "_sha256");
          // The extension comes from the URL text, so "a.png?v=2" gives ".png?v=2", which is not
          // in ResimUzantilari and is skipped.
          string uzanti = Path.GetExtension(url).ToLowerInvariant();
          if (url == "" || !ResimUzantilari.Contains(uzanti)) continue;
          Directory.CreateDirectory(YapimciKlasoru);
          string yol = Path.Combine(YapimciKlasoru, id + "_" + tur + uzanti);
          if (File.Exists(yol) && (sha == "" || CfSite.Sha256(File.ReadAllBytes(yol)) == sha)) continue;
          try {
            byte[] d = CfSite.Indir(url, 15000);               // bozuk indirme: öncekini ezme, sonraya kalsın
            if (sha != "" && CfSite.Sha256(d) != sha) continue;
            foreach (string ua in ResimUzantilari) { try { File.Delete(Path.Combine(YapimciKlasoru, id + "_" + tur + ua)); } catch { } }  // uzantı değişiminde eskisi kalmasın
            File.WriteAllBytes(yol, d);
            degisti = true;
          } catch { }
        }
      }
      if (PackMotoru.Acik) {
        // The pack list is written only when it parses to a JSON object and differs from the
        // cached text.
        try { string packJson = CfSite.Metin("/api/packler"); if (Json(packJson) != null && (!File.Exists(PackDosyasi) || File.ReadAllText(PackDosyasi) != packJson)) { File.WriteAllText(PackDosyasi, packJson); degisti = true; } } catch { }
      }
      // The catalogue is written last, so after an earlier failure the old text remains and the
      // next run still sees a change.
      if (degisti) File.WriteAllText(KatalogDosyasi, json);
      return degisti;
    } catch (Exception e) { hata = e.Message; return false; }
  }

  /// <summary>
  /// Allows 1 to 40 lowercase letters, digits or underscores; "pack_a" passes, while "Pack", "a:b"
  /// and "" fail.
  /// </summary>
  public static bool GuvenliAd(string s) { return Regex.IsMatch(s ?? "", @"^[a-z0-9_]{1,40}$"); }

  /// <summary>
  /// Yenile is true only for a JSON boolean; each "renkler" string is turned into a colour by
  /// R.Hex.
  /// </summary>
  static KatalogOge Oge(Dictionary<string, object> e) {
    object y; bool yenile = e.TryGetValue("yenile", out y) && y is bool && (bool)y;
    return new KatalogOge { Id = S(e, "id"), Ad = S(e, "ad"), Kisa = S(e, "kisa"), Detay = S(e, "detay"), Tur = S(e, "tur"), Onizleme = S(e, "onizleme"), Yenile = yenile, Gerektirir = Dizgiler(e, "gerektirir"),
      Renkler = Dizgiler(e, "renkler").Select(R.Hex).ToArray() };
  }
  /// <summary>
  /// Searches the lists in this order and returns the first item with the same id, or null;
  /// DiscordFontlar is not searched.
  /// </summary>
  public static KatalogOge Bul(string id) { return Eklentiler.Concat(Temalar).Concat(Packler).Concat(DiscordEklentiler).Concat(DiscordOzelEklentiler).Concat(DiscordTemalar).Concat(DiscordYerelTemalar).FirstOrDefault(o => o.Id == id); }

  // Önbellekteki önizleme (onizleme/<ad>.jpg)
  public static Image Resim(KatalogOge o) {
    // Items without a preview URL or with an unsafe file name get null without touching the cache.
    if (string.IsNullOrEmpty(o.Onizleme) || !GuvenliAd(OnizlemeAdi(o.Id))) return null;
    Image img; if (resimler.TryGetValue(o.Id, out img)) return img;
    try {
      string yol = Path.Combine(Yol.Onbellek, "onizleme", OnizlemeAdi(o.Id) + ".jpg");
      img = File.Exists(yol) ? Image.FromStream(new MemoryStream(File.ReadAllBytes(yol))) : null;
    } catch { img = null; }
    // The result is cached even when null, so a preview downloaded later shows only after
    // KatalogYukle empties resimler.
    resimler[o.Id] = img;
    return img;
  }

  // ---- ayarlar ----

  static DateTime ayarZamani = DateTime.MinValue;
  /// <summary>
  /// Returns true when the map was replaced. A missing file counts as DateTime.MinValue, so with no
  /// file ever present it returns false and acik stays empty. A parse failure happens after
  /// ayarZamani and acik are reset, so a broken file reads as all off and is not read again until
  /// its write time changes.
  /// </summary>
  public static bool AyarYenile() {
    try {
      var z = File.Exists(Yol.Ayarlar) ? File.GetLastWriteTimeUtc(Yol.Ayarlar) : DateTime.MinValue;
      if (z == ayarZamani) return false;
      ayarZamani = z; acik = new Dictionary<string, object>();
      if (z == DateTime.MinValue) return true;
      var kok = js.DeserializeObject(File.ReadAllText(Yol.Ayarlar)) as Dictionary<string, object>;
      object a;
      if (kok != null && kok.TryGetValue("acik", out a) && a is Dictionary<string, object>) acik = (Dictionary<string, object>)a;
      return true;
    } catch { return false; }
  }
  /// <summary>
  /// Gives a copy, so callers may edit it without changing the live map.
  /// </summary>
  public static Dictionary<string, object> AcikHaritasi() { AyarYenile(); return new Dictionary<string, object>(acik); }
  /// <summary>
  /// Does not call AyarYenile itself, so plain ids are read from the map as last loaded.
  /// </summary>
  public static bool Acik(string id) {
    if (id == "win:imlec") return ImlecAyar.Oku().Acik;
    if (id == "obs:replay") return OBSAyar.Oku().ReplayAcik;
    if (id.StartsWith("dcx:")) return VencordY.OzelEklentiAcik(id.Substring(4));
    if (id.StartsWith("dc:")) return VencordY.EklentiAcik(id.Substring(3));
    if (id.StartsWith("dct:")) return VencordY.TemaAcik(id.Substring(4));
    if (id.StartsWith("dcs:")) return VencordY.TemaAcik(VencordY.SiteTemaDosyasi(id.Substring(4)));
    // Packs count as on only when their id equals the single installed pack id.
    if (id.StartsWith("pack_") || id.StartsWith("yerel_"))
      return PackMotoru.KuruluId == id;
    object v;
    // A listed incompatible id reads as off even if the settings file holds true for it.
    return !Uyumsuz.Contains(id) && acik.TryGetValue(id, out v) && v is bool && (bool)v;
  }

  public static void Degistir(string id, bool v) {
    if (id == "win:imlec") {
      var a = ImlecAyar.Oku(); a.Acik = v; a.Yaz();
      // Turning the option on also starts the component; turning it off only stores the setting.
      if (v) ImlecPenceresi.Baslat(); return;
    }
    if (id == "obs:replay") {
      var o = OBSAyar.Oku(); o.ReplayAcik = v; o.Yaz();
      if (v) OBSMotoru.Baslat(); return;
    }
    if (id.StartsWith("dcx:")) { VencordY.OzelEklenti(Bul(id), v); return; }
    if (id.StartsWith("dc:")) { VencordY.EklentiDegistir(id.Substring(3), v); return; }
    if (id.StartsWith("dct:")) { VencordY.TemaDegistir(id.Substring(4), v); return; }
    if (id.StartsWith("dcs:")) { VencordY.SiteTemasi(Bul(id), v); return; }
    // Reloading first keeps changes another process made to the file from being overwritten.
    AyarYenile();
    acik[id] = v;
    var oge = Bul(id);
    // Enabling a css theme sets every other css theme in Temalar to false, so at most one is on
    // after this call.
    if (v && oge != null && oge.Tur == "css") {                              // tema tek
      foreach (var t in Temalar.Where(t => t.Tur == "css" && t.Id != id)) acik[t.Id] = false;
    }
    AyarYaz(acik);
  }

  /// <summary>
  /// Writes to a ".yeni" file, deletes the old file, then moves the new one in place, because
  /// File.Move throws when the target exists.
  /// </summary>
  public static void AyarYaz(Dictionary<string, object> a) {
    Directory.CreateDirectory(Yol.Cf);
    string tmp = Yol.Ayarlar + ".yeni";
    File.WriteAllText(tmp, js.Serialize(new Dictionary<string, object> { { "acik", a } }));
    if (File.Exists(Yol.Ayarlar)) File.Delete(Yol.Ayarlar);
    File.Move(tmp, Yol.Ayarlar);
    ayarZamani = File.GetLastWriteTimeUtc(Yol.Ayarlar);       // kendi yazımız yeniden okumayı tetiklemesin
    // The caller's dictionary becomes the live map itself, so later changes to it also change the
    // settings held here.
    acik = a;
  }

  /// <summary>
  /// Writes false for every FiveM add-on and theme; any other ids in the old map are not kept.
  /// </summary>
  public static void AyarSifirla() {
    var a = new Dictionary<string, object>();
    foreach (var o in Eklentiler.Concat(Temalar)) a[o.Id] = false;
    AyarYaz(a);
  }

  // ---- uyumluluk ----

  public static void UyumYukle() {
    // Reset first, so a missing or unreadable file leaves no incompatible ids and Cekirdek null.
    Uyumsuz.Clear(); Cekirdek = null;
    try {
      if (!File.Exists(Yol.Uyum)) return;
      var k = Json(File.ReadAllText(Yol.Uyum));
      if (k == null) return;
      foreach (var e in Dizgiler(k, "uyumsuz")) Uyumsuz.Add(e);
      object c;
      if (k.TryGetValue("cekirdek", out c) && c is bool) Cekirdek = (bool)c;
    } catch { }
  }

  /// <summary>
  /// The text is stored unchecked and write errors are ignored; it takes effect only after
  /// UyumYukle reads it.
  /// </summary>
  public static void UyumYaz(string json) {
    try { File.WriteAllText(Yol.Uyum, json); } catch { }
  }

  /// <summary>
  /// Maps a maker image path to its write time and decoded image, which may be null.
  /// </summary>
  static readonly Dictionary<string, Tuple<DateTime, Image>> yapimciResimleri = new Dictionary<string, Tuple<DateTime, Image>>();
  /// <summary>
  /// The order here sets which file YapimciResim picks when several extensions exist for one image.
  /// </summary>
  static readonly string[] ResimUzantilari = { ".jpg", ".png", ".gif" };
  /// <summary>
  /// Renk is the parsed colour or R.Vurgu2; SunucuSarti marks a set "sunucu" value.
  /// </summary>
  public class Yapimci { public string Id, Ad, Aciklama, Davet; public Color Renk; public int PackSayisi; public bool SunucuSarti, Uye, YenidenGiris; }
}
