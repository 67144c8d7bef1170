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

    /// <summary>
    /// ReportProgress throws away its value in this stub, so a provider's progress reports have no
    /// effect, whereas the game passes them on to track the load's progress.
    /// </summary>
    public class ContentLoadArgs { public void ReportProgress(float value) { } }
    public class LoadStaticContentAsyncArgs : ContentLoadArgs { }
    public class GetContentPackAsyncArgs : ContentLoadArgs { public ContentPack output = new ContentPack(); }
    public class FinalizeAsyncArgs : ContentLoadArgs { }

    // A list of assets kept in the order added; null and repeated entries are skipped.
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();
        public void Add(T[] assets) { foreach (var a in assets) Add(a); }
        public void Add(T asset) { if (asset != null && !items.Contains(asset)) items.Add(asset); }
        public void CopyFrom(NamedAssetCollection<T> other) { items.Clear(); items.AddRange(other.items); }
        public int Length => items.Count;
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    // Only the kinds of content this project registers.
    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> networkedObjectPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();

        public static void Copy(ContentPack from, ContentPack to)
        {
            to.identifier = from.identifier;
            to.bodyPrefabs.CopyFrom(from.bodyPrefabs); to.projectilePrefabs.CopyFrom(from.projectilePrefabs);
            to.networkedObjectPrefabs.CopyFrom(from.networkedObjectPrefabs); to.skillDefs.CopyFrom(from.skillDefs);
            to.skillFamilies.CopyFrom(from.skillFamilies); to.buffDefs.CopyFrom(from.buffDefs);
            to.survivorDefs.CopyFrom(from.survivorDefs); to.effectDefs.CopyFrom(from.effectDefs);
            to.entityStateTypes.CopyFrom(from.entityStateTypes);
        }
    }

    public static class ContentManager
    {
        public static event Action<Action<IContentPackProvider>> collectContentPackProviders;

        // The boot's content load: the game's own pack first, then every collected provider's, each after its three steps;
        // then each pack fills the catalogs in order and is logged with its counts.
        public static void Load(ContentPack baseContent)
        {
            var packs = new List<ContentPack> { baseContent };
            collectContentPackProviders?.Invoke(p =>
            {
                Drain(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                var get = new GetContentPackAsyncArgs();
                Drain(p.GenerateContentPackAsync(get));
                Drain(p.FinalizeAsync(new FinalizeAsyncArgs()));
                packs.Add(get.output);
            });
            foreach (var pack in packs) Register(pack);
        }

        /// <summary>
        /// Drain runs a provider's coroutine to its end in one call and ignores what it yields, so
        /// a step that yields something to wait on, such as an AsyncOperation, is not waited for.
        /// The game instead steps its content load across frames behind its loading screen.
        /// </summary>
        static void Drain(IEnumerator e) { while (e.MoveNext()) { } }

        static void Register(ContentPack pack)
        {
            foreach (var body in pack.bodyPrefabs) { BodyCatalog.Register(body); ClientScene.RegisterPrefab(body); }
            foreach (var s in pack.survivorDefs) SurvivorCatalog.Register(s);
            foreach (var f in pack.skillFamilies) SkillCatalog.Register(f);
            foreach (var s in pack.skillDefs) SkillCatalog.Register(s);
            foreach (var t in pack.entityStateTypes) EntityStateCatalog.Register(t);
            foreach (var b in pack.buffDefs) BuffCatalog.Register(b);
            foreach (var e in pack.effectDefs) EffectCatalog.Register(e);
            foreach (var p in pack.projectilePrefabs) { ProjectileCatalog.Register(p); ClientScene.RegisterPrefab(p); }
            foreach (var n in pack.networkedObjectPrefabs) ClientScene.RegisterPrefab(n);
            GameLog.Info($"content pack {pack.identifier}: {pack.bodyPrefabs.Length} bodies, {pack.survivorDefs.Length} survivors, " +
                $"{pack.skillDefs.Length} skills, {pack.skillFamilies.Length} skill families, {pack.entityStateTypes.Length} entity states, " +
                $"{pack.buffDefs.Length} buffs, {pack.effectDefs.Length} effects, {pack.projectilePrefabs.Length} projectiles, " +
                $"{pack.networkedObjectPrefabs.Length} networked objects");
        }
    }
}

namespace RoR2
{
    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public string displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public float desiredSortPosition;
    }

    public static class SurvivorCatalog
    {
        static readonly List<SurvivorDef> defs = new List<SurvivorDef>();
        // Shown in character select: by desiredSortPosition (ties keep the load order).
        public static IEnumerable<SurvivorDef> orderedSurvivorDefs => defs.OrderBy(d => d.desiredSortPosition);
        public static void Register(SurvivorDef def) => defs.Add(def);
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) => body == null ? null : defs.FirstOrDefault(d => d.bodyPrefab == body);
        // By cachedName or displayed name, case-insensitive.
        public static SurvivorDef FindSurvivorDef(string name) => defs.FirstOrDefault(d =>
            string.Equals(d.cachedName, name, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(Language.GetString(d.displayNameToken), name, StringComparison.OrdinalIgnoreCase));
    }

    public static class BodyCatalog
    {
        static readonly List<GameObject> prefabs = new List<GameObject>();
        public static IEnumerable<GameObject> allBodyPrefabs => prefabs;
        public static void Register(GameObject prefab)
        {
            prefab.GetComponent<CharacterBody>().bodyIndex = (BodyIndex)prefabs.Count;
            prefabs.Add(prefab);
        }
        // The index of a registered prefab.
        public static BodyIndex FindBodyIndex(GameObject bodyObject) => (BodyIndex)prefabs.IndexOf(bodyObject);
        public static GameObject GetBodyPrefab(BodyIndex i) => (int)i >= 0 && (int)i < prefabs.Count ? prefabs[(int)i] : null;
        // Exact prefab name, or the name with "Body" appended ("Lemurian" finds "LemurianBody"), case-insensitive.
        public static GameObject FindBodyPrefab(string name) =>
            prefabs.FirstOrDefault(p => string.Equals(p.name, name, StringComparison.OrdinalIgnoreCase))
            ?? prefabs.FirstOrDefault(p => string.Equals(p.name, name + "Body", StringComparison.OrdinalIgnoreCase));
        // The skins of a body: its model's ModelSkinController.
        public static SkinDef[] GetBodySkins(BodyIndex i)
        {
            var msc = GetBodyPrefab(i).GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>();
            return msc != null ? msc.skins : new SkinDef[0];
        }
    }
}
