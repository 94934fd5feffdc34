/*
 * Runs one scripted session when -otomatik is on the command line. Start reads the options,
 * creates the output folder and starts Akis. Akis waits for Noktalar to become ready, sends chat,
 * like, follow and then each gift through Arayuz.Ornek test hooks, screenshotting as it goes, and
 * waits for Win before quitting. Meanwhile Sik moves a virtual cursor through Alet.Sanal, WinCek
 * captures the win screen and sets winCekildi, which Akis waits on, and Video can optionally dump
 * frames. The sikmaAcik and kapakKaresi flags coordinate these coroutines.
 */
using System;
using System.IO;
using System.Collections;
using System.Globalization;
using UnityEngine;
using ObneRex;

namespace Spa
{
    /// <summary>
    /// -otomatik ile tüm akış bir kez koşar:
    /// menü → başlangıç → olayların her biri (çubuğun menzile girmesi beklenip tıklanır) → patlama → Win ekranı.
    /// Görüntüler persistentDataPath/otomatik klasörüne (ya da -otomatik ardından verilen klasöre) yazılır, bitince çıkılır.
    /// </summary>
    public class OtoTest : MonoBehaviour
    {
        public static bool Etkin { get; private set; }
        /// <summary>
        /// This checks only that the switch is present, whereas Etkin becomes true only once Start
        /// has run.
        /// </summary>
        public static bool Istendi => Array.IndexOf(Environment.GetCommandLineArgs(), "-otomatik") >= 0;

        /// <summary>
        /// Arg returns the token after the switch unless it is missing or starts with "-". With
        /// "-otomatik -sure 60", -otomatik falls back to the default folder and -sure yields "60".
        /// </summary>
        static string Arg(string ad, string varsayilan)
        {
            var a = Environment.GetCommandLineArgs();
            var i = Array.IndexOf(a, ad);
            return i >= 0 && i + 1 < a.Length && !a[i + 1].StartsWith("-") ? a[i + 1] : varsayilan;
        }

        static bool Var(string ad) => Array.IndexOf(Environment.GetCommandLineArgs(), ad) >= 0;

        string klasor;

        void Start()
        {
            Etkin = true;
            klasor = Arg("-otomatik", Path.Combine(Application.persistentDataPath, "otomatik"));
            // The value is parsed with the invariant culture so "90.5" works under any locale, and
            // a value that cannot be parsed falls back to 120 s.
            if (!float.TryParse(Arg("-sure", "120"), NumberStyles.Float, CultureInfo.InvariantCulture, out sure)) sure = 120f;
            Directory.CreateDirectory(klasor);
            StartCoroutine(Akis());
        }

        IEnumerator Video(float saniye)
        {
            var kl = Path.Combine(klasor, "video");
            Directory.CreateDirectory(kl);
            // A fixed capture rate advances game time by 1/30 s per rendered frame, so n = saniye
            // × 30 frames, for example 10 s → 300 files that play back in real time.
            Time.captureFramerate = 30;
            var n = Mathf.RoundToInt(saniye * 30);
            for (var i = 0; i < n; i++)
            {
                yield return new WaitForEndOfFrame();
                // Decrementing i keeps the file numbering gap-free and still saves exactly n
                // frames.
                if (kapakKaresi) { i--; continue; } // arayüzsüz çekim karesi videoya girmez
                var t = ScreenCapture.CaptureScreenshotAsTexture();
                File.WriteAllBytes(Path.Combine(kl, $"v_{i:0000}.jpg"), t.EncodeToJPG(93));
                Destroy(t);
            }
            Time.captureFramerate = 0;
            Debug.Log("KK otomatik: video bitti " + n + " kare");
        }

        bool kapakKaresi;
        IEnumerator Arayuzsuz(string ad, int buyut)
        {
            // Waiting one frame lets the CaptureScreenshot issued by Cek in this frame finish
            // while the UI is still visible.
            yield return null;
            // Etkin tuvalleri kapatıp yalnız sahneyi çek
            var tuvaller = FindObjectsByType<Canvas>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            foreach (var c in tuvaller) c.enabled = false;
            // Setting this flag makes Video skip the UI-less frame.
            kapakKaresi = true;
            yield return new WaitForEndOfFrame();
            var t = ScreenCapture.CaptureScreenshotAsTexture(buyut);
            File.WriteAllBytes(Path.Combine(klasor, "K_" + ad + ".png"), t.EncodeToPNG());
            Destroy(t);
            // The null check skips canvases that were destroyed during the wait.
            foreach (var c in tuvaller) if (c) c.enabled = true;
            // The flag stays set until the next frame, so a Video wait ending in the capture frame
            // still sees it.
            yield return null;
            kapakKaresi = false;
        }

        bool winCekildi;

