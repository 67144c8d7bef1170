/*
 * Component that gives the Pepsi Break counter its damage window. Open sets a deadline in game
 * time. A global TakeDamageProcess hook then rejects the first qualifying hit on a body carrying
 * the component before that deadline, closes the window, records the attacker and plays a flash.
 * TakeTriggered hands that attacker out once. If none was recorded locally but the Countered buff
 * is present, it falls back to the nearest living enemy within 80 units. Hooks must run once at
 * load to create and register the buff and install the hook.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace PepsimanSurvivor
{
    /// <summary>
    /// Damage block for Pepsi Break. Hooks HealthComponent.TakeDamageProcess
    /// on the owner and rejects incoming damage while the break is open, recording who hit him.
    /// </summary>
    internal sealed class PepsiBreakWatcher : MonoBehaviour
    {
        /// <summary>
        /// Hidden, non-stacking marker buff created in Hooks. It is applied for 0.6 s when a block
        /// happens on a body this process does not control.
        /// </summary>
        internal static RoR2.BuffDef Countered;

        float openUntil;
        GameObject triggeredBy;
        RoR2.CharacterBody body;

        internal void Open(float seconds)
        {
            // Re-opening clears any attacker left from an earlier window.
            openUntil = Time.time + seconds;
            triggeredBy = null;
        }
        internal void Close()
        {
            openUntil = 0f;
        }
        /// <summary>
        /// Consumes the stored attacker, so a second call returns null unless the buff fallback
        /// applies.
        /// </summary>
        internal GameObject TakeTriggered()
        {
            GameObject g = triggeredBy;
            triggeredBy = null;
            if (g != null) return g;
            if (body == null) body = GetComponent<RoR2.CharacterBody>();
            if (body != null && Countered != null && body.HasBuff(Countered))
            {                       // client's copy of a server-side hit
                return NearestEnemy(body);
            }
            return null;
        }
        static GameObject NearestEnemy(RoR2.CharacterBody me)
        {
            RoR2.CharacterBody best = null;
            // Distances are compared squared, so this caps the search at 80 units.
            float bestD = 80f * 80f;
            // A body with no team component is treated as being on the player team.
            RoR2.TeamIndex team = me.teamComponent ? me.teamComponent.teamIndex : RoR2.TeamIndex.Player;
            foreach (RoR2.CharacterBody b in RoR2.CharacterBody.readOnlyInstancesList)
            {
                if (b == null || b == me || !b.healthComponent || !b.healthComponent.alive) continue;
                if (b.teamComponent && b.teamComponent.teamIndex == team) continue;
                float d = (b.corePosition - me.corePosition).sqrMagnitude;
                if (d < bestD) { bestD = d; best = b; }
            }
            return best ? best.gameObject : null;
        }

        internal static void Hooks()
        {
            Countered = ScriptableObject.CreateInstance<RoR2.BuffDef>();
            Countered.name = "bdPepsiBreakCountered";
            Countered.isHidden = true;
            Countered.canStack = false;
            Countered.isDebuff = false;
            Content.Buffs.Add(Countered);

            On.RoR2.HealthComponent.TakeDamageProcess += (orig, self, info) =>
            {
                PepsiBreakWatcher watch = self && self.body ? self.body.GetComponent<PepsiBreakWatcher>() : null;
                // Only hits with positive damage from another, non-null attacker, and not already
                // rejected, are blocked. Self-damage and attacker-less damage pass through.
                if (watch != null && Time.time < watch.openUntil
                    && info.attacker != null && info.attacker != self.gameObject
                    && !info.rejected && info.damage > 0f)
                {
                    info.rejected = true;
                    // Closing here makes the window absorb a single hit only.
                    watch.openUntil = 0f;
                    watch.triggeredBy = info.attacker;
                    // client-side watchers don't intercept server damage, so mirror
                    // the block as a buff that survives replication
                    if (!self.body.hasEffectiveAuthority)
                        self.body.AddTimedBuff(Countered, 0.6f);
                    PepsiFx.CounterFlash(self.body.corePosition);
                }
                // The original method still runs; the rejected flag set above is what carries the
                // block into it.
                orig(self, info);
            };
        }
    }
}
