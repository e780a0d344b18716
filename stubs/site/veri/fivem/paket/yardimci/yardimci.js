// Stand-in: QuaranixF'in yardımcısı (FiveM paketindeki yardimci/yardimci.js). QuaraNix'in
// çağırdıkları (Yardimci.cs, KomutMotoru.cs, Kurulum.cs, AnaPencere.cs) için 127.0.0.1:3810'da
// küçük bir sunucu; gerçek FiveM menüsü burada yok, onun tarafı /cf/komut uçlarıdır.
//   GET  /cf/ayarlar        {acik, komutTamam, yenileme}  (açık eklentiler Cf\ayarlar.json'dan)
//   POST /komut             gövde: F8 komutu; X-CF-Anahtar = Cf\komut_anahtari.txt → {no}
//   GET  /cf/komut?sonra=N  menünün alacağı komutlar {komutlar:[{no, metin}]}
//   POST /cf/komut/tamam?no=N  menü komutu işledi → komutTamam
//   POST /yenile            menüye yenile der (yenileme sayacı artar)
//   POST /kapat             sunucu kapanır
// Düz node; npm paketi yok. Çalıştırma: `node yardimci.js` (çalışma klasörü Yol.Yardimci).
'use strict';
const crypto = require('crypto');
const fs = require('fs');
const http = require('http');
const path = require('path');
const yamaci = require('./yamaci.js');

const CF = yamaci.CF;
const ANAHTAR = path.join(CF, 'komut_anahtari.txt');
const AYARLAR = path.join(CF, 'ayarlar.json');
const UYUM = path.join(CF, 'uyum.json');
const PORT = 3810;

const komutlar = [];          // {no, metin}; menü alana kadar
let sonNo = 0, komutTamam = 0, yenileme = 0;

// .yeni'ye yazıp yerine koyar; yarım dosya görünmez.
function yaz(dosya, metin) {
  fs.mkdirSync(path.dirname(dosya), { recursive: true });
  fs.writeFileSync(dosya + '.yeni', metin);
  fs.renameSync(dosya + '.yeni', dosya);
}

function anahtarHazirla() {
  let a = '';
  try { a = fs.readFileSync(ANAHTAR, 'utf8').trim(); } catch (e) { }
  if (!a) yaz(ANAHTAR, crypto.randomBytes(32).toString('hex'));
}

// Anahtar her istekte dosyadan okunur (QuaraNix de öyle yapar).
function anahtarDogru(gelen) {
  let a;
  try { a = Buffer.from(fs.readFileSync(ANAHTAR, 'utf8').trim()); } catch (e) { return false; }
  const g = Buffer.from(String(gelen || ''));
  return a.length > 0 && a.length === g.length && crypto.timingSafeEqual(a, g);
}

function acik() {
  try {
    const k = JSON.parse(fs.readFileSync(AYARLAR, 'utf8'));
    return k && typeof k.acik === 'object' && k.acik ? k.acik : {};
  } catch (e) { return {}; }
}

function cevap(res, kod, nesne) {
  const g = Buffer.from(JSON.stringify(nesne));
  res.writeHead(kod, { 'Content-Type': 'application/json; charset=utf-8', 'Content-Length': g.length });
  res.end(g);
}

function govde(req, bitti) {
  const parca = [];
  let boy = 0;
  req.on('data', p => { boy += p.length; if (boy <= 4096) parca.push(p); });
  req.on('end', () => bitti(boy > 4096 ? null : Buffer.concat(parca).toString('utf8')));
}

const sunucu = http.createServer((req, res) => {
  const u = new URL(req.url, 'http://127.0.0.1');
  const yol = req.method + ' ' + u.pathname;
  if (yol === 'GET /cf/ayarlar') return cevap(res, 200, { acik: acik(), komutTamam: komutTamam, yenileme: yenileme });
  if (yol === 'POST /komut') {
    return govde(req, metin => {
      if (!anahtarDogru(req.headers['x-cf-anahtar'])) return cevap(res, 403, { hata: 'anahtar geçersiz' });
      metin = (metin || '').trim();
      if (!metin || /[\r\n]/.test(metin)) return cevap(res, 400, { hata: 'komut boş ya da çok satırlı' });
      komutlar.push({ no: ++sonNo, metin: metin });
      cevap(res, 200, { no: sonNo });
    });
  }
  if (yol === 'GET /cf/komut') {
    const sonra = Number(u.searchParams.get('sonra')) || 0;
    return cevap(res, 200, { komutlar: komutlar.filter(k => k.no > sonra) });
  }
  if (yol === 'POST /cf/komut/tamam') {
    const no = Number(u.searchParams.get('no')) || 0;
    if (no > komutTamam && no <= sonNo) komutTamam = no;
    while (komutlar.length && komutlar[0].no <= komutTamam) komutlar.shift();
    return cevap(res, 200, { komutTamam: komutTamam });
  }
  if (yol === 'POST /yenile') return cevap(res, 200, { yenileme: ++yenileme });
  if (yol === 'POST /kapat') {
    res.on('finish', () => process.exit(0));
    return cevap(res, 200, { tamam: true });
  }
  cevap(res, 404, { hata: 'yok' });
});

// Zaten açık bir yardımcı varsa ikincisi sessizce çıkar.
sunucu.on('error', e => { if (e.code === 'EADDRINUSE') process.exit(0); throw e; });
sunucu.listen(PORT, '127.0.0.1', () => {
  anahtarHazirla();
  // İlk açılışta uyumluluk yeniden denetlenir.
  try { yaz(UYUM, JSON.stringify(yamaci.kontrol())); } catch (e) { }
});
