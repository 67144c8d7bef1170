// Stand-in for RoR2's effects: EffectManager, EffectData, EffectComponent, VFXAttributes, DestroyOnTimer, EffectDef and EffectCatalog.
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace RoR2
{
    public enum EffectIndex { Invalid = -1 }

    public partial class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public Color color = Color.white;
        public GameObject rootObject;
        public float genericFloat;
        public uint genericUInt;
        public bool genericBool;
        public Vector3 start;

        public EffectData Clone() => (EffectData)MemberwiseClone();
        public void SetNetworkedObjectReference(GameObject go) => rootObject = go;
        public void Reset()
        {
            origin = start = Vector3.zero; rotation = Quaternion.identity; scale = 1f; color = Color.white;
            rootObject = null; genericFloat = 0f; genericUInt = 0; genericBool = false;
        }
    }

    public static partial class EffectManager
    {
        static readonly ManualLogSource log = new ManualLogSource("RoR2");

        // Instantiates a registered effect prefab at data.origin with data.rotation; localScale × data.scale when its
        // EffectComponent applies scale; at/under data.rootObject when the component asks. One host: transmit changes nothing.
        public static GameObject SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (effectPrefab == null) { log.LogWarning("EffectManager.SpawnEffect: effect prefab is null"); return null; }
            if (EffectCatalog.FindEffectIndexFromPrefab(effectPrefab) == EffectIndex.Invalid)
            {
                log.LogWarning($"Unable to SpawnEffect from prefab named {effectPrefab.name}: it is not registered in EffectCatalog");
                return null;
            }
            EffectData data = effectData != null ? effectData.Clone() : new EffectData();
            GameObject go = Object.Instantiate(effectPrefab, data.origin, data.rotation);
            var ec = go.GetComponent<EffectComponent>();
            if (ec)
            {
                ec.effectData = data;
                ec.effectIndex = EffectCatalog.FindEffectIndexFromPrefab(effectPrefab);
                if (ec.applyScale) go.transform.localScale = effectPrefab.transform.localScale * data.scale;
                if (data.rootObject)
                {
                    if (ec.positionAtReferencedTransform) go.transform.SetPositionAndRotation(data.rootObject.transform.position, data.rootObject.transform.rotation);
                    if (ec.parentToReferencedTransform) go.transform.SetParent(data.rootObject.transform, true);
                }
            }
            return go;
        }

        public static GameObject SpawnEffect(EffectIndex effectIndex, EffectData effectData, bool transmit)
        {
            var def = EffectCatalog.GetEffectDef(effectIndex);
            if (def == null) { log.LogWarning($"EffectManager.SpawnEffect: no effect with index {(int)effectIndex}"); return null; }
            return SpawnEffect(def.prefab, effectData, transmit);
        }

        public static GameObject SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) =>
            SpawnEffect(effectPrefab, new EffectData { origin = position, rotation = rotation }, transmit);
    }

    // Marks a prefab as an effect; its sound plays when the instance starts.
    public partial class EffectComponent : MonoBehaviour
    {
        public bool applyScale, positionAtReferencedTransform, parentToReferencedTransform;
        public string soundName;
        public EffectIndex effectIndex = EffectIndex.Invalid;
        public EffectData effectData;

        private void Start()
        {
            if (!string.IsNullOrEmpty(soundName)) Util.PlaySound(soundName, gameObject);
        }
    }

    public partial class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public enum VFXIntensity { Low, Medium, High }
        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
    }

    // Destroys its object once its age (counted in FixedUpdate) passes duration.
    public partial class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        public bool resetAgeOnDisable;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age > duration) Destroy(gameObject);
        }
        private void OnDisable() { if (resetAgeOnDisable) age = 0f; }
    }

    public partial class EffectDef
    {
        private GameObject prefabObject;
        public EffectIndex index = EffectIndex.Invalid;
        public string prefabName { get; private set; }
        public EffectComponent prefabEffectComponent { get; private set; }
        public VFXAttributes prefabVfxAttributes { get; private set; }
        public string spawnSoundEventName;

        public EffectDef() { }
        public EffectDef(GameObject prefab) { this.prefab = prefab; }

        // Setting the prefab reads its name and components.
        public GameObject prefab
        {
            get => prefabObject;
            set
            {
                prefabObject = value;
                prefabName = value ? value.name : null;
                prefabEffectComponent = value ? value.GetComponent<EffectComponent>() : null;
                prefabVfxAttributes = value ? value.GetComponent<VFXAttributes>() : null;
            }
        }
    }

    public static partial class EffectCatalog
    {
        static readonly ManualLogSource log = new ManualLogSource("RoR2");
        private static readonly List<EffectDef> defs = new List<EffectDef>();
        private static readonly Dictionary<GameObject, EffectIndex> byPrefab = new Dictionary<GameObject, EffectIndex>();
        public static int count => defs.Count;
        public static int effectCount => defs.Count;

        // Gives the def the next index (a prefab already registered keeps its index) and stamps it on the prefab's EffectComponent.
        public static EffectIndex Register(EffectDef def)
        {
            if (def == null || def.prefab == null) { log.LogWarning("EffectCatalog: effect def without a prefab skipped"); return EffectIndex.Invalid; }
            if (byPrefab.TryGetValue(def.prefab, out var known)) { def.index = known; return known; }
            if (def.prefabEffectComponent == null) log.LogWarning($"EffectCatalog: effect prefab {def.prefab.name} has no EffectComponent");
            def.index = (EffectIndex)defs.Count;
            defs.Add(def);
            byPrefab[def.prefab] = def.index;
            if (def.prefabEffectComponent) def.prefabEffectComponent.effectIndex = def.index;
            return def.index;
        }

        public static EffectIndex FindEffectIndexFromPrefab(GameObject prefab) =>
            prefab != null && byPrefab.TryGetValue(prefab, out var i) ? i : EffectIndex.Invalid;
        public static EffectDef GetEffectDef(EffectIndex index) => (int)index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;
    }
}
