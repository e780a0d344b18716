/*
 * Manages the lifecycle of packs: listing them, storing them locally, installing them into the
 * Yol.FiveMApp folder (audio .rpf files go to the GTA folder), removing them, and spotting packs
 * that were changed by hand. All stored data lives under Yol.Cf\packler: one store folder per pack
 * id, each holding its files plus a paket.json with path, size and SHA-256 for every file;
 * yerel.json lists locally made packs; kurulu.json records the installed pack and the backups
 * taken for it. Kur, Kaldir, YerelEkle and CakismaCoz serialize on Kilit, and Tara only tries it.
 * Installing backs up whatever pack files are already in place, removes the previous pack, and
 * writes kurulu.json before copying anything, so a failed copy can be rolled back from that
 * record. Removal and scanning compare files against their stored hashes, so files edited outside
 * the program are left alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal static class PackMotoru {
  /// <summary>
  /// True unless the variable is exactly "0"; when the variable is unset, the comparison against
  /// null makes it true.
  /// </summary>
  public static readonly bool Acik =
    Environment.GetEnvironmentVariable(
      "QUARANIX_PACK") != "0";

  /// <summary>
  /// Lock shared by every operation that writes kurulu.json, yerel.json or the store. The private
  /// ...Ic methods expect the caller to hold it already; Tara takes it with TryEnter and returns
  /// null instead of waiting.
  /// </summary>
  public static readonly object Kilit = new object();

  /// <summary>
  /// Root folder for all stored data; every other path in this class is built from it, so changing
  /// it moves the store, the yerel.json list, the backups and the scan signature together.
  /// </summary>
  private static string Klasor {
    get { return Path.Combine(Yol.Cf, "packler"); }
  }
  private static string KayitDosyasi {
    get { return Path.Combine(Klasor, "kurulu.json"); }
  }
  private static string YedekKlasoru {
    get { return Path.Combine(Klasor, "yedek"); }
  }
  /// <summary>
  /// Depo does no checking of id itself; Kayitli, DepoSil, KurIc and PackOzetleri run
  /// Veri.GuvenliAd first.
  /// </summary>
  private static string Depo(string id) {
    return Path.Combine(Klasor, "depo", id);
  }
  /// <summary>
  /// A pack counts as stored only when its paket.json exists; a folder of files without that
  /// manifest is ignored here and in Liste.
  /// </summary>
  public static bool Kayitli(string id) {
    return Veri.GuvenliAd(id) && File.Exists(
      Path.Combine(Depo(id), "paket.json"));
  }
  /// <summary>
  /// Raw site entries. KurIc replaces this list after refreshing from the site, and Liste keeps
  /// these entries first, in their original order.
  /// </summary>
  public static List<Dictionary<string, object>>
    SitePackler = new List<Dictionary<string, object>>();
  /// <summary>
  /// Sums every file in the store folder, paket.json included; any IO error, such as a missing
  /// folder, gives 0 rather than an exception.
  /// </summary>
  public static long KayitliBoy(string id) {
    try {
      return new DirectoryInfo(Depo(id))
        .GetFiles("*", SearchOption.AllDirectories)
        .Sum(f => f.Length);
    } catch { return 0; }
  }
  /// <summary>
  /// For yerel_ ids it also rewrites yerel.json without that entry, so the list and the store
  /// folders stay in step; other ids only lose their folder.
  /// </summary>
  public static void DepoSil(string id) {
    if (!Veri.GuvenliAd(id)) return;
    if (Directory.Exists(Depo(id)))
      Directory.Delete(Depo(id), true);
    if (id.StartsWith("yerel_"))
      YerelYaz(Yereller()
        .Where(e => Veri.S(e, "id") != id).ToList());
  }

  // Sitedeki pack'ler, bilgisayarda kayıtlı olanlar ve FiveM'de
  // kurulu olan; sitedekilerden sonrakiler ada göre sıralanır.
  public static List<KatalogOge> Liste() {
    // Builds the catalogue in three passes: site entries, stored folders not already listed, and
    // finally the installed pack if it appears in neither pass.
    List<KatalogOge> l = new List<KatalogOge>();
    foreach (Dictionary<string, object> g in SitePackler) {
      List<Dictionary<string, object>> dosyalar
        = Veri.Liste(g, "dosyalar").ToList();
      // Size comes from the summed "boy" of the file list when there is one; otherwise from the
      // entry's "boy" text. A failed parse leaves boy at 0.
      long boy;
      if (dosyalar.Count == 0)
        long.TryParse(Veri.S(g, "boy"), out boy);
      else boy = dosyalar.Sum(x => Convert.ToInt64(x["boy"]));
      // With a file list, Mods means some path starts with "mods/"; without one, it is the entry's
      // "mods" value, and any non-bool value counts as false.
      object mods;
      l.Add(new KatalogOge {
        Id = Veri.S(g, "id"), Ad = Veri.S(g, "ad"),
        Kisa = Veri.S(g, "kisa"), Detay = Veri.S(g, "detay"),
        Tur = "pack", Yerel = false,
        Yapimci = Veri.S(g, "yapimci"),
        Onizleme = Veri.S(g, "onizleme"), Boy = boy,
        Mods = dosyalar.Count > 0
          ? dosyalar.Any(x => Veri.S(x, "yol").StartsWith("mods/"))
          : g.TryGetValue("mods", out mods) && mods is bool
            && (bool) mods,
        Renkler = Veri.Dizgiler(g, "renkler")
          .Select(h => R.Hex(h)).ToArray(),
        Medya = Veri.Liste(g, "medya")
          .Select(m => PackMedya.Oku(m))
          .Where(m => m != null).ToList(),
        Tarih = Veri.S(g, "tarih"), Yazan = Veri.S(g, "yazan"),
        Icerik = Veri.Dizgiler(g, "icerik")
      });
    }
    // Keys are yerel.json ids. YerelEkleIc's suffix loop keeps them unique; a duplicate id would
    // make ToDictionary throw.
    Dictionary<string, Dictionary<string, object>> yerel
      = Yereller().ToDictionary(e => Veri.S(e, "id"), e => e);
    string depo = Path.Combine(Klasor, "depo");
    // Each store subfolder is a candidate. It is skipped when its name fails GuvenliAd, when it
    // has no paket.json, when the site already showed that id, or when its JSON cannot be read.
    if (Directory.Exists(depo))
      foreach (string kl in Directory.GetDirectories(depo)) {
        string id = Path.GetFileName(kl);
        if (!Veri.GuvenliAd(id)
          || !File.Exists(Path.Combine(kl, "paket.json"))
          || l.Any(o => o.Id == id)) continue;
        Dictionary<string, object> p;
        try {
          p = Veri.Json(File.ReadAllText(
            Path.Combine(kl, "paket.json")));
        } catch { continue; }
        List<Dictionary<string, object>> pd
          = Veri.Liste(p, "dosyalar").ToList();
        Dictionary<string, object> kayit;
        yerel.TryGetValue(id, out kayit);
        bool yerelMi = id.StartsWith("yerel_");
        string kaynak = kayit != null ? Veri.S(kayit, "kaynak") : "";
        // Only yerel_ packs whose yerel.json entry has kaynak "yedek" (taken by OncekiniYedekle)
        // or "fivem" (imported by Isle) count as backups. The Detay chain below is checked in
        // order: not local, then backup, then found in the game folder, then added by the user,
        // then a local pack with no yerel.json entry.
        bool yedek = yerelMi
          && (kaynak == "yedek" || kaynak == "fivem");
        l.Add(new KatalogOge {
          Id = id,
          Ad = Veri.S(p, "ad") != "" ? Veri.S(p, "ad") : id,
          Tur = "pack", Yerel = yerelMi, Yedek = yedek,
          Yapimci = yerelMi ? "" : Veri.S(p, "yapimci"),
          Kisa = yedek ? "Yedek · " + pd.Count + " dosya"
            : yerelMi ? "Senin pack'in · " + pd.Count + " dosya"
            : "QuaraNix pack'i · bilgisayarında kayıtlı",
          Detay = !yerelMi
            ? "Daha önce indirdiğin QuaraNix pack'i; kopyası "
              + "bilgisayarında duruyor."
            : kaynak == "yedek"
            ? "Yeni bir pack kurulurken FiveM'de duran önceki pack ("
              + Veri.S(kayit, "tarih") + "). Birebir kopyası alındı; "
              + "tek tuşla geri yükleyebilirsin."
            : kayit != null && Veri.S(kayit, "kaynak") == "fivem"
            ? "FiveM klasöründe bulundu (" + Veri.S(kayit, "tarih")
              + ") ve QuaraNix'e eklendi. Sadece senin bilgisayarında "
              + "durur; siteye gönderilmez."
            : kayit != null
            ? "Bilgisayarından eklendi (" + Veri.S(kayit, "tarih")
              + "). Sadece senin bilgisayarında durur; siteye "
              + "gönderilmez."
            : "Bilgisayarında kayıtlı. Sadece senin bilgisayarında "
              + "durur.",
          Boy = pd.Sum(x => Convert.ToInt64(x["boy"])),
          Mods = pd.Any(x => Veri.S(x, "yol").StartsWith("mods/")),
          Renkler = new Color[] {
            R.Hex("#1d2330"), R.Vurgu, R.Hex("#8d97a9") },
          Icerik = Veri.Dizgiler(p, "icerik")
        });
      }
    // KuruluId can name a pack with no store copy, for example one recorded by Isle before it was
    // imported. It still gets an entry so that it can be removed. Its name is read from
    // kurulu.json and stays the id if the read fails.
    string kurulu = KuruluId;
    if (kurulu != null && !l.Any(o => o.Id == kurulu)) {
      string ad = kurulu;
      try {
        ad = Veri.S(Veri.Json(File.ReadAllText(KayitDosyasi)), "ad");
      } catch { }
      l.Add(new KatalogOge {
        Id = kurulu, Ad = ad, Tur = "pack",
        Yerel = kurulu.StartsWith("yerel_"),
        Kisa = "FiveM'de kurulu",
        Detay = "Kopyası bilgisayarında yok; kaldırabilirsin ama "
          + "kaldırınca tekrar kurulamaz.",
        Renkler = new Color[] {
          R.Hex("#1d2330"), R.Vurgu, R.Hex("#8d97a9") }
      });
    }
    // Example: with 3 site packs, 2 stored packs and an installed pack, the first 3 keep the site
    // order and the other 3 are sorted by Ad, ignoring case.
    int site = SitePackler.Count;
    return l.Take(site).Concat(l.Skip(site)
      .OrderBy(o => o.Ad, StringComparer.OrdinalIgnoreCase)).ToList();
  }

  /// <summary>
  /// Exact lower-case file names that GevsekHedef sends to citizen/common/data/effects/.
  /// </summary>
  private static readonly string[] EfektDosyalari = {
    "bloodfx.dat", "entityfx.dat", "explosionfx.dat",
    "firefx.dat", "liquidfx.dat", "weaponfx.dat",
    "wheelfx.dat", "decals.dat", "decals_cs.dat",
    "scriptfx.dat", "ptxclipregions.dat",
    "vfxlightningsettings.xml", "fxdecal.ytd"
  };

  /// <summary>
  /// Exact lower-case file names that GevsekHedef places directly in citizen/common/data/.
  /// </summary>
  private static readonly string[] DataDosyalari = {
    "visualsettings.dat", "clouds.xml",
    "cloudkeyframes.xml", "hbaosettings.xml",
    "hdao2settings.xml", "grasslodsettings.xml",
    "grassshadowlodsettings.xml",
    "cpqsmix_ssaosettings.xml", "lensflare.xml",
    "lensflare_f.xml", "lensflare_m.xml",
    "lensflare_t.xml", "tcinstbox_types.meta",
    "terraintessellation.xml", "playerswitch.meta",
    "watertune.xml", "branchbend_maxshadersetting.xml",
    "branchbend_windsettings.xml", "fogshapes.xml"
  };

  /// <summary>
  /// File names that GevsekHedef sends to citizen/common/data/levels/gta5/.
  /// </summary>
  private static readonly string[] SeviyeDosyalari = {
    "time.xml", "weather.xml", "water.xml"
  };

  /// <summary>
  /// Extensions that OyunDosyasiDegil rejects in every folder, plugins/ included.
  /// </summary>
  private static readonly string[] Programlar = {
    ".exe", ".bat", ".cmd", ".ps1", ".vbs", ".scr",
    ".com", ".msi", ".lnk", ".url", ".js", ".hta"
  };

  /// <summary>
  /// Extensions that OyunDosyasiDegil rejects everywhere except under plugins/.
  /// </summary>
  private static readonly string[] Belgeler = {
    ".txt", ".pdf", ".doc", ".docx", ".htm",
    ".html", ".md", ".rtf", ".nfo"
  };

  // İzinli yollar: mods'taki RPF'ler ('update' ve 'x64'
  // klasörlerinin içindekiler de), citizen/common ve
  // citizen/platform verileri, eklentiler. Ses dosyaları GTA'ya.
  private static readonly Regex Gecerli = new Regex(
    "^(gta/x64/audio/sfx/[A-Za-z0-9_]+\\.rpf|"
    + "mods/((x64|update)/([^/]+/)*)?[^/]+\\.rpf|"
    + "citizen/common/(data|shaders)/.+|"
    + "citizen/platform/(data|textures|audio)/.+|"
    + "plugins/.+)$",
    RegexOptions.IgnoreCase
    | RegexOptions.CultureInvariant);

  /// <summary>
  /// Checked per path segment in YolGecerli, so a name containing a character such as ':' or '*'
  /// fails even when the regex matched.
  /// </summary>
  private static readonly char[] GecersizKarakter =
    Path.GetInvalidFileNameChars();

  /// <summary>
  /// yerel.json holds a top-level JSON array of entry objects; Yereller and YerelYaz are its only
  /// reader and writer here.
  /// </summary>
  private static string YerelListe {
    get { return Path.Combine(Klasor, "yerel.json"); }
  }

  // "Pack Ekle"yle QuaraNix'e alınanlar
  public static List<Dictionary<string, object>> Yereller() {
    // The array is wrapped as {"l": ...} so that Veri.Json, which returns a dictionary, can parse
    // it. Entries whose id is unsafe or lacks the yerel_ prefix are dropped. Any read or parse
    // error yields an empty list, so the next YerelYaz would replace the file with only the newly
    // added entries.
    try {
      if (!File.Exists(YerelListe))
        return new List<Dictionary<string, object>>();
      return Veri.Liste(Veri.Json(
        "{\"l\":" + File.ReadAllText(YerelListe) + "}"), "l")
        .Where(e => Veri.GuvenliAd(Veri.S(e, "id"))
          && Veri.S(e, "id").StartsWith("yerel_")).ToList();
    } catch { return new List<Dictionary<string, object>>(); }
  }

  private static void YerelYaz(List<Dictionary<string, object>> l) {
    // Unlike KayitYaz, this writes in place with no temporary file.
    Directory.CreateDirectory(Klasor);
    File.WriteAllText(YerelListe, new JavaScriptSerializer()
      .Serialize(l));
  }

  // Türkçe karakterler dönüştürülüp güvenli id üretilir
  private static string Sade(string ad) {
    // Example: "Güneş Paketi!" lowers to "güneş paketi!", the Turkish letters become "gunes
    // paketi!", the regex turns each run of other characters into "_" giving "gunes_paketi_", and
    // the trim leaves "gunes_paketi".
    string t = (ad ?? "").ToLowerInvariant()
      .Replace('ı', 'i').Replace('ğ', 'g').Replace('ü', 'u')
      .Replace('ş', 's').Replace('ö', 'o').Replace('ç', 'c');
    t = Regex.Replace(t, "[^a-z0-9]+", "_").Trim('_');
    // An empty result becomes "pack"; longer results are cut to 24 characters, so two long names
    // with the same start map to the same base, and YerelEkleIc then adds a number.
    return t.Length == 0 ? "pack" : t.Substring(0, Math.Min(24, t.Length));
  }

  // Bir klasör ya da arşiv dosyasından FiveM'e giden yolu
  // çıkarır: 'mods' ya da 'citizen' klasöründen itibaren
  // alınır; tek başına bir .rpf gevşek pack'tir, mods'a konur.
  private class PackHatasi : Exception {
    public PackHatasi(string m) : base(m) {}
  }

  /// <summary>
  /// Maps a path inside a source folder or archive to an install path, or returns null. The
  /// segments before the file name are scanned left to right, and the first recognised anchor
  /// decides the result; the resulting path must still pass YolGecerli. A file name that Cop flags
  /// is rejected at once.
  /// </summary>
  private static string PackYolu(string goreli) {
    string[] p = goreli.Replace('\\', '/')
      .Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
    if (p.Length == 0 || Cop(p[p.Length - 1])) return null;
    for (int i = 0; i < p.Length - 1; i++) {
      string y = null;
      // A citizen anchor ends the search whichever way it goes: common/(data|shaders) or
      // platform/(data|textures|audio) with at least one more segment is accepted, and anything
      // else under citizen makes the whole path null. Example:
      // "Pack/citizen/common/data/timecycle/timecycle_mods_1.xml" becomes
      // "citizen/common/data/timecycle/timecycle_mods_1.xml".
      if (p[i].Equals("citizen",
        StringComparison.OrdinalIgnoreCase)) {
        if (i + 3 < p.Length && p[i + 1].Equals("common",
          StringComparison.OrdinalIgnoreCase)
          && OrtakAlt(p[i + 2]))
          y = "citizen/common/" + p[i + 2].ToLowerInvariant() + "/"
            + string.Join("/", p.Skip(i + 3));
        else if (i + 3 < p.Length && p[i + 1].Equals("platform",
          StringComparison.OrdinalIgnoreCase)
          && PlatformAlt(p[i + 2]))
          y = "citizen/platform/" + p[i + 2].ToLowerInvariant() + "/"
            + string.Join("/", p.Skip(i + 3));
        if (y == null || !YolGecerli(y)) return null;
        return y;
      }
      // A mods anchor applies only to .rpf files. When the next folder is x64 or update, the
      // folder chain is kept in lower case: "X/mods/update/x64/dlcpacks/abc/dlc.rpf" becomes
      // "mods/update/x64/dlcpacks/abc/dlc.rpf". Any other layout is flattened:
      // "mods/extra/foo.rpf" becomes "mods/foo.rpf".
      if (p[i].Equals("mods", StringComparison.OrdinalIgnoreCase)
        && p[p.Length - 1].EndsWith(".rpf",
        StringComparison.OrdinalIgnoreCase))
        y = i + 2 < p.Length
          && (p[i + 1].Equals("x64", StringComparison.OrdinalIgnoreCase)
            || p[i + 1].Equals("update",
              StringComparison.OrdinalIgnoreCase))
          ? "mods/" + string.Join("/",
              p.Skip(i + 1).Take(p.Length - i - 2)
                .Select(x => x.ToLowerInvariant()).Concat(new[] {
                  RpfAdi(p[p.Length - 1]) }))
          : "mods/" + RpfAdi(p[p.Length - 1]);
      else if (p[i].Equals("x64", StringComparison.OrdinalIgnoreCase)
        && p[p.Length - 1].EndsWith(".rpf",
        StringComparison.OrdinalIgnoreCase))
        // Bazı pack'lerin kökü mods'unki: x64/dlcpacks/... →
        // mods/x64/dlcpacks/...
        y = "mods/x64/" + string.Join("/", p.Skip(i + 1)
          .Take(p.Length - i - 2).Select(x => x.ToLowerInvariant())
          .Concat(new[] { RpfAdi(p[p.Length - 1]) }));
      else if (p[i].Equals("plugins",
        StringComparison.OrdinalIgnoreCase))
        // Eklentiler GTA V'in plugins klasörüne kurulur
        y = "plugins/" + string.Join("/", p.Skip(i + 1));
      else if (p[i].Equals("common", StringComparison.OrdinalIgnoreCase)
        && i + 2 < p.Length && OrtakAlt(p[i + 1]))
        // Bazı pack'lerde klasör sarmalayıcısı citizen dışında
        // kalıyor: common/data/time.xml → citizen/common/data/time.xml
        y = "citizen/common/" + p[i + 1].ToLowerInvariant() + "/"
          + string.Join("/", p.Skip(i + 2));
      // Unlike the citizen branch, an unrecognised folder does not stop the scan; only a built
      // path that then fails YolGecerli does.
      if (y != null) {
        if (!YolGecerli(y)) return null;
        return y;
      }
    }
    // citizen klasörü hiç yoksa: tek .rpf gevşek bir pack'tir
    if (!p[p.Length - 1].EndsWith(".rpf",
      StringComparison.OrdinalIgnoreCase)) return null;
    // With no anchor at all, a lone .rpf lands directly in mods/ under its RpfAdi name, and any
    // other file yields null.
    return "mods/" + RpfAdi(p[p.Length - 1]);
  }

  /// <summary>
  /// The only citizen/common subfolders that PackYolu accepts, compared without regard to case.
  /// </summary>
  private static bool OrtakAlt(string ad) {
    return ad.Equals("data", StringComparison.OrdinalIgnoreCase)
      || ad.Equals("shaders", StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// The only citizen/platform subfolders that PackYolu accepts.
  /// </summary>
  private static bool PlatformAlt(string ad) {
    return ad.Equals("data", StringComparison.OrdinalIgnoreCase)
      || ad.Equals("textures", StringComparison.OrdinalIgnoreCase)
      || ad.Equals("audio", StringComparison.OrdinalIgnoreCase);
  }

  // Hava ve su dosyaları birçok pack'te "citizen" olmadan
  // klasör kökünde duruyor (data/time.xml, data/levels/gta5/...)
  // Adı kesin bilinenlere ek olarak: içinde
  // <timecycle_modifier_data varsa timecycle'dır;
  // <modifier name="default"> varsa timecycle_mods_4'e gider.
  private static string GevsekHedef(string ad,
    Func<string> dosya) {
    // Known names are matched first, in the order effects, data, levels, then the four numbered
    // timecycle files. Only for other .xml names does it call dosya() to get a file path and read
    // the content.
    string s = ad.ToLowerInvariant();
    if (EfektDosyalari.Contains(s))
      return "citizen/common/data/effects/" + s;
    if (DataDosyalari.Contains(s))
      return "citizen/common/data/" + s;
    if (SeviyeDosyalari.Contains(s))
      return "citizen/common/data/levels/gta5/" + s;
    if (Regex.IsMatch(s, @"^timecycle_mods_[1-4]\.xml$"))
      return "citizen/common/data/timecycle/" + s;
    if (!s.EndsWith(".xml")) return null;
    string icerik;
    try {
      string yol = dosya();
      // A null path, or a file over 8388608 bytes (8 MiB), returns null without reading. Any IO
      // error, including one thrown by the callback, also gives null.
      if (yol == null || new FileInfo(yol).Length > 8388608)
        return null;
      icerik = File.ReadAllText(yol);
    } catch { return null; }
    if (!icerik.Contains("<timecycle_modifier_data")) return null;
    Match m = Regex.Match(icerik, "<modifier name=\"([^\"]+)\"");
    // Because && binds tighter than ||, the first test is "the first modifier name is default" OR
    // "contains \"hud_def_blur"". Both give 4. The remaining tests run in order 3, 2, 1, and the
    // first hit wins: a file with a default first modifier that also mentions "torpedo" still goes
    // to timecycle_mods_4.xml. Only the first <modifier name="..."> in the file is inspected.
    string siniflama = m.Success
      && m.Groups[1].Value.Equals("default",
        StringComparison.OrdinalIgnoreCase)
      || icerik.Contains("\"hud_def_blur")
      ? "4"
      : icerik.Contains("\"RemoteSniper\"") ? "3"
      : icerik.Contains("\"NEW_shrinksOffice\"")
        || icerik.Contains("\"torpedo\"")
        || icerik.Contains("\"polluted\"") ? "2"
      : icerik.Contains("\"StreetLighting")
        || icerik.Contains("\"underwater\"")
        || icerik.Contains("\"lightpolution\"") ? "1"
      : null;
    // No marker matched means the XML contains timecycle data but has no known target, so null is
    // returned.
    return siniflama == null ? null
      : "citizen/common/data/timecycle/timecycle_mods_"
        + siniflama + ".xml";
  }

  // Pack'le gelse bile FiveM'e kurulmaması gereken dosyalar:
  // programlar (güvenlik), belgeler, arşivler ve .ini'ler.
  private static bool OyunDosyasiDegil(string yol) {
    // Only the extension is used, lower-cased. Example: "plugins/readme.txt" passes, while
    // "mods/readme.txt" and "plugins/x.exe" are both rejected.
    string u = Path.GetExtension(yol).ToLowerInvariant();
    if (Programlar.Contains(u)) return true;
    return !yol.StartsWith("plugins/")
      && (Belgeler.Contains(u)
      || u == ".rar" || u == ".zip" || u == ".7z" || u == ".ini");
  }

  /// <summary>
  /// Example: a path with no citizen segment returns true. A citizen path found in Resmi returns
  /// false. "citizen/x.rpf" has one segment after citizen and returns true, as does
  /// "citizen/common/data/a.xml", while "citizen/platform/data/a.xml" returns false.
  /// </summary>
  private static bool PackArsiviMi(string goreli) {
    string[] p = goreli.Replace('\\', '/')
      .Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
    int c = Array.FindIndex(p, x =>
      x.Equals("citizen", StringComparison.OrdinalIgnoreCase));
    if (c < 0) return true;
    if (ResmiMi("citizen/" + string.Join("/", p.Skip(c + 1))))
      return false;
    int kalan = p.Length - c - 1;
    // Again && binds tighter than ||: this reads as kalan == 1 || (kalan >= 2 && the next segment
    // is common).
    return kalan == 1 || kalan >= 2 && p[c + 1].Equals("common",
      StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// Trims and lower-cases the name. A leading "!" or any of the listed words, in either spelling
  /// of the Turkish prefix, marks the folder as optional.
  /// </summary>
  private static bool SecenekKlasoru(string ad) {
    string s = ad.Trim().ToLowerInvariant();
    return s.StartsWith("!") || s == "optional" || s == "opsiyonel"
      || s == "alternatif" || s == "alternative"
      || s.StartsWith("isteğe") || s.StartsWith("istege");
  }

  private static bool Arsiv(string ad) {
    return ad.EndsWith(".rar", StringComparison.OrdinalIgnoreCase)
      || ad.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)
      || ad.EndsWith(".7z", StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// Example: "Yağmur Efekti (v2).RPF" loses its extension, becomes "Yagmur Efekti (v2)" after the
  /// letter mapping, then "Yagmur_Efekti_v2_" after the regex, and finally "Yagmur_Efekti_v2.rpf".
  /// The extension always comes back as lower-case ".rpf".
  /// </summary>
  private static string RpfAdi(string ad) {
    string t = Path.GetFileNameWithoutExtension(ad)
      .Replace('ı', 'i').Replace('İ', 'I').Replace('ğ', 'g')
      .Replace('Ğ', 'G').Replace('ü', 'u').Replace('Ü', 'U')
      .Replace('ş', 's').Replace('Ş', 'S').Replace('ö', 'o')
      .Replace('Ö', 'O').Replace('ç', 'c').Replace('Ç', 'C');
    t = Regex.Replace(t, @"[^A-Za-z0-9_.\-]+", "_").Trim('_');
    return (t.Length == 0 ? "pack" : t) + ".rpf";
  }

  // Sistem artıkları ve "- kopya" gibi kopyalanmış dosyalar
  private static bool Cop(string ad) {
    // Matches system leftovers and the name without its extension. Example: "timecycle_mods_1 -
    // kopya (2).xml" is dropped, while "timecycle_mods_1-kopya.xml" is kept, because the pattern
    // needs spaces around the dash.
    return ad.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase)
      || ad.Equals("thumbs.db", StringComparison.OrdinalIgnoreCase)
      || ad.Equals(".DS_Store", StringComparison.OrdinalIgnoreCase)
      || ad.StartsWith("._")
      || Regex.IsMatch(Path.GetFileNameWithoutExtension(ad),
        @"\s-\s(copy|copia|kopya|kopyası|kopie|kopio|copie)(\s\(\d+\))?$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
  }

  /// <summary>
  /// An exact key lookup in the Resmi table, so callers pass forward-slash relative paths such as
  /// "citizen/common/data/x.xml".
  /// </summary>
  private static bool ResmiMi(string yol) {
    return Resmi().ContainsKey(yol);
  }

  // FiveM'in kendi dosyası mı (content_index.xml'de var mı)
  public static bool ResmiDosya(string yol) {
    return ResmiMi(yol);
  }

  /// <summary>
  /// With the signature file gone, the next Tara cannot match its saved signature and so always
  /// runs Isle. A failed delete is ignored.
  /// </summary>
  public static void TaramayiSifirla() {
    try { File.Delete(TaramaDosyasi); } catch { }
  }

  /// <summary>
  /// YeniId, EskiId and YeniDosyalar are filled only in the two-packs result that Isle returns;
  /// CakismaCoz reads exactly those fields.
  /// </summary>
  public class TaramaSonucu {
    public string Baslik, Mesaj, YeniId, EskiId;
    public List<string> YeniDosyalar;
    public bool Degisti;
  }

  /// <summary>
  /// A case-sensitive prefix check. plugins/ is not in the list, so plugin paths that pass
  /// YolGecerli are still dropped by YerelEkleIc, KurIc and Adaylar.
  /// </summary>
  private static bool GuvenliAlan(string yol) {
    return yol.StartsWith("mods/")
      || yol.StartsWith("citizen/common/data/")
      || yol.StartsWith("citizen/common/shaders/")
      || yol.StartsWith("citizen/platform/")
      || yol.StartsWith("gta/x64/audio/sfx/");
  }

  /// <summary>
  /// Reset to null at the start of every YerelEkleIc and filled only when the add succeeds, so a
  /// caller reads it right after a null return.
  /// </summary>
  public static string SonEklemeNotu;

  // Verilen klasör ve dosyalardan FiveM pack'i çıkarıp
  // kullanıcının QuaraNix'ine "yerel pack" olarak ekler.
  // FiveM'e KURULMAZ; istenirse tek tuşla kurulabilir.
  public static string YerelEkle(string[] kaynaklar,
    string ad, Action<string> durum) {
    // Passing null for eklenenId marks the new entry's kaynak as "kullanici"; only Isle passes a
    // slot.
    lock (Kilit) return YerelEkleIc(kaynaklar, ad, durum, null);
  }

  private static string YerelEkleIc(string[] kaynaklar,
    string ad, Action<string> durum, string[] eklenenId) {
    // Steps: choose a free id, analyse the sources, keep files that map to allowed paths, copy
    // them into the store, write paket.json, then add the yerel.json entry. The notes text is
    // built last.
    SonEklemeNotu = null;
    List<Dictionary<string, object>> l = Yereller();
    string id = "yerel_" + Sade(ad);
    string temel = id;
    int n = 2;
    // Checks both yerel.json and the store folders. Example: when "yerel_gunes" is taken, the loop
    // tries "yerel_gunes_2", then "yerel_gunes_3", and so on.
    while (l.Any(e => Veri.S(e, "id") == id)
      || Directory.Exists(Depo(id))) {
      id = temel + "_" + n;
      n++;
    }
    // The analysis reads this setting, so it is copied before Analiz runs.
    PackCekirdek.Ayar.FiveMApp = Yol.FiveMApp;
    PackCekirdek.Plan plan = null;
    try {
      // CekirdekYolu turns the plan's "fivem:" and "gta:" targets into store paths; any other
      // target maps to null and is dropped, as are paths outside GuvenliAlan.
      plan = PackCekirdek.Motor.Analiz(kaynaklar, durum);
      // Sadece izinli alanlara giden dosyalar alınır
      List<Tuple<PackCekirdek.PlanDosyasi, string>> ekleteceklerim = plan.Kurulacaklar
        .Select(d => Tuple.Create(d, CekirdekYolu(d.Hedef)))
        .Where(x => x.Item2 != null && YolGecerli(x.Item2)
          && GuvenliAlan(x.Item2)).ToList();
      // Counts files whose note marks them as copies of the game's own files; the count is used
      // only in the messages.
      int oyun = plan.Dosyalar.Count(d =>
        d.Not != null && d.Not.StartsWith("FiveM'in"));
      // Returning here happens before any store folder exists; the finally block still runs
      // Temizle.
      if (ekleteceklerim.Count == 0) {
        return "Seçtiğin yerde FiveM pack dosyası bulunamadı.\n"
          + "Pack'te .rpf dosyaları ya da citizen\\common\\data "
          + "klasörü olmalı."
          + (oyun > 0 ? "\n(" + oyun + " dosya FiveM'in kendi "
            + "dosyasıydı, onlar pack sayılmaz.)" : "");
      }

      string depo = Depo(id);
      List<Dictionary<string, object>> dosyalar
        = new List<Dictionary<string, object>>();
      // Files are copied in path order and overwrite anything already there; the counter only
      // feeds the progress text.
      int k = 0;
      foreach (Tuple<PackCekirdek.PlanDosyasi, string> x
        in ekleteceklerim.OrderBy(y => y.Item2,
          StringComparer.OrdinalIgnoreCase)) {
        durum("Pack ekleniyor: "
          + (++k) + " / " + ekleteceklerim.Count);
        string h = Path.Combine(depo,
          x.Item2.Replace('/', '\\'));
        Directory.CreateDirectory(Path.GetDirectoryName(h));
        File.Copy(x.Item1.Gercek, h, true);
        // Size and hash are taken from the stored copy, not the source, so later checks in KurIc
        // compare against exactly what was stored.
        dosyalar.Add(new Dictionary<string, object> {
          { "yol", x.Item2 },
          { "boy", new FileInfo(h).Length },
          { "sha256", DosyaOzeti(h) }
        });
      }
      // This paket.json has the same shape as a site pack (id, ad, surum, icerik, dosyalar). KurIc
      // can therefore install a local pack with the same size and hash checks.
      List<string> icerik = plan.Icerik();
      File.WriteAllText(Path.Combine(depo, "paket.json"),
        new JavaScriptSerializer().Serialize(
          new Dictionary<string, object> {
            { "id", id }, { "ad", ad },
            { "surum", "yerel" }, { "icerik", icerik },
            { "dosyalar", dosyalar }
          }));
      // The (long) cast works because each "boy" holds a boxed FileInfo.Length. kaynak becomes
      // "fivem" when Isle supplies the id slot.
      l.Add(new Dictionary<string, object> {
        { "id", id }, { "ad", ad },
        { "dosya", dosyalar.Count },
        { "boy", dosyalar.Sum(d => (long) d["boy"]) },
        { "mods", dosyalar.Any(d =>
          ((string) d["yol"]).StartsWith("mods/")) },
        { "tarih",
          DateTime.Now.ToString("dd.MM.yyyy HH:mm") },
        { "atlanan",
          plan.Dosyalar.Count(d => d.Durum != PackCekirdek.Durum.Kurulacak) },
        { "resmi_atlanan", oyun },
        { "icerik", icerik },
        { "kaynak", eklenenId == null ? "kullanici" : "fivem" }
      });
      // yerel.json is written only after every file and paket.json succeeded; any earlier
      // exception lands in the catch below, which deletes the store folder.
      YerelYaz(l);
      // Single-element array used as an out value, because Isle needs the chosen id back.
      if (eklenenId != null) eklenenId[0] = id;
      List<string> notlar = new List<string> {
        dosyalar.Count + " pack dosyası alındı: "
        + string.Join(", ", icerik) + "."
      };
      int sesSayisi = dosyalar.Count(d =>
        ((string) d["yol"]).StartsWith("gta/"));
      if (sesSayisi > 0)
        notlar.Add(sesSayisi + " ses dosyası GTA'nın klasörüne kurulacak "
          + "(orijinaller yedeklenir, kurarken yönetici izni istenir).");
      // Counts files whose target the analysis guessed from a wrong folder, the file name or the
      // content; the prefixes are matched against the plan's Not text.
      int yanlis = plan.Kurulacaklar.Count(d =>
        d.Not != null && (d.Not.StartsWith("yanlış klasör")
        || d.Not.StartsWith("adından")
        || d.Not.StartsWith("içeriğinden")));
      if (yanlis > 0) notlar.Add(yanlis + " dosyanın oyundaki doğru yeri "
        + "adından ya da içeriğinden bulundu.");
      // Lists at most four distinct file names, then "..." when there are more.
      List<string> belirsiz = plan.Dosyalar
        .Where(d => d.Durum == PackCekirdek.Durum.Belirsiz)
        .Select(d => Path.GetFileName(d.Kaynak)).Distinct().ToList();
      if (belirsiz.Count > 0)
        notlar.Add(string.Join(", ", belirsiz.Take(4)) + (belirsiz.Count > 4 ? " ..." : "")
          + " alınmadı (eski sürümse oyunu bozabilir ya da sunucularda hile sayılabilir).");
      if (oyun > 0)
        notlar.Add(oyun + " dosya FiveM'in kendi dosyalarının (eski) kopyasıydı; "
          + "onlar alınmadı, FiveM'inkiler güncel kalır.");
      int oyunOkumaz = plan.Dosyalar.Count(d =>
        d.Not != null && d.Not.StartsWith("oyun bu dosyayı okumaz"));
      if (oyunOkumaz > 0)
        notlar.Add(oyunOkumaz + " dosyayı oyun hiç okumuyor (kopya ya da artık); alınmadı.");
      if (plan.Dosyalar.Any(d => d.Tur == "Seçenek"))
        notlar.Add("Pack'te isteğe bağlı seçenek klasörü var; kurulmadı, pack'in varsayılanı kullanıldı.");
      if (plan.Dosyalar.Any(d => d.Tur == "ReShade / eklenti"))
        notlar.Add("ReShade / eklenti dosyaları alınmadı (ReShade ayrı kurulur).");
      SonEklemeNotu = string.Join("\n", notlar);
      return null;
    } catch (Exception e) {
      // A failed cleanup is swallowed so that the original error message is the one returned.
      try {
        if (Directory.Exists(Depo(id))) Directory.Delete(Depo(id), true);
      } catch { }
      return "Pack eklenemedi: " + e.Message;
    } finally {
      // Runs on every exit, including the early return and the case where Analiz threw and plan is
      // still null.
      PackCekirdek.Motor.Temizle(plan);
    }
  }

  /// <summary>
  /// Example: "fivem:mods/a.rpf" becomes "mods/a.rpf" and "gta:x64/audio/sfx/x.rpf" becomes
  /// "gta/x64/audio/sfx/x.rpf"; anything else, including null, gives null.
  /// </summary>
  private static string CekirdekYolu(string hedef) {
    if (hedef == null) return null;
    if (hedef.StartsWith("fivem:")) return hedef.Substring(6);
    if (hedef.StartsWith("gta:")) return "gta/" + hedef.Substring(4);
    return null;
  }

  // Klasörü önce normal yolla siler; olmazsa \\?\ önekiyle
  // cmd üzerinden siler.
  private static void KlasorSil(string yol) {
    // Returns right after a normal delete succeeds, or when the folder does not exist.
    try {
      if (Directory.Exists(yol)) Directory.Delete(yol, true);
      return;
    } catch { }
    try {
      // The \\?\ prefix lets rd work past the usual path length limit. The wait is capped at 60000
      // ms, and every failure is swallowed, so callers cannot tell whether the folder was removed.
      ProcessStartInfo psi = new ProcessStartInfo("cmd.exe",
        "/c rd /s /q \"\\\\?\\" + Path.GetFullPath(yol) + "\"");
      psi.UseShellExecute = false; psi.CreateNoWindow = true;
      using (Process p = Process.Start(psi))
        p.WaitForExit(60000);
    } catch { }
  }

  // Bütün dosyalar, alt klasörler dahil
  private static List<string> KlasorDosyalari(string kok) {
    // Walks the tree with an explicit stack instead of SearchOption.AllDirectories, so one
    // unreadable folder is skipped instead of aborting the whole listing. The order of the result
    // is not sorted.
    List<string> l = new List<string>();
    Stack<string> yigin = new Stack<string>();
    yigin.Push(kok);
    while (yigin.Count > 0) {
      string y = yigin.Pop();
      try {
        l.AddRange(Directory.GetFiles(y));
        foreach (string d in Directory.GetDirectories(y))
          yigin.Push(d);
      } catch { }
    }
    return l;
  }

  /// <summary>
  /// Returns null on success or a message to show. It relies on the tar.exe in the Windows system
  /// folder, and the file names are passed in double quotes.
  /// </summary>
  private static string ArsivAc(string arsiv, string hedef) {
    // Windows'un kendi bsdtar'ı (zip, rar, 7z...)
    string tar = Path.Combine(Environment.GetFolderPath(
      Environment.SpecialFolder.System), "tar.exe");
    if (!File.Exists(tar))
      return "Bu Windows'ta arşiv açıcı (tar.exe) yok. "
        + "Pack'i önce klasöre çıkarıp klasörü ekle.";
    Directory.CreateDirectory(hedef);
    ProcessStartInfo psi = new ProcessStartInfo(tar,
      "-xf \"" + arsiv + "\" -C \"" + hedef + "\"");
    psi.UseShellExecute = false; psi.CreateNoWindow = true;
    psi.RedirectStandardError = true;
    psi.RedirectStandardOutput = true;
    using (Process p = Process.Start(psi)) {
      // Hata satırları da tüketilmeli: tar bir uyarı basarsa
      // okuyucu dolup tıkanabiliyordu.
      Task<string> hataOku = p.StandardError.ReadToEndAsync();
      p.StandardOutput.ReadToEnd();
      // Waits at most 600000 ms (10 minutes), then kills tar.
      if (!p.WaitForExit(600000)) {
        try { p.Kill(); } catch { }
        return "Arşiv açılırken zaman aşımı oldu.";
      }
      // Kısmen açıldıysa hata sayılmaz.
      bool acildi = Directory.GetFiles(hedef, "*", SearchOption.AllDirectories).Length > 0;
      if (p.ExitCode != 0 && !acildi)
        return "Arşiv açılamadı (" + Path.GetFileName(arsiv)
          + "). Şifreli ya da desteklenmeyen bir arşiv "
          + "olabilir; önce klasöre çıkarıp klasörü ekle."
          + (hataOku.Result.Trim().Length > 0
            ? "\n" + hataOku.Result.Trim().Split(
              new[] {'\n'})[0] : "");
    }
    // Every extracted file must resolve inside hedef. The trailing backslash stops a sibling
    // folder such as "hedef2" from passing the prefix test.
    string temiz = Path.GetFullPath(hedef) + "\\";
    foreach (string dosya in Directory.GetFiles(hedef, "*",
      SearchOption.AllDirectories))
      if (!Path.GetFullPath(dosya).StartsWith(temiz,
        StringComparison.OrdinalIgnoreCase))
        return "Arşivde geçersiz yol var.";
    return null;
  }

  /// <summary>
  /// Lower-case hex with no dashes, 64 characters. This is the format stored in paket.json and
  /// required by the regex in KurIc.
  /// </summary>
  private static string DosyaOzeti(string yol) {
    using (System.Security.Cryptography.SHA256 k =
      System.Security.Cryptography.SHA256.Create())
    using (FileStream f = File.OpenRead(yol))
      return BitConverter.ToString(k.ComputeHash(f))
        .Replace("-", "").ToLowerInvariant();
  }

  // Kurulu pack'in kimliği kurulu.json'dan okunur
  private static DateTime kayitZamani = DateTime.MinValue;
  /// <summary>
  /// Cached id, valid for the last write time held in kayitZamani. DateTime.MinValue stands for a
  /// missing file.
  /// </summary>
  private static string kuruluId;
  public static string KuruluId {
    get {
      // Dosyanın zamanı değişmediyse yeniden okunmaz;
      // pack kurulunca / kaldırılınca dosyanın zamanı değişir
      DateTime z = File.Exists(KayitDosyasi)
        ? File.GetLastWriteTimeUtc(KayitDosyasi) : DateTime.MinValue;
      // Any change of timestamp, including deletion, forces a fresh read. KayitYaz replaces the
      // file, so a new record is always seen.
      if (z != kayitZamani) {
        kayitZamani = z;
        try {
          kuruluId = z == DateTime.MinValue ? null
            : Veri.S(Veri.Json(File.ReadAllText(KayitDosyasi)), "id");
        } catch { kuruluId = null; }
        // A record without an id counts as no installed pack.
        if (kuruluId == "") kuruluId = null;
      }
      return kuruluId;
    }
  }

  /// <summary>
  /// Only a non-null result is kept; when GtaBul returns null, the next access searches again.
  /// </summary>
  private static string gtaKlasoru;
  public static string GtaKlasoru {
    get {
      return gtaKlasoru ?? (gtaKlasoru = PackCekirdek.Ayar.GtaBul());
    }
  }
  private static bool GtaYolu(string yol) {
    return yol.StartsWith("gta/",
      StringComparison.OrdinalIgnoreCase);
  }
  /// <summary>
  /// Example: "gta/x64/audio/sfx/a.rpf" maps to GtaKlasoru\x64\audio\sfx\a.rpf, and "mods/a.rpf"
  /// maps to Yol.FiveMApp\mods\a.rpf. The "gta/" prefix is matched without regard to case.
  /// </summary>
  private static string Hedef(string yol) {
    if (!GtaYolu(yol)) {
      return Path.Combine(Yol.FiveMApp, yol.Replace('/', '\\'));
    }
    return Path.Combine(GtaKlasoru,
      yol.Substring(4).Replace('/', '\\'));
  }

  // GTA'nın klasörüne yazılırken gerekebilecek yönetici izni
  // burada ve yalnızca izinli işlemler için istenir
  private static string GtaYaz(List<string[]> islemler) {
    // First tries plain copies. Only UnauthorizedAccessException falls through to elevation; any
    // other error returns its message. Copies made before the failure stay in place.
    if (islemler.Count == 0) return null;
    try {
      foreach (string[] i in islemler) {
        Directory.CreateDirectory(Path.GetDirectoryName(i[1]));
        File.Copy(i[0], i[1], true);
      }
      return null;
    } catch (UnauthorizedAccessException) {
    } catch (Exception e) {
      return e.Message;
    }
    // The work list is handed to an elevated copy of this program through a JSON plan file in
    // Yol.Cf.
    Directory.CreateDirectory(Yol.Cf);
    string plan = Path.Combine(Yol.Cf, "gta_yaz.json");
    File.WriteAllText(plan, new JavaScriptSerializer().Serialize(
      new Dictionary<string, object> {
        { "gta", GtaKlasoru },
        { "islemler", islemler.Select(i => new[] { i[0], i[1] }).ToList() }
      }));
    // A stale result file is removed first so that an old "tamam" cannot be mistaken for this
    // run's result.
    try { File.Delete(plan + ".sonuc"); } catch { }
    try {
      ProcessStartInfo psi = new ProcessStartInfo(
        Application.ExecutablePath, "--gta-yaz \"" + plan + "\"");
      psi.UseShellExecute = true;
      // The runas verb raises the elevation prompt; declining it throws Win32Exception, which the
      // catch turns into the message below.
      psi.Verb = "runas";
      psi.WindowStyle = ProcessWindowStyle.Hidden;
      using (Process p = Process.Start(psi)) p.WaitForExit();
    } catch (System.ComponentModel.Win32Exception) {
      return "Yönetici izni verilmedi; ses dosyaları "
        + "GTA'nın klasörüne konamadı.";
    }
    // No result file means the helper never wrote one. Only the exact text "tamam" counts as
    // success; anything else is returned as the error.
    string sonuc = File.Exists(plan + ".sonuc")
      ? File.ReadAllText(plan + ".sonuc") : "sonuç alınamadı";
    try {
      File.Delete(plan); File.Delete(plan + ".sonuc");
    } catch { }
    return sonuc == "tamam" ? null : sonuc;
  }

  // Yönetici olarak çalışan yardımcı süreç: aynı denetimler
  // (sadece GTA V'in ses klasörü, sadece .rpf)
  public static void GtaYazYonetici(string plan) {
    // Runs in the elevated helper started by GtaYaz and re-checks the plan itself. The folder must
    // contain GTA5.exe, and each target must sit directly in x64\audio\sfx (no subfolder) and end
    // in .rpf. The first bad target throws, so later copies are skipped while earlier ones stay
    // done.
    string sonuc = "tamam";
    try {
      Dictionary<string, object> d = Veri.Json(File.ReadAllText(plan));
      string gta = Path.GetFullPath(Veri.S(d, "gta"));
      string izinli = Path.Combine(gta, "x64", "audio", "sfx");
      if (!File.Exists(Path.Combine(gta, "GTA5.exe")))
        throw new Exception("GTA klasörü geçersiz");
      foreach (object[] i in (object[]) d["islemler"]) {
        string[] islem = i.Select(x => x.ToString()).ToArray();
        string yol = Path.GetFullPath(islem[1]);
        if (!string.Equals(Path.GetDirectoryName(yol), izinli,
            StringComparison.OrdinalIgnoreCase)
          || !yol.EndsWith(".rpf", StringComparison.OrdinalIgnoreCase))
          throw new Exception("izin verilmeyen hedef: " + yol);
        File.Copy(islem[0], yol, true);
      }
    } catch (Exception e) { sonuc = "hata: " + e.Message; }
    // Always tries to write the result file, success or not, because GtaYaz reads it after the
    // process ends.
    try { File.WriteAllText(plan + ".sonuc", sonuc); } catch { }
  }

  private static bool YolGecerli(string yol) {
    // Example: "mods/x64/dlcpacks/a/dlc.rpf" matches the Gecerli pattern, but "mods/a/b.rpf" does
    // not, since only x64 or update may hold subfolders under mods. "citizen/common/data/./x.xml"
    // matches the pattern and is then rejected by the segment checks. Paths over 200 characters
    // are rejected.
    if (string.IsNullOrEmpty(yol) || yol.Length > 200
      || !Gecerli.IsMatch(yol) || yol.Contains("//")) return false;
    // Rejects empty, "." and ".." segments, trailing dots or spaces, and invalid file-name
    // characters, any of which Windows would resolve or strip differently.
    foreach (string p in yol.Split('/')) {
      if (p.Length == 0 || p == "." || p == "..") return false;
      if (p.EndsWith(".") || p.EndsWith(" ")) return false;
      if (p.IndexOfAny(GecersizKarakter) >= 0) return false;
    }
    return true;
  }

  // Kur / Kaldır aynı anda çalışırsa yedek ve dosya listesi karışır;
  // bu yüzden dış kapı. Asıl iş KurIc / KaldirIc'te.
  public static string Kur(string id, Action<string> durum) {
    // KurIc calls Kaldir, which locks Kilit again; the lock statement is re-entrant for the same
    // thread, so that does not block.
    lock (Kilit) {
      return KurIc(id, durum);
    }
  }

  /// <summary>
  /// Stages: resolve the pack description, download or verify every file in the store, drop
  /// unusable weather files, back up and remove the previous pack, record the new pack, then copy
  /// files in. Every return before the backup stage leaves the game folders untouched.
  /// </summary>
  private static string KurIc(string id, Action<string> durum) {
    if (!Directory.Exists(Yol.FiveMApp))
      return "FiveM bulunamadı (" + Yol.FiveMApp
        + "). FiveM sayfasından FiveM klasörünü seç.";
    PackCekirdek.Ayar.FiveMApp = Yol.FiveMApp;
    if (!Veri.GuvenliAd(id)) return "Geçersiz pack.";

    durum("Pack bilgisi alınıyor...");
    Dictionary<string, object> paket = null;
    string uzakHata = null;
    string depo = Depo(id);
    string kayitDosya = Path.Combine(depo, "paket.json");
    bool yerel = id.StartsWith("yerel_");
    // Local packs never contact the site; setting uzakHata sends them to their stored paket.json
    // below.
    if (yerel) {
      uzakHata = "yerel pack";
    } else {
      try {
        // Refreshes the site list and replaces SitePackler. When the pack is missing, the
        // refresh's own error text g is used if there is one.
        string g; Veri.SitedenYenile(out g);
        SitePackler = Veri.SitePackleriOku();
        paket = SitePackler.FirstOrDefault(p =>
          Veri.S(p, "id") == id);
        if (paket == null) uzakHata = g ?? "sitede yok";
      } catch (Exception e) { uzakHata = e.Message; }
    }
    bool indirilmis = false;
    // Whenever no site entry was found, uzakHata is set, so the stored paket.json is tried;
    // indirilmis then forbids downloading and rewriting that file.
    if (paket == null && uzakHata != null && File.Exists(kayitDosya))
      try {
        paket = Veri.Json(File.ReadAllText(kayitDosya));
        indirilmis = true;
      } catch { }
    if (paket == null && yerel)
      return "Bu pack'in dosyaları bulunamadı; pack'i "
        + "silip yeniden ekle.";
    if (paket == null)
      return uzakHata == null
        ? "Bu pack sitede artık yok."
        : "QuaraNix sitesine ulaşılamadı (" + CfSite.Adres + "): "
          + uzakHata;

    List<Dictionary<string, object>> dosyalar
      = Veri.Liste(paket, "dosyalar").ToList();
    // Dosya listesi ayrı bir dosya olarak gelebilir
    if (dosyalar.Count == 0 && !indirilmis
      && Veri.S(paket, "liste").StartsWith("/veri/fivem/packler/")) {
      // Used only when the entry has no files and its "liste" path starts with the fixed prefix.
      // The downloaded bytes must hash to liste_sha256 before they are parsed.
      try {
        durum("Pack'in dosya listesi alınıyor...");
        byte[] ih = CfSite.Indir(Veri.S(paket, "liste"), 30000);
        if (CfSite.Sha256(ih) != Veri.S(paket, "liste_sha256"))
          return "Pack'in dosya listesi doğrulanamadı; biraz "
            + "sonra tekrar dene.";
        Dictionary<string, object> liste = Veri.Json(
          System.Text.Encoding.UTF8.GetString(ih));
        // Copies the dictionary so that adding "dosyalar" does not change the shared SitePackler
        // entry. A list without "dosyalar" becomes empty and ends with "Pack boş görünüyor".
        paket = new Dictionary<string, object>(paket);
        paket["dosyalar"] = liste != null && liste.ContainsKey("dosyalar")
          ? liste["dosyalar"] : new object[0];
        dosyalar = Veri.Liste(paket, "dosyalar").ToList();
      } catch (Exception e) {
        return "Pack'in dosya listesi alınamadı: " + e.Message;
      }
    }
    // Only this exact value turns on the shared store, where files are fetched by their hash
    // instead of by path.
    string ortakDepo = Veri.S(paket, "depo") == "/veri/fivem/depo/"
      ? "/veri/fivem/depo/" : null;
    if (dosyalar.Count == 0)
      return "Pack boş görünüyor.";
    // A single invalid path rejects the whole pack before any filtering, rather than skipping that
    // file.
    foreach (Dictionary<string, object> d in dosyalar)
      if (!YolGecerli(Veri.S(d, "yol")))
        return "Pack'te izin verilmeyen bir dosya yolu var: "
          + Veri.S(d, "yol") + ". Kurulmadı.";
    // FiveM'in kendi dosyalarının kopyaları ve izinli alan
    // dışındakiler kurulmaz.
    dosyalar = dosyalar.Where(d => !ResmiMi(Veri.S(d, "yol"))
      && GuvenliAlan(Veri.S(d, "yol"))).ToList();
    // The filter just above drops the game's own files and anything outside GuvenliAlan.
    if (dosyalar.Count == 0)
      return "Pack'te FiveM'e kurulacak dosya yok (hepsi "
        + "FiveM'in kendi dosyalarının kopyası).";
    // Checked before anything is downloaded, because Hedef needs GtaKlasoru for gta/ paths.
    if (dosyalar.Any(d => GtaYolu(Veri.S(d, "yol")))
      && string.IsNullOrEmpty(GtaKlasoru))
      return "Pack'te ses dosyası var ama GTA V klasörü bulunamadı.";

    try {
      // Files in the store that are not in this pack's list (compared in lower case) are deleted,
      // for example leftovers from an older version of the same pack; paket.json is kept.
      Directory.CreateDirectory(depo);
      // Eski ya da yanlış pack'in dosyalarını depodan temizle
      HashSet<string> izinli = new HashSet<string>(dosyalar.Select(d =>
        Path.Combine(depo, Veri.S(d, "yol").Replace('/', Path.DirectorySeparatorChar))
          .ToLowerInvariant()));
      // paket.json is not in the pack's own file list, so it is added to the keep set explicitly.
      izinli.Add(kayitDosya.ToLowerInvariant());
      foreach (string y in Directory.GetFiles(depo, "*",
        SearchOption.AllDirectories))
        if (!izinli.Contains(y.ToLowerInvariant())) File.Delete(y);

      // Önceki / ek indirmelerde aynı dosya varsa tekrar indirilmez
      List<Dictionary<string, object>> eksik
        = new List<Dictionary<string, object>>();
      int p0 = 0;
      foreach (Dictionary<string, object> d in dosyalar) {
        durum("Kayıtlı kopya denetleniyor: "
          + ++p0 + " / " + dosyalar.Count);
        string h = Path.Combine(depo,
          Veri.S(d, "yol").Replace('/', '\\'));
        // Size is compared before hashing, so a file whose size is wrong is never hashed.
        if (!File.Exists(h)
          || new FileInfo(h).Length != Convert.ToInt64(d["boy"])
          || DosyaOzeti(h) != Veri.S(d, "sha256"))
          eksik.Add(d);
      }
      // Local packs and offline fallbacks cannot download, so any missing or changed file ends the
      // install here.
      if (eksik.Count > 0 && yerel)
        return "Pack'in bazı dosyaları eksik ya da değişmiş; "
          + "pack'i silip yeniden ekle.";
      if (eksik.Count > 0 && indirilmis)
        return "Kayıtlı kopya eksik ya da bozuk ve QuaraNix "
          + "sitesine ulaşılamadı. İnternet bağlantını "
          + "kontrol et.";
      // Progress is in whole MB using integer division; Math.Max keeps the total at least 1.
      // Example: a 3.5 MB download shows totals of "/ 3 MB".
      long toplam = eksik.Sum(d => Convert.ToInt64(d["boy"]));
      long sirada = 0;
      foreach (Dictionary<string, object> d in eksik) {
        string yol = Veri.S(d, "yol");
        string h = Path.Combine(depo, yol.Replace('/', '\\'));
        Directory.CreateDirectory(Path.GetDirectoryName(h));
        long onceki = sirada;
        // Adres yalnız sayı + küçük harf özetten kurulur; paketten gelen
        // metin URL'e girmez.
        string ozet = Veri.S(d, "sha256");
        // In the shared store the hash becomes part of the URL, so it must be exactly 64
        // lower-case hex characters. Otherwise each path segment is escaped: "mods/my pack.rpf"
        // becomes "mods/my%20pack.rpf".
        if (ortakDepo != null && !Regex.IsMatch(
            ozet, "^[0-9a-f]{64}$"))
          return "Pack'te geçersiz dosya özeti var. Kurulmadı.";
        // Receives the expected hash and size of the file along with a progress callback that
        // receives a byte count n.
        CfSite.IndirDosyaya(
          ortakDepo != null ? ortakDepo + ozet : "/veri/fivem/packler/" + id + "/"
          + string.Join("/", yol.Split('/')
            .Select(Uri.EscapeDataString)),
          h, Veri.S(d, "sha256"), Convert.ToInt64(d["boy"]),
          n => durum("İndiriliyor: "
            + ((onceki + n) / 1048576) + " / "
            + Math.Max(1, toplam / 1048576) + " MB"));
        sirada = onceki + Convert.ToInt64(d["boy"]);
      }
      // paket.json is written only after every download, with MaxJsonLength raised for large
      // lists. An interrupted run leaves the old manifest, and the next run re-checks each file by
      // hash.
      if (!indirilmis)
        File.WriteAllText(kayitDosya,
          new JavaScriptSerializer {
            MaxJsonLength = Int32.MaxValue
          }.Serialize(paket));
    } catch (Exception e) {
      return "Pack indirilemedi: " + e.Message
        + "\nFiveM'e dokunulmadı.";
    }

    // Pack'te ya da oyunda olmayan timecycle'ları isteyen hava
    // dosyası kurulmaz
    // ToList lets the loop remove entries from dosyalar. A timecycle counts as present if the pack
    // ships "citizen/" plus that path or the game has it. A read error keeps the weather file.
    foreach (Dictionary<string, object> e
      in dosyalar.Where(d => Veri.S(d,
        "yol").EndsWith("/levels/gta5/weather.xml",
        StringComparison.OrdinalIgnoreCase)).ToList())
      try {
        string icerik = File.ReadAllText(Path.Combine(
          depo, Veri.S(e, "yol").Replace('/', '\\')));
        var packYollari = new HashSet<string>(dosyalar.Select(
          d => Veri.S(d, "yol").ToLowerInvariant()));
        var eksik = PackCekirdek.Motor.HavaEksikleri(icerik,
          y => packYollari.Contains("citizen/" + y)
          || PackCekirdek.Motor.OyundaVar(y));
        // A removed weather.xml is neither backed up, recorded nor copied below.
        if (eksik.Count > 0) {
          dosyalar.Remove(e);
          durum("Hava dosyası atlandı (pack'te olmayan timecycle "
            + "istiyor: " + string.Join(", ", eksik.Select(
              Path.GetFileName)) + ")");
        }
      } catch { }

    // Must run before Kaldir. It copies files the record does not cover into a backup pack and
    // deletes them, and leaves recorded files for Kaldir. Its failure aborts before anything is
    // changed.
    durum("Önceki pack yedekleniyor...");
    string hata = OncekiniYedekle(durum);
    if (hata != null) return hata + "\nFiveM'e dokunulmadı.";
    // Removing the previous pack restores its backups and deletes YedekKlasoru, so the backups
    // taken next belong only to the new pack.
    if (KuruluId != null) {
      durum("Önceki pack kaldırılıyor...");
      string geri = Kaldir(durum);
      if (geri != null) return geri;
    }

    durum("Kuruluyor...");
    // Every file already at a target is copied into YedekKlasoru and listed in "yedekler" so that
    // KaldirIc can put it back.
    List<string> kurulan = dosyalar
      .Select(d => Veri.S(d, "yol")).ToList();
    List<string> yedeklenen = new List<string>();
    try {
      foreach (string goreli in kurulan) {
        string hedef = Hedef(goreli);
        if (File.Exists(hedef)) {
          string yedek = Path.Combine(YedekKlasoru,
            goreli.Replace('/', '\\'));
          Directory.CreateDirectory(Path.GetDirectoryName(yedek));
          File.Copy(hedef, yedek, true);
          yedeklenen.Add(goreli);
        }
      }
      // Kayıt ÖNCE yazılır; kurulum yarıda kalırsa kaldırma
      // bu kayıttan yapılır
      KayitYaz(new Dictionary<string, object> {
        { "id", id }, { "ad", Veri.S(paket, "ad") },
        { "surum", Veri.S(paket, "surum") },
        { "tarih", DateTime.Now.ToString("s") },
        { "dosyalar", kurulan },
        { "yedekler", yedeklenen }
      });
      // gta/ copies are collected and passed to GtaYaz in one batch, so the elevation prompt
      // appears at most once per install.
      List<string[]> gtaIslemleri = new List<string[]>();
      foreach (string goreli in kurulan) {
        string h = Hedef(goreli);
        if (GtaYolu(goreli)) {
          gtaIslemleri.Add(new[] {
            Path.Combine(depo, goreli.Replace('/', '\\')), h
          });
          continue;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(h));
        File.Copy(Path.Combine(depo,
          goreli.Replace('/', '\\')), h, true);
      }
      // Ses RPF'leri GTA V'in klasörüne kurulur
      if (gtaIslemleri.Count > 0) {
        durum("Ses dosyaları GTA'ya kuruluyor...");
        // Throwing sends the error to the catch, which undoes the copies that were already made.
        string gtaHata = GtaYaz(gtaIslemleri);
        if (gtaHata != null) throw new Exception(gtaHata);
      }
    } catch (Exception e) {
      // Uses the record written above to delete copied files and restore backups. If the failure
      // came before KayitYaz, no record exists, because Kaldir already removed the old one, and
      // nothing runs. Kaldir's own result is ignored here.
      if (File.Exists(KayitDosyasi)) Kaldir(durum);
      return "Pack kurulamadı: " + e.Message
        + "\nYapılan değişiklikler geri alındı.";
    }
    return null;
  }

  public static string Kaldir(Action<string> durum) {
    lock (Kilit) {
      return KaldirIc(durum, null);
    }
  }

  /// <summary>
  /// Deletes the recorded files that are still unchanged, restores backups of the paths it touched,
  /// and deletes the record and the backups only when no error occurred. Paths in dokunma are
  /// neither deleted nor restored.
  /// </summary>
  private static string KaldirIc(Action<string> durum, ICollection<string> dokunma) {
    // With no record there is nothing to remove, and that counts as success.
    if (!File.Exists(KayitDosyasi)) return null;  // zaten yok
    durum("Pack kaldırılıyor...");
    Dictionary<string, object> k;
    try { k = Veri.Json(File.ReadAllText(KayitDosyasi)); }
    catch (Exception e) {
      return "Pack kaydı okunamadı: " + e.Message;
    }
    List<string> hatalar = new List<string>();
    // Null when the pack has no readable store manifest; BizimDosya then treats every present file
    // as unchanged.
    Dictionary<string, string> kayitOz = PackOzetleri(Veri.S(k, "id"));
    HashSet<string> dokunulan = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    foreach (string goreli in Dizi(k, "dosyalar")) {
      // Invalid paths and the game's own files are skipped without being added to dokunulan, so
      // their backups are still restored.
      if (!YolGecerli(goreli) || ResmiMi(goreli)) continue;
      // Dokunulmaması istenen dosyalar silinmez, yedekleri de geri konmaz
      if (dokunma != null && dokunma.Contains(goreli)) {
        dokunulan.Add(goreli);
        continue;
      }
      try {
        // gta/ files are never deleted here, only replaced by their backups below. A gta/ file
        // with no backup stays in place, and one that changed is marked so its backup is not
        // restored.
        if (GtaYolu(goreli)) {
          if (!BizimDosya(goreli, kayitOz, Veri.S(k, "id")))
            dokunulan.Add(goreli);
          continue;
        }
        if (!File.Exists(Hedef(goreli))) continue;
        // An unchanged file is deleted. A file edited since install is kept and marked, and its
        // backup is then skipped so that the edit survives.
        if (BizimDosya(goreli, kayitOz, Veri.S(k, "id")))
          File.Delete(Hedef(goreli));
        else dokunulan.Add(goreli);
      }
      catch (Exception e) {
        hatalar.Add(goreli + ": " + e.Message);
      }
    }
    // Pack olmadan önce oyunda hangi dosya varsa onu geri koy
    List<string[]> gtaGeri = new List<string[]>();
    foreach (string goreli in Dizi(k, "yedekler")) {
      if (!YolGecerli(goreli) || dokunulan.Contains(goreli)) continue;
      string yedek = Path.Combine(YedekKlasoru,
        goreli.Replace('/', '\\'));
      // GTA backups are gathered for one elevated GtaYaz call; a missing backup file is skipped.
      if (GtaYolu(goreli)) {
        if (File.Exists(yedek)) gtaGeri.Add(new[] {
          yedek, Hedef(goreli) });
        continue;
      }
      try {
        if (File.Exists(yedek)) {
          Directory.CreateDirectory(Path.GetDirectoryName(Hedef(goreli)));
          File.Copy(yedek, Hedef(goreli), true);
        }
      } catch (Exception e) { hatalar.Add(goreli + ": " + e.Message); }
    }
    if (gtaGeri.Count > 0) {
      durum("GTA'nın orijinal ses dosyaları geri konuyor...");
      string gtaHata = GtaYaz(gtaGeri);
      if (gtaHata != null) hatalar.Add("GTA: " + gtaHata);
    }
    // On any error the record and backups stay, so a later Kaldir can try again with the same
    // data. At most five errors are shown.
    if (hatalar.Count > 0)
      return "Bazı dosyalar kaldırılamadı (FiveM açık olabilir):\n"
        + string.Join("\n", hatalar.Take(5));
    // Reached only when every step succeeded; failures in this cleanup are ignored.
    try {
      if (Directory.Exists(YedekKlasoru))
        Directory.Delete(YedekKlasoru, true);
      File.Delete(KayitDosyasi);
    } catch { }
    return null;
  }

  // Yeni pack kurulmadan önce FiveM'de duran pack dosyaları
  // yerel bir yedek pack olarak saklanır; kayıtlı olmayanlar
  // FiveM'den silinir.
  private static string OncekiniYedekle(Action<string> durum) {
    // Example: the record lists mods/a.rpf unchanged and the folder also holds mods/b.rpf. Only b
    // is copied into a new yerel_yedek_ pack and then deleted, and a is left for Kaldir. If a had
    // been edited, it would be backed up too but not deleted here.
    if (!Directory.Exists(Yol.FiveMApp)) return null;
    SortedDictionary<string, string> aday = Adaylar();
    if (aday.Count == 0) return null;
    Dictionary<string, object> kayit = null;
    try {
      if (File.Exists(KayitDosyasi))
        kayit = Veri.Json(File.ReadAllText(KayitDosyasi));
    } catch { }
    string kid = kayit != null ? Veri.S(kayit, "id") : null;
    Dictionary<string, string> kayitOz
      = kid != null ? PackOzetleri(kid) : null;
    HashSet<string> kayitli = new HashSet<string>(
      kayit != null ? Dizi(kayit, "dosyalar")
        : new string[0], StringComparer.OrdinalIgnoreCase);
    // kopyaVar needs a record id and a readable manifest for that id; without them every candidate
    // is backed up.
    bool kopyaVar = kid != null && kayitOz != null;
    // Kurulu pack'in değişmemiş dosyalarının kopyası zaten depoda
    List<string> yedeklenecek = aday.Keys.Where(y => !kopyaVar
        || !kayitli.Contains(y) || !BizimDosya(y, kayitOz, kid))
      .OrderBy(y => y, StringComparer.OrdinalIgnoreCase).ToList();
    if (yedeklenecek.Count == 0) return null;
    DateTime simdi = DateTime.Now;
    // The id comes from the current time to the second, e.g. "yerel_yedek_20240101_120000" for the
    // pattern yyyyMMdd_HHmmss.
    string id = "yerel_yedek_" + simdi.ToString("yyyyMMdd_HHmmss");
    List<Dictionary<string, object>> l = Yereller();
    string ad = "Önceki pack · " + simdi.ToString("dd.MM.yyyy HH:mm");
    // The recorded pack's name is used only when no store copy of it exists, since in that case
    // the backup is the only copy of it.
    if (kayit != null && !kopyaVar && Veri.S(kayit, "ad") != "")
      ad = Veri.S(kayit, "ad") + " · yedek "
        + simdi.ToString("dd.MM.yyyy HH:mm");
    string depo = Depo(id);
    try {
      List<Dictionary<string, object>> dosyalar
        = new List<Dictionary<string, object>>();
      int k = 0;
      foreach (string y in yedeklenecek) {
        durum("Önceki pack yedekleniyor: "
          + (++k) + " / " + yedeklenecek.Count);
        string h = Path.Combine(depo, y.Replace('/', '\\'));
        Directory.CreateDirectory(Path.GetDirectoryName(h));
        File.Copy(Hedef(y), h, true);
        dosyalar.Add(new Dictionary<string, object> {
          { "yol", y },
          { "boy", new FileInfo(h).Length },
          { "sha256", DosyaOzeti(h) }
        });
      }
      List<string> icerik = new List<string>();
      // Content labels are derived from path fragments only, unlike YerelEkleIc, which takes them
      // from the analysis plan.
      if (dosyalar.Any(d => ((string) d["yol"]).Contains("/timecycle/")))
        icerik.Add("Timecycle");
      if (dosyalar.Any(d => ((string) d["yol"]).Contains("/effects/")))
        icerik.Add("Efektler");
      if (dosyalar.Any(d => ((string) d["yol"]).Contains("/levels/gta5/")))
        icerik.Add("Hava / su");
      int rpf = dosyalar.Count(d =>
        ((string) d["yol"]).StartsWith("mods/"));
      if (rpf > 0) icerik.Add(rpf + " .rpf");
      // Same manifest shape as other stored packs, so the backup can later be installed through
      // KurIc like any local pack.
      File.WriteAllText(Path.Combine(depo, "paket.json"),
        new JavaScriptSerializer().Serialize(
          new Dictionary<string, object> {
            { "id", id }, { "ad", ad },
            { "surum", "yedek" }, { "icerik", icerik },
            { "dosyalar", dosyalar }
          }));
      l.Add(new Dictionary<string, object> {
        { "id", id }, { "ad", ad },
        { "dosya", dosyalar.Count },
        { "boy", dosyalar.Sum(d => (long) d["boy"]) },
        { "mods", rpf > 0 },
        { "tarih", simdi.ToString("dd.MM.yyyy HH:mm") },
        { "atlanan", 0 },
        { "resmi_atlanan", 0 },
        { "icerik", icerik },
        { "kaynak", "yedek" }
      });
      YerelYaz(l);
    } catch (Exception e) {
      // On failure the partial backup folder is removed, and no file in the game folder has been
      // deleted yet.
      try { KlasorSil(depo); } catch { }
      return "Önceki pack yedeklenemedi: " + e.Message;
    }
    // Only files outside the record are deleted, and delete errors are ignored; a file that stays
    // behind is picked up by the next Tara scan.
    foreach (string y in yedeklenecek)
      try {
        if (!kayitli.Contains(y)) File.Delete(Hedef(y));
      } catch { }
    return null;
  }

  // Depodaki pack'in dosya özetleri (yol → sha256)
  private static Dictionary<string, string> PackOzetleri(string id) {
    // Returns null when the id is empty or unsafe, when paket.json is missing, or when it cannot
    // be read. Null makes BizimDosya treat files as unchanged.
    if (string.IsNullOrEmpty(id) || !Veri.GuvenliAd(id)) return null;
    try {
      string dosya = Path.Combine(Depo(id), "paket.json");
      if (!File.Exists(dosya)) return null;
      // Keys ignore case; when a path is listed twice, the later hash wins.
      Dictionary<string, string> oz = new Dictionary<string, string>(
        StringComparer.OrdinalIgnoreCase);
      foreach (Dictionary<string, object> e in Veri.Liste(
        Veri.Json(File.ReadAllText(dosya)), "dosyalar"))
        oz[Veri.S(e, "yol")] = Veri.S(e, "sha256");
      return oz;
    } catch { return null; }
  }

  private static string TaramaDosyasi {
    get { return Path.Combine(Klasor, "tarama.json"); }
  }

  /// <summary>
  /// Each entry maps a relative path to its size and lower-case SHA-1, matching how
  /// DegismisResmiSayisi compares Item1 and Item2.
  /// </summary>
  private static Dictionary<string, Tuple<long, string>> Resmi() {
    return PackCekirdek.Bilgi.Resmi(Yol.FiveMApp);
  }

  /// <summary>
  /// Same hex format as DosyaOzeti, but SHA-1, because that is what the Resmi table stores.
  /// </summary>
  private static string Sha1(string yol) {
    using (System.Security.Cryptography.SHA1 h =
      System.Security.Cryptography.SHA1.Create())
    using (FileStream f = File.OpenRead(yol))
      return BitConverter.ToString(h.ComputeHash(f))
        .Replace("-", "").ToLowerInvariant();
  }

  // FiveM klasöründeki pack'e ait olabilecek dosyalar
  // (yol → boyut:değiştirilme zamanı)
  private static SortedDictionary<string, string> Adaylar() {
    // Values have the form "size:ticks". The dictionary is ordered ignoring case, so the signature
    // built from it in Tara is stable from run to run.
    SortedDictionary<string, string> d
      = new SortedDictionary<string, string>(
        StringComparer.OrdinalIgnoreCase);
    Action<string, string, SearchOption> tara = (klasor, onek,
      kapsam) => {
      string kok = Path.Combine(Yol.FiveMApp, klasor);
      if (!Directory.Exists(kok)) return;
      foreach (string dosya in Directory.GetFiles(kok, "*", kapsam)) {
        // The +1 drops the separator after the root. Example: FiveMApp\mods\x64\a.rpf becomes
        // "mods/x64/a.rpf".
        string yol = onek + dosya.Substring(kok.Length + 1)
          .Replace('\\', '/');
        if (Cop(Path.GetFileName(dosya))) continue;
        if (!YolGecerli(yol) || !GuvenliAlan(yol)
          || ResmiMi(yol) || OyunDosyasiDegil(yol)) continue;
        // A citizen file counts only when PackCekirdek.Bilgi.Yerler knows its path without the
        // "citizen/" prefix, or when it is any .xml under the timecycle folder.
        if (yol.StartsWith("citizen/")
          && !PackCekirdek.Bilgi.Yerler.ContainsKey(yol.Substring(8))
          && !(yol.StartsWith("citizen/common/data/timecycle/",
            StringComparison.OrdinalIgnoreCase)
            && yol.EndsWith(".xml",
              StringComparison.OrdinalIgnoreCase))) continue;
        // Under mods only .rpf files count as pack files.
        if (onek == "mods/" && !yol.EndsWith(".rpf",
          StringComparison.OrdinalIgnoreCase)) continue;
        FileInfo f = new FileInfo(dosya);
        d[yol] = f.Length.ToString() + ":" + f.LastWriteTimeUtc.Ticks;
      }
    };
    // Scans only the folders where PackYolu can place files; the gta/ audio folder and plugins/
    // are not scanned.
    tara("mods", "mods/", SearchOption.AllDirectories);
    tara(Path.Combine("citizen", "common", "data"),
      "citizen/common/data/", SearchOption.AllDirectories);
    foreach (string alt in new[] { "data", "textures", "audio" })
      tara(Path.Combine("citizen", "platform", alt),
        "citizen/platform/" + alt + "/", SearchOption.AllDirectories);
    tara(Path.Combine("citizen", "common", "shaders"),
      "citizen/common/shaders/", SearchOption.AllDirectories);
    return d;
  }

  // FiveM'in kendi dosyalarının üzerine yazılan (eski kopyaları)
  // citizen altındaki dosyalar — uyarı için sayı
  private static int DegismisResmiSayisi() {
    // Counts citizen files from the Resmi table that exist but differ in size or SHA-1; missing or
    // unreadable files are not counted.
    int s = 0;
    foreach (KeyValuePair<string, Tuple<long, string>> r in Resmi()) {
      if (!r.Key.StartsWith("citizen/",
        StringComparison.OrdinalIgnoreCase)) continue;
      string hedef = Hedef(r.Key);
      try {
        if (!File.Exists(hedef)) continue;
        if (new FileInfo(hedef).Length != r.Value.Item1
          || Sha1(hedef) != r.Value.Item2) s++;
      } catch { }
    }
    return s;
  }

  // Kilit meşgulse, bir şey değişmediyse ya da hata olursa null döner.
  public static TaramaSonucu Tara() {
    // Returns null when the folder is missing, when Kilit is busy (so a scan never waits on an
    // install), when nothing changed since the last scan, or on any error.
    if (!Directory.Exists(Yol.FiveMApp)) return null;
    if (!Monitor.TryEnter(Kilit)) return null;
    try {
      SortedDictionary<string, string> aday = Adaylar();
      // The signature joins every candidate as path=size:ticks, then adds "#" and the record's
      // write ticks. Example: "mods/a.rpf=2048:638000000000000000#0" when no record exists.
      string imza = string.Join("|", aday.Select(kv =>
          kv.Key + "=" + kv.Value)) + "#"
        + (File.Exists(KayitDosyasi)
          ? File.GetLastWriteTimeUtc(KayitDosyasi).Ticks : 0L);
      string onceki = null;
      try {
        if (File.Exists(TaramaDosyasi))
          onceki = File.ReadAllText(TaramaDosyasi);
      } catch { }
      // Aday dosyalar ve kurulu kayıt değişmediyse yeniden işlenmez.
      if (onceki == imza) return null;
      TaramaSonucu sonuc = Isle(aday);
      // Isle kaydı ya da dosyaları değiştirmiş olabilir;
      // imza yeniden hesaplanır.
      aday = Adaylar();
      imza = string.Join("|", aday.Select(kv =>
          kv.Key + "=" + kv.Value)) + "#"
        + (File.Exists(KayitDosyasi)
          ? File.GetLastWriteTimeUtc(KayitDosyasi).Ticks : 0L);
      Directory.CreateDirectory(Klasor);
      // Saved only after Isle succeeded; an exception skips this, so the next scan sees a changed
      // signature and retries.
      File.WriteAllText(TaramaDosyasi, imza);
      return sonuc;
    } catch { return null; }
    finally { Monitor.Exit(Kilit); }
  }

  private static TaramaSonucu Isle(SortedDictionary<string, string> aday) {
    // Steps: narrow the record to files still present and unchanged, drop the record if none
    // remain, then treat every other candidate as a foreign pack. That pack is matched against
    // stored packs or imported, and the result is reported.
    HashSet<string> bulunan
      = new HashSet<string>(aday.Keys, StringComparer.OrdinalIgnoreCase);
    Dictionary<string, object> kayit = null;
    try {
      if (File.Exists(KayitDosyasi))
        kayit = Veri.Json(File.ReadAllText(KayitDosyasi));
    } catch { }

    HashSet<string> kayitli = new HashSet<string>(
      kayit != null ? Dizi(kayit, "dosyalar")
        : new string[0], StringComparer.OrdinalIgnoreCase);
    // Kurulu pack'in dosyalarından yalnız FiveM'de duran ve
    // QuaraNix'in kurduğu hâliyle kalanlar sayılır.
    if (kayit != null) {
      Dictionary<string, string> kayitOz
        = PackOzetleri(Veri.S(kayit, "id"));
      // A recorded file that was deleted or edited no longer counts as part of the installed pack,
      // so it falls into yabanci below when it is still present.
      kayitli = new HashSet<string>(kayitli
        .Where(y => bulunan.Contains(y)
          && BizimDosya(y, kayitOz, Veri.S(kayit, "id"))),
        StringComparer.OrdinalIgnoreCase);
    }

    TaramaSonucu sonuc = null;
    // The record exists but none of its files are both present and unchanged, so the pack is
    // treated as removed by hand and the record and its backups are deleted.
    if (kayit != null && kayitli.Count == 0) {
      // Pack QuaraNix dışında (elle) kaldırılmış
      string eskiAd = Veri.S(kayit, "ad");
      try {
        if (Directory.Exists(YedekKlasoru))
          Directory.Delete(YedekKlasoru, true);
        File.Delete(KayitDosyasi);
      } catch { }
      kayit = null;
      kayitli.Clear();
      sonuc = new TaramaSonucu {
        Degisti = true,
        Baslik = (eskiAd != "" ? eskiAd : "Pack") + " FiveM'den kaldırılmış",
        Mesaj = "Pack'in dosyaları FiveM klasöründe yok; QuaraNix'te de "
          + "kurulu değil olarak görünüyor. Kopyası bilgisayarında "
          + "duruyorsa tek tuşla tekrar yükleyebilirsin."
      };
    }

    // Everything found that the installed pack does not account for; with nothing foreign, the
    // removal notice or null is returned.
    List<string> yabanci = new List<string>(bulunan.Where(y =>
      !kayitli.Contains(y)).OrderBy(y => y, StringComparer.OrdinalIgnoreCase));
    if (yabanci.Count == 0) return sonuc;

    // FiveM'e elle eklenen pack'in kopyası QuaraNix'e alınmış mı
    // (kullanıcının bilgisayarında tutulan pack ile aynı dosyalar mı)?
    string id = null;
    Dictionary<string, string> ozet
      = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    // Hashes each file at most once across all the store folders compared below.
    Func<string, string> oz = y => {
      string deger;
      if (!ozet.TryGetValue(y, out deger))
        ozet[y] = deger = DosyaOzeti(Hedef(y));
      return deger;
    };
    string depo = Path.Combine(Klasor, "depo");
    if (Directory.Exists(depo))
      foreach (string kl in Directory.GetDirectories(depo)) {
        Dictionary<string, object> p;
        try {
          p = Veri.Json(File.ReadAllText(
            Path.Combine(kl, "paket.json")));
        } catch { continue; }
        List<Dictionary<string, object>> pd = Veri.Liste(p, "dosyalar").ToList();
        // A stored pack matches only when it has the same number of files at the same paths, with
        // equal sizes and hashes; the first matching folder wins.
        if (pd.Count != yabanci.Count) continue;
        if (!pd.All(x => yabanci.Contains(Veri.S(x, "yol")))) continue;
        if (!pd.All(x =>
          new FileInfo(Hedef(Veri.S(x, "yol"))).Length
            == Convert.ToInt64(x["boy"])
          && oz(Veri.S(x, "yol")) == Veri.S(x, "sha256"))) continue;
        id = Path.GetFileName(kl);
        break;
      }

    string ad = null;
    // With no match, the foreign files are copied to Yol.Indirilen\bulunan and imported through
    // YerelEkleIc with kaynak "fivem". If the import fails, sonuc is returned and the game folder
    // is left unchanged.
    if (id == null) {
      // Yeni pack: kullanıcının listesine yerel pack olarak ekle
      // (içerik listesi ve mods bilgisi her zamanki gibi çıkarılır)
      List<Dictionary<string, object>> yereller = Yereller();
      ad = "FiveM'de bulunan pack";
      // Example: when "FiveM'de bulunan pack" is taken, the next tries are "... 2", "... 3", and
      // so on.
      for (int n = 2; yereller.Any(e => Veri.S(e, "ad") == ad); n++)
        ad = "FiveM'de bulunan pack " + n;
      // Dosyaların geçici kopyası açılır, pack oradan eklenir.
      string ayrik = Path.Combine(Yol.Indirilen, "bulunan");
      try {
        if (Directory.Exists(ayrik))
          Directory.Delete(ayrik, true);
        foreach (string y in yabanci) {
          string p = Path.Combine(ayrik, y.Replace('/', '\\'));
          Directory.CreateDirectory(Path.GetDirectoryName(p));
          File.Copy(Hedef(y), p, true);
        }
        string[] kimlik = new string[1];
        // Calls YerelEkleIc rather than YerelEkle because Tara already holds Kilit.
        if (YerelEkleIc(new[] { ayrik }, ad,
            _ => { }, kimlik) != null || kimlik[0] == null)
          return sonuc;
        id = kimlik[0];
      } finally {
        try {
          if (Directory.Exists(ayrik))
            Directory.Delete(ayrik, true);
        } catch { }
      }
    } else ad = Liste().Where(o => o.Id == id)
      .Select(o => o.Ad).FirstOrDefault() ?? id;

    // Adds a warning line when any of the game's own citizen files differ from the Resmi table.
    int degisti = DegismisResmiSayisi();
    string not = degisti > 0
      ? "\n\nPack FiveM'in kendi dosyalarından " + degisti
          + " tanesinin üzerine eski kopyalarını yazmış. QuaraNix onlara "
          + "dokunmaz; FiveM açılmazsa ya da hata verirse FiveM'i "
          + "güncelle/onar."
      : "";
    // With no installed record, the foreign files become the installed pack ("elle", no backups),
    // so Kaldir can remove them later.
    if (kayit == null) {
      KayitYaz(new Dictionary<string, object> {
        { "id", id }, { "ad", ad }, { "surum", "elle" },
        { "tarih", DateTime.Now.ToString("s") },
        { "dosyalar", yabanci },
        { "yedekler", new List<string>() },
        { "elle", true }
      });
      return new TaramaSonucu {
        Degisti = true, Baslik = ad + " algılandı",
        Mesaj = "FiveM klasörüne elle eklenmiş bir pack bulundu ("
          + yabanci.Count + " dosya). Pack'ler sayfasında kurulu olarak "
          + "görünüyor; tek tuşla kaldırabilir, başka bir pack'le "
          + "değiştirebilirsin."
          + (sonuc != null ? "\n\n" + sonuc.Baslik + "." : "") + not
      };
    }
    // Two packs are present, and the record is left as it is; the caller asks the user and passes
    // this result to CakismaCoz.
    return new TaramaSonucu {
      Degisti = true, YeniId = id,
      EskiId = Veri.S(kayit, "id"), YeniDosyalar = yabanci,
      Baslik = "FiveM'e ikinci bir pack eklenmiş",
      Mesaj = (Veri.S(kayit, "ad") != "" ? Veri.S(kayit, "ad")
          : "Kurulu pack") + " FiveM'deyken klasöre elle başka bir pack ("
        + ad + ", " + yabanci.Count + " dosya) eklenmiş. Aynı anda "
        + "tek pack olabilir. Yeni pack'in kopyası QuaraNix'e alındı; "
        + "hangisi FiveM'de kalsın?" + not
    };
  }

  /// <summary>
  /// Expects a result from Isle's two-packs case, and works from the file list captured at scan
  /// time.
  /// </summary>
  public static string CakismaCoz(TaramaSonucu t,
    bool yeniKalsin, Action<string> durum) {
    lock (Kilit) {
      if (yeniKalsin) {
        // Yeni pack FiveM'de kalır; eski pack kaldırılırken yeni
        // pack'in dosyalarına dokunulmaz.
        string geri = KaldirIc(durum,
          new HashSet<string>(t.YeniDosyalar, StringComparer.OrdinalIgnoreCase));
        // The old pack's record and backups remain when its removal reported errors, and the new
        // pack is not recorded.
        if (geri != null) return geri;
        // The new pack becomes the installed record with no backups, like a pack found by Isle.
        string ad = Liste().Where(o => o.Id == t.YeniId)
          .Select(o => o.Ad).FirstOrDefault() ?? t.YeniId;
        KayitYaz(new Dictionary<string, object> {
          { "id", t.YeniId }, { "ad", ad }, { "surum", "elle" },
          { "tarih", DateTime.Now.ToString("s") },
          { "dosyalar", t.YeniDosyalar },
          { "yedekler", new List<string>() },
          { "elle", true }
        });
        return null;
      }
      // Kurulu pack kalır, FiveM'e sonradan eklenen kaldırılır.
      // Pack'in kendi dosyasıysa depodaki kopyasına döndürülür.
      List<string> hatalar = new List<string>();
      // depoEski is null for an unsafe id, and then every new file is simply deleted.
      string depoEski = t.EskiId != null && Veri.GuvenliAd(t.EskiId)
        ? Depo(t.EskiId) : null;
      Dictionary<string, string> ozetEski = PackOzetleri(t.EskiId);
      foreach (string goreli in t.YeniDosyalar) {
        if (!YolGecerli(goreli) || ResmiMi(goreli)) continue;
        try {
          // A path that the old pack also ships is put back from its store copy; any other path is
          // deleted. The installed record is not changed.
          string kopya = depoEski != null && ozetEski != null
            && ozetEski.ContainsKey(goreli)
            ? Path.Combine(depoEski, goreli.Replace('/', '\\')) : null;
          if (kopya != null && File.Exists(kopya))
            File.Copy(kopya, Hedef(goreli), true);
          else if (File.Exists(Hedef(goreli)))
            File.Delete(Hedef(goreli));
        } catch (Exception e) {
          hatalar.Add(goreli + ": " + e.Message);
        }
      }
      // Reports at most five failures; an empty list gives null for success.
      return hatalar.Count > 0
        ? "Bazı dosyalar silinemedi (FiveM açık olabilir):\n"
          + string.Join("\n", hatalar.Take(5)) : null;
    }
  }

  // Dosya QuaraNix'in kurduğu hâliyle mi duruyor; depoda özet
  // yoksa öyle sayılır.
  private static bool BizimDosya(string yol,
    Dictionary<string, string> oz, string id) {
    // Example results: a missing file gives false; no known hash gives true; a hash mismatch gives
    // false. When the hash matches, the write time must be within 2 seconds of the store copy,
    // which File.Copy keeps on Windows; a missing store copy or an IO error gives true.
    string h = Hedef(yol);
    if (!File.Exists(h)) return false;
    string beklenen;
    if (oz == null || !oz.TryGetValue(yol, out beklenen)
      || string.IsNullOrEmpty(beklenen)) return true;
    try {
      if (DosyaOzeti(h) != beklenen) return false;
      // Özet aynıysa yazma zamanına da bakılır (2 sn tolerans).
      string kopya = Path.Combine(Depo(id), yol.Replace('/', '\\'));
      return !File.Exists(kopya)
        || Math.Abs((File.GetLastWriteTimeUtc(h)
          - File.GetLastWriteTimeUtc(kopya)).TotalSeconds) <= 2;
    } catch { return true; }
  }

  /// <summary>
  /// Only an object[] value is read; a missing key, a null dictionary or any other type gives an
  /// empty sequence. Elements are turned into strings with ToString.
  /// </summary>
  private static IEnumerable<string> Dizi(
    Dictionary<string, object> d, string k) {
    object v;
    if (d == null || !d.TryGetValue(k, out v)
      || !(v is object[])) return new string[0];
    return ((object[]) v).Select(x => x.ToString());
  }

  /// <summary>
  /// Writes to ".yeni" first and then replaces the record, so a half-written file never carries the
  /// real name; the new timestamp also refreshes KuruluId.
  /// </summary>
  private static void KayitYaz(Dictionary<string, object> k) {
    Directory.CreateDirectory(Klasor);
    // Yarım yazılmış kayıt okunamayan sayılır; önce geçici dosya,
    // sonra taşıma
    File.WriteAllText(KayitDosyasi + ".yeni",
      new JavaScriptSerializer().Serialize(k));
    // File.Move will not overwrite, so the old record is deleted first.
    if (File.Exists(KayitDosyasi)) File.Delete(KayitDosyasi);
    File.Move(KayitDosyasi + ".yeni", KayitDosyasi);
  }
}
