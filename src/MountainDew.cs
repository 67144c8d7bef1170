/*
 * Plays a slice of a baseball-pitch clip and, at one scheduled point, throws a Mountain Dew
 * projectile on an upward arc. Events registers two timed callbacks with At: an optional voice
 * line early on, then the throw, which plays its sound on every instance but spawns the projectile
 * only on the authority.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace PepsimanSurvivor
{
    // 5T Mountain Dew: shakes up a can and throws it in an arc.
    public class MountainDew : PepsiAction
    {
        protected override string Clip => "Dew_BaseballPitching";
        protected override float SegStart => 1.55f;
        protected override float SegEnd => 2.5f;
        protected override float SpeedMult => 1.9f;
        protected override float ExitFraction => 0.55f;

        protected override void Events()
        {
            At(1.6f, () => PepsiSound.Maybe(0.2f, gameObject, "voicedspecialshake"));
            At(2.08f, () =>
            {
                PepsiSound.Play("throwshake", gameObject);
                if (!isAuthority || PepsiDew.Projectile == null) return;
                // The direction tilts about 33 degrees above his facing, since atan(0.55 / 0.85)
                // is roughly 33; FireProjectileInfo takes it as the look rotation, while
                // speedOverride sets the launch speed.
                Vector3 fwd = Forward * 0.85f + Vector3.up * 0.55f;
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = PepsiDew.Projectile,
                    position = Body + (Forward * 0.6f + Vector3.up * 0.6f) * S,
                    rotation = Util.QuaternionSafeLookRotation(fwd),
                    owner = gameObject,
                    damage = damageStat * PepsiConfig.Dmg(6f, 4f),
                    force = 1500f,
                    crit = RollCrit(),
                    speedOverride = 11f * SV
                });
            });
        }
    }
}
