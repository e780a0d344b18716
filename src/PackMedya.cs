using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

/// <summary>
/// A pack's picture or sprite-sheet "video", read from one entry of the site's "medya" list:
/// adres, sha256 (the picture or sheet), kapak, kapak_sha256 (a separate cover for a video),
/// video, fps, kare_gen, kare_yuk, kare_sayisi. A sheet holds its frames side by side in one
/// row, left to right, each kare_gen × kare_yuk.
/// </summary>
class PackMedya
{
    public string Adres = "", Sha = "", ResimAdres = "", ResimSha = "", KapakAdres = "";
    public bool VideoMu;
    public int Fps = 24;
    int kareGen, kareYuk, kareSayisi = 1;

    /// <summary>The sheet area of frame kare; past the last frame it starts again from frame 0.</summary>
    public Rectangle KareAlani(int kare)
    {
        return new Rectangle(kare % kareSayisi * kareGen, 0, kareGen, kareYuk);
    }

    /// <summary>
    /// Null for an entry without adres, and for a video whose frame size or count is missing.
    /// The still picture (ResimAdres) is the cover when a video has one, else the picture or
    /// sheet itself; Kutu then draws the sheet's first frame.
    /// </summary>
    public static PackMedya Oku(Dictionary<string, object> d)
    {
        string adres = Veri.S(d, "adres");
        if (adres == "") return null;
        object v;
        var m = new PackMedya
        {
            Adres = adres, Sha = Veri.S(d, "sha256"), KapakAdres = Veri.S(d, "kapak"),
            VideoMu = d.TryGetValue("video", out v) && v is bool && (bool)v
        };
        bool kapakli = m.VideoMu && m.KapakAdres != "";
        m.ResimAdres = kapakli ? m.KapakAdres : adres;
        m.ResimSha = kapakli ? Veri.S(d, "kapak_sha256") : m.Sha;
        if (!m.VideoMu) return m;
        m.kareGen = Sayi(d, "kare_gen", 0);
        m.kareYuk = Sayi(d, "kare_yuk", 0);
        m.kareSayisi = Sayi(d, "kare_sayisi", 0);
        if (m.kareGen <= 0 || m.kareYuk <= 0 || m.kareSayisi <= 0) return null;
        m.Fps = Math.Max(1, Sayi(d, "fps", 24));
        return m;
    }

    // Sayı, metin ya da ondalık gelebilir; okunamazsa varsayılan.
    static int Sayi(Dictionary<string, object> d, string k, int varsayilan)
    {
        object v;
        if (!d.TryGetValue(k, out v) || v == null) return varsayilan;
        try { return (int)Math.Round(Convert.ToDouble(v, CultureInfo.InvariantCulture)); } catch { return varsayilan; }
    }
}
