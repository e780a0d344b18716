// QuaraNix Discord yükleyicisi (served by the QuaraNix site stand-in). QuaraNix writes this as
// Discord's app.asar index.js: it starts QuaraNix's bridge, then Discord's own app (_app.asar).
const path = require("path");
const istemci = path.join(process.env.APPDATA || "", "QuaraNix", "discord", "istemci");
try { require(path.join(istemci, "kopru.js")); } catch (e) { console.error("QuaraNix köprüsü açılamadı:", e); }
require(path.join(__dirname, "..", "_app.asar"));
