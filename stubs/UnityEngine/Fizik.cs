// Unity motorunun stand-in'i: ışın atışları, yalnız MeshCollider üçgenlerine (fizik motoru yok).
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    // Unity'deki gibi değer alanları: atanmamış bir vuruşun okunması derlenmez (CS0165).
    public struct RaycastHit
    {
        Vector3 p, n; float d; Collider c;
        public Vector3 point { get => p; set => p = value; }
        public Vector3 normal { get => n; set => n = value; }
        public float distance { get => d; set => d = value; }
        public Collider collider { get => c; internal set => c = value; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool vurdu = false;
            foreach (var g in Oynatici.tum)
            {
                if (!g.hAktif || (layerMask & (1 << g.layer)) == 0) continue;
                foreach (var c in g.bilesenler)
                    if (c is Collider k && k.enabled && !(k.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                        && k.Vur(ray, maxDistance, ref hitInfo))
                    { vurdu = true; maxDistance = hitInfo.distance; }
            }
            return vurdu;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            return direction != Vector3.zero && Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return enabled && go.hAktif && Vur(ray, maxDistance, ref hitInfo);
        }
        /// <summary>
        /// The base body never reports a hit, so a collider takes part in raycasts only if its
        /// class overrides this; in Unity every enabled collider shape can be hit by a raycast.
        /// </summary>
        internal virtual bool Vur(Ray r, float enCok, ref RaycastHit h) => false;
    }

    // Ağ atandığı anda alınır (Unity ağı o an pişirir); sonraki değişiklikler için yeniden atanmalı.
    public class MeshCollider : Collider
    {
        Mesh m; Vector3[] v; int[] t; Bounds b;
        public Mesh sharedMesh
        {
            get => m;
            set
            {
                m = value; v = m ? m.v : null; t = m ? m.t : null; b = default;
                if (v != null && v.Length > 0) { b = new Bounds(v[0], Vector3.zero); foreach (var p in v) b.Encapsulate(p); }
            }
        }
        internal override void Eklendi() { var f = GetComponent<MeshFilter>(); if (f) sharedMesh = f.sharedMesh; }

        // Yerel uzayda Möller–Trumbore; t dünya uzaklığıdır (dünya yönü birim, yerel yön dönüşümle ölçekli).
        internal override bool Vur(Ray r, float enCok, ref RaycastHit h)
        {
            if (v == null || t.Length == 0) return false;
            var tr = transform;
            var o = tr.InverseTransformPoint(r.origin); var d = tr.InverseTransformPoint(r.origin + r.direction) - o;
            if (!Kutu(o, d, enCok)) return false;
            int en = -1;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                var a = v[t[i]]; var e1 = v[t[i + 1]] - a; var e2 = v[t[i + 2]] - a;
                var p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (det <= 1e-20f) continue;   // arka yüz ya da dejenere
                var s = o - a;
                float bu = Vector3.Dot(s, p) / det;
                if (bu < 0 || bu > 1) continue;
                var q = Vector3.Cross(s, e1);
                float bv = Vector3.Dot(d, q) / det;
                if (bv < 0 || bu + bv > 1) continue;
                float tt = Vector3.Dot(e2, q) / det;
                if (tt < 0 || tt > enCok) continue;
                enCok = tt; en = i;
            }
            if (en < 0) return false;
            var a0 = tr.TransformPoint(v[t[en]]);
            h.point = r.origin + r.direction * enCok;
            h.distance = enCok;
            h.normal = Vector3.Cross(tr.TransformPoint(v[t[en + 1]]) - a0, tr.TransformPoint(v[t[en + 2]]) - a0).normalized;
            h.collider = this;
            return true;
        }
        bool Kutu(Vector3 o, Vector3 d, float enCok)
        {
            float g = 0, c = float.PositiveInfinity;
            var mn = b.min; var mx = b.max;
            for (int i = 0; i < 3; i++)
            {
                float e = (mx[i] - mn[i]) * 1e-4f + 1e-6f;
                if (MathF.Abs(d[i]) < 1e-12f) { if (o[i] < mn[i] - e || o[i] > mx[i] + e) return false; continue; }
                float t1 = (mn[i] - e - o[i]) / d[i], t2 = (mx[i] + e - o[i]) / d[i];
                g = MathF.Max(g, MathF.Min(t1, t2)); c = MathF.Min(c, MathF.Max(t1, t2));
            }
            return g <= c && g <= enCok;
        }
    }
}
