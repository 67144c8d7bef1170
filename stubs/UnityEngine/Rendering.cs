// Stand-in for Unity's rendering data (nothing is drawn in 3D): meshes, renderers, materials, shaders, textures, sprites, particle systems.
using System;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        private Vector2[][] uvs = new Vector2[8][];
        private Color[] cols = new Color[0];
        private int[] tris = new int[0];

        public Bounds bounds { get; set; }
        public void SetVertices(List<Vector3> v) => verts = v.ToArray();
        public void SetNormals(List<Vector3> n) => norms = n.ToArray();
        // The channel table is copied first, so an Instantiate copy keeps its own.
        public void SetUVs(int channel, List<Vector2> uv) { uvs = (Vector2[][])uvs.Clone(); uvs[channel] = uv.ToArray(); }
        public void SetColors(List<Color> c) => cols = c.ToArray();
        /// <summary>
        /// submesh is ignored, so each call replaces every triangle; Unity keeps a separate list
        /// for each submesh.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh, bool calculateBounds = true) { tris = t.ToArray(); if (calculateBounds) RecalculateBounds(); }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            Vector3 lo = verts[0], hi = verts[0];
            foreach (var v in verts) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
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
            norms = n.Select(v => v.normalized).ToArray();
        }
    }

    public sealed class MeshFilter : Component { public Mesh sharedMesh; }

    public class Renderer : Component
    {
        [SerializeField] private Material[] mats = new Material[0];
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        [field: SerializeField] public bool receiveShadows { get; set; } = true;
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { mats = mats.Length == 0 ? new Material[1] : (Material[])mats.Clone(); mats[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block.CopyFrom(properties);
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> registry = new Dictionary<string, Shader>();
        internal Shader(string name) { this.name = name; }
        public static Shader Find(string name) => registry.TryGetValue(name, out var s) && s ? s : null;
        // The game stand-in registers the shaders it ships; the one registered under name (made on the first call).
        internal static Shader Register(string name) => Find(name) ?? (registry[name] = new Shader(name));
    }

    public class Material : Object
    {
        private Dictionary<string, object> props = new Dictionary<string, object>();
        private Material owner;

        public Material(Shader shader) { this.shader = shader; owner = this; }
        // A MemberwiseClone (Instantiate) copies the property table before its first write.
        private void Set(string name, object value)
        {
            if (!ReferenceEquals(owner, this)) { props = new Dictionary<string, object>(props); owner = this; }
            props[name] = value;
        }
        private T Get<T>(string name) => props.TryGetValue(name, out var v) && v is T t ? t : default;

        public Shader shader { get; set; }
        public Color color => Get<Color>("_Color");
        public Texture mainTexture => Get<Texture>("_MainTex");
        public void SetFloat(string name, float value) => Set(name, value);
        public float GetFloat(string name) => Get<float>(name);
        public void SetColor(string name, Color value) => Set(name, value);
        public void SetTexture(string name, Texture value) => Set(name, value);
        public Texture GetTexture(string name) => Get<Texture>(name);
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public void SetFloat(string name, float value) => props[name] = value;
        public void SetColor(string name, Color value) => props[name] = value;
        internal void CopyFrom(MaterialPropertyBlock o) { props.Clear(); foreach (var kv in o.props) props[kv.Key] = kv.Value; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    // Nothing is simulated or drawn: the main module keeps its values, and there is nothing to stop.
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { constantMax = constant; }
            public float constantMax { get; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.m_Duration; set => ps.m_Duration = value; }
            public bool loop { get => ps.m_Looping; set => ps.m_Looping = value; }
            public MinMaxCurve startDelay { get => ps.m_StartDelay; set => ps.m_StartDelay = value; }
            public MinMaxCurve startLifetime { get => ps.m_StartLifetime; set => ps.m_StartLifetime = value; }
            public float simulationSpeed { get => ps.m_SimulationSpeed; set => ps.m_SimulationSpeed = value; }
        }

        [SerializeField] private float m_Duration = 5f, m_SimulationSpeed = 1f;
        [SerializeField] private bool m_Looping = true;
        [SerializeField] private MinMaxCurve m_StartDelay, m_StartLifetime = 5f;

        public MainModule main => new MainModule(this);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    // Every texture keeps Color32 pixels, row 0 at the bottom as in Unity.
    public class Texture : Object
    {
        internal int w, h;
        internal Color32[] px;
        private Texture owner;
        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        internal void Alloc(int width, int height) { w = width; h = height; px = new Color32[w * h]; owner = this; }
        // A MemberwiseClone (Instantiate) copies the pixels before its first write.
        internal Color32[] Writable() { if (!ReferenceEquals(owner, this)) { px = (Color32[])px.Clone(); owner = this; } return px; }
        // The index of a pixel; coordinates out of range are repeated or clamped by the wrap mode.
        internal int At(int x, int y) => Wrap(y, h) * w + Wrap(x, w);
        private int Wrap(int i, int n) => wrapMode == TextureWrapMode.Repeat ? (i % n + n) % n : Mathf.Clamp(i, 0, n - 1);
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Alloc(width, height); }
        public void SetPixel(int x, int y, Color color) => Writable()[At(x, y)] = color;
        public Color GetPixel(int x, int y) => px[At(x, y)];
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, Writable(), px.Length);
        public void Apply() { }

        // Copies from RenderTexture.active; rect in its pixels, bottom-up.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // A null active texture throws here; Unity reads from the screen instead.
            RenderTexture rt = RenderTexture.active;
            var p = Writable();
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    p[(destY + y) * w + destX + x] = rt.px[((int)source.y + y) * rt.w + (int)source.x + x];
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> free = new List<RenderTexture>();
        public static RenderTexture active { get; set; }
        private RenderTexture(int width, int height) { Alloc(width, height); }

        // Released temporaries of the same size are handed out again.
        public static RenderTexture GetTemporary(int width, int height)
        {
            int i = free.FindIndex(r => r.w == width && r.h == height && r);
            if (i < 0) return new RenderTexture(width, height) { name = "TempBuffer" };
            var t = free[i];
            free.RemoveAt(i);
            return t;
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (!free.Contains(temp)) free.Add(temp); }
    }

    public static class Graphics
    {
        // Nearest-neighbour scaling of the source's pixels into dest.
        public static void Blit(Texture source, RenderTexture dest)
        {
            var p = dest.Writable();
            // The source's filterMode is ignored, while Unity samples by it, bilinear by default.
            for (int y = 0; y < dest.h; y++)
                for (int x = 0; x < dest.w; x++)
                    p[y * dest.w + x] = source.px[(2 * y + 1) * source.h / (2 * dest.h) * source.w + (2 * x + 1) * source.w / (2 * dest.w)];
        }
    }

    public static class ImageConversion
    {
        // Decodes PNG/JPG/BMP/TGA/GIF; false (texture unchanged) when the bytes are no image.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            ImageResult img;
            // BMP, TGA and GIF bytes also load here; Unity's LoadImage takes PNG and JPG.
            try { img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            int w = img.Width, h = img.Height;
            tex.Alloc(w, h);
            for (int i = 0; i < w * h; i++)
            {
                int s = ((h - 1 - i / w) * w + i % w) * 4;
                tex.px[i] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
            }
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// pivot and pixelsPerUnit are dropped here; Unity keeps both on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite { texture = texture, rect = rect };
    }
}
