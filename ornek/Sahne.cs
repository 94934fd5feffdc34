using System;
using System.IO;
using UnityEngine;
using ObneRex;
using Spa;

namespace Ornek
{
    /// <summary>
    /// Yer tutucu sahne: Unity sahnesinin ve sanat varlıklarının yerine, kodun adıyla aradığı
    /// nesneler. Ağlar boş yer tutuculardır (elipsoit yüz, küçük kutular), dokular boştur.
    /// </summary>
    public static class Sahne
    {
        /// <summary>
        /// World position of the head. The spine, head, camera, props and plan points are all
        /// placed as offsets from this point.
        /// </summary>
        static readonly Vector3 KAFA = new Vector3(0, 1.6f, 0);
        // Yüzün yarıçapları: en, boy, derinlik. Yüz -Z yönüne, kameraya bakar.
        static readonly Vector3 YARI = new Vector3(0.08f, 0.11f, 0.09f);
        /// <summary>
        /// The mesh and material shared by every `Kutu` object. Both stay null until `Kur` assigns
        /// them, so `Kutu` must not be called before `Kur`.
        /// </summary>
        static Mesh kutu;
        static Material malz;

        /// <param name="sunucu">Kitin yerel deneme sunucusu (testler kendi sunucularını verir).</param>
        public static void Kur(string sunucu = "http://localhost:8200")
        {
            // These two must come before the first `Kutu` call, which attaches whatever `kutu` and
            // `malz` hold at that moment.
            kutu = KutuAgi();
            malz = new Material(Shader.Find("Universal Render Pipeline/Lit"));

            var grup = new GameObject("Musteri_Grubu").transform;
            var musteri = Cocuk("Musteri_01", grup, Vector3.zero);
            // The spine sits 0.2 below `KAFA` and the head 0.2 above the spine. With the group and
            // customer at the origin, the head therefore lands exactly on `KAFA` (0, 1.6, 0).
            var omurga = Cocuk("spine_03", musteri, KAFA - new Vector3(0, 0.2f, 0));
            var kafa = Cocuk("head", omurga, new Vector3(0, 0.2f, 0));
            // Yer imleri yüzün yüzeyinde: alın, çene, iki göz.
            Cocuk("Yi_Alin", kafa, Yuzeyde(0, 0.075f));
            // Trace for the chin: u = 1 − 0.095²/0.11² ≈ 0.254, and √u ≈ 0.504. That gives z ≈
            // −0.09 × 0.504 ≈ −0.045, on the camera-facing side of the face.
            Cocuk("Yi_Cene", kafa, Yuzeyde(0, -0.095f));
            Cocuk("Yi_GozL", kafa, Yuzeyde(-0.032f, 0.022f));
            Cocuk("Yi_GozR", kafa, Yuzeyde(0.032f, 0.022f));

            // Yüz: Deri sahneden gelen alanlarıyla uyansın diye nesne kapalı kurulur.
            var yuz = new GameObject("Yuz_Ten");
            yuz.SetActive(false);
            // `false` keeps the local position at zero, so the ellipsoid is centred on the head.
            yuz.transform.SetParent(kafa, false);
            var yr = yuz.AddComponent<SkinnedMeshRenderer>();
            yr.sharedMesh = Elipsoit();
            yr.sharedMaterial = malz;
            var deri = yuz.AddComponent<Deri>();
            deri.ten = new Texture2D(512, 512);
            deri.hedef = new Renderer[] { yr };
            // Activation happens only after `ten` and `hedef` are set.
            yuz.SetActive(true);
            Kutu("Sac_Kisa", kafa, new Vector3(0, 0.1f, 0.02f), new Vector3(0.17f, 0.05f, 0.19f));

            var kamera = new GameObject("Oyun_Kamerasi").AddComponent<Camera>();
            kamera.fieldOfView = 30;
            // The camera sits 0.9 in front of the head, on the −Z side. With its default rotation
            // it looks along +Z, straight at the face.
            kamera.transform.position = KAFA + new Vector3(0, 0, -0.9f);

            // This object has scale 0.006, so its children use that scale as their unit. `KC_Sap`
            // at local (0, 8, 0) with scale (1, 14, 1) ends up 0.048 above the rod's origin and
            // 0.084 tall in the world.
            var cubuk = Kutu("Komedon_Cubugu", null, KAFA + new Vector3(0.22f, -0.15f, -0.35f), Vector3.one * 0.006f);
            Kutu("KC_Sap", cubuk.transform, new Vector3(0, 8f, 0), new Vector3(1f, 14f, 1f));

            var esyalar = new GameObject("Esyalar").transform;
            // All props share the `Esyalar` origin 0.5 behind the head. They overlap there until
            // other code moves them.
            esyalar.position = KAFA + new Vector3(0, 0, 0.5f);
            // The robot's parts are given in robot units: at scale 0.06, `RB_Uc` at −0.6 sits
            // 0.036 below the robot's centre.
            var robot = Kutu("Robot", esyalar, Vector3.zero, Vector3.one * 0.06f).transform;
            Kutu("RB_Uc", robot, new Vector3(0, -0.6f, 0), Vector3.one * 0.2f);
            Kutu("RB_Vizor", robot, new Vector3(0, 0.1f, -0.5f), new Vector3(0.6f, 0.3f, 0.1f));
            Kutu("RB_Pervane_1", robot, new Vector3(0, 0.6f, 0), new Vector3(0.8f, 0.05f, 0.1f));
            var vakum = Kutu("Vakum", esyalar, Vector3.zero, Vector3.one * 0.01f).transform;
            Kutu("VK_Govde", vakum, new Vector3(0, 5f, 0), new Vector3(2.5f, 8f, 2.5f));
            Kutu("Salatalik", esyalar, Vector3.zero, new Vector3(0.03f, 0.03f, 0.004f));
            Kutu("Buz_Kupu", esyalar, Vector3.zero, Vector3.one * 0.02f);
            // Five food props with the same flat size, all at the same spot.
            foreach (var ad in new[] { "Cikolata", "Gazoz", "Patates", "Pizza", "Hamburger" })
                Kutu(ad, esyalar, Vector3.zero, new Vector3(0.04f, 0.01f, 0.04f));

            var buhar = Kutu("Buhar_Makinesi", null, KAFA + new Vector3(0.3f, -0.25f, -0.2f), Vector3.one * 0.08f).transform;
            // `BM_Agiz` is an empty marker inside the scaled box. Its world offset from the box
            // centre is (−0.04, 0.048, 0).
            Cocuk("BM_Agiz", buhar, new Vector3(-0.5f, 0.6f, 0));

            // Each plan point sits at `KAFA` plus the given offset and faces the head. The last
            // argument is stored as that point's `lens`.
            Plan("Plan_Yakin", new Vector3(0, 0.02f, -0.45f), 40);
            Plan("Plan_Yan", new Vector3(0.45f, 0.03f, -0.55f), 35);
            Plan("Plan_Genis", new Vector3(0, 0.08f, -1.5f), 28);

            // Kit: yerel deneme sunucusuna bağlanır, varsayılan ayarlar Ayarlar.json'dan.
            var kit = new GameObject("KKBaglanti");
            // The kit is built inactive for the same reason as the face: its fields are filled in
            // before it wakes.
            kit.SetActive(false);
            var kb = kit.AddComponent<KKBaglanti>();
            kb.oyunId = "spa";
            kb.yerelDeneme = true;
            kb.yerelSunucu = sunucu;
            // The file is read from the application base directory. If it is missing,
            // `File.ReadAllText` throws, and `Kur` stops here with the rest of the scene already
            // built.
            kb.ayarlarJson = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Ayarlar.json")));
            kit.SetActive(true);
        }

