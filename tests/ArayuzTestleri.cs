/*
 * Tests the menu, the ready button, event delivery and the code panel in the scene that
 * SahneTesti's Baslat starts, pressing buttons by calling their onClick listeners. The menu test
 * checks that choices survive Oynatici.Sifirla and a second Baslat, and that a choice made during
 * play only shows up once the next customer starts. The event tests check that KKOlay objects
 * reach an action and that the action shows an "Etiket_" object named after the sender. The code
 * panel test runs its own HttpListener that turns down every code, then checks the shown reason
 * and the sent query.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObneRex;
using Spa;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Arayüz: menü, hazırım, olaylar ve kod paneli; yer tutucu sahneyle (ornek/Sahne.cs).
public class ArayuzTestleri : SahneTesti
{
    /// <summary>
    /// The click skips pointer and raycast handling: only the listeners registered on onClick run.
    /// </summary>
    static void Tikla(string ad) => GameObject.Find(ad).GetComponent<Button>().onClick.Invoke();

    [Fact]
    public void MenuSecimiKaydedilirSonrakiMusteriKullanir()
    {
        var o = Baslat();
        // The starting count is capped 40 below the total number of points. For example, with 300
        // points and NOKTA_SAYISI[1] at 500, Baslangic would be min(500, 260) = 260.
        int sinir = o.Noktalar.Tum.Count - 40;
        Assert.Equal(Mathf.Min(Oyun.NOKTA_SAYISI[1], sinir), o.Noktalar.Baslangic);
        // Menu buttons are named "Dugme_" plus their point count, so the name depends on the
        // values in Oyun.NOKTA_SAYISI.
        Tikla("Dugme_" + Oyun.NOKTA_SAYISI[0]);
        // Setting value calls onValueChanged only if the clamped value differs from the current
        // one, and the test expects that call to reach Muzik.Ornek.Duzey.
        GameObject.Find("Muzik").GetComponent<Slider>().value = 0.8f;
        Assert.Equal(0.8f, Muzik.Ornek.Duzey);

        // Kayıt dosyadan okunur: sonraki açılış seçilenlerle başlar.
        Oynatici.Sifirla();
        // o now points at the second scene, so every later assertion checks the reopened game and
        // not the first one.
        o = Baslat();
        Assert.Equal(Mathf.Min(Oyun.NOKTA_SAYISI[0], sinir), o.Noktalar.Baslangic);
        Assert.Equal(0.8f, Muzik.Ornek.Duzey);

        // Oyundaki müşteri bitince (Win) yenisi yeni seçimle gelir.
        Tikla("Dugme_" + Oyun.NOKTA_SAYISI[2]);
        o.Noktalar.HepsiniSondur();
        // Both conditions must hold together: the win is counted and a new round has begun.
        Assert.True(Bekle(() => o.Win == 1 && o.YeniTur, 600));
        // Expecting index 2 shows that the choice made during play becomes the new customer's
        // starting count.
        Assert.Equal(Mathf.Min(Oyun.NOKTA_SAYISI[2], sinir), o.Noktalar.Baslangic);
    }

    [Fact]
    public void HazirimCevrimdisiDemoOlaylariniEylemeUlastirir()
    {
        var o = Baslat();
        var kit = KKBaglanti.Ornek;
        KKOlay son = null;
        // Only events that resolved to an action are kept, so the demo's events without an action
        // do not set son.
        kit.Olay += e => { if (e.Aksiyon != null) son = e; };
        Assert.True(Bekle(() => kit.CevrimdisiDemo, 3000));
        // The condition never becomes true, so this always waits out the full limit and acts as a
        // plain pause in which early demo events could arrive.
        Bekle(() => false, 300);
        Assert.Null(son);   // hazır olmadan olay gelmez

        Tikla("Dugme_HAZIRIM");
        // Pressing HAZIRIM must remove the menu object entirely, not just hide it.
        Assert.Null(GameObject.Find("Menu"));
        Assert.True(kit.YayinaHazir);
        // Eylem, gönderenin adlı etiketini açar.
        Assert.True(Bekle(() => son != null && GameObject.Find("Etiket_" + son.Kisi.Ad), 7200));
        // The action must be a key of HediyeEylem.EYLEM, so the demo only sends actions the game
        // knows.
        Assert.True(HediyeEylem.EYLEM.ContainsKey(son.Aksiyon));
    }

    [Fact]
    public void HediyeOlayiEylemineUlasir()
    {
        var o = Baslat();
        // The count is taken before the event so the later check measures only what this gift
        // popped.
        int n0 = o.Noktalar.Aktif;
        // Ayarlar.json: Rose → Pit; 2 adet 6 nokta patlatır.
        Arayuz.Ornek.TestOlay(new KKOlay { Tur = "gift", HediyeAd = "Rose", Adet = 2, Kisi = new KKKisi { Id = "defne", Ad = "Defne", Avatar = "" } });
        // One frame is enough for the sender's label to appear.
        Oynatici.Kare();
        Assert.NotNull(GameObject.Find("Etiket_Defne"));
        for (int i = 0; i < 240; i++) Oynatici.Kare();
        // Exactly six fewer, so nothing else may pop points during these frames and the action
        // must not pop too many.
        Assert.Equal(n0 - 6, o.Noktalar.Aktif);
    }

    [Fact]
    public void YanlisKodPanelindeRetNedeniGorunur()
    {
        const string RET = "Kod geçersiz ya da süresi dolmuş";
        // Written by the listener task and read by the test after the reason shows up.
        string sorgu = null;
        // Kitin yerel deneme adresinde testin kendi sunucusu: kodu reddeder, demo kodu vermez.
        string taban = "http://127.0.0.1:" + BosKapi();
        using var h = new HttpListener();
        h.Prefixes.Add(taban + "/");
        h.Start();
        // Requests are handled one after another; paths other than /kod get an empty JSON object.
        Task.Run(async () =>
        {
            while (h.IsListening)
            {
                var c = await h.GetContextAsync();
                bool kod = c.Request.Url.AbsolutePath == "/kod";
                if (kod) sorgu = c.Request.Url.Query;
                var b = Encoding.UTF8.GetBytes(kod ? "{\"gecerli\":false,\"neden\":\"" + RET + "\"}" : "{}");
                await c.Response.OutputStream.WriteAsync(b, 0, b.Length);
                c.Response.Close();
            }
        });

        Baslat(taban);
        // With no saved code, the panel must already be showing right after start.
        Assert.NotNull(GameObject.Find("Kod_Paneli"));   // kayıtlı kod yok: kod istenir
        var alan = GameObject.Find("Kod").GetComponent<InputField>();
        // Focus is set and one frame is run so that the game can see the field has focus before
        // the assertion.
        alan.ActivateInputField();
        Oynatici.Kare();
        Assert.True(Komedon.GirisKapali);   // alan yazı alırken alet girdi almaz
        alan.text = "yanlis 123";
        Tikla("Dugme_Uygula");
        var neden = GameObject.Find("Neden").GetComponent<Text>();
        Assert.True(Bekle(() => neden.text == RET, 3000));
        // Traces the normalization: "yanlis 123" loses its space and is uppercased to YANLIS123,
        // and the & shows that more parameters follow kod.
        Assert.StartsWith("?kod=YANLIS123&", sorgu);
        // A rejected code leaves the panel open so another code can be entered.
        Assert.NotNull(GameObject.Find("Kod_Paneli"));
    }
}
