/*
 * Builds the whole uGUI screen in code when `Kur` is called, then keeps it in step each frame.
 * `Kur` must run before the first `Update`, which reads `kodPanel` and `oyun`. `Update` polls the
 * game counter, win count and gift bar ratios, and fades the banner. `LateUpdate` moves floating
 * texts and name labels to their screen positions after the camera has moved. Kit events open the
 * code panel, colour the status strip, show the version notice, and forward gift actions to
 * `HediyeEylem`. The static `Ornek` points to the instance that last ran `Kur`.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using ObneRex;

namespace Spa
{
    /// <summary>
    /// Arayüz: kodla kurulan uGUI tuvali. Başta menü; oyunda sayaç, Win, afiş, uçan yazılar,
    /// buhar/kalkan çubukları ve gönderen etiketleri; kitten gelen kod paneli, durum şeridi ve sürüm uyarısı.
    /// </summary>
    public class Arayuz : MonoBehaviour
    {
        /// <summary>
        /// Set in `Kur`. Cleared in `OnDestroy` only if it still points to this instance.
        /// </summary>
        public static Arayuz Ornek;
        // Türkçe sayı biçimi: 1234 → "1.234"
        public static readonly NumberFormatInfo TR = new NumberFormatInfo { NumberGroupSeparator = ".", NumberDecimalSeparator = "," };

        static readonly Color KOYU = new Color(0f, 0f, 0f, 0.72f);
        static readonly Color DUGME = new Color(0.16f, 0.55f, 0.62f, 1f);
        static readonly Color SECILI = new Color(0.95f, 0.62f, 0.18f, 1f);
        static readonly Color ALTIN = new Color(1f, 0.84f, 0.3f, 1f);
        static readonly Color KIRMIZI = new Color(1f, 0.35f, 0.3f, 1f);

        /// <summary>Gönderenin adını (ve resmini) bir sahne nesnesinin üstünde gösteren etiket.</summary>
        public class Etiket
        {
            /// <summary>
            /// `yukari` is the world height above `hedef`. `kalan` is the life left before fading
            /// starts. `solma` is the fade time left and `solmaSure` the total fade time; a
            /// `solmaSure` of 0 means the label is not fading.
            /// </summary>
            public Transform hedef;
            internal RectTransform kutu;
            internal CanvasGroup grup;
            internal float yukari, kalan, solma, solmaSure;

            /// <summary>Etiket saniye içinde solup gider; solmaya başlamış etiketi uzatmaz.</summary>
            public void Birak(float saniye)
            {
                if (solmaSure > 0) return;
                // The 0.05 floor keeps `solmaSure` above zero. Zero would mean "not fading", and
                // `solmaSure` is also a divisor in `LateUpdate`.
                solmaSure = solma = Mathf.Max(0.05f, saniye);
            }
        }

        /// <summary>
        /// `p` is the world point the text follows, and `t` is its age in seconds.
        /// </summary>
        class Ucus { public RectTransform kutu; public Text yazi; public Vector3 p; public float t; }

        Oyun oyun;
        KKBaglanti kit;
        Font font;
        RectTransform tuval, etiketAlani, ucusAlani;
        Text sayac, win, afisBaslik, afisAlt, seritYazi, kodNeden, surumYazi;
        CanvasGroup afis;
        float afisSure, afisKalan;
        RectTransform buharDolgu, kalkanDolgu;
        GameObject menu, kodPanel, serit, surum;
        Image seritZemin;
        InputField kodGiris;
        readonly Image[] noktaDugme = new Image[3];
        readonly List<Etiket> etiketler = new List<Etiket>();
        readonly List<Ucus> ucuslar = new List<Ucus>();
        /// <summary>
        /// These start values make the first `Update` write the text, unless the game value itself
        /// is already −1.
        /// </summary>
        long sonSayac = -1;
        int sonWin = -1;
        string surumAdres;

        public void Kur(Oyun o)
        {
            Ornek = this;
            oyun = o;
            // Uses Unity's built-in runtime font for every `Text` created here.
            font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

            // Tıklamalar için sahnede bir EventSystem gerekir.
            if (!FindFirstObjectByType<EventSystem>())
                new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));

            var go = new GameObject("Arayuz_Tuval", typeof(RectTransform));
            go.transform.SetParent(transform, false);
            var c = go.AddComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = 10;
            var olcek = go.AddComponent<CanvasScaler>();
            // Sizes are given for 1080×1920. With a match of 0.5 the canvas scales by a blend of
            // the width and height ratios.
            olcek.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            olcek.referenceResolution = new Vector2(1080, 1920);
            olcek.matchWidthOrHeight = 0.5f;
            go.AddComponent<GraphicRaycaster>();
            tuval = go.GetComponent<RectTransform>();

            // Sonra kurulan üstte çizilir: oyun katmanı, şerit, menü, kod paneli.
            etiketAlani = Tam("Etiketler", tuval);
            ucusAlani = Tam("Ucan_Yazilar", tuval);
            // Top-centre anchor; the negative y offsets below stack items down from the top edge.
            var ust = new Vector2(0.5f, 1f);
            sayac = Yazi(tuval, "Sayac", ust, new Vector2(0, -130), new Vector2(1000, 150), 110);
            sayac.fontStyle = FontStyle.Bold;
            win = Yazi(tuval, "Win", ust, new Vector2(0, -235), new Vector2(600, 70), 52);
            win.color = ALTIN;
            // Both bars start hidden. `Oran` shows a bar only while its ratio is above 0.
            buharDolgu = Cubuk(HediyeEylem.EylemAdi("Buhar"), new Vector2(0, -310), new Color(0.85f, 0.9f, 1f));
            kalkanDolgu = Cubuk(HediyeEylem.EylemAdi("BuzKalkan"), new Vector2(0, -380), new Color(0.55f, 0.85f, 1f));

            // The banner is anchored at 64% of screen height and stays inactive until `AfisGoster`
            // runs.
            var a = Yeni("Afis", tuval, new Vector2(0.5f, 0.64f), Vector2.zero, new Vector2(1080, 360));
            a.gameObject.AddComponent<Image>().color = KOYU;
            afis = a.gameObject.AddComponent<CanvasGroup>();
            afisBaslik = Yazi(a, "Baslik", new Vector2(0.5f, 0.62f), Vector2.zero, new Vector2(1040, 180), 140);
            afisBaslik.fontStyle = FontStyle.Bold;
            afisAlt = Yazi(a, "Alt", new Vector2(0.5f, 0.22f), Vector2.zero, new Vector2(1040, 80), 56);
            a.gameObject.SetActive(false);

            // Durum şeridi: dokununca kit yayına hazır olduğunu yeniden bildirir.
            var s = Yeni("Durum_Seridi", tuval, new Vector2(0.5f, 0f), new Vector2(0, 40), new Vector2(1080, 80));
            seritZemin = s.gameObject.AddComponent<Image>();
            var sb = s.gameObject.AddComponent<Button>();
            sb.targetGraphic = seritZemin;
            // The kit is checked at click time, so the strip keeps working if the kit is missing
            // or destroyed.
            sb.onClick.AddListener(() => { if (kit) kit.DurumSeridineDokunuldu(); });
            seritYazi = Yazi(Tam("Yazi", s), "", 40);
            serit = s.gameObject;
            serit.SetActive(false);

            var u = Yeni("Surum", tuval, ust, new Vector2(0, -470), new Vector2(1000, 110));
            u.gameObject.AddComponent<Image>().color = KOYU;
            surumYazi = Yazi(u, "Yazi", new Vector2(0.35f, 0.5f), Vector2.zero, new Vector2(640, 100), 38);
            // `surumAdres` is read when the button is clicked; `SurumVar` sets it before showing
            // the panel.
            Dugme(u, "İndir", new Vector2(0.84f, 0.5f), Vector2.zero, new Vector2(260, 84), () => Application.OpenURL(surumAdres));
            surum = u.gameObject;
            surum.SetActive(false);

            MenuKur();
            KodPaneliKur();

            oyun.Afis += AfisGoster;
            oyun.Ucan += UcanEkle;
            kit = KKBaglanti.Ornek;
            if (kit)
            {
                // Kit ilk karelerinde kod isteyebilir: abonelik Start'tan önce, burada.
                kit.Olay += OlayGeldi;
                kit.KodGerekli += KodIstendi;
                kit.DurumDegisti += DurumGoster;
                // Replays the last status the kit already had, which was raised before this
                // subscription existed.
                if (kit.SonDurum != null) DurumGoster(kit.SonDurum);
                kit.SurumDenetle(SurumVar);
            }
        }

        void OnDestroy()
        {
            if (Ornek == this) Ornek = null;
            // Reset so that closing while the code field has focus does not leave the tool
            // blocked.
            Komedon.GirisKapali = false;
            if (!kit) return;
            kit.Olay -= OlayGeldi;
            kit.KodGerekli -= KodIstendi;
            kit.DurumDegisti -= DurumGoster;
        }

        // ---------- kurulum yardımcıları ----------
        static RectTransform Yeni(string ad, Transform ata, Vector2 capa, Vector2 yer, Vector2 boy)
        {
            var rt = new GameObject(ad, typeof(RectTransform)).GetComponent<RectTransform>();
            rt.SetParent(ata, false);
            rt.anchorMin = rt.anchorMax = capa;
            rt.anchoredPosition = yer;
            rt.sizeDelta = boy;
            return rt;
        }
        // Atanın tamamını kaplar.
        static RectTransform Tam(string ad, Transform ata)
        {
            // Anchors 0..1 with a zero size and offset make the rect fill its parent exactly.
            var rt = Yeni(ad, ata, Vector2.zero, Vector2.zero, Vector2.zero);
            rt.anchorMax = Vector2.one;
            return rt;
        }
        /// <summary>
        /// Puts the `Text` on the given rect itself, centred and white.
        /// </summary>
        Text Yazi(RectTransform rt, string metin, int punto)
        {
            var y = rt.gameObject.AddComponent<Text>();
            y.font = font; y.fontSize = punto; y.alignment = TextAnchor.MiddleCenter; y.color = Color.white;
            y.text = metin;
            return y;
        }
        Text Yazi(Transform ata, string ad, Vector2 capa, Vector2 yer, Vector2 boy, int punto)
            => Yazi(Yeni(ad, ata, capa, yer, boy), "", punto);
        /// <summary>
        /// Returns the background `Image` so callers can recolour it, as `NoktaBoya` does.
        /// </summary>
        Image Dugme(Transform ata, string metin, Vector2 capa, Vector2 yer, Vector2 boy, UnityAction tik)
        {
            var rt = Yeni("Dugme_" + metin, ata, capa, yer, boy);
            var zemin = rt.gameObject.AddComponent<Image>();
            zemin.color = DUGME;
            var b = rt.gameObject.AddComponent<Button>();
            b.targetGraphic = zemin;
            b.onClick.AddListener(tik);
            Yazi(Tam("Yazi", rt), metin, 48);
            return zemin;
        }
        /// <summary>
        /// Returns the fill rect, whose `anchorMax.x` `Oran` later sets. The bar itself starts
        /// hidden.
        /// </summary>
        RectTransform Cubuk(string ad, Vector2 yer, Color renk)
        {
            var k = Yeni("Cubuk_" + ad, tuval, new Vector2(0.5f, 1f), yer, new Vector2(700, 52));
            k.gameObject.AddComponent<Image>().color = KOYU;
            var d = Tam("Dolgu", k);
            d.gameObject.AddComponent<Image>().color = renk;
            Yazi(Tam("Yazi", k), ad, 36).color = Color.black;
            k.gameObject.SetActive(false);
            return d;
        }

        // ---------- menü ----------
        void MenuKur()
        {
            var m = Tam("Menu", tuval);
            m.gameObject.AddComponent<Image>().color = KOYU;
            menu = m.gameObject;
            var orta = new Vector2(0.5f, 0.5f);
            Yazi(m, "Nokta_Baslik", orta, new Vector2(0, 420), new Vector2(1000, 80), 52).text = "Müşteri başına nokta";
            for (int i = 0; i < Oyun.NOKTA_SAYISI.Length; i++)
            {
                // A per-iteration copy is needed because a lambda capturing `i` would see its
                // final value after the loop.
                int secim = i;
                // With three entries, x = (i − 1) × 320 places the buttons at −320, 0 and 320.
                noktaDugme[i] = Dugme(m, Oyun.NOKTA_SAYISI[i].ToString(), orta, new Vector2((i - 1) * 320, 300), new Vector2(280, 120),
                    () => { Oyun.NoktaSecim = secim; NoktaBoya(); });
            }
            NoktaBoya();

            Yazi(m, "Muzik_Baslik", orta, new Vector2(0, 120), new Vector2(1000, 80), 52).text = "Müzik";
            // Elle kurulan kaydırıcı: zemin, dolgu alanı ve tutamaç (sürüklenebilmesi için).
            var k = Yeni("Muzik", m, orta, new Vector2(0, 20), new Vector2(800, 60));
            k.gameObject.AddComponent<Image>().color = new Color(1f, 1f, 1f, 0.25f);
            var dolgu = Tam("Dolgu", Tam("Dolgu_Alani", k));
            dolgu.gameObject.AddComponent<Image>().color = DUGME;
            var tutAlan = Tam("Tutamac_Alani", k);
            // The handle's anchors are left at zero; the `Slider` positions it through
            // `handleRect`.
            var tut = Yeni("Tutamac", tutAlan, Vector2.zero, Vector2.zero, new Vector2(60, 90));
            var tutZemin = tut.gameObject.AddComponent<Image>();
            var sl = k.gameObject.AddComponent<Slider>();
            sl.fillRect = dolgu; sl.handleRect = tut; sl.targetGraphic = tutZemin;
            sl.minValue = 0; sl.maxValue = 1;
            // The value is set before the listener is added, so building the menu does not write
            // the preference back. The fallback 0.35 applies only when no `Muzik` exists and
            // nothing is saved.
            sl.value = Muzik.Ornek ? Muzik.Ornek.Duzey : PlayerPrefs.GetFloat("ys_muzik", 0.35f);
            sl.onValueChanged.AddListener(v =>
            {
                if (Muzik.Ornek) Muzik.Ornek.Duzey = v;
                PlayerPrefs.SetFloat("ys_muzik", v);
                PlayerPrefs.Save();
            });

            Dugme(m, "HAZIRIM", orta, new Vector2(0, -220), new Vector2(560, 150), Hazir);
        }

        void NoktaBoya()
        {
            // The chosen index gets `SECILI` and every other button `DUGME`.
            for (int i = 0; i < noktaDugme.Length; i++) noktaDugme[i].color = i == Oyun.NoktaSecim ? SECILI : DUGME;
        }

        void Hazir()
        {
            menu.SetActive(false);
            // Hides the menu and tells the kit, if present, that the streamer is ready.
            if (kit) kit.YayinaHazirim();
        }

        /// <summary>Menüdeki "hazırım" düğmesinin yaptığı.</summary>
        public void TestHazir() => Hazir();

        // ---------- kit ----------
        void OlayGeldi(KKOlay o)
        {
            // Nothing happens without a `HediyeEylem` instance or an action name. A null `Kisi`
            // passes null for the name and avatar.
            if (HediyeEylem.Ornek && !string.IsNullOrEmpty(o.Aksiyon))
                HediyeEylem.Ornek.Uygula(o.Aksiyon, o.Adet, o.Kisi?.Ad, o.Kisi?.Avatar);
        }

        /// <summary>Canlı olayla aynı yol; aksiyon kitin ayarlarından, kitin kendi olaylarındaki gibi bulunur.</summary>
        public void TestOlay(KKOlay o)
        {
            // With no kit, `AksiyonBul` gets null settings.
            o.Aksiyon = KKAyar.AksiyonBul(kit ? kit.Ayar : null, o);
            OlayGeldi(o);
        }

        void DurumGoster(KKDurum d)
        {
            // The strip appears with the first status and then stays visible; only its text and
            // colour change, green for OK and red otherwise.
            serit.SetActive(true);
            seritYazi.text = d.Metin;
            seritZemin.color = d.Ok ? new Color(0.2f, 0.6f, 0.3f, 0.9f) : new Color(0.7f, 0.2f, 0.2f, 0.9f);
        }

        void SurumVar(string yeni, string adres)
        {
            surumAdres = adres;
            surumYazi.text = "Yeni sürüm var: " + yeni;
            surum.SetActive(true);
        }

        void KodPaneliKur()
        {
            var p = Yeni("Kod_Paneli", tuval, new Vector2(0.5f, 0.55f), Vector2.zero, new Vector2(960, 620));
            p.gameObject.AddComponent<Image>().color = new Color(0.08f, 0.1f, 0.12f, 0.95f);
            kodPanel = p.gameObject;
            var orta = new Vector2(0.5f, 0.5f);
            Yazi(p, "Baslik", orta, new Vector2(0, 230), new Vector2(900, 80), 54).text = "Yayın kodu";
            kodNeden = Yazi(p, "Neden", orta, new Vector2(0, 130), new Vector2(900, 110), 38);
            var g = Yeni("Kod", p, orta, new Vector2(0, 10), new Vector2(760, 110));
            var zemin = g.gameObject.AddComponent<Image>();
            var gy = Yazi(Tam("Yazi", g), "", 52);
            // Rich text is off so characters like `<` in a typed code are shown literally.
            gy.color = Color.black; gy.supportRichText = false;
            kodGiris = g.gameObject.AddComponent<InputField>();
            kodGiris.targetGraphic = zemin;
            kodGiris.textComponent = gy;
            Dugme(p, "Uygula", orta, new Vector2(0, -180), new Vector2(340, 120), KodUygula);
            kodPanel.SetActive(false);
        }

        void KodIstendi(string neden)
        {
            // No reason gives the white default prompt; any reason is shown in red.
            kodNeden.text = string.IsNullOrEmpty(neden) ? "Yayını bağlamak için kodunu gir." : neden;
            kodNeden.color = string.IsNullOrEmpty(neden) ? Color.white : KIRMIZI;
            kodPanel.SetActive(true);
        }

        async void KodUygula()
        {
            var kod = kodGiris.text.Trim();
            // Empty input or a missing kit does nothing, not even the "checking" message.
            if (kod.Length == 0 || !kit) return;
            kodNeden.text = "Denetleniyor…"; kodNeden.color = Color.white;
            var s = await kit.KodGir(kod);
            // The UI may have been destroyed during the await; Unity's null check stops writing to
            // dead objects.
            if (!this) return;
            // A valid code just closes the panel. Otherwise the panel stays open with the server's
            // reason or a default message.
            if (s.Gecerli) { kodPanel.SetActive(false); return; }
            kodNeden.text = string.IsNullOrEmpty(s.Neden) ? "Kod geçersiz." : s.Neden;
            kodNeden.color = KIRMIZI;
        }

        // ---------- oyun ----------
        void AfisGoster(string baslik, string alt, bool kutlama)
        {
            afisBaslik.text = baslik;
            afisBaslik.color = kutlama ? ALTIN : Color.white;
            afisAlt.text = alt;
            // `afisSure` keeps the total for the fade in `Update`. With 2.5 s, alpha is 0.4 at 0.1
            // s elapsed (0.1/0.25) and again at 0.2 s remaining (0.2/0.5).
            afisSure = afisKalan = kutlama ? 5f : 2.5f;
            afis.gameObject.SetActive(true);
        }

        void UcanEkle(string metin, Vector3 p, bool kotu)
        {
            // Anchors start at zero; `Konumla` moves them onto the projected point in the same
            // call.
            var rt = Yeni("Ucan", ucusAlani, Vector2.zero, Vector2.zero, new Vector2(600, 100));
            var y = Yazi(rt, metin, kotu ? 64 : 72);
            y.fontStyle = FontStyle.Bold;
            y.color = kotu ? KIRMIZI : Color.white;
            var u = new Ucus { kutu = rt, yazi = y, p = p };
            ucuslar.Add(u);
            Konumla(rt, p);
        }

        public Etiket EtiketEkle(Transform hedef, string ad, string avatar, float yukari, float sure = 30f)
        {
            // Returns null for a missing target or empty name, so callers must allow for no label.
            if (!hedef || string.IsNullOrEmpty(ad)) return null;
            var rt = Yeni("Etiket_" + ad, etiketAlani, Vector2.zero, Vector2.zero, new Vector2(420, 80));
            // A bottom-centre pivot puts the box just above the projected point rather than
            // centred on it.
            rt.pivot = new Vector2(0.5f, 0f);
            rt.gameObject.AddComponent<Image>().color = KOYU;
            var e = new Etiket { hedef = hedef, kutu = rt, grup = rt.gameObject.AddComponent<CanvasGroup>(), yukari = yukari, kalan = sure };
            var r = Yeni("Avatar", rt, new Vector2(0f, 0.5f), new Vector2(44, 0), new Vector2(68, 68)).gameObject.AddComponent<RawImage>();
            r.enabled = false;
            Yazi(rt, "Ad", new Vector2(0.5f, 0.5f), new Vector2(40, 0), new Vector2(320, 80), 40).text = ad;
            if (kit)
                kit.Avatar(new KKKisi { Ad = ad, Avatar = avatar }, t => { if (t && r) { r.texture = t; r.enabled = true; } });
            etiketler.Add(e);
            Konumla(rt, hedef.position + Vector3.up * yukari);
            return e;
        }

        /// <summary>Öğeyi dünya noktasının ekrandaki yerine bağlar; nokta kameranın arkasındaysa false.</summary>
        bool Konumla(RectTransform rt, Vector3 p)
        {
            // Screen pixels divided by screen size give anchors as a 0..1 fraction of the overlay
            // canvas. z is depth in front of the camera.
            var s = oyun.Kamera.WorldToScreenPoint(p);
            rt.anchorMin = rt.anchorMax = new Vector2(s.x / Screen.width, s.y / Screen.height);
            return s.z > 0;
        }

        void Update()
        {
            // Kod alanı yazı alırken tuşlar alete gitmez.
            Komedon.GirisKapali = kodPanel.activeSelf && kodGiris.isFocused;
            // With `TR`, "N0" groups thousands with dots: 1234567 becomes "1.234.567".
            if (oyun.Sayac != sonSayac) { sonSayac = oyun.Sayac; sayac.text = sonSayac.ToString("N0", TR); }
            if (oyun.Win != sonWin) { sonWin = oyun.Win; win.text = "WIN " + sonWin; }

            var h = HediyeEylem.Ornek;
            // Without a `HediyeEylem` both ratios are 0, which keeps both bars hidden.
            Oran(buharDolgu, h ? h.BuharOran : 0);
            Oran(kalkanDolgu, h ? h.KalkanOran : 0);

            if (afisKalan > 0)
            {
                afisKalan -= Time.deltaTime;
                // 0.25 sn'de belirir, son 0.5 sn'de söner.
                afis.alpha = Mathf.Clamp01(Mathf.Min((afisSure - afisKalan) / 0.25f, afisKalan / 0.5f));
                if (afisKalan <= 0) afis.gameObject.SetActive(false);
            }
        }

        static void Oran(RectTransform dolgu, float oran)
        {
            var kok = dolgu.parent.gameObject;
            // The bar is toggled only when its state changes, not on every frame.
            if (kok.activeSelf != oran > 0) kok.SetActive(oran > 0);
            // For example, a ratio of 0.25 stretches the fill over the left quarter of the bar.
            dolgu.anchorMax = new Vector2(oran, 1);
        }

        // Kamera Oyun.LateUpdate'te oynar; yazılar ondan sonra yerleşir.
        void LateUpdate()
        {
            float dt = Time.deltaTime;
            // Walks backwards so `RemoveAt` does not shift items not yet visited.
            for (int i = ucuslar.Count - 1; i >= 0; i--)
            {
                var u = ucuslar[i];
                u.t += dt;
                // Each floating text lives 1.2 s.
                if (u.t >= 1.2f) { Destroy(u.kutu.gameObject); ucuslar.RemoveAt(i); continue; }
                Konumla(u.kutu, u.p);
                // Yükselir, ikinci yarısında söner.
                u.kutu.anchoredPosition = new Vector2(0, 40 + 170 * u.t);
                // Alpha stays 1 until 0.6 s, then falls linearly to 0 at 1.2 s; at t = 0.9 it is
                // 0.5.
                var c = u.yazi.color; c.a = 1f - Mathf.Clamp01((u.t - 0.6f) / 0.6f); u.yazi.color = c;
            }
            for (int i = etiketler.Count - 1; i >= 0; i--)
            {
                var e = etiketler[i];
                // Süresi dolan ya da hedefi yok olan etiket kendiliğinden solar.
                if (e.solmaSure <= 0 && ((e.kalan -= dt) <= 0 || !e.hedef)) e.Birak(0.4f);
                if (e.solmaSure > 0 && (e.solma -= dt) <= 0) { Destroy(e.kutu.gameObject); etiketler.RemoveAt(i); continue; }
                // Once the target is gone, the label keeps its last position and counts as in
                // front.
                bool onde = !e.hedef || Konumla(e.kutu, e.hedef.position + Vector3.up * e.yukari);
                // Behind the camera the label is hidden. Otherwise alpha is the remaining share of
                // the fade, or 1 when not fading.
                e.grup.alpha = onde ? (e.solmaSure > 0 ? e.solma / e.solmaSure : 1f) : 0f;
            }
        }
    }
}
