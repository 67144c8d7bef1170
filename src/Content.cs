/*
 * Collects game content into static lists and hands them to the game's content manager through a
 * single provider. Register subscribes to collectContentPackProviders. When the game collects
 * providers, the provider copies each list into its ContentPack during LoadStaticContentAsync,
 * then copies that pack into the game's output in GenerateContentPackAsync. The lists must be
 * filled before static loading runs, because anything added later never reaches the pack.
 */
using System.Collections.Generic;
using System.Collections;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace PepsimanSurvivor
{
    /// <summary>Everything registered with the game: bodies, projectiles, networked objects,
    /// survivors, skills, skill families, states, buffs, effects.</summary>
    internal static class Content
    {
        // One content list, handed to the game in one pass.
        private sealed class Provider : IContentPackProvider
        {
            public string identifier => "com.dravelin.pepsimansurvivor";
            /// <summary>
            /// Filled once during static loading, then used as the source for each
            /// GenerateContentPackAsync copy.
            /// </summary>
            readonly ContentPack pack = new ContentPack();

            public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
            {
                pack.identifier = identifier;
                // ToArray snapshots each list at this moment; an empty list simply adds nothing.
                pack.bodyPrefabs.Add(Bodies.ToArray());
                pack.projectilePrefabs.Add(Projectiles.ToArray());
                pack.networkedObjectPrefabs.Add(Networked.ToArray());
                pack.survivorDefs.Add(Survivors.ToArray());
                pack.skillDefs.Add(Skills.ToArray());
                pack.skillFamilies.Add(Families.ToArray());
                pack.entityStateTypes.Add(States.ToArray());
                pack.buffDefs.Add(Buffs.ToArray());
                pack.effectDefs.Add(Effects.ToArray());
                // All work is synchronous, so progress jumps straight to complete and each
                // enumerator ends after one step.
                args.ReportProgress(1f);
                yield break;
            }
            public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
            {
                ContentPack.Copy(pack, args.output);
                args.ReportProgress(1f);
                yield break;
            }
            public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
            {
                args.ReportProgress(1f);
                yield break;
            }
        }
        /// <summary>
        /// A provider is created only when the game raises its collection event, so Register must
        /// run before that event fires.
        /// </summary>
        internal static void Register() =>
            ContentManager.collectContentPackProviders += add => add(new Provider());

        internal static readonly List<GameObject> Bodies = new List<GameObject>();
        internal static readonly List<GameObject> Projectiles = new List<GameObject>();
        internal static readonly List<GameObject> Networked = new List<GameObject>();
        internal static readonly List<SurvivorDef> Survivors = new List<SurvivorDef>();
        internal static readonly List<SkillDef> Skills = new List<SkillDef>();
        internal static readonly List<SkillFamily> Families = new List<SkillFamily>();
        /// <summary>
        /// Entity states are registered as types, not instances.
        /// </summary>
        internal static readonly List<System.Type> States = new List<System.Type>();
        internal static readonly List<BuffDef> Buffs = new List<BuffDef>();
        internal static readonly List<EffectDef> Effects = new List<EffectDef>();
    }
}
