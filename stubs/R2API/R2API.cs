// Stand-in for R2API: PrefabAPI, LanguageAPI and RecalculateStatsAPI.
using System;
using System.Collections.Generic;
using BepInEx.Logging;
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
            if (g is null) throw new ArgumentNullException(nameof(g));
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
        static readonly ManualLogSource log = new ManualLogSource("R2API.RecalculateStats");

        public delegate void StatHookEventHandler(RoR2.CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;

        public class StatHookEventArgs
        {
            public float baseHealthAdd, healthMultAdd, baseRegenAdd, regenMultAdd;
            public float baseMoveSpeedAdd, moveSpeedMultAdd, moveSpeedReductionMultAdd;
            public float baseJumpPowerAdd, jumpPowerMultAdd;
            public float baseDamageAdd, damageMultAdd, baseAttackSpeedAdd, attackSpeedMultAdd;
            public float critAdd, armorAdd, cooldownMultAdd;
        }

        // Raises the event for the body; every handler adds into the same args. A throwing handler is logged and skipped.
        public static StatHookEventArgs Collect(RoR2.CharacterBody body)
        {
            var args = new StatHookEventArgs();
            var handlers = GetStatCoefficients;
            if (handlers == null) return args;
            foreach (StatHookEventHandler h in handlers.GetInvocationList())
            {
                try { h(body, args); }
                catch (Exception e) { log.LogError($"Exception thrown by {h.Method.DeclaringType?.FullName}.{h.Method.Name}: {e}"); }
            }
            return args;
        }
    }
}
