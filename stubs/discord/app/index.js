// Stand-in: Discord'un resources\app.asar'ındaki index.js (stubs/kur.sh bunu app.asar'a paketler).
// Gerçek Discord istemcisi burada yok; dosya yalnızca asar'ın yerinde ve okunur olması için var.
require('./package.json');
