/*
 * Talks over HTTP to a local helper on loopback port 3810, and defines a panel that scrolls only
 * vertically. Acik and KomutTamam both read /cf/ayarlar: Acik only checks for a 200, and
 * KomutTamam reads the komutTamam counter. KomutGonder posts a command with a key read from a file
 * and returns the assigned sequence number, which can be compared with KomutTamam. Gonder sends a
 * bodyless POST to any path, and every request sets Proxy to null so loopback calls bypass the
 * system proxy.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

internal static class Yardimci
{
    public static bool Acik()
    {
        try
        {
            // 600 ms timeouts keep the check short. Any exception, including a non-success status
            // thrown by GetResponse, yields false.
            var istek = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:3810/cf/ayarlar"); istek.Timeout = 600; istek.ReadWriteTimeout = 600; istek.Proxy = null;
            using (var cevap = (HttpWebResponse)istek.GetResponse()) return cevap.StatusCode == HttpStatusCode.OK;
        } catch { return false; }
    }

    // Komutu gönderir, verilen sıra numarasını döndürür
    public static long KomutGonder(string metin)
    {
        // The key file is read and trimmed on every call. Unlike the other methods here, nothing
        // is caught, so a missing file or a network error reaches the caller.
        string anahtar = File.ReadAllText(Path.Combine(Yol.Cf, "komut_anahtari.txt")).Trim();
        var istek = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:3810/komut"); istek.Method = "POST"; istek.Timeout = 2000; istek.ReadWriteTimeout = 2000; istek.Proxy = null;
        istek.ContentType = "text/plain; charset=utf-8"; istek.Headers["X-CF-Anahtar"] = anahtar;
        byte[] gov = Encoding.UTF8.GetBytes(metin); istek.ContentLength = gov.Length;
        using (var akis = istek.GetRequestStream()) akis.Write(gov, 0, gov.Length);
        using (var cevap = istek.GetResponse()) using (var oku = new StreamReader(cevap.GetResponseStream()))
        {
            var o = Veri.Json(oku.ReadToEnd()); object no;
            // A reply without a "no" field throws instead of returning a number.
            if (o == null || !o.TryGetValue("no", out no)) throw new Exception("QuaranixF bu sürümde komut almıyor");
            return Convert.ToInt64(no);
        }
    }
    // En son işlenen komutun sırası (0 = yok/ulaşılamıyor)
    public static long KomutTamam()
    {
        try { var istek = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:3810/cf/ayarlar"); istek.Timeout = 1000; istek.ReadWriteTimeout = 1000; istek.Proxy = null;
            // An absent or null field and any failure all return 0, so 0 cannot be told apart from
            // "nothing processed yet".
            using (var cevap = istek.GetResponse()) using (var oku = new StreamReader(cevap.GetResponseStream())) { var o = Veri.Json(oku.ReadToEnd()); object v; return o != null && o.TryGetValue("komutTamam", out v) && v != null ? Convert.ToInt64(v) : 0; } }
        catch { return 0; }
    }

    public static bool Gonder(string yol)
    {
        try
        {
            var istek = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:3810" + yol);
            // Sends an empty body with ContentLength 0 and closes the response at once; any
            // success status returns true.
            istek.Method = "POST"; istek.ContentLength = 0; istek.Timeout = 1500; istek.Proxy = null;
            istek.GetResponse().Close();
            return true;
        }
        catch { return false; }
    }
}

// Yalnızca dikey kayan panel: yatay kaydırma çubuğu kapalı tutulur,
// fare üstüne gelince tekerlek için odak alınır.
internal class KaydirPanel : Panel
{
    public KaydirPanel()
    {
        // Selectable lets the panel take focus so it receives mouse-wheel messages.
        SetStyle(ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        // HorizontalScroll is changed while AutoScroll is off, because automatic scrolling
        // recalculates those values. Turning AutoScroll back on afterwards enables vertical
        // scrolling.
        AutoScroll = false;
        HorizontalScroll.Maximum = 0;
        HorizontalScroll.Enabled = false;
        HorizontalScroll.Visible = false;
        AutoScroll = true;
        TabStop = true;
    }

    protected override void OnScroll(ScrollEventArgs se)
    {
        if (se.ScrollOrientation == ScrollOrientation.HorizontalScroll)
        {
            // The AutoScrollPosition getter returns negative offsets and the setter takes positive
            // ones, so -Y keeps the vertical position while X resets to 0.
            AutoScrollPosition = new Point(0, -AutoScrollPosition.Y);
            return;
        }
        base.OnScroll(se);
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        // Layout can show the horizontal bar again when content is wider than the panel, so it is
        // hidden after every layout pass.
        if (HorizontalScroll.Visible)
        {
            HorizontalScroll.Visible = false;
            if (AutoScrollPosition.X != 0)
                AutoScrollPosition = new Point(0, -AutoScrollPosition.Y);
        }
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        // Focusing on hover lets the wheel scroll the panel without a click first.
        Focus();
        base.OnMouseEnter(e);
    }
}
