/*
 * Turns named gift actions into animated effects on a face whose skin points are managed by
 * Noktalar (nk). Uygula checks the action name, scales the gift count by KKAyar's power value and
 * adds a coroutine factory to one of six queues, one per kind of effect. Update starts at most one
 * coroutine per queue at a time, marks that queue busy until the coroutine ends, and starts
 * nothing new while the game is over or a new round is starting. Steam and the ice shield are not
 * queued: they extend end times that BuharGuncelle and KalkanGuncelle follow every frame. Kur must
 * run before Update or Uygula, because both read oyun without a null check, and Kur also hides the
 * scene templates that the effects copy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ObneRex;

namespace Spa 
{
    /// <summary>
    /// Hediye aksiyonlarını cilt üzerine uygular.
    /// </summary>
    public class HediyeEylem : MonoBehaviour
    {
        /// <summary>
        /// Set in Kur; OnDestroy clears it only when it still points at this instance, so a newer
        /// instance keeps its reference.
        /// </summary>
        public static HediyeEylem Ornek;
        void OnDestroy() { if (Ornek == this) Ornek = null; }
        // İç aksiyon adından ekranda görünen Türkçe adı
        public static readonly Dictionary<string, string> EYLEM = new Dictionary<string, string>
        {
            {"Pit","Pıt Pıt"}, {"Salatalik","Salatalık"}, {"Robot","Bakım Robotu"}, {"Vakum","Vakum"},
            {"AltinMaske","Altın Maske"}, {"BuyukMaske","Büyük Altın Maske"}, {"TamBakim","Tam Bakım"},
            {"Buhar","Buhar"}, {"BuzKalkan","Buz Kalkanı"},
            {"Cikolata","Çikolata"}, {"Gazoz","Gazoz"}, {"Patates","Patates"}, {"Pizza","Pizza"}, {"Hamburger","Hamburger"},
        };
        /// <summary>
        /// Returns null for a null action or one missing from EYLEM; for example "Robot" gives
        /// "Bakım Robotu".
        /// </summary>
        public static string EylemAdi(string aksiyon) => aksiyon != null && EYLEM.TryGetValue(aksiyon, out var a) ? a : null;
        // yemek: sahnedeki nesne, açılan nokta sayısı, açılma yarıçapı
        static readonly Dictionary<string, (string nesne, int nokta, float yaricap)> YEMEK = new Dictionary<string, (string, int, float)>
        {
            {"Cikolata",("Cikolata",5,0.020f)}, {"Gazoz",("Gazoz",5,0.020f)}, {"Patates",("Patates",20,0.030f)},
            {"Pizza",("Pizza",50,0.045f)}, {"Hamburger",("Hamburger",60,0.050f)},
        };

        /// <summary>
        /// Assigned in Kur; nk reads through it, so nk throws if used before Kur.
        /// </summary>
        Oyun oyun;
        Noktalar nk => oyun.Noktalar;
        /// <summary>
        /// Templates found in Kur under the scene objects; anaKamT is created lazily by the anaKam
        /// property.
        /// </summary>
        Transform esyalar, robotKalip, vakum, salatalikKalip, buharMak, buharAgiz, buzKupKalip, anaKamT;
        ParticleSystem buharPs, parilti, kirinti;
        AudioSource sesVakum, sesPervane, sesBuhar;
        Material altinMalz, buzMalz;
        Mesh altinAg, buzAg;
        int[] altinUc, buzUc;
        GameObject altinGo, buzGo;
        /// <summary>
        /// Each queue stores factories rather than started coroutines, so a coroutine only starts
        /// when Yurut dequeues it, and values it reads at its start, such as Hiz on its own queue,
        /// reflect how many gifts are still waiting at that moment.
        /// </summary>
        readonly Queue<System.Func<IEnumerator>> robotSira = new Queue<System.Func<IEnumerator>>();
        readonly Queue<System.Func<IEnumerator>> vakumSira = new Queue<System.Func<IEnumerator>>();
        readonly Queue<System.Func<IEnumerator>> maskeSira = new Queue<System.Func<IEnumerator>>();
        readonly Queue<System.Func<IEnumerator>> salatalikSira = new Queue<System.Func<IEnumerator>>();
        readonly Queue<System.Func<IEnumerator>> yemekSira = new Queue<System.Func<IEnumerator>>();
        readonly Queue<System.Func<IEnumerator>> pitSira = new Queue<System.Func<IEnumerator>>();
        /// <summary>
        /// Kopya adds every copy it makes and Sil removes it again.
        /// </summary>
        readonly List<GameObject> gecici = new List<GameObject>();
        /// <summary>
        /// One busy flag per queue, set by Yurut and cleared by Calistir when the coroutine ends;
        /// Mesgul reports only the robot, vacuum and mask flags.
        /// </summary>
        bool robotM, vakumM, maskeM, salatalikM, yemekM, pitM;
        /// <summary>
        /// Time of the last pop that played a sound, read and updated by Cikar.
        /// </summary>
        float sonPit;
        /// <summary>
        /// Indexed by the 0, 1 or 2 that InceEksen returns, mapping it to the local x, y or z axis.
        /// </summary>
        static readonly Vector3[] EKSEN = { Vector3.right, Vector3.up, Vector3.forward };

        public bool BuharAktif => Time.time < buharBitis;
        /// <summary>
        /// Remaining fraction of the longest steam window, with the divisor floored at 1 s; for
        /// example 13 s left of a 26 s total gives 0.5.
        /// </summary>
        public float BuharOran => BuharAktif ? Mathf.Clamp01((buharBitis - Time.time) / Mathf.Max(1f, buharToplam)) : 0f;
        public bool KalkanAktif => Time.time < kalkanBitis;
        public float KalkanOran => KalkanAktif ? Mathf.Clamp01((kalkanBitis - Time.time) / Mathf.Max(1f, kalkanToplam)) : 0f;
        public bool Mesgul => robotM || vakumM || maskeM;

        /// <summary>Ana kamera planının pozunu taşıyan yardımcı nesne.</summary>
        Transform anaKam
        {
            get
            {
                // Recreated if the helper object was destroyed, and moved to oyun.AnaPlan on every
                // read, so each caller gets the current main shot pose.
                if (!anaKamT) anaKamT = new GameObject("Ana_Kamera_Pozu").transform;
                var poz = oyun.AnaPlan();
                anaKamT.SetPositionAndRotation(poz.p, poz.r);
                return anaKamT;
            }
        }

        /// <summary>Sahnedeki kalıpları bulup gizler; parçacıkları ve sesleri kurar.</summary>
        public void Kur(Oyun o)
        {
            Ornek = this;
            oyun = o;
            // GameObject.Find gives null when the object is missing, and Bul returns null for a
            // null root, so missing templates leave these fields null and the matching effects
            // exit early.
            esyalar = GameObject.Find("Esyalar")?.transform;
            robotKalip = Bul(esyalar, "Robot");
            vakum = Bul(esyalar, "Vakum");
            salatalikKalip = Bul(esyalar, "Salatalik");
            buzKupKalip = Bul(esyalar, "Buz_Kupu");
            buharMak = GameObject.Find("Buhar_Makinesi")?.transform;
            buharAgiz = Bul(buharMak, "BM_Agiz");
            // Templates are hidden so that only copies appear; the vacuum is the exception, as
            // Vakum shows and hides this same object instead of copying it.
            foreach (var r in new[] { robotKalip, vakum, salatalikKalip, buzKupKalip })
                if (r) r.gameObject.SetActive(false);
            // Food templates are hidden too; Yemek finds them again by name under esyalar each
            // time it runs.
            foreach (var (nesne, _, _) in YEMEK.Values) { var t2 = Bul(esyalar, nesne); if (t2) t2.gameObject.SetActive(false); }

            var ilkelMalz = Resources.Load<Material>("Parcacik");
            // Arguments after the colour are start size range, gravity modifier and lifetime
            // range; steam has slight negative gravity so it drifts upward.
            buharPs = Parcacik("Buhar_Bulutu", ilkelMalz, new Color(0.95f, 0.96f, 1f, 0.22f), 0.03f, 0.07f, -0.02f, 1.6f, 2.6f);
            // büyüyen buhar
            var bBol = buharPs.sizeOverLifetime; bBol.enabled = true;
            // Each steam particle's size multiplier grows linearly from 0.5 to 2.4 over its
            // lifetime.
            bBol.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, 0.5f, 1, 2.4f));
            // Falls back to the base particle material when the glow material is not found.
            parilti = Parcacik("Parilti", Resources.Load<Material>("Isik_Parcacik") ?? ilkelMalz,
                new Color(1f, 0.85f, 0.45f, 1f), 0.002f, 0.005f, -0.01f, 0.5f, 1.1f);
            // Positive gravity makes crumbs fall, unlike the steam and sparkles.
            kirinti = Parcacik("Kirinti", ilkelMalz, new Color(0.55f, 0.36f, 0.2f, 0.9f), 0.002f, 0.005f, 0.6f, 0.5f, 0.9f);
            // Looping sources whose volume is eased toward targets each frame by Update,
            // BuharGuncelle and Vakum.
            sesVakum = Sesler.Dongu(gameObject, Sesler.Vakum());
            sesPervane = Sesler.Dongu(gameObject, Sesler.Pervane());
            sesBuhar = Sesler.Dongu(gameObject, Sesler.Buhar());
            altinMalz = Resources.Load<Material>("Altin_Kabuk");
            buzMalz = Resources.Load<Material>("Buz_Kabuk");
        }

        /// <summary>
        /// Depth-first search that checks the root itself first and returns the first match by
        /// name; a null root gives null.
        /// </summary>
        static Transform Bul(Transform k, string ad)
        {
            if (!k) return null;
            if (k.name == ad) return k;
            foreach (Transform c in k) { var b = Bul(c, ad); if (b) return b; }
            return null;
        }
        /// <summary>
        /// Uses the renderer's bounds centre when there is a renderer, otherwise the transform
        /// position, and Vector3.zero for a null transform.
        /// </summary>
        static Vector3 Merkez(Transform t)
        {
            var r = t ? t.GetComponent<Renderer>() : null;
            return r ? r.bounds.center : (t ? t.position : Vector3.zero);
        }

        /// <summary>Elle yayılan, dünya uzayında yaşayan bir parçacık sistemi kurar.</summary>
        ParticleSystem Parcacik(string ad, Material m, Color renk, float enAz, float enCok, float yercekimi, float omurA, float omurB)
        {
            // The system is parented to this object, but world simulation space keeps emitted
            // particles where they were spawned.
            var go = new GameObject(ad);
            go.transform.SetParent(transform, false);
            var ps = go.AddComponent<ParticleSystem>();
            // Stopped and cleared before setup and played only at the end, after every module is
            // set.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var ana = ps.main;
            ana.loop = true;
            ana.playOnAwake = false;
            ana.simulationSpace = ParticleSystemSimulationSpace.World;
            ana.startColor = renk;
            ana.startSize = new ParticleSystem.MinMaxCurve(enAz, enCok);
            ana.gravityModifier = yercekimi;
            ana.maxParticles = 1500;
            ana.startLifetime = new ParticleSystem.MinMaxCurve(omurA, omurB);
            ana.startSpeed = 0f;
            // A zero emission rate with the shape module off means particles appear only through
            // Sac's explicit Emit calls.
            var yayim = ps.emission; yayim.rateOverTime = 0f;
            var sekil = ps.shape; sekil.enabled = false;
            var renkOmur = ps.colorOverLifetime; renkOmur.enabled = true;
            var grad = new Gradient();
            // Alpha fades in by 15% of lifetime and back to zero at the end, so particles neither
            // pop in nor vanish suddenly.
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f), new GradientAlphaKey(0f, 1f) });
            renkOmur.color = grad;
            var ciz = go.GetComponent<ParticleSystemRenderer>();
            ciz.sharedMaterial = m;
            ciz.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            ps.Play();
            return ps;
        }
        /// <summary>
        /// Emits adet particles one at a time, each jittered within dagilim of p and with its
        /// velocity jittered within yayilma of hiz; adet 0 emits nothing, which the steam uses for
        /// its random rate.
        /// </summary>
        static void Sac(ParticleSystem ps, Vector3 p, Vector3 hiz, float yayilma, int adet, float dagilim = 0.004f)
        {
            var ep = default(ParticleSystem.EmitParams);
            for (int i = 0; i < adet; i++)
            {
                ep.position = p + Random.insideUnitSphere * dagilim;
                ep.velocity = hiz + Random.insideUnitSphere * yayilma;
                ps.Emit(ep, 1);
            }
        }
        /// <summary>
        /// Returns null when no Arayuz instance exists, which is why every caller releases labels
        /// with et?.
        /// </summary>
        Arayuz.Etiket Etiket(Transform t, string ad, string avatar, float yukari, float sure = 30f)
        {
            if (!Arayuz.Ornek) return null;
            return Arayuz.Ornek.EtiketEkle(t, ad, avatar, yukari, sure);
        }
        /// <summary>Noktayı patlatır; ses en fazla 0.09 sn'de bir çalar.</summary>
        void Cikar(Noktalar.Nokta d, Transform hedef, float hiz = 1f)
        {
            // Limits the pop sound to one per 0.09 s; with pops 0.06 s apart, the pops at 0, 0.12
            // and 0.24 s play sound and the ones between are silent.
            bool ses = Time.time - sonPit > 0.09f;
            if (ses) sonPit = Time.time;
            nk.Patlat(d, hedef, hiz, ses);
        }

        /// <summary>Adet x gücü aynı tura sığsın diye kapasiteyle sınırlanır.</summary>
        public bool Uygula(string aksiyon, int adet, string ad, string avatar)
        {
            // The ?? "" turns a null action into a key absent from EYLEM; returns false when the
            // action is unknown or nk is missing or not ready, and true once the effect is queued
            // or started.
            if (!EYLEM.ContainsKey(aksiyon ?? "") || !nk || !nk.Hazir) return false;
            // Keeps the count in 1..999 before any multiplication.
            adet = Mathf.Clamp(adet, 1, 999);
            oyun.Girdi();
            // g scales effect size; sureK is stored in the field so that BuharBaslat and
            // KalkanBaslat, called now or later by Tam Bakım, use this gift's duration factor.
            float g = KKAyar.Guc(aksiyon);
            sureK = KKAyar.Sure(aksiyon);
            // The small subtraction stops float error from rounding an exact product up; adet 2
            // with g 1.5 gives 3, and the result is never below 1.
            int tekrar = Mathf.Max(1, Mathf.CeilToInt(adet * g - 0.001f));
            switch (aksiyon)
            {
                case "Pit":
                    // Three points per unit scaled by g, capped at 60·g; adet 30 with g 1 gives
                    // min(90, 60) = 60.
                    pitSira.Enqueue(() => Pit(Mathf.Min(Mathf.RoundToInt(3 * adet * g), Mathf.RoundToInt(60 * g)), ad, avatar)); break;
                case "Salatalik":
                    salatalikSira.Enqueue(() => Salatalik(Mathf.Min(Mathf.RoundToInt(12 * adet * g), Mathf.RoundToInt(120 * g)), ad, avatar)); break;
                case "Robot":
                    // Each robot collects 25 points; the robot count is capped at 4·ceil(g), so
                    // adet 10 with g 1 queues 4 robots.
                    for (int i = 0; i < Mathf.Min(tekrar, 4 * Mathf.CeilToInt(g)); i++)
                        robotSira.Enqueue(() => Robot(25, ad, avatar));
                    break;
                case "Vakum":
                    // 150 points per unit, capped at 600·g; with g 1, adet 3 gives 450 and adet 5
                    // gives 600.
                    vakumSira.Enqueue(() => Vakum(Mathf.Min(Mathf.RoundToInt(150 * adet * g), Mathf.RoundToInt(600 * g)), ad, avatar)); break;
                case "AltinMaske":
                    maskeSira.Enqueue(() => AltinMaske(Mathf.Min(Mathf.RoundToInt(120 * adet * g), Mathf.RoundToInt(1000 * g)), ad, avatar, false)); break;
                case "BuyukMaske":
                    // The big mask uses the same coroutine with larger per-unit and capped counts
                    // than AltinMaske.
                    maskeSira.Enqueue(() => AltinMaske(Mathf.Min(Mathf.RoundToInt(400 * adet * g), Mathf.RoundToInt(2000 * g)), ad, avatar, false)); break;
                case "TamBakim":
                    // The count is not used, because Tam Bakım takes every living point. Its steam
                    // starts when the mask runs, so this gift's sureK is put back then.
                    float tamK = sureK;
                    maskeSira.Enqueue(() => { sureK = tamK; return AltinMaske(99999, ad, avatar, true); }); break;
                case "Buhar":
                    // Steam and the shield act at once instead of being queued, extending any
                    // window already running.
                    BuharBaslat(adet, ad, avatar);
                    break;
                case "BuzKalkan":
                    KalkanBaslat(adet, ad, avatar);
                    break;
                default:
                    if (YEMEK.TryGetValue(aksiyon, out var y))
                    {
                        // en fazla 4 uçan tabak, art arda
                        int tabak = Mathf.Min(adet, 4);
                        // Points per unit come from the food table, capped at 400·g; Pizza (50)
                        // with adet 3 and g 1 gives min(150, 400) = 150, spread over 3 plates.
                        int toplam = Mathf.Min(Mathf.RoundToInt(y.nokta * adet * g), Mathf.RoundToInt(400 * g));
                        for (int i = 0; i < tabak; i++)
                        {
                            // Every plate but the last gets the floor share and the last takes the
                            // remainder; 10 points over 3 plates gives 3, 3 and 4.
                            int pay = i < tabak - 1 ? toplam / tabak : toplam - toplam / tabak * (tabak - 1);
                            // pay and y are declared inside the loop, so each lambda keeps its own
                            // share.
                            yemekSira.Enqueue(() => Yemek(y.nesne, pay, y.yaricap, ad, avatar));
                        }
                    }
                    break;
            }
            return true;
        }

        void Update()
        {
            // While the game is over or a new round starts, queued entries wait, but coroutines
            // already running continue and steam and shield keep updating below.
            if (!oyun.Bitti && !oyun.YeniTur)
            {
                // The queues are independent, so different kinds of effect can run at the same
                // time while gifts of one kind run one after another.
                Yurut(pitSira, ref pitM, (b) => pitM = b);
                Yurut(salatalikSira, ref salatalikM, (b) => salatalikM = b);
                Yurut(robotSira, ref robotM, (b) => robotM = b);
                Yurut(vakumSira, ref vakumM, (b) => vakumM = b);
                Yurut(maskeSira, ref maskeM, (b) => maskeM = b);
                Yurut(yemekSira, ref yemekM, (b) => yemekM = b);
            }
            BuharGuncelle();
            KalkanGuncelle();
            // Propeller sound eases toward 0.22 while a robot runs and back to silence, moving at
            // most 0.8 per second.
            sesPervane.volume = Mathf.MoveTowards(sesPervane.volume, robotM ? 0.22f : 0f, Time.deltaTime * 0.8f);
        }

        /// <summary>
        /// The flag is set through ref here, but a ref cannot be captured by a coroutine, so the
        /// setter lambda is what clears it later in Calistir.
        /// </summary>
        void Yurut(Queue<System.Func<IEnumerator>> sira, ref bool mesgul, System.Action<bool> ayar)
        {
            if (mesgul || sira.Count == 0) return;
            mesgul = true;
            StartCoroutine(Calistir(sira.Dequeue(), ayar));
        }
        IEnumerator Calistir(System.Func<IEnumerator> is_, System.Action<bool> mesgul)
        {
            // Waits for the whole effect coroutine before clearing the busy flag, so the next
            // entry in the same queue starts only afterwards.
            yield return StartCoroutine(is_());
            mesgul(false);
        }
        /// <summary>Sırayla kuyruğa yığılmış eylemlerde hız hafifçe artar; aynı anda bir tane uçar.</summary>
        float Hiz(Queue<System.Func<IEnumerator>> sira)
        {
            // Called inside an effect after its own entry was dequeued, so it counts only gifts
            // still waiting: none gives 1, one or two give 1.25, three or more give 1.6.
            if (sira.Count < 1) return 1f;
            if (sira.Count < 3) return 1.25f;
            return 1.6f;
        }
        /// <summary>a → b arasında ortası havalanan parabol.</summary>
        static Vector3 Yay(Vector3 a, Vector3 b, float t, float yukseklik, Vector3 yukari)
            => Vector3.Lerp(a, b, t) + yukari * (4f * t * (1f - t) * yukseklik);

        /// <summary>
        /// Returns null for a missing template; the copy is parented here, activated because
        /// templates are hidden, and any Animation with a clip is set to loop and played.
        /// </summary>
        GameObject Kopya(Transform kalip, string ad)
        {
            if (!kalip) return null;
            var go = Instantiate(kalip.gameObject, transform);
            go.name = ad;
            go.SetActive(true);
            foreach (var a in go.GetComponentsInChildren<Animation>())
                if (a.clip) { a.wrapMode = WrapMode.Loop; a.Play(); }
            gecici.Add(go);
            return go;
        }
        /// <summary>
        /// Null-tolerant; removes the copy from gecici before destroying it.
        /// </summary>
        void Sil(GameObject go) { if (!go) return; gecici.Remove(go); Destroy(go); }

        /// <summary>
        /// Builds a box in the root's local space from the eight corners of every child mesh's
        /// bounds and returns the index of its smallest side (0 x, 1 y, 2 z), preferring x then y
        /// on ties; with no meshes all sides are equal and 0 is returned.
        /// </summary>
        static int InceEksen(Transform kok)
        {
            var min = Vector3.one * 1e9f; var max = -Vector3.one * 1e9f;
            foreach (var f in kok.GetComponentsInChildren<MeshFilter>())
            {
                if (!f.sharedMesh) continue;
                var b = f.sharedMesh.bounds;
                for (int i = 0; i < 8; i++)
                {
                    var p = b.center + Vector3.Scale(b.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    // Each corner goes from mesh space to world space and then into the root's
                    // space, so child offsets and rotations are included.
                    p = kok.InverseTransformPoint(f.transform.TransformPoint(p));
                    min = Vector3.Min(min, p); max = Vector3.Max(max, p);
                }
            }
            var d = max - min;
            return d.x <= d.y && d.x <= d.z ? 0 : (d.y <= d.z ? 1 : 2);
        }
        /// <summary>
        /// FromToRotation first turns the chosen thin axis onto forward, then LookRotation turns
        /// forward onto the normal, so the flat side of the object lies against the surface with
        /// yukari as up.
        /// </summary>
        static Quaternion Yapistir(int eksen, Vector3 normal, Vector3 yukari)
            => Quaternion.LookRotation(normal, yukari) * Quaternion.FromToRotation(EKSEN[eksen], Vector3.forward);

        IEnumerator Pit(int n, string ad, string avatar)
        {
            // Returns early without a marker when no points are available.
            var liste = nk.Rastgele(n);
            if (liste.Count == 0) yield break;
            // Pit bütün gövdeye dağıldığı için odak olarak hedefin önünde bir gösterge
            var isaret = new GameObject("Pit_Isaret").transform;
            isaret.SetParent(transform);
            isaret.position = nk.Dunya(liste[0]);
            var et = Etiket(isaret, ad, avatar, 0.05f);
            // 1.6 s spread over n pops, clamped to 0.06..0.30 s and divided by Hiz; n = 60 gives
            // 0.027, clamped to 0.06, and n = 3 gives 0.53, clamped to 0.30.
            float aralik = Mathf.Clamp(1.6f / n, 0.06f, 0.30f) / Hiz(pitSira);
            foreach (var nok in liste)
            {
                // Other effects may have popped this point since the list was made, so it is
                // skipped without waiting.
                if (!nok.var) continue;
                // Moving the marker halfway toward each point makes the label glide across the
                // body instead of jumping.
                isaret.position = Vector3.Lerp(isaret.position, nk.Dunya(nok), 0.5f);
                Sac(parilti, nk.Dunya(nok) + nk.DunyaN(nok) * 0.002f, nk.DunyaN(nok) * 0.03f, 0.02f, 4, 0.002f);
                Cikar(nok, null);
                yield return new WaitForSeconds(aralik);
            }
            et?.Birak(1.2f);
            // Waits past the 1.2 s label release before destroying the marker the label follows.
            yield return new WaitForSeconds(1.3f);
            Destroy(isaret.gameObject);
        }

        /// <summary>
        /// Bakım robotu yüzün önüne uçar, noktaları yukarıdan aşağı tek tek toplar, sonra karşı yandan çıkar.
        /// </summary>
        IEnumerator Robot(int n, string ad, string avatar)
        {
            var go = Kopya(robotKalip, "Robot_Ucan");
            if (!go) yield break;
            var r = go.transform;
            // Shrinks the copy relative to the template's own scale.
            r.localScale *= 0.55f;
            var uc = Bul(r, "RB_Uc");
            var vizor = Bul(r, "RB_Vizor");
            // Local direction from the robot's root to its visor, flattened; duz undoes that
            // facing so that rotating the root toward a target turns the visor toward it, and
            // Vector3.back is used when there is no visor or it sits on the root's vertical axis.
            var bakis = vizor ? r.InverseTransformPoint(Merkez(vizor)) : Vector3.back;
            bakis.y = 0;
            if (bakis.sqrMagnitude < 1e-8f) bakis = Vector3.back;
            var duz = Quaternion.Inverse(Quaternion.LookRotation(bakis.normalized, Vector3.up));
            var pervaneler = new List<Transform>();
            foreach (var c in r.GetComponentsInChildren<Transform>())
                if (c.name.StartsWith("RB_Pervane")) pervaneler.Add(c);
            // Propellers are spun by hand only when the model has no Animation.
            bool animVar = r.GetComponentInChildren<Animation>() != null;
            var et = Etiket(r, ad, avatar, 0.09f, 60f);
            var kam = anaKam;
            var merkez = nk.YuzMerkez;
            var yuzOn = nk.YuzOn;
            var yuk = nk.BasYukari;
            float hiz = Hiz(robotSira);
            // Starts 55 cm to the camera's right of the face centre and flies to an entry point
            // close to the face.
            var bas = merkez + kam.right * 0.55f + yuzOn * 0.06f + kam.up * 0.12f;
            var giris = merkez + yuzOn * 0.05f + kam.right * 0.12f + kam.up * 0.04f;
            r.position = bas;

            // robot baktığı yöne yatayda döner; animasyonu yoksa pervaneler elle çevrilir
            void Don(Vector3 bak, float dt)
            {
                // Only the horizontal direction to the target sets the heading; the tiny up term
                // keeps the forward vector from being exactly zero when the target is straight
                // above or below.
                var hedefR = Quaternion.LookRotation(
                    Vector3.ProjectOnPlane(bak - r.position, Vector3.up).normalized + Vector3.up * 0.0001f, Vector3.up) * duz;
                // 1 − exp(−6·dt) gives the same easing rate at any frame rate.
                r.rotation = Quaternion.Slerp(r.rotation, hedefR, 1f - Mathf.Exp(-6f * dt));
                if (!animVar)
                    foreach (var pv in pervaneler) pv.Rotate(Vector3.up, 2400f * dt, Space.Self);
            }

            float t = 0;
            while (t < 1)
            {
                // The approach takes 1.3 s divided by Hiz, with a 4 mm bob at 7 radians per
                // second.
                t += Time.deltaTime * hiz / 1.3f;
                r.position = Vector3.Lerp(bas, giris, Mathf.SmoothStep(0, 1, t)) + Vector3.up * Mathf.Sin(Time.time * 7f) * 0.004f;
                Don(merkez, Time.deltaTime);
                yield return null;
            }
            var liste = nk.Rastgele(n);
            // Descending order of height along the head's up axis, so the robot works from top to
            // bottom.
            liste.Sort((a, b) => Vector3.Dot(nk.Dunya(b), yuk).CompareTo(Vector3.Dot(nk.Dunya(a), yuk)));
            foreach (var nok in liste)
            {
                if (!nok.var) continue;
                var p = nk.Dunya(nok);
                var pn = nk.DunyaN(nok);
                // Hovers 2.5 cm off the surface and a little to the camera's right and up, so the
                // robot does not cover the point it is collecting.
                var hedef = p + pn * 0.025f + kam.right * 0.06f + kam.up * 0.02f;
                float s = 0;
                var p0 = r.position;
                while (s < 1)
                {
                    // Each hop takes 0.22 s divided by Hiz.
                    s += Time.deltaTime * hiz / 0.22f;
                    r.position = Vector3.Lerp(p0, hedef, Mathf.SmoothStep(0, 1, s)) + Vector3.up * Mathf.Sin(Time.time * 7f) * 0.002f;
                    Don(p, Time.deltaTime);
                    yield return null;
                }
                // Rechecked because another effect may have popped the point during the hop.
                if (nok.var)
                {
                    Sac(parilti, p, pn * 0.03f, 0.02f, 3, 0.002f);
                    // The point flies to the tip child when it exists, otherwise to the robot's
                    // root.
                    Cikar(nok, uc ? uc : r, 1.3f);
                }
                yield return new WaitForSeconds(0.06f / hiz);
            }
            et?.Birak(0.8f);
            var son0 = r.position;
            t = 0;
            // Leaves on the opposite side of the face from where it arrived.
            var cikis = merkez - kam.right * 0.55f + yuzOn * 0.06f + kam.up * 0.15f;
            while (t < 1)
            {
                t += Time.deltaTime * hiz / 1.1f;
                r.position = Vector3.Lerp(son0, cikis, Mathf.SmoothStep(0, 1, t));
                // Looks past the exit point along the travel direction, so the robot faces the way
                // it moves.
                Don(cikis + (cikis - son0), Time.deltaTime);
                yield return null;
            }
            Sil(go);
        }

        /// <summary>
        /// Vakum alından çeneye zikzak iner; ucuna yaklaşan noktaları çeker, kalanları en sonda toplar.
        /// </summary>
        IEnumerator Vakum(int n, string ad, string avatar)
        {
            // Uses the scene vacuum itself, shown here and hidden again at the end.
            if (!vakum) yield break;
            var v = vakum;
            v.gameObject.SetActive(true);
            var govde = Bul(v, "VK_Govde");
            // Local direction from the root to the body; eksen maps it onto forward so that Yerles
            // can point the body along its chosen direction, and it switches to a right-axis up
            // when the direction is nearly vertical, where LookRotation would be degenerate.
            var govdeYon = govde ? v.InverseTransformPoint(Merkez(govde)) : Vector3.up;
            var eksen = Quaternion.Inverse(Quaternion.LookRotation(govdeYon.normalized,
                Mathf.Abs(govdeYon.normalized.y) < 0.9f ? Vector3.up : Vector3.right));
            var et = Etiket(v, ad, avatar, 0.1f, 60f);
            // Switches to the close shot for 4.5 s.
            oyun.Plan(oyun.YakinPlan(), 4.5f, false);
            var kam = anaKam;
            var on = nk.YuzOn;
            var yuk = nk.BasYukari;
            // Sideways axis of the head, used for the offset and the zigzag.
            var yan = Vector3.Cross(yuk, on).normalized;
            float hiz = Hiz(vakumSira);
            var bas = nk.YuzMerkez + kam.right * 0.4f - kam.up * 0.12f + on * 0.1f;

            // vakumun ucunu yüzeye koyup gövdesini kameraya doğru yatırır
            void Yerles(Vector3 uc, Vector3 normal)
            {
                // The body leans mostly along the surface normal, partly toward the camera and to
                // its right, and slightly down; the root goes to uc, so the model's origin is the
                // tip that touches the skin.
                var ileri = (normal * 0.6f + (kam.position - uc).normalized * 0.2f + kam.right * 0.3f - kam.up * 0.25f).normalized;
                var ust = Vector3.ProjectOnPlane(kam.up, ileri);
                // Falls back to world up when the camera's up is nearly parallel to the lean
                // direction.
                if (ust.sqrMagnitude < 0.0001f) ust = Vector3.up;
                v.rotation = Quaternion.LookRotation(ileri, ust.normalized) * eksen;
                v.position = uc;
            }

            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime * hiz / 0.8f;
                // The forehead landmark is re-read each frame, so the approach follows a moving
                // head.
                var alinUcu = nk.YerImi("Yi_Alin") + on * 0.012f + yan * 0.04f;
                Yerles(Vector3.Lerp(bas, alinUcu, Mathf.SmoothStep(0, 1, t)), on);
                yield return null;
            }
            var liste = nk.Rastgele(n);
            var kalan = new HashSet<Noktalar.Nokta>(liste);
            // The sweep lasts 5 s divided by Hiz.
            float sure = 5f / hiz;
            t = 0;
            var alin = nk.YerImi("Yi_Alin");
            var cene = nk.YerImi("Yi_Cene");
            // Forehead height above the chin along the head's up axis; the sweep lowers p by this
            // amount over the pass.
            float boy = Vector3.Dot(alin - cene, yuk);
            while (t < sure)
            {
                t += Time.deltaTime;
                float f = t / sure;
                // sin(f·5π) gives two and a half side-to-side swings of 5.5 cm over the pass.
                float salinim = Mathf.Sin(f * Mathf.PI * 5f) * 0.055f;
                var p = alin - yuk * (boy * f) + yan * salinim;
                var pn = on;
                // Casts from 8 cm in front back toward the face for up to 20 cm; on a hit the tip
                // snaps to the surface and follows its normal, otherwise it stays on the planned
                // path facing forward.
                if (nk.Carpisma.Raycast(new Ray(p + on * 0.08f, -on), out var vurus, 0.2f))
                {
                    p = vurus.point;
                    pn = vurus.normal;
                }
                Yerles(p + pn * 0.006f, pn);
                sesVakum.volume = Mathf.MoveTowards(sesVakum.volume, 0.35f, Time.deltaTime * 2f);
                foreach (var nok in liste)
                {
                    // 0.000576 is 0.024², so points within 2.4 cm of the tip are pulled in, each
                    // only once.
                    if (kalan.Contains(nok) && nok.var && (nk.Dunya(nok) - p).sqrMagnitude < 0.000576f)
                    {
                        kalan.Remove(nok);
                        Cikar(nok, v, 1.5f);
                    }
                }
                yield return null;
            }
            // Points the tip never reached are popped one per frame after the sweep.
            foreach (var nok in kalan)
            {
                if (!nok.var) continue;
                Cikar(nok, v, 1.5f);
                yield return null;
            }
            et?.Birak(0.6f);
            var son0 = v.position;
            t = 0;
            while (t < 1)
            {
                t += Time.deltaTime * hiz / 0.7f;
                sesVakum.volume = Mathf.MoveTowards(sesVakum.volume, 0f, Time.deltaTime * 2f);
                v.position = Vector3.Lerp(son0, bas, Mathf.SmoothStep(0, 1, t));
                yield return null;
            }
            // Forced to zero in case the easing had not quite reached it.
            sesVakum.volume = 0f;
            v.gameObject.SetActive(false);
        }

        /// <summary>
        /// İki salatalık dilimi gözlere konur; noktalar göz çevresinden ağırlıklı seçilerek temizlenir.
        /// </summary>
        IEnumerator Salatalik(int n, string ad, string avatar)
        {
            // Left and right eye landmarks; slice i goes to gozler[i], and the label is attached
            // only to the first slice.
            var gozler = new[] { nk.YerImi("Yi_GozL"), nk.YerImi("Yi_GozR") };
            var on = nk.YuzOn;
            var yuk = nk.BasYukari;
            var dilimler = new List<GameObject>();
            Arayuz.Etiket et = null;
            var kam = anaKam;
            for (int i = 0; i < 2; i++)
            {
                var d = Kopya(salatalikKalip, "Salatalik_Dilim");
                if (!d) continue;
                dilimler.Add(d);
                if (i == 0) et = Etiket(d.transform, ad, avatar, 0.05f);
            }
            // Stops when no slice could be copied.
            if (dilimler.Count == 0) yield break;
            var bas = nk.YuzMerkez + kam.right * 0.4f + kam.up * 0.1f + on * 0.08f;
            Sesler.Cal(Sesler.Hisir(), 0.4f, 1.2f);
            float t = 0;
            float hiz = Hiz(salatalikSira);
            // The thin axis of the slice, which Yapistir lays against the face.
            int ince = InceEksen(dilimler[0].transform);
            while (t < 1)
            {
                t += Time.deltaTime * hiz / 0.9f;
                float f = Mathf.SmoothStep(0, 1, t);
                for (int i = 0; i < dilimler.Count; i++)
                {
                    var h = gozler[i] + on * 0.006f;
                    // Yay lifts the path along head up by 4·f·(1−f)·0.05, which is 5 cm at f = 0.5
                    // and nothing at either end.
                    dilimler[i].transform.position = Yay(bas, h, f, 0.05f, yuk);
                    // Turns from facing the camera to lying flat on the eye during the same 0.9 s
                    // flight.
                    dilimler[i].transform.rotation = Quaternion.Slerp(
                        Yapistir(ince, -kam.forward, kam.up), Yapistir(ince, on, yuk), f);
                }
                yield return null;
            }
            Sesler.Cal(Sesler.Sap(), 0.25f, 1.6f);
            Yuz.Ornek?.GozKapa(true);
            var gozOrta = (gozler[0] + gozler[1]) * 0.5f;
            // Weight falls off with distance from the point between the eyes on a 6 cm scale plus
            // a 0.05 floor: 1.05 at the centre, about 0.42 at 6 cm and about 0.07 at 12 cm, so
            // points round the eyes are picked more often while the rest of the face still can be.
            var liste = nk.Rastgele(n, d =>
            {
                float u = (nk.Dunya(d) - gozOrta).magnitude / 0.06f;
                return Mathf.Exp(-u * u) + 0.05f;
            });
            // 3 s spread over the picked points, clamped to 0.05..0.28 s per pop and divided by
            // Hiz.
            float aralik = Mathf.Clamp(3f / Mathf.Max(1, liste.Count), 0.05f, 0.28f) / hiz;
            foreach (var nok in liste)
            {
                if (!nok.var) continue;
                Sac(parilti, nk.Dunya(nok), nk.DunyaN(nok) * 0.02f, 0.015f, 2, 0.002f);
                Cikar(nok, null);
                yield return new WaitForSeconds(aralik);
            }
            // The eyes stay closed a little longer after the last pop.
            yield return new WaitForSeconds(2.5f / hiz);
            Yuz.Ornek?.GozKapa(false);
            et?.Birak(0.6f);
            t = 0;
            var p0 = new List<Vector3>();
            foreach (var d in dilimler) p0.Add(d.transform.position);
            while (t < 1)
            {
                t += Time.deltaTime * hiz / 0.7f;
                for (int i = 0; i < dilimler.Count; i++)
                {
                    dilimler[i].transform.position = p0[i] + (on * 0.08f + yuk * 0.05f) * Mathf.SmoothStep(0, 1, t);
                    // Scale shrinks from 1 to 0 along 1 − t², slowly at first and then fast.
                    dilimler[i].transform.localScale = Vector3.one * (1f - t * t);
                }
                yield return null;
            }
            foreach (var d in dilimler) Sil(d);
        }

        /// <summary>
        /// Altın maske yüzü kaplar, bir süre parıldar, sonra yukarıdan aşağı soyulurken noktaları temizler.
        /// Tam Bakım bütün canlı noktaları temizler ve buharı da açar.
        /// </summary>
        IEnumerator AltinMaske(int n, string ad, string avatar, bool tam)
        {
            // The shell mesh and its index array are built on first use and kept for later masks;
            // the object is re-attached to the head and reset to a zero local transform each run.
            if (altinAg == null) altinAg = nk.Kabuk(0.0012f, out altinUc);
            if (!altinGo)
            {
                altinGo = new GameObject("Altin_Maske");
                altinGo.AddComponent<MeshFilter>().sharedMesh = altinAg;
                var mr = altinGo.AddComponent<MeshRenderer>();
                // Uses a plain gold Lit material when the resource is missing.
                mr.sharedMaterial = altinMalz ? altinMalz : new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = new Color(1f, 0.75f, 0.3f) };
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            altinGo.transform.SetParent(nk.Kafa, false);
            altinGo.transform.localPosition = Vector3.zero;
            altinGo.transform.localRotation = Quaternion.identity;
            altinGo.transform.localScale = Vector3.one;
            altinGo.SetActive(true);
            // Triangle count; KabukKes is always called here with a start and an end triangle
            // count, first 0 to 0 so the mask starts empty.
            int top = altinUc.Length / 3;
            Noktalar.KabukKes(altinAg, altinUc, 0, 0);
            var etiketYer = new GameObject("Maske_Etiket").transform;
            etiketYer.SetParent(transform);
            etiketYer.position = nk.YerImi("Yi_Alin") + nk.YuzOn * 0.01f;
            var et = Etiket(etiketYer, ad, avatar, 0.04f, 60f);
            // Tam Bakım uses the wide shot for 3.5 s; other masks use the close shot for 4.5 s.
            oyun.Plan(tam ? oyun.GenisPlan() : oyun.YakinPlan(), tam ? 3.5f : 4.5f, tam);
            // A null name means no steam label and no camera change in BuharBaslat, and sureK here
            // is the value the Tam Bakım lambda restored.
            if (tam) BuharBaslat(1, null, null);
            float hiz = Hiz(maskeSira);
            Sesler.Cal(Sesler.Parilti(), 0.5f, 1.0f);
            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime * hiz / 1.3f;
                // Covers the face over 1.3 s divided by Hiz, growing the shown triangle range from
                // 0 to all of them.
                Noktalar.KabukKes(altinAg, altinUc, 0, Mathf.RoundToInt(top * Mathf.SmoothStep(0, 1, t)));
                yield return null;
            }
            Yuz.Ornek?.GozKapa(true);
            float bekle = 2.2f / hiz;
            t = 0;
            while (t < bekle)
            {
                t += Time.deltaTime;
                // A chance of deltaTime·18 per frame gives about 18 sparkles a second wherever the
                // frame rate is.
                if (Random.value < Time.deltaTime * 18f)
                {
                    var r = nk.Tum[Random.Range(0, nk.Tum.Count)];
                    Sac(parilti, nk.Dunya(r) + nk.DunyaN(r) * 0.002f, nk.DunyaN(r) * 0.02f, 0.01f, 1, 0.001f);
                }
                yield return null;
            }
            var liste = tam ? nk.CanliListe() : nk.Rastgele(n);
            var yuk = nk.BasYukari;
            // Top-to-bottom order, matching the peel, which hides triangles from the start of the
            // index list.
            liste.Sort((a, b) => Vector3.Dot(nk.Dunya(b), yuk).CompareTo(Vector3.Dot(nk.Dunya(a), yuk)));
            Sesler.Cal(Sesler.Hisir(), 0.5f, 0.8f);
            t = 0;
            int sira = 0;
            float soyma = (tam ? 2.4f : 1.8f) / hiz;
            while (t < 1)
            {
                t += Time.deltaTime / soyma;
                float d = Mathf.SmoothStep(0, 1, t);
                Noktalar.KabukKes(altinAg, altinUc, Mathf.RoundToInt(top * d), top);
                // Pops the share of the list matching the peel progress; with 100 points and d =
                // 0.3 the first 30 are popped.
                int hedefSira = Mathf.RoundToInt(liste.Count * d);
                while (sira < hedefSira)
                {
                    // Pops are silent here; the random pit sounds below, about 14 a second, stand
                    // in for them.
                    if (liste[sira].var) nk.Patlat(liste[sira], null, 0.6f, false);
                    sira++;
                }
                if (Random.value < Time.deltaTime * 14f)
                    Sesler.Cal(Sesler.Pit(), 0.35f, Random.Range(0.9f, 1.2f));
                yield return null;
            }
            // Pops any points the rounding left behind at the end of the peel.
            while (sira < liste.Count)
            {
                if (liste[sira].var) nk.Patlat(liste[sira], null, 0.6f, false);
                sira++;
            }
            altinGo.SetActive(false);
            Yuz.Ornek?.GozKapa(false);
            et?.Birak(0.6f);
            yield return new WaitForSeconds(0.7f);
            Destroy(etiketYer.gameObject);
        }

        /// <summary>
        /// An end time of −1 means the steam or shield is inactive at start; totals of 1 keep the
        /// ratio divisor valid.
        /// </summary>
        float buharBitis = -1;
        float kalkanBitis = -1;
        float kalkanToplam = 1;
        float buharToplam = 1;
        void BuharBaslat(int adet, string ad, string avatar)
        {
            float t = Time.time;
            bool acildi = !BuharAktif;
            // Extends from the later of the current end and now by 13·sureK per unit, capped at
            // 40·sureK from now; with sureK 1, adet 2 from idle gives 26 s, and adet 2 again with
            // 20 s left gives min(46, 40) = 40 s.
            buharBitis = Mathf.Min(Mathf.Max(buharBitis, t) + BUHAR_ADIM * sureK * adet, t + BUHAR_EN * sureK);
            // The total resets when the steam was off and otherwise keeps the longer window, so
            // BuharOran shows the share left of the longest window.
            buharToplam = Mathf.Max(acildi ? 0 : buharToplam, buharBitis - t);
            if (!string.IsNullOrEmpty(ad) && buharMak)
            {
                // The old label is released quickly and the new one lasts for the remaining steam
                // time.
                buharEt?.Birak(0.2f);
                buharEt = Etiket(buharMak, ad, avatar, 0.25f, buharBitis - t);
            }
            // azar azar: toplam 50*adet nokta, süre boyunca eşit dağılır
            buharKalanNokta += 50 * adet;
            // Only named gifts change the shot, so the steam started by Tam Bakım keeps the mask's
            // wide shot.
            if (ad != null) oyun.Plan(oyun.GenisPlan(), 3.5f, false);
        }
        Arayuz.Etiket buharEt;
        int buharKalanNokta;
        float buharSayac;
        /// <summary>
        /// Runs every frame, even while queues are paused.
        /// </summary>
        void BuharGuncelle()
        {
            bool a = BuharAktif;
            // derinin buhar etkisi açılıp kapanırken yumuşakça değişir
            var d0 = oyun.Deri;
            float hedefB = a ? 1f : 0f;
            if (d0 && Mathf.Abs(d0.buhar - hedefB) > 0.001f)
            {
                // The skin's steam value rises over 3 s and falls over 4 s, and Kirlet is called
                // only while it is still changing.
                d0.buhar = Mathf.MoveTowards(d0.buhar, hedefB, Time.deltaTime / (a ? 3f : 4f));
                d0.Kirlet();
            }
            // buhar sesi: makine çalışırken akar, durunca kesilir
            sesBuhar.volume = Mathf.MoveTowards(sesBuhar.volume, a ? 0.18f : 0f, Time.deltaTime * 0.5f);
            // Points still pending are dropped when the steam ends.
            if (!a) { buharKalanNokta = 0; return; }
            // buhar çıkış noktasından sürekli bulut salınıyor
            if (buharAgiz)
            {
                var yon = (nk.YuzMerkez - buharAgiz.position).normalized;
                // Emits zero or one puff per frame, with a chance of deltaTime·22, about 22 a
                // second.
                Sac(buharPs, buharAgiz.position, yon * 0.22f + Vector3.up * 0.03f, 0.04f,
                    Random.value < Time.deltaTime * 22f ? 1 : 0, 0.01f);
            }
            // azar azar: kalan nokta kalan süreye eşit dağılır
            if (buharKalanNokta > 0 && !oyun.Bitti && !oyun.YeniTur)
            {
                // Spreads pending pops over the time left, floored at 1 s; 100 points with 20 s
                // left gives 5 a second, about 0.083 per frame at 60 fps, building up in
                // buharSayac.
                float kalanSn = Mathf.Max(1f, buharBitis - Time.time);
                buharSayac += Time.deltaTime * buharKalanNokta / kalanSn;
                while (buharSayac >= 1f && buharKalanNokta > 0)
                {
                    buharSayac -= 1f; buharKalanNokta--;
                    // One random point per whole unit; nothing happens when no point is available.
                    var d = nk.Rastgele(1);
                    if (d.Count > 0) Cikar(d[0], null, 0.7f);
                }
            }
        }

        /// <summary>
        /// A shield unit lasts 15 s and a steam unit 13 s, each capped at 40 s, all multiplied by
        /// sureK.
        /// </summary>
        const float KALKAN_ADIM = 15f, KALKAN_EN = 40f;
        const float BUHAR_ADIM = 13f, BUHAR_EN = 40f;
        float sureK = 1f;   // süre katsayısı: her adım ve tavan birlikte ölçeklenir
        void KalkanBaslat(int adet, string ad, string avatar)
        {
            float t = Time.time;
            bool acildi = !KalkanAktif;
            // Same extend-and-cap rule as the steam; with sureK 1, three units from idle give
            // min(45, 40) = 40 s.
            kalkanBitis = Mathf.Min(Mathf.Max(kalkanBitis, t) + KALKAN_ADIM * sureK * adet, t + KALKAN_EN * sureK);
            kalkanToplam = Mathf.Max(acildi ? 0 : kalkanToplam, kalkanBitis - t);
            // buz kabuğu — altın maskeyle aynı yöntemle kurulur
            if (buzAg == null) buzAg = nk.Kabuk(0.0022f, out buzUc);
            if (!buzGo)
            {
                buzGo = new GameObject("Buz_Kalkani");
                buzGo.AddComponent<MeshFilter>().sharedMesh = buzAg;
                var mr = buzGo.AddComponent<MeshRenderer>();
                mr.sharedMaterial = buzMalz ? buzMalz : new Material(Shader.Find("Universal Render Pipeline/Lit"));
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                // Created hidden; KalkanGuncelle shows it and grows it.
                buzGo.SetActive(false);
            }
            buzGo.transform.SetParent(nk.Kafa, false);
            buzGo.transform.localPosition = Vector3.zero;
            buzGo.transform.localRotation = Quaternion.identity;
            buzGo.transform.localScale = Vector3.one;
            Sesler.Cal(Sesler.Buz(), 0.55f, 1f);
            kalkanEt?.Birak(0.2f);
            // The label lasts for the remaining shield time; it is made on the shell and then
            // pointed at the separate forehead target.
            kalkanEt = Etiket(buzGo.transform, ad, avatar, 0f, kalkanBitis - t);
            // etiket kabuğun yerine alnın önündeki ayrı bir noktayı izler
            if (kalkanEtiketYer == null)
            {
                kalkanEtiketYer = new GameObject("Kalkan_Etiket").transform;
                kalkanEtiketYer.SetParent(transform);
            }
            kalkanEtiketYer.position = nk.YerImi("Yi_Alin") + nk.YuzOn * 0.01f;
            if (kalkanEt != null) kalkanEt.hedef = kalkanEtiketYer;
            // Pulling visibility just below 1 makes the next KalkanGuncelle see a change and
            // re-cut the shell even when it was already fully shown.
            buzGorunur = Mathf.Min(buzGorunur, 0.999f);
        }
        Arayuz.Etiket kalkanEt;
        Transform kalkanEtiketYer;
        float buzGorunur;
        void KalkanGuncelle()
        {
            bool a = KalkanAktif;
            // derinin donukluğu kalkanla birlikte açılıp kapanır
            var d0 = oyun.Deri;
            float hedefD = a ? 1f : 0f;
            if (d0 && Mathf.Abs(d0.don - hedefD) > 0.001f)
            {
                // The skin's frozen value follows the shield over 0.8 s, and Kirlet is called only
                // while it changes.
                d0.don = Mathf.MoveTowards(d0.don, hedefD, Time.deltaTime / 0.8f);
                d0.Kirlet();
            }
            if (!buzGo) return;
            float once = buzGorunur;
            // Visibility rises over 0.9 s while the shield is on and falls over 1.2 s after it
            // ends.
            buzGorunur = Mathf.MoveTowards(buzGorunur, hedefD, Time.deltaTime / (a ? 0.9f : 1.2f));
            // The shell is hidden once it has faded out.
            if (buzGorunur <= 0.001f) { if (buzGo.activeSelf) buzGo.SetActive(false); return; }
            if (!buzGo.activeSelf) buzGo.SetActive(true);
            // buz üstten gelerek çözülür
            if (Mathf.Abs(once - buzGorunur) > 0.0001f || once == 0)
            {
                int t = buzUc.Length / 3;
                // While active the shown range grows from the start; while fading, the hidden part
                // grows from the start instead.
                if (a) Noktalar.KabukKes(buzAg, buzUc, 0, Mathf.RoundToInt(t * buzGorunur));
                else Noktalar.KabukKes(buzAg, buzUc, Mathf.RoundToInt(t * (1f - buzGorunur)), t);
            }
        }

        /// <summary>
        /// Yemek yüze fırlatılır; kalkan açıksa seker, değilse çarptığı yerde yeni noktalar açar.
        /// </summary>
        IEnumerator Yemek(string nesne, int nokta, float yaricap, string ad, string avatar)
        {
            // The template is found by name each time; nothing happens when it is missing.
            var go = Kopya(Bul(esyalar, nesne), nesne + "_Ucan");
            if (!go) yield break;
            var tr = go.transform;
            tr.localScale *= 0.75f;
            var et = Etiket(tr, ad, avatar, 0.09f);
            var kam = anaKam;
            float hiz = Hiz(yemekSira);
            // Aims at a random entry of nk.Tum and comes in from a random side of the face.
            var hedefNok = nk.Tum[Random.Range(0, nk.Tum.Count)];
            var hedef = nk.Dunya(hedefNok);
            var hn = nk.DunyaN(hedefNok);
            float sag = Random.value < 0.5f ? -1 : 1;
            var bas = nk.YuzMerkez + kam.right * (0.42f * sag) + nk.YuzOn * 0.03f - kam.up * 0.05f;
            var donusEks = Random.onUnitSphere;
            var r0 = Quaternion.LookRotation(-kam.forward, kam.up);
            Sesler.Cal(Sesler.Hisir(), 0.35f, Random.Range(0.9f, 1.1f));
            bool kalkan = KalkanAktif;
            // A shielded throw stops 1.2 cm off the surface instead of 1.0 cm, just outside the
            // ice.
            var carpma = kalkan ? hedef + hn * 0.012f : hedef + hn * 0.010f;
            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime * hiz / 1.1f;
                // f = t²(1.6 − 0.6t) runs from 0 to 1, is 0.325 at t = 0.5 and speeds up toward
                // the face; the food spins 288° about a random axis on the way.
                float f = t * t * (1.6f - 0.6f * t);
                tr.position = Yay(bas, carpma, f, 0.07f, kam.up);
                tr.rotation = Quaternion.AngleAxis(288f * f, donusEks) * r0;
                yield return null;
            }
            // Bounces if the shield was on at launch or came on during the flight.
            if (kalkan || KalkanAktif)
            {
                Sesler.Cal(Sesler.Buz(), 0.5f, 1.25f);
                Sac(parilti, carpma, hn * 0.05f, 0.05f, 12, 0.01f);
                var geri = hn * 0.6f + kam.right * (0.3f * sag) + Vector3.up * 0.4f;
                t = 0;
                var p0 = tr.position; var s0 = tr.localScale;
                while (t < 1)
                {
                    t += Time.deltaTime * hiz / 0.8f;
                    // Drifts outward, falls along t² and shrinks to nothing over 0.8 s divided by
                    // Hiz.
                    tr.position = p0 + geri * (t * 0.5f) + Vector3.down * (t * t * 0.25f);
                    tr.Rotate(donusEks, 500f * Time.deltaTime, Space.World);
                    tr.localScale = s0 * (1f - t * t);
                    yield return null;
                }
                et?.Birak(0.2f);
                Sil(go);
                yield break;
            }
            Sesler.Cal(Sesler.Sap(), 0.7f, Random.Range(0.9f, 1.1f));
            Sac(kirinti, hedef + hn * 0.005f, hn * 0.18f, 0.12f, 14, 0.01f);
            // New points are added at the impact point within the food's radius from the table.
            nk.Ekle(nokta, hedef, yaricap);
            oyun.UcanYazi("YENİ NOKTA", hedef, true);
            Yuz.Ornek?.Irkil(1.0f);
            Yuz.Ornek?.Gecici("Saskin", 1.1f);
            // The frown runs in its own coroutine so this effect does not wait 1.1 s for it.
            StartCoroutine(SonraCatik(1.1f));
            int ince = InceEksen(tr);
            var yapis = Yapistir(ince, hn, nk.BasYukari);
            t = 0;
            var pY = tr.position; var rY = tr.rotation;
            while (t < 1)
            {
                t += Time.deltaTime / 0.25f;
                tr.position = Vector3.Lerp(pY, hedef + hn * 0.015f, t);
                tr.rotation = Quaternion.Slerp(rY, yapis, t);
                // The thin axis squashes from 1 to 0.65 while the other two grow by 1/√dus (about
                // 1.24 at the end), keeping the product of the scales at 1 so the volume holds;
                // all of it is on top of the 0.75 flight scale.
                float dus = 1f - 0.35f * Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI * 0.5f);
                var duz = Vector3.one / Mathf.Sqrt(dus);
                duz[ince] = dus;
                tr.localScale = duz * 0.75f;
                yield return null;
            }
            yield return new WaitForSeconds(0.6f / hiz);
            et?.Birak(0.4f);
            t = 0; pY = tr.position; var sc = tr.localScale;
            while (t < 1)
            {
                t += Time.deltaTime * hiz / 0.9f;
                // Slides down the head, falls and backs off the surface while shrinking to
                // nothing.
                tr.position = pY - nk.BasYukari * (0.04f * t) + Vector3.down * (0.25f * t * t) + hn * (0.03f * t);
                tr.localScale = sc * (1f - t * t);
                yield return null;
            }
            Sil(go);
        }
        IEnumerator SonraCatik(float gecikme)
        {
            yield return new WaitForSeconds(gecikme);
            Yuz.Ornek?.Gecici("Catik", 2.4f);
        }

        public void Temizle()
        {
            // salatalık ya da maske sürmüyorsa gözler açılır
            if (!salatalikM && !maskeM) Yuz.Ornek?.GozKapa(false);
            // The mask is hidden only when no mask coroutine is running.
            if (!maskeM && altinGo) altinGo.SetActive(false);
        }
    }
}
