/*
 * Runs the live kit inside the scene against a local HttpListener that plays the server. On that
 * server /kod turns down every code, /demo gives no code, /surum reports 999.0, /resim serves a
 * PNG and /canli opens a websocket. The counter fields are written by the server's tasks and read
 * by the tests, and xUnit makes a new instance for each test, so every test starts at zero on its
 * own port. Further tests cover UrlParam reading SPA_URL, start-up with a saved code and no
 * server, and the built program's automatic run, started as a child dotnet process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObneRex;
using Spa;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Canlı kit sahnede (KKBaglanti + Arayuz), testin kendi sunucusuyla; ve başlatıcının otomatik koşusu.
public class CanliTestleri : SahneTesti
{
    int kodSorusu, soketSayisi, hazirSayisi, resimSorusu;
    /// <summary>
    /// Because this is a field initializer, each test instance takes its own free port.
    /// </summary>
    readonly string taban = "http://127.0.0.1:" + BosKapi();

    /// <summary>
    /// Single quotes are turned into double quotes so JSON can be written without escaping; Wait
    /// blocks until the frame is sent.
    /// </summary>
    static void Gonder(WebSocket w, string m) => w.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(m.Replace('\'', '"'))),
        WebSocketMessageType.Text, true, CancellationToken.None).Wait();

    // Her kodu reddeden sunucu (lisans denetimi); sokette iki "hazır"dan sonra ayar ve hediye yollar, 4001 ile kapatır.
    HttpListener Sunucu()
    {
        var h = new HttpListener();
        h.Prefixes.Add(taban + "/");
        h.Start();
        Task.Run(async () =>
        {
            while (h.IsListening)
            {
                var c = await h.GetContextAsync();
                string yol = c.Request.Url.AbsolutePath, yanit = "{}";
                byte[] govde = null;
                // Each branch either sets a JSON text in yanit or fills govde directly, as the
                // image branch does.
                if (yol == "/kod") { kodSorusu++; yanit = "{'gecerli':false,'neden':'Kodun süresi doldu'}"; }
                else if (yol == "/demo") yanit = "{'kod':null}";
                else if (yol == "/surum") yanit = "{'ok':true,'surum':'999.0'}";
                else if (yol == "/resim") { resimSorusu++; govde = new Texture2D(2, 3).EncodeToPNG(); }
                else if (yol == "/canli") { _ = Task.Run(() => Soket(c)); continue; }
                // Only text answers are encoded; the PNG body from /resim skips this step.
                govde ??= Encoding.UTF8.GetBytes(yanit.Replace('\'', '"'));
                await c.Response.OutputStream.WriteAsync(govde, 0, govde.Length);
                c.Response.Close();
            }
        });
        return h;
    }

    async Task Soket(HttpListenerContext c)
    {
        // Only after the upgrade is accepted is soketSayisi increased, so it counts completed
        // websocket connections.
        var w = (await c.AcceptWebSocketAsync(null)).WebSocket;
        soketSayisi++;
        // The status "yayinYok" is what makes the strip show "Yayın yok" in the first test.
        Gonder(w, "{'tip':'durum','metin':'Yayın yok','ok':false,'durum':'yayinYok'}");
        var t = new byte[256];
        // Every received message counts, whatever its content. The first message raises
        // hazirSayisi to 1 and the loop goes on; the second raises it to 2 and the loop ends. A
        // zero-length receive also ends it.
        while ((await w.ReceiveAsync(new ArraySegment<byte>(t), CancellationToken.None)).Count > 0 && ++hazirSayisi < 2) { }
        // The power for Pit sent here is what the test expects KKAyar.Guc to return after the
        // settings arrive.
        Gonder(w, "{'tip':'ayar','ayar':{'guc':{'Pit':2}}}");
        Gonder(w, "{'tip':'olay','tur':'gift','kisi':{'id':'ece','ad':'Ece','avatar':''},'adet':1,'hediyeAd':'Rose'}");
        // The delay leaves time for the event to be handled before the 4001 close starts the code
        // re-check.
        await Task.Delay(1500);
        await w.CloseOutputAsync((WebSocketCloseStatus)4001, "kod yenilenmeli", CancellationToken.None);
    }

    [Fact]
    public void DenetimArkasindaCanliOlaylarSunucununAyariylaEylemeGider()
    {
        using var h = Sunucu();
        Baslat(taban);
        var kit = KKBaglanti.Ornek;
        // There is no saved code, so start-up ends in offline demo before the live session is
        // opened by hand.
        Assert.True(Bekle(() => kit.CevrimdisiDemo, 3000));
        // Oturum kod denetiminin arkasından başlar.
        float guc = 0;
        // guc is read when Ece's event arrives, so it reflects the settings the server sent before
        // that event.
        kit.Olay += e => { if (e.Kisi.Ad == "Ece") guc = KKAyar.Guc(e.Aksiyon); };
        kit.Istemci.Baglan("DENEME");
        // TestHazir supplies the first ready message; the strip tap below supplies the second,
        // which the server waits for.
        Arayuz.Ornek.TestHazir();
        // Durum şeridi: yayın yokken dokunmak hazır olduğunu yeniden bildirir.
        var serit = GameObject.Find("Durum_Seridi");
        Assert.True(Bekle(() => serit.GetComponentInChildren<Text>().text == "Yayın yok", 3000));
        // The strip's text must be "Yayın yok" before the tap, because the test expects the tap to
        // send ready again only in that state.
        serit.GetComponent<Button>().onClick.Invoke();
        // Rose → Pit (Ayarlar.json), gücü sunucudan 2; eylem Ece'nin adıyla.
        Assert.True(Bekle(() => GameObject.Find("Etiket_Ece"), 6000));
        Assert.Equal(2f, guc);
        // Two ready messages, one from each path above.
        Assert.Equal(2, hazirSayisi);
        // 4001: kod yeniden doğrulanır; reddedilince neden kod panelinde, kit yeniden demoda.
        Assert.True(Bekle(() => kodSorusu == 1 && kit.SonDurum.Metin == "DEMO", 6000));
        Assert.Equal("Kodun süresi doldu", GameObject.Find("Neden").GetComponent<Text>().text);
        Assert.True(kit.CevrimdisiDemo);
        // The rejected re-check must not open a second socket.
        Assert.Equal(1, soketSayisi);
    }

    [Fact]
    public void ReddedilenKodDemoyaDuserSurumVeAvatarGelir()
    {
        using var h = Sunucu();
        // A saved code under kk_kod_spa makes start-up check it with the server, which turns it
        // down.
        PlayerPrefs.SetString("kk_kod_spa", "ESKI");
        Baslat(taban);
        var kit = KKBaglanti.Ornek;
        Assert.True(Bekle(() => kit.CevrimdisiDemo, 3000));
        Assert.Equal("Kodun süresi doldu", GameObject.Find("Neden").GetComponent<Text>().text);
        Assert.Equal("DEMO", kit.SonDurum.Metin);

        // The server reports 999.0, and the test expects the version notice object to appear.
        Assert.True(Bekle(() => GameObject.Find("Surum"), 3000));
        string acilan = null;
        // The handler captures the logged URL; Substring(21) removes the 21-character prefix
        // "Application.OpenURL: ".
        Application.logMessageReceived += (m, y, t) => { if (m.StartsWith("Application.OpenURL: ")) acilan = m.Substring(21); };
        GameObject.Find("Dugme_İndir").GetComponent<Button>().onClick.Invoke();
        // The download link is built from the kit's base address plus /indir/spa.
        Assert.Equal(taban + "/indir/spa", acilan);

        Texture2D ilk = null, ikinci = null;
        // The avatar host is not this server, yet the 2×3 PNG comes back, so the image is fetched
        // through the server's /resim path.
        var kisi = new KKKisi { Ad = "Ece", Avatar = "http://resim.yok/ece.png" };
        kit.Avatar(kisi, t => ilk = t);
        Assert.True(Bekle(() => ilk, 3000));
        Assert.Equal(3, ilk.height);
        kit.Avatar(kisi, t => ikinci = t);
        Assert.Same(ilk, ikinci);
        // The second call gives the same texture object and makes no second request.
        Assert.Equal(1, resimSorusu);
    }

    [Fact]
    public void UrlParamSayfaAdresindenOkur()
    {
        try
        {
            // The page address is taken from SPA_URL; %C5%9F and + show that decoding is tested.
            Environment.SetEnvironmentVariable("SPA_URL", "http://oyun.yerel/spa/?oyun=spa&ad=Ay%C5%9Fe+Nur&=x&ad=ikinci&bos=");
            Assert.Equal("Ayşe Nur", KKBaglanti.UrlParam("ad"));   // ilk eşleşen; '+' boşluk, sonra çözülür
            Assert.Null(KKBaglanti.UrlParam(""));                  // adı boş parametre atlanır
            Assert.Equal("", KKBaglanti.UrlParam("bos"));
            Assert.Null(KKBaglanti.UrlParam("yok"));
            Environment.SetEnvironmentVariable("SPA_URL", null);
            // With the variable unset, even a name that was present before gives null.
            Assert.Null(KKBaglanti.UrlParam("oyun"));
        }
        finally { Environment.SetEnvironmentVariable("SPA_URL", null); }
    }

    [Fact]
    public void AgHatasindaKayitliKodBeklenirDemoyaGecilmez()
    {
        PlayerPrefs.SetString("kk_kod_spa", "ABC");
        // Without a base address there is no reachable server.
        Baslat();   // sunucu yok
        var kit = KKBaglanti.Ornek;
        Assert.True(Bekle(() => kit.SonDurum != null, 3000));
        Assert.Equal("koptu", kit.SonDurum.Durum);
        // The wait returns early if demo starts; otherwise it runs its full limit before the check
        // that demo did not start.
        Bekle(() => kit.CevrimdisiDemo, 120);
        Assert.False(kit.CevrimdisiDemo);
        // While waiting on a saved code after a network error, the code panel is not shown.
        Assert.Null(GameObject.Find("Kod_Paneli"));
    }

    [Fact]
    public void OtomatikKosuWinIleBiterGoruntuleriYazar()
    {
        // A unique folder per run keeps outputs and PlayerPrefs.json from mixing between runs.
        string klasor = Path.Combine(Path.GetTempPath(), "spa_oto_" + Guid.NewGuid().ToString("N"));
        var bilgi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        // The assembly of Ornek.Sahne is run as the program with the automatic-run, duration and
        // no-gift options.
        foreach (var a in new[] { typeof(Ornek.Sahne).Assembly.Location, "-otomatik", klasor, "-sure", "5", "-hediyesiz" })
            bilgi.ArgumentList.Add(a);
        // SPA_VERI points the child at this folder, where the PlayerPrefs.json written below sits.
        bilgi.Environment["SPA_VERI"] = klasor;
        // Kayıtlı kod, sunucu yok: kit ağ hatasında bekler, demonun rastgele hediyeleri WIN'i geciktirmez.
        Directory.CreateDirectory(klasor);
        File.WriteAllText(Path.Combine(klasor, "PlayerPrefs.json"), "{\"string\":{\"kk_kod_spa\":\"ABC\"}}");
        using var p = Process.Start(bilgi);
        // All of stdout is read before waiting, so a full pipe cannot block the child while the
        // parent waits on it.
        string cikti = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(300_000));
        Assert.Equal(0, p.ExitCode);
        // The log line must contain a bracketed number of digits, dots or commas followed by WIN.
        Assert.Matches(@"KK otomatik \[[\d.,]+\] WIN · ", cikti);
        foreach (var ad in new[] { "00_menu", "01_baslangic", "02_cubuk", "40_win", "41_yeni_musteri", "42_yeni_tur" })
            Assert.Equal(0x89, File.ReadAllBytes(Path.Combine(klasor, ad + ".png"))[0]);
    }
}
