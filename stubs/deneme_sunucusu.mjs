// Kitin yerel deneme sunucusunun yerine geçen küçük sunucu (yalnızca yerel deneme için).
// Lisans sunucusudur: her kodu ve her demo kodu isteğini nedeniyle reddeder; sürüm sorgusuna
// komut satırındaki sürümü verir. WebSocket yoktur: hiçbir kod kabul edilmez.
// Kullanım: node stubs/deneme_sunucusu.mjs --pc <id> --surum <sürüm>   (http://localhost:8200)
import http from 'node:http';

const arg = (ad) => { const i = process.argv.indexOf(ad); return i > 0 ? process.argv[i + 1] : undefined; };
const pc = arg('--pc') ?? '';
const surum = arg('--surum');

const yanit = (res, kod, nesne) => {
  res.writeHead(kod, { 'Content-Type': 'application/json; charset=utf-8' });
  res.end(JSON.stringify(nesne));
};

http.createServer((req, res) => {
  const u = new URL(req.url, 'http://localhost');
  console.log(req.method, u.pathname, u.searchParams.get('oyun') ?? '');
  if (u.pathname === '/kod')
    return yanit(res, 200, { gecerli: false, demo: false, tum: false, neden: 'Deneme sunucusu kod kabul etmez.' });
  if (u.pathname === '/demo')
    return yanit(res, 200, { kod: null, neden: 'Deneme sunucusu demo kodu vermez.' });
  if (u.pathname === '/surum')
    return yanit(res, 200, surum ? { ok: true, surum } : { ok: false, neden: '--surum verilmedi' });
  yanit(res, 404, { neden: 'yok' });
}).listen(8200, 'localhost', () => console.log(`deneme sunucusu: http://localhost:8200 (pc ${pc})`));
