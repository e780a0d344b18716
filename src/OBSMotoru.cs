using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

/// <summary>
/// QuaraNix'in OBS motoru (uygulamanın içinde çalışır): OBS'nin ini ve WebSocket ayarlarını okur/yazar,
/// OBS'yi bulur ve açar, OBSBaglanti ile bağlanıp Replay Buffer'ı tutar, OBS'deki panele
/// 127.0.0.1:47555 üzerinden durum verir ve Alt+1 … Alt+0 kısayollarını alır.
/// </summary>
static class OBSMotoru
{
    public static string ObsKlasor { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obs-studio"); } }
    static string WsDosya { get { return Path.Combine(ObsKlasor, "plugin_config", "obs-websocket", "config.json"); } }
    /// <summary>Birleşen kayıtların klasörü: Videolar\QuaraNix.</summary>
    static string KlipKlasoru { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "QuaraNix"); } }

    static readonly object kilit = new object();
    static OBSBaglanti baglanti;
    static string durum = "OBS'ye bağlanılıyor…", islem = "";
    static bool replayAktif, bizBaslattik, obsAcildi;
    static int tampon = -1;
    static Geri geri, sonGeri;

    /// <summary>Alt+n ile başlayan kayıt: n dakika öncesinden başlar, durdurulunca geçmişle birleşir.</summary>
    class Geri { public int Dakika; public DateTime Baslangic = DateTime.Now; public bool Duruyor; public string Gecmis, Kayit; }

    public static bool Calisiyor { get; private set; }

    // ---- ini dosyaları (OBS: [bölüm] ve anahtar=değer satırları, UTF-8) ----

    public static string IniOku(string dosya, string bolum, string anahtar)
    {
        try
        {
            if (!File.Exists(dosya)) return null;
            string b = null;
            foreach (var s in File.ReadAllLines(dosya, Encoding.UTF8))
            {
                var t = s.Trim();
                if (t.StartsWith("[") && t.EndsWith("]")) { b = t.Substring(1, t.Length - 2); continue; }
                int e = t.IndexOf('=');
                if (b == bolum && e > 0 && t.Substring(0, e) == anahtar) return t.Substring(e + 1);
            }
        }
        catch { }
        return null;
    }

    /// <summary>Anahtarı bölümünde değiştirir; yoksa bölümün sonuna, bölüm de yoksa dosyanın sonuna ekler.</summary>
    public static void IniYaz(string dosya, string bolum, string anahtar, string deger)
    {
        var satirlar = File.Exists(dosya) ? File.ReadAllLines(dosya, Encoding.UTF8).ToList() : new List<string>();
        int bas = satirlar.FindIndex(s => s.Trim() == "[" + bolum + "]");
        if (bas < 0)
        {
            if (satirlar.Count > 0 && satirlar[satirlar.Count - 1].Trim() != "") satirlar.Add("");
            satirlar.Add("[" + bolum + "]");
            bas = satirlar.Count - 1;
        }
        int son = bas + 1;
        while (son < satirlar.Count && !satirlar[son].TrimStart().StartsWith("[")) son++;
        int yer = -1;
        for (int i = bas + 1; i < son; i++)
            if (satirlar[i].Trim().StartsWith(anahtar + "=")) { yer = i; break; }
        if (yer >= 0) satirlar[yer] = anahtar + "=" + deger;
        else
        {
            // Bölümün sonundaki boş satırların önüne eklenir.
            while (son > bas + 1 && satirlar[son - 1].Trim() == "") son--;
            satirlar.Insert(son, anahtar + "=" + deger);
        }
        Directory.CreateDirectory(Path.GetDirectoryName(dosya));
        File.WriteAllLines(dosya + ".yeni", satirlar, Encoding.UTF8);
        if (File.Exists(dosya)) File.Delete(dosya);
        File.Move(dosya + ".yeni", dosya);
    }

    // ---- OBS'nin kendisi ----

    static Dictionary<string, object> WsOku()
    {
        try { if (File.Exists(WsDosya)) return Veri.Json(File.ReadAllText(WsDosya)) ?? new Dictionary<string, object>(); }
        catch { }
        return new Dictionary<string, object>();
    }

    /// <summary>obs-websocket'in ayarında sunucu açık değilse (dosya yoksa da) true.</summary>
    public static bool WebSocketKapali()
    {
        object v;
        return !(WsOku().TryGetValue("server_enabled", out v) && v is bool && (bool)v);
    }

    public static bool OBSAcik()
    {
        return Process.GetProcessesByName("obs64").Length + Process.GetProcessesByName("obs32").Length > 0;
    }

    /// <summary>obs64.exe'nin yolu; OBS kurulu değilse null.</summary>
    public static string OBSYolu()
    {
        var yerler = new List<string>();
        try
        {
            using (var k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OBS Studio"))
                if (k != null && k.GetValue("") is string s && s != "") yerler.Add(s);
        }
        catch { }
        foreach (var d in new[] { "ProgramW6432", "ProgramFiles" })
        {
            var p = Environment.GetEnvironmentVariable(d);
            if (!string.IsNullOrEmpty(p)) yerler.Add(Path.Combine(p, "obs-studio"));
        }
        foreach (var y in yerler)
        {
            var exe = Path.Combine(y, "bin", "64bit", "obs64.exe");
            if (File.Exists(exe)) return exe;
        }
        return null;
    }

    /// <summary>
    /// OBS kapalıyken ayarlarını hazırlar: WebSocket sunucusu açık, adresin portunda; geriye dönük
    /// kayıt açıksa bütün profillerde Replay Buffer bu süre ve boyutla açık.
    /// </summary>
    public static void OBSHazirla(int tamponSaniye, bool replayAcik)
    {
        try
        {
            var ws = WsOku();
            int port = 4455;
            try { port = new Uri(OBSAyar.Oku().WsAdres).Port; } catch { }
            ws["server_enabled"] = true;
            ws["server_port"] = port;
            Directory.CreateDirectory(Path.GetDirectoryName(WsDosya));
            File.WriteAllText(WsDosya + ".yeni", new JavaScriptSerializer().Serialize(ws), new UTF8Encoding(false));
            if (File.Exists(WsDosya)) File.Delete(WsDosya);
            File.Move(WsDosya + ".yeni", WsDosya);
        }
        catch { }
        if (!replayAcik) return;
        try
        {
            var profiller = Path.Combine(ObsKlasor, "basic", "profiles");
            if (!Directory.Exists(profiller)) return;
            foreach (var ini in Directory.GetDirectories(profiller).Select(d => Path.Combine(d, "basic.ini")).Where(File.Exists))
                foreach (var b in new[] { "SimpleOutput", "AdvOut" })
                {
                    IniYaz(ini, b, "RecRB", "true");
                    IniYaz(ini, b, "RecRBTime", tamponSaniye.ToString());
                    IniYaz(ini, b, "RecRBSize", TamponMB(tamponSaniye).ToString());
                }
        }
        catch { }
    }

    /// <summary>OBS'yi açar (gizli: tepsiye küçültülmüş). Kurulu değilse ya da açıksa bir şey yapmaz.</summary>
    public static void OBSBaslat(bool gizli)
    {
        var yol = OBSYolu();
        if (yol == null || OBSAcik()) return;
        // OBS kendi klasöründen açılmazsa eklentilerini bulamaz.
        try { Process.Start(new ProcessStartInfo(yol, gizli ? "--minimize-to-tray" : "") { WorkingDirectory = Path.GetDirectoryName(yol), UseShellExecute = false }); }
        catch { }
    }

    /// <summary>Tamponun MB üst sınırı: saniyede ~2.5 MB (20 Mbps) yer, en az 512, en çok 8192.</summary>
    public static int TamponMB(int saniye) { return Math.Min(8192, Math.Max(512, saniye * 5 / 2)); }

    // ---- motor ----

    /// <summary>Motoru bir kez başlatır: panel sunucusu, OBS bağlantı döngüsü ve kısayol penceresi.</summary>
    public static void Baslat()
    {
        lock (kilit) { if (Calisiyor) return; Calisiyor = true; }
        if (OBSAyar.Oku().KopruKurulu) OBSKopru.PaneliYaz();
        new Thread(Sunucu) { IsBackground = true, Name = "QuaraNix-OBS-Panel" }.Start();
        new Thread(() => { while (true) { try { Dongu(); } catch { } Thread.Sleep(Bagli ? 1000 : 3000); } }) { IsBackground = true, Name = "QuaraNix-OBS" }.Start();
        var t = new Thread(() => { try { var p = new OBSTuslari(); var h = p.Handle; Application.Run(); } catch { } }) { IsBackground = true, Name = "QuaraNix-OBS-Tuslar" };
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
    }

    static bool Bagli { get { var b = baglanti; return b != null && b.Bagli; } }

    /// <summary>Sayfadaki bant: "" gizler, "Bağlı…" yeşil gösterilir.</summary>
    public static string Durum()
    {
        if (!Calisiyor) return "";
        lock (kilit)
        {
            if (!Bagli) return durum;
            return "Bağlı · OBS " + baglanti.ObsSurum + (replayAktif ? " · geçmiş tutuluyor" : " · geçmiş tamponu açılıyor…");
        }
    }

    /// <summary>Bağlı değilse bağlanır (OBS kapalıysa ayara göre açar ya da bekler); bağlıysa tamponu ayarla uyumlu tutar.</summary>
    static void Dongu()
    {
        var ayar = OBSAyar.Oku();
        if (!Bagli)
        {
            lock (kilit) { if (baglanti != null) { baglanti.Dispose(); baglanti = null; } replayAktif = bizBaslattik = false; }
            if (!OBSAcik())
            {
                string d;
                if (OBSYolu() == null) d = "OBS Studio bu bilgisayarda yok.";
                else if (ayar.ReplayAcik && ayar.OBSYokBaslat && !obsAcildi) { obsAcildi = true; OBSBaslat(true); d = "OBS açılıyor…"; }
                else d = "OBS kapalı; açılması bekleniyor.";
                lock (kilit) durum = d;
                return;
            }
            var b = new OBSBaglanti { Olay = Olay };
            object s;
            string sifre = !string.IsNullOrEmpty(ayar.Sifre) ? ayar.Sifre : WsOku().TryGetValue("server_password", out s) ? s as string ?? "" : "";
            if (!b.Baglan(ayar.WsAdres, sifre)) { b.Dispose(); lock (kilit) durum = b.Hata; return; }
            lock (kilit) { baglanti = b; tampon = -1; durum = ""; }
            b.ReplayDurumu();
            return;
        }
        var bg = baglanti;
        if (ayar.ReplayAcik)
        {
            // Süre değişince yeni değerler yazılır ve tampon yeniden açılır ki uygulansın.
            if (tampon != ayar.TamponSaniye)
            {
                tampon = ayar.TamponSaniye;
                bg.TamponAyarla(tampon);
                if (replayAktif && geri == null) bg.ReplayDurdur();
            }
            else if (!replayAktif) { bizBaslattik = true; bg.ReplayBaslat(); }
        }
        else if (replayAktif && bizBaslattik && geri == null) { bizBaslattik = false; bg.ReplayDurdur(); }
    }

    /// <summary>OBS'den gelen olaylar ve yanıtlar (okuma iş parçacığında).</summary>
    static void Olay(string tip, Dictionary<string, object> d)
    {
        if (d == null) return;
        object v;
        bool aktif = d.TryGetValue("outputActive", out v) && v is bool && (bool)v;
        if (tip == "ReplayBufferStateChanged" || tip == "GetReplayBufferStatus") { replayAktif = aktif; return; }
        if (tip == "ReplayBufferSaved")
        {
            var g = sonGeri;
            if (g != null && g.Gecmis == null && d.TryGetValue("savedReplayPath", out v)) g.Gecmis = v as string;
            return;
        }
        if (tip == "RecordStateChanged" && d.TryGetValue("outputState", out v) && (v as string) == "OBS_WEBSOCKET_OUTPUT_STOPPED")
        {
            Geri g;
            lock (kilit) { g = geri; geri = null; }
            // Kullanıcının kendi kaydı durduysa karışılmaz.
            if (g == null) return;
            g.Kayit = d.TryGetValue("outputPath", out v) ? v as string : null;
            new Thread(() => Birlestir(g)) { IsBackground = true }.Start();
        }
    }

    /// <summary>Alt+n ya da paneldeki n: n dakika öncesinden kayda başlar. Hata yoksa null.</summary>
    static string GeriBaslat(int dk)
    {
        var ayar = OBSAyar.Oku();
        lock (kilit)
        {
            if (!ayar.ReplayAcik) return "Geriye dönük kayıt kapalı.";
            if (!Bagli) return "OBS'ye bağlı değil. " + durum;
            if (!replayAktif) return "OBS geçmişi tutmuyor (Replay Buffer kapalı).";
            if (geri != null) return "Zaten bir kayıt sürüyor.";
            if (dk < 1 || dk > Math.Max(1, ayar.TamponSaniye / 60)) return "OBS en fazla " + Math.Max(1, ayar.TamponSaniye / 60) + " dakikayı hafızada tutuyor.";
            geri = sonGeri = new Geri { Dakika = dk };
            islem = "";
            baglanti.ReplayKaydet();
            baglanti.KayitBaslat();
        }
        return null;
    }

    static string Durdur()
    {
        lock (kilit)
        {
            if (geri == null) return "Süren bir kayıt yok.";
            if (!Bagli) return "OBS'ye bağlı değil.";
            geri.Duruyor = true;
            baglanti.KayitDurdur();
        }
        return null;
    }

    /// <summary>Kısayol: kayıt yoksa başlatır, aynı tuşa yeniden basılınca durdurur.</summary>
    internal static void Tus(int dk)
    {
        var g = geri;
        if (g == null) GeriBaslat(dk);
        else if (g.Dakika == dk) Durdur();
    }

    /// <summary>Geçmişin son n dakikasını kayıtla yeniden kodlamadan (ffmpeg -c copy) tek videoda birleştirir.</summary>
    static void Birlestir(Geri g)
    {
        lock (kilit) islem = "Kayıt hazırlanıyor…";
        for (int i = 0; i < 30 && g.Gecmis == null; i++) Thread.Sleep(500);
        string ad = "QuaraNix " + g.Baslangic.ToString("yyyy-MM-dd HH-mm-ss"), gecici = Path.Combine(Path.GetTempPath(), "QuaraNix");
        try
        {
            Directory.CreateDirectory(KlipKlasoru);
            if (g.Kayit == null || !File.Exists(g.Kayit)) throw new FileNotFoundException();
            if (g.Gecmis == null || !File.Exists(g.Gecmis)) throw new FileNotFoundException();
            Directory.CreateDirectory(gecici);
            string parca = Path.Combine(gecici, ad + " gecmis" + Path.GetExtension(g.Gecmis)), liste = Path.Combine(gecici, ad + ".txt");
            Ffmpeg("-y -sseof -" + g.Dakika * 60 + " -i \"" + g.Gecmis + "\" -c copy \"" + parca + "\"");
            File.WriteAllText(liste, "file '" + parca.Replace("'", "'\\''") + "'\nfile '" + g.Kayit.Replace("'", "'\\''") + "'\n", new UTF8Encoding(false));
            Ffmpeg("-y -f concat -safe 0 -i \"" + liste + "\" -c copy \"" + Path.Combine(KlipKlasoru, ad + Path.GetExtension(g.Kayit)) + "\"");
            foreach (var f in new[] { parca, liste, g.Gecmis, g.Kayit }) try { File.Delete(f); } catch { }
            lock (kilit) islem = "";
        }
        catch
        {
            // Birleşmezse parçalar ayrı dosyalar olarak klip klasörüne taşınır.
            try
            {
                if (g.Gecmis != null && File.Exists(g.Gecmis)) File.Move(g.Gecmis, Path.Combine(KlipKlasoru, ad + " (geçmiş)" + Path.GetExtension(g.Gecmis)));
                if (g.Kayit != null && File.Exists(g.Kayit)) File.Move(g.Kayit, Path.Combine(KlipKlasoru, ad + " (kayıt)" + Path.GetExtension(g.Kayit)));
            }
            catch { }
            lock (kilit) islem = "Parçalar birleştirilemedi (ffmpeg yok ya da hata verdi); geçmiş ve kayıt Videolar\\QuaraNix klasöründe ayrı dosyalar olarak duruyor.";
        }
    }

    /// <summary>ffmpeg: QuaraNix\obs\ffmpeg.exe varsa o, yoksa PATH'teki. Başarısızsa fırlatır.</summary>
    static void Ffmpeg(string arg)
    {
        var yerel = Path.Combine(Yol.Cf, "obs", "ffmpeg.exe");
        using (var p = Process.Start(new ProcessStartInfo(File.Exists(yerel) ? yerel : "ffmpeg", arg) { UseShellExecute = false, CreateNoWindow = true }))
        {
            if (!p.WaitForExit(10 * 60 * 1000)) { try { p.Kill(); } catch { } throw new TimeoutException(); }
            if (p.ExitCode != 0) throw new Exception("ffmpeg " + p.ExitCode);
        }
    }

    static List<FileInfo> Klipler()
    {
        try
        {
            var k = new DirectoryInfo(KlipKlasoru);
            if (k.Exists) return k.GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).ToList();
        }
        catch { }
        return new List<FileInfo>();
    }

    // ---- panel sunucusu (OBSKopru.cs'deki panelin sözleşmesi) ----

    static void Sunucu()
    {
        var dinle = new HttpListener();
        try { dinle.Prefixes.Add("http://127.0.0.1:" + OBSKopru.Port + "/"); dinle.Start(); }
        catch { lock (kilit) durum = "Panel sunucusu açılamadı (port " + OBSKopru.Port + " kullanımda)."; return; }
        while (true)
        {
            HttpListenerContext c;
            try { c = dinle.GetContext(); } catch { return; }
            try { Cevapla(c); } catch { }
            try { c.Response.Close(); } catch { }
        }
    }

    static void Cevapla(HttpListenerContext c)
    {
        var r = c.Response;
        // Panel file:// adresinden açılır; kaynak her yerden kabul edilir.
        r.AddHeader("Access-Control-Allow-Origin", "*");
        r.AddHeader("Cache-Control", "no-store");
        object cevap;
        var q = c.Request.QueryString;
        switch (c.Request.Url.AbsolutePath)
        {
            case "/durum": cevap = DurumJson(); break;
            case "/eylem": cevap = new Dictionary<string, object> { { "hata", Eylem(q["tip"], q) } }; break;
            default: r.StatusCode = 404; cevap = new Dictionary<string, object>(); break;
        }
        var b = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(cevap));
        r.ContentType = "application/json; charset=utf-8";
        r.ContentLength64 = b.Length;
        r.OutputStream.Write(b, 0, b.Length);
    }

    static Dictionary<string, object> DurumJson()
    {
        var ayar = OBSAyar.Oku();
        var k = Klipler().Select(f => new Dictionary<string, object> { { "ad", f.Name }, { "zaman", f.LastWriteTime.ToString("o") } }).ToArray();
        lock (kilit)
        {
            var g = geri;
            return new Dictionary<string, object>
            {
                { "bagli", Bagli },
                { "durum", Bagli ? "" : durum },
                { "replayEklenti", ayar.ReplayAcik },
                { "replayAktif", Bagli && replayAktif },
                { "maks", Math.Max(1, ayar.TamponSaniye / 60) },
                { "geri", g == null ? null : new Dictionary<string, object> { { "dakika", g.Dakika }, { "sure", (int)(DateTime.Now - g.Baslangic).TotalSeconds }, { "duruyor", g.Duruyor } } },
                { "islem", islem },
                { "klipler", k },
            };
        }
    }

    /// <summary>Panelin istekleri: geri, durdur, maks, eklenti, klip. Hata metni ya da null döner.</summary>
    static string Eylem(string tip, System.Collections.Specialized.NameValueCollection q)
    {
        int n;
        int.TryParse(q["dk"] ?? q["i"], out n);
        switch (tip)
        {
            case "geri": return GeriBaslat(n);
            case "durdur": return Durdur();
            case "maks":
                if (!new[] { 1, 2, 3, 5, 10 }.Contains(n)) return "Geçersiz süre.";
                var a = OBSAyar.Oku(); a.TamponSaniye = n * 60; a.Yaz();
                return null;
            case "eklenti":
                var e = OBSAyar.Oku(); e.ReplayAcik = q["acik"] == "1"; e.Yaz();
                return null;
            case "klip":
                var k = Klipler();
                if (n < 0 || n >= k.Count) return "Kayıt bulunamadı.";
                try { Process.Start("explorer.exe", "/select,\"" + k[n].FullName + "\""); } catch { return "Klasör açılamadı."; }
                return null;
        }
        return "Bilinmeyen istek.";
    }

    /// <summary>Alt+1 … Alt+0 kısayollarını tutan görünmez pencere; geriye dönük kayıt açıkken kayıtlıdır.</summary>
    class OBSTuslari : Form
    {
        const int WM_HOTKEY = 0x0312, MOD_ALT = 0x0001;
        bool kayitli;
        readonly System.Windows.Forms.Timer zaman = new System.Windows.Forms.Timer { Interval = 2000 };

        // Hiç gösterilmez; yalnızca WM_HOTKEY alacak tutamak için vardır.
        public OBSTuslari()
        {
            zaman.Tick += delegate { Guncelle(); };
            zaman.Start();
        }

        protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); Guncelle(); }

        void Guncelle()
        {
            bool ac = OBSAyar.Oku().ReplayAcik;
            if (ac == kayitli) return;
            kayitli = ac;
            // id 1…10 = dakika; tuş '1'…'9', 10 için '0'.
            try
            {
                for (int i = 1; i <= 10; i++)
                    if (ac) RegisterHotKey(Handle, i, MOD_ALT, 0x30 + i % 10);
                    else UnregisterHotKey(Handle, i);
            }
            catch { }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_HOTKEY) try { Tus(m.WParam.ToInt32()); } catch { }
            base.WndProc(ref m);
        }

        [DllImport("user32.dll")]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);
        [DllImport("user32.dll")]
        static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
