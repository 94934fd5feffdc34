// Unity motorunun stand-in'i: oyuncu döngüsü (Oynatici: Unity oynatıcısının ev sahibi payı), zaman, uygulama, günlük, kayıtlar.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;

namespace UnityEngine
{
    public static class Oynatici
    {
        internal static readonly List<GameObject> tum = new();
        internal static readonly List<Behaviour> davranislar = new();
        internal static readonly List<Coroutine> rutinler = new();
        internal static bool kareSonu;
        internal static int iplik;   // döngü iş parçacığı (Unity'nin ana iş parçacığı)
        static readonly DonguBaglami baglam = new();

        static void Bagla() { SynchronizationContext.SetSynchronizationContext(baglam); iplik = Environment.CurrentManagedThreadId; }

        public static void SahneYuklendi()
        {
            Bagla();
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic || !Array.Exists(a.GetReferencedAssemblies(), r => r.Name == "UnityEngine")) continue;
                foreach (var t in a.GetTypes())
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.AfterSceneLoad)
                            try { m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                            catch (Exception e) { Debug.LogException(e); }
            }
        }

        public static void Kare()
        {
            Bagla();
            Time.Ilerle();
            baglam.Calistir();
            var l = davranislar.ToArray();
            foreach (var b in l) if (b.etkin && !b.basladi) { b.basladi = true; b.Cagir(Behaviour.M.Start); }
            foreach (var b in l) if (b.etkin && b.basladi) b.Cagir(Behaviour.M.Update);
            Rutinler(false);
            foreach (var b in l) if (b.etkin && b.basladi) b.Cagir(Behaviour.M.LateUpdate);
            Rutinler(true);
            ScreenCapture.Yaz();
            while (Object.silinecek.Count > 0)
            {
                var s = Object.silinecek.ToArray(); Object.silinecek.Clear();
                foreach (var o in s) if (!o.yok) o.Yoket();
            }
            davranislar.RemoveAll(b => b.yok);
            rutinler.RemoveAll(c => !c.Canli);
        }

        static void Rutinler(bool kareSonu)
        {
            Oynatici.kareSonu = kareSonu;
            foreach (var c in rutinler.ToArray()) if (c.Canli && c.Hazir(kareSonu)) c.Adim();
            Oynatici.kareSonu = false;
        }

        public static int Calistir()
        {
            var saat = System.Diagnostics.Stopwatch.StartNew();
            double sonraki = 0;
            while (!Application.cikis)
            {
                Kare();
                double simdi = saat.Elapsed.TotalSeconds;
                if (QualitySettings.vSyncCount > 0 && Time.captureFramerate == 0)
                {
                    sonraki = Math.Max(sonraki + 1 / 60.0, simdi - 0.1);
                    if (sonraki > simdi) Thread.Sleep(TimeSpan.FromSeconds(sonraki - simdi));
                }
                else sonraki = simdi;
            }
            foreach (var b in davranislar.ToArray()) if (b.etkin) b.Cagir(Behaviour.M.OnApplicationQuit);
            PlayerPrefs.Save();
            return Application.cikisKodu;
        }

        public static void Sifirla()
        {
            foreach (var g in tum.ToArray()) if (!g.yok && g.transform.ebeveyn is null) g.Yoket();
            tum.Clear(); davranislar.Clear(); rutinler.Clear(); Object.silinecek.Clear();
            baglam.Temizle();
            Time.Sifirla();
            Application.cikis = false; Application.cikisKodu = 0;
            InputSystem.Girdi.Sifirla();
            Screen.SetResolution(1080, 1920, false);
            QualitySettings.vSyncCount = 0;
            PlayerPrefs.Sifirla();
            ScreenCapture.Sifirla();
        }

        // Başka iş parçacıklarından gelen devamlar bir sonraki karenin başında döngüde koşar.
        sealed class DonguBaglami : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> q = new();
            public override void Post(SendOrPostCallback d, object s) { lock (q) q.Enqueue((d, s)); }
            public override void Send(SendOrPostCallback d, object s) => d(s);
            public override SynchronizationContext CreateCopy() => this;
            internal void Temizle() { lock (q) q.Clear(); }
            internal void Calistir()
            {
                (SendOrPostCallback, object)[] l;
                lock (q) { l = q.ToArray(); q.Clear(); }
                foreach (var (d, s) in l)
                    try { d(s); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public static class Time
    {
        static double t, ut;
        public static float time => (float)t;
        public static float unscaledTime => (float)ut;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1;
        public static int captureFramerate { get; set; }
        public static int frameCount { get; private set; }

        internal static void Ilerle()
        {
            frameCount++;
            // Each frame advances by a fixed 1/60 second, or 1/captureFramerate when that is set,
            // no matter how long the frame really took. In Unity, with captureFramerate at zero,
            // deltaTime follows the measured frame time.
            unscaledDeltaTime = captureFramerate > 0 ? 1f / captureFramerate : 1f / 60;
            deltaTime = unscaledDeltaTime * timeScale;
            ut += unscaledDeltaTime; t += deltaTime;
        }
        internal static void Sifirla()
        {
            t = ut = 0; deltaTime = unscaledDeltaTime = 0;
            frameCount = captureFramerate = 0; timeScale = 1;
        }
    }

    public enum LogType { Error, Warning = 2, Log, Exception }

    public static class Application
    {
        internal static bool cikis;
        internal static int cikisKodu;
        public static bool isPlaying => true;
        /// <summary>
        /// Always true in this stub. In Unity, isFocused turns false when the player window loses
        /// focus.
        /// </summary>
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }
        public static string absoluteURL => Environment.GetEnvironmentVariable("SPA_URL") ?? "";   // web derlemesinde sayfanın adresi
        public static string version
        {
            get
            {
                var s = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                return string.IsNullOrEmpty(s) ? "1.0" : s.Split('+')[0];
            }
        }
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("SPA_VERI");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "spa");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        /// <summary>
        /// Only logs the address. Unity passes it to the operating system so a browser or other
        /// handler opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode) { cikis = true; cikisKodu = exitCode; }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        // Unity'deki gibi yalnız ana (döngü) iş parçacığında.
        internal static void Bildir(string m, string y, LogType t)
        {
            if (Oynatici.iplik == 0 || Oynatici.iplik == Environment.CurrentManagedThreadId) logMessageReceived?.Invoke(m, y, t);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Yaz(message, LogType.Log);
        public static void LogWarning(object message) => Yaz(message, LogType.Warning);
        public static void LogError(object message) => Yaz(message, LogType.Error);
        public static void LogException(Exception e)
        {
            Console.Out.WriteLine(e);
            Application.Bildir(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
        }
        static void Yaz(object m, LogType t)
        {
            var s = m?.ToString() ?? "Null";
            Console.Out.WriteLine(t == LogType.Log ? s : t + ": " + s);
            Application.Bildir(s, "", t);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        /// <summary>
        /// Only stores the new size and ignores the fullscreen argument. Unity also resizes the
        /// actual window and applies the requested fullscreen mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public static class QualitySettings { public static int vSyncCount { get; set; } }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string k;
                try { k = File.ReadAllText("/etc/machine-id").Trim(); } catch (Exception) { k = Environment.MachineName; }
                return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(k))).ToLowerInvariant();
            }
        }
    }

    public struct FrameTiming { public double cpuFrameTime, gpuFrameTime; }
    public static class FrameTimingManager
    {
        /// <summary>
        /// Empty in this stub, so no timings are ever recorded. GetLatestTimings therefore always
        /// reports 0 frames and leaves the array untouched, whereas Unity fills it on platforms
        /// that support frame timing.
        /// </summary>
        public static void CaptureFrameTimings() { }
        public static uint GetLatestTimings(uint numFrames, FrameTiming[] timings) => 0;
    }

    // Boş görüntüler: pencere boyutunda siyah kare.
    public static class ScreenCapture
    {
        static readonly List<(string, int)> bekleyen = new();
        public static void CaptureScreenshot(string filename, int superSize = 1) => bekleyen.Add((filename, superSize));
        public static Texture2D CaptureScreenshotAsTexture(int superSize = 1)
        {
            int k = Math.Max(1, superSize);
            var t = new Texture2D(Screen.width * k, Screen.height * k, TextureFormat.RGBA32, false);
            Array.Fill(t.p, new Color32(0, 0, 0, 255));
            return t;
        }
        internal static void Yaz()
        {
            foreach (var (yol, k) in bekleyen)
                try { File.WriteAllBytes(yol, CaptureScreenshotAsTexture(k).EncodeToPNG()); }
                catch (Exception e) { Debug.LogError("ScreenCapture: " + e.Message); }
            bekleyen.Clear();
        }
        internal static void Sifirla() => bekleyen.Clear();
    }

    // persistentDataPath/PlayerPrefs.json: {"int":{…},"float":{…},"string":{…}}
    public static class PlayerPrefs
    {
        static Dictionary<string, object> d;
        static string Yol => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> D
        {
            get
            {
                if (d != null) return d;
                d = new();
                try
                {
                    if (!File.Exists(Yol)) return d;
                    var j = JsonNode.Parse(File.ReadAllText(Yol));
                    foreach (var (k, v) in j["int"]?.AsObject() ?? new()) d[k] = (int)v;
                    foreach (var (k, v) in j["float"]?.AsObject() ?? new()) d[k] = (float)v;
                    foreach (var (k, v) in j["string"]?.AsObject() ?? new()) d[k] = (string)v;
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs okunamadı: " + e.Message); }
                return d;
            }
        }
        public static int GetInt(string key, int defaultValue = 0) => D.TryGetValue(key, out var o) && o is int v ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => D.TryGetValue(key, out var o) && o is float v ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var o) && o is string v ? v : defaultValue;
        public static void SetInt(string key, int value) => D[key] = value;
        public static void SetFloat(string key, float value) => D[key] = value;
        public static void SetString(string key, string value) => D[key] = value;
        public static void DeleteKey(string key) => D.Remove(key);
        public static void Save()
        {
            if (d == null) return;
            JsonObject i = new(), f = new(), s = new();
            foreach (var (k, v) in d)
                if (v is int a) i[k] = a; else if (v is float b) f[k] = b; else s[k] = (string)v;
            File.WriteAllText(Yol, new JsonObject { ["int"] = i, ["float"] = f, ["string"] = s }.ToJsonString());
        }
        internal static void Sifirla() => d = null;
    }
}
