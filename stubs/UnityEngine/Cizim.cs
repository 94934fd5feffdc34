// Unity motorunun stand-in'i: kamera, ağlar, çiziciler, malzemeler, dokular, parçacıklar, animasyon. Hiçbir şey çizilmez.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Clamp = 1 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { sRGB = 2 }
    public enum WrapMode { Loop = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear }
    public enum ParticleSystemSimulationSpace { World = 1 }

    // Perspektif; fieldOfView dikey, en-boy oranı Screen'den. focalLength 24 mm yükseklikli sensöre göre.
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float focalLength
        {
            get => 12f / MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            set => fieldOfView = 2f * MathF.Atan(12f / value) * Mathf.Rad2Deg;
        }
        public float aspect => (float)Screen.width / Screen.height;
        float Yari => MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var t = transform;
            var v = Quaternion.Inverse(t.rotation) * (p - t.position);
            float h = Yari;
            return new((v.x / (v.z * h * aspect) + 1) * 0.5f * Screen.width, (v.y / (v.z * h) + 1) * 0.5f * Screen.height, v.z);
        }
        // Işın yakın düzlemden başlar (Unity'deki gibi).
        public Ray ScreenPointToRay(Vector3 s)
        {
            float h = Yari;
            var d = transform.rotation * new Vector3((2 * s.x / Screen.width - 1) * h * aspect, (2 * s.y / Screen.height - 1) * h, 1);
            return new Ray(transform.position + d * nearClipPlane, d);
        }
    }

    public class Mesh : Object
    {
        internal Vector3[] v = new Vector3[0], n = new Vector3[0];
        internal Vector2[] u = new Vector2[0];
        internal int[] t = new int[0];
        internal List<(string ad, float w, Vector3[] dv, Vector3[] dn)> sekil = new();

        public Vector3[] vertices { get => (Vector3[])v.Clone(); set => v = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])n.Clone(); set => n = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])u.Clone(); set => u = (Vector2[])value.Clone(); }
        public Bounds bounds { get; private set; }
        public int[] triangles { get => (int[])t.Clone(); set { t = (int[])value.Clone(); RecalculateBounds(); } }
        public void RecalculateBounds()
        {
            if (v.Length == 0) { bounds = default; return; }
            var b = new Bounds(v[0], Vector3.zero);
            foreach (var p in v) b.Encapsulate(p);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var y = new Vector3[v.Length];
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                var f = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
                y[t[i]] += f; y[t[i + 1]] += f; y[t[i + 2]] += f;
            }
            for (int i = 0; i < y.Length; i++) y[i] = y[i].normalized;
            n = y;
        }
        public int blendShapeCount => sekil.Count;
        public string GetBlendShapeName(int shapeIndex) => sekil[shapeIndex].ad;
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents) =>
            sekil = new(sekil) { (shapeName, frameWeight, (Vector3[])deltaVertices?.Clone(), (Vector3[])deltaNormals?.Clone()) };
    }

    public class Renderer : Component
    {
        Dictionary<string, object> blok;
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public Material sharedMaterial { get; set; }
        public void GetPropertyBlock(MaterialPropertyBlock p) => p.d = blok == null ? new() : new(blok);
        public void SetPropertyBlock(MaterialPropertyBlock p) => blok = new(p.d);
        internal virtual Mesh Ag => GetComponent<MeshFilter>()?.sharedMesh;
        public Bounds bounds
        {
            get
            {
                var m = Ag;
                return m ? m.bounds.Donustur(transform) : new Bounds(transform.position, Vector3.zero);
            }
        }
    }
    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> agirlik = new();
        public Mesh sharedMesh { get; set; }
        internal override Mesh Ag => sharedMesh;
        public void SetBlendShapeWeight(int index, float value) => agirlik[index] = value;
        public float GetBlendShapeWeight(int index) => agirlik.TryGetValue(index, out var a) ? a : 0;
        // Kemik yok: sonuç, ağırlıklı şekil farklarıyla sharedMesh'tir; useScale false ise dönüşümün ölçeği uygulanır
        // (Unity gibi: konum ve dönüş çıkarılır, ölçek kalır).
        public void BakeMesh(Mesh mesh) => BakeMesh(mesh, false);
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            var s = sharedMesh;
            var v = (Vector3[])s.v.Clone(); var n = (Vector3[])s.n.Clone();
            foreach (var (i, w) in agirlik)
            {
                if (i >= s.sekil.Count || w == 0) continue;
                var (_, fw, dv, dn) = s.sekil[i];
                float k = w / fw;
                for (int j = 0; j < v.Length; j++)
                {
                    if (dv != null) v[j] += dv[j] * k;
                    if (dn != null && j < n.Length) n[j] += dn[j] * k;
                }
            }
            if (!useScale)
            {
                var o = transform.lossyScale;
                for (int j = 0; j < v.Length; j++) v[j] = Vector3.Scale(v[j], o);
                for (int j = 0; j < n.Length; j++) n[j] = new Vector3(n[j].x / o.x, n[j].y / o.y, n[j].z / o.z).normalized;
            }
            mesh.v = v; mesh.n = n; mesh.u = s.u; mesh.t = s.t;
            mesh.RecalculateBounds();
        }
    }

    public class MeshFilter : Component { public Mesh sharedMesh { get; set; } }

    public class Material : Object
    {
        internal Dictionary<string, object> d = new();
        public Material(Shader shader) => this.shader = shader;
        public Shader shader { get; set; }
        public Color color { get => d.TryGetValue("_Color", out var c) ? (Color)c : default; set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => d[name] = value;
        public void SetFloat(string name, float value) => d[name] = value;
        public float GetFloat(string name) => d.TryGetValue(name, out var f) && f is float x ? x : 0;
        public void SetVector(string name, Vector4 value) => d[name] = value;
        public void SetTexture(string name, Texture value) => d[name] = value;
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<string, object> d = new();
        public void SetColor(string name, Color value) => d[name] = value;
        public void SetTexture(string name, Texture value) => d[name] = value;
    }

    // Gölgelendiriciler sanat: her ad için (adına bir kez) bir nesne.
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> tum = new();
        public static Shader Find(string name)
        {
            if (!tum.TryGetValue(name, out var s) || !s) tum[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        internal Color32[] p;
        static Texture2D siyah;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height;
            p = new Color32[width * height];
        }
        public static Texture2D blackTexture => siyah ??= new Texture2D(4, 4) { name = "BlackTexture" };

        public void SetPixels32(Color32[] colors) => Array.Copy(colors, p, p.Length);
        public Color32[] GetPixels32() => (Color32[])p.Clone();
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Satır 0 Unity'de alttadır, görüntü dosyalarında üstte.
        byte[] Ham()
        {
            var b = new byte[p.Length * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0, k = (height - 1 - y) * width * 4, s = y * width; x < width; x++, s++, k += 4)
                { var c = p[s]; b[k] = c.r; b[k + 1] = c.g; b[k + 2] = c.b; b[k + 3] = c.a; }
            return b;
        }
        internal static Texture2D Ham(byte[] b, int w, int h)
        {
            var t = new Texture2D(w, h);
            for (int y = 0; y < h; y++)
                for (int x = 0, k = (h - 1 - y) * w * 4, s = y * w; x < w; x++, s++, k += 4)
                    t.p[s] = new Color32(b[k], b[k + 1], b[k + 2], b[k + 3]);
            return t;
        }
        public byte[] EncodeToPNG()
        {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(Ham(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }
        public byte[] EncodeToJPG(int quality = 75)
        {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(Ham(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
            return ms.ToArray();
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        { this.width = width; this.height = height; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool Create() => true;
        public void Release() { }
        public void GenerateMips() { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public class GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    public class GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }
    public class Gradient
    {
        internal GradientColorKey[] renk; internal GradientAlphaKey[] alfa;
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { renk = colorKeys; alfa = alphaKeys; }
    }
    public class AnimationCurve
    {
        internal float t0, v0, t1, v1;
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new() { t0 = timeStart, v0 = valueStart, t1 = timeEnd, v1 = valueEnd };
    }

    public class AnimationClip : Object { }
    public class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool Play() => clip;
    }

    // Ayarları tutar; parçacık benzetimi yok.
    public class ParticleSystem : Component
    {
        bool loop = true, playOnAwake = true, sekilAcik = true, renkAcik, boyAcik;
        ParticleSystemSimulationSpace uzay;
        MinMaxGradient ilkRenk = new(Color.white), renk = new(Color.white);
        MinMaxCurve ilkBoyut = 1, yercekimi = 0, omur = 5, hiz = 5, oran = 10, boy = 1;
        int enCok = 1000;

        internal override void Eklendi() { if (!GetComponent<ParticleSystemRenderer>()) gameObject.AddComponent<ParticleSystemRenderer>(); }
        public void Play() { }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { }
        public void Emit(EmitParams emitParams, int count) { }

        public MainModule main => new(this);
        public EmissionModule emission => new(this);
        public ShapeModule shape => new(this);
        public ColorOverLifetimeModule colorOverLifetime => new(this);
        public SizeOverLifetimeModule sizeOverLifetime => new(this);

        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) => this.s = s;
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.uzay; set => s.uzay = value; }
            public MinMaxGradient startColor { get => s.ilkRenk; set => s.ilkRenk = value; }
            public MinMaxCurve startSize { get => s.ilkBoyut; set => s.ilkBoyut = value; }
            public MinMaxCurve gravityModifier { get => s.yercekimi; set => s.yercekimi = value; }
            public MinMaxCurve startLifetime { get => s.omur; set => s.omur = value; }
            public MinMaxCurve startSpeed { get => s.hiz; set => s.hiz = value; }
            public int maxParticles { get => s.enCok; set => s.enCok = value; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) => this.s = s;
            public MinMaxCurve rateOverTime { get => s.oran; set => s.oran = value; }
        }
        public struct ShapeModule
        {
            readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem s) => this.s = s;
            public bool enabled { get => s.sekilAcik; set => s.sekilAcik = value; }
        }
        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal ColorOverLifetimeModule(ParticleSystem s) => this.s = s;
            public bool enabled { get => s.renkAcik; set => s.renkAcik = value; }
            public MinMaxGradient color { get => s.renk; set => s.renk = value; }
        }
        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal SizeOverLifetimeModule(ParticleSystem s) => this.s = s;
            public bool enabled { get => s.boyAcik; set => s.boyAcik = value; }
            public MinMaxCurve size { get => s.boy; set => s.boy = value; }
        }

        public struct MinMaxCurve
        {
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) : this(constant, constant) { }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curveMultiplier = 0; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = 0; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new(constant);
        }
        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = default; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new(gradient);
        }
        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
        }
    }
}
