// Stand-in for RoR2's effects: EffectManager, EffectData, EffectComponent, VFXAttributes, DestroyOnTimer, EffectDef and EffectCatalog.
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace RoR2
{
    public partial class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    public static partial class EffectManager
    {
        // Instantiates a registered effect prefab at data.origin with data.rotation; localScale × data.scale when its
        // EffectComponent applies scale. One host: transmit changes nothing.
        public static GameObject SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (effectPrefab == null) { EffectCatalog.log.LogWarning("EffectManager.SpawnEffect: effect prefab is null"); return null; }
            if (!EffectCatalog.registered.Contains(effectPrefab))
            {
                EffectCatalog.log.LogWarning($"Unable to SpawnEffect from prefab named {effectPrefab.name}: it is not registered in EffectCatalog");
                return null;
            }
            GameObject go = Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            var ec = go.GetComponent<EffectComponent>();
            if (ec && ec.applyScale) go.transform.localScale = effectPrefab.transform.localScale * effectData.scale;
            return go;
        }
    }

    // Marks a prefab as an effect.
    public partial class EffectComponent : MonoBehaviour
    {
        public bool applyScale, positionAtReferencedTransform;
    }

    public partial class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Always }
        public enum VFXIntensity { High }
        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
    }

    // Destroys its object once its age (counted in FixedUpdate) passes duration.
    public partial class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age > duration) Destroy(gameObject);
        }
    }

    public partial class EffectDef
    {
        public GameObject prefab;
        public EffectDef(GameObject prefab) { this.prefab = prefab; }
    }

    // The effect prefabs that may be spawned.
    public static partial class EffectCatalog
    {
        internal static readonly ManualLogSource log = new ManualLogSource("RoR2");
        internal static readonly HashSet<GameObject> registered = new HashSet<GameObject>();

        public static void Register(EffectDef def)
        {
            if (def == null || def.prefab == null) { log.LogWarning("EffectCatalog: effect def without a prefab skipped"); return; }
            if (!registered.Add(def.prefab)) return;
            if (!def.prefab.GetComponent<EffectComponent>()) log.LogWarning($"EffectCatalog: effect prefab {def.prefab.name} has no EffectComponent");
        }
    }
}
