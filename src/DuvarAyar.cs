/*
 * Keeps the desktop wallpaper settings as per-screen records, plus a one-time snapshot of the
 * wallpaper that was there before, and stores them as JSON under Yol.Cf. Oku reads the newer
 * layout with an "ekranlar" list, or turns the older single-screen layout into one "*" record and
 * a position number. Yaz writes the same newer layout back. OrijinaliSakla must run before the
 * first assignment, and OrijinaleDon later restores those pictures through MasaEkrani.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Microsoft.Win32;

// Masaüstü duvar kâğıdı ayarı: ekran başına ya da tüm masaüstüne atama.
// Orijinal, ilk atamadan önce bir kez saklanır ve geri verilebilir.
internal class DuvarAyar
{
    // Bir ekranın duvar kâğıdı: kimlik "*" tüm masaüstüdür, yoksa ekranın
    // yolu. Dosya video da olabilir.
    internal class Ekran
    {
        public string Kimlik = "";
        public string Dosya = "";
        public string Youtube = "";
        public string Kaynak = "";
        public string Ad = "";

        public bool Video => ArkaPlan.VideoMu(Dosya);
    }

    public List<Ekran> Ekranlar = new List<Ekran>();
    public bool OrijinalVar;
    // Ekranın kendi kaydı, yoksa tüm masaüstü kaydı; dosyası boşsa null.
    public Ekran Cozum(string kimlik)
    {
        // A record whose id matches exactly wins even when its Dosya is empty, so the result is
        // then null and the "*" record is never consulted.
        var e = Ekranlar.FirstOrDefault(x => x.Kimlik == kimlik) ??
                Ekranlar.FirstOrDefault(x => x.Kimlik == "*");
        return e != null && e.Dosya != "" ? e : null;
    }
    public Dictionary<string, string> Orijinal = new Dictionary<string, string>();
    /// <summary>
    /// -1 means no position was captured, and OrijinaleDon then leaves the position alone.
    /// </summary>
    public int OrijinalKonum = -1;

    // Masaüstüne bir şey atanmış mı (tek ekran ya da ekran başına)
    public bool Acik => Ekranlar.Any(e => e.Dosya != "");

    public static string Yolu => Path.Combine(Yol.Cf, "duvar.json");

    public static DuvarAyar Oku()
    {
        var a = new DuvarAyar();
        // Any read or parse failure is swallowed by the catch below, so the caller gets defaults
        // or whatever had been filled in before the failure.
        try
        {
            if (!File.Exists(Yolu)) return a;
            var v = Veri.Json(File.ReadAllText(Yolu));
            if (v == null) return a;
            object ov;
            if (v.TryGetValue("orijinal_var", out ov) && ov is bool) a.OrijinalVar = (bool)ov;
            int k;
            // Yaz stores the position as a string, which is why it is parsed back rather than
            // cast.
            if (int.TryParse(Veri.S(v, "orijinal_konum"), out k)) a.OrijinalKonum = k;
            if (v.ContainsKey("ekranlar"))
            {
                foreach (var m in Veri.Liste(v, "ekranlar"))
                {
                    a.Ekranlar.Add(new Ekran
                    {
                        Kimlik = Veri.S(m, "kimlik"), Dosya = Veri.S(m, "dosya"),
                        Youtube = Veri.S(m, "youtube"), Kaynak = Veri.S(m, "kaynak"), Ad = Veri.S(m, "ad")
                    });
                }
                var o = v.ContainsKey("orijinal") ? v["orijinal"] as Dictionary<string, object> : null;
                if (o != null) foreach (var kv in o) a.Orijinal[kv.Key] = Convert.ToString(kv.Value);
            }
            else
            {
                // Eski biçim: tek ekran.
                if (v.TryGetValue("acik", out ov) && ov is bool && (bool)ov)
                    a.Ekranlar.Add(new Ekran
                    {
                        Kimlik = "*", Dosya = Veri.S(v, "dosya"), Youtube = Veri.S(v, "youtube"),
                        Kaynak = Veri.S(v, "kaynak"), Ad = Veri.S(v, "ad")
                    });

                // OrijinalVar was already read above, so an old file with a snapshot is converted
                // into a "*" entry and a position here.
                if (a.OrijinalVar)
                {
                    // Eski biçimde stil + döşeme vardı; Windows'un konumuna çevir
                    a.Orijinal["*"] = Veri.S(v, "orijinal");
                    a.OrijinalKonum = StilKonum(Veri.S(v, "orijinal_stil"), Veri.S(v, "orijinal_doseme"));
                }
            }
        }
        catch { }
        return a;
    }

    // Eski biçimdeki stil ve döşeme değerinden IDesktopWallpaper konumu
    static int StilKonum(string stil, string doseme)
    {
        // For example, stil "0" with doseme "1" gives 1, and with any other doseme gives 0; an
        // unknown stil falls back to 4, the same as "10".
        switch (stil)
        {
            case "0": return doseme == "1" ? 1 : 0;
            case "2": return 3;
            case "6": return 2;
            case "10": return 4;
            case "22": return 5;
            default: return 4;
        }
    }

    public void Yaz()
    {
        Directory.CreateDirectory(Yol.Cf);
        var o = new Dictionary<string, object>
        {
            { "ekranlar", Ekranlar.Select(e => new Dictionary<string, object>
                {
                    { "kimlik", e.Kimlik }, { "dosya", e.Dosya },
                    { "youtube", e.Youtube }, { "kaynak", e.Kaynak }, { "ad", e.Ad }
                }).ToArray() },
            { "orijinal_var", OrijinalVar },
            { "orijinal", Orijinal },
            { "orijinal_konum", OrijinalKonum.ToString() }
        };
        // The full text goes to a ".yeni" file first, and the old file is deleted only after that
        // write succeeds.
        File.WriteAllText(Yolu + ".yeni", new JavaScriptSerializer().Serialize(o));
        if (File.Exists(Yolu)) File.Delete(Yolu);
        File.Move(Yolu + ".yeni", Yolu);
    }

    // Orijinali yalnız bir kez sakla; sonradan saklamak kendi atadığımız resmi kaydederdi
    public void OrijinaliSakla()
    {
        if (OrijinalVar) return;
        foreach (var e in MasaEkrani.Liste())
            Orijinal[e.Kimlik] = MasaEkrani.Resim(e.Kimlik) ?? "";
        // Konum returns -1 on failure, so the snapshot can exist without a position.
        OrijinalKonum = MasaEkrani.Konum();
        OrijinalVar = true;
    }

    public void OrijinaleDon(string kimlik)
    {
        if (!OrijinalVar) return;
        // "*" kaydı tüm masaüstündür: bırakılırken tüm masaüstü verilir, hepsi dönmeli
        var hedefler = kimlik == "*"
            ? MasaEkrani.Liste().Select(m => m.Kimlik).ToList()
            : new List<string> { kimlik };
        foreach (var k in hedefler)
        {
            string yol;
            // A screen missing from the snapshot uses the "*" entry, which is what converted old
            // files hold; empty paths and files that no longer exist are skipped.
            if ((Orijinal.TryGetValue(k, out yol) || Orijinal.TryGetValue("*", out yol)) &&
                !string.IsNullOrEmpty(yol) && File.Exists(yol))
                MasaEkrani.ResimKoy(k, yol, false);
        }
        // The snapshot is dropped only when no record has a file left, so releasing one screen
        // while others are still assigned keeps it for later.
        if (!Acik)
        {
            if (OrijinalKonum >= 0) MasaEkrani.KonumKoy(OrijinalKonum);
            OrijinalVar = false;
            Orijinal.Clear();
            OrijinalKonum = -1;
        }
    }

    public string Ozet()
    {
        if (!Acik) return "Kapalı";
        int n = Ekranlar.Count(e => e.Dosya != "");
        // First cannot throw here because Acik already confirmed at least one record has a file.
        var ilk = Ekranlar.First(e => e.Dosya != "");
        string ad = ilk.Ad != "" ? ilk.Ad : Path.GetFileName(ilk.Dosya);
        // One assigned record with an empty Ad and Dosya "C:\w\a.mp4" gives "a.mp4"; three
        // assigned records give "3 ekranda arka plan".
        return n <= 1 ? ad : n + " ekranda arka plan";
    }
}
