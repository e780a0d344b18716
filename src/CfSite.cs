/*
 * Handles HTTP access to one site whose base address is fixed once, at type initialization. The
 * address comes from an environment variable, then from a text file beside the executable, then
 * from a built-in default. Indir and Metin fetch a whole body into memory, and Istek sends any
 * method with an optional JSON body and returns error responses together with their status code.
 * IndirDosyaya streams a file to disk while hashing it. Indir and IndirDosyaya read Hesap.Token on
 * every call, so a token set later applies to later requests. Paths are appended to the address
 * unchanged, so they must begin with a slash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

// QuaraNix sitesine erişim. İndirilen dosyalar boyut ve SHA-256 ile doğrulanıyor
static class CfSite
{
    /// <summary>
    /// Resolved once, so a change to the variable or the file only takes effect after a restart.
    /// </summary>
    public static readonly string Adres = AdresBul();

    static string AdresBul()
    {
        string ortam = Environment.GetEnvironmentVariable("QUARANIX_SITE");
        if (!string.IsNullOrWhiteSpace(ortam)) {
            return ortam.Trim().TrimEnd('/');
        }
        // Any error while reading the file is swallowed and the code falls through to the default.
        try {
            string dosya = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.txt");
            if (File.Exists(dosya)) {
                string icerik = File.ReadAllText(dosya).Trim().TrimEnd('/');
                if (icerik != "") {
                    return icerik;
                }
            }
        } catch { }
        return "https://menu-portal.example";
    }

    static CfSite()
    {
        // OR-ing keeps whatever protocols are already enabled and adds TLS 1.2 on top of them.
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
    }

    public static byte[] Indir(string yol, int zaman = 15000)
    {
        var iz = (HttpWebRequest)WebRequest.Create(Adres + yol);
        iz.Timeout = zaman;
        iz.ReadWriteTimeout = zaman;
        iz.UserAgent = "QuaraNix";
        // Loopback addresses bypass the system proxy so that a local server is reached directly.
        if (Adres.Contains("127.0.0.1") || Adres.Contains("localhost")) {
            iz.Proxy = null;
        }
        if (Hesap.Token != null) {
            iz.Headers["Authorization"] = "Bearer " + Hesap.Token;
        }
        // A non-success status throws WebException here and does not return a body, so callers
        // must catch it.
        using (var cevap = (HttpWebResponse)iz.GetResponse()) {
            using (var akis = cevap.GetResponseStream()) {
                using (var ms = new MemoryStream()) {
                    akis.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }
    }

    public static string Metin(string yol)
    {
        return Encoding.UTF8.GetString(Indir(yol));
    }

    // HTTP kodunu ve cevabı döndürür: 4xx/5xx cevabı da metin olarak okunuyor
    public static string Istek(string yontem, string yol, string govde, string token, out int kod)
    {
        var iz = (HttpWebRequest)WebRequest.Create(Adres + yol);
        iz.Method = yontem;
        iz.Timeout = 20000;
        iz.ReadWriteTimeout = 30000;
        iz.UserAgent = "QuaraNix";
        if (Adres.Contains("127.0.0.1") || Adres.Contains("localhost")) {
            iz.Proxy = null;
        }
        if (token != null) {
            iz.Headers["Authorization"] = "Bearer " + token;
        }
        // A JSON body gets its exact byte length before it is written. A bodyless request other
        // than GET still declares an explicit zero length.
        if (govde != null) {
            byte[] b = Encoding.UTF8.GetBytes(govde);
            iz.ContentType = "application/json";
            iz.ContentLength = b.Length;
            using (var akis = iz.GetRequestStream()) {
                akis.Write(b, 0, b.Length);
            }
        } else if (yontem != "GET") {
            iz.ContentLength = 0;
        }
        HttpWebResponse cevap;
        try {
            cevap = (HttpWebResponse)iz.GetResponse();
        } catch (WebException e) {
            cevap = e.Response as HttpWebResponse;
            if (cevap == null) {
                throw;
            }
        }
        using (cevap) {
            using (var oku = new StreamReader(cevap.GetResponseStream(), Encoding.UTF8)) {
                kod = (int)cevap.StatusCode;
                return oku.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// Copies the body to hedef in 1 MiB chunks, feeding each chunk to SHA-256 and passing the
    /// running byte total to ilerleme. The download is accepted only when both the byte count and
    /// the lowercase hex hash match boy and ozet. Otherwise the file is deleted and an exception is
    /// thrown.
    /// </summary>
    public static void IndirDosyaya(string yol, string hedef, string ozet, long boy, Action<long> ilerleme)
    {
        var iz = (HttpWebRequest)WebRequest.Create(Adres + yol);
        iz.Timeout = 30000;
        iz.ReadWriteTimeout = 60000;
        iz.UserAgent = "QuaraNix";
        if (Adres.Contains("127.0.0.1") || Adres.Contains("localhost")) {
            iz.Proxy = null;
        }
        if (Hesap.Token != null) {
            iz.Headers["Authorization"] = "Bearer " + Hesap.Token;
        }
        long toplam = 0;
        string hash;
        using (var cevap = (HttpWebResponse)iz.GetResponse()) {
            using (var giris = cevap.GetResponseStream()) {
                using (var cikis = File.Create(hedef))
                using (var sha = SHA256.Create()) {
                    var parca = new byte[1 << 20];
                    int n;
                    while ((n = giris.Read(parca, 0, parca.Length)) > 0) {
                        cikis.Write(parca, 0, n);
                        // TransformBlock with a null output only advances the hash state. The
                        // empty TransformFinalBlock call afterwards completes it, and that is what
                        // makes sha.Hash readable.
                        sha.TransformBlock(parca, 0, n, null, 0);
                        toplam += n;
                        if (ilerleme != null) {
                            ilerleme(toplam);
                        }
                    }
                    sha.TransformFinalBlock(new byte[0], 0, 0);
                    // BitConverter produces "AB-CD-…". Removing the dashes and lowercasing gives
                    // the same form that Sha256 returns, so ozet has to be lowercase hex to match.
                    hash = BitConverter.ToString(sha.Hash).Replace("-", "").ToLowerInvariant();
                }
            }
        }
        if (toplam != boy || hash != ozet) {
            try { File.Delete(hedef); } catch { }
            throw new Exception(Path.GetFileName(hedef) + " doğrulanamadı (bozuk ya da değiştirilmiş)");
        }
    }

    /// <summary>
    /// Uses the same lowercase hex format as IndirDosyaya, so results can be compared directly with
    /// manifest values.
    /// </summary>
    public static string Sha256(byte[] b)
    {
        using (var sha = SHA256.Create()) {
            return BitConverter.ToString(sha.ComputeHash(b)).Replace("-", "").ToLowerInvariant();
        }
    }
}
