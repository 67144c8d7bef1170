// Stand-in for the generated On.RoR2 method hooks (HookGen events that wrap the original method).
using System.Collections.Generic;

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        static readonly List<hook_TakeDamageProcess> takeDamageProcess = new List<hook_TakeDamageProcess>();

        public static event hook_TakeDamageProcess TakeDamageProcess
        {
            add { if (value != null) lock (takeDamageProcess) takeDamageProcess.Add(value); }
            remove { lock (takeDamageProcess) takeDamageProcess.Remove(value); }
        }

        // Runs the chain: the last added hook is outermost, the innermost orig is original.
        public static void Invoke(global::RoR2.HealthComponent self, global::RoR2.DamageInfo info, orig_TakeDamageProcess original)
        {
            hook_TakeDamageProcess[] hooks;
            lock (takeDamageProcess) hooks = takeDamageProcess.ToArray();
            orig_TakeDamageProcess call = original;
            foreach (var hook in hooks) { var inner = call; call = (s, d) => hook(inner, s, d); }
            call(self, info);
        }
    }

    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
        static readonly List<hook_RecalculateStats> recalculateStats = new List<hook_RecalculateStats>();

        public static event hook_RecalculateStats RecalculateStats
        {
            add { if (value != null) lock (recalculateStats) recalculateStats.Add(value); }
            remove { lock (recalculateStats) recalculateStats.Remove(value); }
        }

        public static void Invoke(global::RoR2.CharacterBody self, orig_RecalculateStats original)
        {
            hook_RecalculateStats[] hooks;
            lock (recalculateStats) hooks = recalculateStats.ToArray();
            orig_RecalculateStats call = original;
            foreach (var hook in hooks) { var inner = call; call = s => hook(inner, s); }
            call(self);
        }
    }
}
