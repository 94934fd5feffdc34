/*
 * Client for the kit server. Plain GET requests go through `Adres`, which appends the game,
 * version and device parameters. `Baglan` starts `Dinle` on a background task, which reads the
 * live socket and turns each complete JSON message into a queued action. Every event is raised
 * only when `Isle` drains that queue on the calling thread. The `hazir` flag and `soket` field are
 * shared between the main thread and `Dinle`, so the ready message is sent whether `Hazir` comes
 * before or after the connection opens. `Kapat` cancels the current token, so its closure is never
 * reported.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ObneRex
{
    /// <summary>
    /// Kitin sunucusuyla konuşan istemci. Protokol (düz JSON):
    /// Her istek ?oyun=&amp;surum=&amp;cihaz= taşır.
    ///   GET /kod?kod=K   → {"gecerli":b, "demo":b, "tum":b, "neden":"..."}
    ///   GET /demo        → {"kod":"..."} ya da {"kod":null, "neden":"..."}
    ///   GET /surum       → {"ok":true, "surum":"1.2.0", "adres":"/indir/oyun"}
    ///   GET /resim?url=U → avatar resmi, sunucu üzerinden
    ///   WebSocket /canli?kod=K (taban http → ws, https → wss). Sunucudan gelen her mesaj bir nesne:
    ///     {"tip":"olay", "tur":"gift", "kisi":{"id","ad","avatar"}, "metin", "adet", "hediyeAd", "hediyeId", "jeton", "hediyeResim"}
    ///     {"tip":"durum", "metin":"...", "ok":b, "durum":"..."}
    ///     {"tip":"ayar", "ayar":{...}}   {"tip":"lisans", "lisans":{...}}
    ///   İstemciden giden tek mesaj: {"tip":"hazir"}. Sunucu 4001 ile kapatırsa kod yeniden doğrulanmalı.
    /// </summary>
    public class KKIstemci
    {
        /// <summary>
        /// One client is shared by all instances. Its 15 s timeout surfaces as an exception, which
        /// the request methods catch.
        /// </summary>
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        static readonly byte[] HazirMesaji = Encoding.UTF8.GetBytes("{\"tip\":\"hazir\"}");

        readonly string taban, oyunId, surum, cihazId;
        // Soketten gelenler burada bekler; Isle() ana iş parçacığında çalıştırır.
        readonly ConcurrentQueue<Action> kuyruk = new ConcurrentQueue<Action>();
        /// <summary>
        /// Allows one send at a time. `Hazir` and `Dinle` can both try to send the ready message on
        /// the same socket.
        /// </summary>
        readonly SemaphoreSlim gonderKilit = new SemaphoreSlim(1, 1);
        /// <summary>
        /// A new source is made for each `Baglan`, and `Kapat` cancels it.
        /// </summary>
        CancellationTokenSource iptal;
        /// <summary>
        /// Set once the connection opens. It is cleared only by the `Dinle` that owns it, so an
        /// older socket ending cannot wipe a newer one.
        /// </summary>
        volatile ClientWebSocket soket;
        /// <summary>
        /// Stays true once set, so every later connection sends the ready message as soon as it
        /// opens.
        /// </summary>
        volatile bool hazir;

        /// <summary>
        /// These events are never raised directly from the socket thread: every invocation goes
        /// through `kuyruk` and runs inside `Isle`.
        /// </summary>
        public event Action<KKOlay> Olay;
        public event Action<KKDurum> DurumDegisti;
        public event Action<Dictionary<string, object>> Ayarlar;
        public event Action<Dictionary<string, object>> Lisans;
        public event Action<int, string> Kapandi;

        public KKIstemci(string taban, string oyunId, string surum, string cihazId)
        {
            this.taban = taban;
            this.oyunId = oyunId;
            this.surum = surum;
            this.cihazId = cihazId;
        }

        /// <summary>Saklanan ve gönderilen tek biçim: boşluksuz, büyük harf.</summary>
        public static string KodDuzelt(string kod)
        {
            var b = new StringBuilder();
            // Drops all whitespace and upper-cases the rest: " ab 12 c" becomes "AB12C". Null
            // becomes an empty string.
            foreach (char c in kod ?? "") if (!char.IsWhiteSpace(c)) b.Append(char.ToUpperInvariant(c));
            return b.ToString();
        }

        /// <summary>
        /// A non-empty `ek` must end with "&amp;". For example, `Adres("/kod", "kod=AB&amp;")`
        /// gives taban + "/kod?kod=AB&amp;oyun=…&amp;surum=…&amp;cihaz=…".
        /// </summary>
        string Adres(string yol, string ek) =>
            taban + yol + "?" + ek + "oyun=" + E(oyunId) + "&surum=" + E(surum) + "&cihaz=" + E(cihazId);
        static string E(string s) => Uri.EscapeDataString(s ?? "");

        // await'ler çağıranın bağlamında sürer (KKBaglanti oyun döngüsünde bekler).
        static async Task<Dictionary<string, object>> Al(string adres)
        {
            // The status code is not checked. Any body is parsed, and a reply that is not a JSON
            // object yields null.
            using (var r = await Http.GetAsync(adres))
                return KKJson.Oku(await r.Content.ReadAsStringAsync()) as Dictionary<string, object>;
        }

        public async Task<KKKodSonucu> KodDogrula(string kod)
        {
            Dictionary<string, object> d;
            // Ulaşılamayan sunucu ya da okunamayan yanıt "geçersiz" sayılmaz: yeniden denenir.
            try { d = await Al(Adres("/kod", "kod=" + E(KodDuzelt(kod)) + "&")); }
            catch (Exception e) { return new KKKodSonucu { Ag = true, Neden = "Sunucuya ulaşılamadı: " + e.Message }; }
            // `Ag` marks a network or parse failure, as opposed to a server answer saying the code
            // is invalid.
            if (d == null) return new KKKodSonucu { Ag = true, Neden = "Sunucu yanıtı okunamadı" };
            return new KKKodSonucu
            {
                Gecerli = KKJson.Bool(d, "gecerli"),
                Demo = KKJson.Bool(d, "demo"),
                Tum = KKJson.Bool(d, "tum"),
                Neden = KKJson.Str(d, "neden", ""),
                Ham = d
            };
        }

        /// <summary>Sunucudan yeni bir demo kodu; yoksa ya da ulaşılamazsa null.</summary>
        public async Task<string> DemoKoduAl()
        {
            try
            {
                // An empty code string is treated the same as none.
                string k = KKJson.Str(await Al(Adres("/demo", "")), "kod", null);
                return string.IsNullOrEmpty(k) ? null : k;
            }
            catch (Exception) { return null; }
        }

        public async Task<Dictionary<string, object>> SurumBilgisi()
        {
            try { return await Al(Adres("/surum", "")); }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Only builds the proxied image URL; no request is made here.
        /// </summary>
        public string ResimAdresi(string url) => Adres("/resim", "url=" + E(url) + "&");

        /// <summary>Noktalı sürüm karşılaştırması: 1.10, 1.9'dan yenidir.</summary>
        public static bool YeniSurumMu(string uzak, string yerel)
        {
            // Worked examples: "1.10" against "1.9" compares 10 > 9, so true. "1.2" against
            // "1.2.0" pads the missing part with 0 and finds no difference, so false. Non-numeric
            // parts count as 0.
            string[] a = (uzak ?? "").Split('.'), b = (yerel ?? "").Split('.');
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                int x = i < a.Length ? Parca(a[i]) : 0, y = i < b.Length ? Parca(b[i]) : 0;
                if (x != y) return x > y;
            }
            return false;
        }
        /// <summary>
        /// A failed parse leaves n at 0. `s` is never null here because it comes from `Split`.
        /// </summary>
        static int Parca(string s) { int.TryParse(s.Trim(), out int n); return n; }

        /// <summary>Soketi açar; önceki bağlantı sessizce kapanır. Okuma arka planda yapılır.</summary>
        public void Baglan(string kod)
        {
            // Cancels any previous connection first. Its `Dinle` then ends without raising
            // `Kapandi`.
            Kapat();
            // The token is captured in `c`, so this task keeps its own token even after a later
            // `Baglan` replaces `iptal`.
            var c = iptal = new CancellationTokenSource();
            string adres = "ws" + Adres("/canli", "kod=" + E(KodDuzelt(kod)) + "&").Substring(4);
            Task.Run(() => Dinle(adres, c.Token));
        }

        async Task Dinle(string adres, CancellationToken t)
        {
            int kod = 1006; // bağlanamadı ya da koptu (kapanış çerçevesi yok)
            string neden = "";
            using (var w = new ClientWebSocket())
            {
                try
                {
                    await w.ConnectAsync(new Uri(adres), t);
                    soket = w;
                    // `Hazir` may have run before the connection opened. The flag is read only
                    // after `soket` is set, which pairs with the order used in `Hazir`.
                    if (hazir) HazirGonder(w);
                    var tampon = new byte[8192];
                    // Collects frames until `EndOfMessage`, so messages larger than the 8192-byte
                    // buffer are joined before decoding.
                    var ms = new MemoryStream();
                    while (true)
                    {
                        var r = await w.ReceiveAsync(new ArraySegment<byte>(tampon), t);
                        if (r.MessageType == WebSocketMessageType.Close)
                        {
                            // The server's close code (for example 4001) and reason are passed on
                            // to `Kapandi`.
                            kod = (int)(r.CloseStatus ?? WebSocketCloseStatus.Empty);
                            neden = r.CloseStatusDescription ?? "";
                            // Answers the server's close before leaving the loop.
                            await w.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                            break;
                        }
                        ms.Write(tampon, 0, r.Count);
                        if (!r.EndOfMessage) continue;
                        string metin = Encoding.UTF8.GetString(ms.ToArray());
                        ms.SetLength(0);
                        try { Mesaj(metin); } catch (Exception) { } // bozuk mesaj atlanır
                    }
                }
                catch (Exception e) { if (neden.Length == 0) neden = e.Message; }
                if (soket == w) soket = null;
            }
            // Kapat() ile kapananlar bildirilmez.
            if (!t.IsCancellationRequested) kuyruk.Enqueue(() => Kapandi?.Invoke(kod, neden));
        }

        void Mesaj(string metin)
        {
            var d = KKJson.Oku(metin) as Dictionary<string, object>;
            switch (KKJson.Str(d, "tip", ""))
            {
                case "olay":
                    var k = KKJson.Nesne(d, "kisi");
                    var o = new KKOlay
                    {
                        Tur = KKJson.Str(d, "tur", ""),
                        Kisi = new KKKisi { Id = KKJson.Str(k, "id", ""), Ad = KKJson.Str(k, "ad", ""), Avatar = KKJson.Str(k, "avatar", "") },
                        Metin = KKJson.Str(d, "metin", ""),
                        Adet = (int)KKJson.Sayi(d, "adet", 1),
                        HediyeAd = KKJson.Str(d, "hediyeAd", ""),
                        HediyeId = (long)KKJson.Sayi(d, "hediyeId", 0),
                        Jeton = (int)KKJson.Sayi(d, "jeton", 0),
                        HediyeResim = KKJson.Str(d, "hediyeResim", ""),
                        Ham = d
                    };
                    // The finished event object is captured here, and handlers see it only when
                    // `Isle` runs the action.
                    kuyruk.Enqueue(() => Olay?.Invoke(o));
                    break;
                case "durum":
                    var du = new KKDurum { Metin = KKJson.Str(d, "metin", ""), Ok = KKJson.Bool(d, "ok"), Durum = KKJson.Str(d, "durum", "") };
                    kuyruk.Enqueue(() => DurumDegisti?.Invoke(du));
                    break;
                case "ayar":
                    var a = KKJson.Nesne(d, "ayar");
                    kuyruk.Enqueue(() => Ayarlar?.Invoke(a));
                    break;
                case "lisans":
                    var l = KKJson.Nesne(d, "lisans");
                    kuyruk.Enqueue(() => Lisans?.Invoke(l));
                    break;
            }
        }

        /// <summary>Oyun hazır: bağlıysa hemen, değilse bağlanınca sunucuya bildirilir.</summary>
        public void Hazir()
        {
            // The flag is set before `soket` is read, while `Dinle` sets `soket` before reading
            // the flag. Between the two orders, at least one side sends the ready message.
            hazir = true;
            var w = soket;
            if (w != null) HazirGonder(w);
        }

        /// <summary>
        /// `async void`, so callers cannot await it. `ConfigureAwait(false)` lets it continue on
        /// any thread, and failures are swallowed inside.
        /// </summary>
        async void HazirGonder(ClientWebSocket w)
        {
            await gonderKilit.WaitAsync().ConfigureAwait(false);
            try { await w.SendAsync(new ArraySegment<byte>(HazirMesaji), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false); }
            catch (Exception) { } // kopan soketi Dinle bildirir
            finally { gonderKilit.Release(); }
        }

        /// <summary>Her karede KKBaglanti.Update'ten: bekleyen olaylar ana iş parçacığında.</summary>
        public void Isle()
        {
            while (kuyruk.TryDequeue(out var a)) a();
        }

        public void Kapat()
        {
            // Cancelling ends the pending receive in `Dinle`, which then disposes the socket.
            // Calling this with nothing connected does nothing.
            if (iptal != null) iptal.Cancel();
            iptal = null;
        }
    }
}
