using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PackCekirdek
{
    // FiveM'in kendi dosyaları ve oyunun bilinen yolları
    public static class Bilgi
    {
        // Oyunun pack'lerin değiştirdiği veri dosyaları: klasör, sonra içindeki adlar
        static readonly string[,] Tablo =
        {
            { "common/data/", "visualsettings.dat clouds.xml cloudkeyframes.xml hbaosettings.xml hdao2settings.xml"
                + " grasslodsettings.xml grassshadowlodsettings.xml cpqsmix_ssaosettings.xml lensflare.xml lensflare_f.xml"
                + " lensflare_m.xml lensflare_t.xml tcinstbox_types.meta terraintessellation.xml playerswitch.meta"
                + " watertune.xml branchbend_maxshadersetting.xml branchbend_windsettings.xml fogshapes.xml"
                + " handling.meta dlclist.xml" },
            { "common/data/effects/", "bloodfx.dat entityfx.dat explosionfx.dat firefx.dat liquidfx.dat weaponfx.dat"
                + " wheelfx.dat decals.dat decals_cs.dat scriptfx.dat ptxclipregions.dat vfxlightningsettings.xml fxdecal.ytd" },
            { "common/data/levels/gta5/", "time.xml weather.xml water.xml vehicles.meta" },
            { "common/data/timecycle/", "timecycle_mods_1.xml timecycle_mods_2.xml timecycle_mods_3.xml timecycle_mods_4.xml"
                + " w_blizzard.xml w_clear.xml w_clearing.xml w_clouds.xml w_extrasunny.xml w_foggy.xml w_halloween.xml"
                + " w_neutral.xml w_overcast.xml w_rain.xml w_smog.xml w_snow.xml w_snowlight.xml w_thunder.xml w_xmas.xml" },
            { "common/data/ai/", "weapons.meta weaponcomponents.meta" }
        };

        /// <summary>
        /// Game paths ("common/data/levels/gta5/weather.xml"), compared ordinally; the value is the
        /// file name.
        /// </summary>
        public static readonly Dictionary<string, string> Yerler = YerleriKur();

        // dosya adı → oyundaki yolları
        public static readonly Dictionary<string, List<string>> Adlar = Yerler
            .GroupBy(y => y.Value, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Select(y => y.Key).ToList(), StringComparer.OrdinalIgnoreCase);

        // GTA V'in x64\audio\sfx klasöründeki ses arşivleri
        public static readonly HashSet<string> SesArsivleri = new HashSet<string>(
            ("CUTSCENE_MASTERED_ONLY EXPLOSIONS INTERACTIVE_MUSIC ONESHOT_AMBIENCE PAIN POLICE_SCANNER PROLOGUE RESIDENT"
            + " SCRIPT STREAMED_AMBIENCE STREAMED_VEHICLES STREAMED_VEHICLES_GRANULAR STREAMED_VEHICLES_GRANULAR_NPC"
            + " STREAMED_VEHICLES_LOW_LATENCY STREAMS WEAPONS_PLAYER").Split(' ').Select(a => a + ".rpf"),
            StringComparer.OrdinalIgnoreCase);

        public static string FiveMYolu(string p) { return "citizen/" + p; }

        static Dictionary<string, string> YerleriKur()
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < Tablo.GetLength(0); i++)
                foreach (string ad in Tablo[i, 1].Split(' '))
                    d[Tablo[i, 0] + ad] = ad;
            return d;
        }

        static string resmiDosya;
        static DateTime resmiZaman;
        static Dictionary<string, Tuple<long, string>> resmi = new Dictionary<string, Tuple<long, string>>(StringComparer.OrdinalIgnoreCase);

        public static Dictionary<string, Tuple<long, string>> Resmi() { return Resmi(Ayar.FiveMApp); }

        /// <summary>
        /// FiveM's own files from the FiveM.app's content_index.xml: "citizen/common/data/x.xml" →
        /// (size, SHA-1), ignoring case. Read again only when the index or the folder changes; a
        /// missing or unreadable index gives an empty list.
        /// </summary>
        public static Dictionary<string, Tuple<long, string>> Resmi(string app)
        {
            string dosya;
            try { dosya = Path.Combine(app, "content_index.xml"); } catch { dosya = ""; }
            DateTime z = File.Exists(dosya) ? File.GetLastWriteTimeUtc(dosya) : DateTime.MinValue;
            if (dosya == resmiDosya && z == resmiZaman) return resmi;
            var sonuc = new Dictionary<string, Tuple<long, string>>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (Match m in Regex.Matches(File.ReadAllText(dosya), @"<ContentFile Name=""([^""]+)"" Size=""(\d+)"" SHA1Hash=""([0-9A-Fa-f]+)"""))
                    sonuc[m.Groups[1].Value.Replace('\\', '/')] = Tuple.Create(long.Parse(m.Groups[2].Value), m.Groups[3].Value.ToLowerInvariant());
            }
            catch { }
            resmi = sonuc; resmiDosya = dosya; resmiZaman = z;
            return sonuc;
        }
    }
}
