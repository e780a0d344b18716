// Stand-in: QuaranixF'in yamacısı (FiveM paketindeki yardimci/yamaci.js). Yalnızca QuaraNix'in
// çağırdığı biçim var: `node yamaci.js --kontrol` (çalışma klasörü Yol.Yardimci).
// quaranix/yamalar.json'daki her yama FiveM.app içinde değiştirdiği dosyayı adlandırır; dosyası
// olmayan yama bu FiveM'le uyumsuzdur. Çıktı tek satır JSON: {"uyumsuz":[id...],"cekirdek":bool}.
// Düz node; npm paketi yok.
'use strict';
const fs = require('fs');
const os = require('os');
const path = require('path');

// Yol.Cf = %LOCALAPPDATA%\QuaraNix; Mono'da LOCALAPPDATA, $XDG_DATA_HOME ya da ~/.local/share.
function yerel() {
  return process.env.LOCALAPPDATA || process.env.XDG_DATA_HOME || path.join(os.homedir(), '.local', 'share');
}
const CF = path.join(yerel(), 'QuaraNix');

// Paketteki düzen: quaranix/ ve yardimci/ yan yana kurulur.
const YAMALAR = path.join(__dirname, '..', 'quaranix', 'yamalar.json');

// Kullanıcının seçtiği FiveM.app (Yol.FiveMApp, Cf\fivem.txt), yoksa FiveM'in varsayılan yeri.
const SECILEN = path.join(CF, 'fivem.txt');
function fivemApp() {
  try {
    const secilen = fs.readFileSync(SECILEN, 'utf8').trim();
    if (secilen) return secilen.replace(/\\/g, path.sep);
  } catch (e) { }
  return path.join(yerel(), 'FiveM', 'FiveM.app');
}

// Her yamanın dosyası FiveM.app'te var mı; çekirdek yamalar "cekirdek"i belirler.
function kontrol() {
  const liste = JSON.parse(fs.readFileSync(YAMALAR, 'utf8'));
  const app = fivemApp();
  const uyumsuz = [];
  let cekirdek = true;
  for (const y of Array.isArray(liste.yamalar) ? liste.yamalar : []) {
    const dosya = String(y.dosya || '');
    if (dosya !== '' && fs.existsSync(path.join(app, ...dosya.split('/')))) continue;
    if (y.cekirdek === true) cekirdek = false;
    else uyumsuz.push(String(y.id));
  }
  return { uyumsuz: uyumsuz, cekirdek: cekirdek };
}

if (require.main === module) {
  if (process.argv[2] !== '--kontrol') {
    process.stderr.write('kullanım: node yamaci.js --kontrol\n');
    process.exit(2);
  }
  process.stdout.write(JSON.stringify(kontrol()) + '\n');
}

module.exports = { kontrol: kontrol, CF: CF };
