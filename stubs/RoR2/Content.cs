// Stand-in for RoR2's content system: content packs and providers, the content load, SurvivorDef and the body/survivor catalogs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.ContentManagement
{
    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class ContentLoadArgs
    {
        public float progress { get; private set; }
        public void ReportProgress(float value) => progress = Mathf.Clamp01(value);
    }
    public class LoadStaticContentAsyncArgs : ContentLoadArgs { }
    public class GetContentPackAsyncArgs : ContentLoadArgs { public ContentPack output = new ContentPack(); public int retriesRemaining; }
    public class FinalizeAsyncArgs : ContentLoadArgs { }

    // A list of assets kept in the order added; null and repeated entries are skipped.
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();
        public void Add(T[] assets) { if (assets != null) foreach (var a in assets) Add(a); }
        public void Add(T asset) { if (asset != null && !items.Contains(asset)) items.Add(asset); }
        public void Clear() => items.Clear();
        public void CopyFrom(NamedAssetCollection<T> other) { items.Clear(); items.AddRange(other.items); }
        public int Length => items.Count;
        public T this[int i] => items[i];
        public T[] ToArray() => items.ToArray();
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> gameModePrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> networkedObjectPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public readonly NamedAssetCollection<SceneDef> sceneDefs = new NamedAssetCollection<SceneDef>();
        public readonly NamedAssetCollection<ItemDef> itemDefs = new NamedAssetCollection<ItemDef>();
        public readonly NamedAssetCollection<EquipmentDef> equipmentDefs = new NamedAssetCollection<EquipmentDef>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<EliteDef> eliteDefs = new NamedAssetCollection<EliteDef>();
        public readonly NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<ArtifactDef> artifactDefs = new NamedAssetCollection<ArtifactDef>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public readonly NamedAssetCollection<SurfaceDef> surfaceDefs = new NamedAssetCollection<SurfaceDef>();
        public readonly NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();
        public readonly NamedAssetCollection<MusicTrackDef> musicTrackDefs = new NamedAssetCollection<MusicTrackDef>();
        public readonly NamedAssetCollection<GameEndingDef> gameEndingDefs = new NamedAssetCollection<GameEndingDef>();
        public readonly NamedAssetCollection<EntityStateConfiguration> entityStateConfigurations = new NamedAssetCollection<EntityStateConfiguration>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();

        public static void Copy(ContentPack from, ContentPack to)
        {
            to.identifier = from.identifier;
            to.bodyPrefabs.CopyFrom(from.bodyPrefabs); to.masterPrefabs.CopyFrom(from.masterPrefabs);
            to.projectilePrefabs.CopyFrom(from.projectilePrefabs); to.gameModePrefabs.CopyFrom(from.gameModePrefabs);
            to.networkedObjectPrefabs.CopyFrom(from.networkedObjectPrefabs); to.skillDefs.CopyFrom(from.skillDefs);
            to.skillFamilies.CopyFrom(from.skillFamilies); to.sceneDefs.CopyFrom(from.sceneDefs); to.itemDefs.CopyFrom(from.itemDefs);
            to.equipmentDefs.CopyFrom(from.equipmentDefs); to.buffDefs.CopyFrom(from.buffDefs); to.eliteDefs.CopyFrom(from.eliteDefs);
            to.unlockableDefs.CopyFrom(from.unlockableDefs); to.survivorDefs.CopyFrom(from.survivorDefs);
            to.artifactDefs.CopyFrom(from.artifactDefs); to.effectDefs.CopyFrom(from.effectDefs); to.surfaceDefs.CopyFrom(from.surfaceDefs);
            to.networkSoundEventDefs.CopyFrom(from.networkSoundEventDefs); to.musicTrackDefs.CopyFrom(from.musicTrackDefs);
            to.gameEndingDefs.CopyFrom(from.gameEndingDefs); to.entityStateConfigurations.CopyFrom(from.entityStateConfigurations);
            to.entityStateTypes.CopyFrom(from.entityStateTypes);
        }
    }

    public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
    public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);

    public static class ContentManager
    {
        public static event CollectContentPackProvidersDelegate collectContentPackProviders;
        public static readonly List<ContentPack> loadedContentPacks = new List<ContentPack>();
        public static bool loaded { get; private set; }

        // The boot's content load: the game's own provider first, then every collected one; each runs its three steps,
        // then each pack fills the catalogs in order and is logged with its counts.
        public static void Load(params IContentPackProvider[] builtIn)
        {
            var providers = new List<IContentPackProvider>(builtIn);
            collectContentPackProviders?.Invoke(p => { if (p != null) providers.Add(p); });
            var packs = new List<ContentPack>();
            foreach (var p in providers)
            {
                try
                {
                    Drain(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                    var get = new GetContentPackAsyncArgs();
                    Drain(p.GenerateContentPackAsync(get));
                    Drain(p.FinalizeAsync(new FinalizeAsyncArgs()));
                    if (string.IsNullOrEmpty(get.output.identifier)) get.output.identifier = p.identifier;
                    packs.Add(get.output);
                }
                catch (Exception e) { GameLog.Error($"content pack provider {p.identifier} failed: {e}"); }
            }
            foreach (var pack in packs)
            {
                try { Register(pack); }
                catch (Exception e) { GameLog.Error($"content pack {pack.identifier} failed to register: {e}"); }
                loadedContentPacks.Add(pack);
            }
            loaded = true;
        }

        static void Drain(IEnumerator e)
        {
            if (e == null) return;
            while (e.MoveNext()) if (e.Current is IEnumerator inner) Drain(inner);
        }

        static void Register(ContentPack pack)
        {
            foreach (var body in pack.bodyPrefabs) { BodyCatalog.Register(body); ClientScene.RegisterPrefab(body); }
            foreach (var s in pack.survivorDefs) SurvivorCatalog.Register(s);
            foreach (var f in pack.skillFamilies) SkillCatalog.Register(f);
            foreach (var s in pack.skillDefs) SkillCatalog.Register(s);
            foreach (var t in pack.entityStateTypes) if (!EntityStateCatalog.IsRegistered(t)) EntityStateCatalog.Register(t);
            foreach (var b in pack.buffDefs) if (BuffCatalog.GetBuffDef(b.buffIndex) != b) BuffCatalog.Register(b);
            foreach (var e in pack.effectDefs) EffectCatalog.Register(e);
            foreach (var p in pack.projectilePrefabs) { ProjectileCatalog.Register(p); ClientScene.RegisterPrefab(p); }
            foreach (var n in pack.networkedObjectPrefabs) ClientScene.RegisterPrefab(n);
            GameLog.Info($"content pack {pack.identifier}: {pack.bodyPrefabs.Length} bodies, {pack.survivorDefs.Length} survivors, " +
                $"{pack.skillDefs.Length} skills, {pack.skillFamilies.Length} skill families, {pack.entityStateTypes.Length} entity states, " +
                $"{pack.buffDefs.Length} buffs, {pack.effectDefs.Length} effects, {pack.projectilePrefabs.Length} projectiles, " +
                $"{pack.networkedObjectPrefabs.Length} networked objects");
        }
    }

    // A provider over a pack filled beforehand (the game's own content).
    public sealed class FixedContentPackProvider : IContentPackProvider
    {
        readonly ContentPack pack;
        public FixedContentPackProvider(ContentPack pack) { this.pack = pack; }
        public string identifier => pack.identifier;
        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) { args.ReportProgress(1f); yield break; }
        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args) { ContentPack.Copy(pack, args.output); args.ReportProgress(1f); yield break; }
        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { args.ReportProgress(1f); yield break; }
    }
}

