using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

// Self-update: reads the published build's manifest, compares its hash against this
// exe, downloads the new build beside it when it differs, and swaps it in.
static class Guncelleyici
{
    static string Exe { get { return Application.ExecutablePath; } }

    // local build version: the exe's last-write time.
    public static string BuSurum
    {
        get
        {
            try
            {
                DateTime t = new FileInfo(Exe).LastWriteTime;
                // The version label comes only from the file timestamp, so copying or touching the
                // exe changes it.
                return t.ToString("yyyy.MM.dd-HHmm");
            }
            catch { return "?"; }
        }
    }

    // fingerprint of this exe: last-write ticks and size
    public static string Kimlik
    {
        get
        {
            try
            {
                FileInfo fi = new FileInfo(Exe);
                // This gives "ticks:length", or an empty string if the file can't be read.
                return fi.LastWriteTimeUtc.Ticks + ":" + fi.Length;
            }
            catch { return ""; }
        }
    }

    // Quietly delete any leftover .eski backups from earlier self-updates.
    public static void Temizle()
    {
        try
        {
            string klasor = Path.GetDirectoryName(Exe), ad = Path.GetFileName(Exe);
            // This matches both the plain ".eski" backup and the timestamped names Uygula falls
            // back to.
            foreach (string f in Directory.GetFiles(klasor, ad + ".eski*"))
                try { File.Delete(f); } catch { }
        }
        catch { }
    }

    // Downloaded build waiting to be swapped in.
    public static string Bekleyen;

    // Downloads the newer build if the manifest's hash differs. True if one is now pending.
    public static bool Denetle()
    {
        Dictionary<string, object> bilgi = Veri.Json(CfSite.Metin("/indir/bilgi"));
        string sha = Veri.S(bilgi, "sha256");
        // A manifest without a 64-character hash ends the check with no update.
        if (sha.Length != 64) return false;
        Surum = Veri.S(bilgi, "derleme") != "" ? Veri.S(bilgi, "derleme") : Veri.S(bilgi, "surum");
        // The whole exe is compared by hash, so an identical build is never fetched again whatever
        // its label says.
        if (CfSite.Sha256(File.ReadAllBytes(Exe)) == sha) return false;

        // already downloaded?
        string hedef = Exe + ".yeni";
        try
        {
            // An earlier download that already matches the hash is reused.
            if (File.Exists(hedef) && CfSite.Sha256(File.ReadAllBytes(hedef)) == sha) { Bekleyen = hedef; return true; }
        }
        catch { }

        CfSite.IndirDosyaya("/indir/QuaraNix.exe", hedef, sha,
            Convert.ToInt64(bilgi["boy"]), null);
        Bekleyen = hedef;
        return true;
    }

    public static string Surum = "";

    // Swaps the downloaded build in.
    public static bool Uygula()
    {
        if (Bekleyen == null || !File.Exists(Bekleyen)) return false;
        string eski = Exe + ".eski";
        try { if (File.Exists(eski)) File.Delete(eski); }
        catch { eski = Exe + ".eski" + DateTime.Now.ToString("yyyyMMddHHmmss"); }
        try
        {
            // A running exe can be renamed but not overwritten, hence two moves.
            File.Move(Exe, eski);
            File.Move(Bekleyen, Exe);
            Bekleyen = null;
            return true;
        }
        catch
        {
            // The backup is restored only when the exe path was left empty.
            try { if (!File.Exists(Exe) && File.Exists(eski)) File.Move(eski, Exe); } catch { }
            return false;
        }
    }
}
