/*
 * Plays a puddle-drop clip, holding him still on the ground, and at 0.5 of the clip spawns a
 * PepsiPuddle just ahead of his feet. The spot is snapped to world geometry found by a short
 * downward raycast.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace PepsimanSurvivor
{
    // 5Q: a puddle just ahead of his feet.
    public class PepsiPuddleThrow : PepsiAction
    {
        protected override string Clip => "Custom_Puddle";
        protected override float SpeedMult => 1.2f;
        protected override float ExitFraction => 0.6f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only horizontal motion is cleared, and only while grounded, so a throw started in
            // the air keeps its momentum and falling speed.
            if (isAuthority && characterMotor && characterMotor.isGrounded)
            {
                characterMotor.moveDirection = Vector3.zero;
                characterMotor.velocity.x = 0f;
                characterMotor.velocity.z = 0f;
            }
        }

        protected override void Events()
        {
            At(0.05f, () => PepsiSound.Maybe(0.5f, gameObject, "voicedtilt2"));
            At(0.5f, () =>
            {
                PepsiSound.Play("cheese", gameObject);
                Vector3 feet = characterBody.footPosition;
                Vector3 spot = feet + Forward * 1.3f * S;
                // if there's floor under the dropped position, sit the puddle on it
                if (Physics.Raycast(spot + Vector3.up * 2f * S, Vector3.down, out RaycastHit d,
                    2f * S + 3f, LayerIndex.world.mask))
                {
                    // The ray starts 2·S above the spot and runs 2·S + 3 down, so floor up to 3
                    // units below the spot is found; with no hit the puddle goes slightly below
                    // his feet.
                    spot = d.point;
                }
                else
                {
                    spot = feet + Vector3.down * 0.12f;
                }
                PepsiPuddle.Spawn(gameObject, spot, damageStat, teamComponent.teamIndex);
            });
        }
    }
}
