/*
 * Scans a theme stylesheet's http(s) @import addresses on a pool thread and rewrites each one the
 * server reports as gone (404/410) to the first relocation rule whose candidate address answers.
 * Al is the entry point: it caches one Durum per file path, keyed by the file's last write time,
 * and starts Denetle when that time is new. Var does the network checks through a shared
 * ten-minute cache. All shared state is guarded by kilit, and finished scans raise Degisti.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

/// <summary>
/// Tema CSS'lerindeki kirik internet baglantilarini (@import) arka planda tarar; adresi
/// tasinip 404 veren temalari bilinen yeni adreslerine cekip onarir. Onarilamayan
/// adresler Kayip listesinde toplanir; onarimdan once dosyanin yedegi alinir.
/// </summary>
static class TemaSaglik
{
    /// <summary>
    /// Guards both dictionaries. Network calls and the event are kept outside it so one slow check
    /// does not block other callers.
    /// </summary>
    static readonly object kilit = new object();
    /// <summary>
    /// Paths compare case-insensitively. An entry with Bitti false marks a scan already queued for
    /// that write time.
    /// </summary>
    static readonly Dictionary<string, Durum> durumlar = new Dictionary<string, Durum>(StringComparer.OrdinalIgnoreCase);
    // @import ... ; ve (url(...)) her iki bicim de.
    static readonly Regex IceAktar = new Regex(
        @"@import\s+(?:url\(\s*)?[""']?(https?://[^""')\s;]+)[""']?\s*\)?",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    // Bilinen yer degisiklikleri; rawgit adresleri jsdelivr'e cekilir.
    static readonly Tuple<Regex, string>[] Tasinmalar = new[] {
        T("^https?://codedotspectra\\.github\\.io/", "https://xcruxiex.github.io/"),
        T(@"^https?://discordstyles\.github\.io/([^/]+)/dist/", "https://discordstyles.github.io/$1/"),
        T(@"^https?://cdn\.rawgit\.com/([^/]+)/([^/]+)/([^/]+)/", "https://cdn.jsdelivr.net/gh/$1/$2@$3/"),
        T(@"^https?://rawgit\.com/([^/]+)/([^/]+)/([^/]+)/", "https://cdn.jsdelivr.net/gh/$1/$2@$3/")
    };
    /// <summary>
    /// Maps an address to its definite result and the UTC time it was checked. Only true or false
    /// is ever stored here.
    /// </summary>
    static readonly Dictionary<string, Tuple<bool?, DateTime>> adresler = new Dictionary<string, Tuple<bool?, DateTime>>();

    static Tuple<Regex, string> T(string d, string y)
    {
        return Tuple.Create(new Regex(d, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant), y);
    }

    public static event Action Degisti;

    /// <summary>
    /// Degisme is the UTC write time the result belongs to. Onarilan counts only the rewrites that
    /// were actually written.
    /// </summary>
    public class Durum
    {
        public DateTime Degisme;
        public int Onarilan;
        public List<string> Kayip = new List<string>();
        public bool Bitti;
    }

    public static string YedekKlasoru
    {
        get { return Path.Combine(Yol.Cf, "yedek", "tema-onarim"); }
    }

    /// <summary>Tarama sonucu (null = henuz surluyor). Ilk kez gorulen/degisen temada arka
    /// plan taramasi baslatir; bitince Degisti uretir, pencere listeyi yeniden boyar.</summary>
    public static Durum Al(string yol)
    {
        DateTime degisme;
        try
        {
            if (!File.Exists(yol))
            {
                return null;
            }
            degisme = File.GetLastWriteTimeUtc(yol);
        }
        catch
        {
            return null;
        }
        lock (kilit)
        {
            Durum mevcut;
            // A matching time with Bitti false means a scan is still running, so null is returned
            // and no second scan starts.
            if (durumlar.TryGetValue(yol, out mevcut) && mevcut.Degisme == degisme)
            {
                return mevcut.Bitti ? mevcut : null;
            }
            // This placeholder is stored before the work is queued, so concurrent callers see it
            // and do not queue the same file again.
            durumlar[yol] = new Durum { Degisme = degisme };
        }
        ThreadPool.QueueUserWorkItem(delegate
        {
            Durum sonuc = null;
            try { sonuc = Denetle(yol); }
            catch { }
            lock (kilit)
            {
                // When the scan throws, the entry is dropped so the next Al call retries instead
                // of reporting a result that never came.
                if (sonuc == null)
                {
                    durumlar.Remove(yol);
                }
                else
                {
                    sonuc.Bitti = true;
                    // The write time is read again after a possible rewrite, so the file's own
                    // repair does not trigger a rescan.
                    try { sonuc.Degisme = File.GetLastWriteTimeUtc(yol); } catch { }
                    durumlar[yol] = sonuc;
                }
            }
            // The event is raised on the pool thread after the lock is released, and handler
            // errors are swallowed.
            Action g = Degisti;
            if (g != null) { try { g(); } catch { } }
        });
        return null;
    }

    public static Durum Denetle(string yol)
    {
        Durum sonuc = new Durum();
        string icerik = File.ReadAllText(yol);
        Dictionary<string, string> degisenler = new Dictionary<string, string>();
        foreach (Match m in IceAktar.Matches(icerik))
        {
            string url = m.Groups[1].Value;
            // Each address is checked once per scan, even if it is imported several times.
            if (degisenler.ContainsKey(url) || sonuc.Kayip.Contains(url))
            {
                continue;
            }
            bool? ayakta = Var(url);
            // Only a definite false is repaired. An address that could not be checked is neither
            // rewritten nor added to Kayip.
            if (ayakta != false)
            {
                continue; // var ya da denetlenemedi
            }
            string yeni = null;
            foreach (Tuple<Regex, string> t in Tasinmalar)
            {
                if (!t.Item1.IsMatch(url))
                {
                    continue;
                }
                // The rule is applied at most once. For example, owner, repo and ref segments
                // become owner/repo@ref under the target host.
                string aday = t.Item1.Replace(url, t.Item2, 1);
                if (aday == url)
                {
                    continue;
                }
                // Rules are tried in order, and the first candidate that answers true wins.
                // Candidates returning false or null fall through to Kayip.
                if (Var(aday) == true)
                {
                    yeni = aday;
                    break;
                }
            }
            if (yeni != null)
            {
                degisenler[url] = yeni;
            }
            else
            {
                sonuc.Kayip.Add(url);
            }
        }
        if (degisenler.Count > 0)
        {
            string yeniIcerik = icerik;
            foreach (KeyValuePair<string, string> d in degisenler)
            {
                // Plain string replacement changes every occurrence of the old address, including
                // ones outside @import.
                yeniIcerik = yeniIcerik.Replace(d.Key, d.Value);
            }
            // Tarama surerken dosya degistiyse ezme;
            // bir sonraki Degisme denetiminde yeniden bakilir.
            if (File.ReadAllText(yol) == icerik)
            {
                Directory.CreateDirectory(YedekKlasoru);
                // The backup name uses local time to the second, and an existing backup with the
                // same name is overwritten.
                File.Copy(yol, Path.Combine(YedekKlasoru,
                    Path.GetFileNameWithoutExtension(yol) + "-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".css"), true);
                // The file is written as UTF-8 without a byte order mark.
                File.WriteAllText(yol, yeniIcerik, new UTF8Encoding(false));
                sonuc.Onarilan = degisenler.Count;
            }
        }
        return sonuc;
    }

    /// <summary>Adresin ayakta olup olmadigi: true = var, false = sunucu adresi bilmiyor
    /// (404/410), null = denenemedi (ag yok, zaman asimi, engel). Sonuclar 10 dakika
    /// onbellekte tutulur. Yalnizca kesin sonuclar onbelleklenir; ag dususunde liste sanki
    /// her adres kirikmis gibi kalmaz, baglanti gelince tarama yeniden denenir.</summary>
    public static bool? Var(string url)
    {
        lock (kilit)
        {
            Tuple<bool?, DateTime> onceki;
            // Entries expire after ten minutes but are only replaced, never removed.
            if (adresler.TryGetValue(url, out onceki) && (DateTime.UtcNow - onceki.Item2).TotalMinutes < 10)
            {
                return onceki.Item1;
            }
        }
        bool? sonuc = null;
        try
        {
            HttpWebRequest istek = (HttpWebRequest)WebRequest.Create(url);
            istek.Method = "GET";
            istek.Timeout = 8000;
            istek.ReadWriteTimeout = 8000;
            istek.AllowAutoRedirect = true;
            istek.UserAgent = "QuaraNix";
            using (HttpWebResponse r = (HttpWebResponse)istek.GetResponse())
            {
                // Redirects are followed, so this is the final response's status.
                sonuc = (int)r.StatusCode < 400;
            }
        }
        catch (WebException ex)
        {
            HttpWebResponse r = ex.Response as HttpWebResponse;
            if (r != null)
            {
                int kod = (int)r.StatusCode;
                // Any other error status, timeout or network failure leaves the result null, which
                // is neither cached nor treated as broken.
                if (kod == 404 || kod == 410)
                {
                    sonuc = false; // kesin: sunucu adresi bilmiyor
                }
                r.Close();
            }
        }
        catch { }
        if (sonuc != null)
        {
            lock (kilit)
            {
                adresler[url] = Tuple.Create(sonuc, DateTime.UtcNow);
            }
        }
        return sonuc;
    }
}
