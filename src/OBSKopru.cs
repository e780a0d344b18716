/*
 * Installs and removes an OBS browser dock for this app, together with a matching dark OBS theme,
 * and can download and run the OBS installer. Kur and Kaldir both first close any running OBS,
 * then edit OBS's user.ini: the ExtraBrowserDocks JSON array under BasicWindow and the Theme key
 * under Appearance. PaneliYaz writes the local HTML page the dock loads. That page then polls the
 * app's loopback HTTP server for status and sends actions to it. The saved settings read through
 * OBSAyar record whether the bridge is installed and which theme to restore on removal.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

/// <summary>
/// QuaraNix panelini (OBS tarayıcı dock'u) ve temasını OBS'ye kurar ya da kaldırır;
/// gerektiğinde OBS'yi indirip kurar. Panel, QuaraNix'in yerel HTTP sunucusuyla haberleşir.
/// </summary>
internal static class OBSKopru
{
    public const int Port = 47555;
    /// <summary>
    /// Marks this app's entry inside ExtraBrowserDocks; DockVar, Kur and Kaldir find the entry only
    /// by this value, so changing it would orphan docks already installed.
    /// </summary>
    const string DockUuid = "6f1c2b7e-cf1e-4c0a-9b5d-c7a9f00b5c01";
    // Tema dosyasındaki "id" ile aynı olmalı.
    const string TemaId = "com.quaranix.QuaraNix";

    /// <summary>
    /// Recomputed on every access from OBSMotoru.ObsKlasor, so it follows any change to that
    /// folder.
    /// </summary>
    static string UserIni { get { return Path.Combine(OBSMotoru.ObsKlasor, "user.ini"); } }

    /// <summary>
    /// Used only by OBSKapat to walk every top-level window.
    /// </summary>
    [DllImport("user32.dll")]
    static extern bool EnumWindows(PencereIslem f, IntPtr l);
    /// <summary>
    /// Callback for EnumWindows; returning true asks Windows to keep enumerating.
    /// </summary>
    delegate bool PencereIslem(IntPtr h, IntPtr l);
    /// <summary>
    /// Gives the id of the process that owns a window, which OBSKapat matches against the OBS
    /// process ids.
    /// </summary>
    [DllImport("user32.dll")] static extern uint GetWindowThreadProcessId(IntPtr h, out uint pid);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern int GetWindowText(IntPtr h, StringBuilder s, int n);
    /// <summary>
    /// Posts a message to the window's queue without waiting for it to be handled, so the close
    /// request does not block here.
    /// </summary>
    [DllImport("user32.dll")] static extern bool PostMessage(IntPtr h, int m, IntPtr w, IntPtr l);

    /// <summary>
    /// The same path feeds PaneliYaz for writing and PanelUrl for the dock entry, so the two always
    /// agree.
    /// </summary>
    public static string PanelDosya { get { return Path.Combine(Yol.Cf, "obs", "panel.html"); } }
    /// <summary>
    /// Turns the local path into a file URI, the form stored as the dock's url; for example, a
    /// space in the path becomes %20.
    /// </summary>
    static string PanelUrl { get { return new Uri(PanelDosya).AbsoluteUri; } }

    /// <summary>QuaraNix'in OBS içindeki paneli: durum, geriye dönük kayıt ve son kayıtlar.
    /// Panel yerel sunucuyla haberleşir. Dosya yalnızca içerik değiştiyse yeniden yazılır.</summary>
    public static void PaneliYaz()
    {
        // Any I/O failure is swallowed, so a failed write leaves any earlier panel file in place
        // and the caller is not told.
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PanelDosya));
            // The page polls /durum every second and renders the returned JSON. Actions go to
            // /eylem?tip=… (geri, durdur, maks, eklenti, klip). While an action is in flight the
            // flag bekle skips polls, and one refresh follows 120 ms after it. The ten minute
            // buttons show Alt+(n%10), so 10 reads Alt+0. A toast appears when the first clip's
            // time changes, but not on the first load, because ilkKlip starts as null. Below 200
            // px of width only the compact column is shown.
            var html = @"<!doctype html>
<html lang='tr'><head><meta charset='utf-8'><meta name='viewport' content='width=device-width'><title>QuaraNix</title>
<style>
:root{--zemin:#0c0f15;--kart:#131821;--kartust:#19202b;--kenar:#232b39;--vurgu:#2ad4f5;--metin:#e9eef6;--ikincil:#8d97a9;--soluk:#586171;--yesil:#2fbf71;--kirmizi:#e5484d;--sari:#f5c542}
*{box-sizing:border-box;margin:0;padding:0}
html,body{background:var(--zemin);color:var(--metin);font:13px 'Segoe UI',system-ui,sans-serif;user-select:none;overflow-x:hidden;min-width:0}
.ust{display:flex;align-items:center;gap:10px;padding:12px;border-bottom:1px solid var(--kenar);background:linear-gradient(180deg,#111723,transparent)}
.logo{width:26px;height:26px;border-radius:8px;background:radial-gradient(circle at 30% 30%,#7cecff,var(--vurgu) 45%,#0a7896);box-shadow:0 0 14px rgba(42,212,245,.45);flex:none;position:relative}
.logo::after{content:'C';position:absolute;inset:0;display:grid;place-items:center;font-weight:800;color:#03222b;font-size:14px}
.ustyazi{min-width:0;flex:1}
.ad{font-weight:700;font-size:14px}
.durum{font-size:11.5px;color:var(--ikincil);display:flex;align-items:center;gap:6px;margin-top:2px;min-width:0}
.durum span:last-child{white-space:nowrap;overflow:hidden;text-overflow:ellipsis}
.nokta{width:8px;height:8px;border-radius:50%;background:var(--soluk);flex:none}
.nokta.yesil{background:var(--yesil);box-shadow:0 0 8px var(--yesil);animation:nabiz 2s infinite}
.nokta.sari{background:var(--sari)}.nokta.kirmizi{background:var(--kirmizi)}
.nokta.kayit{background:var(--kirmizi);box-shadow:0 0 10px var(--kirmizi);animation:nabizk 1s infinite}
@keyframes nabiz{50%{box-shadow:0 0 2px var(--yesil)}}
@keyframes nabizk{50%{opacity:.35}}
.icerik{padding:10px 12px 70px;display:flex;flex-direction:column;gap:8px}
.baslik{font-size:11px;font-weight:700;color:var(--soluk);text-transform:uppercase;letter-spacing:.8px;margin:8px 2px 0}
.kart{background:var(--kart);border:1px solid var(--kenar);border-radius:12px;padding:12px}
.satir{display:flex;align-items:center;gap:10px}
.satir .yazi{flex:1;min-width:0}
.e-ad{font-weight:600;font-size:13.5px}.e-acik{font-size:11.5px;color:var(--ikincil);margin-top:2px;line-height:1.35}
.anahtar{width:38px;height:22px;border-radius:11px;background:#2a3242;position:relative;cursor:pointer;flex:none;transition:background .2s}
.anahtar::after{content:'';position:absolute;top:3px;left:3px;width:16px;height:16px;border-radius:50%;background:#cfd6e2;transition:transform .2s}
.anahtar.acik{background:var(--vurgu)}.anahtar.acik::after{transform:translateX(16px);background:#fff}
.ipucu{font-size:11.5px;color:var(--ikincil);margin:12px 0 8px}
.ipucu b{color:var(--metin)}
.sayilar{display:grid;grid-template-columns:repeat(auto-fill,minmax(44px,1fr));gap:6px}
.sayi{border:1px solid var(--kenar);background:var(--kartust);color:var(--metin);border-radius:9px;padding:8px 0 6px;text-align:center;cursor:pointer;transition:border-color .15s,background .15s}
.sayi:hover{border-color:var(--vurgu);background:rgba(42,212,245,.08)}
.sayi b{display:block;font-size:15px}.sayi small{font-size:10px;color:var(--soluk)}
.sayi.kapali{opacity:.3;pointer-events:none}
.kayitkart{margin-top:12px;border:1px solid rgba(229,72,77,.55);background:linear-gradient(180deg,rgba(229,72,77,.16),rgba(229,72,77,.05));border-radius:11px;padding:12px}
.kayitust{display:flex;align-items:center;gap:8px;font-weight:700;font-size:12.5px;color:#ffb3b5;letter-spacing:.4px}
.sayac{font:700 28px 'Segoe UI';margin:6px 0 2px;font-variant-numeric:tabular-nums}
.alt{font-size:11.5px;color:var(--ikincil)}
.durdur{width:100%;margin-top:10px;border:0;border-radius:9px;padding:11px;font:700 13.5px 'Segoe UI';cursor:pointer;color:#fff;background:linear-gradient(180deg,#f06a6e,var(--kirmizi));transition:transform .08s}
.durdur:active{transform:scale(.98)}.durdur:disabled{opacity:.5}
.rb{display:flex;align-items:center;gap:8px;margin-top:10px;padding:8px 10px;border-radius:9px;background:var(--kartust);font-size:12px}
.rb .yazi{flex:1;min-width:0}
.cipler{display:flex;flex-wrap:wrap;gap:6px;margin-top:8px}
.cip{border:1px solid var(--kenar);border-radius:20px;padding:4px 10px;font-size:11.5px;color:var(--ikincil);cursor:pointer}
.cip.secili{border-color:var(--vurgu);color:var(--vurgu);background:rgba(42,212,245,.08)}
.islem{font-size:12px;color:var(--sari);line-height:1.4;margin-top:8px}
.klip{display:flex;align-items:center;gap:8px;padding:7px 8px;border-radius:8px;cursor:pointer}
.klip:hover{background:var(--kartust)}
.klip .ikon{width:26px;height:26px;border-radius:7px;background:rgba(42,212,245,.12);display:grid;place-items:center;color:var(--vurgu);font-size:11px;flex:none}
.klip .k-ad{font-size:12px;white-space:nowrap;overflow:hidden;text-overflow:ellipsis}
.klip .k-z{font-size:10.5px;color:var(--soluk)}
.bos{font-size:12px;color:var(--soluk);padding:6px 4px}
.uyari{font-size:12px;color:var(--sari);line-height:1.4}
.bildirim{position:fixed;left:10px;right:10px;bottom:10px;background:#0f2a1d;border:1px solid var(--yesil);color:#bff3d6;border-radius:10px;padding:10px 12px;font-size:12.5px;font-weight:600;transform:translateY(160%);transition:transform .35s cubic-bezier(.2,.9,.3,1.2);display:flex;gap:8px;align-items:center}
.bildirim.goster{transform:none}.bildirim.hata{background:#2a1214;border-color:var(--kirmizi);color:#ffc9cb}
.gizli{display:none!important}
/* Dar dock: OBS yeni paneli ilk açılışta dar verebilir; o zaman sade görünüm */
.dar{display:none;flex-direction:column;align-items:center;gap:12px;padding:14px 4px}
.dar .yuvarlak{width:40px;height:40px;border-radius:50%;border:2px solid var(--kenar);display:grid;place-items:center;cursor:pointer}
.dar .yuvarlak i{width:16px;height:16px;border-radius:50%;background:var(--kirmizi)}
.dar .yuvarlak.kayit{border-color:var(--kirmizi);animation:nabizk 1s infinite}
.dar .yuvarlak.kayit i{border-radius:3px}
.dar .ds{font-size:11px;color:var(--ikincil);text-align:center;font-variant-numeric:tabular-nums}
.dar .genislet{font-size:10.5px;color:var(--soluk);writing-mode:vertical-rl;margin-top:6px}
@media (max-width:200px){.ust,.icerik,.bildirim{display:none!important}.dar{display:flex}}
</style></head><body>
<div class='dar'><div class='logo'></div><span class='nokta' id='dNokta'></span><div class='yuvarlak' id='dDugme' title='Geriye dönük kayıt'><i></i></div><div class='ds' id='dSure'></div><div class='genislet'>Paneli genişlet ⟷</div></div>
<div class='ust'><div class='logo'></div><div class='ustyazi'><div class='ad'>QuaraNix</div><div class='durum'><span class='nokta' id='nokta'></span><span id='durum'>Bağlanıyor…</span></div></div></div>
<div class='icerik'>
  <div id='kapali' class='kart gizli'><div class='uyari'>QuaraNix motoru kapalı. QuaraNix'i aç; panel kendiliğinden bağlanır.</div></div>
  <div id='ana' class='gizli'>
    <div class='baslik'>Eklentiler</div>
    <div class='kart' style='margin-top:8px'>
      <div class='satir'><div class='yazi'><div class='e-ad'>Geriye dönük kayıt</div><div class='e-acik' id='rAcik'></div></div><div class='anahtar' id='rAnahtar'></div></div>
      <div id='rAyar' class='gizli'>
        <div id='bekleme'>
          <div class='ipucu'>Kaç dakika önceden başlasın? <b>Alt+1 … Alt+0</b></div>
          <div class='sayilar' id='sayilar'></div>
        </div>
        <div id='kayit' class='kayitkart gizli'>
          <div class='kayitust'><span class='nokta kayit'></span>KAYIT SÜRÜYOR</div>
          <div class='sayac' id='sayac'>00:00</div>
          <div class='alt' id='kAlt'></div>
          <button class='durdur' id='durdur'>Kaydı durdur</button>
        </div>
        <div class='rb'><span class='nokta' id='rbNokta'></span><span class='yazi' id='rbYazi'></span></div>
        <div class='ipucu' style='margin:10px 0 0'>En fazla kaç dakika geri gidilsin</div>
        <div class='cipler' id='cipler'></div>
        <div class='islem gizli' id='islem'></div>
      </div>
    </div>
    <div class='baslik'>Son kayıtlar</div>
    <div class='kart' style='margin-top:8px;padding:6px' id='klipler'></div>
  </div>
