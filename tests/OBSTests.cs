using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

public class OBSTests
{
    [Fact]
    public void IniYazIniOkuBolumVeAnahtariKorur()
    {
        var d = Path.Combine(Path.GetTempPath(), "obs_ini_" + Guid.NewGuid().ToString("N"));
        try
        {
            var ini = Path.Combine(d, "user.ini");
            Directory.CreateDirectory(d);
            File.WriteAllText(ini, "[Basic]\nProfile=A\n\n[BasicWindow]\nGeometry=xyz\n");
            OBSMotoru.IniYaz(ini, "BasicWindow", "ExtraBrowserDocks", "[{\"url\":\"a?b=c\"}]");
            OBSMotoru.IniYaz(ini, "Basic", "Profile", "B");
            OBSMotoru.IniYaz(ini, "Appearance", "Theme", "com.quaranix.QuaraNix");

            Assert.Equal("[{\"url\":\"a?b=c\"}]", OBSMotoru.IniOku(ini, "BasicWindow", "ExtraBrowserDocks"));
            Assert.Equal("xyz", OBSMotoru.IniOku(ini, "BasicWindow", "Geometry"));
            Assert.Equal("B", OBSMotoru.IniOku(ini, "Basic", "Profile"));
            Assert.Equal("com.quaranix.QuaraNix", OBSMotoru.IniOku(ini, "Appearance", "Theme"));
            Assert.Null(OBSMotoru.IniOku(ini, "Basic", "Theme"));
            Assert.Null(OBSMotoru.IniOku(Path.Combine(d, "yok.ini"), "Basic", "Profile"));
        }
        finally { Directory.Delete(d, true); }
    }

    [Fact]
    public void PanelSunucusuDurumdaKliplerDizisiVerir()
    {
        OBSMotoru.Baslat();
        OBSMotoru.Baslat(); // ikinci çağrı bir şey yapmaz
        string metin = null, cors = null;
        for (int i = 0; i < 50 && metin == null; i++)
        {
            try
            {
                using (var w = new WebClient())
                {
                    metin = w.DownloadString("http://127.0.0.1:" + OBSKopru.Port + "/durum");
                    cors = w.ResponseHeaders["Access-Control-Allow-Origin"];
                }
            }
            catch (WebException) { Thread.Sleep(100); }
        }
        Assert.NotNull(metin);
        Assert.Equal("*", cors);
        var j = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(metin);
        Assert.IsType<object[]>(j["klipler"]);
        Assert.False((bool)j["bagli"]);
        Assert.True(OBSMotoru.Calisiyor);
    }

    [Fact]
    public void KartDugmeleriKurulumaGoreCagirir()
    {
        var pf = Environment.GetEnvironmentVariable("ProgramFiles");
        var d = Path.Combine(Path.GetTempPath(), "obs_pf_" + Guid.NewGuid().ToString("N"));
        try
        {
            Environment.SetEnvironmentVariable("ProgramFiles", d);
            var olan = new List<string>();
            var k = new OBSKopruKarti { Yukle = () => olan.Add("yukle"), Kur = () => olan.Add("kur"), Kaldir = () => olan.Add("kaldir") };
            using (var f = new Form())
            {
                f.Controls.Add(k);
                f.Show();
                Action bas = () =>
                {
                    k.Yerlestir(800);
                    foreach (var b in k.Controls.OfType<Dugme>().Where(b => b.Visible))
                        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b, new object[] { EventArgs.Empty });
                };
                // OBS yok: yalnızca yükle.
                bas();
                Assert.Equal(new[] { "yukle" }, olan);
                // OBS var, köprü yok: yalnızca kur.
                Directory.CreateDirectory(Path.Combine(d, "obs-studio", "bin", "64bit"));
                File.WriteAllText(Path.Combine(d, "obs-studio", "bin", "64bit", "obs64.exe"), "");
                olan.Clear();
                bas();
                Assert.Equal(new[] { "kur" }, olan);
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("ProgramFiles", pf);
            if (Directory.Exists(d)) Directory.Delete(d, true);
        }
    }
}
