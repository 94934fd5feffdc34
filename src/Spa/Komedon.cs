/*
 * Drives a pointer object that follows touch, mouse or keyboard input over a skin surface, snaps
 * onto marked points held by Noktalar, and squeezes a point once it has been held long enough. Kur
 * must run first: it sets the static Ornek, stores the resting pose, and builds a rotation that
 * lines up the model's handle with forward. Each Update reads one unified cursor through ImlecAl,
 * raycasts it into the scene, picks a target point, eases the transform toward a spot just above
 * it, and advances Ilerleme while the press holds. When Ilerleme reaches 1 it calls Noktalar.Sik
 * and notifies Yuz and Oyun.
 */
namespace Spa
{
    using UnityEngine;
    using UnityEngine.InputSystem;

    // Komedon: cildin üstüne parmakla basılır.
    // İmleç bir parmak gibi izler; işaretli bir noktaya yaklaşınca ona kapılır,
    // orada basılı tutunca nokta kabarır ve süre dolunca sıkılır.
    public class Komedon : MonoBehaviour
    {
        public static Komedon Ornek;
        const float YAKALAMA = 0.009f;    // odadaki işaretlerden birine bu kadar yaklaşınca kapılır
        const float SIKMA_SURE = 0.45f;   // nokta için basılı duruş süresi
        public static bool GirisKapali;
        public bool Temas { get; private set; }
        public bool HamGirdi { get; private set; }
        public bool Sikiyor { get; private set; }
        public Noktalar.Nokta Hedef { get; private set; }
        public Vector3 HedefP { get; private set; }
        public Vector3 HedefN { get; private set; }
        public float Ilerleme { get; private set; }

        Camera kam;
        Noktalar noktalar;
        Quaternion eksenTers;
        Vector3 bekleP;
        Quaternion bekleR;
        Vector2 sanalImlec; // son gerçek imleç/klavye/dokunuş konumu
        Vector2 sonFare;
        bool klavye;
        bool sanalTetik;
        Renderer[] govdeRend; // işaretçinin görünen parçaları
        bool gizli;
        float bastirma;   // yüzeyin bu kadarı "basılıyor" görünümüyle içeri çöker
        float sonPatlama = -9f;

