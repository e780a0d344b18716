// Stand-in for the QuaraNix web site (CfSite.Adres): a small working replacement that serves every
// endpoint the program calls, from the data folder beside this file. Sign-in is a plain stand-in for
// the site's Discord sign-in: opening the sign-in URL signs in the account named in ayarlar.json.
//
// Start:  mono QuaraNixSite.exe <port> [data folder]     → listens on http://127.0.0.1:<port>
// The data folder defaults to the nearest folder above the exe holding ayarlar.json (stubs/site).
// The program is pointed at it with QUARANIX_SITE=http://127.0.0.1:<port> (or site.txt beside the exe).
//
// Data folder:
//   ayarlar.json   account that signs in {id, ad, rol, avatar}, erken_erisim [ids],
//                  uyelik {hesapId: {yapimciId: true}}, yeniden_giris [ids]
//   katalog.json   catalog as Veri.cs reads it; packs are listed under uygulamalar.fivem.packler
//                  and their files are whatever lies in veri/fivem/packler/<id>/. "_not" is dropped.
//   videolar.json  YouTube library: {videolar: [{id, baslik, sure, etiketler, anlatim}]}
//   veri/          served under /veri/; every "/veri/..." value in the catalog gets its hash
//                  beside it (dosya/adres → sha256, other keys → <key>_sha256). Missing .png
//                  pictures the catalog names are drawn at start (veri/resim/).
//   indir/         QuaraNix.exe, if a build is placed there (/indir/bilgi, /indir/QuaraNix.exe)
//   durum/         what the site keeps: sessions, profile keys, backups, feedback (made at run time)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

static class Site
{
    static string Kok, VeriKok, DurumKok;
    static readonly JavaScriptSerializer js = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
    static readonly object kilit = new object();
    static Dictionary<string, object> durum;                       // oturumlar, anahtarlar
    static readonly Dictionary<string, Giris> girisler = new Dictionary<string, Giris>();
    static readonly Dictionary<string, DateTime> sonUyelik = new Dictionary<string, DateTime>();
    static readonly Queue<DateTime> aramalar = new Queue<DateTime>();
    static readonly string[] Turler = { "hata", "bug", "oneri", "yorum" };
    const string ErkenErisim = "Bu Discord hesabı QuaraNix erken erişim listesinde değil.";

    class Giris { public DateTime Bitis; public bool Red; public string Token; public Dictionary<string, object> Kullanici; }
    class Cevap { public int Kod = 200; public byte[] Govde; public string Tur = "application/json; charset=utf-8"; }

