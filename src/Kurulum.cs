/*
 * Installs, repairs and removes the menu layer on the local game client. Kur fetches a file
 * manifest through CfSite and checks each file's size and SHA-256 before staging it under
 * Yol.Indirilen. It then copies the staged files into the patch and helper folders, writes a
 * VBScript launcher that starts the helper with Node, and creates desktop and Start menu shortcuts
 * to that launcher. Last, it runs a compatibility check whose result becomes the user note. Kaldir
 * undoes this but keeps the packler folder, and FivemOnar wipes the client's own files apart from
 * a few settings so that the client downloads them again. Kur, PaketIndir and FivemOnar return
 * null on success and a user-facing message on failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

// FiveM tarafında yapılan değişiklikler: kurma, açılış kısayolları ve geri alma.
static class Kurulum
{
    public static bool Kurulu
    {
        get
        {
            // Counts as installed only when both the patch manifest and the launcher exist; if
            // either is missing, it is not installed.
            return File.Exists(Path.Combine(Yol.Yama, "yamalar.json")) && File.Exists(Yol.Baslatici);
        }
    }

    public static bool FiveMVar
    {
        get
        {
            // The client's UI archive is the only thing tested to decide whether the client is
            // present.
            return File.Exists(Yol.UiZip);
        }
    }

    /// <summary>
    /// These are lowercase names kept during a repair. File names on disk are lowercased before the
    /// comparison, so their casing does not matter.
    /// </summary>
    static readonly string[] OnarKalan = new[] { "citizenfx.ini", "favorites.json", "fivem.installroot" };
    static readonly string[] OnarVeriKalan = new[] { "game-storage", "nui-storage" };

    // FiveM'in dosyalarını silip FiveM'i yeniden indirir ve açar
    public static string FivemOnar(Action<string> durum)
    {
        string app = Yol.FiveMApp;
        string kok = Path.GetDirectoryName(app);
        string exe = Path.Combine(kok, "FiveM.exe");

        // The repair goes ahead when either the folder or the executable exists. A folder without
        // an executable is wiped, and the executable is then downloaded.
        if (!Directory.Exists(app) && !File.Exists(exe)) {
            return "FiveM bulunamadı (" + kok + "). FiveM'i fivem.net'ten kur.";
        }
        // A running client would hold locks on its files, so the repair refuses to start rather
        // than killing it.
        if (FivemSurecleri().Length > 0) {
            return "FiveM hâlâ açık; kapatıp tekrar dene.";
        }

        // An installed pack is removed first, and if that returns an error nothing is deleted.
        if (PackMotoru.Acik && PackMotoru.KuruluId != null) {
            durum("Kurulu pack kaldırılıyor...");
            string once = PackMotoru.Kaldir(durum);
            if (once != null) {
                return "Önce kurulu pack kaldırılmalıydı ama olmadı: " + once;
            }
        }

        durum("FiveM'in dosyaları siliniyor...");
        var hatalar = new List<string>();

        if (Directory.Exists(app)) {
            foreach (var f in Directory.GetFiles(app)) {
                string ad = Path.GetFileName(f).ToLowerInvariant();
                if (OnarKalan.Contains(ad)) {
                    continue;
                }
                try {
                    // The read-only attribute is cleared first because File.Delete fails on
                    // read-only files.
                    File.SetAttributes(f, FileAttributes.Normal);
                    File.Delete(f);
                } catch (Exception e) {
                    hatalar.Add(Path.GetFileName(f) + ": " + e.Message);
                }
            }
            foreach (var d in Directory.GetDirectories(app)) {
                string ad = Path.GetFileName(d).ToLowerInvariant();
                // Inside data, only the game-storage and nui-storage subfolders survive. Loose
                // files in data are deleted, and any failures there are ignored rather than
                // reported.
                if (ad == "data") {
                    foreach (var alt in Directory.GetDirectories(d)) {
                        if (!OnarVeriKalan.Contains(Path.GetFileName(alt).ToLowerInvariant())) {
                            durum("Siliniyor: data\\" + Path.GetFileName(alt));
                            OnarKlasorSil(alt, hatalar);
                        }
                    }
                    foreach (var f in Directory.GetFiles(d)) {
                        try { File.Delete(f); } catch { }
                    }
                    continue;
                }
                durum("Siliniyor: " + Path.GetFileName(d));
                OnarKlasorSil(d, hatalar);
            }
            try { File.WriteAllText(Path.Combine(app, "FiveM.installroot"), ""); } catch { }
        }

        // Any item that could not be deleted stops the repair before the download step. Only the
        // first five errors are shown.
        if (hatalar.Count > 0) {
            return "Bazı FiveM dosyaları silinemedi (FiveM ya da başka bir program kullanıyor olabilir):\n"
                + string.Join("\n", hatalar.Take(5));
        }

        if (!File.Exists(exe)) {
            durum("FiveM indiriliyor...");
            try {
                Directory.CreateDirectory(kok);
                using (var http = new System.Net.WebClient()) {
                    http.Headers["User-Agent"] = "QuaraNix";
                    // The download goes to a ".yeni" name so that an incomplete file never takes
                    // the executable's place.
                    http.DownloadFile("https://runtime.fivem.net/client/FiveM.exe", exe + ".yeni");
                }
                // Yarım inen dosya boyutundan anlaşılır
                if (new FileInfo(exe + ".yeni").Length < 1000000) {
                    File.Delete(exe + ".yeni");
                    return "FiveM indirilemedi (dosya eksik geldi). fivem.net'ten kur.";
                }
                File.Move(exe + ".yeni", exe);
            } catch (Exception e) {
                return "FiveM indirilemedi: " + e.Message + ". fivem.net'ten kur.";
            }
        }

        durum("FiveM açılıyor; eksik dosyalarını indirecek...");
        try {
            // Returns null as soon as the process has started, without waiting for the client to
            // fetch its missing files.
            Process.Start(new ProcessStartInfo(exe) { UseShellExecute = true, WorkingDirectory = kok });
        } catch (Exception e) {
            return "FiveM açılamadı: " + e.Message;
        }
        return null;
    }

    /// <summary>
    /// Tries a recursive delete first. If the folder survives, it falls back to cmd's rd with the
    /// \\?\ prefix, which avoids the usual path-length limit on deeply nested paths, and waits up
    /// to two minutes. Only a folder still present after both attempts is added to hatalar.
    /// </summary>
    static void OnarKlasorSil(string yol, List<string> hatalar)
    {
        try {
            if (Directory.Exists(yol)) {
                Directory.Delete(yol, true);
            }
        } catch { }
        if (Directory.Exists(yol)) {
            try {
                var ps = new ProcessStartInfo("cmd.exe", "/c rd /s /q \"\\\\?\\" + Path.GetFullPath(yol) + "\"");
                ps.UseShellExecute = false;
                ps.CreateNoWindow = true;
                using (var p = Process.Start(ps)) {
                    p.WaitForExit(120000);
                }
            } catch { }
        }
        if (Directory.Exists(yol)) {
            hatalar.Add(Path.GetFileName(yol) + " klasörü");
        }
    }

    public static Process[] FivemSurecleri()
    {
        // Matches any process whose name starts with "FiveM", ignoring case. Processes that exit
        // during enumeration throw InvalidOperationException and are skipped.
        return Process.GetProcesses().Where(p => { try { return p.ProcessName.StartsWith("FiveM", StringComparison.OrdinalIgnoreCase); } catch (InvalidOperationException) { return false; } }).ToArray();
    }

    /// <summary>
    /// Returns true at once when nothing is running and false if the user declines. Otherwise it
    /// kills every match for up to 20 rounds with 500 ms pauses, about ten seconds in total,
    /// scanning again each round to catch processes started in the meantime.
    /// </summary>
    public static bool FivemKapat(IWin32Window sahip)
    {
        if (FivemSurecleri().Length == 0) {
            return true;
        }
        if (MessageBox.Show(sahip, "Arka planda çalışan FiveM var (pencere görünmese de açık olabilir).\nDevam etmek için tüm FiveM süreçleri kapatılsın mı?", "QuaraNix", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) {
            return false;
        }
        for (int i = 0; i < 20 && FivemSurecleri().Length > 0; i++) {
            foreach (var p in FivemSurecleri()) {
                try { p.Kill(); } catch { }
            }
            Thread.Sleep(500);
        }
        if (FivemSurecleri().Length == 0) {
            return true;
        }
        MessageBox.Show(sahip, "FiveM kapatılamadı. Görev Yöneticisi'nden FiveM'i kapatıp tekrar dene.", "QuaraNix", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return false;
    }

    /// <summary>
    /// Replaces hedef with a full copy of kaynak. Paths are rebuilt by cutting the kaynak prefix
    /// off each full path: kaynak "C:\a" and file "C:\a\x\y.js" give hedef + "\x\y.js". This relies
    /// on kaynak having no trailing separator.
    /// </summary>
    static void KlasorKopyala(string kaynak, string hedef)
    {
        if (Directory.Exists(hedef)) {
            Directory.Delete(hedef, true);
        }
        Directory.CreateDirectory(hedef);
        foreach (var d in Directory.GetDirectories(kaynak, "*", SearchOption.AllDirectories)) {
            Directory.CreateDirectory(hedef + d.Substring(kaynak.Length));
        }
        foreach (var f in Directory.GetFiles(kaynak, "*", SearchOption.AllDirectories)) {
            File.Copy(f, hedef + f.Substring(kaynak.Length), true);
        }
    }

    // QuaranixF her zaman en güncel FiveM paketini siteden alır. Dönen null değilse kurulum yapılmadı
    static readonly Regex GuvenliYol = new Regex(@"^(quaranix|yardimci)(/[A-Za-z0-9_\-][A-Za-z0-9_.\-]*)+$");

    /// <summary>
    /// Accepted paths start with quaranix or yardimci followed by segments of letters, digits,
    /// underscore, dot or hyphen that do not begin with a dot. "quaranix/yamalar.json" passes,
    /// while "quaranix/../x" fails. Each file is verified before it is written, and the first
    /// mismatch returns at once.
    /// </summary>
    private static string PaketIndir()
    {
        Dictionary<string, object> paket;
        try {
            paket = Veri.Json(CfSite.Metin("/api/fivem/paket"));
        } catch (Exception e) {
            return "QuaraNix sitesine ulaşılamadı (" + CfSite.Adres + "): " + e.Message + "\nİnternet bağlantını kontrol edip tekrar dene.";
        }
        List<Dictionary<string, object>> dosyalar = Veri.Liste(paket, "dosyalar").ToList();
        if (dosyalar.Count == 0) {
            return "Sitedeki FiveM paketi boş görünüyor; daha sonra tekrar dene.";
        }
        try {
            // The staging folder is emptied first so that files from an earlier package cannot mix
            // in.
            if (Directory.Exists(Yol.Indirilen)) {
                Directory.Delete(Yol.Indirilen, true);
            }
            foreach (var d in dosyalar) {
                string yol = Veri.S(d, "yol");
                string ozet = Veri.S(d, "sha256");
                if (!GuvenliYol.IsMatch(yol) || yol.Contains("..")) {
                    return "Sitedeki paket listesinde geçersiz dosya yolu: " + yol;
                }
                // Each segment is escaped separately so that the slashes remain path separators.
                byte[] icerik = CfSite.Indir("/veri/fivem/paket/" + string.Join("/", yol.Split('/').Select(Uri.EscapeDataString)), 60000);
                // The size is compared as text against the decimal download length, and the hash
                // against the lowercase hex from CfSite.Sha256.
                if (Veri.S(d, "boy") != icerik.Length.ToString() || CfSite.Sha256(icerik) != ozet) {
                    return "İndirilen dosya doğrulanamadı (" + yol + "): bozuk ya da değiştirilmiş. Kurulum yapılmadı, tekrar dene.";
                }
                string hedef = Path.Combine(Yol.Indirilen, yol.Replace('/', '\\'));
                Directory.CreateDirectory(Path.GetDirectoryName(hedef));
                File.WriteAllBytes(hedef, icerik);
            }
        } catch (Exception e) {
            return "Paket indirilemedi: " + e.Message;
        }
        // After every file is written, both entry points must exist, or the package is treated as
        // incomplete.
        if (!File.Exists(Path.Combine(Yol.Indirilen, "quaranix", "yamalar.json")) || !File.Exists(Path.Combine(Yol.Indirilen, "yardimci", "yardimci.js"))) {
            return "Sitedeki FiveM paketi eksik; daha sonra tekrar dene.";
        }
        return null;
    }

    /// <summary>
    /// Nothing already installed is touched until the whole package has been downloaded and
    /// verified, so a failed download leaves the previous install in place. sifirla forces a new
    /// installation id, otherwise an existing one is kept.
    /// </summary>
    public static string Kur(bool sifirla, out string not)
    {
        not = "";
        if (!File.Exists(Yol.FiveMExe)) {
            return "FiveM bulunamadı (" + Yol.FiveMExe + ").";
        }
        string node = NodeYolu();
        if (node == null) {
            return "Node.js bulunamadı. nodejs.org'dan kurup tekrar dene.";
        }
        string hata = PaketIndir();
        if (hata != null) {
            return hata;
        }

        EskiyiTemizle();

        // Removes older layout folders and a stored hash file before the new copy is made.
        foreach (var eski in new[]{ Yol.EskiMenu, Yol.Derleme }) {
            if (Directory.Exists(eski)) {
                Directory.Delete(eski, true);
            }
        }
        string orijinal = Path.Combine(Yol.Cf, "orijinal_sha1.txt");
        if (File.Exists(orijinal)) {
            File.Delete(orijinal);
        }

        // KlasorKopyala deletes each target before copying, so files from the old patch cannot
        // linger.
        KlasorKopyala(Path.Combine(Yol.Indirilen, "quaranix"), Yol.Yama);
        KlasorKopyala(Path.Combine(Yol.Indirilen, "yardimci"), Yol.Yardimci);

        try { Directory.Delete(Yol.Indirilen, true); } catch { }

        Veri.KatalogYukle();
        if (sifirla || !File.Exists(Yol.Kurulum)) {
            // The id is a 32-digit GUID without dashes, written out as a JavaScript assignment.
            File.WriteAllText(Yol.Kurulum, "window.CF_KURULUM = \"" + Guid.NewGuid().ToString("N") + "\";\n");
        }
        if (!File.Exists(Yol.Ayarlar)) {
            Veri.AyarSifirla();
        }

        // The launcher runs Node on yardimci.js from the helper folder with window style 0
        // (hidden) and does not wait. The doubled quotes are VBScript string escaping.
        File.WriteAllText(Yol.Baslatici,
            "' QuaranixF baslaticisi (QuaraNix kurdu; Kaldir siler)\r\n"
            + "Set s = CreateObject(\"WScript.Shell\")\r\n"
            + "s.CurrentDirectory = \"" + Yol.Yardimci + "\"\r\n"
            + "s.Run \"\"\"" + node + "\"\" yardimci.js\", 0, False\r\n");
        Kisayol(Yol.MasaustuKisayol);
        Kisayol(Yol.BaslatKisayol);
        // The files are checked again after writing so that a silently blocked write is reported
        // instead of success. The Start menu shortcut is not part of this check.
        if (!File.Exists(Yol.Baslatici) || !File.Exists(Path.Combine(Yol.Yardimci, "yardimci.js")) || !File.Exists(Yol.MasaustuKisayol)) {
            return "Kurulum tamamlanamadı: dosyalar yazılamadı (" + Yol.Cf + "). Antivirüs engellemiş olabilir, tekrar dene.";
        }
        not = YamaDene(node);
        return null;
    }

    // yamaci.js ile uyumluluğu denetler ve kullanıcıya gösterilecek notu döndürür
    private static string YamaDene(string node)
    {
        try {
            // Runs the patcher in check mode and saves its trimmed standard output as
            // compatibility data. The output is read to the end before waiting, so a full pipe
            // cannot stall the child process.
            var ps = new ProcessStartInfo(node, "yamaci.js --kontrol");
            ps.WorkingDirectory = Yol.Yardimci;
            ps.UseShellExecute = false;
            ps.RedirectStandardOutput = true;
            ps.CreateNoWindow = true;
            ps.StandardOutputEncoding = Encoding.UTF8;
            string cikti;
            using (var p = Process.Start(ps)) {
                cikti = p.StandardOutput.ReadToEnd();
                p.WaitForExit(120000);
            }
            Veri.UyumYaz(cikti.Trim());
            Veri.UyumYukle();
            // Cekirdek can be null, and anything other than true counts as an incompatible core.
            if (!(Veri.Cekirdek == true)) {
                return "\n\nBu FiveM sürümü QuaraNix'in bu sürümüyle henüz uyumlu değil: QuaranixF şimdilik FiveM'in kendi menüsüyle açılır. QuaraNix güncellemesi gelince düzelir.";
            }
            // Incompatible ids are shown by their catalog name when one is found, and by the raw
            // id otherwise.
            string[] uyumsuz = Veri.Uyumsuz.Select(i => { KatalogOge o = Veri.Bul(i); return o == null ? i : o.Ad; }).ToArray();
            return uyumsuz.Length == 0
                ? "\n\nTüm eklenti ve temalar bu FiveM sürümüyle uyumlu."
                : "\n\nBu FiveM sürümüyle uyumsuz olduğu için kapalı kalacak: " + string.Join(", ", uyumsuz) + ". Diğerleri çalışır.";
        } catch (Exception e) {
            return "\n\nUyumluluk denetlenemedi (" + e.Message + "); QuaranixF ilk açılışta yeniden dener.";
        }
    }

    /// <summary>
    /// Removes the shortcuts, the ui_url line and everything under Yol.Cf except packler. Errors in
    /// the folder sweep end it silently, after which compatibility data and settings are reloaded.
    /// </summary>
    public static string Kaldir()
    {
        EskiyiTemizle();
        foreach (var k in new[]{ Yol.MasaustuKisayol, Yol.BaslatKisayol }) {
            if (File.Exists(k)) {
                File.Delete(k);
            }
        }
        UiUrlSil();
        try {
            if (Directory.Exists(Yol.Cf)) {
                foreach (var d in Directory.GetDirectories(Yol.Cf)) {
                    if (Path.GetFileName(d) != "packler") {
                        Directory.Delete(d, true);
                    }
                }
                foreach (var f in Directory.GetFiles(Yol.Cf)) {
                    File.Delete(f);
                }
            }
        } catch { }
        Veri.UyumYukle();
        Veri.AyarYenile();
        return null;
    }

    static void EskiyiTemizle()
    {
        if (File.Exists(Yol.EskiAcilis)) {
            File.Delete(Yol.EskiAcilis);
        }
        // Asks the running helper to shut down and allows 600 ms before its backup folder is
        // deleted.
        Yardimci.Gonder("/kapat");
        Thread.Sleep(600);
        try {
            string yedekKlasoru = Path.GetDirectoryName(Yol.Yedek);
            if (Directory.Exists(yedekKlasoru)) {
                Directory.Delete(yedekKlasoru, true);
            }
        } catch { }
        UiUrlSil();
    }

    static void Kisayol(string yolu)
    {
        // Builds the .lnk through the WScript.Shell COM object with late binding. The shortcut
        // runs wscript.exe on the launcher and uses the client's icon.
        Type tip = Type.GetTypeFromProgID("WScript.Shell");
        object shell = Activator.CreateInstance(tip);
        object k = tip.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[]{ yolu });
        Type kt = k.GetType();
        kt.InvokeMember("TargetPath", BindingFlags.SetProperty, null, k, new object[]{ Path.Combine(Environment.SystemDirectory, "wscript.exe") });
        kt.InvokeMember("Arguments", BindingFlags.SetProperty, null, k, new object[]{ "\"" + Yol.Baslatici + "\"" });
        kt.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, k, new object[]{ Yol.Cf });
        kt.InvokeMember("IconLocation", BindingFlags.SetProperty, null, k, new object[]{ Yol.FiveMExe + ",0" });
        kt.InvokeMember("Description", BindingFlags.SetProperty, null, k, new object[]{ "FiveM, QuaraNix menüsüyle" });
        kt.InvokeMember("Save", BindingFlags.InvokeMethod, null, k, null);
    }

    static void UiUrlSil()
    {
        if (!File.Exists(Yol.FivemCfg)) {
            return;
        }
        string[] satirlar = File.ReadAllLines(Yol.FivemCfg);
        // Drops every line that contains "ui_url" in quotes, and rewrites the file only when a
        // line was actually removed.
        string[] yeni = satirlar.Where(l => !l.Contains("\"ui_url\"")).ToArray();
        if (yeni.Length != satirlar.Length) {
            File.WriteAllLines(Yol.FivemCfg, yeni);
        }
    }

    private static string NodeYolu()
    {
        // PATH entries are tried in order, and an entry that makes Path.Combine throw is skipped.
        // Program Files\nodejs is the fallback, and null is returned when neither location has
        // node.exe.
        foreach (var d in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(';')) {
            try {
                string aday = Path.Combine(d.Trim(), "node.exe");
                if (File.Exists(aday)) {
                    return aday;
                }
            } catch { }
        }
        string sabit = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "nodejs", "node.exe");
        return File.Exists(sabit) ? sabit : null;
    }

    public static void Baslat()
    {
        // Starts the launcher the same way the shortcuts do and does not wait for it.
        Process.Start(new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "wscript.exe"), "\"" + Yol.Baslatici + "\"") {
            UseShellExecute = false,
            WorkingDirectory = Yol.Cf
        });
    }
}
