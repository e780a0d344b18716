using System.Collections.Generic;
using System.Linq;

namespace PackCekirdek
{
    /// <summary>
    /// One file of a pack: where it came from, where it goes and why. Hedef is "fivem:..." (under
    /// FiveM.app) or "gta:..." (under the GTA V folder); Not tells why a file is skipped.
    /// </summary>
    public class PlanDosyasi
    {
        public string Kaynak, Gercek, Hedef, Tur, Not;
        public Durum Durum;
        public long Boy;
        public int Oncelik;
    }

    // Kurulum planı: kaynaklar, geçici açma klasörü ve her dosyanın kararı
    public class Plan
    {
        public List<string> Kaynaklar = new List<string>();
        public string Ad, Gecici;
        public List<PlanDosyasi> Dosyalar = new List<PlanDosyasi>();

        public IEnumerable<PlanDosyasi> Kurulacaklar => Dosyalar.Where(d => d.Durum == Durum.Kurulacak);

        /// <summary>
        /// The kinds of files to install, in plan order, each once ("Timecycle", "Ses" ...).
        /// </summary>
        public List<string> Icerik() => Kurulacaklar.Select(d => d.Tur).Distinct().ToList();
    }
}
