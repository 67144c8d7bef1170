// Stand-in for Unity's rendering data (nothing is drawn in 3D): meshes, renderers, materials, shaders, textures, sprites, particle systems.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        private Vector2[][] uvs = new Vector2[8][];
        private Color[] cols = new Color[0];
        private int[] tris = new int[0];
        private Bounds box;

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = Copy(value); } }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = Copy(value); }
        public Vector2[] uv { get => (Vector2[])(uvs[0] ?? new Vector2[0]).Clone(); set => SetUVs(0, value); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = Copy(value); }
        public int[] triangles { get => (int[])tris.Clone(); set => SetTriangles(value, 0); }
        public int vertexCount => verts.Length;
        public Bounds bounds { get => box; set => box = value; }

        private static T[] Copy<T>(IEnumerable<T> v) => v == null ? new T[0] : v.ToArray();
        public void SetVertices(List<Vector3> v) => verts = Copy(v);
        public void SetNormals(List<Vector3> n) => norms = Copy(n);
        public void SetUVs(int channel, List<Vector2> uv) => SetUVs(channel, (IEnumerable<Vector2>)uv);
        private void SetUVs(int channel, IEnumerable<Vector2> uv) { uvs = (Vector2[][])uvs.Clone(); uvs[channel] = Copy(uv); }
        public void SetColors(List<Color> c) => cols = Copy(c);
        public void SetTriangles(List<int> t, int submesh, bool calculateBounds = true) => SetTriangles(Copy(t), submesh, calculateBounds);
        public void SetTriangles(int[] t, int submesh, bool calculateBounds = true)
        {
            t = Copy(t);
            if (t.Length % 3 != 0 || t.Any(i => i < 0 || i >= verts.Length))
            {
                Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                return;
            }
            tris = t;
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { box = default; return; }
            Vector3 lo = verts[0], hi = verts[0];
            foreach (var v in verts) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            box = new Bounds((lo + hi) * 0.5f, hi - lo);
        }
        // Area-weighted face normals (Unity winding: clockwise seen from the front), summed per vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = verts[tris[i]], f = Vector3.Cross(verts[tris[i + 1]] - a, verts[tris[i + 2]] - a);
                n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }
        internal Mesh Duplicate()
        {
            return new Mesh { name = name + " Instance", verts = verts, norms = norms, uvs = (Vector2[][])uvs.Clone(), cols = cols, tris = tris, box = box };
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
        private Mesh own;
        // Like Unity, reading mesh gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get { if (sharedMesh != null && !ReferenceEquals(sharedMesh, own)) sharedMesh = own = sharedMesh.Duplicate(); return sharedMesh; }
            set => sharedMesh = own = value;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool rendererEnabled = true;
        [SerializeField] private Material[] mats = new Material[0];
        [SerializeField] private ShadowCastingMode shadows = ShadowCastingMode.On;
        [SerializeField] private bool receive = true;
        private Material[] owned;
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        public bool enabled { get => rendererEnabled; set => rendererEnabled = value; }
        public ShadowCastingMode shadowCastingMode { get => shadows; set => shadows = value; }
        public bool receiveShadows { get => receive; set => receive = value; }
        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; else mats = (Material[])mats.Clone(); mats[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = value == null ? new Material[0] : (Material[])value.Clone(); }
        // Reading material(s) gives this renderer its own copies, as in Unity.
        public Material material { get => Own().FirstOrDefault(); set => sharedMaterial = value; }
        public Material[] materials { get => (Material[])Own().Clone(); set => sharedMaterials = value; }
        private Material[] Own()
        {
            owned = owned ?? new Material[0];
            var m = (Material[])mats.Clone();
            for (int i = 0; i < m.Length; i++)
                if (m[i] != null && !owned.Contains(m[i])) m[i] = new Material(m[i]) { name = m[i].name + " (Instance)" };
            mats = m;
            owned = m;
            return mats;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { block.Clear(); if (properties != null) block.CopyFrom(properties); }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Clear(); dest.CopyFrom(block); }

        internal virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;
        // World axis-aligned box around the mesh bounds.
        public Bounds bounds
        {
            get
            {
                Mesh m = BoundsMesh;
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                Bounds b = m.bounds, w = new Bounds(transform.TransformPoint(b.min), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    w.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z)));
                return w;
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        internal override Mesh BoundsMesh => sharedMesh;
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> registry = new Dictionary<string, Shader>();
        internal Shader(string name) { this.name = name; }
        public static Shader Find(string name) { lock (registry) return name != null && registry.TryGetValue(name, out var s) && s ? s : null; }
        // The game stand-in registers the shaders it ships; the one registered under name (made on the first call).
        internal static Shader Register(string name)
        {
            lock (registry) { if (!registry.TryGetValue(name, out var s) || !s) registry[name] = s = new Shader(name); return s; }
        }
    }

    public class Material : Object
    {
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private Material owner;

        public Material(Shader shader) { this.shader = shader; owner = this; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
            owner = this;
        }
        // A MemberwiseClone (Instantiate) copies the property tables before its first write.
        private void Own()
        {
            if (ReferenceEquals(owner, this)) return;
            floats = new Dictionary<string, float>(floats); colors = new Dictionary<string, Color>(colors); textures = new Dictionary<string, Texture>(textures);
            owner = this;
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetFloat(string name, float value) { Own(); floats[name] = value; }
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetColor(string name, Color value) { Own(); colors[name] = value; }
        public Color GetColor(string name) => colors.TryGetValue(name, out var v) ? v : default;
        public void SetTexture(string name, Texture value) { Own(); textures[name] = value; }
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var v) ? v : null;
        public bool HasProperty(string name) => floats.ContainsKey(name) || colors.ContainsKey(name) || textures.ContainsKey(name);
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var v) ? v : default;
        public void Clear() { floats.Clear(); colors.Clear(); }
        internal void CopyFrom(MaterialPropertyBlock o) { foreach (var kv in o.floats) floats[kv.Key] = kv.Value; foreach (var kv in o.colors) colors[kv.Key] = kv.Value; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    // Nothing is simulated: playing and emitting follow from the times of Play/Stop and the main module values.
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            [SerializeField] private float min, max;
            public MinMaxCurve(float constant) { min = max = constant; }
            public MinMaxCurve(float min, float max) { this.min = min; this.max = max; }
            public float constant { get => max; set => min = max = value; }
            public float constantMin { get => min; set => min = value; }
            public float constantMax { get => max; set => max = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient
        {
            [SerializeField] private Color c;
            public MinMaxGradient(Color color) { c = color; }
            public Color color { get => c; set => c = value; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
        public struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.m_Duration; set => ps.m_Duration = value; }
            public bool loop { get => ps.m_Looping; set => ps.m_Looping = value; }
            public MinMaxCurve startDelay { get => ps.m_StartDelay; set => ps.m_StartDelay = value; }
            public MinMaxCurve startLifetime { get => ps.m_StartLifetime; set => ps.m_StartLifetime = value; }
            public MinMaxCurve startSize { get => ps.m_StartSize; set => ps.m_StartSize = value; }
            public MinMaxGradient startColor { get => ps.m_StartColor; set => ps.m_StartColor = value; }
            public float simulationSpeed { get => ps.m_SimulationSpeed; set => ps.m_SimulationSpeed = value; }
            public bool playOnAwake { get => ps.m_PlayOnAwake; set => ps.m_PlayOnAwake = value; }
        }

        [SerializeField] private float m_Duration = 5f, m_SimulationSpeed = 1f;
        [SerializeField] private bool m_Looping = true, m_PlayOnAwake = true;
        [SerializeField] private MinMaxCurve m_StartDelay, m_StartLifetime = 5f, m_StartSize = 1f;
        [SerializeField] private MinMaxGradient m_StartColor = Color.white;
        // Set when the component is made (a clone: when it is instantiated); playOnAwake counts from then.
        private float playedAt = Time.time, stoppedAt = float.PositiveInfinity;
        private bool played;

        public MainModule main => new MainModule(this);
        private bool Started => (played || m_PlayOnAwake) && gameObject.activeInHierarchy && !Stubs.Engine.IsPrefab(gameObject);
        private float Age => (Time.time - playedAt) * m_SimulationSpeed;
        private float EmitEnd => m_Looping ? float.PositiveInfinity : m_StartDelay.constantMax + m_Duration;
        public bool isEmitting => Started && Time.time < stoppedAt && Age < EmitEnd;
        public bool isPlaying => Started && (Time.time < stoppedAt ? Age < EmitEnd + m_StartLifetime.constantMax
            : (Time.time - stoppedAt) * m_SimulationSpeed < m_StartLifetime.constantMax);

        private IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren)) if (!p.isPlaying || !p.isEmitting) { p.played = true; p.playedAt = Time.time; p.stoppedAt = float.PositiveInfinity; }
        }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmittingAndClear)
        {
            // StopEmitting lets the live particles finish; a system never playing stays stopped.
            foreach (var p in Systems(withChildren))
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear || !p.isPlaying) p.stoppedAt = float.NegativeInfinity;
                else if (Time.time < p.stoppedAt) p.stoppedAt = Time.time;
        }
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, DefaultHDR = 9 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    // Every texture keeps Color32 pixels, row 0 at the bottom as in Unity.
    public class Texture : Object
    {
        internal int w, h;
        internal Color32[] px = new Color32[0];
        private Texture owner;
        public virtual int width => w;
        public virtual int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        internal void Alloc(int width, int height)
        {
            if (width < 0 || height < 0) throw new ArgumentException($"Texture has out of range width / height ({width}x{height})");
            w = width; h = height; px = new Color32[w * h]; owner = this;
        }
        // A MemberwiseClone (Instantiate) copies the pixels before its first write.
        internal Color32[] Writable() { if (!ReferenceEquals(owner, this)) { px = (Color32[])px.Clone(); owner = this; } return px; }
        internal Color32 Sample(int x, int y) => w == 0 || h == 0 ? default : px[Wrap(y, h) * w + Wrap(x, w)];
        // Out-of-range coordinates are clamped or repeated by the wrap mode.
        internal int Wrap(int i, int n)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Repeat: return ((i % n) + n) % n;
                case TextureWrapMode.Mirror: { int p = ((i % (2 * n)) + 2 * n) % (2 * n); return p < n ? p : 2 * n - 1 - p; }
                case TextureWrapMode.MirrorOnce: return Mathf.Clamp(i < 0 ? -i - 1 : i, 0, n - 1);
                default: return Mathf.Clamp(i, 0, n - 1);
            }
        }
    }

    public sealed class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Alloc(width, height); format = textureFormat; }
        private bool Opaque => format == TextureFormat.RGB24 || format == TextureFormat.RGB565;
        private Color32 Store(Color32 c) { if (Opaque) c.a = 255; return c; }

        public void SetPixel(int x, int y, Color color) { if (w > 0 && h > 0) Writable()[Wrap(y, h) * w + Wrap(x, w)] = Store(color); }
        public Color GetPixel(int x, int y) => Sample(x, y);
        public Color32[] GetPixels32() => (Color32[])px.Clone();
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != w * h) throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the size of data available");
            var p = Writable();
            for (int i = 0; i < p.Length; i++) p[i] = Store(colors[i]);
        }
        public Color[] GetPixels() => px.Select(c => (Color)c).ToArray();
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != w * h) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data available");
            var p = Writable();
            for (int i = 0; i < p.Length; i++) p[i] = Store(colors[i]);
        }
        public void Apply() { }

        // The contents are lost, as Unity leaves them undefined.
        public bool Reinitialize(int width, int height) { Alloc(width, height); return true; }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { Alloc(width, height); this.format = format; return true; }
        public bool Resize(int width, int height) => Reinitialize(width, height);
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) => Reinitialize(width, height, format, hasMipMap);

        // Copies from RenderTexture.active (or, when none, the last finished screen frame); rect in its pixels, bottom-up.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture rt = RenderTexture.active;
            int sw = rt != null ? rt.w : Screen.width, sh = rt != null ? rt.h : Screen.height;
            int x0 = (int)source.x, y0 = (int)source.y, rw = (int)source.width, rh = (int)source.height;
            var p = Writable();
            for (int y = 0; y < rh; y++)
                for (int x = 0; x < rw; x++)
                {
                    int sx = x0 + x, sy = y0 + y, dx = destX + x, dy = destY + y;
                    if (sx < 0 || sy < 0 || sx >= sw || sy >= sh || dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    p[dy * w + dx] = Store(rt != null ? rt.px[sy * sw + sx] : Stubs.ScreenImage.Pixel(sx, sh - 1 - sy));
                }
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> free = new List<RenderTexture>();
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; }
        public int depth { get; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { Alloc(width, height); this.depth = depth; this.format = format; }

        // Released temporaries of the same size and format are handed out again.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            lock (free)
            {
                int i = free.FindIndex(r => r.w == width && r.h == height && r.depth == depthBuffer && r.format == format && r);
                if (i >= 0) { var r = free[i]; free.RemoveAt(i); return r; }
            }
            return new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp == null) return; lock (free) if (!free.Contains(temp)) free.Add(temp); }
    }

    public static class Graphics
    {
        // Nearest-neighbour scaling of the source's pixels into dest; a null dest (the screen) is not drawn.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source == null || dest == null || source.w == 0 || source.h == 0) return;
            var p = dest.Writable();
            for (int y = 0; y < dest.h; y++)
                for (int x = 0; x < dest.w; x++)
                    p[y * dest.w + x] = source.px[(2 * y + 1) * source.h / (2 * dest.h) * source.w + (2 * x + 1) * source.w / (2 * dest.w)];
        }
    }

    public static class ImageConversion
    {
        private static readonly object sync = new object();

        // Decodes PNG/JPG/BMP/TGA/GIF; false (texture unchanged) when the bytes are no image.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => LoadImage(tex, data);
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            if (data == null || data.Length == 0) return false;
            ImageResult img;
            try { lock (sync) img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null || img.Data == null) return false;
            tex.Reinitialize(img.Width, img.Height);
            int w = img.Width, h = img.Height;
            byte[] d = img.Data;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int s = ((h - 1 - y) * w + x) * 4;
                    tex.px[y * w + x] = new Color32(d[s], d[s + 1], d[s + 2], d[s + 3]);
                }
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex) => Png(tex.px, tex.w, tex.h, true);

        // Rows bottom-up (Unity's) or top-down to an RGBA PNG.
        internal static byte[] Png(Color32[] px, int w, int h, bool bottomUp)
        {
            var d = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color32 c = px[(bottomUp ? h - 1 - y : y) * w + x];
                    int o = (y * w + x) * 4;
                    d[o] = c.r; d[o + 1] = c.g; d[o + 2] = c.b; d[o + 3] = c.a;
                }
            using (var ms = new MemoryStream())
            {
                lock (sync) new ImageWriter().WritePng(d, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        // In pixels from the rect's bottom-left corner, as in Unity.
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError($"Could not create sprite ({rect.x}, {rect.y}, {rect.width}, {rect.height}) from a {texture.width}x{texture.height} texture.");
                return null;
            }
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }
}

namespace Stubs
{
    using UnityEngine;

    public static class Shaders
    {
        // For the game stand-in: the shader Shader.Find returns for name from now on.
        public static Shader Register(string name) => Shader.Register(name);
    }
}
