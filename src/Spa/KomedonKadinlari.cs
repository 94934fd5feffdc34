/*
 * Bootstraps one game controller after a scene loads, but only when a Deri component and an object
 * named Oyun_Kamerasi both exist, then wires the face, point, tool, gift, music and UI components
 * in a fixed order. Each frame, Update batches pop events into a single floating text and advances
 * a play, finished and new-customer cycle. KameraPlani then decides cuts to stored camera shots,
 * and LateUpdate orbits the camera around the framed face whenever no shot is active. Shots and
 * the orbit share the camera transform, so an active shot clears the orbit state. Sesler builds
 * audio clips from formulas, caches them by name and plays them in turn on three shared sources.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Spa {
public class Oyun : MonoBehaviour
{
    /// <summary>
    /// Oyun is the first member, so a new controller starts in the play state; a win moves it to
    /// Bitti, then Yeni after 5.5 s, then back to Oyun after 1.8 s.
    /// </summary>
    enum Durum { Oyun, Bitti, Yeni }

    /// <summary>
    /// A camera pose; lens is written to Kamera.focalLength when the pose is applied.
    /// </summary>
    public struct Poz
    {
        public Vector3 p;
        public Quaternion r;
        public float lens;
    }

    /// <summary>
    /// Set in Kur and cleared in OnDestroy only by the same instance; Baslat creates nothing while
    /// it is set.
    /// </summary>
    static public Oyun Ornek;
    public const int MILYON = 1_000_000;
    /// <summary>
    /// Vertical screen fraction where the face centre should land after framing; 0.5 would leave it
    /// centred.
    /// </summary>
    const float ODAK_EKRAN_Y = 0.52f;
    /// <summary>
    /// Share of the view height that the scaled forehead-to-chin span should fill;
    /// AnaKameraCercevele divides by it to get the distance.
    /// </summary>
    const float YUZ_EKRAN_ORAN = 0.4f;
    public Camera Kamera { get; private set; }
    public Noktalar Noktalar { get; private set; }
    public Komedon Alet { get; private set; }
    public Yuz Yuz { get; private set; }
    public Deri Deri { get; private set; }
    public Transform Kafa { get; private set; }

    // Menü listesiyle aynı sırada.
    public static readonly int[] NOKTA_SAYISI = { 220, 350, 500 };
    public static int NoktaSecim {
        // Clamped on both read and write so it always indexes NOKTA_SAYISI; a missing key reads as
        // 1, which is 350 points.
        get => Mathf.Clamp(PlayerPrefs.GetInt("ys_nokta", 1), 0, 2);
        set { PlayerPrefs.SetInt("ys_nokta", Mathf.Clamp(value, 0, 2)); PlayerPrefs.Save(); }
    }
    /// <summary>
    /// Caps the target at 40 below the available points, e.g. choice 2 (500) with 300 points in Tum
    /// gives 260.
    /// </summary>
    int NoktaHedef() => Mathf.Min(NOKTA_SAYISI[NoktaSecim], Noktalar.Tum.Count - 40);

    public int Win { get; private set; }
    public float SonGirdi { get; private set; }
    public bool Oynaniyor => durum == Durum.Oyun;
    public bool Bitti => durum == Durum.Bitti;
    public bool YeniTur  => durum == Durum.Yeni;

    static readonly Color[] TENLER = {
        new(1.00f, 1.00f, 1.00f), new(1.06f, 0.98f, 0.93f), new(0.86f, 0.74f, 0.64f),
        new(0.70f, 0.55f, 0.44f), new(0.98f, 0.90f, 0.86f), new(0.80f, 0.66f, 0.56f),
    };
    static readonly Color[] SACLAR = {
        new(1.00f, 1.00f, 1.00f), new(0.35f, 0.24f, 0.17f), new(0.12f, 0.10f, 0.09f),
        new(0.75f, 0.52f, 0.30f), new(0.55f, 0.27f, 0.15f), new(0.22f, 0.16f, 0.12f),
    };
    readonly List<Renderer> saclar = new();
    MaterialPropertyBlock sacMpb;

    /// <summary>
    /// Remaining points scaled to one million, e.g. 175 active of 350 at start gives 500,000;
    /// before Noktalar is ready it reports the full million, and Max(1, …) keeps the divisor
    /// nonzero.
    /// </summary>
    public long Sayac => Noktalar == null || !Noktalar.Hazir ? MILYON
        : (long)System.Math.Round(Noktalar.Aktif * (double)MILYON / System.Math.Max(1, Noktalar.Baslangic));

    public event System.Action<string, string, bool> Afis;   // başlık, alt, kutlama?
    public event System.Action<string, Vector3, bool> Ucan;  // metin, nokta, kötü?

    // ---------- kurulum ----------
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Baslat()
    {
        // Runs at most once per live controller, and only in scenes containing both a Deri and
        // Oyun_Kamerasi.
        if (Ornek || !FindFirstObjectByType<Deri>() || !GameObject.Find("Oyun_Kamerasi")) return;
        // Pencere odağı yitince oyun donmasın diye arka planda da çalışır.
        Application.runInBackground = true;
        var go = new GameObject("Oyun"); go.AddComponent<Oyun>().Kur();
    }

    /// <summary>
    /// Order matters: Ornek is set first, the scene camera pose is captured into ana before
    /// framing, and Noktalar must be built before framing because the framing reads its landmarks.
    /// Any early return leaves the remaining components unadded.
    /// </summary>
    void Kur()
    {
        Ornek = this;
        QualitySettings.vSyncCount = 1;
        Kamera = GameObject.Find("Oyun_Kamerasi").GetComponent<Camera>();
        ana = new Poz { p = Kamera.transform.position, r = Kamera.transform.rotation, lens = Kamera.focalLength };

        Deri = FindFirstObjectByType<Deri>();
        var kok = Deri.transform;
        // Climbs from the Deri until the parent is Musteri_Grubu, the current node name starts
        // with Musteri, or the root is reached; head and hair are searched under that node.
        while (kok.parent && kok.parent.name != "Musteri_Grubu" && !kok.name.StartsWith("Musteri"))
            kok = kok.parent;
        Kafa = Bul(kok, "head");
        if (Kafa == null) { Debug.LogError("KK: head kemiği yok"); return; }
        // Includes inactive renderers; any whose lowercased name contains short02 or sac is
        // recoloured per customer.
        foreach (var r in kok.GetComponentsInChildren<Renderer>(true))
            if (r.name.ToLowerInvariant().Contains("short02") || r.name.ToLowerInvariant().Contains("sac"))
                saclar.Add(r);
        sacMpb = new MaterialPropertyBlock();

        Yuz = gameObject.AddComponent<Yuz>();
        Yuz.Kur(kok, Kafa);
        Yuz.AnindaRahat();

        Noktalar = gameObject.AddComponent<Noktalar>();
        if (!Noktalar.Kur(Deri, Kafa, GameObject.Find("Esyalar")?.transform)) return;
        // Each pop adds to a batch whose position is set by the first pop and then moves 30%
        // toward each later one; the 0.35 s window starts at the first pop and is not extended, so
        // Update emits one total per window.
        Noktalar.Patladi += (d, p) => { birikim++; birikimP = birikimP == Vector3.zero ? p : Vector3.Lerp(birikimP, p, 0.3f); if (birikimZaman <= 0) birikimZaman = 0.35f; };

        AnaKameraCercevele();
        // Each missing shot object falls back to the already framed ana pose, so framing must run
        // before these reads.
        yakin = PlanOku("Plan_Yakin", ana);
        yan   = PlanOku("Plan_Yan", ana);
        genis = PlanOku("Plan_Genis", ana);

        var cubuk = GameObject.Find("Komedon_Cubugu");
        if (!cubuk) { Debug.LogError("KK: Komedon_Cubugu yok"); return; }
        Alet = cubuk.AddComponent<Komedon>();
        Alet.Kur(Kamera, Noktalar);

        gameObject.AddComponent<HediyeEylem>().Kur(this);
        gameObject.AddComponent<Muzik>().Kur(PlayerPrefs.GetFloat("ys_muzik", 0.35f));
        gameObject.AddComponent<Arayuz>().Kur(this);
        gameObject.AddComponent<Olcum>();
        if (OtoTest.Istendi) gameObject.AddComponent<OtoTest>();
        // Starts the first round; SonGirdi is set here so the idle timer counts from setup.
        Noktalar.Baslat(NoktaHedef());
        SonGirdi = Time.time;
    }

    /// <summary>
    /// Keeps the camera's direction from the face centre but moves it to fit the face. For example,
    /// with a 30° FOV, tan 15° ≈ 0.268 and a scaled span of 0.3 give a distance of 0.3 /
    /// (2·0.268·0.4) ≈ 1.40.
    /// </summary>
    void AnaKameraCercevele()
    {
        var merkez = Noktalar.YuzMerkez;
        float kucuk = (Noktalar.YerImi("Yi_Alin") - Noktalar.YerImi("Yi_Cene")).magnitude
                      * 1.45f;
        // Without landmarks or with a span under 5 cm, ana stays the scene pose and anaMerkez
        // stays zero, which turns off the orbit in LateUpdate.
        if (merkez == Vector3.zero || kucuk < 0.05f) return;
        var g = (ana.p - merkez).normalized;
        float yar = Mathf.Tan(Kamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float mesafe = kucuk / (2 * yar * YUZ_EKRAN_ORAN);
        var p = merkez + g * mesafe;
        // Uses the head's up direction projected onto the view plane, so the camera roll follows
        // the head.
        var gy = Vector3.ProjectOnPlane(Noktalar.BasYukari, -g).normalized;
        var r = Quaternion.LookRotation(merkez - p, gy);
        // Pitches down about the camera's right axis by atan(0.04·tan(fov/2)), which places the
        // face centre slightly above mid-screen.
        r = Quaternion.AngleAxis(Mathf.Atan((ODAK_EKRAN_Y - 0.5f) * 2f * yar) * Mathf.Rad2Deg, r * Vector3.right) * r;
        ana = new Poz { p = p, r = r, lens = Kamera.focalLength };
        anaMerkez = merkez;
        // Divides the 1.45 back out to give half the forehead-to-chin distance, with a floor of
        // 0.03; this scales the tool offsets used for the orbit.
        yuzYari = Mathf.Max(0.03f, kucuk / 1.45f * 0.5f);
        Kamera.transform.SetPositionAndRotation(ana.p, ana.r);
        // Only logs a warning; framing is kept even when another collider blocks the view.
        if (Physics.Raycast(p, (merkez - p).normalized, out var rh, mesafe, ~0, QueryTriggerInteraction.Ignore)
            && rh.collider != Noktalar.Carpisma)
            Debug.LogWarning("KK: kamera ile yüz arasında engel: " + rh.collider.name);
    }

    /// <summary>
    /// Depth-first search that can return k itself and returns the first match found.
    /// </summary>
    static Transform Bul(Transform k, string ad)
    {
        if (!k) return null;
        if (k.name == ad) return k;
        foreach (Transform c in k) { var b = Bul(c, ad); if (b) return b; }
        return null;
    }
    /// <summary>
    /// Uses the object's pose, with the lens from PlanNoktasi when present, else the fallback lens.
    /// </summary>
    static Poz PlanOku(string ad, Poz yedek)
    {
        var go = GameObject.Find(ad);
        if (!go) return yedek;
        var pn = go.GetComponent<PlanNoktasi>();
        return new Poz { p = go.transform.position, r = go.transform.rotation, lens = pn ? pn.lens : yedek.lens };
    }

    // ---------- girdi / durum makinesi ----------
    public void Girdi() { SonGirdi = Time.time; }
    public void UcanYazi(string metin, Vector3 p, bool kotu) => Ucan?.Invoke(metin, p, kotu);

    Durum durum;
    float durumZaman;
    Poz ana, yakin, yan, genis;
    /// <summary>
    /// planda holds until planBitis; bosPlani marks the active shot as an idle shot that tool input
    /// may end early.
    /// </summary>
    float planBitis; bool planda, bosPlani;
    int birikim; Vector3 birikimP; float birikimZaman;
    int musteriNo;

    void Update()
    {
        if (!Noktalar || !Noktalar.Hazir) return;
        durumZaman += Time.deltaTime;

        // The decrement inside the condition only runs while a batch is pending.
        if (birikim > 0 && (birikimZaman -= Time.deltaTime) <= 0)
        {
            Ucan?.Invoke("−" + birikim.ToString("N0", Arayuz.TR), birikimP, false);
            birikim = 0; birikimP = Vector3.zero; birikimZaman = 0;
        }

        switch (durum)
        {
            case Durum.Oyun:
                // A win needs no active points and more than 2 s spent in the play state.
                if (Noktalar.Aktif <= 0 && durumZaman > 2f) Kazandi();
                break;

            case Durum.Bitti:
                // YeniMusteri starts the new round while the state is still Yeni, so points are
                // already active when play resumes.
                if (durumZaman > 5.5f) { durum = Durum.Yeni; durumZaman = 0; YeniMusteri(); }   // ≈5 s afiş
                break;

            case Durum.Yeni:
                if (durumZaman > 1.8f) { durum = Durum.Oyun; durumZaman = 0; }
                break;
        }
        // Runs in every state, so cut timing and idle shots are independent of the round cycle.
        KameraPlani();
    }

    void Kazandi()
    {
        durum = Durum.Bitti; durumZaman = 0; Win++;
        Noktalar.HepsiniSondur();
        Yuz.Ana("Gulumse");
        Afis?.Invoke("WIN!", "cilt pırıl pırıl", true);
        Sesler.Cal(Sesler.Kazanma(), 0.85f);
        // Forced, so the close-up cuts in even while the tool is in use.
        Plan(yakin, 4.5f, true);
    }

    void YeniMusteri()
    {
        HediyeEylem.Ornek?.Temizle();
        Noktalar.TikaclariTemizle();
        musteriNo++;
        // Skin tint steps forward by customer number; hair uses (5n+1) mod 6, so n=1,2,3 picks
        // indices 0, 5 and 4.
        Deri.tenCarp = TENLER[musteriNo % TENLER.Length];
        Deri.Kirlet();
        Color sac = SACLAR[(musteriNo * 5 + 1) % SACLAR.Length];
        foreach (var r in saclar) if (r)
        {
            // Reads the existing block first so only _BaseColor is overridden; destroyed renderers
            // are skipped.
            r.GetPropertyBlock(sacMpb);
            sacMpb.SetColor("_BaseColor", sac);
            r.SetPropertyBlock(sacMpb);
        }
        Yuz.Ana("Rahat");
        Noktalar.Baslat(NoktaHedef());
        Plan(genis, 3.4f, true);
        Afis?.Invoke("YENİ MÜŞTERİ", "bakım başlıyor", false);
        Sesler.Cal(Sesler.Parilti(), 0.45f, 0.85f);
    }

    public Poz AnaPlan() => ana;
    public Poz YakinPlan() => yakin;
    public Poz YanPlan() => yan;
    public Poz GenisPlan() => genis;

    /// <summary>
    /// Unforced cuts are refused within 1.5 s of the last squeeze or before kesmeSerbest, unless a
    /// shot is already active. Duration is clamped to 3–6 s, so 8 becomes 6, and bosPlani is
    /// cleared, so idle callers must set it afterwards.
    /// </summary>
    public void Plan(Poz poz, float sure, bool zorla = false)
    {
        if (!zorla && !planda)
        {
            if (Time.time - sonSikma < 1.5f) return; // alet temasta: kesme yok
            if (Time.time < kesmeSerbest) return;    // kesme şartı serbest yorungede + dinlenme
        }
        sure = Mathf.Clamp(sure, 3f, 6f);
        Kamera.transform.SetPositionAndRotation(poz.p, poz.r);
        Kamera.focalLength = poz.lens;
        planBitis = Time.time + sure; planda = true; bosPlani = false;
    }

    // Alet temas/sıkarken kesme YOK; kesme SADECE serbest yorungede
    // ve planlar arasında dinlenme aralığından sonra.
    float sonSikma = -9f, kesmeSerbest;
    /// <summary>
    /// Rotates idle shots through side, wide and close-up.
    /// </summary>
    int bostaSira;

    // "Boşta" yorungesi: birkaç planlarına kısa sapmalar, aralığa dinlenme.
    const float YORUNGE_YATAY = 22f;                   // ±derece
    const float YORUNGE_DIKEY = 10f;
    /// <summary>
    /// Fraction of the way the orbit position moves toward the pivot.
    /// </summary>
    const float YORUNGE_YAKLAS = 0.08f;                // sıkarken hafif yaklaşma
    const float YORUNGE_SURE = 0.9f;
    float bostaSayac;

    void KameraPlani()
    {
        // HamGirdi: sürükleme başlayınca alet kullanımda sayılır; aksi hâlde boş plan
        // aleti kadrajdan çıkarabiliyordu.
        bool alet = (Alet && (Alet.Sikiyor || Alet.HamGirdi)) || (HediyeEylem.Ornek && HediyeEylem.Ornek.Mesgul);
        if (Alet && Alet.Sikiyor) sonSikma = Time.time;
        // Zeroing planBitis lets the end-of-shot check just below return the camera in this same
        // frame.
        if (planda && bosPlani && Alet && Alet.HamGirdi) planBitis = 0;  // boş plan oyuna anında dahil olsun
        if (planda && Time.time >= planBitis)
        {
            // After any shot, unforced cuts wait a 2.5 s rest.
            planda = false; bosPlani = false; kesmeSerbest = Time.time + 2.5f;
            Kamera.transform.SetPositionAndRotation(ana.p, ana.r);
            Kamera.focalLength = ana.lens;
            bostaSayac = 0;
        }

        // Idle shots need more than 10 seconds without input, then 15 s of
        // accumulated idle time.
        if (!planda && !alet && Time.time - SonGirdi > 10f)
        {
            bostaSayac += Time.deltaTime;
            if (bostaSayac > 15f)
            {
                bostaSayac = 0;
                // 0 picks yan, 1 picks genis and 2 picks yakin.
                int t = bostaSira++ % 3;
                Plan(t == 1 ? genis : (t == 0 ? yan : yakin), 4.5f, true);
                bosPlani = true;
            }
        }
        else if (!planda) bostaSayac = 0;
    }

    void LateUpdate()
    {
        // Runs after Update, so orbit poses are built from ana every frame; with no framed centre
        // the camera stays where the last shot or framing left it.
        if (!Noktalar || !Noktalar.Hazir || anaMerkez == Vector3.zero) return;
        // During a shot the orbit is zeroed and the pivot recentred, so the orbit restarts from
        // ana when the shot ends.
        if (planda) { yorYaw = yorPitch = yorYak = 0; yorYawH = yorPitchH = yorYakH = 0;
                      yorHedefYaw = yorHedefPitch = 0; mihver = anaMerkez; return; }
        if (mihver == Vector3.zero) mihver = anaMerkez;

        var sag = ana.r * Vector3.right; var yukU = Noktalar.BasYukari;
        float biriktir = 0;

        if (Alet && Alet.Temas && Oynaniyor)
        {
            var gor = Alet.HedefP - anaMerkez;
            // Tool offset in face half-widths, clamped to ±1.2 and then passed through a 0.15 dead
            // zone. For example, 0.575 becomes 0.5, giving an 11° yaw target, and anything from
            // 1.15 upward reaches the full 22°.
            float sapY = Vector3.Dot(gor, sag) / yuzYari, sapP = Vector3.Dot(gor, yukU) / yuzYari;
            sapY = Mathf.Clamp(sapY, -1.2f, 1.2f); sapP = Mathf.Clamp(sapP, -1.2f, 1.2f);
            sapY = Mathf.Sign(sapY) * Mathf.Max(0, Mathf.Abs(sapY) - 0.15f) / 0.85f;
            sapP = Mathf.Sign(sapP) * Mathf.Max(0, Mathf.Abs(sapP) - 0.15f) / 0.85f;
            yorHedefYaw   = Mathf.Clamp(sapY, -1f, 1f) * YORUNGE_YATAY;
            yorHedefPitch = Mathf.Clamp(sapP, -1f, 1f) * YORUNGE_DIKEY;
            if (Alet.Sikiyor || Alet.HamGirdi) biriktir = YORUNGE_YAKLAS;
            // The pivot follows the tool target with 0.12 s smoothing and at most 2 units per
            // second.
            mihver = Vector3.SmoothDamp(mihver, Alet.HedefP, ref mihverH, 0.12f, 2.0f, Time.deltaTime);
        }
        else if (Time.time - SonGirdi > 4f) { yorHedefYaw = 0; yorHedefPitch = 0; }

        float t = Time.time;
        // Slow sine drift of up to ±1.6° yaw and ±0.9° pitch keeps the idle camera moving.
        float yav = Mathf.Sin(t * 0.21f) * 1.6f, pav = Mathf.Sin(t * 0.13f + 1.3f) * 0.9f;
        yorYaw   = Mathf.SmoothDamp(yorYaw,   yorHedefYaw   + yav, ref yorYawH,   YORUNGE_SURE, 40f, Time.deltaTime);
        yorPitch = Mathf.SmoothDamp(yorPitch, yorHedefPitch + pav, ref yorPitchH, YORUNGE_SURE, 25f, Time.deltaTime);
        yorYak   = Mathf.SmoothDamp(yorYak,   biriktir, ref yorYakH, YORUNGE_SURE * 1.3f, 1f, Time.deltaTime);

        // Rotates ana's position about the pivot and then pulls it toward the pivot by yorYak; the
        // orientation is only rotated, not re-aimed at the pivot.
        var dondur = Quaternion.AngleAxis(-yorYaw, yukU) * Quaternion.AngleAxis(yorPitch, sag);
        var poz = mihver + dondur * (ana.p - mihver);
        poz = Vector3.Lerp(poz, mihver, yorYak);
        Kamera.transform.SetPositionAndRotation(poz, dondur * ana.r);
    }

    float yorYaw, yorPitch, yorYak, yorYawH, yorPitchH, yorYakH;
    float yorHedefYaw;
    float yorHedefPitch;

    Vector3 anaMerkez, mihver, mihverH;
    float yuzYari = 0.08f;                               // kadrajlanmış yüzün yarı çapı (sapma ölçeği)

    public bool PlandaMi => planda;
    /// <summary>
    /// Clears the singleton only if it still points to this instance.
    /// </summary>
    void OnDestroy() { if (Ornek == this) Ornek = null; }
}

/// <summary>
/// The lens is read by PlanOku when a shot object carries this component.
/// </summary>
public class PlanNoktasi : MonoBehaviour { public float lens = 30; }

/// <summary>Prosedürel ses: AudioClip sentezi (dosyasız).</summary>
public static class Sesler
{
    /// <summary>
    /// All clips are mono at this sample rate.
    /// </summary>
    const int HZ = 44100;
    static readonly Dictionary<string, AudioClip> onbellek = new();

    /// <summary>
    /// Cached by name, and a destroyed clip is rebuilt. f receives the time in seconds and the
    /// progress from 0 to 1; samples are scaled to a 0.8 peak, and the 0.0001 floor keeps a silent
    /// clip from dividing by zero. A 0.16 s clip has 7056 samples.
    /// </summary>
    static AudioClip Yap(string ad, float sure, System.Func<float, float, float> f)
    {
        if (onbellek.TryGetValue(ad, out var c) && c) return c;
        int n = Mathf.CeilToInt(sure * HZ);
        var v = new float[n];
        float doruk = 0.0001f;
        for (int i = 0; i < n; i++) { v[i] = f(i / (float)HZ, i / (float)n); doruk = Mathf.Max(doruk, Mathf.Abs(v[i])); }
        for (int i = 0; i < n; i++) v[i] = v[i] / doruk * 0.80f;
        c = AudioClip.Create("KK_" + ad, n, 1, HZ, false);
        c.SetData(v, 0);
        onbellek[ad] = c;
        return c;
    }

    /// <summary>
    /// Xorshift state shared by every generator, so a clip's noise depends on which clips were
    /// built before it.
    /// </summary>
    static uint tohum = 12345;
    static float Gurultu()
    {
        tohum ^= tohum << 13; tohum ^= tohum >> 17; tohum ^= tohum << 5;
        // Divides by 2^32 to get [0, 1), then maps the result to [−1, 1).
        return (tohum / 4294967296f) * 2 - 1;
    }

    // Komedon çıkarılırken: kısa "pit" tıkırtısı
    public static AudioClip Pit() => Yap("pit", 0.16f, (t, u) =>
        Gurultu() * Mathf.Exp(-t * 900) * 0.9f + Mathf.Sin(2 * Mathf.PI * (1900 - 9000 * t) * t) * Mathf.Exp(-t * 70) * 0.7f
        + Mathf.Sin(2 * Mathf.PI * 420 * t) * Mathf.Exp(-t * 45) * 0.5f);

    // Komedon eziliyorken (Sık): yükselen uğultu
    public static AudioClip Sikma() => Yap("sikma", 0.32f, (t, u) =>
    {
        // A half-sine over the clip, squared below, fades the sound in and out.
        float env = Mathf.Sin(Mathf.PI * u);
        float guru = Gurultu();
        float alcal = Mathf.Sin(2 * Mathf.PI * (160 + 120 * u) * t) * 0.35f;
        return ((guru * 0.35f) * (0.5f + 0.5f * Mathf.Sin(t * 260)) + alcal) * env * env;
    });

    // Vakum gürültüsü (sürekli, alçak): fan sesi
    public static AudioClip Vakum() => Yap("vakum", 1.0f, (t, u) =>
    {
        float guru = Gurultu();
        float ton = Mathf.Sin(2 * Mathf.PI * 310 * t) * 0.18f + Mathf.Sin(2 * Mathf.PI * 620 * t) * 0.08f;
        return (guru * 0.5f + ton) * (0.85f + 0.15f * Mathf.Sin(2 * Mathf.PI * 4 * t));
    });

    // Polisaj pervanesinin tiz vızıltısı (sürekli döngü)
    public static AudioClip Pervane() => Yap("pervane", 1.0f, (t, u) =>
    {
        float ton = 0;
        // Six harmonics of 180 Hz with amplitudes falling as 1/h².
        for (int h = 1; h <= 6; h++) ton += Mathf.Sin(180 * 2 * Mathf.PI * h * t) / (h * h);
        float guru = Gurultu() * 0.12f;
        return ton * (0.8f + 0.2f * Mathf.Sin(2 * Mathf.PI * 24 * t)) + guru;
    });

    // Buhar: alçak, yumuşak uğultu (sürekli)
    public static AudioClip Buhar() => Yap("buhar", 1.0f, (t, u) =>
        Gurultu() * (0.7f + 0.3f * Mathf.Sin(2 * Mathf.PI * 2 * t)) * 0.6f);

    // Buz: cam üzerinde kısa çatlama
    public static AudioClip Buz() => Yap("buz", 0.9f, (t, u) =>
    {
        float g = Gurultu();
        // Only noise samples beyond ±0.93 become clicks, which gives sparse, decaying impulses.
        float c = Mathf.Abs(g) > 0.93f ? Mathf.Sign(g) * Mathf.Exp(-t * 6) : 0;
        return c * 0.8f + (Mathf.Sin(2 * Mathf.PI * 2637 * t) + Mathf.Sin(2 * Mathf.PI * 3951 * t) * 0.6f) * Mathf.Exp(-t * 4.5f) * 0.35f;
    });

    // Kozmetik süngerinin sıkışı: düşük baslı yumuşak gürültü ve inici darbe.
    public static AudioClip Sap() => Yap("sap", 0.45f, (t, u) =>
        Gurultu() * Mathf.Exp(-t * 16) * 0.8f + Mathf.Sin(2 * Mathf.PI * (140 - 70 * u) * t) * Mathf.Exp(-t * 11) * 0.9f);

    // Losyon/tonerin sprey olmadan sıkılarak yayılması: yumuşak fısıltı.
    public static AudioClip Hisir() => Yap("hisir", 0.55f, (t, u) =>
        Gurultu() * Mathf.Sin(Mathf.PI * u) * (0.3f + 0.7f * u));

    // Parıltı: aynı anda değil, hafif gecikmeli tınılar.
    public static AudioClip Parilti() => Yap("parilti", 1.4f, (t, u) =>
    {
        float v = 0;
        float[] freq = { 1318, 1568, 1976, 2637, 3136 };
        for (int k = 0; k < freq.Length; k++)
        {
            // Each tone starts 0.09 s after the previous one.
            float a0 = k * 0.09f;
            if (t > a0) v += Mathf.Sin(2 * Mathf.PI * freq[k] * (t - a0)) * Mathf.Exp(-(t - a0) * 3.6f);
        }
        return v;
    });

    // Win kutlaması: arpej
    public static AudioClip Kazanma() => Yap("kazanma", 2.2f, (t, u) =>
    {
        float v = 0;
        float[] freq = { 523.25f, 659.25f, 783.99f, 1046.5f, 1318.5f };
        for (int k = 0; k < freq.Length; k++)
        {
            // Notes start 0.06 s apart, each with an added octave at 0.3 strength.
            float a0 = k * 0.06f;
            if (t > a0) v += (Mathf.Sin(2 * Mathf.PI * freq[k] * (t - a0)) + 0.3f * Mathf.Sin(2 * Mathf.PI * freq[k] * 2 * (t - a0))) * Mathf.Exp(-(t - a0) * 1.8f);
        }
        return v;
    });

    // Kısa süpürme
    public static AudioClip Vin() => Yap("vin", 0.5f, (t, u) =>
        Gurultu() * Mathf.Sin(Mathf.PI * u) * (0.4f + 0.6f * u));

    static AudioSource[] kanal;
    static int sira;

    /// <summary>
    /// Lazily creates three 2D sources on a persistent object, rebuilding them if the first is
    /// destroyed. Calls rotate through the sources, so a fourth call cuts off the first, and pitch
    /// varies randomly by ±3%.
    /// </summary>
    public static void Cal(AudioClip c, float ses = 1, float perde = 1)
    {
        if (!c) return;
        if (kanal == null || kanal[0] == null)
        {
            var go = new GameObject("KK_Sesler"); Object.DontDestroyOnLoad(go);
            kanal = new AudioSource[3];
            for (int i = 0; i < 3; i++) { kanal[i] = go.AddComponent<AudioSource>(); kanal[i].playOnAwake = false; kanal[i].spatialBlend = 0; }
        }
        var k = kanal[sira++ % 3];
        k.Stop(); k.clip = c; k.volume = ses; k.pitch = perde * Random.Range(0.97f, 1.03f); k.Play();
    }

    public static AudioSource Dongu(GameObject sahip, AudioClip c)
    {
        // Starts the loop at zero volume on the owner object, so it stays silent until the caller
        // raises the volume.
        var s = sahip.AddComponent<AudioSource>(); s.clip = c; s.loop = true; s.volume = 0; s.spatialBlend = 0; s.playOnAwake = false; s.Play();
        return s;
    }
}
}
