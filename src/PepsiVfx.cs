/*
 * Loads effect prefabs from the pepsimanvfx asset bundle and spawns them as timed instances, now
 * or after a delay, and registers trigger prefabs that call back into the spawner when the game
 * plays them. Init fills a map from id to prefab and its precomputed lifetime; Spawn and
 * SpawnPersistent instantiate from that map and attach a PepsiVfxInstance, which follows a
 * transform, switches on children carrying |delay= markers in their names, and stops emitting at
 * end of life. Ids missing from the map make every spawn path return without doing anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace PepsimanSurvivor
{
    internal static class PepsiVfx
    {
        internal const string DewPillar = "DewPillar";

        internal const string Warp = "Warp";
        internal const string Rising = "Rising";
        internal const string BlackHole = "BlackHole";
        internal const string HugeExplosion = "HugeExplosion";
        internal const string Slam = "Slam";
        internal const string Aura = "Aura";
        internal const string AuraLoop = "AuraLoop";

        internal static bool Has(string id) => effects.ContainsKey(id);

        private static AssetBundle bundle;
        private static readonly Dictionary<string, (GameObject go, float life)> effects =
            new Dictionary<string, (GameObject, float)>();

        internal static void Init(string dir)
        {
            string path = Path.Combine(dir, "pepsimanvfx");
            // A missing or unloadable bundle leaves the map empty, so Has returns false and all
            // spawns are no-ops.
            if (!File.Exists(path)) { Log.Warning("pepsimanvfx not found: vanilla effects only"); return; }
            bundle = AssetBundle.LoadFromFile(path);
            if (bundle == null) { Log.Warning("pepsimanvfx failed to load"); return; }
            foreach (string id in new[] { DewPillar, Warp, Rising, BlackHole, HugeExplosion, Slam })
            {
                GameObject go = bundle.LoadAsset<GameObject>("PepsiVfx_" + id);
                // Only ids from this list whose prefab loads end up in the map; a missing one is
                // skipped with a warning.
                if (go == null) { Log.Warning("vfx missing: " + id); continue; }
                // Each lifetime is computed once at load and kept with the prefab, so spawning at
                // the prefab's own delays does not walk the particle tree.
                effects[id] = (go, Life(go));
            }
            Log.Info($"vfx: {effects.Count} GAPH effects");
        }

        private static float Life(GameObject go, float delayScale = 1f)
        {
            // longest emitter in the tree, shifted late by the delay markers
            // baked into child names (times the delay scale), capped at 8 seconds
            float life = 1f;
            foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule m = ps.main;
                float speed = Mathf.Max(0.05f, m.simulationSpeed);
                // Example: duration 2, start delay 0.5 and lifetime 1 at simulation speed 1, on a
                // child named with |delay=0.75 under a parent with |delay=0.5, gives 1.25 + 3.5 =
                // 4.75 seconds.
                float own = Delay(ps.transform) * delayScale + (m.duration + m.startDelay.constantMax + m.startLifetime.constantMax) / speed;
                life = Mathf.Max(life, own);
            }
            // The result never drops below the starting value of 1 second.
            return Mathf.Min(life, 8f);
        }

        private static float Delay(Transform t)
        {
            // summed over the transform and every parent so nested markers add up
            float delay = 0f;
            for (; t != null; t = t.parent)
            {
                // The text after the seven-character marker must parse entirely as an
                // invariant-culture number, otherwise that level adds nothing.
                int i = t.name.IndexOf("|delay=");
                if (i >= 0 && float.TryParse(t.name.Substring(i + 7),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out float d)) delay += d;
            }
            return delay;
        }

        internal static GameObject Spawn(string id, Vector3 pos, Quaternion rot, float scale = 1f, float life = 0f, Transform follow = null, float delayScale = 1f)
        {
            if (!effects.TryGetValue(id, out var fx)) return null;
            var go = UnityEngine.Object.Instantiate(fx.go, pos, rot);
            go.transform.localScale = Vector3.one * scale;
            var owner = go.AddComponent<PepsiVfxInstance>();
            owner.follow = follow;
            owner.offset = follow ? pos - follow.position : Vector3.zero;
            // An explicit life wins; otherwise a delay scale above 1 recomputes the lifetime with
            // stretched delays, and any other scale uses the cached value.
            owner.Setup(life > 0f ? life : delayScale > 1f ? Life(fx.go, delayScale) : fx.life, delayScale);
            return go;
        }

        internal static GameObject SpawnPersistent(string id, Vector3 pos, Transform follow)
        {
            if (!effects.TryGetValue(id, out var fx)) return null;
            var go = UnityEngine.Object.Instantiate(fx.go, pos, Quaternion.identity);
            var owner = go.AddComponent<PepsiVfxInstance>();
            owner.follow = follow;
            owner.offset = follow ? pos - follow.position : Vector3.zero;
            // A negative life schedules no destroy, and Update never stops its emitters, so the
            // effect runs until something else removes it.
            owner.Setup(-1f, 1f);
            return go;
        }

        // spawns the effect once the given delay has passed
        internal static void SpawnLater(float delay, string id, Vector3 pos, Quaternion rot, float scale = 1f, float life = 0f)
        {
            if (!effects.ContainsKey(id)) return;
            // The runner host is created on first use and kept across scene loads, so pending
            // coroutines are not dropped when a scene unloads.
            if (runner == null)
            {
                var go = new GameObject("PepsiVfxRunner");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            runner.StartCoroutine(Later(delay, id, pos, rot, scale, life));
        }

        private static Runner runner;

        private sealed class Runner : MonoBehaviour { }

        private static System.Collections.IEnumerator Later(float delay, string id, Vector3 pos, Quaternion rot, float scale, float life)
        {
            yield return new WaitForSeconds(delay);
            Spawn(id, pos, rot, scale, life);
        }
    }

    // One live effect: follows its transform, switches each delayed child on
    // once its marker time has passed, and when its life runs out stops
    // emitting; the object itself is destroyed shortly after.
    internal sealed class PepsiVfxInstance : MonoBehaviour
    {
        internal Transform follow;
        internal Vector3 offset;
        private float age;
        private float life;

        internal void Setup(float seconds, float delayScale)
        {
            life = seconds;
            // Inactive children are included; each marker's own value is scaled by delayScale, and
            // a value that fails to parse becomes 0, so that child is switched on at the first
            // Update.
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                int i = t.name.IndexOf("|delay=");
                if (i < 0) continue;
                float d = 0f;
                float.TryParse(t.name.Substring(i + 7), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d);
                delayed.Add((t.gameObject, d * delayScale));
            }
            // Destruction comes 1.5 seconds after life ends, leaving time for already emitted
            // particles after the emitters stop.
            if (life > 0f) Destroy(gameObject, life + 1.5f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (follow) transform.position = follow.position + offset;
            // Walking backwards lets RemoveAt drop entries without skipping the next one.
            for (int k = delayed.Count - 1; k >= 0; k--)
                if (age >= delayed[k].at) { if (delayed[k].go) delayed[k].go.SetActive(true); delayed.RemoveAt(k); }
            if (life > 0f && age >= life)
            {
                // expiry stops the emitters before the destroy
                foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                // Setting life negative makes the stop run once; the destroy scheduled in Setup
                // still removes the object.
                life = -1f;
            }
        }

        private readonly List<(GameObject go, float at)> delayed = new List<(GameObject, float)>();
    }

    // Registered effect prefab that spawns a bundle effect when it plays.
    internal sealed class PepsiVfxTrigger : MonoBehaviour
    {
        public string id;
        public float scale = 1f;
        public float delayScale = 1f;
        private bool pending;

        // builds the host object, clones it into a prefab and registers it
        // as an effect
        internal static GameObject Make(string name, string id, float scale = 1f, float delayScale = 1f)
        {
            // The host is cloned through PrefabAPI without network registration, the temporary
            // host is destroyed, and the clone is added to Content.Effects as an EffectDef.
            GameObject host = new GameObject(name);
            var effect = host.AddComponent<EffectComponent>();
            effect.applyScale = false;
            effect.positionAtReferencedTransform = false;
            var attr = host.AddComponent<VFXAttributes>();
            attr.vfxPriority = VFXAttributes.VFXPriority.Always;
            attr.vfxIntensity = VFXAttributes.VFXIntensity.High;
            // DestroyOnTimer removes each played copy after 2 seconds; the bundle effect it spawns
            // is a separate object with its own lifetime.
            host.AddComponent<DestroyOnTimer>().duration = 2f;
            var trigger = host.AddComponent<PepsiVfxTrigger>();
            trigger.id = id;
            trigger.scale = scale;
            trigger.delayScale = delayScale;
            GameObject prefab = PrefabAPI.InstantiateClone(host, name, false);
            UnityEngine.Object.Destroy(host);
            Content.Effects.Add(new EffectDef(prefab));
            return prefab;
        }

        /// <summary>
        /// Each enable arms one spawn, so a copy reused after being disabled fires again.
        /// </summary>
        private void OnEnable() { pending = true; }

        private void Update()
        {
            if (!pending || string.IsNullOrEmpty(id)) return;
            pending = false;
            // DewPillar goes through PepsiFx instead of a plain spawn; every other id spawns
            // unparented with this trigger's scale and delay scale.
            if (id == PepsiVfx.DewPillar) PepsiFx.DewPillar(transform.position);
            else PepsiVfx.Spawn(id, transform.position, Quaternion.identity, scale, 0f, null, delayScale);
            if (PepsiConfig.Testing) Log.Info($"[vfx] trigger {id} at {transform.position}, t={Time.time:F2}");
        }
    }
}
