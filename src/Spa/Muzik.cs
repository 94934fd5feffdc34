/*
 * Synthesizes a 32-second stereo loop at 44100 Hz into an AudioClip once in Kur and plays it on a
 * new non-spatial, looping AudioSource. The clip layers four six-note chords that change every 8
 * seconds with crossfades, decaying sparkle tones at seeded random times and short rising chirps,
 * and then scales the result so its peak is 0.7. Duzey clamps the level to 0..1, and the source
 * volume is always that level times 0.55.
 */
namespace Spa
{
    using UnityEngine;

    // Fon müziği: dingin, üst üste binmiş pedal akorları, ara sıra pırıltılar
    // ve kısa cıvıltılar. Parça başta bir kez üretilir ve döngüye girer.
    public class Muzik : MonoBehaviour
    {
        public static Muzik Ornek;

        AudioSource kaynak;
        /// <summary>
        /// E.g. the default level of 0.35 gives a source volume of 0.1925.
        /// </summary>
        public float Duzey { get => duzey; set { duzey = Mathf.Clamp01(value); if (kaynak) kaynak.volume = duzey * 0.55f; } }
        float duzey = 0.35f;

        public void Kur(float baslangic)
        {
            Ornek = this;
            duzey = baslangic;
            kaynak = gameObject.AddComponent<AudioSource>();
            kaynak.clip = Uret();
            kaynak.loop = true;
            kaynak.spatialBlend = 0f;
            kaynak.volume = duzey * 0.55f;
            kaynak.playOnAwake = false;
            kaynak.Play();
        }

        void OnDestroy() { if (Ornek == this) Ornek = null; }

        static AudioClip Uret()
        {
            // n counts stereo frames, and s interleaves left and right samples, so it holds 2n
            // values.
            int n = 44100 * 32; // 32 sn döngü
            var s = new float[n * 2];
            float[][] akorlar = {
                new[] {110f, 164.81f, 220f, 277.18f, 329.63f, 493.88f},
                new[] {92.5f, 138.59f, 220f, 277.18f, 329.63f, 415.30f},
                new[] {73.42f, 146.83f, 220f, 277.18f, 369.99f, 440f},
                new[] {82.41f, 123.47f, 220f, 246.94f, 329.63f, 440f},
            };
            float[] pirilti = {440f, 493.88f, 554.37f, 659.25f, 739.99f, 880f, 987.77f, 1108.73f};
            // The fixed seed makes the sparkle and chirp timings the same on every run.
            var rnd = new System.Random(3);
            var yildizlar = new System.Collections.Generic.List<(float t, float f, float g)>();
            // Sparkles start at 1.2 s, are spaced 1.6 to 4.0 s apart, and each has a gain of 0.10
            // to 0.16.
            for (float t = 1.2f; t < 30.5f; t += 1.6f + (float)rnd.NextDouble() * 2.4f)
                yildizlar.Add((t, pirilti[rnd.Next(pirilti.Length)], 0.10f + 0.06f * (float)rnd.NextDouble()));
            var pikovalar = new System.Collections.Generic.List<float>();
            // Chirps start at 3 s and are spaced 4 to 9 s apart; each lasts 0.25 s, so all of them
            // end before 32 s.
            for (float t = 3f; t < 31f; t += 4f + (float)rnd.NextDouble() * 5f) pikovalar.Add(t);

            for (int i = 0; i < n; i++)
            {
                float t = i / 44100f;
                // her 8 saniyede bir akor (aralarda 1.5 sn yumuşak geçiş)
                int ak = (int)(t / 8f) % 4;
                // The crossfade runs from the previous chord, (ak + 3) % 4, to the current one
                // over 1.5 s; at t = 0 it fades in from chord 3, which ends the loop, so the loop
                // seam continues smoothly.
                float blend = Mathf.Clamp01((t - ak * 8f) / 1.5f); // öncekinden bu akora
                int ak2 = (ak + 3) % 4;
                float l = 0, r = 0;
                for (int k = 0; k < 6; k++)
                {
                    // The second partial is detuned 0.3% up here and 0.3% down for the outgoing
                    // chord, giving a slow beating.
                    float ses = Mathf.Sin(2 * Mathf.PI * akorlar[ak][k] * t) + 0.35f * Mathf.Sin(2 * Mathf.PI * akorlar[ak][k] * 1.003f * t);
                    float ses2 = Mathf.Sin(2 * Mathf.PI * akorlar[ak2][k] * t) + 0.35f * Mathf.Sin(2 * Mathf.PI * akorlar[ak2][k] * 0.997f * t);
                    // The bass voice gets 0.55; the others get 0.32 / (1 + 0.15k), e.g. about 0.18
                    // for k = 5.
                    float kat = (ses * blend + ses2 * (1f - blend)) * (k == 0 ? 0.55f : 0.32f / (1 + k * 0.15f));
                    // Each voice swings slowly between 0.6 and 1.0 in level at its own rate, 0.07
                    // + 0.013k Hz.
                    float salinim = 0.8f + 0.2f * Mathf.Sin(2 * Mathf.PI * (0.07f + k * 0.013f) * t + k);
                    // Even voices lean left and odd voices lean right.
                    l += kat * salinim * (k % 2 == 0 ? 1f : 0.7f);
                    r += kat * salinim * (k % 2 == 0 ? 0.7f : 1f);
                }
                float yildiz = 0;
                foreach (var (yt, yf, yg) in yildizlar)
                {
                    float dt = t - yt;
                    // Each sparkle rings for 4 s, with a 5 ms attack from Min(1, dt * 200) and an
                    // exponential decay.
                    if (dt < 0 || dt > 4f) continue;
                    yildiz += (Mathf.Sin(2 * Mathf.PI * yf * dt) + 0.25f * Mathf.Sin(2 * Mathf.PI * yf * 2.01f * dt))
                              * Mathf.Exp(-dt * 1.4f) * yg * Mathf.Min(1f, dt * 200f);
                }
                // kısa cıvıltılar: yükselen, hızla sönen bir ton
                float piko = 0;
                foreach (float pt in pikovalar)
                {
                    float dd = t - pt;
                    if (dd < 0 || dd > 0.25f) continue;
                    // The frequency term rises with dd, so the pitch sweeps upward while the tone
                    // fades fast.
                    piko += Mathf.Sin(2 * Mathf.PI * (900f + 2200f * dd) * dd) * Mathf.Exp(-dd * 28f) * 0.08f;
                }
                // A 20 ms fade at each end brings both edges of the loop to zero.
                float filtre = Mathf.Min(1f, Mathf.Min(t, 32f - t) / 0.02f); // döngü geçişi tıklamasın
                s[i * 2] = (l * 0.11f + yildiz * 1.0f + piko) * filtre;
                s[i * 2 + 1] = (r * 0.11f + yildiz * 0.85f + piko * 1.2f) * filtre;
            }
            // tepe kontrolü
            float tepe = 0.0001f;
            // Starting from 0.0001 keeps a silent buffer from causing a division by zero.
            foreach (var v in s) tepe = Mathf.Max(tepe, Mathf.Abs(v));
            for (int i = 0; i < s.Length; i++) s[i] = s[i] / tepe * 0.7f;

            // Not streamed, so all samples are supplied at once through SetData.
            var clip = AudioClip.Create("KK_SpaMuzik", n, 2, 44100, false);
            clip.SetData(s, 0);
            return clip;
        }
    }
}
