/*
 * Each Update adds the unscaled frame time to a running total, keeps the longest frame, and
 * averages CPU and GPU times from FrameTimingManager when a timing is returned. Once four seconds
 * have built up, it publishes these figures to the static fields, logs them with the screen size
 * and Noktalar.Aktif, and resets every accumulator.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Spa
{
    /// <summary>Kare ölçer: ortalama fps ve en kötü kare süresi, her 4 saniyede bir konsola ve SonFps'e yazılır.</summary>
    public class Olcum : MonoBehaviour
    {
        public static float SonFps;
        public static float SonEnKotuMs;
        public static float SonCpu, SonGpu;

        float t, enKotu;
        int kare;
        /// <summary>
        /// A one-element buffer reused every frame, so GetLatestTimings can fill it without
        /// allocating.
        /// </summary>
        readonly FrameTiming[] zaman = new FrameTiming[1];
        double cpuTop, gpuTop;
        int zSay;

        void Update()
        {
            var dt = Time.unscaledDeltaTime;
            t += dt; kare++;
            enKotu = Mathf.Max(enKotu, dt);
            FrameTimingManager.CaptureFrameTimings();
            if (FrameTimingManager.GetLatestTimings(1, zaman) > 0)
            {
                cpuTop += zaman[0].cpuFrameTime; gpuTop += zaman[0].gpuFrameTime; zSay++;
            }
            if (t < 4f) return;
            // The frame count is divided by the elapsed time, which slightly overshoots 4 s; for
            // example, 242 frames over 4.02 s gives 60.2 fps.
            SonFps = kare / t;
            SonEnKotuMs = enKotu * 1000f;
            // The value is -1 when no frame in the window returned a timing, to tell "no data"
            // apart from a real average.
            SonCpu = zSay > 0 ? (float)(cpuTop / zSay) : -1;
            SonGpu = zSay > 0 ? (float)(gpuTop / zSay) : -1;
            var o = Oyun.Ornek;
            Debug.Log(
                $"KK ölçüm: fps {SonFps:0.0}, en kötü kare {SonEnKotuMs:0.0} ms, cpu {SonCpu:0.0} ms, gpu {SonGpu:0.0} ms, ekran {Screen.width}x{Screen.height}, nokta {(o && o.Noktalar ? o.Noktalar.Aktif : -1)}");
            t = 0; kare = 0; enKotu = 0; cpuTop = gpuTop = 0; zSay = 0;
        }
    }
}
