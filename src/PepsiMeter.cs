/*
 * Two components. PepsiMeter keeps a per-body super meter, registered in a static dictionary so
 * Blast can find it through Of. OnHit adds fill that grows with a running hit count. Update on the
 * authority refills the meter during ultimate, plays the full effect once per fill, and starts
 * SuperLaser on the Weapon machine when Primary and Secondary are held at 100. PepsiMax installs
 * stat hooks for ultimate bodies and a death hook that, on the server, damages every living
 * non-player enemy.
 */
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace PepsimanSurvivor
{
    /// <summary>
    /// The super meter. A ki aura appears around Pepsi as it fills.
    /// Press Primary + Secondary together at 100% for SUPER LASER.
    /// </summary>
    internal sealed class PepsiMeter : MonoBehaviour
    {
        /// <summary>
        /// Entries are added in Start and removed in OnDestroy, so Of returns null for a body until
        /// its meter's Start has run.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<CharacterBody, PepsiMeter> all
            = new System.Collections.Generic.Dictionary<CharacterBody, PepsiMeter>();

        /// <summary>
        /// Kept between 0 and 100.
        /// </summary>
        internal float meter;
        /// <summary>
        /// Running hit count. It resets once more than 1.5 s pass between hits.
        /// </summary>
        int combo;
        float lastHit;
        CharacterBody body;
        EntityStateMachine weapon;
        bool wasFull;

        internal static PepsiMeter Of(CharacterBody b)
        {
            return b != null && all.TryGetValue(b, out PepsiMeter m) ? m : null;
        }

        void Start()
        {
            body = GetComponent<CharacterBody>();
            if (body) all[body] = this;
            foreach (EntityStateMachine m in GetComponents<EntityStateMachine>())
            {
                // If no machine named Weapon exists, weapon stays null and Update never starts the
                // laser.
                if (m.customName == "Weapon") weapon = m;
            }
        }
        void OnDestroy()
        {
            if (body) all.Remove(body);
        }

        /// <summary>Called from attack OnHit; fills the meter with combo bonus.</summary>
        internal void OnHit(int hits)
        {
            if (Time.time - lastHit > 1.5f) combo = 0;
            lastHit = Time.time;
            combo += hits;
            // Each extra combo hit adds 10% to the fill, capped at 10 per call. Example:
            // MeterPerHit 2, one hit bringing combo to 4 gives 2 × 1 × 1.3 = 2.6.
            meter = Mathf.Min(100f, meter + Mathf.Min(10f, PepsiConfig.MeterPerHit.Value * hits
                * (1f + Mathf.Max(0, combo - 1) * 0.1f)));
        }

        void Update()
        {
            if (body == null || !body.hasEffectiveAuthority) return;
            // 9 per second, so an ultimate body fills from empty in about 11 s.
            if (PepsiBody.IsUltimate(body)) meter = Mathf.Min(100f, meter + 9f * Time.deltaTime);
            bool full = meter >= 100f;
            // Edge detection through wasFull makes the effect play once per fill, not every frame.
            if (full && !wasFull) PepsiFx.MeterFull(body);
            wasFull = full;
            InputBankTest ib = body.inputBank;
            if (!full || ib == null || weapon == null || !body.healthComponent.alive) return;
            // Checking the current state stops a held input from restarting the laser. Death
            // priority lets it interrupt whatever the Weapon machine is running.
            if (ib.skill1.down && ib.skill2.down && !(weapon.state is SuperLaser))
            {
                meter = 0f;
                weapon.SetInterruptState(new SuperLaser(), EntityStates.InterruptPriority.Death);
            }
        }

        void OnGUI()
        {
            if (!PepsiConfig.ShowHud.Value || body == null || !body.hasEffectiveAuthority) return;
            if (!body.healthComponent || !body.healthComponent.alive) return;
            // The HUD gets the time since the last hit, the same value that governs the 1.5 s
            // combo reset.
            PepsiHud.Draw(meter, combo, Time.time - lastHit);
        }
    }

    /// <summary>
    /// PEPSI MAX: big power boosts, no fall damage, self-filling meter, and
    /// death wipes out every enemy on the map.
    /// </summary>
    internal sealed class PepsiMax : MonoBehaviour
    {
        internal static void Hooks()
        {
            RecalculateStatsAPI.GetStatCoefficients += (CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args) =>
            {
                if (!PepsiBody.IsUltimate(body)) return;
                // These add to multipliers: +50% move speed, +80% attack speed, +15% jump power,
                // and flat regen of 6 plus level (16 at level 10).
                args.moveSpeedMultAdd += 0.5f;
                args.attackSpeedMultAdd += 0.8f;
                args.baseRegenAdd += 6f + body.level;
                args.jumpPowerMultAdd += 0.15f;
            };
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                // Runs after the original so the extra jumps and the fall-damage flag are applied
                // on top of the freshly recalculated values.
                orig(self);
                if (!PepsiBody.IsPepsiman(self)) return;
                bool max = PepsiBody.IsUltimate(self);
                if (max) self.maxJumpCount += 4;                       // fly, in effect
                if (max) self.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            };
            GlobalEventManager.onCharacterDeathGlobal += (DamageReport report) =>
            {
                // Damage is only dealt on the server, and only when the dying body is in ultimate.
                if (!NetworkServer.active || !PepsiBody.IsUltimate(report.victimBody)) return;
                Nuke(report.victimBody);
            };
        }

        /// <summary>Every non-player enemy dies; bosses lose half their health.</summary>
        static void Nuke(CharacterBody pepsi)
        {
            TeamIndex my = pepsi.teamComponent ? pepsi.teamComponent.teamIndex : TeamIndex.Player;
            // Iterates a snapshot, so changes to the live instance list during the loop do not
            // affect it.
            foreach (CharacterBody b in new System.Collections.Generic.List<CharacterBody>(CharacterBody.readOnlyInstancesList))
            {
                if (b == null || b == pepsi || !b.healthComponent || !b.healthComponent.alive) continue;
                if (b.teamComponent && b.teamComponent.teamIndex == my) continue;
                // Player-controlled bodies on other teams are left alone.
                if (b.isPlayerControlled) continue;
                DamageInfo d = new DamageInfo
                {
                    attacker = pepsi.gameObject, inflictor = pepsi.gameObject,
                    position = b.corePosition, procCoefficient = 0f,
                    damageType = DamageType.BypassArmor | DamageType.IgniteOnHit,
                    damageColorIndex = DamageColorIndex.WeakPoint,
                };
                if (b.isBoss || b.isChampion) d.damage = b.healthComponent.fullCombinedHealth * 0.5f;
                else
                {
                    // Ten times full combined health plus BypassArmor and BypassBlock is meant to
                    // be lethal. Proc coefficient 0 keeps on-hit item effects from firing.
                    d.damage = b.healthComponent.fullCombinedHealth * 10f;
                    d.damageType |= DamageType.BypassBlock;
                }
                b.healthComponent.TakeDamage(d);
            }
            Log.Info("PEPSI MAX died: map wiped");
        }
    }
}
