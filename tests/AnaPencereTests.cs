/*
 * Drives the main window through reflection. Ac opens an AnaPencere while holding two named
 * mutexes, runs a check, stops the window's private timer and fails if the UI thread raised any
 * exception. The tests either sign out and look at the login curtain, or sign in with Hesap.Giris
 * and then call the private Goster for each route, run the library search through private fields,
 * or start a sign-in from the account card. Every signed-in test calls Hesap.Cikis in a finally
 * block so the shared login state does not carry over to later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Ana pencere Xvfb'de: girişsizken perde, girişliyken Goster'in her sayfası.
public class AnaPencereTests
{
    // Goster'in switch'indeki her durum, sonra varsayılan "ana".
    static readonly string[] Rotalar = { "fivem", "fivem/packs", "fivem/commands", "fivem/plugins", "fivem/themes",
        "discord", "discord/plugins", "discord/themes", "discord/fonts", "discord/custom", "discord/library",
        "windows/library", "windows", "windows/cursor", "windows/taskbar", "obs", "ana" };

    /// <summary>
    /// Reads a private instance field by name. If the name is misspelled, GetField returns null and
    /// the call fails with NullReferenceException rather than a clear assertion.
    /// </summary>
    static object Alan(object o, string ad) { return o.GetType().GetField(ad, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

    // Pencereyi açar; kendi süreçlerini başlatan yardımcılar (--bildirim, --gorev-cubugu) çalışıyor sayılır.
    static void Ac(Action<AnaPencere> is_)
    {
        // Exceptions that WinForms routes to Application.ThreadException during DoEvents are
        // collected here instead of going to the default handler. The final Assert.Empty then
        // turns them into a test failure.
        var hatalar = new List<Exception>();
        ThreadExceptionEventHandler yakala = (s, e) => hatalar.Add(e.Exception);
        Application.ThreadException += yakala;
        try
        {
            // Both mutexes are created already owned, so the window finds them taken and treats
            // those helpers as running instead of launching them. Disposing them at the end of the
            // using block closes them.
            using (new Mutex(true, @"Local\QuaraNixBildirim"))
            using (new Mutex(true, @"Local\QuaraNixGorevCubugu"))
            using (var f = new AnaPencere())
            {
                // The timer is stopped in finally, before the form is disposed, so its ticks
                // cannot keep firing after the check, even when the check throws.
                try { f.Show(); Application.DoEvents(); is_(f); }
                finally { ((System.Windows.Forms.Timer)Alan(f, "zamanlayici")).Stop(); }
            }
        }
        finally { Application.ThreadException -= yakala; }
        // This runs only after the handler is removed. If the check itself throws, that exception
        // propagates and this assert is never reached.
        Assert.Empty(hatalar);
    }

    [Fact]
    public void GirisYokken_PerdeOndeGorunur()
    {
        // Signs out first, because the login state is shared with the other tests.
        Hesap.Cikis();
        Ac(f =>
        {
            var perde = f.Controls.OfType<GirisPerdesi>().Single();
            Assert.True(perde.Visible);
            // Child index 0 is the front of the z-order, so the curtain covers every other
            // control.
            Assert.Equal(0, f.Controls.GetChildIndex(perde));
        });
    }

    [Fact]
    public void Girisle_HerRotaKendiSayfasiniHatasizAcar()
    {
        try
        {
            // Giris returns null on success. The callback ignores the progress messages.
            Assert.Null(Hesap.Giris(m => { }));
            Ac(f =>
            {
                Assert.False(f.Controls.OfType<GirisPerdesi>().Single().Visible);
                var goster = typeof(AnaPencere).GetMethod("Goster", BindingFlags.NonPublic | BindingFlags.Instance);
                var ust = (UstCubuk)Alan(f, "ust");
                var basliklar = new HashSet<string>();
                foreach (string k in Rotalar)
                {
                    // Shows each route in turn. Refresh and DoEvents let the page build and paint,
                    // so layout or paint errors reach the ThreadException collector.
                    goster.Invoke(f, new object[] { k, false });
                    f.Refresh();
                    Application.DoEvents();
                    // HashSet.Add returns false on a repeated title, so every route must produce a
                    // distinct header text. The message names the route that repeated one.
                    Assert.True(basliklar.Add(ust.Metin), k + ": " + ust.Metin);
                    if (k == "fivem")
                    {
                        var sayfa = (Control)Alan(f, "sayfa");
                        Assert.Single(sayfa.Controls.OfType<QuaranixFKarti>());
                        Assert.Single(sayfa.Controls.OfType<SayfaBaglantilari>());
                    }
                }
            });
        }
        finally { Hesap.Cikis(); }
    }

    // Arka plan kütüphanesi: etiket ve kelimeyle arama sitenin eşleşen videolarını getirir; eşleşmeyen kelime hiçbirini.
    [Fact]
    public void Kutuphane_EtiketVeKelimeyleAramaEslesenleriGetirir()
    {
        const BindingFlags ozel = BindingFlags.NonPublic | BindingFlags.Instance;
        try
        {
            Assert.Null(Hesap.Giris(m => { }));
            Ac(f =>
            {
                typeof(AnaPencere).GetMethod("Goster", ozel).Invoke(f, new object[] { "discord/library", false });
                Func<string, string, string[]> ara = (etiket, kelime) =>
                {
                    typeof(AnaPencere).GetField("kutEtiket", ozel).SetValue(f, etiket);
                    typeof(AnaPencere).GetField("kutKelime", ozel).SetValue(f, kelime);
                    typeof(AnaPencere).GetMethod("KutuphaneAra", ozel).Invoke(f, new object[] { false });
                    string anahtar = etiket + "|" + kelime + "|1";
                    // Polls at most 200 times at 25 ms, about 5 s. It stops when an error appears,
                    // or when loading has finished and kutSorgu equals the key built from tag,
                    // word and page 1. Comparing the key keeps an earlier finished search from
                    // being taken as this one.
                    for (int i = 0; i < 200 && Alan(f, "kutHata") == null && ((bool)Alan(f, "kutYukleniyor") || (string)Alan(f, "kutSorgu") != anahtar); i++)
                    { Application.DoEvents(); Thread.Sleep(25); }
                    Assert.Null(Alan(f, "kutHata"));
                    return ((List<Dictionary<string, object>>)Alan(f, "kutVideolar")).Select(v => Veri.S(v, "id")).ToArray();
                };
                // The result is compared in order, so the order returned by the search is part of
                // the expectation.
                Assert.Equal(new[] { "qNx0Siyah01", "qNx0Siyah03", "qNx0Neon001" }, ara("black", "siyah"));
                Assert.Equal(new[] { "qNx0Lofi001" }, ara("", "kedi"));
                // A word that matches nothing must give an empty list, not an error.
                Assert.Empty(ara("", "bulunmayan"));
            });
        }
        finally { Hesap.Cikis(); }
    }

    // Hesap kartından giriş: buluttaki yedek okunamayınca şimdiki seçimler onun üstüne yedeklenmez.
    [Fact]
    public void Giris_BulutYedegiOkunamayincaUstuneYazilmaz()
    {
        // Builds the backup path for a fixed account id under the folder named by
        // QUARANIX_SITE_VERI. If that variable is unset, Path.Combine throws.
        string yedek = Path.Combine(Environment.GetEnvironmentVariable("QUARANIX_SITE_VERI"), "durum", "yedek", "100000000000000001.json");
        try
        {
            KatalogTests.Dosyayla(yedek, () =>
            {
                // Seeds the backup with "[]". This is the unreadable backup the test expects to
                // find unchanged at the end.
                File.WriteAllText(yedek, "[]");
                Hesap.Cikis();
                Ac(f =>
                {
                    ((Control)Alan(f, "sayfa")).Controls.OfType<HesapKarti>().Single().Giris();
                    // Waits at most 250 × 20 ms for the login to finish and stop being pending.
                    for (int i = 0; i < 250 && (!Hesap.Girisli || Hesap.GirisBekleniyor); i++) { Application.DoEvents(); Thread.Sleep(20); }
                    Assert.True(Hesap.Girisli);
                    // Pumps messages for about 2 more seconds so any backup write after login has
                    // time to happen before the file is checked.
                    for (int i = 0; i < 100; i++) { Application.DoEvents(); Thread.Sleep(20); }
                });
                Assert.Equal("[]", File.ReadAllText(yedek));
            });
        }
        finally { Hesap.Cikis(); }
    }
}
