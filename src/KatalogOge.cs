using System.Collections.Generic;
using System.Drawing;
using System.Linq;

/// <summary>
/// One catalogue item: a FiveM plugin or theme, a pack, a Discord plugin, theme or font, or a
/// Windows/OBS card. Veri and PackMotoru fill it with object initialisers; every string starts as
/// "" and every list empty, so the cards never meet a null.
/// </summary>
class KatalogOge
{
    public string Id = "", Ad = "", Tur = "", Kisa = "", Detay = "", Onizleme = "", Uygulama = "", Dosya = "", Sha = "",
        Betik = "", BetikSha = "", Aile = "", Eksik = "", Yapimci = "", Tarih = "", Yazan = "";
    public bool Yenile, Varsayilan, Seffaf, Yerel, Yedek, Mods, Kisisel;
    public long Boy;
    public string[] Gerektirir = new string[0], Etiketler = new string[0], Yerine = new string[0], Icerik = new string[0];
    public Color[] Renkler = new Color[0];
    public List<PackMedya> Medya = new List<PackMedya>();

    public bool Pack { get { return Tur == "pack"; } }
    // Önizlemeli kart: pack'ler ve css/js temaları.
    public bool Tema { get { return Pack || Tur == "css" || Tur == "js"; } }
    public bool Discord { get { return Uygulama == "discord"; } }
    // obs:replay de buraya girer; Kutu onu FiveM dalına düşürmesin.
    public bool Windows { get { return Uygulama == "windows" || Uygulama == "obs"; } }

    /// <summary>The first sprite-sheet video, played while the card is hovered; null if none.</summary>
    public PackMedya Video { get { return Medya.FirstOrDefault(m => m.VideoMu); } }
    /// <summary>The first media entry, shown on the resting card; null for an empty list.</summary>
    public PackMedya Kapak { get { return Medya.Count > 0 ? Medya[0] : null; } }
}

/// <summary>An F8 command from the catalogue's "komutlar"; Sablon is filled from Alanlar.</summary>
class FiveMKomut
{
    public string Id, Kategori, Ad, Aciklama, Sablon;
    public bool Sunucu, SadeceAcik, Yeniden;
    public List<KomutAlani> Alanlar = new List<KomutAlani>();
}

/// <summary>One editable field of a command: Tur is "tus", "acik", "sayi" or free text.</summary>
class KomutAlani
{
    public string Ad, Tur, Etiket, Varsayilan;
    public double Min, Max, Adim;
}
