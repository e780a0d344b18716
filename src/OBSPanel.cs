using System;
using System.IO.Pipes;
using System.Drawing.Imaging;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

/// <summary>
/// Static holder for one read-only boolean. A static class cannot be instantiated, and its only
/// field can be set only during type initialization.
/// </summary>
static class Deneysel
{
    /// <summary>
    /// There is no initializer here and the class has no static constructor, so the field keeps the
    /// default false for the whole process. Because it is static readonly rather than const,
    /// readers load its value at run time instead of having it baked in when they are compiled.
    /// </summary>
    public static readonly bool Acik;
}

/// <summary>
/// Groups two string constants. As consts, they are copied into each use site at compile time, so
/// changing either text means rebuilding every assembly that reads it. Both are C# verbatim
/// strings: backslashes and single quotes pass through unchanged, and any double quote needed in
/// the output must be written doubled, as the page's script does for its inline markup. Html's
/// script writes server-supplied values such as clip names through textContent and uses innerHTML
/// only for its own fixed markup, so those names render as text rather than as markup.
/// </summary>
static class OBSPanel
{
    public const string Tema = @"@OBSThemeMeta {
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
";

    /// <summary>
    /// The {{PORT}} token in A has to become the local server's port before loading, because every
    /// request is built on A. yenile polls /durum each second and passes the JSON to ciz, or shows
    /// the offline card when fetch or parsing fails; it returns early while eylem holds bekle.
    /// eylem sends GET /eylem with a query such as tip=geri&amp;dk=3, shows any hata in a toast,
    /// then refreshes after 120 ms. In ciz, geri.dakika 3 and geri.sure 25 give 205 s, which sure
    /// prints as 03:25. Below 200px width only the round button shows; it stops while recording,
    /// else starts with maks minutes.
    /// </summary>
    public const string Html = @"<!doctype html>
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
</script></body></html>";
}

/// <summary>
/// Value-type record pairing a DateTime with a byte array and two ints named G and Y. Assigning or
/// passing it copies the fields, but Veri is a reference, so all copies share one array, and writes
/// through any of them are seen by the others. A default instance, including each element of a
/// freshly allocated array of these, has a null Veri, the default DateTime and zeros, so code
/// reading such an element must expect a null buffer.
/// </summary>
struct KaydedilmisKare { public DateTime Zaman; public byte[] Veri; public int G, Y; }