        void Cek(string ad)
        {
            var yol = Path.Combine(klasor, ad + ".png");
            // If parsing fails the value is 0, which Clamp raises to 1; for example, -buyut 8
            // becomes 4.
            int.TryParse(Arg("-buyut", "1"), out var buyut);
            ScreenCapture.CaptureScreenshot(yol, Mathf.Clamp(buyut, 1, 4));
            // -kapak ile arayüzsüz görüntü ayrıca çekilir
            if (Var("-kapak")) StartCoroutine(Arayuzsuz(ad, Mathf.Clamp(buyut, 1, 4)));
            Debug.Log("KK otomatik: görüntü " + yol);
        }

        float sure = 120f;
        bool sikmaAcik = true; // kapalıyken sanal imleç sıkmaz
        /// <summary>
        /// Counts Patladi events whose item is the one Alet is currently targeting.
        /// </summary>
        int patlayan;

        void Log(string s)
        {
            var o = Oyun.Ornek;
            // -1 is logged when Oyun.Ornek or its Noktalar is missing.
            Debug.Log($"KK otomatik [{Time.time:0.0}] {s} · sayaç {(o ? o.Sayac : -1L)} · nokta {(o && o.Noktalar ? o.Noktalar.Aktif : -1)} · çubukla {patlayan} · WIN {(o ? o.Win : -1)} · fps {Olcum.SonFps:0.0}");
        }

        /// <summary>
        /// Each gift is worth Jeton 1, and Id is the lower-cased name, so "Emre_34" becomes
        /// "emre_34".
        /// </summary>
        static KKOlay Hediye(string ad, string kisi, int adet = 1) => new KKOlay
        { Tur = "gift", HediyeAd = ad, Adet = adet, Jeton = 1, Kisi = new KKKisi { Id = kisi.ToLowerInvariant(), Ad = kisi, Avatar = "" } };

