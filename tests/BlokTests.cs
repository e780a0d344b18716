using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Ortak sayfa bloklarının tıklamaları, kendi fare işleyicilerinden geçerek.
public class BlokTests
{
    static object Cagir(object o, string ad, params object[] a)
    {
        return o.GetType().GetMethod(ad, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, a);
    }
    static MouseEventArgs Fare(int x, int y) { return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0); }
    static Point Orta(Rectangle r) { return new Point(r.X + r.Width / 2, r.Y + r.Height / 2); }

    [Fact]
    public void DugmeSatiri_TikBasilanDugmeninSirasiniVerir()
    {
        var d = new[] { new Dugme("Bir"), new Dugme("İki"), new Dugme("Üç") };
        using (var s = new DugmeSatiri(d))
        {
            var gelen = new List<int>();
            s.Tik = gelen.Add;
            Cagir(d[1], "OnClick", EventArgs.Empty);
            Cagir(d[2], "OnClick", EventArgs.Empty);
            Assert.Equal(new[] { 1, 2 }, gelen);
        }
    }

    [Fact]
    public void SekmeSatiri_TiklananSekmeninAnahtariniVerir()
    {
        var sekmeler = new List<SekmeSatiri.Sekme>
        {
            new SekmeSatiri.Sekme { Anahtar = "a", Metin = "Birinci", Renk = Color.Red, Simge = "\uE735" },
            new SekmeSatiri.Sekme { Anahtar = "b", Metin = "İkinci", Renk = Color.Blue },
        };
        string gelen = null;
        using (var s = new SekmeSatiri(sekmeler, "a", k => gelen = k))
        {
            s.SetBounds(0, 0, 600, s.Yerlestir(600));
            var alanlar = (List<Rectangle>)typeof(SekmeSatiri).GetField("alanlar", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s);
            Point p = Orta(alanlar[1]);
            Cagir(s, "OnMouseClick", Fare(p.X, p.Y));
            Assert.Equal("b", gelen);
            // A click beside the tabs selects nothing.
            gelen = null;
            Cagir(s, "OnMouseClick", Fare(599, 20));
            Assert.Null(gelen);
        }
    }

    [Fact]
    public void Bant_DugmesiEylemiCalistirir()
    {
        int sayac = 0;
        using (var b = new Bant("Uyarı", Color.Orange, "Tekrar dene", () => sayac++))
        {
            b.SetBounds(0, 0, 500, b.Yerlestir(500));
            Cagir(b.Controls.OfType<Dugme>().Single(), "OnClick", EventArgs.Empty);
            Assert.Equal(1, sayac);
        }
    }

    [Fact]
    public void Surgu_SurukleyinceDegerBirakincaSonDeger()
    {
        var degisen = new List<int>();
        int birakilan = -1;
        using (var s = new Surgu("Saydamlık", 0, 100, 50, v => "%" + v) { Degisiyor = degisen.Add, Birakildi = v => birakilan = v })
        {
            s.SetBounds(0, 0, 220, s.Yerlestir(220));
            Cagir(s, "OnMouseDown", Fare(10, 40));   // rayın sol ucu
            Cagir(s, "OnMouseMove", Fare(400, 40));  // sağ ucun ötesi, üst sınırda kalır
            Cagir(s, "OnMouseUp", Fare(400, 40));
            Assert.Equal(new[] { 0, 100 }, degisen);
            Assert.Equal(100, birakilan);
        }
    }

    [Fact]
    public void EkranSecici_TiklananEkraninKimligiVazgecinceNull()
    {
        var ekranlar = new List<MasaEkrani.Bilgi>
        {
            new MasaEkrani.Bilgi { Kimlik = "sol", Ad = "Ekran 1", No = 1, Ana = true, Alan = new Rectangle(0, 0, 1920, 1080) },
            new MasaEkrani.Bilgi { Kimlik = "sag", Ad = "Ekran 2", No = 2, Alan = new Rectangle(1920, 0, 1280, 1024) },
        };
        using (var f = new EkranSecici("Hangi ekrana koyalım?", ekranlar, new Dictionary<string, Image>()))
        {
            Point p = Orta((Rectangle)Cagir(f, "Alan", 1));
            Cagir(f, "OnMouseClick", Fare(p.X, p.Y));
            Assert.Equal("sag", f.Secim);
        }
        using (var f = new EkranSecici("Hangi ekrana koyalım?", ekranlar, new Dictionary<string, Image>()))
        {
            Cagir(f.Controls.OfType<Dugme>().Single(d => d.Text == "Vazgeç"), "OnClick", EventArgs.Empty);
            Assert.Null(f.Secim);
        }
    }
}
