/*
 * Stand-in for the Unity engine, which no package registry serves: only the members called.
 * Nothing is drawn; asset bundles are plain-text listings (see stubs/daldanor).
 */
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => !a || !b ? !a == !b : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        internal virtual Object Clone() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object
        {
            var c = (T)original.Clone();
            c.name = original.name + "(Clone)";
            return c;
        }

        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            GameObject c = Instantiate(original);
            c.transform.SetParent(parent, worldPositionStays);
            return c;
        }

        public static void DestroyImmediate(Object o)
        {
            // Only marks the object destroyed and detaches a component from its GameObject; a
            // destroyed GameObject stays among its parent's children and keeps its components,
            // whereas Unity removes it from the hierarchy and destroys its components and
            // children.
            o.destroyed = true;
            (o as Component)?.gameObject.comps.Remove((Component)o);
        }
    }

    public class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        public int layer;
        public GameObject(string name) { this.name = name; Attach(new Transform()); }
        public Transform transform => (Transform)comps[0];

        private T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            comps.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = Attach(new T());
            // Awake runs at once, and only if T itself declares it non-public; Unity also calls a
            // public Awake, and then OnEnable and Start, none of which run here.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            comps.OfType<T>().Concat(transform.children.SelectMany(t => t.GetComponentsInChildren<T>(true))).ToArray();

        /// <summary>
        /// Components are copied member by member, so their fields that reference objects inside
        /// the original hierarchy still point there, whereas Unity's Instantiate remaps such
        /// references to the matching objects of the copy.
        /// </summary>
        internal override Object Clone()
        {
            var go = new GameObject(name) { layer = layer, comps = new List<Component>() };
            foreach (Component c in comps) go.Attach((Component)c.Clone());
            foreach (Transform t in transform.children) ((GameObject)t.gameObject.Clone()).transform.SetParent(go.transform, false);
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class MonoBehaviour : Component { }
    public class Collider : Component { }
    public class LODGroup : Component { }
    public class MeshFilter : Component { public Mesh sharedMesh; }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        public Rendering.ShadowCastingMode shadowCastingMode;
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition, localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.Euler(0f, 0f, 0f);
        public Transform parent { get; private set; }
        public Transform root => parent ? parent.root : this;

        /// <summary>
        /// worldPositionStays is ignored, so local position, rotation and scale are always kept,
        /// which Unity does only when it is false.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = p;
            p.children.Add(this);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 l = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent ? parent.TransformPoint(l) : l;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = Quaternion.Inverse(localRotation) * ((parent ? parent.InverseTransformPoint(p) : p) - localPosition);
            return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
        }

        internal override Object Clone()
        {
            var t = (Transform)base.Clone();
            t.parent = null;
            t.children = new List<Transform>();
            return t;
        }
    }

    public class Shader : Object
    {
        internal readonly string[] props;
        internal Shader(string name, string props) { this.name = name; this.props = props.Split(' '); }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values;
        private readonly HashSet<string> keywords;
        public Shader shader;
        public bool doubleSidedGI;

        public Material(Shader s) : this(s, s.props.ToDictionary(p => p, p => (object)null), new HashSet<string>()) { }
        public Material(Material m) : this(m.shader, new Dictionary<string, object>(m.values), new HashSet<string>(m.keywords)) { name = m.name; }

        private Material(Shader s, Dictionary<string, object> v, HashSet<string> k)
        {
            shader = s;
            values = v;
            keywords = k;
        }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public bool HasProperty(string p) => values.ContainsKey(p);
        /// <summary>
        /// A property the shader does not list throws KeyNotFoundException here and in GetTexture,
        /// where Unity does not throw.
        /// </summary>
        public float GetFloat(string p) => values[p] as float? ?? 0f;
        public Texture GetTexture(string p) => values[p] as Texture;
        public void SetFloat(string p, float v) => Set(p, v);
        public void SetColor(string p, Color v) => Set(p, v);
        public void SetTexture(string p, Texture v) => Set(p, v);
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        private void Set(string p, object v) { if (HasProperty(p)) values[p] = v; }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public void Apply() { }
    }

    public class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0], norms;
        private List<int[]> subs = new List<int[]>();
        public bool isReadable = true;
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms?.Clone(); set => norms = (Vector3[])value.Clone(); }
        public int subMeshCount => subs.Count;
        public int[] GetTriangles(int submesh) => (int[])subs[submesh].Clone();

        public Bounds bounds
        {
            get
            {
                var b = new Bounds(verts.FirstOrDefault(), Vector3.zero);
                foreach (Vector3 v in verts) b.Encapsulate(v);
                return b;
            }
        }

        internal override Object Clone()
        {
            var m = (Mesh)base.Clone();
            m.subs = new List<int[]>(subs);
            return m;
        }

        internal static Mesh Box(string name, int slots)
        {
            var m = new Mesh { name = name };
            var v = new List<Vector3>();
            var n = new List<Vector3>();
            for (int f = 0; f < 6; f++)
            {
                Vector3 a = Vector3.Axis(f / 2 + 1) * 0.5f, b = Vector3.Axis(f / 2 + 2) * 0.5f, c = Vector3.Axis(f / 2) * (f % 2 == 0 ? 0.5f : -0.5f);
                if (f < slots) m.subs.Add(new int[0]);
                int o = v.Count;
                m.subs[f % slots] = m.subs[f % slots].Concat(new[] { o, o + 1, o + 2, o, o + 2, o + 3 }).ToArray();
                v.AddRange(new[] { c - a - b, c + a - b, c + a + b, c - a + b });
                n.AddRange(Enumerable.Repeat(c * 2f, 4));
            }
            m.verts = v.ToArray();
            m.norms = n.ToArray();
            return m;
        }
    }

    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>
        /// Reads lines "texture NAME W H" (a blank white texture) and "model NAME CHILD:SLOTS ..."
        /// (named children that are unit boxes with SLOTS material slots); null when missing.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle();
            foreach (string[] f in File.ReadAllLines(path).Select(l => l.Split(' ')))
            {
                if (f[0] == "texture")
                {
                    var t = new Texture2D(int.Parse(f[2]), int.Parse(f[3])) { name = f[1] };
                    t.SetPixels(Enumerable.Repeat(Color.white, t.width * t.height).ToArray());
                    bundle.assets[f[1]] = t;
                    continue;
                }
                var model = new GameObject(f[1]);
                foreach (string[] c in f.Skip(2).Select(c => c.Split(':')))
                {
                    var child = new GameObject(c[0]);
                    child.transform.SetParent(model.transform, false);
                    child.AddComponent<MeshFilter>().sharedMesh = Mesh.Box(c[0], int.Parse(c[1]));
                    child.AddComponent<MeshRenderer>().sharedMaterials = new Material[int.Parse(c[1])];
                }
                bundle.assets[f[1]] = model;
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out Object o) ? o as T : null;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => Axis(1);
        internal static Vector3 Axis(int i) => new Vector3(i % 3 == 0 ? 1f : 0f, i % 3 == 1 ? 1f : 0f, i % 3 == 2 ? 1f : 0f);
        public float sqrMagnitude => x * x + y * y + z * z;
        /// <summary>
        /// Only an exact zero length gives zero here; Unity already returns zero below a length of
        /// 1e-5.
        /// </summary>
        public Vector3 normalized => sqrMagnitude > 0f ? this * (1f / (float)Math.Sqrt(sqrMagnitude)) : zero;
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1f;
        public static Vector3 operator *(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
    }

    public struct Quaternion
    {
        private System.Numerics.Quaternion q;

        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion { q = System.Numerics.Quaternion.CreateFromYawPitchRoll(y * Deg, x * Deg, z * Deg) };

        private const float Deg = (float)(Math.PI / 180.0);
        public static Quaternion Inverse(Quaternion r) => new Quaternion { q = System.Numerics.Quaternion.Inverse(r.q) };

        public static Vector3 operator *(Quaternion r, Vector3 v)
        {
            System.Numerics.Vector3 p = System.Numerics.Vector3.Transform(new System.Numerics.Vector3(v.x, v.y, v.z), r.q);
            return new Vector3(p.X, p.Y, p.Z);
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size * 0.5f;

        public void Encapsulate(Vector3 p)
        {
            Vector3 lo = center - extents, hi = center + extents;
            lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
            hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
            center = (lo + hi) * 0.5f;
            size = hi - lo;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color black => new Color(0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color operator *(Color p, Color q) => new Color(p.r * q.r, p.g * q.g, p.b * q.b, p.a * q.a);
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c) =>
            string.Concat(new[] { c.r, c.g, c.b }.Select(f => ((int)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255f)).ToString("X2")));

        public static bool TryParseHtmlString(string html, out Color color)
        {
            int v = 0;
            // Only the form "#RRGGBB" parses here; Unity also takes #RGB, #RGBA, #RRGGBBAA and
            // colour names such as "red".
            bool ok = html.Length == 7 && html[0] == '#' && int.TryParse(html.Substring(1), NumberStyles.HexNumber, null, out v);
            color = new Color((v >> 16) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
            return ok;
        }
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public static class Random
    {
        private static readonly System.Random Rng = new System.Random();
        /// <summary>
        /// NextDouble gives [0, 1), so 1 is never returned, while Unity's value may be 1.
        /// </summary>
        public static float value => (float)Rng.NextDouble();
        /// <summary>
        /// System.Random.Next throws ArgumentOutOfRangeException when minInclusive exceeds
        /// maxExclusive, as a drop row with Min 3 and Max 1 would cause by calling Range(3, 2);
        /// Unity does not throw.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive) => Rng.Next(minInclusive, maxExclusive);
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// On is 0 here and Off, TwoSided and ShadowsOnly are missing; in Unity, Off is 0 and On is 1.
    /// </summary>
    public enum ShadowCastingMode { On }
    public enum CullMode { Off }
}