        IEnumerator Akis()
        {
            var o = Oyun.Ornek;
            yield return new WaitForSeconds(2f);
            Cek("00_menu");
            yield return new WaitForSeconds(0.5f);
            Arayuz.Ornek.TestHazir();
            var t0 = Time.time;
            while ((!o.Noktalar || !o.Noktalar.Hazir) && Time.time - t0 < 20f) yield return null;
            // Exit code 1 marks a failed run.
            if (!o.Noktalar || !o.Noktalar.Hazir) { Debug.LogError("KK otomatik: noktalar hazır olmadı"); Application.Quit(1); yield break; }
            yield return new WaitForSeconds(2);
            Cek("01_baslangic");
            Log("başladı");
            StartCoroutine(Sik(o));
            StartCoroutine(WinCek(o));
            // Video recording starts only when -video is given a positive number of seconds.
            if (float.TryParse(Arg("-video", "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out var vsure) && vsure > 0) StartCoroutine(Video(vsure));

            // Beğeni/takip: nokta eklenmemeli
            Arayuz.Ornek.TestOlay(new KKOlay { Tur = "chat", Metin = "katıl", Kisi = new KKKisi { Id = "aylin", Ad = "aylin" } });
            // The count is read after the chat event, so only like and follow are measured.
            int once = o.Noktalar.Aktif;
            Arayuz.Ornek.TestOlay(new KKOlay { Tur = "like", Adet = 15, Kisi = new KKKisi { Id = "x", Ad = "x" } });
            Arayuz.Ornek.TestOlay(new KKOlay { Tur = "follow", Kisi = new KKKisi { Id = "y", Ad = "y" } });
            yield return null;
            Debug.Log($"KK otomatik: beğeni/takip sonrası nokta {once} → {o.Noktalar.Aktif} (çubukla değişebilir; eklenmemeli)");
            yield return new WaitForSeconds(3);
            Cek("02_cubuk");

            // Hediyeler: her biri ayrı ayrı
            var sira = new[] {
                "Rose", "Ice Cream Cone", "Finger Heart", "GG", "Perfume", "Doughnut",
                "TikTok", "Hat and Mustache", "Corgi", "Confetti", "Hand Hearts",
                "Game Controller", "Sunglasses", "Bilinmeyen Hediye", // eşleşmeyen hediye
            };
            // The name list is paired by index with sira, and both arrays have 14 entries.
            var kisi = new[] { "zeynep.yt", "Emre_34", "Kaan", "Mert06", "Elif", "Burak", "Ceren", "Selin", "Deniz", "Ece", "Can", "Ayşe", "Oğuz", "Nil" };
            bool hediyesiz = Var("-hediyesiz");
            // -hediyesiz sets the loop bound to 0, which skips every gift.
            for (int i = 0; i < (hediyesiz ? 0 : sira.Length); i++)
            {
                var n0 = o.Noktalar.Aktif;
                Arayuz.Ornek.TestOlay(Hediye(sira[i], kisi[i]));
                Log("eylem " + sira[i]);
                yield return new WaitForSeconds(1.6f);
                // Files are numbered from 10, so i = 1 gives "11_IceCreamCone". Each gift takes 5
                // s in total.
                Cek($"{10 + i:00}_{sira[i].Replace(" ", "")}");
                yield return new WaitForSeconds(3.4f);
                Debug.Log($"KK otomatik: {sira[i]} sonrası nokta {n0} → {o.Noktalar.Aktif}");
            }
            // Win gelene ya da süre dolana dek sıkılır
            float b0 = Time.time, sonLog = Time.time;
            // The loop keeps pressing until Win is set or the -sure limit runs out.
            while (Time.time - b0 < sure && o.Win == 0)
            {
                yield return null;
                if (Time.time - sonLog > 20f) { sonLog = Time.time; Log("sıkılıyor"); }
            }
            // If no Win has arrived yet, a "Lion" gift is sent as a fallback, followed by another
            // 20 s wait.
            if (o.Win == 0) { Arayuz.Ornek.TestOlay(Hediye("Lion", "Defne")); Log("eylem Lion"); }
            var b = Time.time;
            while (o.Win == 0 && Time.time - b < 20f) yield return null;
            if (o.Win > 0)
            {
                while (!winCekildi) yield return null;
                Log("WIN");
                // Win ekranı kapanınca yeni müşteri görüntüsü alınır
                sikmaAcik = false;
                var b2 = Time.time;
                while (o.Bitti && Time.time - b2 < 10f) yield return null;
                yield return new WaitForSeconds(0.9f);
                Cek("41_yeni_musteri");
                sikmaAcik = true;
                yield return new WaitForSeconds(4f);
                Cek("42_yeni_tur");
            }
            else { Cek("40_win_olmadi"); Log("WIN olmadı"); }
            Log("son");
            yield return new WaitForSeconds(0.5f);
            Application.Quit();
        }

        IEnumerator WinCek(Oyun oyun)
        {
            while (oyun.Win == 0) yield return null;
            // The 1.2 s delay gives the win screen time to appear before the shot is taken.
            yield return new WaitForSeconds(1.2f);
            Cek("40_win");
            winCekildi = true;
        }

        IEnumerator Sik(Oyun o)
        {
            var nk = o.Noktalar;
            var kc = o.Alet;
            var kam = o.Kamera;
            // The cursor starts at the horizontal centre and 55 % of the screen height.
            Vector2 imlec = new Vector2(Screen.width * 0.5f, Screen.height * 0.55f);
            Noktalar.Nokta hedef = null;
            nk.Patladi += (d, p) => { if (kc && kc.Hedef == d) patlayan++; };
            while (true)
            {
                var dt = Time.deltaTime;
                // A new target is picked only when there is none or the current one no longer has
                // var set.
                if (hedef == null || !hedef.var)
                {
                    hedef = null;
                    float en = float.MaxValue;
                    foreach (var d in nk.Tum)
                    {
                        // Skips items that are inactive or whose guc is below 0.6.
                        if (!d.var || d.guc < 0.6f) continue;
                        var v = kam.WorldToScreenPoint(nk.Dunya(d));
                        // Keeps only points in front of the camera, inside the width and between
                        // 36 % and 80 % of the height; at a height of 1080 that band is y
                        // 388.8–864.
                        if (v.z <= 0 || v.x < 0 || v.y < Screen.height * 0.36f || v.x > Screen.width || v.y > Screen.height * 0.8f) continue;
                        // Skips items whose normal faces more than about 75.5° (acos 0.25) away
                        // from the camera.
                        if (Vector3.Dot(nk.DunyaN(d), (kam.transform.position - nk.Dunya(d)).normalized) < 0.25f) continue;
                        // Squared distance to the cursor is enough to find the nearest candidate.
                        var u = ((Vector2)v - imlec).sqrMagnitude;
                        if (u < en) { en = u; hedef = d; }
                    }
                }
                bool sik = false;
                if (hedef != null)
                {
                    var hedefEkran = (Vector2)kam.WorldToScreenPoint(nk.Dunya(hedef));
                    // The cursor moves 0.35 screen heights per second, which is 378 px/s at a
                    // height of 1080.
                    imlec = Vector2.MoveTowards(imlec, hedefEkran, Screen.height * 0.35f * dt);
                    // The cursor presses only within 0.004 screen heights of the target (4.32 px
                    // at 1080), and not during YeniTur or PlandaMi.
                    sik = sikmaAcik && (imlec - hedefEkran).magnitude < Screen.height * 0.004f && !o.YeniTur && !o.PlandaMi;
                }
                // Sanal is called every frame, and with no target it gets a release.
                kc.Sanal(imlec, sik);
                yield return null;
            }
        }
    }
}