</div>
<div class='bildirim' id='bildirim'><span id='bIkon'>✓</span><span id='bYazi'></span></div>
<script>
const A='http://127.0.0.1:{{PORT}}';
const $=i=>document.getElementById(i);
const MAKS=[1,2,3,5,10];
let son=null,ilkKlip=null,bekle=false,cizilenMaks=-1;
function bildir(t,hata){$('bYazi').textContent=t;$('bIkon').textContent=hata?'!':'✓';const b=$('bildirim');b.classList.toggle('hata',!!hata);b.classList.add('goster');clearTimeout(bildir.z);bildir.z=setTimeout(()=>b.classList.remove('goster'),3000);}
async function eylem(q){bekle=true;try{const r=await fetch(A+'/eylem?'+q);const j=await r.json();if(j.hata)bildir(j.hata,true);}catch(e){}bekle=false;setTimeout(yenile,120);}
function sure(s){const m=Math.floor(s/60),x=s%60;return (m<10?'0':'')+m+':'+(x<10?'0':'')+x;}
function zaman(s){const d=new Date(s);if(isNaN(d))return s;const f=(Date.now()-d)/1000;if(f<60)return 'az önce';if(f<3600)return Math.floor(f/60)+' dk önce';if(f<86400)return Math.floor(f/3600)+' sa önce';return d.toLocaleDateString('tr-TR');}
function sayilariCiz(maks){
  if(cizilenMaks===maks)return;cizilenMaks=maks;const s=$('sayilar');s.innerHTML='';
  for(let n=1;n<=10;n++){const e=document.createElement('div');e.className='sayi'+(n>maks?' kapali':'');e.innerHTML='<b></b><small></small>';e.querySelector('b').textContent=n;e.querySelector('small').textContent='Alt+'+(n%10);e.title=n+' dakika önceden başlat';e.onclick=()=>eylem('tip=geri&dk='+n);s.appendChild(e);}
}
function ciz(j){
  $('kapali').classList.add('gizli');$('ana').classList.remove('gizli');
  const g=j.geri;
  $('nokta').className='nokta '+(g?'kayit':j.bagli?'yesil':'sari');$('dNokta').className=$('nokta').className;
  $('durum').textContent=g?'Kayıt sürüyor':j.bagli?'Köprü bağlı':(j.durum||'OBS bekleniyor');
  $('rAnahtar').classList.toggle('acik',j.replayEklenti);
  $('rAyar').classList.toggle('gizli',!j.replayEklenti);
  $('rAcik').textContent=j.replayEklenti?'Alt+rakam: o kadar dakika önceden kayda başlar, durdurana kadar sürer.':'Kaçırdığın anı kaybetme: kayıt geçmişten başlar.';
  sayilariCiz(j.maks);
  $('bekleme').classList.toggle('gizli',!!g);$('kayit').classList.toggle('gizli',!g);
  if(g){$('sayac').textContent=sure(g.dakika*60+g.sure);$('kAlt').textContent=g.dakika+' dk önceden başladı · durdurmak için Alt+'+(g.dakika%10)+' ya da OBS\'de Kaydı Durdur';$('durdur').disabled=g.duruyor;$('durdur').textContent=g.duruyor?'Hazırlanıyor…':'Kaydı durdur';}
  $('dDugme').classList.toggle('kayit',!!g);$('dSure').textContent=g?sure(g.dakika*60+g.sure):(j.replayEklenti?'Alt+1…0':'kapalı');
  $('rbNokta').className='nokta '+(j.replayAktif?'yesil':'kirmizi');
  $('rbYazi').textContent=j.replayAktif?('Geçmiş tutuluyor · son '+j.maks+' dk hazır'):'Geçmiş tutulmuyor (OBS tamponu kapalı)';
  $('cipler').innerHTML='';
  for(const m of MAKS){const c=document.createElement('div');c.className='cip'+(j.maks===m?' secili':'');c.textContent=m+' dk';c.onclick=()=>eylem('tip=maks&dk='+m);$('cipler').appendChild(c);}
  $('islem').classList.toggle('gizli',!j.islem);$('islem').textContent=j.islem||'';
  const k=$('klipler');k.innerHTML='';
  if(!j.klipler.length){k.innerHTML=""<div class='bos'>Henüz kayıt yok. Aldığın kayıtlar burada görünür.</div>"";}
  j.klipler.slice(0,8).forEach((x,i)=>{const e=document.createElement('div');e.className='klip';e.title='Klasörde göster';e.innerHTML=""<div class='ikon'>▶</div><div style='min-width:0'><div class='k-ad'></div><div class='k-z'></div></div>"";e.querySelector('.k-ad').textContent=x.ad;e.querySelector('.k-z').textContent=zaman(x.zaman);e.onclick=()=>eylem('tip=klip&i='+i);k.appendChild(e);});
  const yeni=j.klipler.length?j.klipler[0].zaman:'';
  if(ilkKlip!==null&&yeni&&yeni!==ilkKlip)bildir('Kayıt hazır · '+j.klipler[0].ad);
  ilkKlip=yeni;son=j;
}
async function yenile(){
  if(bekle)return;
  try{const r=await fetch(A+'/durum',{cache:'no-store'});ciz(await r.json());}
  catch(e){$('ana').classList.add('gizli');$('kapali').classList.remove('gizli');$('nokta').className='nokta kirmizi';$('dNokta').className='nokta kirmizi';$('durum').textContent='QuaraNix kapalı';}
}
$('rAnahtar').onclick=()=>{if(son)eylem('tip=eklenti&acik='+(son.replayEklenti?0:1));};
$('durdur').onclick=()=>eylem('tip=durdur');
$('dDugme').onclick=()=>{if(!son)return;if(son.geri)eylem('tip=durdur');else eylem('tip=geri&dk='+son.maks);};
yenile();setInterval(yenile,1000);
</script></body></html>".Replace("{{PORT}}", Port.ToString());
            // Reads back as UTF-8 and writes without a BOM; when the text already matches, nothing
            // is written, so repeated calls leave the file untouched.
            if (!File.Exists(PanelDosya) || File.ReadAllText(PanelDosya, Encoding.UTF8) != html)
                File.WriteAllText(PanelDosya, html, new UTF8Encoding(false));
        }
        catch { }
    }

    /// <summary>
    /// Parses the ExtraBrowserDocks value as a JSON array and keeps only entries that are JSON
    /// objects. A missing or empty value, or one that fails to parse, yields an empty list rather
    /// than an error.
    /// </summary>
    static System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> Docklar()
    {
        try
        {
            var dizi = OBSMotoru.IniOku(UserIni, "BasicWindow", "ExtraBrowserDocks");
            if (!string.IsNullOrEmpty(dizi))
                return new JavaScriptSerializer().Deserialize<object[]>(dizi)
                    .OfType<System.Collections.Generic.Dictionary<string, object>>().ToList();
        }
        catch { }
        return new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
    }

    public static bool DockVar
    {
        // Re-reads user.ini on every access. An entry whose uuid is not a string counts as a
        // non-match.
        get { return Docklar().Any(d => d.ContainsKey("uuid") && (d["uuid"] as string) == DockUuid); }
    }

    /// <summary>Köprü kurulu: ayarda işaretli, OBS'de dock var ve OBS'nin WebSocket sunucusu açık.</summary>
    public static bool Kurulu { get { return OBSAyar.Oku().KopruKurulu && DockVar && !OBSMotoru.WebSocketKapali(); } }

    /// <summary>OBS açıksa pencerelerine kapatma isteği gönderir ve kapanmasını bekler.</summary>
    static string OBSKapat(Action<string> durum)
    {
        // Returns null when OBS is not running, and also when it closes in time; otherwise it
        // returns a message for the user.
        if (!OBSMotoru.OBSAcik()) return null;
        durum("OBS kapatılıyor…");
        // Gathers the ids of both 64-bit and 32-bit OBS processes, so windows from either one are
        // matched.
        var pidler = new System.Collections.Generic.HashSet<uint>(
            Process.GetProcessesByName("obs64").Concat(Process.GetProcessesByName("obs32")).Select(p => (uint)p.Id));
        // Walks all top-level windows. Only those owned by an OBS process whose title starts with
        // "OBS " get WM_CLOSE, so OBS's other windows are left alone and only the main windows are
        // asked to close.
        EnumWindows((h, _) =>
        {
            uint pid;
            GetWindowThreadProcessId(h, out pid);
            if (pidler.Contains(pid))
            {
                var s = new StringBuilder(256);
                // Reads at most 256 characters; only the title's prefix is compared.
                GetWindowText(h, s, s.Capacity);
                if (s.ToString().StartsWith("OBS ")) PostMessage(h, 0x0010 /*WM_CLOSE*/, IntPtr.Zero, IntPtr.Zero);
            }
            return true;
        }, IntPtr.Zero);
        // Polls every 500 ms for up to 180 rounds, about 90 seconds, and stops as soon as OBS is
        // gone.
        for (var i = 0; i < 180 && OBSMotoru.OBSAcik(); i++)
        {
            Thread.Sleep(500);
            // At i == 6, after seven sleeps (about 3.5 s), the status text adds a hint that OBS
            // may be waiting for the user to confirm exit.
            if (i == 6) durum("OBS kapatılıyor… OBS çıkışı onaylamanı istiyorsa \"Evet\"e bas");
        }
        // Judges success by whether OBS still runs, not by whether the close messages were
        // delivered.
        return OBSMotoru.OBSAcik()
            ? "OBS kapanmadı. Kayıt ya da yayın açıksa OBS soru soruyor olabilir; OBS'yi kendin kapatıp tekrar dene."
            : null;
    }

    /// <summary>
    /// Returns null on success or a user-facing message on the first failed step; durum receives
    /// progress text. The ini edits happen only after OBS has been closed, and OBS is started again
    /// only after every step has succeeded.
    /// </summary>
    public static string Kur(Action<string> durum)
    {
        // No changes are made when OBS cannot be found.
        if (OBSMotoru.OBSYolu() == null) return "OBS Studio yüklü değil. Önce OBS'yi yükle.";
        var hata = OBSKapat(durum);
        if (hata != null) return hata;

        durum("Köprü kuruluyor…");
        // Writes the panel before the dock entry is added, so the URL stored in OBS points to an
        // existing file.
        PaneliYaz();

        var ayar = OBSAyar.Oku();
        // Passes the saved buffer length and replay choice. The WebSocket check that follows tells
        // whether this preparation took effect.
        OBSMotoru.OBSHazirla(ayar.TamponSaniye, ayar.ReplayAcik);

        if (OBSMotoru.WebSocketKapali()) return "OBS'nin WebSocket ayarı yazılamadı.";
        // The dock list lives in user.ini, so without that file there is nothing to add the entry
        // to.
        if (!File.Exists(UserIni))
            return "OBS ayar dosyası (user.ini) bulunamadı. OBS'yi bir kez açıp kapattıktan sonra tekrar dene.";

        // Any earlier QuaraNix entry is dropped and a fresh one is appended. Repeated installs
        // never duplicate it, and its URL follows the current panel path. Other docks, including
        // ones with no uuid, are kept.
        var docklar = Docklar().Where(x => !x.ContainsKey("uuid") || (x["uuid"] as string) != DockUuid).ToList();
        // The new entry goes last, after all docks that were kept.
        docklar.Add(new System.Collections.Generic.Dictionary<string, object>
        {
            { "title", "QuaraNix" },
            { "url", PanelUrl },
            { "uuid", DockUuid }
        });
        // Writes back the whole array, including entries from other tools, serialized again from
        // the parsed form.
        OBSMotoru.IniYaz(UserIni, "BasicWindow", "ExtraBrowserDocks",
            new JavaScriptSerializer().Serialize(docklar));

        // Confirms the write by reading user.ini again rather than trusting IniYaz.
        if (!DockVar) return "QuaraNix paneli OBS'ye eklenemedi.";
        // Any failure inside TemaKur is swallowed, so installation goes on even if the theme was
        // not applied.
        TemaKur();

        // Reads the settings again because TemaKur may have just saved EskiTema; this write then
        // starts from that saved state instead of the copy read earlier.
        ayar = OBSAyar.Oku();
        ayar.KopruKurulu = true;
        ayar.Yaz();

        // Both start calls run only after the dock, theme and settings are all in place, so OBS
        // loads the new configuration.
        durum("OBS açılıyor…");
        OBSMotoru.Baslat();
        OBSMotoru.OBSBaslat(false);
        return null;
    }

    /// <summary>QuaraNix'in OBS'ye uyguladığı koyu temanın dosyası; Yami temasını genişletir.</summary>
    static string TemaDosya { get { return Path.Combine(OBSMotoru.ObsKlasor, "themes", "QuaraNix.ovt"); } }

    /// <summary>
    /// Rewrites the theme file on every call, then makes it OBS's active theme; all errors are
    /// swallowed.
    /// </summary>
    static void TemaKur()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(TemaDosya));
            // The id inside this text must equal TemaId, because the Appearance key stores that
            // id.
            File.WriteAllText(TemaDosya,
@"@OBSThemeMeta {
    name: 'QuaraNix';
    id: 'com.quaranix.QuaraNix';
    extends: 'com.obsproject.Yami';
    author: 'QuaraNix';
    dark: 'true';
}

