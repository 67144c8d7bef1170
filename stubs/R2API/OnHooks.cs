// Stand-in for the generated On.RoR2 method hooks (HookGen events that wrap the original method).
namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        /// <summary>
        /// Subscribing patches nothing here: hooks run only when the game calls Invoke, while
        /// HookGen events detour the method itself.
        /// </summary>
        public static event hook_TakeDamageProcess TakeDamageProcess;

        // Runs the chain: the last added hook is outermost, the innermost orig is original.
        public static void Invoke(global::RoR2.HealthComponent self, global::RoR2.DamageInfo info, orig_TakeDamageProcess original)
        {
            orig_TakeDamageProcess call = original;
            foreach (hook_TakeDamageProcess hook in TakeDamageProcess?.GetInvocationList() ?? new System.Delegate[0]) { var inner = call; call = (s, d) => hook(inner, s, d); }
            call(self, info);
        }
    }

    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
        public static event hook_RecalculateStats RecalculateStats;

        public static void Invoke(global::RoR2.CharacterBody self, orig_RecalculateStats original)
        {
            orig_RecalculateStats call = original;
            foreach (hook_RecalculateStats hook in RecalculateStats?.GetInvocationList() ?? new System.Delegate[0]) { var inner = call; call = s => hook(inner, s); }
            call(self);
        }
    }
}
