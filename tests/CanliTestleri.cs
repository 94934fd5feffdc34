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
    readonly string taban = "http://127.0.0.1:" + BosKapi();

    static void Gonder(WebSocket w, string m) => w.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(m.Replace('\'', '"'))),
        WebSocketMessageType.Text, true, CancellationToken.None).Wait();

    // Yalnız "ABC" kodunu geçerli sayan sunucu; ilk sokette iki "hazır"dan sonra ayar ve hediye yollar, 4001 ile kapatır.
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
                var q = c.Request.QueryString;
                string yol = c.Request.Url.AbsolutePath, yanit = "{}";
                byte[] govde = null;
                if (yol == "/kod") { kodSorusu++; yanit = q["kod"] == "ABC" ? "{'gecerli':true}" : "{'gecerli':false,'neden':'Kodun süresi doldu'}"; }
                else if (yol == "/demo") yanit = "{'kod':null}";
                else if (yol == "/surum") yanit = "{'ok':true,'surum':'999.0'}";
                else if (yol == "/resim") { resimSorusu++; govde = new Texture2D(2, 3).EncodeToPNG(); }
                else if (yol == "/canli") { _ = Task.Run(() => Soket(c)); continue; }
                govde ??= Encoding.UTF8.GetBytes(yanit.Replace('\'', '"'));
                await c.Response.OutputStream.WriteAsync(govde, 0, govde.Length);
                c.Response.Close();
            }
        });
        return h;
    }

    async Task Soket(HttpListenerContext c)
    {
        var w = (await c.AcceptWebSocketAsync(null)).WebSocket;
        if (++soketSayisi > 1) return;
        Gonder(w, "{'tip':'durum','metin':'Yayın yok','ok':false,'durum':'yayinYok'}");
        var t = new byte[256];
        while ((await w.ReceiveAsync(new ArraySegment<byte>(t), CancellationToken.None)).Count > 0 && ++hazirSayisi < 2) { }
        Gonder(w, "{'tip':'ayar','ayar':{'guc':{'Pit':2}}}");
        Gonder(w, "{'tip':'olay','tur':'gift','kisi':{'id':'ece','ad':'Ece','avatar':''},'adet':1,'hediyeAd':'Rose'}");
        await Task.Delay(1500);
        await w.CloseOutputAsync((WebSocketCloseStatus)4001, "kod yenilenmeli", CancellationToken.None);
    }

    [Fact]
    public void KayitliKodlaCanliOlaylarSunucununAyariylaEylemeGider()
    {
        using var h = Sunucu();
        PlayerPrefs.SetString("kk_kod_spa", "ABC");
        var o = Baslat(taban);
        var kit = KKBaglanti.Ornek;
        Assert.True(Bekle(() => kit.Kod == "ABC" && soketSayisi == 1, 3000));
        Assert.False(kit.CevrimdisiDemo);
        Arayuz.Ornek.TestHazir();
        // Durum şeridi: yayın yokken dokunmak hazır olduğunu yeniden bildirir.
        Assert.True(Bekle(() => GameObject.Find("Durum_Seridi"), 3000));
        var serit = GameObject.Find("Durum_Seridi");
        Assert.Equal("Yayın yok", serit.GetComponentInChildren<Text>().text);
        serit.GetComponent<Button>().onClick.Invoke();
        // Rose → Pit (Ayarlar.json), sunucunun gücü 2: 6 nokta.
        Assert.True(Bekle(() => o.Noktalar.Aktif == Oyun.NOKTA_SAYISI[1] - 6, 6000));
        Assert.Equal(2, hazirSayisi);
        // 4001: kod yeniden doğrulanır, yeniden bağlanılır.
        Assert.True(Bekle(() => kodSorusu == 2 && soketSayisi == 2, 6000));
    }

    [Fact]
    public void ReddedilenKodDemoyaDuserSurumVeAvatarGelir()
    {
        using var h = Sunucu();
        PlayerPrefs.SetString("kk_kod_spa", "ESKI");
        Baslat(taban);
        var kit = KKBaglanti.Ornek;
        Assert.True(Bekle(() => kit.CevrimdisiDemo, 3000));
        Assert.Equal("Kodun süresi doldu", GameObject.Find("Neden").GetComponent<Text>().text);
        Assert.Equal("DEMO", kit.SonDurum.Metin);

        Assert.True(Bekle(() => GameObject.Find("Surum"), 3000));
        string acilan = null;
        Application.logMessageReceived += (m, y, t) => { if (m.StartsWith("Application.OpenURL: ")) acilan = m.Substring(21); };
        GameObject.Find("Dugme_İndir").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(taban + "/indir/spa", acilan);

        Texture2D ilk = null, ikinci = null;
        var kisi = new KKKisi { Ad = "Ece", Avatar = "http://resim.yok/ece.png" };
        kit.Avatar(kisi, t => ilk = t);
        Assert.True(Bekle(() => ilk, 3000));
        Assert.Equal(3, ilk.height);
        kit.Avatar(kisi, t => ikinci = t);
        Assert.Same(ilk, ikinci);
        Assert.Equal(1, resimSorusu);
        Assert.Null(KKBaglanti.UrlParam("oyun"));
    }

    [Fact]
    public void AgHatasindaKayitliKodBeklenirDemoyaGecilmez()
    {
        PlayerPrefs.SetString("kk_kod_spa", "ABC");
        Baslat();   // sunucu yok
        var kit = KKBaglanti.Ornek;
        Assert.True(Bekle(() => kit.SonDurum != null, 3000));
        Assert.Equal("koptu", kit.SonDurum.Durum);
        Bekle(() => kit.CevrimdisiDemo, 120);
        Assert.False(kit.CevrimdisiDemo);
        Assert.Null(GameObject.Find("Kod_Paneli"));
    }

    [Fact]
    public void OtomatikKosuWinIleBiterGoruntuleriYazar()
    {
        string klasor = Path.Combine(Path.GetTempPath(), "spa_oto_" + Guid.NewGuid().ToString("N"));
        var bilgi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (var a in new[] { typeof(Ornek.Sahne).Assembly.Location, "-otomatik", klasor, "-sure", "5", "-hediyesiz" })
            bilgi.ArgumentList.Add(a);
        bilgi.Environment["SPA_VERI"] = klasor;
        using var p = Process.Start(bilgi);
        string cikti = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(300_000));
        Assert.Equal(0, p.ExitCode);
        Assert.Matches(@"KK otomatik \[[\d.,]+\] WIN · ", cikti);
        foreach (var ad in new[] { "00_menu", "01_baslangic", "02_cubuk", "40_win", "41_yeni_musteri", "42_yeni_tur" })
            Assert.Equal(0x89, File.ReadAllBytes(Path.Combine(klasor, ad + ".png"))[0]);
    }
}