        public void Kur(Camera c, Noktalar n)
        {
            Ornek = this; kam = c; noktalar = n;
            bekleP = transform.position; bekleR = transform.rotation;
            var sap = Bul(transform, "KC_Sap");
            // Local direction from the pivot to the handle's centre; forward is used when there is
            // no handle child.
            Vector3 ileri = sap ? transform.InverseTransformPoint(Merkez(sap)) : Vector3.forward;
            // Guards against a handle centred on the pivot, which would make the normalized
            // direction meaningless.
            if (ileri.sqrMagnitude <= 1e-8f) ileri = Vector3.forward;
            ileri.Normalize();
            // Uses right as the helper axis when ileri is nearly vertical, so the cross product
            // does not shrink toward zero.
            Vector3 yukari = Vector3.Cross(ileri, Mathf.Abs(ileri.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
            // Inverting the handle's look rotation means that LookRotation(dir, ust) * eksenTers
            // later in Update turns the handle itself to point along dir.
            eksenTers = Quaternion.Inverse(Quaternion.LookRotation(ileri, yukari));
            // Starts the virtual cursor at the horizontal centre, 60% of the way up the screen.
            sanalImlec = new Vector2(Screen.width * 0.5f, Screen.height * 0.6f);
            sonFare = Mouse.current != null ? Mouse.current.position.ReadValue() : Vector2.zero;
            var liste = new System.Collections.Generic.List<Renderer>();
            foreach (var r in GetComponentsInChildren<Renderer>())
                if (r.enabled) { liste.Add(r); r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On; }
            govdeRend = liste.ToArray();
        }

        /// <summary>
        /// Clears the static only if it still points here, so a newer instance is not dropped.
        /// </summary>
        void OnDestroy() { if (Ornek == this) Ornek = null; }

        /// <summary>
        /// Depth-first search that checks the node itself first and returns the first match in
        /// pre-order.
        /// </summary>
        static Transform Bul(Transform k, string ad)
        {
            if (!k) return null;
            if (k.name == ad) return k;
            foreach (Transform c in k)
            {
                var b = Bul(c, ad);
                if (b) return b;
            }
            return null;
        }
        static Vector3 Merkez(Transform t)
        {
            var r = t ? t.GetComponent<Renderer>() : null;
            // Renderer'sız objelerde bounds yerine transform'un kendi konumu kullanılır.
            return r ? r.bounds.center : (t ? t.position : Vector3.zero);
        }

        void Gizle(bool g)
        {
            // Does nothing when the state is unchanged or before Kur has filled govdeRend.
            if (g == gizli || govdeRend == null) return;
            gizli = g;
            foreach (var r in govdeRend) if (r) r.enabled = !g;
        }

        // Girdiyi tek bir imleç biçiminde okur: ekran konumu + basılı mı.
        bool ImlecAl(out Vector2 ekran, out bool basili)
        {
            ekran = default; basili = false;
            if (GirisKapali) return false;
            // In auto-test mode the cursor comes only from Sanal, and real devices are not read.
            if (OtoTest.Etkin)
            {
                ekran = sanalImlec;
                basili = sanalTetik;
                return true;
            }
            float dt = Time.unscaledDeltaTime;
            var k = Keyboard.current;
            var fare = Mouse.current;
            var dokunma = Touchscreen.current;

            // Dokunuş: gerçek parmak varsa o.
            if (dokunma != null && dokunma.primaryTouch.press.isPressed)
            { ekran = dokunma.primaryTouch.position.ReadValue(); klavye = false; sanalImlec = ekran; basili = true; return true; }

            // Klavye: WASD / yön tuşları iki boyutlu olarak, kare hızından bağımsız
            // (Time.unscaledDeltaTime).
            if (k != null)
            {
                var v = Vector2.zero;
                if (k.aKey.isPressed || k.leftArrowKey.isPressed) v.x -= 1;
                if (k.dKey.isPressed || k.rightArrowKey.isPressed) v.x += 1;
                if (k.wKey.isPressed || k.upArrowKey.isPressed) v.y += 1;
                if (k.sKey.isPressed || k.downArrowKey.isPressed) v.y -= 1;
                if (v != Vector2.zero)
                {
                    // On switching from mouse to keyboard, movement continues from the mouse's
                    // current position instead of jumping.
                    if (!klavye && fare != null)
                        sanalImlec = fare.position.ReadValue();
                    klavye = true;
                    // Speed is 0.16 screen heights per second, e.g. about 173 px/s at 1080 px
                    // high; normalizing keeps diagonals at the same speed.
                    sanalImlec += v.normalized * Screen.height * 0.16f * dt;
                    sanalImlec.x = Mathf.Clamp(sanalImlec.x, 0f, Screen.width);
                    sanalImlec.y = Mathf.Clamp(sanalImlec.y, 0f, Screen.height);
                }
                if (k.spaceKey.isPressed) basili = true; // klavyedeyken imleç oradadır
            }

            // Fare: belirgin hareket edince yeniden fareye geçilir. Tıklama her zaman sayılır.
            if (fare != null)
            {
                var p = fare.position.ReadValue();
                // A mouse move of more than 2 px (squared distance 4) takes control back from the
                // keyboard.
                if ((p - sonFare).sqrMagnitude > 4f) { klavye = false; sanalImlec = p; }
                sonFare = p;
                if (fare.leftButton.isPressed) basili = true;
                // In mouse mode the cursor is valid only while the window has focus.
                if (!klavye) { ekran = p; return Application.isFocused; }
            }
            ekran = sanalImlec;
            // Without touch or mouse control the cursor is valid only if keyboard mode is active;
            // a press can still be reported while this returns false.
            return klavye;
        }

        // Ekranda imlece yakın, görünür ve kameraya dönük işaretli noktayı bulur.
        Noktalar.Nokta EkrandaYakin(Vector2 ekran)
        {
            Noktalar.Nokta eniyi = null;
            // Search radius is 1.8% of screen height, kept squared, e.g. about 19.4 px at 1080 px
            // high.
            float e = Screen.height * 0.018f; e *= e;
            foreach (var n in noktalar.Tum)
            {
                // Skips points whose var flag is false or whose guc is below 0.5.
                if (!n.var || n.guc < 0.5f) continue;
                var w = noktalar.Dunya(n);
                var sc = kam.WorldToScreenPoint(w);
                // A non-positive z means the point is behind the camera.
                if (sc.z <= 0f) continue;
                // Drops points whose normal is turned more than roughly 78 degrees away from the
                // camera (dot below 0.2).
                if (Vector3.Dot(noktalar.DunyaN(n), (kam.transform.position - w).normalized) < 0.2f) continue;
                float d = ((Vector2)sc - ekran).sqrMagnitude;
                // The radius shrinks to each better match, so the closest point on screen wins.
                if (d < e) { e = d; eniyi = n; }
            }
            return eniyi;
        }

        public void Sanal(Vector2 p, bool bas) { sanalImlec = p; sanalTetik = bas; }

        void Update()
        {
            float dt = Time.deltaTime;

            bool v = ImlecAl(out Vector2 ekran, out bool dokunuyor);
            // Raw press, recorded before plan mode blanks v below.
            HamGirdi = v && dokunuyor;

            var gm = Oyun.Ornek;
            bool plan = gm && gm.PlandaMi;
            // Without an Oyun instance only Noktalar readiness matters.
            bool hazir = noktalar && noktalar.Hazir && !(gm && !gm.Oynaniyor);

            // In plan mode the cursor is ignored for contact and targeting, though HamGirdi still
            // reflects the press.
            if (plan) v = false;

            // planda işaretçi bekleme pozuna döner ve gizlenir
            if (plan && !gizli)
            { transform.SetPositionAndRotation(bekleP, bekleR); }
            Gizle(plan);

            RaycastHit vuru = default;
            // Raycasts up to 5 units from the camera through the cursor, ignoring triggers; Temas
            // is false whenever the cursor is invalid.
            Temas = v && kam && Physics.Raycast(kam.ScreenPointToRay(ekran),
                out vuru, 5f, 64, QueryTriggerInteraction.Ignore);

            // hedef: basılırken yakındaki hedef korunur; boşta — çok yakın bir işaret
            // varsa o, yoksa ekranda imlece yakın olan
            Noktalar.Nokta aday = null;
            if (Temas && hazir)
            {
                // While squeezing, the current target is kept as long as the hit point stays
                // within 0.0144 units of it, so the press does not jump to a neighbouring point.
                if (Sikiyor && Hedef != null && Hedef.var && (noktalar.Dunya(Hedef) - vuru.point).sqrMagnitude < 0.0144f * 0.0144f)
                    aday = Hedef;
                else aday = noktalar.EnYakin(vuru.point, YAKALAMA, null);
                // Falls back to a screen-space search when no point is close enough in 3D.
                if (aday == null) aday = EkrandaYakin(ekran);
            }
            // When the target changes, the old point's swelling is reset and progress restarts
            // from 0.
            if (aday != Hedef)
            {
                if (Hedef != null) noktalar.Kabart(Hedef, 0);
                Hedef = aday; Ilerleme = 0;
            }

            // Pozisyon: temas varsa hedef noktanın ya da vurulan yüzeyin hemen üstü,
            // yoksa bekleme pozu.
            Vector3 hedef; Quaternion aci;
            if (Temas)
            {
                // With a target the pointer snaps to the point and its normal, otherwise to the
                // raw hit.
                Vector3 yuzey = Hedef != null ? noktalar.Dunya(Hedef) : vuru.point;
                Vector3 normal = Hedef != null ? noktalar.DunyaN(Hedef) : vuru.normal;
                HedefP = yuzey;
                HedefN = normal;

                // üstünden, kameraya doğru hafif kayık açıyla
                Vector3 bak = (kam.transform.position - yuzey).normalized;
                // Tilts the approach direction toward the surface normal, the camera, and the
                // camera's right and down.
                Vector3 dir = (normal * 0.5f + bak * 0.35f +
                               kam.transform.right * 0.40f - kam.transform.up * 0.35f).normalized;
                Vector3 ust = Vector3.ProjectOnPlane(kam.transform.forward, dir);
                // Falls back to world up when the camera forward is almost parallel to dir.
                if (ust.sqrMagnitude < 1e-4f) ust = Vector3.ProjectOnPlane(Vector3.up, dir);
                aci = Quaternion.LookRotation(dir, ust.normalized) * eksenTers;
                // Hover height shrinks from 0.0028 at rest to 0.0004 when fully pressed.
                hedef = yuzey + normal * Mathf.Lerp(0.0028f, 0.0004f, bastirma);
            }
            else
            {
                hedef = bekleP;
                aci = bekleR;
            }

            // Exponential smoothing that does not depend on frame rate: at 60 fps k is about 0.31
            // in contact and about 0.095 otherwise.
            float k = 1f - Mathf.Exp(-(Temas ? 22f : 6f) * dt);
            transform.position = Vector3.Lerp(transform.position, hedef, k);
            transform.rotation = Quaternion.Slerp(transform.rotation, aci, k);

            // Sıkış: basılı tutuldu, parmak yerini kurdu.
            var eylem = HediyeEylem.Ornek;
            bool buharVarken = eylem && eylem.BuharAktif;
            // With steam active the hold time becomes 0.45 * 0.6 = 0.27 s.
            float sure = SIKMA_SURE * (buharVarken ? 0.6f : 1);
            // The pointer must have settled within 0.006 units of its target spot before a squeeze
            // counts.
            bool yerde = (transform.position - hedef).sqrMagnitude < 0.006f * 0.006f;
            // A 0.12 s cooldown after a successful squeeze stops the next point starting at once.
            Sikiyor = Temas && dokunuyor && Hedef != null && hazir && yerde
                      && Time.time - sonPatlama > 0.12f;
            if (Sikiyor)
            {
                // At 60 fps and 0.45 s this fills in about 27 frames; the swelling is clamped to
                // 0..1.
                Ilerleme += dt / sure;
                noktalar.Kabart(Hedef, Mathf.Clamp01(Ilerleme));
                if (Ilerleme >= 1f)
                {
                    var h = Hedef;
                    // While steam is on, the point's derin is capped at 1 before squeezing.
                    if (buharVarken && h.derin > 1) h.derin = 1;
                    // Progress resets whether or not Sik succeeds; only a success starts the
                    // cooldown and drops the target.
                    bool degdi = noktalar.Sik(h, null, 1f);
                    Ilerleme = 0;
                    if (degdi)
                    {
                        sonPatlama = Time.time;
                        Yuz.Ornek?.Irkil(0.35f);
                        Hedef = null;            // yerine yenisi kendi gelsin
                    }
                    else Yuz.Ornek?.Irkil(0.6f);
                    gm?.Girdi();
                }
            }
            else if (!dokunuyor) Ilerleme = Mathf.MoveTowards(Ilerleme, 0f, dt * 3f);

            // yüzey: basılınca içeri çöker, bırakınca eski haline döner
            bastirma = Mathf.MoveTowards(bastirma,
                Sikiyor ? Mathf.Clamp01(Ilerleme * 1.3f) : 0f, dt * 8f);

            // Oyun.Girdi is called every frame the raw press is held, plan mode included.
            if (HamGirdi) gm?.Girdi();
        }
    }
}
