/*
 * Keeps the desktop account session (a 64-character token, user id, name and role) encrypted with
 * DPAPI for the current Windows user, and runs the cloud backup round trip. Giris starts a browser
 * login through the site API and polls until a token arrives, then Kaydet persists it. Dogrula
 * later checks the token with the server: on success it refreshes role and name, and on a 401 it
 * wipes local state. Yedekle uploads a serialized snapshot only when its SHA-256 digest differs
 * from the last one sent, YedekAl fetches it back and Uygula applies it. ProfilAnahtariHazirla
 * writes a profile key file under VencordY.Kok, and ProfilSil removes it when the session ends.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Web.Script.Serialization;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.IO.Compression;
using System.Drawing.Drawing2D;

// ---------------- QuaraNix: kendi siteyiyle konuşan hesap katmanı ----------------
// Tüm bulut işi sitenin API'si üzerinden gider. Discord girişi tarayıcıda
// site üzerinden yapılır; masaüstü yalnızca aldığı oturum
// anahtarını ve yedek JSON'unu taşır.
internal static class Hesap
{
    /// <summary>
    /// Girisli tests only whether Token is non-null, and Yedekle and YedekAl use Girisli as their
    /// login check.
    /// </summary>
    public static string Token, Id, Ad; public static volatile bool GirisBekleniyor;
    /// <summary>
    /// SonYedekOzeti lives only in memory and starts as null, so the first Yedekle after a restart
    /// always uploads; SonYedek is a display timestamp that Kaydet persists.
    /// </summary>
    public static string SonYedekOzeti; public static string SonYedek = "";
    public static string Rol = ""; // pro | beta | ""
    public static DateTime GirisZamani = DateTime.MinValue;
    public const int GirisGecerliGun = 3;
    public const string YedekYokMesaji = "Bulutta henüz yedeğin yok.";
    public const string ErkenErisimMesaji = "Bu Discord hesabı QuaraNix erken erişim listesinde değil. Davet için QuaraNix'in sahibine yaz.";
    static string Dosya { get { return Path.Combine(Yol.Cf, "hesap.dat"); } }
    public static string AvatarDosyasi { get { return Path.Combine(Yol.Cf, "avatar.png"); } }
    public static bool Girisli { get { return Token != null; } }
    public static bool GirisEskidi
    {
        // With GirisGecerliGun = 3, a login stamped 72 hours ago or more reports as stale; this is
        // only a flag and does not clear the token.
        get { return Girisli && (DateTime.Now - GirisZamani).TotalDays >= GirisGecerliGun; }
    }

    public static void Yukle()
    {
        try
        {
            if (!File.Exists(Dosya)) return;
            // With CurrentUser scope, a file written by another Windows user or altered on disk
            // fails to decrypt and lands in the catch, which leaves the app logged out.
            byte[] cozuldu = ProtectedData.Unprotect(File.ReadAllBytes(Dosya), null, DataProtectionScope.CurrentUser);
            var o = Veri.Json(Encoding.UTF8.GetString(cozuldu));
            Token = Veri.S(o, "token"); Id = Veri.S(o, "id"); Ad = Veri.S(o, "ad");
            SonYedek = Veri.S(o, "sonYedek"); Rol = Veri.S(o, "rol");
            // A stored token whose length is not 64 is dropped, so Girisli turns false.
            if (Token.Length != 64) Token = null;
            DateTime zaman;
            // Kaydet writes the time as round-trip "o" UTC, and it is converted back to local
            // here. If the file has a valid token but no readable time, the current time is
            // stamped and saved, so the 3-day window starts now.
            if (DateTime.TryParse(Veri.S(o, "girisZamani"), CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out zaman)) GirisZamani = zaman.ToLocalTime();
            else if (Token != null) { GirisZamani = DateTime.Now; Kaydet(); }
        }
        catch { Token = null; } // bozuk hesap dosyasıyla açılmayı asla engellemesin
    }

    /// <summary>
    /// Rewrites the whole account file on every call, turning a null Rol into "". The login time is
    /// stored as UTC ISO 8601, so it parses the same under any culture. It throws on I/O or
    /// encryption failure.
    /// </summary>
    static void Kaydet()
    {
        Directory.CreateDirectory(Yol.Cf);
        var bicim = new JavaScriptSerializer();
        string json = bicim.Serialize(new Dictionary<string, object>
        {
            { "token", Token }, { "id", Id }, { "ad", Ad }, { "sonYedek", SonYedek },
            { "rol", Rol ?? "" },
            { "girisZamani", GirisZamani.ToUniversalTime().ToString("o") }
        });
        byte[] sifreli = ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, DataProtectionScope.CurrentUser);
        File.WriteAllBytes(Dosya, sifreli);
    }

    // Tarayıcıda siteyle (Discord) giriş; siteden oturum anahtarı alır.
    // durum → "tarayıcıda bekleniyor" mesajı; hata varsa anlaşılır metni, başarıda null döner.
    public static string Giris(Action<string> durum)
    {
        int kod;
        Dictionary<string, object> o;
        // The start call returns a one-time request code ("kod") and a login URL.
        try { o = Veri.Json(CfSite.Istek("POST", "/api/giris/baslat", null, null, out kod)); }
        catch (Exception ex) { return "QuaraNix sitesine ulaşılamadı (" + CfSite.Adres + "): " + ex.Message; }
        // On a non-200 or unparseable reply, the server's "hata" text is returned if present,
        // otherwise a generic message.
        if (kod != 200 || o == null) return o != null && Veri.S(o, "hata") != "" ? Veri.S(o, "hata") : "Giriş başlatılamadı.";
        string istek = Veri.S(o, "kod"), url = Veri.S(o, "url");
        // The URL is accepted only under CfSite.Adres or one fixed redirect prefix, because
        // Process.Start with UseShellExecute opens whatever string it is given.
        if (!url.StartsWith(CfSite.Adres + "/") && !url.StartsWith("https://giris.example/api/giris/git?"))
            return "Sitenin verdiği giriş adresi beklenmedik; giriş yapılmadı.";
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception ex) { return "Tarayıcı açılamadı: " + ex.Message; }
        durum("Tarayıcıda Discord ile giriş bekleniyor...");
        // Polls every 2 seconds for up to 5 minutes, about 150 attempts. An exception in one poll
        // is swallowed and the loop tries again.
        DateTime bitis = DateTime.Now.AddMinutes(5);
        while (DateTime.Now < bitis)
        {
            Thread.Sleep(2000);
            try
            {
                var d = Veri.Json(CfSite.Istek("GET", "/api/giris/durum?kod=" + istek, null, null, out kod));
                // 404 means the request code has expired on the server, and 403 means the account
                // is not on the access list.
                if (kod == 404) return "Giriş süresi doldu, tekrar dene.";
                if (kod == 403) return ErkenErisimMesaji;
                if (d != null && Veri.S(d, "token") != "")
                {
                    var kullanici = Veri.Alt(d, "kullanici");
                    Token = Veri.S(d, "token"); Id = Veri.S(kullanici, "id");
                    Ad = Veri.S(kullanici, "ad"); SonYedek = ""; Rol = Veri.S(kullanici, "rol");
                    GirisZamani = DateTime.Now;
                    // The session is saved before the avatar download, so a failed download cannot
                    // lose the login.
                    Kaydet();
                    string avatar = Veri.S(kullanici, "avatar");
                    // An avatar is downloaded only from the Discord CDN prefix, and a failed
                    // download is ignored. Otherwise any old avatar file is deleted.
                    if (avatar.StartsWith("https://cdn.discordapp.com/"))
                    {
                        try { using (var wc = new WebClient()) wc.DownloadFile(avatar, AvatarDosyasi); }
                        catch { }
                    }
                    else { try { File.Delete(AvatarDosyasi); } catch { } }
                    return null;
                }
            }
            catch { }
        }
        return "Giriş 5 dakika içinde tamamlanmadı.";
    }

    // Dönüş: oturum geçerliyse 200; reddedilmişse 401 (yerel oturum ve profil silinir);
    // ağ hatası/erişilemezse 0 (yerel veriye dokunulmaz).
    public static int Dogrula()
    {
        // A missing token counts as rejected, with no network call.
        if (Token == null) return 401;
        try
        {
            int kod;
            var d = Veri.Json(CfSite.Istek("GET", "/api/ben", null, Token, out kod));
            // On success, role and any non-empty name are refreshed and saved, then the profile
            // key file is ensured.
            if (kod == 200 && d != null)
            {
                Rol = Veri.S(d, "rol");
                if (Veri.S(d, "ad") != "") Ad = Veri.S(d, "ad");
                Kaydet();
                ProfilAnahtariHazirla(); return 200;
            }
            // Only an explicit 401 logs the user out. Other codes and exceptions return 0 and
            // leave the local session in place.
            if (kod == 401)
            {
                Token = null; Id = null; Ad = null; Rol = "";
                try { File.Delete(Dosya); } catch { }
                ProfilSil(); return 401;
            }
            return 0; // sunucu/ağ sorunu; yerel veriye dokunma
        }
        catch { return 0; }
    }

    public static void Cikis()
    {
        // The server logout is best-effort; local state is cleared whether or not it succeeds.
        try { if (Token != null) { int kod; CfSite.Istek("POST", "/api/cikis", null, Token, out kod); } }
        catch { }
        Token = null; Id = null; Ad = null; SonYedek = ""; SonYedekOzeti = null; Rol = "";
        try { File.Delete(Dosya); File.Delete(AvatarDosyasi); } catch { }
        ProfilSil();
    }

    // ---------------- Yedekleme ----------------

    public static Dictionary<string, object> YedekTopla()
    {
        // The snapshot holds a fixed format number 1, Veri.Surum, the FiveM "acik" map with
        // Kurulum.Kurulu, and VencordY's data.
        return new Dictionary<string, object>
        {
            { "surum", 1 }, { "program", Veri.Surum },
            { "fivem", new Dictionary<string, object> { { "acik", Veri.AcikHaritasi() }, { "quaranixF", Kurulum.Kurulu } } },
            { "discord", VencordY.YedekVeri() }
        };
    }

    // Hata metni döner; yedek yazıldıysa ya da değişiklik yoksa null.
    // zorla: özet aynı olsa bile yeniden yazar.
    public static string Yedekle(Dictionary<string, object> y, bool zorla)
    {
        if (!Girisli) return "Giriş yapılmadı.";
        // The default JavaScriptSerializer limit of 2,097,152 characters would make Serialize
        // throw on large data.
        var bicim = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        string json = bicim.Serialize(y);
        // The digest covers the exact JSON text. Unchanged content serializes identically, so the
        // method returns null without a request unless zorla is set.
        string ozet = CfSite.Sha256(Encoding.UTF8.GetBytes(json));
        if (!zorla && ozet == SonYedekOzeti) return null;
        int kod;
        try { CfSite.Istek("PUT", "/api/yedek", json, Token, out kod); }
        catch (Exception ex) { return "Yedeklenemedi: " + ex.Message; }
        // A 401 calls Cikis, which wipes the local session and the profile file.
        if (kod == 401) { Cikis(); return "Oturumun kapanmış; tekrar giriş yap."; }
        if (kod != 200) return "Yedeklenemedi (" + kod + ").";
        // The digest and timestamp change only after a 200, so a failed upload is retried next
        // time. A Kaydet failure is ignored because the upload already succeeded.
        SonYedekOzeti = ozet;
        SonYedek = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
        try { Kaydet(); } catch { }
        return null;
    }

    public static string YedekAl(out Dictionary<string, object> y)
    {
        y = null;
        if (!Girisli) return "Giriş yapılmadı.";
        int kod;
        string gövde;
        try { gövde = CfSite.Istek("GET", "/api/yedek", null, Token, out kod); }
        catch (Exception ex) { return "Buluta ulaşılamadı: " + ex.Message; }
        if (kod == 401) { Cikis(); return "Oturumun kapanmış; tekrar giriş yap."; }
        if (kod == 404) return YedekYokMesaji;
        if (kod != 200) return "Yedek alınamadı (" + kod + ").";
        // A 200 body that does not parse leaves y null and reports "Yedek okunamadı.".
        y = Veri.Json(gövde);
        return y != null ? null : "Yedek okunamadı.";
    }

    // Buluttan gelen yedeği yerel olarak uygula
    public static string Uygula(Dictionary<string, object> y)
    {
        var sonuc = new List<string>();
        var fivem = Veri.Alt(y, "fivem"); var acik = Veri.Alt(fivem, "acik");
        // Settings are written even when Kurulum.Kurulu is false. The count includes only values
        // that are boolean true, so {a:true, b:false, c:"x"} reports 1.
        if (acik.Count > 0) { Veri.AyarYaz(new Dictionary<string, object>(acik));
            sonuc.Add("FiveM: " + System.Linq.Enumerable.Count(acik, kv => kv.Value is bool && (bool)kv.Value) + " eklenti/tema açık" + (Kurulum.Kurulu ? "" : " (QuaranixF'i kurunca uygulanır)")); }
        var discord = Veri.Alt(y, "discord");
        // The Discord part is applied only if VencordY.Kurulu is true; otherwise the result
        // explains that a restore is needed after installing.
        if (discord.Count > 0) sonuc.Add(VencordY.Kurulu ? VencordY.YedektenYukle(discord) : "Discord: QuaraNix Discord kurulu değil; kurduktan sonra tekrar geri yükle.");
        return sonuc.Count > 0 ? string.Join("\n", sonuc) : "Yedekte geri yüklenecek bir şey yok.";
    }

    // ---------------- QuaranixF ile oturum eşitleme ----------------

    public static string RolAdi { get { return Rol == "pro" ? "Pro" : Rol == "beta" ? "Beta" : ""; } }
    static string ProfilDosyasi { get { return Path.Combine(VencordY.Kok, "profil.json"); } }

    // Siteden profil anahtarını alıp profil dosyasına yazar; token dosyaya yazılmaz,
    // yalnızca özetinin başı "oturum" olarak saklanır.
    public static void ProfilAnahtariHazirla()
    {
        try
        {
            if (Token == null) { ProfilSil(); return; }
            string oturum;
            using (SHA256 sha = SHA256.Create())
                oturum = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Token))).Replace("-", "").Substring(0, 16).ToLowerInvariant();
            string dosya = ProfilDosyasi;
            if (File.Exists(dosya))
            {
                var mevcut = Veri.Json(File.ReadAllText(dosya));
                // An existing file is kept when id, site and oturum match and its key is 64
                // characters, so Dogrula does not request a new key every time.
                if (mevcut != null && Veri.S(mevcut, "id") == Id && Veri.S(mevcut, "site") == CfSite.Adres
                    && Veri.S(mevcut, "oturum") == oturum && Veri.S(mevcut, "anahtar").Length == 64) return;
            }
            int kod;
            var veri = Veri.Json(CfSite.Istek("POST", "/api/profil/anahtar", null, Token, out kod));
            // Any failed or malformed reply returns early and leaves the current file untouched.
            if (kod != 200 || veri == null || Veri.S(veri, "anahtar").Length != 64) return;
            Directory.CreateDirectory(VencordY.Kok);
            string json = new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "site", CfSite.Adres }, { "anahtar", Veri.S(veri, "anahtar") }, { "id", Veri.S(veri, "id") }, { "oturum", oturum } });
            // The JSON goes to a ".yeni" file first and is then swapped in with File.Replace or
            // File.Move, so readers never see a half-written profile.
            File.WriteAllText(dosya + ".yeni", json);
            if (File.Exists(dosya)) File.Replace(dosya + ".yeni", dosya, null); else File.Move(dosya + ".yeni", dosya);
        }
        catch { }
    }

    public static void ProfilSil()
    {
        try { File.Delete(ProfilDosyasi); } catch { }
    }
}