        /// <summary>
        /// Solves x²/a² + y²/b² + z²/c² = 1 for z on the front half. Points outside the face
        /// outline make u negative; `Max(0, u)` clamps them to z = 0 instead of producing NaN.
        /// </summary>
        static Vector3 Yuzeyde(float x, float y)
        {
            float u = 1f - x * x / (YARI.x * YARI.x) - y * y / (YARI.y * YARI.y);
            return new Vector3(x, y, -YARI.z * Mathf.Sqrt(Mathf.Max(0, u)));
        }

        /// <summary>
        /// Creates an empty named child at the given local position. A null `ata` leaves the object
        /// at scene root.
        /// </summary>
        static Transform Cocuk(string ad, Transform ata, Vector3 yer)
        {
            var t = new GameObject(ad).transform;
            t.SetParent(ata, false);
            t.localPosition = yer;
            return t;
        }

        /// <summary>
        /// Because `kutu` is a unit cube centred on the origin, `boy` is the box's actual size in
        /// its parent's space.
        /// </summary>
        static GameObject Kutu(string ad, Transform ata, Vector3 yer, Vector3 boy)
        {
            var t = Cocuk(ad, ata, yer);
            t.localScale = boy;
            t.gameObject.AddComponent<MeshFilter>().sharedMesh = kutu;
            t.gameObject.AddComponent<MeshRenderer>().sharedMaterial = malz;
            return t.gameObject;
        }

