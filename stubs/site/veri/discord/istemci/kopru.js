// QuaraNix köprüsü (served by the QuaraNix site stand-in). Runs inside Discord: tells QuaraNix it
// is alive (kopru.json) and answers its requests (istek.json → sonuc.json).
const fs = require("fs"), path = require("path");
const kok = path.join(process.env.APPDATA || "", "QuaraNix", "discord");
function yaz(ad, veri) { const f = path.join(kok, ad); fs.writeFileSync(f + ".yeni", JSON.stringify(veri)); fs.renameSync(f + ".yeni", f); }
let son = 0;
setInterval(() => {
  try { yaz("kopru.json", { zaman: Date.now() }); } catch (e) {}
  try {
    const istek = JSON.parse(fs.readFileSync(path.join(kok, "istek.json"), "utf8"));
    if (istek.no !== son) { son = istek.no; yaz("sonuc.json", { no: istek.no, yeniden: [] }); }
  } catch (e) {}
}, 1000);
