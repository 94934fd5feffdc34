// Unity motorunun stand-in'i: nesneler, GameObject, Transform, davranışlar ve eşyordamlar.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave = 61 }
    public enum Space { World, Self }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }
    public enum RuntimeInitializeLoadType { AfterSceneLoad }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) => this.header = header; }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) => this.tooltip = tooltip; }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType = RuntimeInitializeLoadType.AfterSceneLoad) => this.loadType = loadType;
        public RuntimeInitializeLoadType loadType { get; }
    }

    public class Object
    {
        static int sonId;
        int id = Interlocked.Increment(ref sonId);
        string ad = "";
        internal bool yok;   // yok edildi: == null ve if (o) false
        internal static readonly List<Object> silinecek = new();

        public string name
        {
            get => this is Component c ? c.gameObject.ad : ad;
            set { if (this is Component c) c.gameObject.ad = value; else ad = value; }
        }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.yok, bn = b is null || b.yok;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o is not null && !o.yok;
        public override bool Equals(object o) => o is Object x ? this == x : o is null && yok;
        public override int GetHashCode() => id;

        public static void Destroy(Object o) { if (o) silinecek.Add(o); }
        public static void DestroyImmediate(Object o) { if (o) o.Yoket(); }
        /// <summary>
        /// Empty body in this stub: nothing is marked to survive a scene change. Unity keeps the
        /// object and its hierarchy alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
        internal virtual void Yoket() => yok = true;

        internal Object Klon() { var k = (Object)MemberwiseClone(); k.id = Interlocked.Increment(ref sonId); return k; }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (var g in Oynatici.tum)
                if (g.hAktif) foreach (var c in g.bilesenler) if (c is T t) return t;
            return null;
        }
        public static T[] FindObjectsByType<T>(FindObjectsInactive f, FindObjectsSortMode s) where T : Object
        {
            var l = new List<T>();
            foreach (var g in Oynatici.tum)
                if (g.hAktif || f == FindObjectsInactive.Include) foreach (var c in g.bilesenler) if (c is T t) l.Add(t);
            return l.ToArray();
        }

        // Hiyerarşiyi bileşenleriyle kopyalar; kopyanın içine bakan başvurular kopyalara çevrilir.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var kaynak = original as GameObject ?? (original as Component)?.gameObject ?? throw new NotSupportedException("Instantiate: " + original);
            var h = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var l = new List<GameObject>(); kaynak.Topla(l);
            foreach (var g in l)
            {
                h[g] = g.Klon();
                foreach (var c in g.bilesenler) h[c] = c.Klon();
            }
            foreach (var k in h.Values) Eslestir(k, h);
            foreach (var g in l)
            {
                var k = (GameObject)h[g]; k.hAktif = false; Oynatici.tum.Add(k);
                foreach (var c in k.bilesenler) if (c is Behaviour b) b.Sifirla();
            }
            var kok = (GameObject)h[kaynak]; var tr = kok.transform;
            kok.name = kaynak.name + "(Clone)";
            tr.ebeveyn = null;
            if (parent) tr.SetParent(parent, false); else kok.Yay();
            return (T)h[original];
        }
        static void Eslestir(object k, Dictionary<Object, Object> h)
        {
            for (var t = k.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(k);
                    if (v is Object o) { if (h.TryGetValue(o, out var y)) f.SetValue(k, y); }
                    else if (v is IList l && (v is Array || v.GetType().IsGenericType))
                    {
                        var y = l is Array a ? (IList)a.Clone() : (IList)Activator.CreateInstance(v.GetType(), v);
                        for (int i = 0; i < y.Count; i++) if (y[i] is Object e && h.TryGetValue(e, out var m)) y[i] = m;
                        f.SetValue(k, y);
                    }
                }
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> bilesenler = new();
        internal Transform tr;
        internal bool hAktif = true;   // activeInHierarchy
        bool kendi = true;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            tr = new Transform { go = this };
            bilesenler.Add(tr);
            Oynatici.tum.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => tr;
        public int layer { get; set; }
        public bool activeSelf => kendi;
        public void SetActive(bool v) { if (kendi != v) { kendi = v; Yay(); } }

        // Hiyerarşideki etkinlik değiştiyse davranışlara bildirir, çocuklara yayar.
        internal void Yay()
        {
            bool y = kendi && (tr.ebeveyn is null || tr.ebeveyn.go.hAktif);
            if (y == hAktif) return;
            hAktif = y;
            foreach (var c in bilesenler.ToArray()) if (c is Behaviour b) b.Durumla();
            foreach (var c in tr.cocuklar.ToArray()) c.go.Yay();
        }

        internal void Topla(List<GameObject> l)
        {
            l.Add(this);
            foreach (var c in tr.cocuklar) c.go.Topla(l);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this;
            if (c is Transform yeni) { if (tr.GetType() != t) tr.Degistir(yeni); return tr; }
            bilesenler.Add(c);
            c.Eklendi();
            if (c is Behaviour b) { Oynatici.davranislar.Add(b); b.Durumla(); }
            return c;
        }

        public T GetComponent<T>() { foreach (var c in bilesenler) if (c is T t) return t; return default; }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>(); Cocuklarda(tr, includeInactive, l, true);
            return l.Count > 0 ? l[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>(); Cocuklarda(tr, includeInactive, l, false);
            return l.ToArray();
        }
        static bool Cocuklarda<T>(Transform t, bool pasif, List<T> l, bool ilk)
        {
            if (!pasif && !t.go.hAktif) return false;
            foreach (var c in t.go.bilesenler) if (c is T x) { l.Add(x); if (ilk) return true; }
            foreach (var c in t.cocuklar) if (Cocuklarda(c, pasif, l, ilk)) return true;
            return false;
        }

        public static GameObject Find(string name)
        {
            // This stub compares only each object's own name, so a name containing slashes is
            // never read as a parent/child path the way Unity's GameObject.Find reads it. As in
            // Unity, inactive objects are skipped.
            foreach (var g in Oynatici.tum) if (g.hAktif && g.name == name) return g;
            return null;
        }

        internal override void Yoket()
        {
            var l = new List<GameObject>(); Topla(l);
            foreach (var g in l) foreach (var c in g.bilesenler.ToArray()) if (c is Behaviour b) b.Devre();
            foreach (var g in l)
            {
                foreach (var c in g.bilesenler.ToArray()) c.Bitir();
                g.yok = true; g.hAktif = false;
                Oynatici.tum.Remove(g);
            }
            tr.ebeveyn?.cocuklar.Remove(tr);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.tr;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        internal virtual void Eklendi() { }   // AddComponent'ten hemen sonra (Awake'ten önce)
        internal virtual void Bitir() => yok = true;
        internal override void Yoket()
        {
            if (this is Transform) return;
            if (this is Behaviour b) b.Devre();
            Bitir();
            go.bilesenler.Remove(this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform ebeveyn;
        internal List<Transform> cocuklar = new();
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;
        internal Transform() { }

        // RectTransform gibi bir alt tür eklenince yerine geçer: ebeveyn, çocuklar, sıra ve yerel değerler korunur.
        internal void Degistir(Transform y)
        {
            y.ebeveyn = ebeveyn; y.cocuklar = cocuklar; y.lp = lp; y.lr = lr; y.ls = ls;
            if (ebeveyn is not null) ebeveyn.cocuklar[ebeveyn.cocuklar.IndexOf(this)] = y;
            foreach (var c in cocuklar) c.ebeveyn = y;
            go.tr = y; go.bilesenler[go.bilesenler.IndexOf(this)] = y;
            yok = true;
        }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 position
        {
            get => ebeveyn is null ? lp : ebeveyn.TransformPoint(lp);
            set => lp = ebeveyn is null ? value : ebeveyn.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => ebeveyn is null ? lr : ebeveyn.rotation * lr;
            set => lr = ebeveyn is null ? value : Quaternion.Inverse(ebeveyn.rotation) * value;
        }
        public Vector3 lossyScale => ebeveyn is null ? ls : Vector3.Scale(ebeveyn.lossyScale, ls);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Transform parent => ebeveyn;
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (!p) p = null;
            var (wp, wr, ws) = (position, rotation, lossyScale);
            ebeveyn?.cocuklar.Remove(this);
            ebeveyn = p;
            p?.cocuklar.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                ls = p is null ? ws : Bol(ws, p.lossyScale);
            }
            go.Yay();
        }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) lr *= q; else rotation = q * rotation;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = lp + lr * Vector3.Scale(ls, p);
            return ebeveyn is null ? v : ebeveyn.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (ebeveyn is not null) p = ebeveyn.InverseTransformPoint(p);
            return Bol(Quaternion.Inverse(lr) * (p - lp), ls);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        static Vector3 Bol(Vector3 v, Vector3 s) => new(s.x != 0 ? v.x / s.x : 0, s.y != 0 ? v.y / s.y : 0, s.z != 0 ? v.z / s.z : 0);

        public IEnumerator GetEnumerator() => cocuklar.ToArray().GetEnumerator();
    }

    public class Behaviour : Component
    {
        internal enum M { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit }
        static readonly Dictionary<Type, MethodInfo[]> mesajlar = new();
        bool acik = true;
        internal bool etkin, uyandi, basladi;   // OnEnable çağrıldı / Awake / Start

        public bool enabled { get => acik; set { if (acik != value) { acik = value; Durumla(); } } }

        internal void Durumla()
        {
            if (yok) return;
            if (!go.hAktif) { Devre(); (this as MonoBehaviour)?.Durdur(); return; }
            if (!uyandi) { uyandi = true; Cagir(M.Awake); }
            if (!acik) Devre();
            else if (!etkin) { etkin = true; Cagir(M.OnEnable); }
        }
        internal void Devre() { if (etkin) { etkin = false; Cagir(M.OnDisable); } }
        internal override void Bitir()
        {
            if (yok) return;
            if (uyandi) Cagir(M.OnDestroy);
            (this as MonoBehaviour)?.Durdur();
            yok = true;
        }
        internal void Sifirla() { etkin = uyandi = basladi = false; Oynatici.davranislar.Add(this); }

        // Unity mesajları adla bulunur (özel olanlar da).
        internal void Cagir(M m)
        {
            var t = GetType();
            if (!mesajlar.TryGetValue(t, out var a))
            {
                a = new MethodInfo[8];
                for (int i = 0; i < a.Length; i++)
                    for (var k = t; k != typeof(Component) && a[i] == null; k = k.BaseType)
                        a[i] = k.GetMethod(((M)i).ToString(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                mesajlar[t] = a;
            }
            var mi = a[(int)m];
            if (mi == null) return;
            try
            {
                var r = mi.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (r is IEnumerator e && this is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.hAktif)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine { it = routine, sahip = this };
            Oynatici.rutinler.Add(c);
            c.Adim();
            return c;
        }
        internal void Durdur() { foreach (var c in Oynatici.rutinler) if (ReferenceEquals(c.sahip, this)) c.bitti = true; }
    }

    public sealed class WaitForSeconds { internal float s; public WaitForSeconds(float seconds) => s = seconds; }
    public sealed class WaitForEndOfFrame { }
    public class AsyncOperation { internal volatile bool bitti; public bool isDone => bitti; }

    public sealed class Coroutine
    {
        internal IEnumerator it;
        internal MonoBehaviour sahip;
        internal bool bitti;
        internal Coroutine ust;   // bunun bitmesini bekleyen
        object bek; float hedef; int kare; bool kareSonunda;

        internal bool Canli => !bitti && !sahip.yok && sahip.go.hAktif;

        internal void Adim()
        {
            try
            {
                if (!it.MoveNext()) { Bitti(); return; }
                bek = it.Current;
            }
            catch (Exception e) { Debug.LogException(e); Bitti(); return; }
            kare = Time.frameCount; kareSonunda = Oynatici.kareSonu;
            if (bek is WaitForSeconds w) hedef = Time.time + w.s;
            if (bek is Coroutine c && !c.bitti) c.ust = this;
        }
        void Bitti()
        {
            bitti = true;
            var u = ust; ust = null;
            if (u != null && u.Canli && ReferenceEquals(u.bek, this)) u.Adim();
        }
        // Bu evrede (kare sonu ya da eşyordam evresi) sürmeye hazır mı?
        internal bool Hazir(bool kareSonu) => bek switch
        {
            WaitForEndOfFrame => kareSonu && (kare < Time.frameCount || !kareSonunda),
            _ when kareSonu || kare >= Time.frameCount => false,
            WaitForSeconds => Time.time >= hedef,
            Coroutine c => c.bitti,
            AsyncOperation a => a.isDone,
            _ => true,
        };
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;
        public string text { get; }
    }

    public static class Resources
    {
        /// <summary>
        /// Always returns null in this stub, whatever the path. Unity loads the asset stored under
        /// that path in a Resources folder and returns null only when no asset of type T is found
        /// there.
        /// </summary>
        public static T Load<T>(string path) where T : Object => null;
        /// <summary>
        /// Builds a new empty T whose only set value is its name, taken from the path. Unity
        /// returns the engine's actual built-in asset at that path.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }
}