        static void Plan(string ad, Vector3 fark, float lens)
        {
            var t = new GameObject(ad).transform;
            t.position = KAFA + fark;
            // Points the object's forward axis from its own position toward the head.
            t.rotation = Quaternion.LookRotation(KAFA - t.position);
            t.gameObject.AddComponent<PlanNoktasi>().lens = lens;
        }

        /// <summary>Yüz ağı: uv'li elipsoit ve Yuz.IFADE adlarında boş karışım şekilleri.</summary>
        static Mesh Elipsoit()
        {
            // This produces a (40 + 1) × (30 + 1) = 1271 vertex grid. Columns k = 0 and k = 40
            // coincide in space but carry different u values, which forms the texture seam.
            const int EN = 40, BOY = 30;
            var v = new Vector3[(EN + 1) * (BOY + 1)];
            var n = new Vector3[v.Length];
            var uv = new Vector2[v.Length];
            for (int j = 0, i = 0; j <= BOY; j++)
                for (int k = 0; k <= EN; k++, i++)
                {
                    // Dikişi yüzün arkasına koymak için boylam arkadan (+Z) başlar.
                    float enlem = Mathf.PI * j / BOY, boylam = 2 * Mathf.PI * k / EN;
                    // At boylam = 0 the point lies on +Z, behind the face. At k = 20, boylam = π,
                    // so z = −sin(enlem): the front centre of the face, at u = 0.5.
                    var b = new Vector3(Mathf.Sin(enlem) * Mathf.Sin(boylam), Mathf.Cos(enlem), Mathf.Sin(enlem) * Mathf.Cos(boylam));
                    v[i] = Vector3.Scale(b, YARI);
                    // The normal is the ellipsoid's gradient direction. Since v = b·YARI, the
                    // gradient is proportional to b/YARI component-wise.
                    n[i] = new Vector3(b.x / YARI.x, b.y / YARI.y, b.z / YARI.z).normalized;
                    uv[i] = new Vector2(k / (float)EN, 1f - j / (float)BOY);
                }
            var u = new int[EN * BOY * 6];
            for (int j = 0, i = 0; j < BOY; j++)
                for (int k = 0; k < EN; k++)
                {
                    // `a` is the vertex at column k of row j, and `c` is the same column one row
                    // below. Each cell becomes two triangles.
                    int a = j * (EN + 1) + k, c = a + EN + 1;
                    // Unity'de ön yüz saat yönündedir (dışarıdan bakınca).
                    u[i++] = a; u[i++] = c; u[i++] = a + 1;
                    u[i++] = a + 1; u[i++] = c; u[i++] = c + 1;
                }
            var m = new Mesh { name = "Yuz_Yer_Tutucu", vertices = v, normals = n, uv = uv, triangles = u };
            var bos = new Vector3[v.Length];
            // Adds one frame per name at weight 100 with all-zero deltas. The names exist for
            // lookups, but setting them changes nothing visible.
            foreach (var ad in Yuz.IFADE) m.AddBlendShapeFrame(ad, 100f, bos, bos, bos);
            m.RecalculateBounds();
            return m;
        }

        static Mesh KutuAgi()
        {
            var v = new Vector3[8];
            // Bits 0, 1 and 2 of i pick the x, y and z half. For example, i = 5 (binary 101) gives
            // (0.5, −0.5, 0.5).
            for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
            var m = new Mesh { name = "Kutu", vertices = v };
            m.triangles = new[] { 0,2,1, 1,2,3, 4,5,6, 5,7,6, 0,1,4, 1,5,4, 2,6,3, 3,6,7, 0,4,2, 2,4,6, 1,3,5, 3,7,5 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
    }
}
