// Stand-in for Unity's AssetBundle, reading the stand-in's own plain text bundle format instead of Unity's binary one.
//
// The first line is `UnityStandInBundle 1`; blank lines and '#' lines are skipped; every other line is `keyword [value]`
// and belongs to the nearest line above it that is indented less. Top-level assets: `material <name>` (shader <name>,
// float <property> <x>, color <property> <r> <g> <b> <a>) and `gameobject <name>` (position and scale <x> <y> <z>,
// active <bool>, child <name>, animator, meshfilter, meshrenderer, skinnedmeshrenderer, particlesystem; see the bundles
// in src/assets for what goes inside these). Asset names are matched ignoring case.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Stubs;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private readonly List<(Node n, SkinnedMeshRenderer r)> skinned = new List<(Node, SkinnedMeshRenderer)>();
        private Mesh cube;
        private bool unloaded;

        private sealed class Node
        {
            public int indent;
            public string key, value;
            public readonly List<Node> kids = new List<Node>();
        }

        // Null (with Unity's error line) when the file is missing or not in the stand-in's format.
        public static AssetBundle LoadFromFile(string path)
        {
            string[] lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
            if (lines.FirstOrDefault() != "UnityStandInBundle 1") { Debug.LogError($"Unable to read header from archive file: {path}"); return null; }
            var root = new Node { indent = -1 };
            var stack = new Stack<Node>(new[] { root });
            foreach (string raw in lines.Skip(1).Select(l => l.TrimEnd()))
            {
                string text = raw.TrimStart(' ');
                if (text.Length == 0 || text[0] == '#') continue;
                string[] kv = text.Split(new[] { ' ' }, 2);
                var n = new Node { indent = raw.Length - text.Length, key = kv[0], value = kv.Length > 1 ? kv[1].Trim() : "" };
                while (stack.Peek().indent >= n.indent) stack.Pop();
                stack.Peek().kids.Add(n);
                stack.Push(n);
            }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            bool was = Engine.BuildingAssets;
            Engine.BuildingAssets = true;
            try
            {
                // Materials first: the game objects' renderers name them.
                foreach (var n in root.kids.OrderBy(n => n.key != "material"))
                {
                    Object asset = n.key == "material" ? Material(n) : (Object)bundle.Object(n, null);
                    asset.name = n.value;
                    bundle.assets[n.value] = asset;
                }
            }
            finally { Engine.BuildingAssets = was; }
            return bundle;
        }

        // The same object on every call; null when missing, of another type, or the bundle is unloaded.
        public T LoadAsset<T>(string name) where T : Object => !unloaded && assets.TryGetValue(name, out var a) ? a as T : null;
        public void Unload(bool unloadAllLoadedObjects) => unloaded = true;

        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        private static Vector3 V(Node n) { var v = n.value.Split(' ').Select(F).ToArray(); return new Vector3(v[0], v[1], v[2]); }

        private static Material Material(Node n)
        {
            var m = new Material(null);
            foreach (var k in n.kids)
            {
                string[] w = k.value.Split(' ');
                if (k.key == "shader") m.shader = Shader.Find(k.value) ?? new Shader(k.value);
                else if (k.key == "float") m.SetFloat(w[0], F(w[1]));
                else if (k.key == "color") m.SetColor(w[0], new Color(F(w[1]), F(w[2]), F(w[3]), F(w[4])));
            }
            return m;
        }

        private GameObject Object(Node n, Transform parent)
        {
            var g = new GameObject(n.value);
            if (parent != null) g.transform.SetParent(parent, false);
            bool active = true;
            foreach (var k in n.kids)
                switch (k.key)
                {
                    case "position": g.transform.localPosition = V(k); break;
                    case "scale": g.transform.localScale = V(k); break;
                    case "active": active = k.value == "true"; break;
                    case "child": Object(k, g.transform); break;
                    case "animator":
                        // Inside: controller <name>, speedparameter <float parameter>, clip <name> <length in seconds> (one per clip).
                        var clips = k.kids.Where(c => c.key == "clip").Select(c =>
                        {
                            int sp = c.value.LastIndexOf(' ');
                            return new AnimationClip(c.value.Substring(0, sp), F(c.value.Substring(sp + 1)));
                        }).ToArray();
                        string controller = k.kids.LastOrDefault(c => c.key == "controller")?.value ?? g.name + "Controller";
                        string speed = k.kids.LastOrDefault(c => c.key == "speedparameter")?.value;
                        g.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(clips) { name = controller, speedParameter = speed };
                        break;
                    // The mesh is always the cube; renderers take `material <a material of this bundle>` lines.
                    case "meshfilter": g.AddComponent<MeshFilter>().sharedMesh = Cube(); break;
                    case "meshrenderer": g.AddComponent<MeshRenderer>().sharedMaterials = Materials(k); break;
                    case "skinnedmeshrenderer":
                        var r = g.AddComponent<SkinnedMeshRenderer>();
                        r.sharedMaterials = Materials(k);
                        r.sharedMesh = Cube();
                        skinned.Add((k, r));
                        break;
                    case "particlesystem":
                        var m = g.AddComponent<ParticleSystem>().main;
                        m.loop = false;
                        foreach (var p in k.kids)
                            if (p.key == "loop") m.loop = p.value == "true";
                            else if (p.key == "duration") m.duration = F(p.value);
                            else if (p.key == "simulationspeed") m.simulationSpeed = F(p.value);
                            else if (p.key == "startdelay") m.startDelay = F(p.value);
                            else if (p.key == "startlifetime") m.startLifetime = F(p.value);
                        break;
                }
            if (!active) g.SetActive(false);
            if (parent != null) return g;
            // Bones (`rootbone` and `bone` lines: paths from the asset's root object) resolve once its hierarchy exists.
            foreach (var (k, r) in skinned)
            {
                foreach (var b in k.kids.Where(b => b.key == "rootbone")) r.rootBone = g.transform.Find(b.value);
                r.bones = k.kids.Where(b => b.key == "bone").Select(b => g.transform.Find(b.value)).ToArray();
            }
            skinned.Clear();
            return g;
        }

        private Material[] Materials(Node n) => n.kids.Where(k => k.key == "material").Select(k => (Material)assets[k.value]).ToArray();

        // A unit cube centred on the origin: 24 vertices, one face normal each.
        private Mesh Cube()
        {
            if (cube != null) return cube;
            var v = new List<Vector3>(); var nr = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
            foreach (var f in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                Vector3 u = Mathf.Abs(f.y) > 0.5f ? Vector3.forward : Vector3.up, r = Vector3.Cross(u, f);
                int b = v.Count;
                for (int i = 0; i < 4; i++)
                {
                    float x = (i & 1) == 0 ? -0.5f : 0.5f, y = (i & 2) == 0 ? -0.5f : 0.5f;
                    v.Add(f * 0.5f + r * x + u * y); nr.Add(f); uv.Add(new Vector2(x + 0.5f, y + 0.5f));
                }
                t.AddRange(new[] { b, b + 1, b + 2, b + 1, b + 3, b + 2 });
            }
            cube = new Mesh { name = "Cube" };
            cube.SetVertices(v); cube.SetNormals(nr); cube.SetUVs(0, uv); cube.SetTriangles(t, 0);
            return cube;
        }
    }
}
