/*
 * Builds the Dew Blast projectile once, from a cloned Commando grenade, and defines the behaviours
 * it carries. Build swaps in a spinning can ghost and tunes the impact explosion in one of two
 * modes. In the first, it is a plain blast of Radius. In the second, used when the DewPillar
 * effect is available, the impact is harmless and only plays that effect, while
 * PepsiDewColumnDamage deals damage in a tall capsule above the landing point. Both modes read
 * PepsiDew.Radius, so changing it moves the blast and the column together. The finished prefab is
 * added to Content.Projectiles and must be built before anything fires it.
 */
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace PepsimanSurvivor
{
    // Dew Blast: a can thrown as a reskinned Commando grenade.
    internal static class PepsiDew
    {
        /// <summary>
        /// Null until Build succeeds, and stays null if the grenade prefab cannot be loaded.
        /// </summary>
        internal static GameObject Projectile;
        internal static GameObject Ghost;
        /// <summary>
        /// Height in world units of the top of the damage column above the impact point.
        /// </summary>
        internal const float ColumnHeight = 300f;

        /// <summary>
        /// Shared by the blast and the column; for example, a PepsiConfig.SA of 1.5 gives 9.
        /// </summary>
        internal static float Radius { get { return 6f * PepsiConfig.SA; } }

        internal static void Build()
        {
            GameObject src = PepsiAssets.Load<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Commando.CommandoGrenadeProjectile_prefab);
            if (src == null) { Log.Error("CommandoGrenadeProjectile missing"); return; }
            Projectile = src.InstantiateClone("PepsiDewProjectile", true);

            // Built as a live object, cloned into a non-networked prefab below, then destroyed so
            // no stray copy stays in the scene.
            GameObject ghostParent = new GameObject("PepsiDewGhost");
            ghostParent.AddComponent<ProjectileGhostController>();
            if (PepsiAssets.DewCan != null)
            {
                GameObject can = GameObject.Instantiate(PepsiAssets.DewCan, ghostParent.transform);
                can.transform.localScale = Vector3.one * 2.2f * PepsiConfig.S;
                can.AddComponent<PepsiSpin>();
            }
            Ghost = ghostParent.InstantiateClone("PepsiDewGhost", false);
            Object.Destroy(ghostParent);
            Projectile.GetComponent<ProjectileController>().ghostPrefab = Ghost;

            ProjectileImpactExplosion impacter = Projectile.GetComponent<ProjectileImpactExplosion>();
            // With the pillar effect the blast is left out: the column does its own damage.
            bool pillar = PepsiVfx.Has(PepsiVfx.DewPillar);
            if (impacter != null)
            {
                // In pillar mode the blast still runs, but with a 0.5 radius and zero damage and
                // proc it hurts no one, and PepsiDewColumnDamage deals the damage instead.
                impacter.blastRadius = pillar ? 0.5f : Radius;
                impacter.blastDamageCoefficient = pillar ? 0f : 1f;
                impacter.blastProcCoefficient = pillar ? 0f : 1f;
                impacter.bonusBlastForce = Vector3.zero;
                impacter.destroyOnWorld = true;
                impacter.destroyOnEnemy = true;
                impacter.lifetime = 5f;
                // Explodes on first contact with world or enemy, or when its 5 second lifetime
                // runs out, with no fuse started by impact.
                impacter.timerAfterImpact = false;
                impacter.impactEffect = pillar
                    ? PepsiVfxTrigger.Make("PepsiDewImpact", PepsiVfx.DewPillar)
                    : (PepsiFx.DewExplosionEffect ?? impacter.impactEffect);
                // No falloff: every target inside the radius takes full damage.
                impacter.falloffModel = BlastAttack.FalloffModel.None;
            }
            // Added only in pillar mode; it reacts to the same impact through
            // IProjectileImpactBehavior.
            if (pillar) Projectile.AddComponent<PepsiDewColumnDamage>();
            ProjectileSimple simple = Projectile.GetComponent<ProjectileSimple>();
            // Unity's bool conversion skips this when the grenade has no ProjectileSimple.
            if (simple) simple.desiredForwardSpeed = 11f;
            Content.Projectiles.Add(Projectile);
        }
    }

    // Damage for the whole column above the point where the can lands.
    internal sealed class PepsiDewColumnDamage : MonoBehaviour, IProjectileImpactBehavior
    {
        /// <summary>
        /// Guards against a second impact callback dealing the column damage twice.
        /// </summary>
        private bool done;

        public void OnProjectileImpact(ProjectileImpactInfo impact)
        {
            // Damage runs on the server only. Because done is set before the component checks, a
            // projectile without ProjectileDamage gives up for good.
            if (done || !UnityEngine.Networking.NetworkServer.active) return;
            done = true;
            ProjectileController ctrl = GetComponent<ProjectileController>();
            ProjectileDamage dmg = GetComponent<ProjectileDamage>();
            TeamFilter tf = GetComponent<TeamFilter>();
            if (dmg == null) return;
            GameObject owner = ctrl ? ctrl.owner : null;
            // Without a TeamFilter the column treats the attacker as the player team.
            TeamIndex team = tf ? tf.teamIndex : TeamIndex.Player;
            Vector3 at = impact.estimatedPointOfImpact;
            float r = PepsiDew.Radius;
            System.Collections.Generic.HashSet<HealthComponent> seen = new System.Collections.Generic.HashSet<HealthComponent>();
            int hits = 0;
            // The capsule's sphere centres run from half a radius below the impact to ColumnHeight
            // above it. With r = 6 it spans 9 units below to 306 above, 6 wide on each side.
            foreach (Collider col in Physics.OverlapCapsule(at - Vector3.up * r * 0.5f,
                at + Vector3.up * PepsiDew.ColumnHeight, r, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox hb = col.GetComponent<HurtBox>();
                HealthComponent h = hb ? hb.healthComponent : null;
                if (h == null || !h.alive) continue;
                // One hit per victim, however many hurtboxes it has.
                if (!seen.Add(h)) continue;
                // The owner is added to seen before this check, so it is skipped no matter how
                // many of its hurtboxes match.
                if (h.gameObject == owner) continue;
                if (!FriendlyFireManager.ShouldSplashHitProceed(h, team)) continue;
                DamageInfo di = new DamageInfo
                {
                    attacker = owner,
                    inflictor = gameObject,
                    position = hb.transform.position,
                    damage = dmg.damage,
                    crit = dmg.crit,
                    force = Vector3.up * 1500f,
                    procCoefficient = 1f,
                    damageType = dmg.damageType,
                    damageColorIndex = DamageColorIndex.Default
                };
                h.TakeDamage(di);
                // Both hit events are raised so effects hooked to them react to column hits as
                // well.
                GlobalEventManager.instance.OnHitEnemy(di, h.gameObject);
                GlobalEventManager.instance.OnHitAll(di, h.gameObject);
                hits++;
            }
            // Counts distinct victims, so the meter gets a single call carrying the total.
            if (hits > 0 && owner) PepsiMeter.Of(owner.GetComponent<CharacterBody>())?.OnHit(hits);   // column hits fill the meter
        }
    }

    // Spins the can in flight.
    internal sealed class PepsiSpin : MonoBehaviour
    {
        /// <summary>
        /// 900 degrees per second about the local x axis is two and a half turns a second; scaling
        /// by frame time keeps that speed at any frame rate.
        /// </summary>
        private void Update() { transform.Rotate(Vector3.right, 900f * Time.deltaTime, Space.Self); }
    }
}