@OBSThemeVars {
    --grey1: rgb(88,97,113);
    --grey2: rgb(66,76,93);
    --grey3: rgb(35,43,57);
    --grey4: rgb(25,31,43);
    --grey5: rgb(19,24,33);
    --grey6: rgb(12,15,21);
    --grey7: rgb(8,10,15);
    --grey8: rgb(5,7,10);

    --primary: rgb(10,120,150);
    --primary_light: rgb(42,212,245);
    --primary_lighter: rgb(124,236,255);
    --primary_dark: rgb(8,84,106);
    --primary_darker: rgb(6,40,52);

    --text: rgb(233,238,246);
    --text_light: rgb(233,238,246);
    --text_muted: rgb(141,151,169);

    --bg_base: var(--grey6);
    --bg_window: var(--grey7);
    --bg_preview: var(--grey8);

    --border_color: var(--grey3);

    --input_bg: var(--grey5);
    --input_bg_hover: var(--grey4);
    --input_bg_focus: var(--grey4);
    --input_border: var(--grey3);
    --input_border_hover: var(--primary_light);
    --input_border_focus: var(--primary_light);

    --list_item_bg_selected: var(--primary);
    --list_item_bg_hover: var(--grey4);

    --button_bg: var(--grey4);
    --button_bg_hover: var(--grey3);
    --button_bg_down: var(--primary_dark);
    --button_bg_disabled: var(--grey6);
    --button_border: var(--grey3);
    --button_border_hover: var(--primary_light);
    --button_border_focus: var(--primary_light);

    --tab_bg: var(--grey5);
    --tab_bg_hover: var(--grey4);
    --tab_bg_down: var(--grey7);
    --tab_border_selected: var(--primary_light);

    --scrollbar_handle: var(--grey3);
    --scrollbar_hover: var(--primary);
    --scrollbar_down: var(--primary_dark);

    --toolbutton_bg: var(--grey4);
    --toolbutton_bg_hover: var(--primary);
    --toolbutton_bg_down: var(--primary_dark);
}