namespace RoR2
{
    using RoR2.ContentManagement;

    // Kinds of content the game lists but this stand-in never uses.
    public partial class ItemDef : ScriptableObject { }
    public partial class EquipmentDef : ScriptableObject { }
    public partial class EliteDef : ScriptableObject { }
    public partial class ArtifactDef : ScriptableObject { }
    public partial class SceneDef : ScriptableObject { }
    public partial class SurfaceDef : ScriptableObject { }
    public partial class NetworkSoundEventDef : ScriptableObject { }
    public partial class MusicTrackDef : ScriptableObject { }
    public partial class GameEndingDef : ScriptableObject { }
    public partial class EntityStateConfiguration : ScriptableObject { }

    public enum SurvivorIndex { None = -1 }

    public partial class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public string displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public float desiredSortPosition;
        public bool hidden;
        public UnlockableDef unlockableDef;
        public SurvivorIndex survivorIndex = SurvivorIndex.None;
    }

    public static partial class SurvivorCatalog
    {
        static readonly List<SurvivorDef> defs = new List<SurvivorDef>();
        public static int survivorCount => defs.Count;
        public static IEnumerable<SurvivorDef> allSurvivorDefs => defs;
        // Shown in character select: not hidden, by desiredSortPosition (ties keep the load order).
        public static IEnumerable<SurvivorDef> orderedSurvivorDefs => defs.Where(d => !d.hidden).OrderBy(d => d.desiredSortPosition);
        public static void Register(SurvivorDef def)
        {
            if (def == null || defs.Contains(def)) return;
            def.survivorIndex = (SurvivorIndex)defs.Count;
            defs.Add(def);
        }
        public static SurvivorDef GetSurvivorDef(SurvivorIndex i) => (int)i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body)
        {
            var index = BodyCatalog.FindBodyIndex(body);
            return defs.FirstOrDefault(d => d.bodyPrefab != null && BodyCatalog.FindBodyIndex(d.bodyPrefab) == index && index != BodyIndex.None);
        }
        public static SurvivorIndex GetSurvivorIndexFromBodyIndex(BodyIndex i)
        {
            var d = defs.FirstOrDefault(s => s.bodyPrefab != null && BodyCatalog.FindBodyIndex(s.bodyPrefab) == i);
            return d != null ? d.survivorIndex : SurvivorIndex.None;
        }
        // By cachedName or displayed name, case-insensitive.
        public static SurvivorDef FindSurvivorDef(string name) => defs.FirstOrDefault(d =>
            string.Equals(d.cachedName, name, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(Language.GetString(d.displayNameToken), name, StringComparison.OrdinalIgnoreCase));
    }

    public static partial class BodyCatalog
    {
        static readonly List<GameObject> prefabs = new List<GameObject>();
        public static int bodyCount => prefabs.Count;
        public static IEnumerable<GameObject> allBodyPrefabs => prefabs;
        public static void Register(GameObject prefab)
        {
            if (prefab == null || prefabs.Contains(prefab)) return;
            var body = prefab.GetComponent<CharacterBody>();
            if (body != null) body.bodyIndex = (BodyIndex)prefabs.Count;
            prefabs.Add(prefab);
        }
        // A registered prefab, or any object whose CharacterBody carries a registered index (instances copy it).
        public static BodyIndex FindBodyIndex(GameObject bodyObject)
        {
            if (bodyObject is null) return BodyIndex.None;
            int i = prefabs.IndexOf(bodyObject);
            if (i >= 0) return (BodyIndex)i;
            var body = bodyObject.GetComponent<CharacterBody>();
            return body != null && (int)body.bodyIndex >= 0 && (int)body.bodyIndex < prefabs.Count ? body.bodyIndex : BodyIndex.None;
        }
        public static BodyIndex FindBodyIndex(CharacterBody body) => body != null ? FindBodyIndex(body.gameObject) : BodyIndex.None;
        public static BodyIndex FindBodyIndex(string name) { var p = FindBodyPrefab(name); return p != null ? (BodyIndex)prefabs.IndexOf(p) : BodyIndex.None; }
        public static GameObject GetBodyPrefab(BodyIndex i) => (int)i >= 0 && (int)i < prefabs.Count ? prefabs[(int)i] : null;
        public static CharacterBody GetBodyPrefabBodyComponent(BodyIndex i) => GetBodyPrefab(i)?.GetComponent<CharacterBody>();
        public static string GetBodyName(BodyIndex i) => GetBodyPrefab(i)?.name;
        // Exact prefab name, or the name with "Body" appended ("Lemurian" finds "LemurianBody"), case-insensitive.
        public static GameObject FindBodyPrefab(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return prefabs.FirstOrDefault(p => string.Equals(p.name, name, StringComparison.OrdinalIgnoreCase))
                ?? prefabs.FirstOrDefault(p => string.Equals(p.name, name + "Body", StringComparison.OrdinalIgnoreCase));
        }
        // The skins of a body: its model's ModelSkinController.
        public static SkinDef[] GetBodySkins(BodyIndex i)
        {
            var model = GetBodyPrefab(i)?.GetComponent<ModelLocator>()?.modelTransform;
            var msc = model != null ? model.GetComponent<ModelSkinController>() : null;
            return msc != null && msc.skins != null ? msc.skins : new SkinDef[0];
        }
    }
}
