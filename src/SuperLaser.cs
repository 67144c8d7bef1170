/*
 * Runs a channeled beam: on entry it fixes the beam direction from the locked facing and the aim
 * pitch and calls PepsiFx.FreezeEveryone, at 0.62 of the clip it creates a PepsiBeam and opens a
 * 1.6 second firing window, and while that window is open each fixed step pushes him backward.
 * Tick deals the damage every 0.1 seconds on the authority with a sphere sweep along the beam, and
 * OnExit stops the beam however the state ends.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace PepsimanSurvivor
{
    // 5G: lean back and fire the beam where he aims. The damage sphere is
    // swept from just behind the beam's origin along its direction, so what
    // you hit is what you see.
    public class SuperLaser : PepsiAction
    {
        private const float Fire = 0.62f;
        private const float BeamTime = 1.6f;
        private const float Range = 1500f;
        private const float Recoil = 2.2f;
        protected override string Clip => "Custom_SuperLaser";
        protected override float SpeedMult => 1f / PepsiConfig.AttackSpeed.Value;
        protected override bool ScaleWithAttackSpeed => false;
        protected override bool LockFacing => true;
        protected override float SegEnd => 2.22f;
        private float beamUntil = -1f; // negative = no beam
        private float nextTick;
        private Vector3 beamDir;
        private PepsiBeam beam;

        public override void OnEnter()
        {
            base.OnEnter();
            // aim: horizontal from the locked facing, pitch from the camera
            Vector3 aim = inputBank ? inputBank.aimDirection : transform.forward;
            // The horizontal length of the aim is kept but turned onto the locked facing, so only
            // pitch comes from the camera; aim with horizontal part 0.8 and y 0.6 gives
            // lockFwd·0.8 + up·0.6, unit length when lockFwd is.
            beamDir = (lockFwd * new Vector2(aim.x, aim.z).magnitude + Vector3.up * aim.y).normalized;
            PepsiFx.FreezeEveryone(characterBody, 4f);
            PepsiSound.Play("supercombo", gameObject);
            PepsiSound.Play("lazercharge", gameObject);
        }

        protected override void Events()
        {
            At(Fire, () =>
            {
                beamUntil = fixedAge + BeamTime;
                beam = PepsiBeam.Create(driver, characterBody, beamDir, Range);
                PepsiSound.Play("superlazer", gameObject);
                PepsiSound.Play("lazerfire", gameObject);
            });
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor) return;
            characterMotor.moveDirection = Vector3.zero;
            // the beam pushes him back while it fires
            float recoil = beamUntil > 0f && fixedAge <= beamUntil ? Recoil * SV : 0f;
            // Vertical velocity is kept so gravity still acts; horizontally he is set to move
            // against the facing at the recoil speed, or held still when the beam is off.
            characterMotor.velocity = new Vector3(-lockFwd.x * recoil, characterMotor.velocity.y, -lockFwd.z * recoil);
        }

        protected override void Tick()
        {
            // beamUntil stays at -1 until the fire event, so no ticks run before the beam appears.
            if (beamUntil < 0f || fixedAge > beamUntil || fixedAge < nextTick) return;
            // The next tick time advances before the authority check, keeping the same 0.1 second
            // schedule on every instance.
            nextTick = fixedAge + 0.1f;
            if (!isAuthority) return;
            // the cast starts one sphere radius behind the origin and runs forward
            Vector3 from = beam != null ? beam.Origin : GetAimRay().origin;
            float w = 5f * S;
            // Starting one radius w behind the origin and casting Range + w makes the swept volume
            // reach back to the origin itself.
            Vector3 start = from - beamDir * w;
            var seen = new System.Collections.Generic.HashSet<RoR2.HealthComponent>();
            int hitCount = 0;
            foreach (RaycastHit rh in Physics.SphereCastAll(start, w, beamDir, Range + w, RoR2.LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                RoR2.HurtBox hurt = rh.collider ? rh.collider.GetComponent<RoR2.HurtBox>() : null;
                RoR2.HealthComponent hc = hurt ? hurt.healthComponent : null;
                if (hc == null || !hc.alive || hc.gameObject == gameObject) continue;
                // Targets are counted once per HealthComponent, since several hurtboxes of one
                // body can all be hit by one sweep.
                if (!seen.Add(hc)) continue;
                // Same-team bodies are dropped unless the friendly fire rules allow a splash hit.
                if (!RoR2.FriendlyFireManager.ShouldSplashHitProceed(hc, teamComponent.teamIndex)) continue;
                new RoR2.BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = teamComponent.teamIndex,
                    baseDamage = damageStat * PepsiConfig.Dmg(5f, 3f),
                    baseForce = 0f,
                    bonusForce = beamDir * 600f,
                    crit = RollCrit(),
                    damageType = DamageTypeCombo.GenericSpecial,
                    falloffModel = RoR2.BlastAttack.FalloffModel.None,
                    position = hurt.transform.position,
                    radius = 0.8f,
                    procCoefficient = 0.5f,
                    attackerFiltering = RoR2.AttackerFiltering.NeverHitSelf
                }.Fire();
                hitCount++;
            }
            // meter gain per tick is capped at three hits however many
            // enemies the beam caught
            if (hitCount > 0) PepsiMeter.Of(characterBody)?.OnHit(Mathf.Min(hitCount, 3));
            if (PepsiConfig.Testing && hitCount > 0) Log.Info($"[laser] tick hit {hitCount}");
        }

        public override void OnExit()
        {
            if (beam != null) beam.Stop();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}
