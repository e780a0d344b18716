using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Pack pictures and sprite sheets from the site. The first request for an address returns null
/// and loads it on a pool thread: from Onbellek\medya when the saved copy still matches its hash,
/// else with CfSite.Indir. A download whose hash does not match is dropped. When the picture is
/// ready every control that asked for it is repainted. The UI thread only reads the dictionary.
/// </summary>
static class MedyaOnbellek
{
    static readonly object kilit = new object();
    static readonly Dictionary<string, Image> hazir = new Dictionary<string, Image>();
    static readonly Dictionary<string, List<Control>> bekleyen = new Dictionary<string, List<Control>>();

    static string Klasor { get { return Path.Combine(Yol.Onbellek, "medya"); } }

    /// <summary>The window and the playing video.</summary>
    public static Image Buyuk(string adres, string sha, Control sahip) { return Al(adres, sha, sahip); }

    /// <summary>
    /// The resting card. Not scaled down: Kutu takes a sheet's first frame from this image with
    /// KareAlani, which counts in the full-size pixels.
    /// </summary>
    public static Image Kucuk(string adres, string sha, Control sahip) { return Al(adres, sha, sahip); }

    static Image Al(string adres, string sha, Control sahip)
    {
        if (string.IsNullOrEmpty(adres)) return null;
        string anahtar = adres + "|" + sha;
        lock (kilit)
        {
            Image i;
            if (hazir.TryGetValue(anahtar, out i)) return i;
            List<Control> l;
            if (bekleyen.TryGetValue(anahtar, out l)) { if (!l.Contains(sahip)) l.Add(sahip); return null; }
            bekleyen[anahtar] = new List<Control> { sahip };
        }
        ThreadPool.QueueUserWorkItem(_ => Yukle(anahtar, adres, sha ?? ""));
        return null;
    }

    static void Yukle(string anahtar, string adres, string sha)
    {
        Image resim = null;
        try
        {
            // Yalnız gerçek bir özetle diske yazılır; özetsiz resim her açılışta yeniden iner.
            string yol = Regex.IsMatch(sha, "^[0-9a-f]{64}$") ? Path.Combine(Klasor, sha) : null;
            byte[] b = null;
            if (yol != null && File.Exists(yol))
            {
                b = File.ReadAllBytes(yol);
                if (CfSite.Sha256(b) != sha) b = null;
            }
            if (b == null)
            {
                b = CfSite.Indir(adres, 30000);
                if (sha != "" && CfSite.Sha256(b) != sha) b = null;          // bozuk indirme
                else if (yol != null)
                {
                    Directory.CreateDirectory(Klasor);
                    File.WriteAllBytes(yol + ".yeni", b);
                    if (File.Exists(yol)) File.Delete(yol);
                    File.Move(yol + ".yeni", yol);
                }
            }
            if (b != null) resim = Image.FromStream(new MemoryStream(b));
        }
        catch { }
        List<Control> sahipler;
        lock (kilit)
        {
            if (resim != null) hazir[anahtar] = resim;
            bekleyen.TryGetValue(anahtar, out sahipler);
            bekleyen.Remove(anahtar);
        }
        if (resim == null || sahipler == null) return;
        foreach (Control c in sahipler)
        {
            // Kapanmış ya da henüz gösterilmemiş kart atlanır; gösterilince zaten çizer.
            try { if (c.IsHandleCreated && !c.IsDisposed) c.BeginInvoke(new Action(c.Invalidate)); } catch { }
        }
    }

    /// <summary>
    /// Draws the kaynak part of the picture (a whole picture or one frame) so it covers hedef,
    /// cropping the overflow from the middle, like R.Kapla.
    /// </summary>
    public static void Ciz(Graphics g, Image resim, Rectangle kaynak, RectangleF hedef)
    {
        if (resim == null || kaynak.Width <= 0 || kaynak.Height <= 0) return;
        float o = Math.Max(hedef.Width / kaynak.Width, hedef.Height / kaynak.Height);
        float w = hedef.Width / o, h = hedef.Height / o;
        InterpolationMode eski = g.InterpolationMode;
        g.InterpolationMode = InterpolationMode.HighQualityBilinear;
        g.DrawImage(resim, hedef, new RectangleF(kaynak.X + (kaynak.Width - w) / 2, kaynak.Y + (kaynak.Height - h) / 2, w, h), GraphicsUnit.Pixel);
        g.InterpolationMode = eski;
    }
}
