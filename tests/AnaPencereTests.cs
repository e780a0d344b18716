using System;
using System.Collections.Generic;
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

    static object Alan(object o, string ad) { return o.GetType().GetField(ad, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

    // Pencereyi açar; kendi süreçlerini başlatan yardımcılar (--bildirim, --gorev-cubugu) çalışıyor sayılır.
    static void Ac(Action<AnaPencere> is_)
    {
        var hatalar = new List<Exception>();
        ThreadExceptionEventHandler yakala = (s, e) => hatalar.Add(e.Exception);
        Application.ThreadException += yakala;
        try
        {
            using (new Mutex(true, @"Local\QuaraNixBildirim"))
            using (new Mutex(true, @"Local\QuaraNixGorevCubugu"))
            using (var f = new AnaPencere())
            {
                try { f.Show(); Application.DoEvents(); is_(f); }
                finally { ((System.Windows.Forms.Timer)Alan(f, "zamanlayici")).Stop(); }
            }
        }
        finally { Application.ThreadException -= yakala; }
        Assert.Empty(hatalar);
    }

    [Fact]
    public void GirisYokken_PerdeOndeGorunur()
    {
        Hesap.Cikis();
        Ac(f =>
        {
            var perde = f.Controls.OfType<GirisPerdesi>().Single();
            Assert.True(perde.Visible);
            Assert.Equal(0, f.Controls.GetChildIndex(perde));
        });
    }

    [Fact]
    public void Girisle_HerRotaKendiSayfasiniHatasizAcar()
    {
        try
        {
            Assert.Null(Hesap.Giris(m => { }));
            Ac(f =>
            {
                Assert.False(f.Controls.OfType<GirisPerdesi>().Single().Visible);
                var goster = typeof(AnaPencere).GetMethod("Goster", BindingFlags.NonPublic | BindingFlags.Instance);
                var ust = (UstCubuk)Alan(f, "ust");
                var basliklar = new HashSet<string>();
                foreach (string k in Rotalar)
                {
                    goster.Invoke(f, new object[] { k, false });
                    f.Refresh();
                    Application.DoEvents();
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
}
