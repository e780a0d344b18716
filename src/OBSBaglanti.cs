/*
 * Connects to an OBS WebSocket 5.x server, completes the Hello and Identify handshake (with
 * challenge-response authentication when the server asks for it), then starts a background thread
 * that reads each incoming message and passes events (op 5) and request responses (op 7) to the
 * Olay callback. Requests are sent without waiting for a reply, through one locked send path, so
 * results arrive only through Olay. Baglan must succeed before the request methods can reach OBS,
 * and Dispose cancels the shared token and releases the socket. OBSAyar keeps the integration
 * settings in obs.json, read with defaults on any failure and written through a temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

/// <summary>
/// QuaraNix ↔ OBS WebSocket 5.x istemcisi (System.Net.WebSockets + JavaScriptSerializer).
/// </summary>
class OBSBaglanti : IDisposable
{
    /// <summary>
    /// Sent as eventSubscriptions in Identify, so the server sends only events from this single
    /// bit's category.
    /// </summary>
    const int OLAY_CIKTILAR = 1 << 6;

    /// <summary>
    /// A ClientWebSocket can be connected only once, so each connection attempt needs a new
    /// OBSBaglanti.
    /// </summary>
    ClientWebSocket ws = new ClientWebSocket();
    CancellationTokenSource cts = new CancellationTokenSource();
    JavaScriptSerializer json = new JavaScriptSerializer();
    object gonderKilit = new object();
    /// <summary>
    /// Request id counter, pre-incremented, so the first request carries the id "1".
    /// </summary>
    int reqId;
    /// <summary>
    /// Set once Identify has been sent, so a failure after that point is reported in Baglan's catch
    /// as a rejected password.
    /// </summary>
    bool kimlik;
    Thread okumaThr;
    public string Hata = "";
    public string ObsSurum = "";
    /// <summary>
    /// Invoked on the reader thread, not the UI thread. For op 7 the string is the request type
    /// that was answered.
    /// </summary>
    public Action<string, Dictionary<string, object>> Olay; // (event/request tipi, veri)

    public bool Bagli
    {
        get { return ws != null && ws.State == WebSocketState.Open; }
    }

    /// <summary>OBS5 kimlik doğrulama hash'i: base64(sha256( base64(sha256(pw + salt)) + challenge )).</summary>
    static string AuthHash(string sifre, string salt, string challenge)
    {
        using (SHA256 sha = SHA256.Create())
        {
            string gizli = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(sifre + salt)));
            return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(gizli + challenge)));
        }
    }

    /// <summary>
    /// zamanAsimi is in milliseconds, and zero or less waits without limit. A message longer than
    /// the 64 KB buffer is assembled over several receives into the stream. A close frame or a
    /// timeout throws.
    /// </summary>
    string OkuMesaj(int zamanAsimi)
    {
        // Bytes are gathered and decoded once, so a character split between frames stays whole.
        MemoryStream ham = new MemoryStream();
        ArraySegment<byte> buf = new ArraySegment<byte>(new byte[64 * 1024]);
        WebSocketReceiveResult r;
        do
        {
            Task<WebSocketReceiveResult> t = ws.ReceiveAsync(buf, cts.Token);
            if (zamanAsimi > 0)
            {
                if (!t.Wait(zamanAsimi)) throw new TimeoutException();
            }
            else t.Wait();
            r = t.Result;
            if (r.MessageType == WebSocketMessageType.Close) throw new Exception("ws kapandi");
            ham.Write(buf.Array, 0, r.Count);
        } while (!r.EndOfMessage);
        return Encoding.UTF8.GetString(ham.ToArray());
    }

    void Gonder(object o)
    {
        // ClientWebSocket permits only one send in flight, and requests can come from several
        // threads, so the lock is held until the send completes.
        lock (gonderKilit)
        {
            byte[] b = Encoding.UTF8.GetBytes(json.Serialize(o));
            ws.SendAsync(new ArraySegment<byte>(b), WebSocketMessageType.Text, true, cts.Token).Wait();
        }
    }

    public bool Baglan(string adres, string sifre)
    {
        try
        {
            Task t = ws.ConnectAsync(new Uri(adres), cts.Token);
            // The wait result and any connect exception are ignored, so the State check alone
            // decides, and a connect still pending after 5 seconds counts as a failure.
            try { t.Wait(5000); } catch { }
            if (ws.State != WebSocketState.Open) { Hata = "OBS'ye bağlanılamadı (OBS kapalı ya da WebSocket sunucusu kapalı)"; return false; }

            Dictionary<string, object> hello = json.Deserialize<Dictionary<string, object>>(OkuMesaj(10000));
            // The Hello message's payload lives under "d". A missing or non-object "d" leaves hd
            // null, so no version is read and Identify is sent without authentication.
            Dictionary<string, object> hd = hello.ContainsKey("d") ? hello["d"] as Dictionary<string, object> : null;
            if (hd != null && hd.ContainsKey("obsStudioVersion")) ObsSurum = hd["obsStudioVersion"] as string ?? "";
            // An authentication block means the server requires a password. Missing salt or
            // challenge become empty strings, and a block that is not an object throws into the
            // catch while kimlik is still false.
            if (hd != null && hd.ContainsKey("authentication"))
            {
                Dictionary<string, object> auth = hd["authentication"] as Dictionary<string, object>;
                string salt = auth.ContainsKey("salt") ? auth["salt"] as string : "";
                string challenge = auth.ContainsKey("challenge") ? auth["challenge"] as string : "";
                Gonder(new { op = 1, d = new { rpcVersion = 1, authentication = AuthHash(sifre, salt, challenge), eventSubscriptions = OLAY_CIKTILAR } });
            }
            else Gonder(new { op = 1, d = new { rpcVersion = 1, eventSubscriptions = OLAY_CIKTILAR } });
            kimlik = true;

            // Identified(2) ya da Close
            Dictionary<string, object> id = json.Deserialize<Dictionary<string, object>>(OkuMesaj(10000));
            // Any reply other than Identified (op 2) is taken as a rejected password. A close
            // frame instead throws in OkuMesaj and reaches the catch with kimlik true, giving the
            // same message.
            if (!id.ContainsKey("op") || Convert.ToInt32(id["op"]) != 2) { Hata = "OBS WebSocket şifresi kabul edilmedi"; return false; }

            // Started only after the handshake, so it never competes with the OkuMesaj calls
            // above. As a background thread it does not keep the process alive.
            okumaThr = new Thread(OkumaDongusu) { IsBackground = true };
            okumaThr.Start();
            return true;
        }
        catch
        {
            if (Hata == "") Hata = kimlik ? "OBS WebSocket şifresi kabul edilmedi" : "OBS bağlantı hatası";
            return false;
        }
    }

    void OkumaDongusu()
    {
        while (!cts.IsCancellationRequested && ws.State == WebSocketState.Open)
        {
            try
            {
                Dictionary<string, object> m = json.Deserialize<Dictionary<string, object>>(OkuMesaj(0));
                int op = m.ContainsKey("op") ? Convert.ToInt32(m["op"]) : -1;
                Dictionary<string, object> d = m.ContainsKey("d") ? m["d"] as Dictionary<string, object> : null;
                // Messages without an object payload, or arriving while no handler is set, are
                // dropped. Olay is read on every message, so it can be assigned after connecting.
                if (d == null || Olay == null) continue;
                if (op == 5) // Event
                    Olay(d.ContainsKey("eventType") ? d["eventType"] as string : "", d.ContainsKey("eventData") ? d["eventData"] as Dictionary<string, object> : null);
                else if (op == 7) // RequestResponse
                    Olay(d.ContainsKey("requestType") ? d["requestType"] as string : "", d.ContainsKey("responseData") ? d["responseData"] as Dictionary<string, object> : null);
            }
            // A message that fails to parse or to handle is skipped. A closed or cancelled socket
            // ends the loop through its condition.
            catch { }
        }
    }

    /// <summary>
    /// Send failures are swallowed, so callers get no sign of failure. Two anonymous shapes are
    /// used so that requestData is left out entirely when there is none.
    /// </summary>
    void Istem(string tip, object veri = null)
    {
        try
        {
            if (veri == null) Gonder(new { op = 6, d = new { requestType = tip, requestId = (++reqId).ToString() } });
            else Gonder(new { op = 6, d = new { requestType = tip, requestId = (++reqId).ToString(), requestData = veri } });
        }
        catch { }
    }

    /// <summary>
    /// Each wrapper returns at once, and OBS's answer arrives later through Olay as op 7 under the
    /// same request type name.
    /// </summary>
    public void ReplayBaslat() { Istem("StartReplayBuffer"); }
    public void ReplayDurdur() { Istem("StopReplayBuffer"); }
    public void ReplayKaydet() { Istem("SaveReplayBuffer"); }
    public void ReplayDurumu() { Istem("GetReplayBufferStatus"); }
    public void KayitBaslat() { Istem("StartRecord"); }
    public void KayitDurdur() { Istem("StopRecord"); }
    public void KayitDurumu() { Istem("GetRecordStatus"); }

    /// <summary>Replay Buffer'ı açar, süresini ve boyut üst sınırını OBS profiline yazar.</summary>
    public void TamponAyarla(int saniye)
    {
        // Both the simple and advanced output categories are written, so the setting applies
        // whichever output mode the profile uses, giving six requests in all. Values go as
        // strings, e.g. saniye 600 sends RecRBTime "600".
        foreach (string cat in new[] { "SimpleOutput", "AdvOut" })
        {
            Istem("SetProfileParameter", new { parameterCategory = cat, parameterName = "RecRB", parameterValue = "true" });
            Istem("SetProfileParameter", new { parameterCategory = cat, parameterName = "RecRBTime", parameterValue = saniye.ToString() });
            // The size limit comes from OBSMotoru.TamponMB for the same duration.
            Istem("SetProfileParameter", new { parameterCategory = cat, parameterName = "RecRBSize", parameterValue = OBSMotoru.TamponMB(saniye).ToString() });
        }
    }

    /// <summary>
    /// Cancelling first unblocks the reader thread's pending receive. Any exception during cleanup
    /// is ignored.
    /// </summary>
    public void Dispose() { try { cts.Cancel(); ws.Dispose(); } catch { } }
}

/// <summary>
/// JavaScriptSerializer maps the public fields, so fields missing from the file keep their initial
/// values.
/// </summary>
class OBSAyar
{
    public bool KopruKurulu;
    public bool ReplayAcik;
    static string Dosya { get { return Path.Combine(Yol.Cf, "obs.json"); } }

    public static OBSAyar Oku()
    {
        try
        {
            // A missing, unreadable or unparsable file, or one that deserializes to null, yields a
            // fresh instance with defaults.
            if (File.Exists(Dosya))
                return new JavaScriptSerializer().Deserialize<OBSAyar>(File.ReadAllText(Dosya)) ?? new OBSAyar();
        }
        catch { }
        return new OBSAyar();
    }

    public void Yaz()
    {
        try
        {
            Directory.CreateDirectory(Yol.Cf);
            // The content is written to a temporary file first, and the old file is deleted before
            // the move because File.Move fails when the target exists.
            string tmp = Dosya + ".tmp";
            File.WriteAllText(tmp, new JavaScriptSerializer().Serialize(this), Encoding.UTF8);
            if (File.Exists(Dosya)) File.Delete(Dosya);
            File.Move(tmp, Dosya);
        }
        catch { }
    }

    /// <summary>Ayar dosyasının son yazılma zamanı (UTC); dosya yoksa DateTime.MinValue.</summary>
    public static DateTime Zaman()
    {
        try { return File.Exists(Dosya) ? File.GetLastWriteTimeUtc(Dosya) : DateTime.MinValue; }
        catch { return DateTime.MinValue; }
    }

    public string TamponOzet()
    {
        // 45 gives "45 saniye", 600 gives "10 dakika", and 90 gives dk 1 and sn 30, which is "1
        // dakika 30 saniye".
        if (TamponSaniye < 60) return TamponSaniye + " saniye";
        int dk = TamponSaniye / 60, sn = TamponSaniye % 60;
        return dk + " dakika" + (sn > 0 ? " " + sn + " saniye" : "");
    }

    public string EskiTema = "";
    public string WsAdres = "ws://127.0.0.1:4455";
    public string Sifre = "";
    public int TamponSaniye = 600;
    /// <summary>
    /// Windows virtual-key codes for the save and toggle hotkeys.
    /// </summary>
    public int KaydetVk = 0x79; // F10
    public int AcKapatVk = 0x78; // F9
    public bool OBSYokBaslat = true;
}
