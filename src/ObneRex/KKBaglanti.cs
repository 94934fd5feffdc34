/*
 * Keeps one persistent component that connects the game to a live event server through KKIstemci,
 * checks a stored code on start and passes incoming events on to the game once it has declared
 * itself ready. Awake builds the client and subscribes to it. Start runs Baslat, which tries the
 * saved code, then a saved or newly requested demo code, and finally falls back to an offline mode
 * in which Update makes random chat, gift and member events. Status, settings and license updates
 * from the client are copied into public properties and raised again as this component's own
 * events, and Update calls Istemci.Isle every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace ObneRex
{
    /// <summary>
    /// Baglanti nesnesi. Oyun acilinca kayitli kodu dogrular ve canli olaylari
    /// oyuna iletir. Oyun hazir olunca YayinaHazirim() cagrilir.
    /// Baglanamazsa olaylar simule edilir — demo kesilmez.
    /// </summary>
    public class KKBaglanti : MonoBehaviour
    {
        /// <summary>
        /// Name, gift and comment pools for the offline demo; repeated entries weight the random
        /// pick, so Rose comes up in about 3 of every 9 gift draws.
        /// </summary>
        static readonly string[] SahteAd = { "zeynep.yt", "Emre_34", "aylin", "Kaan", "Mert06", "Elif", "Burak", "Ceren", "Selin", "Deniz" };
        static readonly string[] SahteHediye = { "Rose", "Rose", "Rose", "TikTok", "Finger Heart", "Rosa", "Perfume", "Doughnut", "Hand Hearts" };
        static readonly string[] SahteYorum = { "merhaba!", "selam herkese", "harika oyun", "ben de geldim" };

        [Header("Oyun")]
        [Tooltip("DRAVOLIN Game Lab'in verdiği oyun id'si (küçük harf, ör. kosu). Her istekte &oyun= ile gider.")]
        public string oyunId = "oyunid";

        [Tooltip("Boşsa Application.version (Player Settings → Version). Teslim zip'inin adındaki sürümle aynı olmalı.")]
        public string surum = "";

        [Header("Sunucu")]
        public string sunucu = "https://canli.example";
        [Tooltip("Kitteki deneme sunucusuna bağlan: node deneme_sunucusu.mjs --pc <id>. Teslim derlemesinde KAPALI olmalı.")]
        public bool yerelDeneme = false;
        public string yerelSunucu = "http://localhost:8200";

        [Tooltip("Hediye → aksiyon varsayılanı (Ayarlar.json)")]
        public TextAsset ayarlarJson;

        public static KKBaglanti Ornek { get; private set; }
        public KKIstemci Istemci { get; private set; }
        public string Kod { get; private set; }
        public bool Demo { get; private set; }
        public bool CevrimdisiDemo { get; private set; }
        public bool YayinaHazir { get; private set; }
        public KKDurum SonDurum { get; private set; }
        public Dictionary<string, object> Ayar { get; private set; }
        public Dictionary<string, object> Lisans { get; private set; }

        public event Action<KKOlay> Olay;
        public event Action<KKDurum> DurumDegisti;
        public event Action<string> KodGerekli;
        public event Action<Dictionary<string, object>> AyarDegisti;
        public event Action<Dictionary<string, object>> LisansGeldi;

        Dictionary<string, object> varsayilanAyar = new Dictionary<string, object>();
        readonly Dictionary<string, Texture2D> resimler = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Base address for the client and for download links; yerelDeneme switches to the local
        /// server, and the trailing slash is dropped so paths such as /indir/ can be appended
        /// directly.
        /// </summary>
        string Taban => (yerelDeneme ? yerelSunucu : sunucu).TrimEnd('/');

        /// <summary>URL sorgu parametresi.</summary>
        public static string UrlParam(string ad)
        {
            // Reads one parameter from the query of the page address the app was opened with. A
            // '+' becomes a space before unescaping, and the first matching key wins. A missing
            // key or any parse failure gives null, so ?kod=ab+c yields "ab c" for kod.
            try
            {
                foreach (var p in new Uri(Application.absoluteURL).Query.TrimStart('?').Split('&'))
                {
                    int i = p.IndexOf('=');
                    if (i > 0 && p.Substring(0, i) == ad)
                        return Uri.UnescapeDataString(p.Substring(i + 1).Replace('+', ' '));
                }
            }
            catch (Exception) { }
            return null;
        }

        static async Task Bekle(int ms) => await Task.Delay(ms);

        /// <summary>
        /// PlayerPrefs keys include oyunId, so separate games on one device keep their own real and
        /// demo codes.
        /// </summary>
        string KodAnahtari => "kk_kod_" + oyunId;
        string DemoAnahtari => "kk_demo_" + oyunId;

        void Awake()
        {
            // Singleton: a second instance destroys its own GameObject and returns before building
            // a client, and the survivor is kept across scene loads.
            if (Ornek != null && Ornek != this)
            {
                Destroy(gameObject);
                return;
            }
            Ornek = this;
            DontDestroyOnLoad(gameObject);

            if (string.IsNullOrEmpty(surum)) surum = Application.version;

            if (ayarlarJson != null)
            {
                try
                {
                    // A JSON root that is not an object leaves the empty default in place, and a
                    // parse error is logged and also keeps it.
                    varsayilanAyar = KKJson.Oku(ayarlarJson.text) as Dictionary<string, object> ?? varsayilanAyar;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Ayarlar.json okunamadı: " + e.Message);
                }
            }
            // Ayar starts as the file defaults and is replaced by the defaults merged with server
            // settings each time the client sends settings.
            Ayar = varsayilanAyar;

            string id = SystemInfo.deviceUniqueIdentifier ?? "";
            // A null device id becomes empty, and a longer one is cut to its first 16 characters.
            Istemci = new KKIstemci(Taban, oyunId, surum, id.Length > 16 ? id.Substring(0, 16) : id);
            Istemci.Olay += OlayGeldi;
            Istemci.DurumDegisti += d => { SonDurum = d; if (DurumDegisti != null) DurumDegisti(d); };
            Istemci.Ayarlar += a =>
            {
                Ayar = KKAyar.Birlestir(varsayilanAyar, a);
                if (AyarDegisti != null) AyarDegisti(Ayar);
            };
            Istemci.Lisans += l =>
            {
                Lisans = l;
                // Demo is set from the license's demo flag, which can replace the value Basla set
                // when connecting.
                Demo = KKJson.Bool(l, "demo");
                if (LisansGeldi != null) LisansGeldi(l);
            };
            Istemci.Kapandi += Kapandi;
        }

        async void Start()
        {
            await Baslat();
        }

        public async Task Baslat()
        {
            // A network failure retries the same saved code every 10 seconds with no limit,
            // reporting a not-ok status each time. Only a definite rejection raises KodGerekli
            // with the reason, and a missing code raises it with an empty string. Both paths then
            // continue into demo mode.
            string kayitli = PlayerPrefs.GetString(KodAnahtari, "");
            if (kayitli.Length > 0)
            {
                KKKodSonucu sonuc = await Istemci.KodDogrula(kayitli);
                // Doğrulanamadı (ağ hatası) ≠ kod geçersiz: bekle, aynı kodu yeniden dene.
                while (sonuc.Ag)
                {
                    Durum(sonuc.Neden, false);
                    await Bekle(10000);
                    sonuc = await Istemci.KodDogrula(kayitli);
                }
                if (sonuc.Gecerli)
                {
                    Basla(kayitli, sonuc.Demo);
                    return;
                }
                if (KodGerekli != null) KodGerekli(sonuc.Neden);
            }
            else if (KodGerekli != null) KodGerekli("");

            await DemoyaGec();
        }

        /// <summary>Oyun içinden kod uygulama.</summary>
        public async Task<KKKodSonucu> KodGir(string kod)
        {
            // On success the code is stored and connected in its KodDuzelt form, so later restarts
            // validate exactly what was saved. An invalid code changes nothing, and the result
            // goes back to the caller to display.
            KKKodSonucu sonuc = await Istemci.KodDogrula(kod);
            if (sonuc.Gecerli)
            {
                PlayerPrefs.SetString(KodAnahtari, KKIstemci.KodDuzelt(kod));
                PlayerPrefs.Save();
                Basla(KKIstemci.KodDuzelt(kod), sonuc.Demo);
            }
            return sonuc;
        }

        async Task DemoyaGec()
        {
            // A stored demo code is reused if the server still accepts it, otherwise a new one is
            // requested. Only when both fail does the game switch to the offline simulation, shown
            // as an ok status with the text DEMO.
            string demo = PlayerPrefs.GetString(DemoAnahtari, "");
            if (demo.Length > 0 && (await Istemci.KodDogrula(demo)).Gecerli)
            {
                PlayerPrefs.SetString(DemoAnahtari, demo);
                PlayerPrefs.Save();
                Basla(demo, true);
                return;
            }
            string yeni = await Istemci.DemoKoduAl();
            if (yeni != null && yeni.Length > 0)
            {
                PlayerPrefs.SetString(DemoAnahtari, yeni);
                PlayerPrefs.Save();
                Basla(yeni, true);
                return;
            }
            // Baglanti kurulamazsa olaylari bu oyun kendisi simule eder.
            CevrimdisiDemo = true;
            Demo = true;
            Durum("DEMO", true);
        }

        void Basla(string kod, bool demo)
        {
            // Every connection goes through here, and clearing CevrimdisiDemo stops Update's fake
            // events once a server code is in use.
            Kod = kod;
            Demo = demo;
            CevrimdisiDemo = false;
            Istemci.Baglan(kod);
        }

        async void Kapandi(int kod, string neden)
        {
            // Only close code 4001 is handled here. The current code is checked again: if it is
            // still valid the client reconnects; if it was the stored demo code, that key is
            // deleted so DemoyaGec asks for a fresh one; otherwise the game is told a code is
            // needed and demo mode follows.
            if (kod == 4001)
            {
                KKKodSonucu s = await Istemci.KodDogrula(Kod);
                if (s.Gecerli)
                    Basla(Kod, s.Demo);
                else if (Kod == PlayerPrefs.GetString(DemoAnahtari, ""))
                {
                    PlayerPrefs.DeleteKey(DemoAnahtari);
                    await DemoyaGec();
                }
                else
                {
                    if (KodGerekli != null) KodGerekli(s.Neden);
                    await DemoyaGec();
                }
            }
        }

        /// <summary>Oyun hazır olunca çağrılır.</summary>
        public void YayinaHazirim()
        {
            // Until this runs, OlayGeldi drops every event and no fake events are made, so events
            // that arrive earlier are lost rather than queued.
            YayinaHazir = true;
            Istemci.Hazir();
        }

        public void DurumSeridineDokunuldu()
        {
            // A tap on the status strip sends readiness again only while the status is yayinYok or
            // uyku.
            if (SonDurum != null && (SonDurum.Durum == "yayinYok" || SonDurum.Durum == "uyku"))
                Istemci.Hazir();
        }

        void OlayGeldi(KKOlay o)
        {
            if (!YayinaHazir) return;
            // Each event gets its action looked up in the current Ayar before listeners see it.
            o.Aksiyon = KKAyar.AksiyonBul(Ayar, o);
            if (Olay != null) Olay(o);
        }

        void Durum(string metin, bool ok)
        {
            // Locally made statuses use the state demo when ok and koptu otherwise.
            SonDurum = new KKDurum { Metin = metin, Ok = ok, Durum = ok ? "demo" : "koptu" };
            if (DurumDegisti != null) DurumDegisti(SonDurum);
        }

        void Update()
        {
            if (Istemci != null) Istemci.Isle();
            if (CevrimdisiDemo && YayinaHazir)
            {
                // sahteSaat starts at 0, so the first fake event fires on the first frame where
                // offline demo and readiness are both true. Each later one waits a random 2 to 5
                // unscaled seconds, so a timeScale of 0 does not stop them.
                if ((sahteSaat -= Time.unscaledDeltaTime) <= 0f) {
                    sahteSaat = UnityEngine.Random.Range(2f, 5f);
                    OlayGeldi(SahteOlay());
                }
            }
        }

        float sahteSaat;

        void OnApplicationQuit()
        {
            if (Istemci != null) Istemci.Kapat();
        }
        void OnDestroy()
        {
            // The check on Ornek keeps a destroyed duplicate away from the live client.
            if (Ornek == this && Istemci != null) Istemci.Kapat();
        }

        public void Avatar(KKKisi kisi, Action<Texture2D> bitti)
        {
            // The callback gets null when the person or avatar address is missing. A cached
            // texture is returned at once; otherwise a coroutine downloads it and the callback
            // runs later.
            if (kisi == null || string.IsNullOrEmpty(kisi.Avatar)) { bitti(null); return; }
            Texture2D onc;
            if (resimler.TryGetValue(kisi.Avatar, out onc)) { bitti(onc); return; }
            StartCoroutine(ResimIndir(kisi.Avatar, bitti));
        }

        IEnumerator ResimIndir(string url, Action<Texture2D> bitti)
        {
            // The cache is keyed by the avatar address as given, while the request goes to
            // ResimAdresi's form of it. Past 300 entries the whole cache is cleared, and failures
            // pass null without caching, so they are fetched again on the next call.
            using (UnityWebRequest r = UnityWebRequestTexture.GetTexture(Istemci.ResimAdresi(url)))
            {
                r.timeout = 15;
                yield return r.SendWebRequest();
                Texture2D t = null;
                if (r.result == UnityWebRequest.Result.Success)
                {
                    t = DownloadHandlerTexture.GetContent(r);
                    if (resimler.Count > 300) resimler.Clear();
                    resimler[url] = t;
                }
                bitti(t);
            }
        }

        public async void SurumDenetle(Action<string, string> yeniVar)
        {
            // Does nothing when there is no reply or ok is false. When YeniSurumMu finds the
            // remote version newer, the callback gets that version and a full link made from Taban
            // plus the reply's adres, or /indir/ plus oyunId when adres is absent.
            Dictionary<string, object> b = await Istemci.SurumBilgisi();
            if (b == null || !KKJson.Bool(b, "ok")) return;
            string uzak = KKJson.Str(b, "surum", "");
            if (KKIstemci.YeniSurumMu(uzak, surum))
                yeniVar(uzak, Taban + KKJson.Str(b, "adres", "/indir/" + oyunId));
        }

        KKOlay SahteOlay()
        {
            string ad = SahteAd[UnityEngine.Random.Range(0, SahteAd.Length)];
            var o = new KKOlay
            {
                Kisi = new KKKisi { Id = ad.ToLowerInvariant(), Ad = ad, Avatar = "" },
                Adet = 1,
                Metin = "",
                HediyeAd = "",
                HediyeResim = ""
            };
            // One uniform draw picks the type: below 0.55 a chat (55%), below 0.85 a one-coin gift
            // (30%), otherwise a member event (15%). Avatar is empty, so Avatar() answers null for
            // these people.
            float t = UnityEngine.Random.value;
            if (t < 0.55f)
            {
                o.Tur = "chat";
                o.Metin = SahteYorum[UnityEngine.Random.Range(0, SahteYorum.Length)];
            }
            else if (t < 0.85f)
            {
                o.Tur = "gift";
                o.HediyeAd = SahteHediye[UnityEngine.Random.Range(0, SahteHediye.Length)];
                o.Jeton = 1;
            }
            else
            {
                o.Tur = "member";
            }
            return o;
        }
    }
}
