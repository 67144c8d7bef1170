// Stand-in for R2API: PrefabAPI, LanguageAPI and RecalculateStatsAPI.
using System.Collections.Generic;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        public const string PluginGUID = "com.bepis.r2api.prefab";
        // Clones made with registerNetwork; the game stand-in registers them with its network layer.
        public static readonly List<GameObject> NetworkedPrefabs = new List<GameObject>();

        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            var clone = Stubs.Engine.ClonePrefab(g);
            clone.name = nameToSet;
            if (registerNetwork) NetworkedPrefabs.Add(clone);
            return clone;
        }
    }

    public static class LanguageAPI
    {
        public const string PluginGUID = "com.bepis.r2api.language";
        public static void Add(string key, string value) => RoR2.Language.SetString(key, value);
    }

    public static class RecalculateStatsAPI
    {
        public const string PluginGUID = "com.bepis.r2api.recalculatestats";

        public delegate void StatHookEventHandler(RoR2.CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;

        /// <summary>
        /// Fewer fields than the args in R2API, which also cover shield, cooldown and other stats.
        /// </summary>
        public class StatHookEventArgs
        {
            public float baseHealthAdd, healthMultAdd, baseRegenAdd, regenMultAdd;
            public float baseMoveSpeedAdd, moveSpeedMultAdd, moveSpeedReductionMultAdd;
            public float baseJumpPowerAdd, jumpPowerMultAdd;
            public float baseDamageAdd, damageMultAdd, baseAttackSpeedAdd, attackSpeedMultAdd;
            public float critAdd, armorAdd;
        }

        // Raises the event for the body; every handler adds into the same args.
        public static StatHookEventArgs Collect(RoR2.CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }
}
