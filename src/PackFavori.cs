using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

/// <summary>
/// Favourite packs (the star on a pack card), kept in Cf\favoriler.json as {"packler":[id…]}.
/// Touches no pack files.
/// </summary>
static class PackFavori
{
    /// <summary>Raised after every toggle; the pack page re-renders its favourites tab.</summary>
    public static Action Degisti;
    static HashSet<string> liste;

    static string Dosya { get { return Path.Combine(Yol.Cf, "favoriler.json"); } }

    public static bool Var(string id)
    {
        if (liste == null) liste = Oku();
        return liste.Contains(id);
    }

    /// <summary>Reads the saved list; a missing or broken file gives an empty one.</summary>
    public static HashSet<string> Oku()
    {
        try { return new HashSet<string>(Veri.Dizgiler(Veri.Json(File.ReadAllText(Dosya)), "packler")); }
        catch { return new HashSet<string>(); }
    }

    public static void Degistir(string id)
    {
        if (liste == null) liste = Oku();
        if (!liste.Remove(id)) liste.Add(id);
        // Yazılamazsa yıldız bu oturum için yine de değişir.
        try
        {
            Directory.CreateDirectory(Yol.Cf);
            string yeni = Dosya + ".yeni";
            File.WriteAllText(yeni, new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "packler", liste.ToArray() } }));
            if (File.Exists(Dosya)) File.Delete(Dosya);
            File.Move(yeni, Dosya);
        }
        catch { }
        if (Degisti != null) Degisti();
    }
}
