// Unity motorunun stand-in'i: ses verisi ve ses kaynağı durumu (ses çıkışı yok).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] veri;
        int kanal;
        public float length { get; private set; }
        public int samples => veri.Length / kanal;
        public int channels => kanal;
        /// <summary>
        /// The stream argument is ignored in this stub, while Unity uses it to make a streamed
        /// clip; here the samples are always held in one array of lengthSamples × channels floats.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, kanal = channels, length = (float)lengthSamples / frequency, veri = new float[lengthSamples * channels] };
        // Klibin sonunu aşan veri başa sarar.
        public bool SetData(float[] data, int offsetSamples)
        {
            for (int i = 0, k = offsetSamples * kanal; i < data.Length; i++) veri[(k + i) % veri.Length] = data[i];
            return true;
        }
        public bool GetData(float[] data, int offsetSamples)
        {
            for (int i = 0, k = offsetSamples * kanal; i < data.Length; i++) data[i] = veri[(k + i) % veri.Length];
            return true;
        }
    }

    // Çalma süresi ölçeksiz zamanla izlenir: döngüsüz klip bitince isPlaying false olur.
    public class AudioSource : Behaviour
    {
        float vol = 1, bas = float.NaN;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1;
        public float spatialBlend { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying => !float.IsNaN(bas) && clip && (loop || (Time.unscaledTime - bas) * Mathf.Abs(pitch) < clip.length);
        public void Play() => bas = clip ? Time.unscaledTime : float.NaN;
        public void Stop() => bas = float.NaN;
        void OnEnable() { if (playOnAwake && clip) Play(); }
        void OnDisable() => Stop();
    }
}
