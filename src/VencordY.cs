/*
 * Installs, updates and removes a small loader patch in each Discord app-* version folder, and
 * manages plugin and theme toggles for the patched client. Patching moves the original
 * resources\app.asar to _app.asar and writes a two-file archive in its place: index.js, which is
 * the loader, and package.json. Client files are fetched from the site's manifest into Kok\istemci
 * and compared by sha256. A toggle takes one of two paths. When Discord runs and the bridge
 * heartbeat in kopru.json is under 15 s old, it is sent through istek.json and confirmed through
 * sonuc.json. Otherwise it waits in the pending dictionaries until Uygula writes it into
 * settings.json. Denetle is polled to reconcile this static state, which has no locking except
 * around the hash cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
static class VencordY
{
    static readonly string YerelKok = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    static readonly string Dolasan = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    /// <summary>
    /// Root folder under roaming app data; the client, settings, themes and every bridge file
    /// (istek.json, sonuc.json, kopru.json) live below it.
    /// </summary>
    public static readonly string Kok = Path.Combine(Dolasan, "QuaraNix", "discord");
    /// <summary>
    /// Downloaded client files, including yukleyici.js (the loader template) and kopru.js.
    /// </summary>
    static string Istemci { get { return Path.Combine(Kok, "istemci"); } }
    public static string Klasor { get { return Path.Combine(Kok, "veri"); } }
    static string AyarDosyasi { get { return Path.Combine(Klasor, "settings", "settings.json"); } }
    public static string TemaKlasoru { get { return Path.Combine(Klasor, "themes"); } }
    static string DiscordKok { get { return Path.Combine(YerelKok, "Discord"); } }
    static string EskiVencord { get { return Path.Combine(Dolasan, "Vencord"); } }

    /// <summary>
    /// Discord counts as present when Update.exe exists in its local app data folder; DiscordAc
    /// starts Discord through that same file.
    /// </summary>
    public static bool DiscordVar { get { return File.Exists(Path.Combine(DiscordKok, "Update.exe")); } }
    /// <summary>
    /// Keeps only app-* folders that hold app.asar or _app.asar. Any error, such as a missing
    /// Discord folder, yields an empty list, so callers see no versions instead of an exception.
    /// </summary>
    static List<string> AppKlasorleri()
    {
        try
        {
            return Directory.GetDirectories(DiscordKok, "app-*").Where(d => File.Exists(Path.Combine(d, "resources", "app.asar")) || File.Exists(Path.Combine(d, "resources", "_app.asar"))).ToList();
        }
        catch { return new List<string>(); }
    }
    /// <summary>
    /// Sorts by the version after the "app-" prefix. For example, "app-1.0.9035" parses as
    /// 1.0.9035, and a name that fails to parse sorts as 0.0, so it comes last. Returns null when
    /// no folder qualifies.
    /// </summary>
    static string SonApp()
    {
        return AppKlasorleri().OrderByDescending(d => { Version v; return Version.TryParse(Path.GetFileName(d).Substring(4), out v) ? v : new Version(0, 0); }).FirstOrDefault();
    }
    /// <summary>
    /// A version counts as patched only when its app.asar is under 64 KiB and its text contains the
    /// fixed marker string. The size check keeps a large archive from being read whole as text, and
    /// any read error counts as unpatched.
    /// </summary>
    static bool Yukleyicili(string app)
    {
        string dosya = Path.Combine(app, "resources", "app.asar");
        try { return File.Exists(dosya) && new FileInfo(dosya).Length < 65536 && File.ReadAllText(dosya).Contains("QuaraNix"); }
        catch { return false; }
    }
    /// <summary>
    /// Writes an archive with a header of four uint32 values, then the JSON index, zero padding to
    /// a 4-byte boundary, and finally every file body back to back. For a 37-byte JSON index, the
    /// padding is (4 - 37 % 4) % 4 = 3 and the four values are 4, 48, 44 and 37. Each offset is the
    /// running total of earlier sizes, stored as a string. Keys go into the JSON unescaped, so they
    /// must be plain names like "index.js".
    /// </summary>
    static void AsarYaz(string yol, Dictionary<string, byte[]> dosyalar)
    {
        List<string> parcalar = new List<string>();
        long sira = 0;
        foreach (KeyValuePair<string, byte[]> kv in dosyalar)
        {
            parcalar.Add("\"" + kv.Key + "\":{\"size\":" + kv.Value.Length + ",\"offset\":\"" + sira + "\"}");
            sira += kv.Value.Length;
        }
        byte[] baslik = Encoding.UTF8.GetBytes("{\"files\":{" + string.Join(",", parcalar) + "}}");
        int dolgu = (4 - baslik.Length % 4) % 4;
        using (FileStream f = File.Create(yol))
        using (BinaryWriter b = new BinaryWriter(f))
        {
            b.Write(4u);
            b.Write((uint)(8 + baslik.Length + dolgu));
            b.Write((uint)(4 + baslik.Length + dolgu));
            b.Write((uint)baslik.Length);
            b.Write(baslik);
            b.Write(new byte[dolgu]);
            // Bodies are written in the same dictionary enumeration order used to compute the
            // offsets, so each offset points at its own file.
            foreach (KeyValuePair<string, byte[]> kv in dosyalar) b.Write(kv.Value);
        }
    }
    /// <summary>
    /// Checks that the patched archive holds the current loader text verbatim. Both sides are
    /// normalised from CRLF to LF and the template is trimmed, so a template saved with different
    /// line endings still matches.
    /// </summary>
    static bool GuncelYukleyicili(string app, string yukleyici)
    {
        string dosya = Path.Combine(app, "resources", "app.asar");
        try { return File.Exists(dosya) && new FileInfo(dosya).Length < 65536 && Encoding.UTF8.GetString(File.ReadAllBytes(dosya)).Replace("\r\n", "\n").Contains(yukleyici.Replace("\r\n", "\n").Trim()); }
        catch { return false; }
    }
    /// <summary>
    /// Deletes client files the manifest no longer lists, but only when every patched version
    /// already carries the current loader. If any patched version is stale, nothing is removed.
    /// With no patched versions the check passes. Names are compared case-insensitively, and any
    /// failure, including a missing yukleyici.js, deletes nothing.
    /// </summary>
    static void EskiDosyalariTemizle(IEnumerable<string> gecerli)
    {
        try
        {
            string yukleyici = File.ReadAllText(Path.Combine(Istemci, "yukleyici.js"));
            if (!AppKlasorleri().Where(Yukleyicili).All(a => GuncelYukleyicili(a, yukleyici))) return;
            HashSet<string> tut = new HashSet<string>(gecerli, StringComparer.OrdinalIgnoreCase);
            foreach (string d in Directory.GetFiles(Istemci))
            {
                if (tut.Contains(Path.GetFileName(d))) continue;
                try { File.Delete(d); } catch { }
            }
        }
        catch { }
    }
    static void YukleyiciKoy(string app, string yukleyici)
    {
        string kaynak = Path.Combine(app, "resources");
        string asar = Path.Combine(kaynak, "app.asar");
        string y = Path.Combine(kaynak, "_app.asar");
        // The original is moved aside only the first time. On a re-patch _app.asar already exists
        // and app.asar is simply overwritten, so repeated patching never replaces the saved
        // original with the loader.
        if (!File.Exists(y)) File.Move(asar, y);
        AsarYaz(asar, new Dictionary<string, byte[]> {
            { "index.js", Encoding.UTF8.GetBytes(yukleyici) },
            { "package.json", Encoding.UTF8.GetBytes("{\n\t\"name\": \"discord\",\n\t\"main\": \"index.js\"\n}\n") }
        });
        // Removes a leftover resources\app folder; a failure here does not undo the patch.
        try { if (Directory.Exists(Path.Combine(kaynak, "app"))) Directory.Delete(Path.Combine(kaynak, "app"), true); }
        catch { }
    }

    /// <summary>
    /// Only the newest version folder is checked, together with kopru.js in the client folder.
    /// </summary>
    public static bool Kurulu { get { string a = SonApp(); return a != null && File.Exists(Path.Combine(Istemci, "kopru.js")) && Yukleyicili(a); } }
    public static bool EskiVencordVar
    {
        get
        {
            if (Directory.Exists(EskiVencord)) return true;
            // Another patch is assumed when a version has a moved-aside _app.asar but its app.asar
            // lacks the marker.
            return AppKlasorleri().Any(d => File.Exists(Path.Combine(d, "resources", "_app.asar")) && !Yukleyicili(d));
        }
    }
    public static bool DiscordAcik { get { return Process.GetProcessesByName("Discord").Length > 0; } }
    /// <summary>
    /// The bridge counts as live while Discord runs and kopru.json's "zaman" (Unix ms) is under 15
    /// s old. For example, a value of 990000 read at 1000000 gives a difference of 10000, which is
    /// below 15000, so the bridge is live. A missing or unparsable file means not live.
    /// </summary>
    public static bool KopruCanli
    {
        get
        {
            try
            {
                long zaman = Convert.ToInt64(Veri.Json(File.ReadAllText(Path.Combine(Kok, "kopru.json")))["zaman"]);
                return DiscordAcik && DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - zaman < 15000;
            }
            catch { return false; }
        }
    }

    /// <summary>
    /// Plugin toggles kept for Uygula to write into settings.json; this path is used when the
    /// bridge is not live.
    /// </summary>
    static readonly Dictionary<string, bool> bekleyenEklenti = new Dictionary<string, bool>();
    /// <summary>
    /// Theme toggles waiting either for Uygula (offline) or for SonucOku to confirm them (live).
    /// Until then, Temalar overlays them on the saved list.
    /// </summary>
    static readonly Dictionary<string, bool> bekleyenTema = new Dictionary<string, bool>();
    /// <summary>
    /// Plugin toggles sent to the live bridge and not yet confirmed; every new request carries them
    /// again.
    /// </summary>
    static readonly Dictionary<string, bool> canliEklenti = new Dictionary<string, bool>();
    static readonly HashSet<string> yenidenGerekli = new HashSet<string>();
    /// <summary>
    /// Cache from path to (last write UTC, sha256), used by Ozet.
    /// </summary>
    static readonly Dictionary<string, Tuple<DateTime, string>> yerelOzet = new Dictionary<string, Tuple<DateTime, string>>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Increases with every request; a sonuc.json whose "no" differs from it is ignored.
    /// </summary>
    static long istekNo;
    /// <summary>
    /// Set when client files were replaced while Discord was running; cleared once Discord closes
    /// or is restarted.
    /// </summary>
    static bool guncellemeBekliyor;
    public static bool Bekliyor { get { return bekleyenEklenti.Count + bekleyenTema.Count + yenidenGerekli.Count > 0 || guncellemeBekliyor; } }
    public static bool SadeceGuncelleme
    {
        // True when the client update is the only thing waiting: no pending toggles, no restart
        // reason other than "@istemci", and either the update flag or "@istemci" set. All() is
        // true on an empty set.
        get { return bekleyenEklenti.Count + bekleyenTema.Count == 0 && yenidenGerekli.All(x => x == "@istemci") && (guncellemeBekliyor || yenidenGerekli.Contains("@istemci")); }
    }

    /// <summary>
    /// Rehashes only when the file's last write time differs from the cached one. The lock covers
    /// only dictionary access, so two threads can hash the same file at once and both store the
    /// same result.
    /// </summary>
    static string Ozet(string yol)
    {
        DateTime zaman = File.GetLastWriteTimeUtc(yol);
        lock (yerelOzet)
        {
            Tuple<DateTime, string> e;
            if (yerelOzet.TryGetValue(yol, out e) && e.Item1 == zaman) return e.Item2;
        }
        string ozet = CfSite.Sha256(File.ReadAllBytes(yol));
        lock (yerelOzet) yerelOzet[yol] = Tuple.Create(zaman, ozet);
        return ozet;
    }
    /// <summary>
    /// Compares the site manifest to the local client files by sha256 and returns true only when
    /// files were replaced. It returns false when the client is not installed, the manifest cannot
    /// be fetched, a name is invalid, or a download or copy fails.
    /// </summary>
    public static bool Guncelle()
    {
        if (!Kurulu || !Directory.Exists(Istemci)) return false;
        Dictionary<string, object> sonuc;
        try { sonuc = Veri.Json(CfSite.Metin("/api/discord/istemci")); } catch { return false; }
        List<Dictionary<string, object>> degisenler = new List<Dictionary<string, object>>();
        foreach (Dictionary<string, object> d in Veri.Liste(sonuc, "dosyalar"))
        {
            string ad = Veri.S(d, "yol");
            // Names may only contain letters, digits, '_', '.' and '-'. A single bad name aborts
            // the whole update before anything is downloaded.
            if (!Regex.IsMatch(ad, "^[A-Za-z0-9_.\\-]+$")) return false;
            string yol = Path.Combine(Istemci, ad);
            // A hashing error falls through, so that file is downloaded again.
            try { if (File.Exists(yol) && Ozet(yol) == Veri.S(d, "sha256")) continue; } catch { }
            degisenler.Add(d);
        }
        // Lists every manifest name, unchanged files included, so that cleanup keeps all of them.
        List<string> gecerli = Veri.Liste(sonuc, "dosyalar").Select(d => Veri.S(d, "yol")).ToList();
        if (degisenler.Count == 0)
        {
            EskiDosyalariTemizle(gecerli);
            return false;
        }
        // Changed files are downloaded into a staging folder first and copied over only after
        // every download succeeds, so a failed download leaves the client folder untouched.
        string hazir = Path.Combine(Kok, "istemci.guncel");
        try
        {
            if (Directory.Exists(hazir)) Directory.Delete(hazir, true);
            Directory.CreateDirectory(hazir);
            foreach (Dictionary<string, object> d in degisenler)
            {
                string ad = Veri.S(d, "yol");
                // Passes the manifest's sha256 and "boy" size along with each download.
                CfSite.IndirDosyaya("/veri/discord/istemci/" + Uri.EscapeDataString(ad), Path.Combine(hazir, ad), Veri.S(d, "sha256"), Convert.ToInt64(d["boy"]), null);
            }
            foreach (Dictionary<string, object> d in degisenler)
            {
                string ad = Veri.S(d, "yol");
                File.Copy(Path.Combine(hazir, ad), Path.Combine(Istemci, ad), true);
            }
            Directory.Delete(hazir, true);
        }
        catch { return false; }
        // A new loader template means every version folder is patched again with it; errors per
        // folder are ignored.
        if (degisenler.Any(d => Veri.S(d, "yol") == "yukleyici.js"))
        {
            try
            {
                string sablon = File.ReadAllText(Path.Combine(Istemci, "yukleyici.js"));
                foreach (string app in AppKlasorleri()) { try { YukleyiciKoy(app, sablon); } catch { } }
            }
            catch { }
        }
        EskiDosyalariTemizle(gecerli);
        // The running Discord still has the old files loaded, so the update is flagged until
        // Discord restarts.
        if (DiscordAcik) guncellemeBekliyor = true;
        return true;
    }
    /// <summary>
    /// Cached parse of settings.json; ayarZamani holds the file's last write time when it was read,
    /// and resetting it to MinValue makes the next Ayar call reread an existing file.
    /// </summary>
    static Dictionary<string, object> ayar = new Dictionary<string, object>();
    static DateTime ayarZamani = DateTime.MinValue;
    static Dictionary<string, object> Ayar()
    {
        try
        {
            DateTime zaman = File.Exists(AyarDosyasi) ? File.GetLastWriteTimeUtc(AyarDosyasi) : DateTime.MinValue;
            // A missing file gives an empty dictionary. If parsing throws, the previous dictionary
            // stays in use until the file changes again.
            if (zaman != ayarZamani) { ayarZamani = zaman; ayar = zaman == DateTime.MinValue ? new Dictionary<string, object>() : (Veri.Json(File.ReadAllText(AyarDosyasi)) ?? new Dictionary<string, object>()); }
        }
        catch { }
        return ayar;
    }
    /// <summary>
    /// Uses plugins.&lt;name&gt;.enabled when it is a bool; otherwise it uses the catalog default
    /// for "dc:"+name, or false when the catalog has no such plugin.
    /// </summary>
    static bool DosyadaEklenti(string ad)
    {
        object v;
        if (Veri.Alt(Veri.Alt(Ayar(), "plugins"), ad).TryGetValue("enabled", out v) && v is bool) return (bool)v;
        KatalogOge o = Veri.Bul("dc:" + ad);
        return o != null && o.Varsayilan;
    }
    static List<string> DosyadaTemalar()
    {
        object o;
        // Anything other than a JSON array under enabledThemes counts as no themes.
        if (!Ayar().TryGetValue("enabledThemes", out o) || !(o is object[])) return new List<string>();
        return ((object[])o).Select(x => x.ToString()).ToList();
    }
    /// <summary>
    /// Precedence runs from an unconfirmed live toggle, to a pending offline toggle, to the saved
    /// state.
    /// </summary>
    public static bool EklentiAcik(string ad) { bool v; return canliEklenti.TryGetValue(ad, out v) ? v : (bekleyenEklenti.TryGetValue(ad, out v) ? v : DosyadaEklenti(ad)); }
    public static bool TemaAcik(string dosya) { return Temalar().Contains(dosya); }
    static List<string> Temalar()
    {
        List<string> t = DosyadaTemalar();
        // Each toggled theme is removed and then re-added only when on. An enabled theme therefore
        // moves to the end of the list and is never listed twice.
        foreach (KeyValuePair<string, bool> b in bekleyenTema) { t.Remove(b.Key); if (b.Value) t.Add(b.Key); }
        return t;
    }
    public static int AcikTemaSayisi { get { return Temalar().Count; } }
    /// <summary>
    /// Ids carry a kind prefix: "dcx:" is a custom plugin (restart only), "dc:" a plugin, "dct:" a
    /// local theme file name, and "dcs:" a site theme mapped to its file name. Any other prefix
    /// gives false.
    /// </summary>
    public static bool Bekleyen(string id)
    {
        if (id.StartsWith("dcx:")) return yenidenGerekli.Contains("@ozel:" + id.Substring(4));
        if (id.StartsWith("dc:")) { string a = id.Substring(3); return bekleyenEklenti.ContainsKey(a) || yenidenGerekli.Contains(a); }
        if (id.StartsWith("dct:")) return bekleyenTema.ContainsKey(id.Substring(4));
        return id.StartsWith("dcs:") && bekleyenTema.ContainsKey(SiteTemaDosyasi(id.Substring(4)));
    }
    static void IstekGonder(Dictionary<string, bool> eklentiler, List<string> temalar)
    {
        // Takes the larger of the previous number plus one and the current Unix ms. For example, a
        // previous 1700 at clock 1500 gives 1701, so numbers keep rising even if the clock goes
        // back.
        istekNo = Math.Max(istekNo + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        // A new request replaces one the bridge has not read yet, so it carries every live toggle
        // still waiting for its answer.
        foreach (KeyValuePair<string, bool> b in canliEklenti) eklentiler[b.Key] = b.Value;
        Dictionary<string, object> istek = new Dictionary<string, object> { { "no", istekNo }, { "eklentiler", eklentiler } };
        if (temalar != null) istek["temalar"] = temalar;
        Directory.CreateDirectory(Kok);
        // The request is written to a side file and then moved into place, so the bridge never
        // reads a half-written istek.json.
        File.WriteAllText(Path.Combine(Kok, "istek.json.yeni"), new JavaScriptSerializer().Serialize(istek));
        if (File.Exists(Path.Combine(Kok, "istek.json"))) File.Delete(Path.Combine(Kok, "istek.json"));
        File.Move(Path.Combine(Kok, "istek.json.yeni"), Path.Combine(Kok, "istek.json"));
    }
    /// <summary>
    /// If the bridge is live, the toggle is sent at once and kept until confirmed. If not, toggling
    /// back to the saved value cancels the pending entry. The entry is written immediately only
    /// when Discord is closed; otherwise it waits for Denetle or YenidenBaslat.
    /// </summary>
    public static void EklentiDegistir(string ad, bool v)
    {
        if (DiscordAcik && KopruCanli)
        {
            canliEklenti[ad] = v;
            IstekGonder(new Dictionary<string, bool> { { ad, v } }, null);
        }
        else
        {
            if (v == DosyadaEklenti(ad)) bekleyenEklenti.Remove(ad); else bekleyenEklenti[ad] = v;
            if (!DiscordAcik) Uygula();
        }
    }
    public static void TemaDegistir(string dosya, bool v)
    {
        if (DiscordAcik && KopruCanli)
        {
            // The bridge receives the complete theme list, not just the one change.
            List<string> temalar = Temalar();
            temalar.Remove(dosya);
            if (v) temalar.Add(dosya);
            // Kept pending even on the live path, so Temalar shows the new state until SonucOku
            // confirms it.
            bekleyenTema[dosya] = v;
            IstekGonder(new Dictionary<string, bool>(), temalar);
        }
        else
        {
            if (v == DosyadaTemalar().Contains(dosya)) bekleyenTema.Remove(dosya); else bekleyenTema[dosya] = v;
            if (!DiscordAcik) Uygula();
        }
    }
    public static void TopluTema(Dictionary<string, bool> d)
    {
        // The target list is built from the current effective state with every change applied,
        // before deciding which path to take.
        List<string> temalar = Temalar();
        foreach (KeyValuePair<string, bool> b in d) { temalar.Remove(b.Key); if (b.Value) temalar.Add(b.Key); }
        if (DiscordAcik && KopruCanli)
        {
            foreach (KeyValuePair<string, bool> b in d) bekleyenTema[b.Key] = b.Value;
            IstekGonder(new Dictionary<string, bool>(), temalar);
        }
        else
        {
            List<string> a = DosyadaTemalar();
            foreach (KeyValuePair<string, bool> b in d)
                if (b.Value == a.Contains(b.Key)) bekleyenTema.Remove(b.Key); else bekleyenTema[b.Key] = b.Value;
            if (!DiscordAcik) Uygula();
        }
    }
    /// <summary>
    /// For each catalog theme that lists replacements in Yerine ("dcs:" site theme ids or "dosya:"
    /// file names), checks whether any replaced file is enabled. If so, it downloads the catalog
    /// theme and plans to enable its file and disable the replaced ones. For example, Yerine
    /// ["dosya:old.theme.css"] with old.theme.css on gives {site file: true, "old.theme.css":
    /// false}. Returns null when not installed or when there is nothing to change, and download
    /// errors propagate.
    /// </summary>
    public static Dictionary<string, bool> TemaGocuHazirla()
    {
        if (!Kurulu) return null;
        Dictionary<string, bool> cevrilecek = null;
        List<string> acik = Temalar();
        foreach (KatalogOge t in Veri.DiscordTemalar.Where(t => t.Yerine.Length > 0).ToList())
        {
            List<string> dosyalar = t.Yerine.Select(i => i.StartsWith("dcs:") ? SiteTemaDosyasi(i.Substring(4)) : (i.StartsWith("dosya:") ? i.Substring(6) : null)).Where(f => f != null && acik.Contains(f)).ToList();
            if (dosyalar.Count == 0) continue;
            SiteTemaIndir(t);
            if (cevrilecek == null) cevrilecek = new Dictionary<string, bool>();
            cevrilecek[SiteTemaDosyasi(t.Id.Substring(4))] = true;
            foreach (string d in dosyalar) cevrilecek[d] = false;
        }
        return cevrilecek;
    }
    public static void TemaGocuUygula(Dictionary<string, bool> d)
    {
        // Toggles are recorded first; the file deletions below only act on the disabled entries.
        TopluTema(d);
        foreach (KeyValuePair<string, bool> k in d)
        {
            // Only disabled site themes (the "quaranix-" prefix) are deleted along with their
            // script. User theme files are only turned off.
            if (k.Value || !k.Key.StartsWith("quaranix-")) continue;
            // For example, "quaranix-abc.theme.css" gives id "abc".
            string id = k.Key.Substring("quaranix-".Length).Replace(".theme.css", "");
            foreach (string f in new[] { k.Key, SiteTemaBetigi(id) })
                try { File.Delete(Path.Combine(TemaKlasoru, f)); } catch { }
        }
    }
    /// <summary>
    /// Runs only while something awaits an answer: unconfirmed live plugin toggles, or theme
    /// toggles with the bridge live. It returns true once a sonuc.json for the latest request
    /// number is read. Any read or parse error returns false.
    /// </summary>
    public static bool SonucOku()
    {
        if (canliEklenti.Count == 0 && !(KopruCanli && bekleyenTema.Count > 0)) return false;
        try
        {
            Dictionary<string, object> o = Veri.Json(File.ReadAllText(Path.Combine(Kok, "sonuc.json")));
            // An answer to an older request is ignored, so it cannot clear toggles a newer request
            // still carries.
            if (Convert.ToInt64(o["no"]) != istekNo) return false;
            object li;
            if (o.TryGetValue("yeniden", out li) && li is object[]) foreach (object x in (object[])li) yenidenGerekli.Add(x.ToString());
            canliEklenti.Clear();
            // Theme toggles are dropped only if the bridge is still live; otherwise they stay
            // pending for Uygula.
            if (KopruCanli) bekleyenTema.Clear();
            // The bridge may have changed settings.json, so the cached copy is reread on next use.
            ayarZamani = DateTime.MinValue;
            return true;
        }
        catch { return false; }
    }
    /// <summary>
    /// Sets settings.json "transparent" to true exactly when a saved enabled site theme is marked
    /// Seffaf, and writes only when the value differs. It reads the saved theme list, so it has to
    /// run after Uygula has written pending themes. It does nothing without catalog themes or a
    /// settings file.
    /// </summary>
    static void SeffafAyarla()
    {
        try
        {
            if (Veri.DiscordTemalar.Count == 0 || !File.Exists(AyarDosyasi)) return;
            Dictionary<string, object> ayar = Veri.Json(File.ReadAllText(AyarDosyasi));
            if (ayar == null) return;
            HashSet<string> acik = new HashSet<string>(DosyadaTemalar());
            bool hedef = Veri.DiscordTemalar.Any(o => o.Seffaf && acik.Contains(SiteTemaDosyasi(o.Id.Substring(4))));
            object mevcut;
            bool suanki = ayar.TryGetValue("transparent", out mevcut) && mevcut is bool && (bool)mevcut;
            if (suanki == hedef) return;
            ayar["transparent"] = hedef;
            AyarYaz(ayar);
        }
        catch { }
    }
    /// <summary>
    /// Maps each custom plugin name to its on/off bool.
    /// </summary>
    static string OzelAyarDosyasi { get { return Path.Combine(Kok, "eklentiler.json"); } }
    static Dictionary<string, object> OzelAyar()
    {
        try { return File.Exists(OzelAyarDosyasi) ? (Veri.Json(File.ReadAllText(OzelAyarDosyasi)) ?? new Dictionary<string, object>()) : new Dictionary<string, object>(); }
        catch { return new Dictionary<string, object>(); }
    }
    public static bool OzelEklentiAcik(string id)
    {
        object v;
        return OzelAyar().TryGetValue(id, out v) && v is bool && (bool)v;
    }
    /// <summary>
    /// Enabling needs a catalog sha256. The file is downloaded only when missing or its hash
    /// differs, is checked before being written, and replaces the old copy through a side file.
    /// Disabling leaves the file in place. A failed check throws, and the saved state is left
    /// unchanged.
    /// </summary>
    public static void OzelEklenti(KatalogOge o, bool v)
    {
        if (o == null) return;
        string ad = o.Id.Substring(4);
        if (v)
        {
            string dosya = Path.Combine(Kok, "eklentiler", ad + ".js");
            if (o.Sha == "") throw new Exception("Eklenti doğrulanamadı.");
            if (!File.Exists(dosya) || CfSite.Sha256(File.ReadAllBytes(dosya)) != o.Sha)
            {
                byte[] bayt = CfSite.Indir(o.Dosya, 15000);
                if (CfSite.Sha256(bayt) != o.Sha) throw new Exception("Eklenti doğrulanamadı.");
                Directory.CreateDirectory(Path.GetDirectoryName(dosya));
                File.WriteAllBytes(dosya + ".yeni", bayt);
                if (File.Exists(dosya)) File.Replace(dosya + ".yeni", dosya, null);
                else File.Move(dosya + ".yeni", dosya);
            }
        }
        Dictionary<string, object> ayar = OzelAyar();
        object onceki;
        // A change counts when there was no previous bool or it differed.
        bool degisti = !ayar.TryGetValue(ad, out onceki) || !(onceki is bool) || (bool)onceki != v;
        ayar[ad] = v;
        // With a live bridge, a reload-needing plugin flips its "@ozel:" restart entry, so
        // switching it back cancels the restart.
        if (degisti && o.Yenile && DiscordAcik && KopruCanli)
        {
            if (yenidenGerekli.Contains("@ozel:" + ad)) yenidenGerekli.Remove("@ozel:" + ad);
            else yenidenGerekli.Add("@ozel:" + ad);
        }
        // An unchanged value is not rewritten unless the file does not exist yet.
        if (!degisti && File.Exists(OzelAyarDosyasi)) return;
        Directory.CreateDirectory(Kok);
        File.WriteAllText(OzelAyarDosyasi + ".yeni", new JavaScriptSerializer().Serialize(ayar));
        if (File.Exists(OzelAyarDosyasi)) File.Replace(OzelAyarDosyasi + ".yeni", OzelAyarDosyasi, null);
        else File.Move(OzelAyarDosyasi + ".yeni", OzelAyarDosyasi);
    }
    /// <summary>
    /// Re-verifies every enabled custom plugin, downloading a new copy when the catalog hash
    /// changed; a failure for one plugin does not stop the others.
    /// </summary>
    public static void OzelEklentileriGuncelle()
    {
        foreach (KatalogOge o in Veri.DiscordOzelEklentiler.ToList())
            try { if (OzelEklentiAcik(o.Id.Substring(4))) OzelEklenti(o, true); }
            catch { }
    }
    public static string SiteTemaDosyasi(string id) { return "quaranix-" + id + ".theme.css"; }
    public static string SiteTemaBetigi(string id) { return "quaranix-" + id + ".theme.js"; }
    /// <summary>
    /// Sends a navigation request ("git") with the same numbering and file swap as IstekGonder; it
    /// does nothing without a live bridge.
    /// </summary>
    public static void SayfayaGit(string yol)
    {
        if (!DiscordAcik || !KopruCanli) return;
        istekNo = Math.Max(istekNo + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        Dictionary<string, object> istek = new Dictionary<string, object> { { "no", istekNo }, { "git", yol } };
        Directory.CreateDirectory(Kok);
        File.WriteAllText(Path.Combine(Kok, "istek.json.yeni"), new JavaScriptSerializer().Serialize(istek));
        if (File.Exists(Path.Combine(Kok, "istek.json"))) File.Delete(Path.Combine(Kok, "istek.json"));
        File.Move(Path.Combine(Kok, "istek.json.yeni"), Path.Combine(Kok, "istek.json"));
    }
    /// <summary>
    /// Holds the ids of site themes the user has edited; SiteTemaIndir does not overwrite those CSS
    /// files.
    /// </summary>
    static string DuzenlenenDosyasi { get { return Path.Combine(Kok, "duzenlenen.json"); } }
    public static HashSet<string> Duzenlenenler()
    {
        // The top-level JSON array is wrapped as {"l": ...} so it can be parsed into a dictionary
        // and read by key. Any error gives an empty set.
        try { return new HashSet<string>(File.Exists(DuzenlenenDosyasi) ? Veri.Dizgiler(Veri.Json("{\"l\":" + File.ReadAllText(DuzenlenenDosyasi) + "}"), "l") : new string[0]); }
        catch { return new HashSet<string>(); }
    }
    public static void DuzenlenenYap(string id, bool v)
    {
        HashSet<string> d = Duzenlenenler();
        if (v) d.Add(id); else d.Remove(id);
        Directory.CreateDirectory(Kok);
        File.WriteAllText(DuzenlenenDosyasi, new JavaScriptSerializer().Serialize(d.ToList()));
    }
    /// <summary>
    /// Refreshes every enabled site theme not marked as edited; an error for one theme is ignored.
    /// </summary>
    public static void SiteTemalariniGuncelle()
    {
        if (!Kurulu) return;
        HashSet<string> el = Duzenlenenler();
        foreach (KatalogOge t in Veri.DiscordTemalar.ToList())
        {
            string d = t.Id.Substring(4);
            if (el.Contains(d) || !TemaAcik(SiteTemaDosyasi(d))) continue;
            try { SiteTemaIndir(t); } catch { }
        }
    }
    public static void SiteTemasi(KatalogOge o, bool v)
    {
        if (o == null) return;
        // Downloading comes first, so the file exists before the toggle enables it; disabling
        // keeps the file.
        if (v) SiteTemaIndir(o);
        TemaDegistir(SiteTemaDosyasi(o.Id.Substring(4)), v);
    }
    /// <summary>
    /// Syncs a site theme's script and CSS with the catalog. The script is fetched when the catalog
    /// has one with a hash and the local copy is missing or differs, and it is deleted when the
    /// catalog has none. The CSS is skipped when it exists and is marked as edited. Otherwise it is
    /// fetched when missing or its hash differs. Failed checks throw.
    /// </summary>
    public static void SiteTemaIndir(KatalogOge o)
    {
        bool guncelle = true;
        string dosya = SiteTemaDosyasi(o.Id.Substring(4));
        string yol = Path.Combine(TemaKlasoru, dosya);
        string betikYol = Path.Combine(TemaKlasoru, SiteTemaBetigi(o.Id.Substring(4)));
        if (guncelle && o.Betik != "" && o.BetikSha != "")
            if (!File.Exists(betikYol) || CfSite.Sha256(File.ReadAllBytes(betikYol)) != o.BetikSha)
            {
                byte[] bayt = CfSite.Indir(o.Betik, 15000);
                if (CfSite.Sha256(bayt) != o.BetikSha) throw new Exception("Tema betiği doğrulanamadı.");
                Directory.CreateDirectory(TemaKlasoru); File.WriteAllBytes(betikYol, bayt);
            }
        if (guncelle && o.Betik == "" && File.Exists(betikYol)) try { File.Delete(betikYol); } catch { }
        // The script step above still runs for edited themes; only the CSS is protected.
        if (guncelle && File.Exists(yol) && Duzenlenenler().Contains(o.Id.Substring(4))) guncelle = false;
        if (guncelle)
        {
            if (!File.Exists(yol) || CfSite.Sha256(File.ReadAllBytes(yol)) != o.Sha)
            {
                byte[] bayt = CfSite.Indir(o.Dosya, 15000);
                if (o.Sha != "" && CfSite.Sha256(bayt) != o.Sha) throw new Exception("Tema dosyası doğrulanamadı.");
                Directory.CreateDirectory(TemaKlasoru);
                File.WriteAllBytes(yol, bayt);
            }
        }
    }
    /// <summary>
    /// Writes pending plugin and theme toggles into settings.json and then clears them. It does
    /// nothing when nothing is pending. Read or write errors propagate to the caller and leave the
    /// pending entries in place.
    /// </summary>
    public static void Uygula()
    {
        if (bekleyenEklenti.Count + bekleyenTema.Count == 0) return;
        Dictionary<string, object> ayar = Veri.Json(File.Exists(AyarDosyasi) ? File.ReadAllText(AyarDosyasi) : "{}") ?? new Dictionary<string, object>();
        Dictionary<string, object> eklentiler = Veri.Alt(ayar, "plugins");
        foreach (KeyValuePair<string, bool> b in bekleyenEklenti)
        {
            Dictionary<string, object> e = Veri.Alt(eklentiler, b.Key);
            e["enabled"] = b.Value;
            eklentiler[b.Key] = e;
        }
        ayar["plugins"] = eklentiler;
        object o;
        List<string> temalar = ayar.TryGetValue("enabledThemes", out o) && o is object[] ? ((object[])o).Select(x => x.ToString()).ToList() : new List<string>();
        foreach (KeyValuePair<string, bool> b in bekleyenTema)
        {
            // Same remove-then-add rule as Temalar, so the order matches what the UI showed.
            temalar.Remove(b.Key);
            if (b.Value) temalar.Add(b.Key);
        }
        ayar["enabledThemes"] = temalar;
        AyarYaz(ayar);
        bekleyenEklenti.Clear(); bekleyenTema.Clear();
    }
    static void AyarYaz(Dictionary<string, object> ayar)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(AyarDosyasi));

        // The serializer's default length limit is lifted, so a large settings object still
        // serializes.
        File.WriteAllText(AyarDosyasi + ".yeni", new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(ayar));

        // Deleting before the move lets a fresh file take the name; the side file means a failed
        // write never truncates the existing settings.
        if (File.Exists(AyarDosyasi)) File.Delete(AyarDosyasi);
        File.Move(AyarDosyasi + ".yeni", AyarDosyasi);
        ayarZamani = DateTime.MinValue;
    }

    public static bool Denetle()
    {
        bool sonuc = false;
        if (SonucOku()) sonuc = true;

        bool yeniden = false;
        if (KopruCanli)
        {
            try { Dictionary<string, object> o = Veri.Json(File.ReadAllText(Path.Combine(Kok, "yeniden.json"))); object v; yeniden = o != null && o.TryGetValue("gerek", out v) && v is bool && (bool)v; }
            catch { }
        }
        if (yeniden != yenidenGerekli.Contains("@pencere"))
        {
            if (yeniden) yenidenGerekli.Add("@pencere"); else yenidenGerekli.Remove("@pencere");
            sonuc = true;
        }

        bool istemciEskidi = false;
        if (DiscordAcik)
        {
            try
            {
                // A process whose start time cannot be read counts as MaxValue; if none can be
                // read, the check below stays false. If Discord exits in between, Min on an empty
                // list throws and the catch leaves it false.
                DateTime baslangic = Process.GetProcessesByName("Discord").Select(p => { try { return p.StartTime; } catch { return DateTime.MaxValue; } }).Min();
                DateTime degisti = Directory.Exists(Istemci) ? Directory.GetFiles(Istemci).Select(File.GetLastWriteTime).DefaultIfEmpty(DateTime.MinValue).Max() : DateTime.MinValue;
                // Client files written more than 5 s after the earliest Discord start were not
                // loaded by it. For example, a start at 10:00:00 with a file written at 10:00:07
                // counts as stale, but one written at 10:00:03 does not.
                istemciEskidi = baslangic != DateTime.MaxValue && degisti > baslangic.AddSeconds(5);
            }
            catch { }
        }
        if (istemciEskidi != yenidenGerekli.Contains("@istemci"))
        {
            if (istemciEskidi) yenidenGerekli.Add("@istemci"); else yenidenGerekli.Remove("@istemci");
            sonuc = true;
        }
        if (!DiscordAcik)
        {
            if (yenidenGerekli.Count > 0) { yenidenGerekli.Clear(); sonuc = true; }
            if (guncellemeBekliyor) { guncellemeBekliyor = false; sonuc = true; }
            if (canliEklenti.Count > 0)
            {
                // Toggles the bridge never confirmed become pending, so they reach settings.json.
                foreach (KeyValuePair<string, bool> b in canliEklenti) bekleyenEklenti[b.Key] = b.Value;
                canliEklenti.Clear();
            }
            if (bekleyenEklenti.Count + bekleyenTema.Count > 0)
            {
                try { Uygula(); sonuc = true; } catch { }
            }
        }
        return sonuc;
    }
    /// <summary>
    /// Kills every Discord process for up to 30 rounds, 500 ms apart (about 15 s). It returns an
    /// error message if Discord is still running, otherwise pauses 800 ms and returns null.
    /// </summary>
    static string DiscordKapat(Action<string> durum)
    {
        durum("Discord kapatılıyor...");
        for (int i = 0; i < 30 && DiscordAcik; i++)
        {
            foreach (Process p in Process.GetProcessesByName("Discord")) { try { p.Kill(); } catch { } }
            Thread.Sleep(500);
        }
        if (DiscordAcik) return "Discord kapatılamadı. Görev Yöneticisi'nden kapatıp tekrar dene.";
        Thread.Sleep(800);
        return null;
    }
    public static void DiscorduAc() { if (!DiscordAcik) DiscordAc(); }
    static string DiscordAc()
    {
        try
        {
            // Discord is started through Update.exe with --processStart, from its own folder; an
            // error message is returned instead of thrown.
            Process.Start(new ProcessStartInfo(Path.Combine(DiscordKok, "Update.exe"), "--processStart Discord.exe") { UseShellExecute = false, WorkingDirectory = DiscordKok });
            return null;
        }
        catch (Exception ex) { return "Discord açılamadı: " + ex.Message; }
    }
    /// <summary>
    /// Closes Discord, folds unconfirmed live toggles into pending, clears all restart state,
    /// writes settings and transparency, and reopens Discord. It returns an error message or null.
    /// Errors from Uygula propagate and leave Discord closed.
    /// </summary>
    public static string YenidenBaslat(Action<string> durum)
    {
        string hata = DiscordKapat(durum);
        if (hata != null) return hata;
        durum("Ayarlar yazılıyor...");
        foreach (KeyValuePair<string, bool> b in canliEklenti) bekleyenEklenti[b.Key] = b.Value;
        canliEklenti.Clear(); yenidenGerekli.Clear(); guncellemeBekliyor = false;
        Uygula();
        SeffafAyarla();
        durum("Discord açılıyor...");
        return DiscordAc();
    }
    /// <summary>
    /// Downloads the whole client into istemci.yeni while Discord is still open, and only then
    /// closes it. After that it backs up any other patch, swaps the client folder, turns off
    /// autoUpdate and autoUpdateNotification in settings, and patches every version. It returns a
    /// message on failure, reopening Discord if it was closed, or null when Kurulu holds
    /// afterwards.
    /// </summary>
    public static string Kur(Action<string> durum)
    {
        if (!DiscordVar) return "Bu bilgisayarda Discord bulunamadı.";
        durum("İstemci bilgisi alınıyor...");
        Dictionary<string, object> sonuc;
        try { sonuc = Veri.Json(CfSite.Metin("/api/discord/istemci")); }
        catch (Exception e) { return "QuaraNix sitesine ulaşılamadı (" + CfSite.Adres + "): " + e.Message; }
        List<Dictionary<string, object>> dosyalar = Veri.Liste(sonuc, "dosyalar").ToList();
        if (dosyalar.Count == 0) return "Sitedeki Discord istemcisi boş görünüyor.";
        string yeni = Path.Combine(Kok, "istemci.yeni");
        try
        {
            if (Directory.Exists(yeni)) Directory.Delete(yeni, true);
            Directory.CreateDirectory(yeni);
            foreach (Dictionary<string, object> d in dosyalar)
            {
                string ad = Veri.S(d, "yol");
                // An invalid manifest name stops the install before Discord is touched.
                if (!Regex.IsMatch(ad, "^[A-Za-z0-9_.\\-]+$")) return "Geçersiz istemci dosyası: " + ad;
                durum("İndiriliyor: " + ad);
                CfSite.IndirDosyaya("/veri/discord/istemci/" + Uri.EscapeDataString(ad), Path.Combine(yeni, ad), Veri.S(d, "sha256"), Convert.ToInt64(d["boy"]), null);
            }
        }
        catch (Exception e) { return "İstemci indirilemedi: " + e.Message; }
        string hata = DiscordKapat(durum);
        if (hata != null) return hata;
        try
        {
            durum("Kuruluyor...");
            EskiVencordKaldir();
            if (Directory.Exists(Istemci)) Directory.Delete(Istemci, true);
            // Any previous client folder is deleted first, because Directory.Move needs a free
            // target.
            Directory.Move(yeni, Istemci);
            Dictionary<string, object> settings = (Veri.Json(File.Exists(AyarDosyasi) ? File.ReadAllText(AyarDosyasi) : "{}")) ?? new Dictionary<string, object>();
            settings["autoUpdate"] = false;
            settings["autoUpdateNotification"] = false;
            // Missing plugins and enabledThemes keys are created so that later reads find the
            // expected shapes.
            if (!settings.ContainsKey("plugins")) settings["plugins"] = new Dictionary<string, object>();
            if (!settings.ContainsKey("enabledThemes")) settings["enabledThemes"] = new object[0];
            AyarYaz(settings);
            Directory.CreateDirectory(TemaKlasoru);
            string sablon = File.ReadAllText(Path.Combine(Istemci, "yukleyici.js"));
            foreach (string d in AppKlasorleri()) YukleyiciKoy(d, sablon);
        }
        catch (Exception e) { DiscordAc(); return "Kurulum tamamlanamadı: " + e.Message; }
        durum("Discord açılıyor...");
        DiscordAc();
        return Kurulu ? null : "Kurulum tamamlanamadı görünüyor.";
    }
    /// <summary>
    /// Backs up, under a timestamped folder in Yol.Cf\yedek, the app.asar of each version patched
    /// by something else, and moves the legacy roaming folder there. That app.asar is only copied:
    /// YukleyiciKoy then overwrites it and keeps the existing _app.asar as the original. Two runs
    /// within the same second share one backup folder.
    /// </summary>
    public static void EskiVencordKaldir()
    {
        string yedek = Path.Combine(Yol.Cf, "yedek", "vencord-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"));
        foreach (string d in AppKlasorleri())
        {
            string kaynak = Path.Combine(d, "resources");
            if (File.Exists(Path.Combine(kaynak, "_app.asar")) && !Yukleyicili(d))
            {
                Directory.CreateDirectory(yedek);
                string asar = Path.Combine(kaynak, "app.asar");
                if (File.Exists(asar)) File.Copy(asar, Path.Combine(yedek, Path.GetFileName(d) + "-app.asar"), true);
            }
        }
        if (Directory.Exists(EskiVencord)) { Directory.CreateDirectory(yedek); Directory.Move(EskiVencord, Path.Combine(yedek, "Vencord")); }
    }
    /// <summary>
    /// Restores the original archive only in versions carrying this loader, deletes resources\app
    /// folders and the client folder, and clears toggle and restart state. Settings and themes
    /// under the data folder stay. On failure it reopens Discord and returns the message.
    /// </summary>
    public static string Kaldir(Action<string> durum)
    {
        string hata = DiscordKapat(durum);
        if (hata != null) return hata;
        durum("Kaldırılıyor...");
        try
        {
            foreach (string app in AppKlasorleri())
            {
                string r = Path.Combine(app, "resources");
                if (Yukleyicili(app) && File.Exists(Path.Combine(r, "_app.asar")))
                {
                    File.Delete(Path.Combine(r, "app.asar"));
                    File.Move(Path.Combine(r, "_app.asar"), Path.Combine(r, "app.asar"));
                }
                try { if (Directory.Exists(Path.Combine(r, "app"))) Directory.Delete(Path.Combine(r, "app"), true); } catch { }
            }
            if (Directory.Exists(Istemci)) Directory.Delete(Istemci, true);
        }
        catch (Exception e) { DiscordAc(); return "Kaldırılamadı: " + e.Message; }
        bekleyenEklenti.Clear(); bekleyenTema.Clear(); canliEklenti.Clear(); yenidenGerekli.Clear();
        durum("Discord açılıyor...");
        DiscordAc();
        return null;
    }

	/// <summary>
	/// Runs only when the loader template exists and at least one version is already patched. It
	/// patches versions that have never been patched (no _app.asar) and re-patches versions whose
	/// loader text is outdated. Versions patched by something else (_app.asar present, no marker)
	/// are left alone, and every error is ignored.
	/// </summary>
	public static void SurumleriOnar()
	{
		try
		{
			if (!File.Exists(Path.Combine(Istemci, "yukleyici.js")) ||
                !AppKlasorleri().Any(Yukleyicili))
                return;

			string yukleyici =
				File.ReadAllText(Path.Combine(Istemci, "yukleyici.js"));

			foreach (string app in AppKlasorleri()
				.Where(a =>
					!Yukleyicili(a) &&
					!File.Exists(Path.Combine(a, "resources", "_app.asar"))
				))
			{
				try
				{
					YukleyiciKoy(app, yukleyici);
				}
				catch { }
			}

			foreach (string app in AppKlasorleri()
				.Where(a =>
					Yukleyicili(a) &&
					!GuncelYukleyicili(a, yukleyici) &&
					File.Exists(Path.Combine(a, "resources", "_app.asar"))
				))
			{
				try
				{
					YukleyiciKoy(app, yukleyici);
				}
				catch { }
			}
		}
		catch { }
	}

    public static List<KatalogOge> YerelTemalar()
    {
        List<KatalogOge> liste = new List<KatalogOge>();
        try
        {
            if (!Directory.Exists(TemaKlasoru)) return liste;
            foreach (string yol in Directory.GetFiles(TemaKlasoru, "*.css").OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
            {
                string dosya = Path.GetFileName(yol);
                if (dosya.StartsWith("quaranix-", StringComparison.OrdinalIgnoreCase)) continue;
                string bas = "";
                try { using (var r = new StreamReader(yol)) { char[] k = new char[4000]; int n = r.Read(k, 0, k.Length); bas = new string(k, 0, n); } }
                catch { }
                Match m = Regex.Match(bas, @"@name\s+([^\r\n*]+)");
                Match desc = Regex.Match(bas, @"@description\s+([^\r\n*]+)");
                Match au = Regex.Match(bas, @"@author\s+([^\r\n*]+)");
                // Without @name, the file name without ".css" and ".theme" is used; for example,
                // "dark.theme.css" becomes "dark".
                liste.Add(new KatalogOge { Id = "dct:" + dosya, Ad = m.Success ? m.Groups[1].Value.Trim() : Path.GetFileNameWithoutExtension(dosya).Replace(".theme", ""), Kisa = desc.Success ? desc.Groups[1].Value.Trim() : "Bilgisayarındaki Discord teması", Detay = "Dosya: " + dosya + (au.Success ? " · Yazan: " + au.Groups[1].Value.Trim() : ""), Tur = "css", Uygulama = "discord", Dosya = dosya, Renkler = new[] { R.Hex("#2b2d31"), R.Hex("#5865f2"), R.Hex("#949cf7") } });
            }
        }
        catch { }
        return liste;
    }
    /// <summary>
    /// Builds a backup of plugin enabled flags from settings with pending toggles applied, the
    /// effective theme list, and the CSS file contents. It returns an empty dictionary when no
    /// settings file exists.
    /// </summary>
    public static Dictionary<string, object> YedekVeri()
    {
        Dictionary<string, object> y = new Dictionary<string, object>();
        if (!File.Exists(AyarDosyasi)) return y;
        Dictionary<string, object> ekl = new Dictionary<string, object>();
        foreach (KeyValuePair<string, object> p in Veri.Alt(Ayar(), "plugins"))
        {
            Dictionary<string, object> e = p.Value as Dictionary<string, object>;
            object v;
            if (e != null && e.TryGetValue("enabled", out v) && v is bool) ekl[p.Key] = v;
        }
        foreach (KeyValuePair<string, bool> b in bekleyenEklenti) ekl[b.Key] = b.Value;
        y["eklentiler"] = ekl;
        y["acikTemalar"] = Temalar();
        Dictionary<string, object> tm = new Dictionary<string, object>();
        long boyut = 0;
        if (Directory.Exists(TemaKlasoru))
            foreach (string dosya in Directory.GetFiles(TemaKlasoru, "*.css"))
            {
                FileInfo f = new FileInfo(dosya);
                // Files over 512 KiB are skipped, as is any file that would push the total past 3
                // MiB. A later smaller file can still fit.
                if (f.Length > 512 * 1024 || boyut + f.Length > 3 * 1024 * 1024) continue;
                tm[f.Name] = File.ReadAllText(dosya); boyut += f.Length;
            }
        y["temalar"] = tm;
        return y;
    }
    /// <summary>
    /// Restores theme files and toggles from a YedekVeri dictionary and returns a summary. Only
    /// ".css" names are written, reduced to bare file names. Only bool entries for catalog plugins
    /// are used, and a change is recorded only where it differs from the current effective state.
    /// The count covers plugins enabled in the backup, not the number changed.
    /// </summary>
    public static string YedektenYukle(Dictionary<string, object> y)
    {
        int temaSayi = 0, eklSayi = 0;
        foreach (KeyValuePair<string, object> t in Veri.Alt(y, "temalar"))
        {
            string ad = Path.GetFileName(t.Key);
            if (!ad.EndsWith(".css", StringComparison.OrdinalIgnoreCase) || t.Value == null) continue;
            Directory.CreateDirectory(TemaKlasoru);
            File.WriteAllText(Path.Combine(TemaKlasoru, ad), t.Value.ToString()); temaSayi++;
        }
        Dictionary<string, bool> eklDegisim = new Dictionary<string, bool>();
        foreach (KeyValuePair<string, object> e in Veri.Alt(y, "eklentiler"))
        {
            if (!(e.Value is bool) || Veri.Bul("dc:" + e.Key) == null) continue;
            if ((bool)e.Value != EklentiAcik(e.Key)) eklDegisim[e.Key] = (bool)e.Value;
            if ((bool)e.Value) eklSayi++;
        }
        object ao;
        // Without an acikTemalar array, the theme list is left as it is.
        List<string> acikTemalar = y.TryGetValue("acikTemalar", out ao) && ao is object[] ? ((object[])ao).Select(x => x.ToString()).ToList() : null;
        if (DiscordAcik && KopruCanli)
        {
            foreach (KeyValuePair<string, bool> p in eklDegisim) canliEklenti[p.Key] = p.Value;
            IstekGonder(eklDegisim, acikTemalar);
        }
        else
        {
            foreach (KeyValuePair<string, bool> p in eklDegisim) bekleyenEklenti[p.Key] = p.Value;
            if (acikTemalar != null)
            {
                List<string> onceki = DosyadaTemalar();
                // The union covers both themes to switch on and saved themes missing from the
                // backup, which get switched off.
                foreach (string dosya in acikTemalar.Union(onceki))
                {
                    bool acik = acikTemalar.Contains(dosya);
                    if (acik != onceki.Contains(dosya)) bekleyenTema[dosya] = acik;
                }
            }
            if (!DiscordAcik) Uygula();
        }
        return "Discord: " + eklSayi + " eklenti açık, " + temaSayi + " tema dosyası";
    }
}
