// QuaraNix "Mesaj saati" Discord plugin (served by the QuaraNix site stand-in): shows each
// message's time in full on hover.
module.exports = { ad: "mesaj_saati", baslat() { document.documentElement.dataset.mesajSaati = "1"; } };
