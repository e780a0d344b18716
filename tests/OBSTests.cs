/*
 * Starts the OBS panel server twice and polls its /durum endpoint on localhost. It checks the
 * wildcard CORS header, a klipler array and bagli false in the JSON, and that the engine reports
 * itself running.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using Xunit;

public class OBSTests
{
    [Fact]
    public void PanelSunucusuDurumdaKliplerDizisiVerir()
    {
        OBSMotoru.Baslat();
        OBSMotoru.Baslat(); // ikinci çağrı bir şey yapmaz
        string metin = null, cors = null;
        // Retries at most 50 times at 100 ms, about 5 s, while the server may still be starting.
        // Only a WebException triggers a retry.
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
}
