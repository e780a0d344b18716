using System;
using System.Threading;
using System.Windows.Forms;

// Giriş noktası: QuaraNix kendini başka görevler için de başlatır; her görev kendi bayrağıyla gelir.
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        string kip = args.Length > 0 ? args[0] : "";
        // Yönetici olarak açılan ses yazıcısı: mutex, giriş ya da pencere beklemeden işini yapar.
        if (kip == "--gta-yaz") { PackMotoru.GtaYazYonetici(args[1]); return; }

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        switch (kip)
        {
            case "--duvar": DuvarMotoru.Calistir(); return;
            case "--kayit": KayitMotoru.Calistir(); return;
            case "--bildirim": GuncellemeBildirici.Calistir(); return;
            case "--imlec": ImlecPenceresi.Calistir(); return;
            case "--gorev-cubugu": GorevCubugu.Calistir(); return;
        }

        // Tek ana pencere. Güncellemeden sonra (--yeniden) eski süreç bırakana kadar beklenir.
        bool yeni;
        using (var kilit = new Mutex(true, @"Local\QuaraNixAna", out yeni))
        {
            if (!yeni && kip == "--yeniden")
                try { yeni = kilit.WaitOne(TimeSpan.FromSeconds(30)); } catch (AbandonedMutexException) { yeni = true; }
            if (!yeni) { TekPencere.OndekiniGetir(); return; }
            Application.Run(new AnaPencere());
        }
    }
}
