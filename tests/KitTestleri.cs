/*
 * Tests KKIstemci's HTTP code check and websocket session, plus the pure helpers KodDuzelt,
 * YeniSurumMu, KKAyar.Birlestir, KKAyar.AksiyonBul and KKJson, with no scene. Each network test
 * starts a listener on a free local port from SahneTesti.BosKapi and handles requests with a
 * lambda. In the websocket test, the test thread pumps k.Isle() and checks that the events are
 * raised on that same thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObneRex;
using Xunit;

// Kitin istemcisi (KKIstemci) ve ayarları (KKAyar); sunucu testin kendisidir, bu makinede.
public class KitTestleri
{
    /// <summary>
    /// Requests are handled one at a time: the next GetContextAsync waits until isle finishes. A
    /// handler that holds a websocket therefore blocks later requests.
    /// </summary>
    static HttpListener Sunucu(int kapi, Func<HttpListenerContext, Task> isle)
    {
        var h = new HttpListener();
        h.Prefixes.Add($"http://127.0.0.1:{kapi}/");
        h.Start();
        Task.Run(async () => { while (h.IsListening) await isle(await h.GetContextAsync()); });
        return h;
    }

    /// <summary>
    /// Swaps quotes for JSON and casts the result to an object map, so a non-object input throws
    /// InvalidCastException.
    /// </summary>
    static Dictionary<string, object> J(string s) => (Dictionary<string, object>)KKJson.Oku(s.Replace('\'', '"'));

    [Fact]
    public async Task KodDogrula_RetVeAgHatasi()
    {
        int kapi = SahneTesti.BosKapi();
        string sorgu = null;
        using (Sunucu(kapi, async c =>
        {
            sorgu = c.Request.Url.Query;
            var b = Encoding.UTF8.GetBytes("{\"gecerli\":false,\"demo\":false,\"neden\":\"Kod geçersiz\"}");
            await c.Response.OutputStream.WriteAsync(b, 0, b.Length);
            c.Response.Close();
        }))
        {
            // The constructor takes base address, game, version and device, and these appear in
            // that order in the query after kod.
            var s = await new KKIstemci($"http://127.0.0.1:{kapi}", "kosu", "1.0", "cihaz1").KodDogrula(" ab cd ");
            Assert.False(s.Gecerli);
            // The server answered, so this counts as a rejection, not a network error.
            Assert.False(s.Ag);
            Assert.Equal("Kod geçersiz", s.Neden);
            // Ham keeps the raw parsed reply, so fields without a property can still be read.
            Assert.Equal("Kod geçersiz", KKJson.Str(s.Ham, "neden", null));
            Assert.Equal("?kod=ABCD&oyun=kosu&surum=1.0&cihaz=cihaz1", sorgu);
        }
        // A fresh free port with no listener gives a network error: Ag is true and Neden still
        // carries text.
        var yok = await new KKIstemci($"http://127.0.0.1:{SahneTesti.BosKapi()}", "kosu", "1.0", "c").KodDogrula("ABCD");
        Assert.True(yok.Ag);
        Assert.False(yok.Gecerli);
        Assert.False(string.IsNullOrEmpty(yok.Neden));
    }

    [Fact]
    public void Soket_MesajlarIsleIleGelir_4001Kapandi()
    {
        int kapi = SahneTesti.BosKapi();
        string ilk = null, yol = null;
        using (Sunucu(kapi, async c =>
        {
            yol = c.Request.Url.PathAndQuery;
            var w = (await c.AcceptWebSocketAsync(null)).WebSocket;
            var t = new byte[256];
            // Only the first message is read; the test expects it to be the ready message queued
            // before connecting.
            var r = await w.ReceiveAsync(new ArraySegment<byte>(t), CancellationToken.None);
            ilk = Encoding.UTF8.GetString(t, 0, r.Count);
            // Event, status, settings and licence messages are sent in that order, then the socket
            // closes with 4001.
            foreach (var m in new[] {
                "{'tip':'olay','tur':'gift','kisi':{'id':'a1','ad':'Ayla','avatar':'http://x/a.png'},'adet':3,'hediyeAd':'Rose','hediyeId':5655,'jeton':1,'hediyeResim':'r.png'}",
                "{'tip':'durum','metin':'Yayında','ok':true,'durum':'canli'}",
                "{'tip':'ayar','ayar':{'hediye':{'Rose':'Vakum'}}}",
                "{'tip':'lisans','lisans':{'demo':true}}" })
                await w.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(m.Replace('\'', '"'))), WebSocketMessageType.Text, true, CancellationToken.None);
            await w.CloseOutputAsync((WebSocketCloseStatus)4001, "kod bitti", CancellationToken.None);
        }))
        {
            var k = new KKIstemci($"http://127.0.0.1:{kapi}", "kosu", "1.0", "c");
            KKOlay olay = null; KKDurum durum = null;
            Dictionary<string, object> ayar = null, lisans = null;
            int kapanis = 0, olayIp = 0; string neden = null;
            k.Olay += o => { olay = o; olayIp = Environment.CurrentManagedThreadId; };
            k.DurumDegisti += d => durum = d;
            k.Ayarlar += a => ayar = a;
            k.Lisans += l => lisans = l;
            k.Kapandi += (c, n) => { kapanis = c; neden = n; };
            k.Hazir(); // bağlanmadan önce: bağlanınca gider
            k.Baglan("ab cd");
            var sw = Stopwatch.StartNew();
            // Callbacks run only inside Isle, so the loop pumps every 10 ms until Kapandi fires or
            // 10 seconds pass.
            while (kapanis == 0 && sw.ElapsedMilliseconds < 10000) { k.Isle(); Thread.Sleep(10); }

            // The socket path uses the same normalized code and parameter order as /kod.
            Assert.Equal("/canli?kod=ABCD&oyun=kosu&surum=1.0&cihaz=c", yol);
            Assert.Equal("{\"tip\":\"hazir\"}", ilk);
            // The event must be raised on the thread that called Isle, not on a network thread.
            Assert.Equal(Environment.CurrentManagedThreadId, olayIp);
            Assert.Equal("gift", olay.Tur);
            Assert.Equal("a1", olay.Kisi.Id);
            Assert.Equal("Ayla", olay.Kisi.Ad);
            Assert.Equal("http://x/a.png", olay.Kisi.Avatar);
            Assert.Equal(3, olay.Adet);
            Assert.Equal("Rose", olay.HediyeAd);
            Assert.Equal(5655, olay.HediyeId);
            Assert.Equal(1, olay.Jeton);
            Assert.Equal("r.png", olay.HediyeResim);
            Assert.Equal("olay", KKJson.Str(olay.Ham, "tip", null));
            Assert.Equal("Yayında", durum.Metin);
            Assert.True(durum.Ok);
            Assert.Equal("canli", durum.Durum);
            Assert.Equal("Vakum", KKJson.Str(KKJson.Nesne(ayar, "hediye"), "Rose", null));
            Assert.True(KKJson.Bool(lisans, "demo"));
            // A custom close code and its reason are passed through unchanged.
            Assert.Equal(4001, kapanis);
            Assert.Equal("kod bitti", neden);
        }
    }

    [Fact]
    public void KodDuzelt_BosluksuzBuyukHarf()
    {
        // Spaces, tab and newline are removed and letters are uppercased; null gives an empty
        // string.
        Assert.Equal("AB12CD", KKIstemci.KodDuzelt(" ab 12\tcd\n"));
        Assert.Equal("", KKIstemci.KodDuzelt(null));
    }

    [Fact]
    public void YeniSurumMu_NoktaliKarsilastirma()
    {
        // Parts are compared as numbers: "1.10" against "1.9" compares 10 with 9, so it is newer,
        // unlike a string comparison.
        Assert.True(KKIstemci.YeniSurumMu("1.10", "1.9"));
        Assert.True(KKIstemci.YeniSurumMu("2.0", "1.9.9"));
        Assert.True(KKIstemci.YeniSurumMu("1.0.1", "1.0"));
        // "1.0" against "1.0.0" is not newer, and neither is an empty version.
        Assert.False(KKIstemci.YeniSurumMu("1.0", "1.0.0"));
        Assert.False(KKIstemci.YeniSurumMu("1.9", "1.10"));
        Assert.False(KKIstemci.YeniSurumMu("", "1.0"));
    }

    [Fact]
    public void Birlestir_IcIceBirlesirVarsayilanDegismez()
    {
        var v = J("{'hediye':{'Rose':'Pit','GG':'Gazoz'},'x':1}");
        // Nested objects merge key by key: Rose is overridden, GG is kept, guc is added and x is
        // kept.
        var b = KKAyar.Birlestir(v, J("{'hediye':{'Rose':'Vakum'},'guc':{'Pit':2}}"));
        Assert.Equal("Vakum", KKJson.Str(KKJson.Nesne(b, "hediye"), "Rose", null));
        Assert.Equal("Gazoz", KKJson.Str(KKJson.Nesne(b, "hediye"), "GG", null));
        Assert.Equal(2, KKJson.Sayi(KKJson.Nesne(b, "guc"), "Pit", 0));
        Assert.Equal(1, KKJson.Sayi(b, "x", 0));
        // The defaults v stay unchanged, so Birlestir builds its result instead of writing into v.
        Assert.Equal("Pit", KKJson.Str(KKJson.Nesne(v, "hediye"), "Rose", null));
        Assert.Null(KKJson.Nesne(v, "guc"));
        // A null override gives the defaults back.
        Assert.Equal("Pit", KKJson.Str(KKJson.Nesne(KKAyar.Birlestir(v, null), "hediye"), "Rose", null));
    }

    [Fact]
    public void AksiyonBul_HediyeAdiYaDaOlayTuru()
    {
        var a = J("{'hediye':{'Rose':'Pit','like':'Robot'},'olay':{'follow':'Salatalik'}}");
        // A gift looks up its name in the hediye table; other types look up their type in the olay
        // table.
        Assert.Equal("Pit", KKAyar.AksiyonBul(a, new KKOlay { Tur = "gift", HediyeAd = "Rose" }));
        Assert.Null(KKAyar.AksiyonBul(a, new KKOlay { Tur = "gift", HediyeAd = "Bilinmeyen Hediye" }));
        Assert.Equal("Salatalik", KKAyar.AksiyonBul(a, new KKOlay { Tur = "follow" }));
        // like only exists under hediye, so a like event finds nothing: lookup by type never falls
        // back to the gift table.
        Assert.Null(KKAyar.AksiyonBul(a, new KKOlay { Tur = "like" }));
        Assert.Null(KKAyar.AksiyonBul(null, new KKOlay { Tur = "gift", HediyeAd = "Rose" }));
    }

    [Fact]
    public void KKJson_OkuVeYardimcilar()
    {
        // Leading spaces and the trailing "artık" are tolerated, and b appears twice. After the
        // quote swap, the escaped quote becomes \" in the JSON.
        var d = KKJson.D(KKJson.Oku(" {'a': [1, -2.5e1, true, false, null, 'x\\'\\u00e7\\n'], 'b': {}, 'l': [], 'b': {'c': 'son'}} artık".Replace('\'', '"')));
        var a = KKJson.L(d["a"]);
        Assert.Equal(1f, KKJson.F(a[0]));
        // The exponent form -2.5e1 reads as -25.
        Assert.Equal(-25f, KKJson.F(a[1]));
        // Booleans, null and the decoded string come back as plain objects, with the escapes
        // resolved as shown.
        Assert.Equal(new object[] { true, false, null, "x\"ç\n" }, a.GetRange(2, 4));
        Assert.Empty(KKJson.L(d["l"]));
        // Yinelenen anahtarda sonuncu kalır; yanlış türde ya da yoksa varsayılan döner.
        Assert.Equal("son", KKJson.Str(KKJson.D(d["b"]), "c", null));
        // a holds a list, so asking for it as a string gives the default "v".
        Assert.Equal("v", KKJson.Str(d, "a", "v"));
        Assert.False(KKJson.Bool(d, "yok"));
    }
}
