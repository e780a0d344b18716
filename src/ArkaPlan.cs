using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

// Kendi Teman'ın arka planı (YouTube, yerel resim/video ya da Wallpaper Engine sahnesi) ve cam kutu
// ayarları. Köprü dosyalarının yanında (VencordY.Kok\arkaplan.json) durur; Discord tarafı buradan okur.
internal class ArkaPlan
{
    // Son seçilenler listesindeki bir kayıt. Deger: YouTube kimliği, dosya yolu ya da sahne klasörü.
    public class Kayit { public string Tur = "", Deger = "", Ad = "", Kaynak = ""; }

    // Tur: "youtube" | "dosya" | "sahne" | "" (yok). Kaynak: "youtube" | "yerel" | "we" | "".
    public string Tur = "", Youtube = "", Dosya = "", Klasor = "", Kaynak = "", Ad = "";
    public bool CamAcik = true;
    public double CamSaydam = .38, CamBulanik = 12, CamKose = 12, CamParlama = 1, Koyuluk = .45;
    // En yeni başta.
    public List<Kayit> Gecmis = new List<Kayit>();

    const int GecmisSiniri = 24;
    static readonly string[] Videolar = { ".mp4", ".m4v", ".mov", ".webm", ".wmv" };
    // Discord'da oynayanlar: seçme penceresinin süzgeciyle aynı.
    static readonly string[] Desteklenen = { ".jpg", ".jpeg", ".png", ".gif", ".webp", ".bmp", ".mp4", ".webm", ".m4v", ".mov" };

    public static string Yolu => Path.Combine(VencordY.Kok, "arkaplan.json");

    /// <summary>
    /// A missing or broken file gives the defaults; a value of the wrong type keeps its default.
    /// Never throws.
    /// </summary>
    public static ArkaPlan Oku()
    {
        var a = new ArkaPlan();
        try
        {
            if (!File.Exists(Yolu)) return a;
            var v = Veri.Json(File.ReadAllText(Yolu));
            if (v == null) return a;
            a.Tur = Veri.S(v, "tur"); a.Youtube = Veri.S(v, "youtube"); a.Dosya = Veri.S(v, "dosya");
            a.Klasor = Veri.S(v, "klasor"); a.Kaynak = Veri.S(v, "kaynak"); a.Ad = Veri.S(v, "ad");
            object o;
            if (v.TryGetValue("cam_acik", out o) && o is bool) a.CamAcik = (bool)o;
            a.CamSaydam = Sayi(v, "cam_saydam", a.CamSaydam);
            a.CamBulanik = Sayi(v, "cam_bulanik", a.CamBulanik);
            a.CamKose = Sayi(v, "cam_kose", a.CamKose);
            a.CamParlama = Sayi(v, "cam_parlama", a.CamParlama);
            a.Koyuluk = Sayi(v, "koyuluk", a.Koyuluk);
            foreach (var g in Veri.Liste(v, "gecmis"))
                a.Gecmis.Add(new Kayit { Tur = Veri.S(g, "tur"), Deger = Veri.S(g, "deger"), Ad = Veri.S(g, "ad"), Kaynak = Veri.S(g, "kaynak") });
        }
        catch { }
        return a;
    }

    static double Sayi(Dictionary<string, object> v, string k, double varsayilan)
    {
        object o;
        // JavaScriptSerializer gives int for whole numbers and decimal for fractions.
        if (!v.TryGetValue(k, out o) || !(o is int || o is long || o is decimal || o is double)) return varsayilan;
        return Convert.ToDouble(o, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Writes beside the file first and swaps it in, so the Discord side never reads half a file.</summary>
    public void Yaz()
    {
        Directory.CreateDirectory(VencordY.Kok);
        var o = new Dictionary<string, object>
        {
            { "tur", Tur }, { "youtube", Youtube }, { "dosya", Dosya }, { "klasor", Klasor }, { "kaynak", Kaynak }, { "ad", Ad },
            { "cam_acik", CamAcik }, { "cam_saydam", CamSaydam }, { "cam_bulanik", CamBulanik }, { "cam_kose", CamKose },
            { "cam_parlama", CamParlama }, { "koyuluk", Koyuluk },
            { "gecmis", Gecmis.Select(g => new Dictionary<string, object> { { "tur", g.Tur }, { "deger", g.Deger }, { "ad", g.Ad }, { "kaynak", g.Kaynak } }).ToArray() }
        };
        File.WriteAllText(Yolu + ".yeni", new JavaScriptSerializer().Serialize(o));
        if (File.Exists(Yolu)) File.Replace(Yolu + ".yeni", Yolu, null);
        else File.Move(Yolu + ".yeni", Yolu);
    }

    // Şu anki seçimin geçmişteki değeri.
    string Deger => Tur == "youtube" ? Youtube : Tur == "sahne" ? Klasor : Dosya;

    /// <summary>
    /// Puts the current choice at the top of the history. An earlier entry with the same type and
    /// value is dropped, so a choice appears once. Nothing is added when no background is set.
    /// </summary>
    public void GecmiseEkle()
    {
        if (Tur == "") return;
        string d = Deger;
        Gecmis.RemoveAll(g => g.Tur == Tur && g.Deger == d);
        Gecmis.Insert(0, new Kayit { Tur = Tur, Deger = d, Ad = Ad, Kaynak = Kaynak });
        if (Gecmis.Count > GecmisSiniri) Gecmis.RemoveRange(GecmisSiniri, Gecmis.Count - GecmisSiniri);
    }

    public string Ozet()
    {
        if (Tur == "") return "Arka plan yok";
        if (Ad != "") return Ad;
        if (Tur == "youtube") return "YouTube · " + Youtube;
        return Path.GetFileName((Tur == "sahne" ? Klasor : Dosya).TrimEnd('\\', '/'));
    }

    /// <summary>A Wallpaper Engine scene: drawn live from its folder, the poster shows meanwhile.</summary>
    public void SahneAyarla(string klasor, string ad, string poster)
    {
        Tur = "sahne"; Kaynak = "we";
        Klasor = klasor ?? ""; Ad = ad ?? ""; Dosya = poster ?? ""; Youtube = "";
    }

    static string Uzanti(string s) { try { return Path.GetExtension(s ?? "").ToLowerInvariant(); } catch { return ""; } }

    public static bool VideoMu(string s) => Videolar.Contains(Uzanti(s));

    public static bool Destekli(string s) => Desteklenen.Contains(Uzanti(s));

    /// <summary>
    /// The scene's main picture (decoded once and cached by WeSahne), else the preview that
    /// project.json names, else null. Slow on first use.
    /// </summary>
    public static string SahnePosteri(string klasor)
    {
        try { return WeSahne.AnaGorsel(klasor); } catch { return null; }
    }

    /// <summary>The 11-character id from a watch, youtu.be, shorts, embed or live link, or a bare id; otherwise null.</summary>
    public static string YoutubeKimligi(string s)
    {
        var id = YoutubeExplode.Videos.VideoId.TryParse((s ?? "").Trim());
        return id.HasValue ? id.Value.Value : null;
    }
}
