/*
 * Drives facial blend shapes and a small head and torso sway on one character. Kur must run first:
 * it finds the head and spine bones, maps each expression name to a blend shape index on every
 * skinned mesh that has one, and starts the face relaxed. Each frame, Update builds target weights
 * from the main or temporary expression plus blinking, a held eye close and a fading flinch, then
 * eases the current weights toward them and writes them through Uygula.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Spa
{
    public class Yuz : MonoBehaviour
    {
        public static Yuz Ornek;

        public static readonly string[] IFADE =
            { "Rahat", "GozKapali", "Gulumse", "Saskin", "Catik", "AgizAcik" };

        readonly List<Kanal> kanallar = new List<Kanal>();
        readonly float[] agirlik = new float[IFADE.Length];
        readonly float[] hedef = new float[IFADE.Length];

        string anaIfade = "Rahat";
        string geciciIfade;
        float geciciBitis;

        float kirpma, sonrakiKirpma;
        float irkilme, nefes, gozKapa;

        Transform kafa, govde;
        Quaternion kafaR0, govdeR0;

        public void Kur(Transform musteri, Transform kafaKemik)
        {
            Ornek = this;
            kafa = kafaKemik;
            // Prefers spine_03 and falls back to spine_02; if neither exists, only the head moves.
            govde = Bul(musteri, "spine_03") ?? Bul(musteri, "spine_02");
            if (kafa) kafaR0 = kafa.localRotation;
            if (govde) govdeR0 = govde.localRotation;

            foreach (var r in musteri.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                var m = r.sharedMesh;
                if (!m || m.blendShapeCount == 0) continue;
                var k = new Kanal { r = r };
                bool var = false;
                for (int i = 0; i < IFADE.Length; i++)
                {
                    k.indeks[i] = -1;
                    for (int j = 0; j < m.blendShapeCount; j++)
                    {
                        string ad = m.GetBlendShapeName(j);
                        // A shape matches by exact name or a dotted suffix such as Mesh.Gulumse.
                        // The first match wins, and meshes with no matching shape are skipped.
                        if (ad == IFADE[i] || ad.EndsWith("." + IFADE[i]))
                        {
                            k.indeks[i] = j;
                            var = true;
                            break;
                        }
                    }
                }
                if (var) kanallar.Add(k);
            }
            Debug.Log("DRAVOLIN yüz: ifade kanalı " + kanallar.Count);
            // Starts fully at Rahat so the first frames don't blend in from a blank face.
            hedef[0] = 1; agirlik[0] = 1;
            Uygula();
            sonrakiKirpma = Time.time + 3f;
        }

        void OnDestroy()
        {
            if (Ornek == this) Ornek = null;
        }

        static Transform Bul(Transform k, string ad)
        {
            if (!k) return null;
            if (k.name == ad) return k;
            foreach (Transform c in k)
            {
                var s = Bul(c, ad);
                if (s) return s;
            }
            return null;
        }

        int No(string ad) => System.Array.IndexOf(IFADE, ad);

        public void Ana(string ad) => anaIfade = ad;

        public void Gecici(string ad, float sure)
        {
            // Overrides the main expression until Time.time passes geciciBitis, after which Update
            // clears it. A name not in IFADE gives no expression weight at all.
            geciciIfade = ad;
            geciciBitis = Time.time + sure;
        }

        public void GozKapa(bool k) => gozKapa = k ? 1f : 0f;

        public void Irkil(float guc = 1f) => irkilme = Mathf.Max(irkilme, guc);

        public void AnindaRahat()
        {
            for (int i = 0; i < IFADE.Length; i++) agirlik[i] = i == 0 ? 1f : 0f;
            Uygula();
        }

        void Update()
        {
            float dt = Time.deltaTime;
            for (int i = 0; i < hedef.Length; i++) hedef[i] = 0f;

            string ifade = geciciIfade != null && Time.time < geciciBitis ? geciciIfade : anaIfade;
            if (Time.time >= geciciBitis) geciciIfade = null;
            int no = No(ifade);
            if (no >= 0) hedef[no] = 1f;

            // Blink: kirpma jumps to 1 and falls to 0 in about 1/6 s, and sin(kirpma·π) rises then
            // falls, so the lids close to 0.85 at the midpoint. Index 1 is GozKapali and index 4
            // is Catik.
            if (Time.time > sonrakiKirpma)
            {
                kirpma = 1f;
                sonrakiKirpma = Time.time + Random.Range(3.5f, 7f);
            }
            kirpma = Mathf.MoveTowards(kirpma, 0f, dt * 6f);
            float kapak = Mathf.Sin(kirpma * Mathf.PI);
            hedef[1] = Mathf.Max(hedef[1], Mathf.Max(kapak * 0.85f, gozKapa));

            irkilme = Mathf.MoveTowards(irkilme, 0f, dt * 3f);
            hedef[1] = Mathf.Max(hedef[1], irkilme * 0.8f);
            hedef[4] = Mathf.Max(hedef[4], irkilme * 0.35f);

            for (int i = 0; i < agirlik.Length; i++)
            {
                // Frame-rate independent easing covers 1−exp(−h·dt) of the gap each frame; at 60
                // fps the eyes (h 14) close about 21% of it and the other shapes (h 4.5) about 7%.
                float h = i == 1 ? 14f : 4.5f;
                agirlik[i] = Mathf.Lerp(agirlik[i], hedef[i], 1f - Mathf.Exp(-h * dt));
            }
            Uygula();

            nefes += dt;
            // Flinch strength is squared, so a 0.5 flinch tilts the head only a quarter as far.
            // The 20 Hz sine adds a quick shake on top of the slow breathing sway.
            float ur = irkilme * irkilme;
            if (kafa)
                kafa.localRotation = kafaR0 * Quaternion.Euler(
                    Mathf.Sin(nefes * 0.9f) * 0.8f + ur * -2.5f,
                    Mathf.Sin(nefes * 0.31f) * 1.2f + ur * 1.5f * Mathf.Sin(Time.time * 20f),
                    0f);
            if (govde)
                govde.localRotation = govdeR0 * Quaternion.Euler(
                    Mathf.Sin(nefes * 1.25f) * 0.7f, 0f, 0f);
        }

        void Uygula()
        {
            foreach (var k in kanallar)
            {
                if (!k.r) continue;
                for (int i = 0; i < IFADE.Length; i++)
                    if (k.indeks[i] >= 0)
                        k.r.SetBlendShapeWeight(k.indeks[i], agirlik[i] * 100f);
            }
        }

        class Kanal
        {
            public SkinnedMeshRenderer r;
            public int[] indeks = new int[IFADE.Length];
        }
    }
}
