// Stand-in for Unity's AssetBundle, reading the stand-in's own plain text bundle format (below) instead of Unity's binary one.
//
// A UTF-8 text file. The first line is exactly `UnityStandInBundle 1`. Blank lines and lines starting with '#' are
// skipped. Every other line is `keyword [value]`; a line indented (spaces only) deeper than the one above belongs to it.
// Names run to the end of the line; numbers use '.' as the decimal point; booleans are true/false.
//
//   material <name>                     a material asset
//     shader <shader name>                the shader Shader.Find knows by that name, else one the bundle carries
//     float <property> <value>
//     color <property> <r> <g> <b> [<a>]  0..1, alpha 1 when left out
//   gameobject <name>                   a game object asset (a prefab, kept out of the scene)
//     position <x> <y> <z>                local; also: rotation <x> <y> <z> (Euler degrees), scale <x> <y> <z> or scale <s>
//     layer <n>  |  active <bool>  |  tag <tag>
//     child <name>                        a child game object: the same statements, one level deeper
//     animator                            inside: controller <name>; clip <name> <length in seconds> (one per clip)
//     meshfilter                          inside: mesh cube (the default; a unit cube is the only mesh)
//     meshrenderer                        inside: material <a material of this bundle> (one per slot)
//     skinnedmeshrenderer                 inside: material <name>, mesh cube, rootbone <path>, bone <path> (one per bone);
//                                         paths go from the asset's root object, e.g. Armature/hand.r
//     particlesystem                      inside: duration, startdelay, startlifetime, startsize, simulationspeed
//                                         <number> (or <min> <max> for the three start values); loop, playonawake <bool>
//
// Asset names are matched ignoring case, also as the paths GetAllAssetNames gives ("assets/<name>.prefab" / ".mat").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Stubs;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        public const string Magic = "UnityStandInBundle 1";
        private readonly List<(string name, string path, Object asset)> assets = new List<(string, string, Object)>();
        private bool unloaded;

        private AssetBundle() { }

        // Null (with Unity's error line) when the file is missing, unreadable or not in the stand-in's format.
        public static AssetBundle LoadFromFile(string path)
        {
            byte[] bytes;
            try { bytes = File.ReadAllBytes(path); }
            catch (Exception) { Debug.LogError($"Unable to open archive file: {path}"); return null; }
            string[] lines = null;
            try { lines = new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF').Split('\n'); } catch (ArgumentException) { }
            if (lines == null || lines[0].TrimEnd('\r') != Magic) { Debug.LogError($"Unable to read header from archive file: {path}"); return null; }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            var reader = new Reader(bundle);
            bool was = Engine.BuildingAssets;
            Engine.BuildingAssets = true;
            try { reader.Read(lines); return bundle; }
            catch (FormatException e)
            {
                foreach (var o in reader.made) DestroyImmediate(o, true);
                Debug.LogError($"Unable to read archive file {path}: {e.Message}");
                return null;
            }
            finally { Engine.BuildingAssets = was; }
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        // The same object on every call; null when missing, of another type, or the bundle is unloaded.
        public Object LoadAsset(string name, Type type)
        {
            if (unloaded || name == null || type == null) return null;
            foreach (var (n, p, asset) in assets)
            {
                if (!string.Equals(n, name, StringComparison.OrdinalIgnoreCase) && !string.Equals(p, name, StringComparison.OrdinalIgnoreCase)) continue;
                if (!asset) continue;
                if (type.IsInstanceOfType(asset)) return asset;
                if (asset is GameObject g && typeof(Component).IsAssignableFrom(type) && g.GetComponent(type) is Component c) return c;
            }
            return null;
        }
        public string[] GetAllAssetNames() => unloaded ? new string[0] : assets.Select(a => a.path).ToArray();

        // With true the objects loaded from the bundle are destroyed too.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var a in assets) if (a.asset) DestroyImmediate(a.asset, true);
            unloaded = true;
        }

        private sealed class Node
        {
            public int indent, line;
            public string key, value;
            public readonly List<Node> kids = new List<Node>();
        }

        private sealed class Reader
        {
            private readonly AssetBundle bundle;
            private readonly Dictionary<string, Material> materials = new Dictionary<string, Material>(StringComparer.OrdinalIgnoreCase);
            private Mesh cube;
            public readonly List<Object> made = new List<Object>();
            public Reader(AssetBundle bundle) { this.bundle = bundle; }

            private static FormatException Error(Node n, string what) => new FormatException($"line {n.line}: {what}");

            public void Read(string[] lines)
            {
                var root = new Node { indent = -1 };
                var stack = new Stack<Node>();
                stack.Push(root);
                for (int i = 1; i < lines.Length; i++)
                {
                    string raw = lines[i].TrimEnd('\r', ' ');
                    string text = raw.TrimStart(' ');
                    if (text.Length == 0 || text[0] == '#') continue;
                    var n = new Node { indent = raw.Length - text.Length, line = i + 1 };
                    if (text.Any(char.IsControl)) throw Error(n, "tab or control character");
                    int sp = text.IndexOf(' ');
                    n.key = (sp < 0 ? text : text.Substring(0, sp)).ToLowerInvariant();
                    n.value = sp < 0 ? "" : text.Substring(sp + 1).Trim();
                    while (stack.Peek().indent >= n.indent) stack.Pop();
                    stack.Peek().kids.Add(n);
                    stack.Push(n);
                }
                foreach (var n in root.kids.Where(n => n.key == "material")) { var m = Material(n); made.Add(m); Add(n, ".mat", materials[Name(n)] = m); }
                foreach (var n in root.kids)
                {
                    if (n.key == "gameobject") { GameObject g = Object(n, null); Add(n, ".prefab", g); Bones(g); }
                    else if (n.key != "material") throw Error(n, $"unknown asset kind '{n.key}' (material, gameobject)");
                }
            }

            private string Name(Node n)
            {
                if (n.value.Length == 0) throw Error(n, n.key + " needs a name");
                return n.value;
            }
            private void Add(Node n, string ext, Object asset)
            {
                if (bundle.assets.Any(a => string.Equals(a.name, n.value, StringComparison.OrdinalIgnoreCase))) throw Error(n, $"'{n.value}' declared twice");
                asset.name = n.value;
                bundle.assets.Add((n.value, "assets/" + n.value.ToLowerInvariant() + ext, asset));
            }

            private static float[] Numbers(Node n, int min, int max)
            {
                string[] parts = n.value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < min || parts.Length > max) throw Error(n, $"{n.key} takes {min}..{max} numbers");
                return parts.Select(p => float.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : throw Error(n, $"'{p}' is no number")).ToArray();
            }
            private static float Number(Node n) => Numbers(n, 1, 1)[0];
            private static bool Bool(Node n) => n.value == "true" ? true : n.value == "false" ? false : throw Error(n, $"'{n.value}' is not true or false");
            // The last word is a number, the rest a name.
            private static (string, float) Named(Node n)
            {
                int sp = n.value.LastIndexOf(' ');
                if (sp <= 0) throw Error(n, $"{n.key} takes a name and a number");
                var tail = new Node { line = n.line, key = n.key, value = n.value.Substring(sp + 1) };
                return (n.value.Substring(0, sp).Trim(), Number(tail));
            }

            private static Material Material(Node n)
            {
                Shader shader = null;
                var m = new Material(shader);
                foreach (var k in n.kids)
                {
                    switch (k.key)
                    {
                        case "shader": m.shader = Shader.Find(k.value) ?? new Shader(k.value); break;
                        case "float": { var (p, v) = Named(k); m.SetFloat(p, v); break; }
                        case "color":
                            {
                                int sp = k.value.IndexOf(' ');
                                if (sp <= 0) throw Error(k, "color takes a property and 3 or 4 numbers");
                                float[] c = Numbers(new Node { line = k.line, key = "color", value = k.value.Substring(sp + 1) }, 3, 4);
                                m.SetColor(k.value.Substring(0, sp), new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f));
                                break;
                            }
                        default: throw Error(k, $"unknown material statement '{k.key}'");
                    }
                    if (k.kids.Count > 0) throw Error(k.kids[0], "nothing may be nested here");
                }
                return m;
            }

            private GameObject Object(Node n, Transform parent)
            {
                var g = new GameObject(Name(n));
                if (parent != null) g.transform.SetParent(parent, false);
                else made.Add(g);
                bool active = true;
                foreach (var k in n.kids)
                {
                    switch (k.key)
                    {
                        case "position": { var v = Numbers(k, 3, 3); g.transform.localPosition = new Vector3(v[0], v[1], v[2]); break; }
                        case "rotation": { var v = Numbers(k, 3, 3); g.transform.localRotation = Quaternion.Euler(v[0], v[1], v[2]); break; }
                        case "scale": { var v = Numbers(k, 1, 3); if (v.Length == 2) throw Error(k, "scale takes 1 or 3 numbers"); g.transform.localScale = v.Length == 1 ? Vector3.one * v[0] : new Vector3(v[0], v[1], v[2]); break; }
                        case "layer": g.layer = (int)Number(k); break;
                        case "active": active = Bool(k); break;
                        case "tag": g.tag = Name(k); break;
                        case "child": Object(k, g.transform); continue;
                        case "animator": Animator(k, g); continue;
                        case "meshfilter": g.AddComponent<MeshFilter>().sharedMesh = Meshes(k); continue;
                        case "meshrenderer": g.AddComponent<MeshRenderer>().sharedMaterials = Materials(k); continue;
                        case "skinnedmeshrenderer":
                            {
                                var r = g.AddComponent<SkinnedMeshRenderer>();
                                r.sharedMaterials = Materials(k);
                                r.sharedMesh = Meshes(k);
                                skinned.Add((k, r));
                                continue;
                            }
                        case "particlesystem": Particles(k, g.AddComponent<ParticleSystem>()); continue;
                        default: throw Error(k, $"unknown game object statement '{k.key}'");
                    }
                    if (k.kids.Count > 0) throw Error(k.kids[0], "nothing may be nested here");
                }
                if (!active) g.SetActive(false);
                return g;
            }

            private void Animator(Node n, GameObject g)
            {
                var clips = new List<AnimationClip>();
                string name = g.name + "Controller";
                foreach (var k in n.kids)
                {
                    if (k.key == "controller") name = Name(k);
                    else if (k.key == "clip") { var (c, len) = Named(k); clips.Add(new AnimationClip(c, len) { name = c }); }
                    else throw Error(k, $"unknown animator statement '{k.key}'");
                }
                g.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(clips.ToArray()) { name = name };
            }

            private Mesh Meshes(Node n)
            {
                foreach (var k in n.kids)
                    if (k.key == "mesh" && !string.Equals(k.value, "cube", StringComparison.OrdinalIgnoreCase)) throw Error(k, $"unknown mesh '{k.value}' (cube)");
                    else if (n.key == "meshfilter" && k.key != "mesh") throw Error(k, $"unknown meshfilter statement '{k.key}'");
                return cube ?? (cube = Cube());
            }

            private Material[] Materials(Node n)
            {
                var list = new List<Material>();
                foreach (var k in n.kids)
                {
                    if (k.key == "material") list.Add(materials.TryGetValue(Name(k), out var m) ? m : throw Error(k, $"no material '{k.value}' in this bundle"));
                    else if (!(n.key == "skinnedmeshrenderer" && (k.key == "bone" || k.key == "rootbone")) && k.key != "mesh")
                        throw Error(k, $"unknown {n.key} statement '{k.key}'");
                }
                return list.ToArray();
            }

            // Bone paths resolve once the asset's whole hierarchy exists.
            private readonly List<(Node n, SkinnedMeshRenderer r)> skinned = new List<(Node, SkinnedMeshRenderer)>();
            private void Bones(GameObject root)
            {
                Transform Path(Node b) => root.transform.Find(Name(b)) ?? throw Error(b, $"no object '{b.value}' under {root.name}");
                foreach (var (k, r) in skinned)
                {
                    foreach (var b in k.kids.Where(b => b.key == "rootbone")) r.rootBone = Path(b);
                    r.bones = k.kids.Where(b => b.key == "bone").Select(Path).ToArray();
                }
                skinned.Clear();
            }

            private static void Particles(Node n, ParticleSystem ps)
            {
                var m = ps.main;
                m.loop = false;
                foreach (var k in n.kids)
                {
                    switch (k.key)
                    {
                        case "duration": m.duration = Number(k); break;
                        case "simulationspeed": m.simulationSpeed = Number(k); break;
                        case "startdelay": m.startDelay = Curve(k); break;
                        case "startlifetime": m.startLifetime = Curve(k); break;
                        case "startsize": m.startSize = Curve(k); break;
                        case "loop": m.loop = Bool(k); break;
                        case "playonawake": m.playOnAwake = Bool(k); break;
                        default: throw Error(k, $"unknown particlesystem statement '{k.key}'");
                    }
                }
            }
            private static ParticleSystem.MinMaxCurve Curve(Node n)
            {
                var v = Numbers(n, 1, 2);
                return v.Length == 1 ? new ParticleSystem.MinMaxCurve(v[0]) : new ParticleSystem.MinMaxCurve(v[0], v[1]);
            }

            // A unit cube centred on the origin: 24 vertices, one face normal each.
            private static Mesh Cube()
            {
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
                var m = new Mesh { name = "Cube" };
                m.SetVertices(v); m.SetNormals(nr); m.SetUVs(0, uv); m.SetTriangles(t, 0);
                return m;
            }
        }
    }
}