    static int Main(string[] args)
    {
        int port;
        if (args.Length < 1 || !int.TryParse(args[0], out port)) {
            Console.Error.WriteLine("kullanım: mono QuaraNixSite.exe <port> [veri klasörü]");
            return 2;
        }
        Kok = Path.GetFullPath(args.Length > 1 ? args[1] : KokBul());
        VeriKok = Path.Combine(Kok, "veri");
        DurumKok = Path.Combine(Kok, "durum");
        Directory.CreateDirectory(Path.Combine(VeriKok, "fivem", "paket"));
        Directory.CreateDirectory(Path.Combine(DurumKok, "yedek"));
        durum = (File.Exists(DurumDosyasi) ? Json(File.ReadAllText(DurumDosyasi)) : null) ?? new Dictionary<string, object>();
        ResimleriCiz(Json(File.ReadAllText(Path.Combine(Kok, "katalog.json"))));
        var dinleyici = new HttpListener();
        dinleyici.Prefixes.Add("http://127.0.0.1:" + port + "/");
        dinleyici.Prefixes.Add("http://localhost:" + port + "/");      // CfSite accepts either name
        dinleyici.Start();
        Console.WriteLine("QuaraNix site stand-in: http://127.0.0.1:" + port + "  (veri: " + Kok + ")");
        while (true) {
            var c = dinleyici.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Isle(c));
        }
    }

    static string KokBul()
    {
        for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, "ayarlar.json"))) return d.FullName;
        return AppDomain.CurrentDomain.BaseDirectory;
    }

    static void Isle(HttpListenerContext c)
    {
        Cevap cv;
        try { cv = Yonlendir(c); }
        catch (Exception e) { cv = J(500, new Dictionary<string, object> { { "hata", e.Message } }); }
        Console.WriteLine(c.Request.HttpMethod + " " + c.Request.Url.PathAndQuery + " " + cv.Kod);
        try {
            c.Response.StatusCode = cv.Kod;
            c.Response.ContentType = cv.Tur;
            c.Response.ContentLength64 = cv.Govde.Length;
            c.Response.OutputStream.Write(cv.Govde, 0, cv.Govde.Length);
            c.Response.Close();
        } catch { }
    }

    static Cevap Yonlendir(HttpListenerContext c)
    {
        string yol = c.Request.Url.AbsolutePath, y = c.Request.HttpMethod + " " + yol;
        var hesap = Oturum(c);
        // Katalog ve pack listesi girişsiz de alınır; geçersiz bir oturumla istenirse 401 (/api/ben gibi)
        if (hesap == null && Token(c) != "" && (y == "GET /api/katalog" || y == "GET /api/packler")) return Hata(401, "Oturumun geçersiz; tekrar giriş yap.");
        switch (y) {
            case "POST /api/giris/baslat": return GirisBaslat(c);
            case "GET /api/giris/git": return GirisGit(Sorgu(c, "kod"));
            case "GET /api/giris/durum": return GirisDurum(Sorgu(c, "kod"));
            case "GET /api/katalog": return J(200, Katalog(hesap));
            case "GET /api/packler": return J(200, new Dictionary<string, object> { { "packler", PackListesi(Katalog(hesap)) } });
            case "GET /api/fivem/paket": return J(200, new Dictionary<string, object> { { "dosyalar", Liste(Path.Combine(VeriKok, "fivem", "paket")) } });
            case "GET /api/discord/istemci": return J(200, new Dictionary<string, object> { { "dosyalar", Liste(Path.Combine(VeriKok, "discord", "istemci")) } });
            case "GET /api/arkaplan/ara": return Ara(Sorgu(c, "etiket"), Sorgu(c, "q"), Sorgu(c, "suz") != "0", Sorgu(c, "devam"));
            case "GET /api/arkaplan/etiket": return Etiketler(Sorgu(c, "q"));
            case "GET /indir/bilgi": return IndirBilgi();
            case "GET /indir/QuaraNix.exe": return Dosya(Path.Combine(Kok, "indir", "QuaraNix.exe"));
        }
        if (y.StartsWith("GET /veri/")) return Veri(yol.Substring(6).Split('/').Select(Uri.UnescapeDataString).ToArray(), hesap);
        if (!y.StartsWith("GET /api/") && !y.StartsWith("POST /api/") && !y.StartsWith("PUT /api/")) return Hata(404, "Sayfa yok.");
        // Bundan sonrası giriş ister
        if (hesap == null) return Hata(401, "Oturumun geçersiz; tekrar giriş yap.");
        string id = (string)hesap["id"];
        switch (y) {
            case "GET /api/ben": return J(200, Kullanici(hesap));
            case "POST /api/cikis":
                lock (kilit) { Kayit("oturumlar").Remove(Token(c)); DurumYaz(); }
                return J(200, new Dictionary<string, object> { { "tamam", true } });
            case "PUT /api/yedek": return YedekYaz(id, Govde(c));
            case "GET /api/yedek": return Dosya(Path.Combine(DurumKok, "yedek", id + ".json"), "Bulutta yedeğin yok.");
            case "POST /api/profil/anahtar":
                lock (kilit) {
                    var anahtarlar = Kayit("anahtarlar");
                    if (!anahtarlar.ContainsKey(id)) { anahtarlar[id] = Rastgele(32); DurumYaz(); }
                    return J(200, new Dictionary<string, object> { { "anahtar", anahtarlar[id] }, { "id", id } });
                }
            case "POST /api/geri-bildirim": return GeriBildirim(hesap, Json(Govde(c)));
            case "POST /api/uyelik/yenile": return UyelikYenile(hesap);
        }
        return Hata(404, "Böyle bir istek yok.");
    }

    // ---------------- giriş ----------------

    static Cevap GirisBaslat(HttpListenerContext c)
    {
        string kod = Rastgele(16);
        lock (kilit) girisler[kod] = new Giris { Bitis = DateTime.UtcNow.AddMinutes(10) };
        string adres = c.Request.Url.GetLeftPart(UriPartial.Authority);
        string url = adres + "/api/giris/git?kod=" + kod;
        TarayiciHazirla(url);
        return J(200, new Dictionary<string, object> { { "kod", kod }, { "url", url } });
    }

    // Mono 6.8'de Process.Start(url) (UseShellExecute) xdg-open'a hiç ulaşmaz: yalnız adresin kendisi
    // PATH'te çalıştırılabilir bir dosya olarak bulunursa onu çalıştırır. Bu yüzden verilen her giriş
    // adresi için tarayici/ altında o adla, adresi xdg-open'a veren küçük bir betik bırakılır. tarayici/
    // veri klasöründe değil exe'nin stubs/site'ındadır: stubs/ortam.sh onu PATH'e koyar.
    static void TarayiciHazirla(string url)
    {
        try {
            string dosya = Path.Combine(KokBul(), "tarayici", url);
            Directory.CreateDirectory(Path.GetDirectoryName(dosya));
            File.WriteAllText(dosya, "#!/bin/sh\nexec xdg-open '" + url + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + dosya + "\"").WaitForExit();
        } catch (Exception e) { Console.Error.WriteLine("tarayıcı betiği yazılamadı: " + e.Message); }
    }

    // Tarayıcının açtığı adres: ayarlar.json'daki hesap giriş yapmış sayılır
    static Cevap GirisGit(string kod)
    {
        var ayar = Ayarlar();
        var k = Alt(ayar, "hesap");
        string id = S(k, "id");
        lock (kilit) {
            Giris g;
            if (!girisler.TryGetValue(kod, out g) || g.Bitis < DateTime.UtcNow) return Sayfa(404, "Bu giriş bağlantısının süresi dolmuş; QuaraNix'ten tekrar giriş yap.");
            if (!Regex.IsMatch(id, "^[A-Za-z0-9_]{1,40}$") || !Dizgiler(ayar, "erken_erisim").Contains(id)) {
                g.Red = true;
                return Sayfa(403, ErkenErisim);
            }
            g.Kullanici = new Dictionary<string, object> { { "id", id }, { "ad", S(k, "ad") }, { "rol", S(k, "rol") }, { "avatar", S(k, "avatar") } };
            g.Token = Rastgele(32);
            var oturum = new Dictionary<string, object>(g.Kullanici) { { "zaman", DateTime.UtcNow.Ticks } };
            Kayit("oturumlar")[g.Token] = oturum;
            DurumYaz();
            return Sayfa(200, "Giriş tamam (" + S(k, "ad") + "). QuaraNix'e dönebilirsin.");
        }
    }

    static Cevap GirisDurum(string kod)
    {
        lock (kilit) {
            Giris g;
            if (!girisler.TryGetValue(kod, out g) || g.Bitis < DateTime.UtcNow) return Hata(404, "Giriş süresi doldu.");
            if (g.Red) { girisler.Remove(kod); return Hata(403, ErkenErisim); }
            if (g.Token == null) return J(200, new Dictionary<string, object> { { "bekliyor", true } });
            girisler.Remove(kod);
            return J(200, new Dictionary<string, object> { { "token", g.Token }, { "kullanici", g.Kullanici } });
        }
    }

    static string Token(HttpListenerContext c)
    {
        string a = c.Request.Headers["Authorization"] ?? "";
        return a.StartsWith("Bearer ") ? a.Substring(7) : "";
    }

    // Geçerli oturum; hesap erken erişim listesinden çıkarıldıysa oturum da geçmez
    static Dictionary<string, object> Oturum(HttpListenerContext c)
    {
        string t = Token(c);
        Dictionary<string, object> o;
        lock (kilit) o = Alt(Alt(durum, "oturumlar"), t);
        if (t.Length != 64 || o.Count == 0 || !Dizgiler(Ayarlar(), "erken_erisim").Contains(S(o, "id"))) return null;
        return o;
    }

    // Ayarlardaki hesapsa güncel ad/rol oradan gelir
    static Dictionary<string, object> Kullanici(Dictionary<string, object> oturum)
    {
        var k = Alt(Ayarlar(), "hesap");
        var o = S(k, "id") == S(oturum, "id") ? k : oturum;
        return new Dictionary<string, object> { { "id", S(oturum, "id") }, { "ad", S(o, "ad") }, { "rol", S(o, "rol") }, { "avatar", S(o, "avatar") } };
    }

    // yeniden_giris listesindeki hesap, ayarlar değiştikten sonra bir kez daha giriş yapmalı
    static bool YenidenGirisGerek(Dictionary<string, object> hesap)
    {
        return hesap != null && Dizgiler(Ayarlar(), "yeniden_giris").Contains(S(hesap, "id"))
            && Convert.ToInt64(hesap["zaman"]) < File.GetLastWriteTimeUtc(Path.Combine(Kok, "ayarlar.json")).Ticks;
    }

    static bool Uye(Dictionary<string, object> hesap, string yapimci)
    {
        if (hesap == null || YenidenGirisGerek(hesap)) return false;
        object v;
        return Alt(Alt(Ayarlar(), "uyelik"), S(hesap, "id")).TryGetValue(yapimci, out v) && v is bool && (bool)v;
    }

    static Cevap UyelikYenile(Dictionary<string, object> hesap)
    {
        string id = S(hesap, "id");
        lock (kilit) {
            DateTime son;
            if (sonUyelik.TryGetValue(id, out son) && (DateTime.UtcNow - son).TotalSeconds < 5) return Hata(429, "Çok sık kontrol ettin; birkaç saniye bekle.");
            sonUyelik[id] = DateTime.UtcNow;
        }
        if (YenidenGirisGerek(hesap)) return J(200, new Dictionary<string, object> { { "yenidenGiris", true } });
        var uyelik = Yapimcilar(Json(File.ReadAllText(Path.Combine(Kok, "katalog.json"))))
            .Where(y => S(y, "sunucu") != "").ToDictionary(y => S(y, "id"), y => (object)Uye(hesap, S(y, "id")));
        return J(200, new Dictionary<string, object> { { "uyelik", uyelik } });
    }

    // ---------------- yedek ve geri bildirim ----------------

    static Cevap YedekYaz(string id, string govde)
    {
        var y = Json(govde);
        if (y == null) return Hata(400, "Yedek okunamadı.");
        y["sunucuTarihi"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "Z";
        AtomikYaz(Path.Combine(DurumKok, "yedek", id + ".json"), js.Serialize(y));
        return J(200, new Dictionary<string, object> { { "sunucuTarihi", y["sunucuTarihi"] } });
    }

    static Cevap GeriBildirim(Dictionary<string, object> hesap, Dictionary<string, object> b)
    {
        if (b == null || !Turler.Contains(S(b, "tur"))) return Hata(400, "Bildirim türü geçersiz.");
        if (S(b, "metin").Trim().Length < 3) return Hata(400, "Birkaç kelime yaz.");
        string satir = DateTime.Now.ToString("yyyy-MM-dd HH:mm") + " [" + S(b, "tur") + "] " + S(hesap, "ad") + " (" + S(hesap, "id")
            + ", sürüm " + S(b, "surum") + "): " + S(b, "metin").Trim().Replace("\r", "").Replace("\n", " / ");
        lock (kilit) File.AppendAllText(Path.Combine(DurumKok, "geri-bildirim.txt"), satir + "\n");
        Console.WriteLine("Geri bildirim: " + satir);
        return J(200, new Dictionary<string, object> { { "tamam", true } });
    }

    // ---------------- katalog, pack'ler, dosyalar ----------------

    static Dictionary<string, object> Katalog(Dictionary<string, object> hesap)
    {
        var k = Json(File.ReadAllText(Path.Combine(Kok, "katalog.json")));
        k.Remove("_not");
        var fivem = Alt(Alt(k, "uygulamalar"), "fivem");
        string yamalar = Path.Combine(VeriKok, "fivem", "paket", "quaranix", "yamalar.json");
        var sm = File.Exists(yamalar) ? Regex.Match(File.ReadAllText(yamalar), "\"surum\"\\s*:\\s*\"([^\"]*)\"") : Match.Empty;
        if (sm.Success) fivem["surum"] = sm.Groups[1].Value;
        var packler = Packler(k);
        fivem["packler"] = packler;
        bool yeniden = YenidenGirisGerek(hesap);
        foreach (var y in Yapimcilar(k)) {
            y["pack"] = packler.Count(p => S(p, "yapimci") == S(y, "id"));
            if (S(y, "sunucu") == "") continue;
            y["uye"] = Uye(hesap, S(y, "id"));
            y["yenidenGiris"] = yeniden;
        }
        Ozetle(k);
        return k;
    }

    static List<Dictionary<string, object>> PackListesi(Dictionary<string, object> k)
    {
        return (List<Dictionary<string, object>>)Alt(Alt(k, "uygulamalar"), "fivem")["packler"];
    }

    static IEnumerable<Dictionary<string, object>> Yapimcilar(Dictionary<string, object> k)
    {
        object v;
        var f = Alt(Alt(k, "uygulamalar"), "fivem");
        return f.TryGetValue("yapimcilar", out v) && v is object[] ? ((object[])v).OfType<Dictionary<string, object>>() : new Dictionary<string, object>[0];
    }

    // Kataloğun pack'leri; dosya listesi veri/fivem/packler/<id>/ içindekilerden çıkar
    static List<Dictionary<string, object>> Packler(Dictionary<string, object> k)
    {
        object v;
        var f = Alt(Alt(k, "uygulamalar"), "fivem");
        var l = new List<Dictionary<string, object>>();
        if (!f.TryGetValue("packler", out v) || !(v is IEnumerable)) return l;
        foreach (var p in ((IEnumerable)v).OfType<Dictionary<string, object>>()) {
            var dosyalar = Liste(Path.Combine(VeriKok, "fivem", "packler", S(p, "id")));
            p["boy"] = dosyalar.Sum(d => (long)d["boy"]);
            p["mods"] = dosyalar.Any(d => ((string)d["yol"]).StartsWith("mods/"));
            if (p.ContainsKey("liste")) {
                p["liste"] = "/veri/fivem/packler/" + S(p, "id") + "/liste.json";
                p["liste_sha256"] = Sha256(ListeJson(dosyalar));
            } else p["dosyalar"] = dosyalar;
            l.Add(p);
        }
        return l;
    }

    static byte[] ListeJson(List<Dictionary<string, object>> dosyalar)
    {
        return Encoding.UTF8.GetBytes(js.Serialize(new Dictionary<string, object> { { "dosyalar", dosyalar } }));
    }

    // Bir klasördeki dosyalar: yol (/ ile), boy, küçük harf sha256
    static List<Dictionary<string, object>> Liste(string klasor)
    {
        if (!Directory.Exists(klasor)) return new List<Dictionary<string, object>>();
        return Directory.GetFiles(klasor, "*", SearchOption.AllDirectories)
            .Select(f => f.Substring(klasor.Length + 1).Replace('\\', '/')).OrderBy(y => y, StringComparer.Ordinal)
            .Select(y => new Dictionary<string, object> {
                { "yol", y }, { "boy", new FileInfo(Path.Combine(klasor, y)).Length }, { "sha256", Sha256(File.ReadAllBytes(Path.Combine(klasor, y))) } })
            .ToList();
    }

    // "/veri/..." değerlerinin yanına özetlerini koyar
    static void Ozetle(object o)
    {
        var d = o as Dictionary<string, object>;
        if (d != null) {
            foreach (string k in d.Keys.ToList()) {
                string s = d[k] as string, yol = s != null && s.StartsWith("/veri/") ? VeriYolu(s.Substring(6).Split('/')) : null;
                if (yol != null && File.Exists(yol)) d[k == "dosya" || k == "adres" ? "sha256" : k + "_sha256"] = Sha256(File.ReadAllBytes(yol));
                else if (!(d[k] is string)) Ozetle(d[k]);
            }
        } else if (o is IEnumerable && !(o is string)) foreach (object x in (IEnumerable)o) Ozetle(x);
    }

    static Cevap Veri(string[] p, Dictionary<string, object> hesap)
    {
        if (p.Length >= 3 && p[0] == "fivem" && (p[1] == "depo" || p[1] == "packler")) {
            var k = Katalog(hesap);
            var packler = PackListesi(k).Where(x => p[1] == "depo" || S(x, "id") == p[2]).ToList();
            var izinli = packler.Where(x => Izinli(k, x, hesap)).ToList();
            if (p[1] == "depo") {
                // Ortak depo: dosya özetiyle bulunur
                Func<Dictionary<string, object>, string> bul = x => Liste(Path.Combine(VeriKok, "fivem", "packler", S(x, "id")))
                    .Where(d => (string)d["sha256"] == p[2]).Select(d => Path.Combine(VeriKok, "fivem", "packler", S(x, "id"), (string)d["yol"])).FirstOrDefault();
                string yol = izinli.Select(bul).FirstOrDefault(x => x != null);
                if (yol == null && packler.Any(x => bul(x) != null)) return Hata(403, "Bu pack yapımcının Discord sunucusundakilere açık.");
                return yol != null ? Dosya(yol) : Hata(404, "Dosya yok.");
            }
            if (packler.Count > 0 && izinli.Count == 0) return Hata(403, "Bu pack yapımcının Discord sunucusundakilere açık.");
            if (packler.Count > 0 && p.Length == 4 && p[3] == "liste.json" && packler[0].ContainsKey("liste"))
                return new Cevap { Govde = ListeJson(Liste(Path.Combine(VeriKok, "fivem", "packler", p[2]))) };
        }
        string dosya = VeriYolu(p);
        return dosya != null ? Dosya(dosya) : Hata(404, "Dosya yok.");
    }

    static bool Izinli(Dictionary<string, object> k, Dictionary<string, object> pack, Dictionary<string, object> hesap)
    {
        var y = Yapimcilar(k).FirstOrDefault(x => S(x, "id") == S(pack, "yapimci"));
        return y == null || S(y, "sunucu") == "" || Uye(hesap, S(y, "id"));
    }

    // veri/ dışına çıkan yollar geçmez
    static string VeriYolu(string[] parcalar)
    {
        if (parcalar.Any(x => x == "" || x == "." || x == ".." || x.Contains('\\'))) return null;
        string yol = Path.GetFullPath(Path.Combine(VeriKok, string.Join("/", parcalar)));
        return yol.StartsWith(VeriKok + Path.DirectorySeparatorChar) ? yol : null;
    }

    static Cevap IndirBilgi()
    {
        string exe = Path.Combine(Kok, "indir", "QuaraNix.exe");
        if (!File.Exists(exe)) return Hata(404, "Henüz yayınlanmış bir sürüm yok.");
        string derleme = File.GetLastWriteTime(exe).ToString("yyyy.MM.dd-HHmm", CultureInfo.InvariantCulture);
        return J(200, new Dictionary<string, object> {
            { "sha256", Sha256(File.ReadAllBytes(exe)) }, { "boy", new FileInfo(exe).Length }, { "derleme", derleme }, { "surum", derleme } });
    }

    // ---------------- YouTube arka plan kütüphanesi ----------------

    static Cevap Ara(string etiket, string q, bool suz, string devam)
    {
        if (CokHizli()) return Hata(429, "Çok hızlı arıyorsun; birkaç saniye bekle.");
        var tr = CultureInfo.GetCultureInfo("tr-TR");
        string[] kelimeler = q.ToLower(tr).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var bulunan = Videolar().Where(v => etiket != "" || kelimeler.Length > 0)
            .Where(v => etiket == "" || Dizgiler(v, "etiketler").Contains(etiket))
            .Where(v => kelimeler.All(w => S(v, "baslik").ToLower(tr).Contains(w) || Dizgiler(v, "etiketler").Any(e => e.Contains(w))))
            .Where(v => !suz || !(v.ContainsKey("anlatim") && v["anlatim"] is bool && (bool)v["anlatim"])).ToList();
        int bas;
        if (!int.TryParse(devam, out bas) || bas < 0) bas = 0;
        const int Sayfa = 4;
        var videolar = bulunan.Skip(bas).Take(Sayfa).Select(v => new Dictionary<string, object> { { "id", S(v, "id") }, { "baslik", S(v, "baslik") }, { "sure", S(v, "sure") } }).ToList();
        return J(200, new Dictionary<string, object> { { "videolar", videolar }, { "devam", bas + Sayfa < bulunan.Count ? (bas + Sayfa).ToString() : "" } });
    }

    static Cevap Etiketler(string q)
    {
        if (CokHizli()) return Hata(429, "Çok hızlı arıyorsun; birkaç saniye bekle.");
        q = q.ToLower(CultureInfo.GetCultureInfo("tr-TR"));
        var hepsi = Videolar().SelectMany(v => Dizgiler(v, "etiketler")).Distinct().Where(e => q != "" && e.Contains(q));
        return J(200, new Dictionary<string, object> { { "etiketler", hepsi.OrderBy(e => e.StartsWith(q) ? 0 : 1).ThenBy(e => e, StringComparer.Ordinal).Take(8).ToList() } });
    }

    static IEnumerable<Dictionary<string, object>> Videolar()
    {
        object v;
        var k = Json(File.ReadAllText(Path.Combine(Kok, "videolar.json")));
        return k.TryGetValue("videolar", out v) && v is object[] ? ((object[])v).OfType<Dictionary<string, object>>() : new Dictionary<string, object>[0];
    }

    // YouTube aramasının kotası: 2 saniyede en çok 10 istek
    static bool CokHizli()
    {
        lock (aramalar) {
            while (aramalar.Count > 0 && (DateTime.UtcNow - aramalar.Peek()).TotalSeconds > 2) aramalar.Dequeue();
            if (aramalar.Count >= 10) return true;
            aramalar.Enqueue(DateTime.UtcNow);
            return false;
        }
    }

    // ---------------- resimler ----------------

    // Kataloğun andığı ama olmayan .png resimleri düz renk çizer; video karelerini yan yana dizer
    static void ResimleriCiz(object o)
    {
        var d = o as Dictionary<string, object>;
        if (d != null) {
            bool video = d.ContainsKey("video") && d["video"] is bool && (bool)d["video"];
            foreach (var kv in d.ToList()) {
                string s = kv.Value as string, yol = s != null && s.StartsWith("/veri/") && s.EndsWith(".png") ? VeriYolu(s.Substring(6).Split('/')) : null;
                if (yol != null && !File.Exists(yol)) Ciz(yol, video && kv.Key == "adres" ? d : null);
                else if (s == null) ResimleriCiz(kv.Value);
            }
        } else if (o is IEnumerable && !(o is string)) foreach (object x in (IEnumerable)o) ResimleriCiz(x);
    }

    static void Ciz(string yol, Dictionary<string, object> video)
    {
        int gen = video != null ? Convert.ToInt32(video["kare_gen"]) : 128, yuk = video != null ? Convert.ToInt32(video["kare_yuk"]) : 72;
        int kare = video != null ? Convert.ToInt32(video["kare_sayisi"]) : 1;
        Directory.CreateDirectory(Path.GetDirectoryName(yol));
        using (var b = new Bitmap(gen * kare, yuk))
        using (var g = Graphics.FromImage(b)) {
            g.Clear(Color.Gray);
            b.Save(yol, ImageFormat.Png);
        }
    }

    // ---------------- yardımcılar ----------------

    static string DurumDosyasi { get { return Path.Combine(DurumKok, "durum.json"); } }

    static void DurumYaz() { AtomikYaz(DurumDosyasi, js.Serialize(durum)); }

    static void AtomikYaz(string dosya, string metin)
    {
        lock (kilit) {
            File.WriteAllText(dosya + ".yeni", metin);
            if (File.Exists(dosya)) File.Replace(dosya + ".yeni", dosya, null); else File.Move(dosya + ".yeni", dosya);
        }
    }

    static Dictionary<string, object> Ayarlar()
    {
        try { return Json(File.ReadAllText(Path.Combine(Kok, "ayarlar.json"))) ?? new Dictionary<string, object>(); }
        catch { return new Dictionary<string, object>(); }
    }

    static Dictionary<string, object> Json(string s)
    {
        try { return js.DeserializeObject(s) as Dictionary<string, object>; } catch { return null; }
    }

    static Dictionary<string, object> Alt(Dictionary<string, object> d, string k)
    {
        object v;
        return d != null && d.TryGetValue(k, out v) && v is Dictionary<string, object> ? (Dictionary<string, object>)v : new Dictionary<string, object>();
    }

    // durum.json'un bir bölümü; yoksa açılır
    static Dictionary<string, object> Kayit(string k)
    {
        object v;
        if (!durum.TryGetValue(k, out v) || !(v is Dictionary<string, object>)) durum[k] = v = new Dictionary<string, object>();
        return (Dictionary<string, object>)v;
    }

    static string S(Dictionary<string, object> d, string k)
    {
        object v;
        return d != null && d.TryGetValue(k, out v) && v != null ? v.ToString() : "";
    }

    static string[] Dizgiler(Dictionary<string, object> d, string k)
    {
        object v;
        return d.TryGetValue(k, out v) && v is object[] ? ((object[])v).Select(x => x.ToString()).ToArray() : new string[0];
    }

    static string Sorgu(HttpListenerContext c, string ad)
    {
        foreach (string p in c.Request.Url.Query.TrimStart('?').Split('&')) {
            int i = p.IndexOf('=');
            if (i > 0 && Uri.UnescapeDataString(p.Substring(0, i)) == ad) return Uri.UnescapeDataString(p.Substring(i + 1).Replace('+', ' '));
        }
        return "";
    }

    static string Govde(HttpListenerContext c)
    {
        using (var r = new StreamReader(c.Request.InputStream, Encoding.UTF8)) return r.ReadToEnd();
    }

    static string Rastgele(int bayt)
    {
        var b = new byte[bayt];
        using (var r = RandomNumberGenerator.Create()) r.GetBytes(b);
        return BitConverter.ToString(b).Replace("-", "").ToLowerInvariant();
    }

    static string Sha256(byte[] b)
    {
        using (var sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(b)).Replace("-", "").ToLowerInvariant();
    }

    static Cevap J(int kod, object o) { return new Cevap { Kod = kod, Govde = Encoding.UTF8.GetBytes(js.Serialize(o)) }; }

    static Cevap Hata(int kod, string metin) { return J(kod, new Dictionary<string, object> { { "hata", metin } }); }

    static Cevap Sayfa(int kod, string metin)
    {
        string html = "<!doctype html>\n<meta charset=\"utf-8\"><title>QuaraNix</title>\n<p>" + metin.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") + "</p>\n";
        return new Cevap { Kod = kod, Govde = Encoding.UTF8.GetBytes(html), Tur = "text/html; charset=utf-8" };
    }

    static Cevap Dosya(string yol, string yoksa = "Dosya yok.")
    {
        if (!File.Exists(yol)) return Hata(404, yoksa);
        string uz = Path.GetExtension(yol).ToLowerInvariant();
        string tur = uz == ".json" ? "application/json; charset=utf-8" : uz == ".js" ? "text/javascript; charset=utf-8" : uz == ".css" ? "text/css; charset=utf-8"
            : uz == ".png" ? "image/png" : uz == ".xml" ? "text/xml; charset=utf-8" : "application/octet-stream";
        return new Cevap { Govde = File.ReadAllBytes(yol), Tur = tur };
    }
}
