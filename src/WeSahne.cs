/*
 * Turns a scene folder into one still image file and returns its path. Scene files come from a
 * packed scene.pkg or from the folder itself, and scene.json is parsed. For orthographic scenes,
 * the visible image objects are composited onto a canvas. If that covers too little, the largest
 * texture from a big opaque object is used; failing that, the project preview or any texture. TEX
 * containers are parsed by DokuOku, LZ4-unpacked by Lz4 and decoded by HamCoz/Dxt or as embedded
 * images. Puppet models go through KuklaOku, KuklaDurus, KuklaDeri and KuklaCiz. Results are
 * written under Yol.Cf, named after the sanitized folder name, and reused on later calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Web.Script.Serialization;

/// <summary>
/// Holds no static fields, only nested types and static methods, so nothing carries over between
/// calls except the image files written to the cache folder.
/// </summary>
static class WeSahne
{
    /// <summary>
    /// Parsed texture header. Bicim is the pixel format code switched on by HamCoz. Bayrak is the
    /// flag word; textures with its 4 bit set are skipped by every caller. Gen/Yuk are the display
    /// size and DokuGen/DokuYuk the header's texture size. Either Gomulu holds embedded image file
    /// bytes, or Ham holds raw pixels sized HamGen×HamYuk. Puan, Ayna and Ters are filled in only
    /// by AnaGorsel when it ranks candidates.
    /// </summary>
    class Doku { public int Bicim, Bayrak, Gen, Yuk, DokuGen, DokuYuk; public byte[] Gomulu, Ham; public int HamGen, HamYuk; public long Puan; public bool Ayna, Ters; }

    // Sahnedeki tüm dosyalar (scene.pkg içindeyse oradan, değilse klasörden).
    static Dictionary<string, byte[]> Dosyalar(string klasor)
    {
        // Case-insensitive keys let lookups such as "scene.json" or "materials/<name>.tex" match
        // however the archive or the disk spells them.
        var d = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        string pkg = Path.Combine(klasor, "scene.pkg");
        if (File.Exists(pkg))
        {
            // Package layout as read here: a length-prefixed UTF-8 header string, an int entry
            // count, then name/offset/size triples. File data starts where the table ends, so
            // every offset is relative to the cursor a left after the table.
            byte[] p = File.ReadAllBytes(pkg); int a = 0;
            // Reads an int at the shared cursor in the machine's byte order and moves the cursor 4
            // bytes.
            Func<int> i32 = () => { int v = BitConverter.ToInt32(p, a); a += 4; return v; };
            // Rejects negative lengths and lengths running past the buffer end before decoding, so
            // a corrupt length raises InvalidDataException instead of reading beyond the data.
            Func<string> cs = () => { int n = i32(); if (n < 0 || n > p.Length - a) throw new InvalidDataException("scene.pkg bozuk."); string s = Encoding.UTF8.GetString(p, a, n); a += n; return s; };
            // The header string is read only to skip past it; its value is not used.
            cs();
            int say = i32(); var f = new List<Tuple<string, int, int>>();
            for (int i = 0; i < say; i++) { string ad = cs(); int o = i32(), b = i32(); f.Add(Tuple.Create(ad, o, b)); }
            foreach (var k in f)
            {
                // The sum is taken in long so a huge offset plus size cannot wrap past
                // int.MaxValue and slip through the bounds check.
                if (k.Item2 < 0 || k.Item3 < 0 || (long)a + k.Item2 + k.Item3 > p.Length) throw new InvalidDataException("scene.pkg bozuk.");
                // A repeated entry name overwrites the earlier copy.
                byte[] c = new byte[k.Item3]; Buffer.BlockCopy(p, a + k.Item2, c, 0, k.Item3); d[k.Item1] = c;
            }
            return d;
        }
        // Folder mode keeps only .json and .tex files; files that fail to read are skipped
        // silently.
        foreach (string y in Directory.GetFiles(klasor, "*", SearchOption.AllDirectories))
        {
            // Builds a key relative to the folder with forward slashes. For example, folder
            // "C:\w\123\" and file "C:\w\123\materials\a.tex" trim to "C:\w\123" (8 characters),
            // so the substring from index 9 gives "materials/a.tex".
            string ad = y.Substring(klasor.TrimEnd('\\').Length + 1).Replace('\\', '/');
            if (ad.EndsWith(".json", StringComparison.OrdinalIgnoreCase) || ad.EndsWith(".tex", StringComparison.OrdinalIgnoreCase))
                try { d[ad] = File.ReadAllBytes(y); } catch { }
        }
        return d;
    }

    /// <summary>
    /// Returns null when the name is null, missing from the list, unparseable, or not a JSON object
    /// at the top, so callers can chain null checks. MaxJsonLength is raised to int.MaxValue to
    /// lift the serializer's length limit on large scene files.
    /// </summary>
    static Dictionary<string, object> Json(Dictionary<string, byte[]> l, string ad)
    {
        byte[] v;
        if (ad == null || !l.TryGetValue(ad, out v)) return null;
        try { return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(Encoding.UTF8.GetString(v)) as Dictionary<string, object>; }
        catch { return null; }
    }
    /// <summary>
    /// Accepts either a plain string or an object with a "value" key, and splits on spaces with
    /// invariant culture. "0.5  1 -2" gives [0.5, 1, -2]. Any bad token, or a non-string value,
    /// gives null.
    /// </summary>
    static double[] Sayilar(object o)
    {
        var d = o as Dictionary<string, object>; if (d != null && d.ContainsKey("value")) o = d["value"];
        string s = o as string; if (s == null) return null;
        try { return s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray(); }
        catch { return null; }
    }

    /// <summary>
    /// Tries, in order: a cached result file, a composited canvas, the largest texture of a large
    /// opaque object, the preview named in project.json, then the largest texture in the scene. It
    /// throws when none of these yields an image.
    /// </summary>
    public static string AnaGorsel(string klasor)
    {
        // Daha önceden çözülmüşse diske kaydedilmiş ana görsel dosyası
        string onb = Path.Combine(Yol.Cf, "we-sahne");
        // Every character outside letters, digits, '_' and '-' becomes '_', so "my scene!" becomes
        // "my_scene_" and is safe as a file name.
        string sid = Regex.Replace(Path.GetFileName(klasor.TrimEnd('\\')), "[^A-Za-z0-9_-]", "_");
        // Cached files are checked as .png, then .jpg, then .gif. A zero-length file counts as
        // absent, so the image is rebuilt.
        foreach (string uz in new[] { ".png", ".jpg", ".gif" })
        {
            string h = Path.Combine(onb, sid + uz);
            if (File.Exists(h) && new FileInfo(h).Length > 0) return h;
        }
        var l = Dosyalar(klasor);
        Doku en = null; // sahnedeki en büyük doku
        // Ortografik sahnede nesnelerin dokuları konumlarıyla tek bir tuvalde birleştirilir.
        var sahne = Json(l, "scene.json"); double ow = 0, oh = 0;
        // Black stays the background unless the scene gives a usable clear color with clearing
        // enabled.
        Color zemin = Color.Black;
        // Any malformed value in "general" throws into the empty catch, leaving the values
        // assigned up to that point. The projection stays 0×0 unless both width and height
        // converted.
        try
        {
            var gen = sahne != null && sahne.ContainsKey("general") ? sahne["general"] as Dictionary<string, object> : null;
            var ort = gen != null && gen.ContainsKey("orthogonalprojection") ? gen["orthogonalprojection"] as Dictionary<string, object> : null;
            if (ort != null) { ow = Convert.ToDouble(ort["width"]); oh = Convert.ToDouble(ort["height"]); }
            double[] cc = gen != null && gen.ContainsKey("clearcolor") ? Sayilar(gen["clearcolor"]) : null;
            // Clearing counts as enabled unless "clearenabled" is present as a bool false; a
            // non-bool value is treated as enabled.
            bool kp = gen == null || !gen.ContainsKey("clearenabled") || !(gen["clearenabled"] is bool) || (bool)gen["clearenabled"];
            // Clamps a 0..1 channel and scales it to 0..255. 0.5 gives 127.5, which Math.Round's
            // half-to-even rule makes 128; 1.7 clamps to 255.
            Func<double, int> bay = v => (int)Math.Round(Math.Max(0, Math.Min(1, v)) * 255);
            if (kp && cc != null && cc.Length >= 3) zemin = Color.FromArgb(bay(cc[0]), bay(cc[1]), bay(cc[2]));
        }
        catch { }
        object[] nesneler = sahne != null && sahne.ContainsKey("objects") ? sahne["objects"] as object[] : null;
        // Compositing runs only for scenes with an orthographic projection of positive width and
        // height.
        if (nesneler != null && ow > 0 && oh > 0)
        {
            // Birlestir returns null when too little of the canvas was covered, so the
            // texture-picking fallbacks below still run.
            Bitmap b = Birlestir(l, nesneler, ow, oh, zemin);
            if (b != null)
            {
                Directory.CreateDirectory(onb);
                string yol = Path.Combine(onb, sid + ".png");
                using (b) b.Save(yol, System.Drawing.Imaging.ImageFormat.Png);
                return yol;
            }
        }

        // Son çare: dokuları en geniş alanlarına göre seç.
        if (nesneler != null && ow > 0 && oh > 0)
        {
            // Picks the biggest texture among visible objects whose scaled size covers at least
            // 60% of both scene dimensions and whose alpha is at least 0.5. For a 1920×1080 scene,
            // that means at least 1152×648 after scaling.
            foreach (var o in nesneler.OfType<Dictionary<string, object>>())
            {
                try
                {
                    if (!o.ContainsKey("image")) continue;
                    // "visible" may be a plain bool or an object whose "value" is a bool; only an
                    // explicit false hides the object.
                    object v; if (o.TryGetValue("visible", out v)) { if (v is bool && !(bool)v) continue; var dv = v as Dictionary<string, object>; if (dv != null && dv.ContainsKey("value") && dv["value"] is bool && !(bool)dv["value"]) continue; }
                    double[] sz = o.ContainsKey("size") ? Sayilar(o["size"]) : null;
                    double[] sc = o.ContainsKey("scale") ? Sayilar(o["scale"]) : null;
                    if (sz == null || sz.Length < 2) continue;
                    // Scale is used only when it has at least two components; otherwise both axes
                    // use 1. Signs are kept so negative scales can mark flips below.
                    double sx = sc != null && sc.Length > 1 ? sc[0] : 1, sy = sc != null && sc.Length > 1 ? sc[1] : 1;
                    double gw = Math.Abs(sz[0] * sx), gy = Math.Abs(sz[1] * sy);
                    if (gw < ow * 0.6 || gy < oh * 0.6) continue;                 // arka planı kaplamıyor
                    if (Opaklik(o) < 0.5) continue;                               // belirgin biçimde şeffaf
                    // Follows the chain image model → material → first pass → first texture name →
                    // "materials/<name>.tex". A break anywhere leaves ta null and skips the
                    // object.
                    var mo = Json(l, o["image"] as string);
                    var ma = mo != null && mo.ContainsKey("material") ? Json(l, mo["material"] as string) : null;
                    var pa = ma != null && ma.ContainsKey("passes") ? ma["passes"] as object[] : null;
                    var p0 = pa != null && pa.Length > 0 ? pa[0] as Dictionary<string, object> : null;
                    var te = p0 != null && p0.ContainsKey("textures") ? p0["textures"] as object[] : null;
                    string ta = te != null && te.Length > 0 ? te[0] as string : null;
                    byte[] tb;
                    if (ta == null || !l.TryGetValue("materials/" + ta + ".tex", out tb)) continue;
                    Doku d = DokuOku(tb, 0, tb.Length);
                    if (d == null || (d.Bayrak & 4) != 0) continue;               // video tabanlı atla
                    // The area is computed in long so large dimensions cannot overflow int.
                    // Because the comparison is strict, the first object wins a tie. A negative x
                    // or y scale is recorded as a horizontal or vertical flip.
                    d.Puan = (long)d.Gen * d.Yuk; d.Ayna = sx < 0; d.Ters = sy < 0;
                    if (en == null || d.Puan > en.Puan) en = d;
                }
                catch { }
            }
        }
        // Hiçbiri bulunamadıysa project.json'daki önizleme görseli veya herhangi bir doku
        if (en == null)
        {
            // Reuses Json through a one-entry dictionary under key "p". A missing project.json
            // gives empty bytes, which Json turns into null.
            var pr = Json(new Dictionary<string, byte[]> { { "p", File.Exists(Path.Combine(klasor, "project.json")) ? File.ReadAllBytes(Path.Combine(klasor, "project.json")) : new byte[0] } }, "p");
            string onk = pr != null && pr.ContainsKey("preview") ? pr["preview"] as string : null;
            // The preview path is relative to the scene folder, and its forward slashes are turned
            // into backslashes for the file check.
            string pv = onk != null ? Path.Combine(klasor, onk.Replace('/', '\\')) : null;
            if (pv != null && File.Exists(pv)) return pv;
            // Last resort: every .tex file in the list, ranked by display area. Ties keep the
            // first one enumerated, and no flip flags are set here.
            foreach (var kv in l)
                if (kv.Key.EndsWith(".tex", StringComparison.OrdinalIgnoreCase))
                {
                    Doku d; try { d = DokuOku(kv.Value, 0, kv.Value.Length); } catch { continue; }
                    if (d != null && (d.Bayrak & 4) == 0) { d.Puan = (long)d.Gen * d.Yuk; if (en == null || d.Puan > en.Puan) en = d; }
                }
        }
        if (en == null) throw new Exception("Bu sahnenin içinde görsel bulunamadı.");
        Directory.CreateDirectory(onb);
        // A flipped texture has to be decoded to a bitmap before it can be mirrored, so the result
        // is always PNG. Both flags map to FlipXY, Ayna alone to FlipX, and Ters alone to FlipY.
        if (en.Ayna || en.Ters)
        {
            string y = Path.Combine(onb, sid + ".png");
            using (Bitmap b = Gorsel(en)) { b.RotateFlip(en.Ayna && en.Ters ? RotateFlipType.RotateNoneFlipXY : en.Ayna ? RotateFlipType.RotateNoneFlipX : RotateFlipType.RotateNoneFlipY); b.Save(y, System.Drawing.Imaging.ImageFormat.Png); }
            return y;
        }
        // Embedded image bytes are written out unchanged. The extension comes from the leading PNG
        // or GIF signature bytes, and anything else is saved as .jpg.
        if (en.Gomulu != null)
        {
            bool png = en.Gomulu.Length > 4 && en.Gomulu[0] == 0x89 && en.Gomulu[1] == 0x50;
            bool gif = en.Gomulu.Length > 3 && en.Gomulu[0] == 0x47 && en.Gomulu[1] == 0x49 && en.Gomulu[2] == 0x46;
            string y = Path.Combine(onb, sid + (png ? ".png" : gif ? ".gif" : ".jpg")); File.WriteAllBytes(y, en.Gomulu); return y;
        }
        // Raw pixel data is expanded by HamCoz and saved as PNG; the bitmap is disposed by the
        // using.
        var bmp = HamCoz(en);
        string cikis = Path.Combine(onb, sid + ".png"); using (bmp) bmp.Save(cikis, System.Drawing.Imaging.ImageFormat.Png);
        return cikis;
    }

    /// <summary>
    /// Copies the decoded image into a new Bitmap so the MemoryStream can be closed; GDI+ images
    /// loaded from a stream need that stream kept open.
    /// </summary>
    static Bitmap Gorsel(Doku d)
    {
        if (d.Gomulu == null) return HamCoz(d);
        using (MemoryStream s = new MemoryStream(d.Gomulu)) using (Image i = Image.FromStream(s)) return new Bitmap(i);
    }

    class Kukla { public int N; public double[][] BagDunya = new double[0][], Yerel = new double[0][]; public int[] Ust = new int[0]; public Dictionary<string, Tuple<int, double[]>> Baglar = new Dictionary<string, Tuple<int, double[]>>(); public Dictionary<int, float[][]> IlkKare = new Dictionary<int, float[][]>(); public float[] X, Y, U, V, Agir; public byte[] KemNo; public ushort[] I; }

    /// <summary>
    /// Returns the first index at or after bas where four bytes equal the tag's characters, or -1.
    /// Characters are compared with bytes, so only ASCII tags match.
    /// </summary>
    static int Etiket(byte[] m, string e, int bas)
    {
        for (int i = bas; i < m.Length - 4; i++) if (m[i] == e[0] && m[i + 1] == e[1] && m[i + 2] == e[2] && m[i + 3] == e[3]) return i;
        return -1;
    }
    /// <summary>
    /// Reads vertices and indices and rejects the model by returning null if they do not fit. It
    /// then adds bones, attachments and first animation frames when found. From the bone section
    /// on, a mismatch returns the model parsed so far rather than null.
    /// </summary>
    static Kukla KuklaOku(byte[] m)
    {
        // Anything under 32 bytes or not starting with "MDLV" is not treated as a model.
        int n = m.Length; if (n < 32 || Encoding.ASCII.GetString(m, 0, 4) != "MDLV") return null;
        // Returns the index of the next zero byte at or after x, or n if there is none; used to
        // skip NUL-terminated strings.
        Func<int, int> w = x => { while (x < n && m[x] != 0) x++; return x; };
        // Vertex data is searched for just past the NUL-terminated string that starts at offset
        // 21.
        int c = w(21) + 1;
        // Vertex biçim bayrağını ara; bulunmazsa 20 baytlık varsayılan düzen kullanılır.
        int d = 20; uint desen = 0; bool bulundu = false;
        // Looks within 64 bytes for a word whose upper 24 bits match a fixed value; its low bits
        // 2, 4 and 8 each add a block to the vertex. With all three set, the stride is
        // 12+12+16+32+8 = 80 bytes; with none, 20. Position is always first and the UV pair is
        // always the last 8 bytes.
        for (int u = c; u < Math.Min(c + 64, n - 8); u++)
        {
            uint bay = BitConverter.ToUInt32(m, u);   // LE: düşük bayt biçim bayrakları
            if ((bay & 0xFFFFFF00) == 0x01800000) { desen = bay; c = u + 4; d = 12 + ((desen & 2) != 0 ? 12 : 0) + ((desen & 4) != 0 ? 16 : 0) + ((desen & 8) != 0 ? 32 : 0) + 8; bulundu = true; break; }
        }
        // Without the flag word, the next 4 bytes are skipped and the default 20-byte stride is
        // kept.
        if (!bulundu) c += 4;
        int vb = BitConverter.ToInt32(m, c); c += 4;
        // The vertex byte count must be a positive multiple of the stride and fit in the buffer.
        // For example, 800 bytes at stride 80 gives 10 vertices.
        if (vb <= 0 || vb % d != 0 || (c + vb) > n) return null;
        int say = vb / d;
        Kukla k = new Kukla { N = say, X = new float[say], Y = new float[say], U = new float[say], V = new float[say], Agir = new float[say * 4], KemNo = new byte[say * 4] };
        // Offset of the skinning block inside a vertex: four uint bone indices, followed 16 bytes
        // later by four float weights.
        int kem = 12 + ((desen & 2) != 0 ? 12 : 0) + ((desen & 4) != 0 ? 16 : 0);
        for (int i = 0; i < say; i++)
        {
            int v = c + i * d;
            k.X[i] = BitConverter.ToSingle(m, v); k.Y[i] = BitConverter.ToSingle(m, v + 4);
            k.U[i] = BitConverter.ToSingle(m, v + d - 8); k.V[i] = BitConverter.ToSingle(m, v + d - 4);
            // Indices above 255 are clamped to fit a byte. Vertices without skinning data get
            // weight 1 on bone 0.
            if ((desen & 8) != 0) for (int kk = 0; kk < 4; kk++)
                {
                    k.KemNo[i * 4 + kk] = (byte)Math.Min(255, BitConverter.ToUInt32(m, v + kem + kk * 4));
                    k.Agir[i * 4 + kk] = BitConverter.ToSingle(m, v + kem + 16 + kk * 4);
                }
            else k.Agir[i * 4] = 1f;
        }
        c += vb;
        // İndis dizisi
        int ib = BitConverter.ToInt32(m, c); c += 4;
        // The index block must fit the buffer. An odd byte count drops the last byte, and any
        // index at or beyond the vertex count rejects the whole model.
        if (ib < 0 || (c + ib) > n) return null;
        k.I = new ushort[ib / 2];
        for (int i = 0; i < k.I.Length; i++) { k.I[i] = BitConverter.ToUInt16(m, c + i * 2); if (k.I[i] >= say) return null; }
        c += ib;
        // Kemikler
        int mdls = Etiket(m, "MDLS", c); if (mdls < 0) return k;
        // The four ASCII characters after "MDLS" are read as a version number; text that does not
        // parse leaves 0.
        int srv; int.TryParse(Encoding.ASCII.GetString(m, mdls + 4, 4), out srv);
        // The bone count sits 13 bytes after the tag.
        int kc = mdls + 13;
        int kb = BitConverter.ToInt32(m, kc); kc += 4;
        // The lambda captures kc itself, so f32 always reads relative to the current record
        // position.
        Func<int, double> f32 = j => BitConverter.ToSingle(m, kc + j * 4);
        var dunya = new List<double[]>(); var yerel = new List<double[]>(); var ust = new List<int>();
        // Reads at most 256 bones. Each record is a NUL-terminated name, then an int parent at +4
        // and int flags at +8, then 16 floats. Elements 0, 1, 4, 5, 12 and 13 of those floats form
        // the 2D affine.
        for (int j = 0; j < kb && j < 256; j++)
        {
            kc = w(kc) + 1;
            int parent = BitConverter.ToInt32(m, kc + 4), flags = BitConverter.ToInt32(m, kc + 8);
            kc += 12;
            // Returning here happens before BagDunya is assigned, so the model keeps its vertices
            // but has no bones, attachments or frames.
            if (flags != 64) return k;              // beklenmeyen bayrak: yanlış hizalama
            double[] loc = new double[] { f32(0), f32(1), f32(4), f32(5), f32(12), f32(13) };
            kc += 64;
            if (srv >= 2) kc = w(kc) + 1;           // sürüm 2 ve sonrası: ek ad alanı
            // A parent counts only if it comes earlier in the list; otherwise the bone is a root.
            // This guarantees every parent's world matrix exists before its children are built.
            dunya.Add(parent >= 0 && parent < j ? Carp(dunya[parent], loc) : loc); yerel.Add(loc); ust.Add(parent >= 0 && parent < j ? parent : -1);
        }
        k.BagDunya = dunya.ToArray(); k.Yerel = yerel.ToArray(); k.Ust = ust.ToArray();

        // Ek noktası kayıtları (kemik, ad, matris) MDLA'dan hemen önce biter; sondan geriye doğru aranır.
        int mda = Etiket(m, "MDLA", kc);
        // Attachment records end at the "MDLA" tag, or at the end of the file when there is no
        // tag.
        int bitis = mda >= 0 ? mda : n;
        // Scans backward up to 16384 bytes for a ushort count from 1 to 128 whose records parse
        // and end exactly at bitis. A record is a ushort bone, a non-empty NUL-terminated name and
        // a 64-byte matrix. One record named "hand" takes 2+4+1+64 = 71 bytes, so its count sits
        // at bitis-73.
        for (int s = bitis - 2; s >= Math.Max(kc, bitis - 16384); s--)
        {
            int sayac = BitConverter.ToUInt16(m, s);
            if (sayac < 1 || sayac > 128) continue;
            int oz = s + 2;
            var kayitlar = new List<Tuple<string, Tuple<int, double[]>>>();
            bool gecerli = true;
            for (int q = 0; q < sayac && gecerli; q++)
            {
                if (oz + 2 >= bitis) { gecerli = false; break; }
                int bag = BitConverter.ToUInt16(m, oz);
                int sonAd = w(oz + 2);
                if (bag >= k.BagDunya.Length || sonAd == oz + 2 || sonAd - oz > 260 || sonAd + 65 > bitis) { gecerli = false; break; }
                string ad = Encoding.UTF8.GetString(m, oz + 2, sonAd - oz - 2);
                int o = sonAd + 1;
                // The matrix's 16th float must be exactly 1, which weeds out false starts.
                if (BitConverter.ToSingle(m, o + 60) != 1f) { gecerli = false; break; }
                Func<int, double> b = j => BitConverter.ToSingle(m, o + j * 4);
                kayitlar.Add(Tuple.Create(ad, Tuple.Create(bag, new[] { b(0), b(1), b(4), b(5), b(12), b(13) })));
                oz = o + 64;
            }
            // The first candidate from the end that parses cleanly wins. Duplicate names keep the
            // later record.
            if (gecerli && oz == bitis)
            {
                foreach (var kay in kayitlar) k.Baglar[kay.Item1] = kay.Item2;
                break;
            }
        }

        // Kemik animasyonlarının ilk karesi: her animasyon kimliğiyle birlikte
        // her kemik için 36 baytlık ilk kare kaydı okunur.
        if (mda >= 0 && k.Yerel.Length > 0)
        {
            // The animation count is 13 bytes after "MDLA", and at most 64 animations are read.
            int a = mda + 13;
            int diziSay = BitConverter.ToInt32(m, a); a += 4;
            for (int seq = 0; seq < diziSay && seq < 64; seq++)
            {
                int mdlt = -1, kfi = 0, no = 0;
                // Scans for a header: a positive int id, an int 0, a NUL-terminated string within
                // 400 bytes, and a mode name of "loop", "mirror" or "single". After the mode must
                // come a float in (0,240], an int in (0,100000), and at +13 a part count equal to
                // the bone count. Frame data starts at +17, and reads past the end are swallowed
                // by the catch.
                for (int arama = a; arama < Math.Min(a + 16384, n - 32) && mdlt < 0; arama++)
                {
                    try
                    {
                        if (BitConverter.ToInt32(m, arama) <= 0 || BitConverter.ToInt32(m, arama + 4) != 0) continue;
                        int ad = w(arama + 8); if (ad - arama > 400 || ad >= n) continue;
                        int son = w(ad + 1); string adi = Encoding.ASCII.GetString(m, ad + 1, Math.Max(0, son - ad - 1));
                        if (adi != "loop" && adi != "mirror" && adi != "single") continue;
                        float f = BitConverter.ToSingle(m, son + 1); int t = BitConverter.ToInt32(m, son + 5); int parcaSay = BitConverter.ToInt32(m, son + 13);
                        if (!(f > 0) || !(f <= 240) || t <= 0 || t >= 100000 || parcaSay != k.Yerel.Length) continue;
                        mdlt = arama; kfi = son + 17; no = BitConverter.ToInt32(m, arama);
                    }
                    catch { }
                }
                // The first animation that cannot be found stops the search; animations already
                // read are kept.
                if (mdlt < 0) break;
                int x = kfi;
                var parcalar = new float[k.Yerel.Length][];
                // Each bone part has an 8-byte header whose second int is the part size. The size
                // must be a positive multiple of 36, and the first nine floats are kept as the
                // first frame. One bad part discards this animation and stops reading.
                for (int bone = 0; bone < k.Yerel.Length; bone++)
                {
                    int ps = BitConverter.ToInt32(m, x + 4); x += 8;
                    if (ps < 36 || ps % 36 != 0 || x + ps > n) { parcalar = null; break; }
                    parcalar[bone] = new float[9];
                    for (int f = 0; f < 9; f++) parcalar[bone][f] = BitConverter.ToSingle(m, x + f * 4);
                    x += ps;
                }
                if (parcalar == null) break;
                // Frames are keyed by the id read from the header, so a repeated id overwrites;
                // the next search starts after this animation.
                k.IlkKare[no] = parcalar; a = x;
            }
        }
        return k;
    }
    // Animasyon katmanlarının ilk karesini uygulayıp kemiklerin dünya dönüşümlerini hesaplar.
    static double[][] KuklaDurus(Kukla k, Dictionary<string, object> o)
    {
        // With no bones there is nothing to pose, and the empty bind array is returned.
        int n = k.Yerel.Length;
        if (n == 0) return k.BagDunya;
        // Splits each local affine into [tx, ty, angle, scaleX, scaleY], with scaleY = determinant
        // / scaleX. [2,0,0,3,5,6] becomes [5,6,0,2,3]. A zero scaleX is replaced by 1 so the
        // division stays finite.
        double[][] rest = k.Yerel.Select(m => {
            double sx = Math.Sqrt(m[0]*m[0] + m[1]*m[1]); if (sx == 0) sx = 1;
            return new[] { m[4], m[5], Math.Atan2(m[1], m[0]), sx, (m[0]*m[3] - m[1]*m[2]) / sx };
        }).ToArray();
        double[][] eff = rest.Select(x => (double[])x.Clone()).ToArray();
        bool hareketli = false;
        // Layers are applied in order. Only visible layers whose animation id has a stored first
        // frame change the pose.
        var katmanlar = (o != null && o.ContainsKey("animationlayers") ? o["animationlayers"] as object[] : null) ?? new object[0];
        foreach (object katman in katmanlar)
        {
            var d = katman as Dictionary<string, object>; if (d == null) continue;
            object gor;
            if (d.TryGetValue("visible", out gor))
            {
                if (gor is bool && !(bool)gor) continue;
                var dinamik = gor as Dictionary<string, object>;
                if (dinamik != null && dinamik.ContainsKey("value") && dinamik["value"] is bool && !(bool)dinamik["value"]) continue;
            }
            int dizi; try { dizi = Convert.ToInt32(d["animation"]); } catch { continue; }
            float[][] fk;
            if (!k.IlkKare.TryGetValue(dizi, out fk)) continue;
            // Blend defaults to 1 and may be a number or an object with "value"; unreadable values
            // leave 1.
            double blend = 1; try { var b = d.ContainsKey("blend") ? d["blend"] : null; var db = b as Dictionary<string, object>; if (db != null) b = db["value"]; if (b != null) blend = Convert.ToDouble(b, CultureInfo.InvariantCulture); } catch { }
            bool ekle = d.ContainsKey("additive") && d["additive"] is bool && (bool)d["additive"];
            for (int b = 0; b < n && b < fk.Length; b++)
            {
                // Frame floats 0 and 1 are used as translation, 5 as the angle and 6 and 7 as the
                // two scales, matching the order of the rest entries.
                var fr = fk[b]; var c = new[] { fr[0], fr[1], fr[5], fr[6], fr[7] };
                double[] e = eff[b]; var r = rest[b];
                // Additive layers add the blend-weighted offset from rest to position and angle
                // and multiply the scales by a blended ratio. Rest scale 2, frame 3 and blend 0.5
                // give a factor of 1 + (1.5-1)·0.5 = 1.25. Other layers move toward the frame by
                // the blend fraction, and blend 1 replaces the value outright.
                if (ekle)
                {
                    for (int i = 0; i < 3; i++) e[i] += (c[i] - r[i]) * blend;
                    e[3] *= 1 + (c[3] / (r[3] == 0 ? 1 : r[3]) - 1) * blend;
                    e[4] *= 1 + (c[4] / (r[4] == 0 ? 1 : r[4]) - 1) * blend;
                }
                else
                    for (int i = 0; i < 5; i++) e[i] += (c[i] - e[i]) * blend;
            }
            hareketli = true;
        }
        // When no layer applied, the bind array itself is returned; KuklaCiz tests for that exact
        // reference to skip skinning.
        if (!hareketli) return k.BagDunya;
        var dunya = new double[n][];
        for (int b = 0; b < n; b++)
        {
            // Rebuilds each local affine from angle and scales and chains it to the parent.
            // Parents always precede children, so dunya[parent] is already set.
            var r = eff[b]; double ca = Math.Cos(r[2]), sa = Math.Sin(r[2]);
            var loc = new[] { ca * r[3], sa * r[3], -sa * r[4], ca * r[4], r[0], r[1] };
            dunya[b] = k.Ust[b] >= 0 ? Carp(dunya[k.Ust[b]], loc) : loc;
        }
        return dunya;
    }
    // Afin matrisin tersi.
    static double[] TersAfin(double[] m)
    {
        // A zero determinant is replaced by 1e-9 so the inverse stays finite. [2,0,0,2,4,6]
        // inverts to [0.5,0,0,0.5,-2,-3].
        double det = m[0]*m[3] - m[1]*m[2]; if (det == 0) det = 1e-9;
        double a = m[3] / det, b = -m[1] / det, c = -m[2] / det, d = m[0] / det;
        return new[] { a, b, c, d, -(a * m[4] + c * m[5]), -(b * m[4] + d * m[5]) };
    }
    /// <summary>
    /// Linear blend skinning. Each bone's delta is its posed world times the inverse of its bind
    /// world. Each vertex becomes the weight-averaged result of its deltas, divided by the total
    /// weight, and a vertex with zero total weight keeps its position. Bone indices beyond the bone
    /// count are clamped to the last bone.
    /// </summary>
    static void KuklaDeri(Kukla k, double[][] dunya, float[] ox, float[] oy)
    {
        int n = dunya.Length;
        var dif = new double[n][]; for (int b = 0; b < n; b++) dif[b] = Carp(dunya[b], TersAfin(k.BagDunya[b]));
        for (int v = 0; v < k.N; v++)
        {
            double x = k.X[v], y = k.Y[v], yx = 0, yy = 0, tw = 0;
            for (int j = 0; j < 4 && n > 0; j++)
            {
                double w = k.Agir[v * 4 + j]; if (w == 0) continue;
                double[] m = dif[Math.Min((int)k.KemNo[v * 4 + j], n - 1)];
                yx += w * (m[0] * x + m[2] * y + m[4]); yy += w * (m[1] * x + m[3] * y + m[5]); tw += w;
            }
            ox[v] = tw > 0 ? (float)(yx / tw) : k.X[v]; oy[v] = tw > 0 ? (float)(yy / tw) : k.Y[v];
        }
    }
    /// <summary>
    /// Composes two affines so that b is applied first, then a. With a = translate (10,0) and b =
    /// scale 2, the result is [2,0,0,2,10,0], mapping (1,0) to (12,0).
    /// </summary>
    static double[] Carp(double[] a, double[] b) { return new double[] { a[0]*b[0]+a[2]*b[1], a[1]*b[0]+a[3]*b[1], a[0]*b[2]+a[2]*b[3], a[1]*b[2]+a[3]*b[3], a[0]*b[4]+a[2]*b[5]+a[4], a[1]*b[4]+a[3]*b[5]+a[5] }; }
    // Üçgenleri barisentrik doku örneklemesiyle yerel bir tampona çizer, ardından tuvale aktarır.
    static double KuklaCiz(Graphics g, Kukla k, double[][] durus, Bitmap doku, Func<double, double, PointF> donustur, float opak, int W, int H)
    {
        int n = k.N;
        float[] ox = new float[n], oy = new float[n], sx = new float[n], sy = new float[n];
        // The pose is skinned only if it is a different array from the bind pose and has the same
        // bone count; otherwise vertices stay at bind positions.
        if (durus != null && durus != k.BagDunya && durus.Length == k.BagDunya.Length) KuklaDeri(k, durus, sx, sy);
        else { Array.Copy(k.X, sx, n); Array.Copy(k.Y, sy, n); }
        float minx = float.MaxValue, miny = float.MaxValue, maxx = float.MinValue, maxy = float.MinValue;
        for (int v = 0; v < n; v++)
        {
            var p = donustur(sx[v], sy[v]); ox[v] = p.X; oy[v] = p.Y;
            minx = Math.Min(minx, p.X); miny = Math.Min(miny, p.Y); maxx = Math.Max(maxx, p.X); maxy = Math.Max(maxy, p.Y);
        }
        // The bounding box is clipped to the W×H canvas. A mesh entirely off-canvas draws nothing
        // and counts 0.
        int x0 = Math.Max(0, (int)Math.Floor(minx)), y0 = Math.Max(0, (int)Math.Floor(miny));
        int x1 = Math.Min(W, (int)Math.Ceiling(maxx) + 1), y1 = Math.Min(H, (int)Math.Ceiling(maxy) + 1);
        if (x1 <= x0 || y1 <= y0) return 0;
        int cw = x1 - x0, ch = y1 - y0;
        int texW = doku.Width, texH = doku.Height;
        int[] tp = new int[texW * texH];
        var bd = doku.LockBits(new Rectangle(0, 0, texW, texH), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        // Rows are copied one at a time because the locked bitmap's stride may be wider than
        // texW·4.
        for (int y = 0; y < texH; y++) Marshal.Copy(IntPtr.Add(bd.Scan0, y * bd.Stride), tp, y * texW, texW);
        doku.UnlockBits(bd);
        int[] raster = new int[cw * ch];
        // Triangles are drawn in index order, each composited over the earlier ones. Leftover
        // indices that do not make a full triangle are ignored.
        for (int kk = 0; kk + 2 < k.I.Length; kk += 3)
        {
            int a = k.I[kk], b = k.I[kk + 1], c = k.I[kk + 2];
            float ax = ox[a] - x0, ay = oy[a] - y0, bx = ox[b] - x0, by = oy[b] - y0, cx = ox[c] - x0, cy = oy[c] - y0;
            // den is twice the signed triangle area. Near-zero triangles are skipped, and dividing
            // by the signed value makes both windings give positive weights inside.
            float den = (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
            if (Math.Abs(den) < 1e-6f) continue;
            int mnx = Math.Max(0, (int)Math.Floor(Math.Min(ax, Math.Min(bx, cx))));
            int mxx = Math.Min(cw - 1, (int)Math.Ceiling(Math.Max(ax, Math.Max(bx, cx))));
            int mny = Math.Max(0, (int)Math.Floor(Math.Min(ay, Math.Min(by, cy))));
            int mxy = Math.Min(ch - 1, (int)Math.Ceiling(Math.Max(ay, Math.Max(by, cy))));
            for (int py = mny; py <= mxy; py++)
                for (int px = mnx; px <= mxx; px++)
                {
                    // Pixel centers are tested, and the small negative tolerance lets pixels on
                    // shared edges be filled by both neighbouring triangles.
                    float cx0 = px + 0.5f, cy0 = py + 0.5f;
                    float w0 = ((cx - bx) * (cy0 - by) - (cy - by) * (cx0 - bx)) / den;
                    float w1 = ((ax - cx) * (cy0 - cy) - (ay - cy) * (cx0 - cx)) / den;
                    float w2 = 1 - w0 - w1;
                    if (w0 < -1e-4f || w1 < -1e-4f || w2 < -1e-4f) continue;
                    float u = w0 * k.U[a] + w1 * k.U[b] + w2 * k.U[c], vv = w0 * k.V[a] + w1 * k.V[b] + w2 * k.V[c];
                    // Maps UV to texel space with a half-texel shift and clamps to the texture.
                    // u=0.5 with texW=100 gives 49.5, blending texels 49 and 50 equally.
                    float fx = Math.Max(0, Math.Min(texW - 1, u * texW - 0.5f)), fy = Math.Max(0, Math.Min(texH - 1, vv * texH - 0.5f));
                    int tx = (int)fx, ty = (int)fy, tx1 = Math.Min(texW - 1, tx + 1), ty1 = Math.Min(texH - 1, ty + 1);
                    float dx = fx - tx, dy = fy - ty;
                    float a0 = 0, r0 = 0, g0 = 0, b0 = 0;
                    // Color is weighted by each texel's alpha, so transparent texels add no color
                    // to the bilinear result; a0 ends as the blended alpha on a 0..255 scale.
                    Action<int, float> topla = (c0, w) => { float aa = ((c0 >> 24) & 0xFF) * w; a0 += aa; r0 += ((c0 >> 16) & 0xFF) * aa; g0 += ((c0 >> 8) & 0xFF) * aa; b0 += (c0 & 0xFF) * aa; };
                    topla(tp[ty * texW + tx], (1 - dx) * (1 - dy)); topla(tp[ty * texW + tx1], dx * (1 - dy)); topla(tp[ty1 * texW + tx], (1 - dx) * dy); topla(tp[ty1 * texW + tx1], dx * dy);
                    if (a0 < 0.5f) continue;
                    float pr = r0 / a0, pg = g0 / a0, pb = b0 / a0, pa = a0 / 255f;
                    int ri = py * cw + px, dik = raster[ri];
                    // Standard "over" compositing against what earlier triangles left in the
                    // buffer. Output alpha is pa + da·(1-pa), and colors are averaged by their
                    // alpha contributions.
                    float da = ((dik >> 24) & 0xFF) / 255f, oa = pa + da * (1 - pa);
                    if (oa <= 0) continue;
                    float orr = (pr * pa + ((dik >> 16) & 0xFF) * da * (1 - pa)) / oa, og = (pg * pa + ((dik >> 8) & 0xFF) * da * (1 - pa)) / oa, ob = (pb * pa + (dik & 0xFF) * da * (1 - pa)) / oa;
                    // Stored straight, not premultiplied, in the ARGB int layout that
                    // Format32bppArgb expects.
                    raster[ri] = ((int)Math.Round(oa * 255) << 24) | ((int)orr << 16) | ((int)og << 8) | (int)ob;
                }
        }
        double dolu = 0; for (int i = 0; i < raster.Length; i++) if (((raster[i] >> 24) & 0xFF) > 128) dolu++;
        using (Bitmap kb = new Bitmap(cw, ch, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
        {
            var bd2 = kb.LockBits(new Rectangle(0, 0, cw, ch), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int i = 0; i < ch; i++) Marshal.Copy(raster, i * cw, IntPtr.Add(bd2.Scan0, i * bd2.Stride), cw);
            kb.UnlockBits(bd2);
            // The buffer is drawn at 1:1 scale, so nearest-neighbour avoids resampling; the
            // caller's mode is restored afterwards.
            var filtre = g.InterpolationMode; g.InterpolationMode = InterpolationMode.NearestNeighbor;
            // Matrix33 multiplies every pixel's alpha by opak.
            using (System.Drawing.Imaging.ImageAttributes ia = new System.Drawing.Imaging.ImageAttributes())
            { var cm = new System.Drawing.Imaging.ColorMatrix(); cm.Matrix33 = opak; ia.SetColorMatrix(cm); g.DrawImage(kb, new Rectangle(x0, y0, cw, ch), 0, 0, cw, ch, GraphicsUnit.Pixel, ia); }
            g.InterpolationMode = filtre;
        }
        return opak >= 0.5f ? dolu : 0;
    }
    /// <summary>
    /// Reads "alpha" as a number or as {value}. A missing, null or unconvertible value counts as
    /// fully opaque, and the result is clamped to 0..1.
    /// </summary>
    static double Opaklik(Dictionary<string, object> o)
    {
        object a; if (!o.TryGetValue("alpha", out a) || a == null) return 1;
        var d = a as Dictionary<string, object>; if (d != null && (!d.TryGetValue("value", out a) || a == null)) return 1;
        try { return Math.Max(0, Math.Min(1, Convert.ToDouble(a, CultureInfo.InvariantCulture))); } catch { return 1; }
    }

    // Nesne dokularını doğru konumlarıyla sanal tuvale (wallpaperengine.exe gibi) çiz.
    static Bitmap Birlestir(Dictionary<string, byte[]> l, object[] nesneler, double ow, double oh, Color zemin)
    {
        // Caches each object's world placement as [x, y, scaleX, scaleY] by id, so shared parents
        // are resolved once.
        var dunya = new Dictionary<string, double[]>();
        var liste = nesneler.OfType<Dictionary<string, object>>().ToList();
        // Puppets are cached by file path, including a null for one that failed to parse, so each
        // file is parsed at most once.
        var kuklalar = new Dictionary<string, Kukla>(StringComparer.OrdinalIgnoreCase);
        Func<Dictionary<string, object>, Kukla> kuklasi = o =>
        {
            var mo = o != null && o.ContainsKey("image") ? Json(l, o["image"] as string) : null;
            string yol = mo != null && mo.ContainsKey("puppet") ? mo["puppet"] as string : null;
            byte[] v; if (yol == null || !l.TryGetValue(yol, out v)) return null;
            Kukla k; if (!kuklalar.TryGetValue(yol, out k)) { try { k = KuklaOku(v); } catch { k = null; } kuklalar[yol] = k; }
            return k;
        };
        Func<Dictionary<string, object>, double[]> konum = null;
        // Resolves a placement recursively. A root defaults to the scene center and a child to
        // (0,0), with scale 1. A child's origin is scaled by its parent's scale and offset by its
        // parent's position: parent [100,200,2,2] and child origin (10,5) give (120,210) at scale
        // 2.
        konum = o =>
        {
            string sid = o.ContainsKey("id") ? Convert.ToString(o["id"]) : null;
            double[] eski; if (sid != null && dunya.TryGetValue(sid, out eski)) return eski;
            double[] orij = o.ContainsKey("origin") ? Sayilar(o["origin"]) : null;
            double[] olcek = o.ContainsKey("scale") ? Sayilar(o["scale"]) : null;
            var ebeveyn = o.ContainsKey("parent") ? liste.FirstOrDefault(z => z.ContainsKey("id") && Convert.ToString(z["id"]) == Convert.ToString(o["parent"]) && !ReferenceEquals(z, o)) : null;
            double ox = orij != null && orij.Length > 1 ? orij[0] : (ebeveyn != null ? 0 : ow / 2);
            double oy = orij != null && orij.Length > 1 ? orij[1] : (ebeveyn != null ? 0 : oh / 2);
            double sc = olcek != null && olcek.Length > 1 ? olcek[0] : 1, sy = olcek != null && olcek.Length > 1 ? olcek[1] : 1;
            if (ebeveyn != null)
            {
                // Storing a provisional entry before recursing means a cycle in the parent chain
                // ends at this entry instead of recursing forever.
                if (sid != null) dunya[sid] = new double[] { ox, oy, sc, sy };   // döngü emniyeti
                // Attachment kemiği ebeveynin kendi kuklasında çözülür ve çocuğun origin'i
                // bu kemiğin lokal uzayında yorumlanır.
                string ka = o.ContainsKey("attachment") ? o["attachment"] as string : null;
                var ke = ka != null ? kuklasi(ebeveyn) : null;
                Tuple<int, double[]> ba;
                // With an attachment, the origin is first moved into the posed bone's space times
                // the attachment matrix. The scales grow by the lengths of that matrix's columns.
                if (ke != null && ke.Baglar.TryGetValue(ka, out ba) && ba.Item1 < ke.BagDunya.Length)
                {
                    double[] m = Carp(KuklaDurus(ke, ebeveyn)[ba.Item1], ba.Item2);
                    double pox = m[0] * ox + m[2] * oy + m[4], poy = m[1] * ox + m[3] * oy + m[5];
                    ox = pox; oy = poy;
                    sc *= Math.Sqrt(m[0] * m[0] + m[1] * m[1]);
                    sy *= Math.Sqrt(m[2] * m[2] + m[3] * m[3]);
                }
                // The parent's own placement is applied last, after the attachment step.
                double[] e = konum(ebeveyn);
                ox = e[0] + ox * e[2]; oy = e[1] + oy * e[3]; sc *= e[2]; sy *= e[3];
            }
            var r = new[] { ox, oy, sc, sy };
            if (sid != null) dunya[sid] = r;
            return r;
        };
        // Ids used as parents; images of such objects are skipped below when small.
        var ebeveynler = new HashSet<string>(liste.Where(z => z.ContainsKey("parent") && z["parent"] != null).Select(z => Convert.ToString(z["parent"])));
        // Caps the canvas width at 3840 pixels while keeping the aspect ratio. A 7680×4320 scene
        // gives oran 0.5 and a 3840×2160 canvas; narrower scenes stay 1:1.
        double oran = Math.Min(1, 3840.0 / ow);
        int W = (int)Math.Round(ow * oran), H = (int)Math.Round(oh * oran);
        Bitmap tuval = new Bitmap(W, H, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        double dolgu = 0; int cizilen = 0;
        using (Graphics g = Graphics.FromImage(tuval))
        {
            g.Clear(zemin);
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality; g.SmoothingMode = SmoothingMode.HighQuality;
            // List order is drawing order, so later objects cover earlier ones. Any exception
            // skips just that object.
            foreach (var o in liste)
            {
                try
                {
                    // Nesneler sahnedeki sırayla çizilir.
                    if (!o.ContainsKey("image")) continue;
                    object v; if (o.TryGetValue("visible", out v)) { if (v is bool && !(bool)v) continue; var dv = v as Dictionary<string, object>; if (dv != null && dv.ContainsKey("value") && dv["value"] is bool && !(bool)dv["value"]) continue; }
                    var mo = Json(l, o["image"] as string);
                    var ma = mo != null && mo.ContainsKey("material") ? Json(l, mo["material"] as string) : null;
                    var pa = ma != null && ma.ContainsKey("passes") ? ma["passes"] as object[] : null;
                    var p0 = pa != null && pa.Length > 0 ? pa[0] as Dictionary<string, object> : null;
                    var te = p0 != null && p0.ContainsKey("textures") ? p0["textures"] as object[] : null;
                    string ta = te != null && te.Length > 0 ? te[0] as string : null;
                    byte[] tb;
                    if (ta == null || !l.TryGetValue("materials/" + ta + ".tex", out tb)) continue;
                    Doku d = DokuOku(tb, 0, tb.Length);
                    if (d == null || (d.Bayrak & 4) != 0) continue;               // video tabanlı atla
                    // Toplamalı karışımlı katmanlar atlanır.
                    string karisim = p0.ContainsKey("blending") ? Convert.ToString(p0["blending"]) : "";
                    if (karisim.StartsWith("additive", StringComparison.OrdinalIgnoreCase)) continue; // parlama/aura katmanları
                    double op = Opaklik(o);
                    // Objects below 3% opacity are left out.
                    if (op < 0.03) continue;

                    double[] bsz = o.ContainsKey("size") ? Sayilar(o["size"]) : null;
                    double[] b = konum(o);
                    var k = kuklasi(o);
                    if (k != null)
                    {
                        using (Bitmap bmp = Gorsel(d))
                        {
                            // Maps model coordinates through the object's placement and flips y
                            // for the bitmap. With oh=1080, origin y 540, scale 1, vy 100 and oran
                            // 1, the vertex lands at row 440.
                            dolgu += KuklaCiz(g, k, KuklaDurus(k, o), bmp, (vx, vy) => new PointF((float)((b[0] + vx * b[2]) * oran), (float)((oh - (b[1] + vy * b[3])) * oran)), (float)op, W, H);
                            cizilen++;
                        }
                        continue;
                    }
                    // Size comes from "size" when present, otherwise from the texture's display
                    // size, and is multiplied by world scale. Its sign is kept to signal flips.
                    double gw = (bsz != null && bsz.Length > 1 ? bsz[0] : d.Gen) * b[2], gy = (bsz != null && bsz.Length > 1 ? bsz[1] : d.Yuk) * b[3];
                    if (Math.Abs(gw) < 2 || Math.Abs(gy) < 2) continue;
                    // Parent objects smaller than 5% of the scene area are skipped; for 1920×1080,
                    // that is under 103,680 square units.
                    if (o.ContainsKey("id") && ebeveynler.Contains(Convert.ToString(o["id"])) && Math.Abs(gw * gy) < ow * oh * 0.05) continue;
                    // Opaklık efekti taşıyan nesneler yalnızca çerçevenin büyük kısmını kaplıyorsa çizilir.
                    object[] efektler = o.ContainsKey("effects") ? o["effects"] as object[] : null;
                    // Any effect whose file path contains "opacity" makes the object need 60%
                    // coverage of both dimensions.
                    if (efektler != null && efektler.OfType<Dictionary<string, object>>().Any(ef => ef.ContainsKey("file") && Convert.ToString(ef["file"]).IndexOf("opacity", StringComparison.OrdinalIgnoreCase) >= 0))
                    { if (Math.Abs(gw) < ow * 0.6 || Math.Abs(gy) < oh * 0.6) continue; }
                    using (Bitmap bmp = Gorsel(d))
                    {
                        if (gw < 0) bmp.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        // Rotating 180° and then flipping X leaves a pure vertical flip.
                        if (gy < 0) bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
                        // The rectangle is centered on the object's position, with y measured from
                        // the top as oh minus the scene y.
                        double cx = b[0] * oran, cy = (oh - b[1]) * oran, dw = Math.Abs(gw) * oran, dh = Math.Abs(gy) * oran;
                        Rectangle hedef = new Rectangle((int)Math.Round(cx - dw / 2), (int)Math.Round(cy - dh / 2), (int)Math.Round(dw), (int)Math.Round(dh));
                        double[] renk = o.ContainsKey("color") ? Sayilar(o["color"]) : null;
                        // Tinting applies only when some channel is below 0.99; the color matrix
                        // then multiplies each channel by the tint.
                        bool rengeli = renk != null && renk.Length >= 3 && (renk[0] < 0.99 || renk[1] < 0.99 || renk[2] < 0.99);
                        // The plain DrawImage call is used when the object needs neither fading
                        // nor tinting.
                        if (op >= 0.99 && !rengeli) g.DrawImage(bmp, hedef);
                        else using (System.Drawing.Imaging.ImageAttributes ia = new System.Drawing.Imaging.ImageAttributes())
                            {
                                System.Drawing.Imaging.ColorMatrix cm = new System.Drawing.Imaging.ColorMatrix(); cm.Matrix33 = (float)op;
                                if (rengeli) { cm.Matrix00 = (float)renk[0]; cm.Matrix11 = (float)renk[1]; cm.Matrix22 = (float)renk[2]; }
                                ia.SetColorMatrix(cm);
                                g.DrawImage(bmp, hedef, 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, ia);
                            }
                        // Coverage counts the whole on-canvas part of the rectangle whenever
                        // opacity is at least 0.5, whatever the texture's own transparency.
                        RectangleF kes = RectangleF.Intersect(new RectangleF(0, 0, W, H), hedef);
                        if (!kes.IsEmpty && op >= 0.5) dolgu += kes.Width * kes.Height;
                        cizilen++;
                    }
                }
                catch { }
            }
        }
        // Any channel above 20 makes koyuZemin true. The canvas then needs only 5% coverage; a
        // near-black background needs 50%, which is 1,036,800 pixels at 1920×1080.
        bool koyuZemin = Math.Max(zemin.R, Math.Max(zemin.G, zemin.B)) > 20;
        // The rejected canvas is disposed here because the caller never gets it.
        if (cizilen == 0 || dolgu < (double)W * H * (koyuZemin ? 0.05 : 0.5)) { tuval.Dispose(); return null; }
        return tuval;
    }

    /// <summary>
    /// Expects two 8-byte tags 9 bytes apart, then six header ints: format, flags, texture width
    /// and height, display width and height. After that comes a versioned block tag (1–4), counts,
    /// and only the first entry's width, height and data. Version 2 and later add a compression
    /// flag and unpacked size, and version 3 and later add an embedded-format code. Unknown tags, a
    /// nonzero version-4 extra field, non-positive counts or data past o+boy give null.
    /// </summary>
    static Doku DokuOku(byte[] b, int o, int boy)
    {
        Func<int, string> cs = k => Encoding.ASCII.GetString(b, k, 8);
        if (cs(o) != "TEXV0005" || cs(o + 9) != "TEXI0001") return null;
        int q = o + 18;
        Doku d = new Doku { Bicim = BitConverter.ToInt32(b, q), Bayrak = BitConverter.ToInt32(b, q + 4), DokuGen = BitConverter.ToInt32(b, q + 8), DokuYuk = BitConverter.ToInt32(b, q + 12), Gen = BitConverter.ToInt32(b, q + 16), Yuk = BitConverter.ToInt32(b, q + 20) };
        int s = q + 28, surum = cs(s) == "TEXB0001" ? 1 : cs(s) == "TEXB0002" ? 2 : cs(s) == "TEXB0003" ? 3 : cs(s) == "TEXB0004" ? 4 : 0; s += 9;
        if (surum == 0) return null;
        int imaj = BitConverter.ToInt32(b, s); s += 4;
        int fr = -1; // freeimage biçim kodu (-1 = ham)
        if (surum >= 3) { fr = BitConverter.ToInt32(b, s); s += 4; }
        if (surum >= 4) { int ek = BitConverter.ToInt32(b, s); s += 4; if (ek != 0) return null; }
        if (imaj < 1) return null;
        int x = BitConverter.ToInt32(b, s); s += 4;
        if (x < 1) return null;
        int gen = BitConverter.ToInt32(b, s), yuk = BitConverter.ToInt32(b, s + 4); s += 8;
        bool sikismis = false; int unpackZ = 0;
        if (surum >= 2) { sikismis = BitConverter.ToInt32(b, s) != 0; unpackZ = BitConverter.ToInt32(b, s + 4); s += 8; }
        int bz = BitConverter.ToInt32(b, s); s += 4;
        if (bz <= 0 || s + bz > o + boy) return null;
        // A non-positive unpacked size is also rejected before any buffer is allocated.
        if (sikismis && (unpackZ <= 0 || unpackZ > (long)bz * 255)) return null;   // LZ4 en fazla ~255 kat açılır
        byte[] px = new byte[bz]; Buffer.BlockCopy(b, s, px, 0, bz);
        if (sikismis) px = Lz4(px, unpackZ);
        // Code -1 means raw pixels for HamCoz; any other code means the bytes are a complete image
        // file.
        if (fr != -1) d.Gomulu = px; else { d.Ham = px; d.HamGen = gen; d.HamYuk = yuk; }
        // When the header gives no usable display size, the entry's stored size stands in for it.
        if (d.Gen <= 0 || d.Yuk <= 0) { d.Gen = gen; d.Yuk = yuk; }
        return d;
    }

    // LZ4 blok çözücü (çerçevesiz).
    static byte[] Lz4(byte[] g, int boy)
    {
        // The output has the fixed length boy; bytes never written remain zero.
        byte[] c = new byte[boy]; int gp = 0, cp = 0;
        while (gp < g.Length)
        {
            // The high nibble of the token is the literal count and the low nibble is the match
            // length minus 4. A nibble of 15 is extended by following bytes while they equal 255.
            // Token 0xF2 followed by byte 10 gives 25 literals and a 6-byte match.
            int jeton = g[gp++];
            int litBoy = jeton >> 4;
            if (litBoy == 15) { int z; do { z = g[gp++]; litBoy += z; } while (z == 255); }
            if (litBoy > g.Length - gp || litBoy > boy - cp) throw new InvalidDataException("LZ4 verisi bozuk.");
            Buffer.BlockCopy(g, gp, c, cp, litBoy); gp += litBoy; cp += litBoy;
            // The last sequence carries only literals, so decoding ends once input or output is
            // used up.
            if (gp >= g.Length || cp >= boy) break;
            if (gp + 1 >= g.Length) throw new InvalidDataException("LZ4 verisi bozuk.");
            // The match offset is a little-endian distance back from the current output position.
            int ofs = g[gp] | (g[gp + 1] << 8); gp += 2;
            int ml = jeton & 15;
            if (ml == 15) { int z; do { z = g[gp++]; ml += z; } while (z == 255); }
            ml += 4;
            int kaynak = cp - ofs;
            // A zero offset, a source before the start, or a match overrunning the output throws
            // InvalidDataException.
            if (ofs == 0 || kaynak < 0 || ml > boy - cp) throw new InvalidDataException("LZ4 verisi bozuk.");
            for (int i = 0; i < ml; i++) c[cp++] = c[kaynak + i];   // örtüşen kopyalama doğal olarak desteklenir
        }
        return c;
    }

    static Bitmap HamCoz(Doku d)
    {
        int gen = d.HamGen, yuk = d.HamYuk;
        byte[] h = d.Ham;
        if (gen <= 0 || yuk <= 0) throw new InvalidDataException("Doku boyutları geçersiz.");
        // Required bytes: formats 0, 8 and 9 use 4, 2 and 1 bytes per pixel. Format 7 uses 8 bytes
        // per 4×4 block and formats 4 and 6 use 16. A 10×10 format-7 texture has 3×3 blocks and
        // needs 72 bytes; unknown formats need 0 and reach the default case.
        long alan = (long)gen * yuk, blok = ((gen + 3L) / 4) * ((yuk + 3L) / 4);
        long gerekli = d.Bicim == 0 ? alan * 4 : d.Bicim == 8 ? alan * 2 : d.Bicim == 9 ? alan : d.Bicim == 7 ? blok * 8 : d.Bicim == 4 || d.Bicim == 6 ? blok * 16 : 0;
        // The check also keeps the 4-byte-per-pixel output within int range.
        if (alan * 4 > int.MaxValue || gerekli > h.Length) throw new InvalidDataException("Doku boyutları verilerle uyuşmuyor.");
        byte[] px = new byte[gen * yuk * 4];
        switch (d.Bicim)
        {
            // Swaps the first and third bytes into the B,G,R,A memory order of Format32bppArgb.
            case 0:  // RGBA8888
                for (int i = 0; i < gen * yuk && i * 4 + 3 < h.Length; i++)
                { px[i * 4] = h[i * 4 + 2]; px[i * 4 + 1] = h[i * 4 + 1]; px[i * 4 + 2] = h[i * 4]; px[i * 4 + 3] = h[i * 4 + 3]; }
                break;
            // The first source byte goes to red and the second to green; blue is 0 and alpha is
            // opaque.
            case 8:  // RG88
                for (int i = 0; i < gen * yuk && i * 2 + 1 < h.Length; i++)
                { px[i * 4] = 0; px[i * 4 + 1] = h[i * 2 + 1]; px[i * 4 + 2] = h[i * 2]; px[i * 4 + 3] = 255; }
                break;
            // The single channel is copied to red, green and blue, giving an opaque grey.
            case 9:   // R8
                for (int i = 0; i < gen * yuk && i < h.Length; i++) { px[i * 4] = px[i * 4 + 1] = px[i * 4 + 2] = h[i]; px[i * 4 + 3] = 255; }
                break;
            case 4: case 6: case 7: Dxt(h, gen, yuk, d.Bicim, px); break;
            default: throw new Exception("Desteklenmeyen doku biçimi: " + d.Bicim);
        }
        // The output is cropped to the display size when that is smaller than the stored size.
        // Source rows still advance by the full stored width.
        int W = Math.Min(gen, d.Gen > 0 ? d.Gen : gen), H = Math.Min(yuk, d.Yuk > 0 ? d.Yuk : yuk);
        Bitmap bmp = new Bitmap(W, H, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        var bd = bmp.LockBits(new Rectangle(0, 0, W, H), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        for (int y = 0; y < H; y++) Marshal.Copy(px, y * gen * 4, IntPtr.Add(bd.Scan0, y * bd.Stride), W * 4);
        bmp.UnlockBits(bd);
        return bmp;
    }

    /// <summary>
    /// Decodes 4×4 blocks into BGRA pixels. Format 7 follows the DXT1 layout with 8-byte colour
    /// blocks. Format 6 follows DXT3 with 4-bit explicit alpha, and format 4 follows DXT5 with
    /// interpolated alpha.
    /// </summary>
    static void Dxt(byte[] v, int W, int H, int bicim, byte[] px)
    {
        int bl = bicim == 7 ? 8 : 16, p = 0;
        byte[] a = new byte[16];
        for (int by = 0; by < (H + 3) / 4; by++)
            for (int bx = 0; bx < (W + 3) / 4; bx++)
            {
                // Truncated data stops decoding, and pixels not yet reached stay zero.
                if (p + bl > v.Length) return;
                int r = p;
                if (bicim == 4)
                {
                    // Two alpha endpoints are followed by 48 bits of 3-bit indices, one per pixel.
                    int a0 = v[p], a1 = v[p + 1]; ulong idx = 0; for (int i = 0; i < 6; i++) idx |= (ulong)v[p + 2 + i] << (8 * i);
                    // When a0>a1 there are six interpolated levels, otherwise four plus 0 and 255.
                    // With a0=255 and a1=0, entry 2 is (6·255)/7 = 218.
                    int[] al = new int[8]; al[0] = a0; al[1] = a1; for (int i = 2; i < 8; i++) al[i] = a0 > a1 ? ((8 - i) * a0 + (i - 1) * a1) / 7 : i < 6 ? ((6 - i) * a0 + (i - 1) * a1) / 5 : i == 6 ? 0 : 255;
                    for (int i = 0; i < 16; i++) a[i] = (byte)al[(int)((idx >> (3 * i)) & 7)];
                    r = p + 8;
                }
                else if (bicim == 6)                    // 4 bitlik açık alfa, ardından renk bloğu
                {
                    // Each byte covers two pixels, low nibble first. Multiplying by 17 maps 0..15
                    // onto 0..255, since 15·17 = 255.
                    for (int i = 0; i < 16; i++) { int s = (v[p + i / 2] >> (4 * (i % 2))) & 15; a[i] = (byte)(s * 17); }
                    r = p + 8;
                }
                int c0 = v[r] | (v[r + 1] << 8), c1 = v[r + 2] | (v[r + 3] << 8);
                // Expands a 5:6:5 colour to 0..255 per channel; 0xF800 gives red 255, green 0,
                // blue 0.
                Func<int, int[]> ayır = c => new[] { ((c >> 11) & 31) * 255 / 31, ((c >> 5) & 63) * 255 / 63, (c & 31) * 255 / 31 };
                int[] e0 = ayır(c0), e1 = ayır(c1);
                int[][] pal = new int[4][];
                pal[0] = e0; pal[1] = e1;
                // Four-colour mode always applies to formats 4 and 6. Format 7 uses it only when
                // c0>c1; otherwise the third entry is the midpoint and the fourth is black and
                // transparent.
                bool c0b = bicim != 7 || c0 > c1;
                if (c0b)
                {
                    pal[2] = new[] { (2 * e0[0] + e1[0]) / 3, (2 * e0[1] + e1[1]) / 3, (2 * e0[2] + e1[2]) / 3 };
                    pal[3] = new[] { (e0[0] + 2 * e1[0]) / 3, (e0[1] + 2 * e1[1]) / 3, (e0[2] + 2 * e1[2]) / 3 };
                }
                else
                {
                    pal[2] = new[] { (e0[0] + e1[0]) / 2, (e0[1] + e1[1]) / 2, (e0[2] + e1[2]) / 2 };
                    pal[3] = new[] { 0, 0, 0 };
                }
                // Two bits per pixel select the palette entry, with pixels numbered row by row
                // inside the block.
                uint ib = (uint)(v[r + 4] | (v[r + 5] << 8) | (v[r + 6] << 16) | (v[r + 7] << 24));
                for (int i = 0; i < 16; i++)
                {
                    int x = bx * 4 + i % 4, y = by * 4 + i / 4;
                    if (x < W && y < H)
                    {
                        int ix = (int)((ib >> (2 * i)) & 3);
                        int dst = (y * W + x) * 4;
                        // The palette holds R,G,B, written here in B,G,R order for the bitmap
                        // layout.
                        px[dst] = (byte)pal[ix][2]; px[dst + 1] = (byte)pal[ix][1]; px[dst + 2] = (byte)pal[ix][0];
                        px[dst + 3] = bicim == 7 ? (byte)(!c0b && ix == 3 ? 0 : 255) : a[i];
                    }
                }
                p += bl;
            }
    }
}