QDockWidget::title {
    background-color: var(--grey7);
    border-bottom: 1px solid var(--grey3);
}

QPushButton:checked {
    background-color: var(--primary);
    border-color: var(--primary_light);
}

QSlider::handle {
    background-color: var(--primary_light);
}
", new UTF8Encoding(false));

            // Only a theme other than this one is recorded as the one to restore. If it were not,
            // a second install would save this theme's own id and removal could not return to the
            // user's earlier choice.
            var ayar = OBSAyar.Oku();
            var etki = OBSMotoru.IniOku(UserIni, "Appearance", "Theme");
            // A missing Theme key comes back as null and is stored as an empty string, which
            // Kaldir later treats as no earlier theme.
            if (etki != TemaId) { ayar.EskiTema = etki ?? ""; ayar.Yaz(); }
            OBSMotoru.IniYaz(UserIni, "Appearance", "Theme", TemaId);
        }
        catch { }
    }

    /// <summary>
    /// Closes OBS first, then restores the theme and removes the dock entry. It clears KopruKurulu
    /// and ReplayAcik, and returns null even when the theme step failed silently.
    /// </summary>
    public static string Kaldir(Action<string> durum)
    {
        // Leaves everything unchanged if OBS will not close.
        var hata = OBSKapat(durum); if (hata != null) return hata;
        try
        {
            var eski = OBSAyar.Oku().EskiTema;
            // Resets the theme only while this app's theme is active, so a theme the user picked
            // since installing is kept. With no saved earlier theme it falls back to
            // com.obsproject.Yami.Default.
            if (File.Exists(UserIni) && OBSMotoru.IniOku(UserIni, "Appearance", "Theme") == TemaId)
                OBSMotoru.IniYaz(UserIni, "Appearance", "Theme", string.IsNullOrEmpty(eski) ? "com.obsproject.Yami.Default" : eski);
            // File.Delete does not throw when the file is already gone; other errors are swallowed
            // by the surrounding catch.
            File.Delete(TemaDosya);
        }
        catch { }
        // Removes only the QuaraNix entry; other docks are written back as read.
        if (File.Exists(UserIni))
        {
            // Uses the same filter as Kur, so calling this with no matching entry just rewrites
            // the list as read.
            var docklar = Docklar().Where(x => !x.ContainsKey("uuid") || (x["uuid"] as string) != DockUuid).ToList();
            OBSMotoru.IniYaz(UserIni, "BasicWindow", "ExtraBrowserDocks",
                new JavaScriptSerializer().Serialize(docklar));
        }
        var ayar = OBSAyar.Oku();
        ayar.KopruKurulu = false;
        // Also turns the replay choice off, so a later Kur passes replay as disabled to
        // OBSHazirla.
        ayar.ReplayAcik = false;
        ayar.Yaz();
        return null;
    }

    /// <summary>
    /// Finds the latest OBS release through the GitHub releases API and downloads its Windows
    /// installer. It runs that installer silently with elevation and then checks that OBS is
    /// present. Network and JSON errors before the install step are not caught here, so they reach
    /// the caller.
    /// </summary>
    public static string OBSYukle(Action<string> durum)
    {
        // Adds TLS 1.2 to the enabled protocols without removing the ones already set, so the
        // HTTPS requests below can use it.
        System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
        durum("OBS'nin son sürümü aranıyor…");
        string url = null, ad = null;
        using (var ist = new System.Net.WebClient())
        {
            // The GitHub API rejects requests that have no User-Agent header.
            ist.Headers[System.Net.HttpRequestHeader.UserAgent] = "QuaraNix";
            var sonuc = new JavaScriptSerializer().Deserialize<System.Collections.Generic.Dictionary<string, object>>(
                ist.DownloadString("https://api.github.com/repos/obsproject/obs-studio/releases/latest"));
            // The first asset that is an .exe whose name contains Windows and Installer but not
            // arm64 wins, and the loop stops there.
            foreach (var d in ((object[])sonuc["assets"]).OfType<System.Collections.Generic.Dictionary<string, object>>())
            {
                var n = d["name"] as string ?? "";
                if (n.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && n.IndexOf("Windows", StringComparison.OrdinalIgnoreCase) >= 0
                    && n.IndexOf("Installer", StringComparison.OrdinalIgnoreCase) >= 0 && n.IndexOf("arm64", StringComparison.OrdinalIgnoreCase) < 0)
                { url = d["browser_download_url"] as string; ad = n; break; }
            }
        }
        // The URL must come from the OBS release download path. Because the asset name becomes a
        // file name under the temp folder, a name with invalid file-name characters is also
        // refused.
        if (url == null || !url.StartsWith("https://github.com/obsproject/obs-studio/releases/download/")
            || ad.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return "OBS kurulum dosyası bulunamadı.";

        // Saved under %TEMP%\QuaraNix; a file of the same name from an earlier run is overwritten.
        var hedef = Path.Combine(Path.GetTempPath(), "QuaraNix", ad);
        Directory.CreateDirectory(Path.GetDirectoryName(hedef));
        durum(ad + " indiriliyor…");
        using (var ist = new System.Net.WebClient())
        {
            ist.Headers[System.Net.HttpRequestHeader.UserAgent] = "QuaraNix";
            // Reports progress like "name indiriliyor… %42" for each progress event.
            ist.DownloadProgressChanged += (s, e) => durum(ad + " indiriliyor… %" + e.ProgressPercentage);
            // Blocks until the download ends; a failed download surfaces as an exception from
            // Wait.
            ist.DownloadFileTaskAsync(new Uri(url), hedef).Wait();
        }
        durum("OBS kuruluyor (Windows izin isteyecek)…");
        try
        {
            // /S asks the installer to run silently, and the runas verb requests elevation;
            // declining the Windows prompt raises Win32Exception, caught just below.
            Process.Start(new ProcessStartInfo(hedef, "/S") { UseShellExecute = true, Verb = "runas" }).WaitForExit();
        }
        catch (System.ComponentModel.Win32Exception) { return "Kurulum için Windows izni verilmedi."; }
        finally { try { File.Delete(hedef); } catch { } }
        // Judges the result only by whether OBS can be found afterwards, not by the installer's
        // exit code.
        return OBSMotoru.OBSYolu() != null ? null : "OBS kurulumu tamamlanamadı.";
    }
}
