/*
 * Secondary move built on PepsiAction. It plays the vending-slam clip at 0.85 speed with movement
 * slowed and a 60% chance of a voice line, plays a sound at clip time 0.30, and at 0.74 fires one
 * stunning blast on the ground plus the slam effect.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace PepsimanSurvivor
{
    public class VendingSlam : PepsiAction
    {
        protected override string Clip => "Custom_VendingSlam";
        protected override float SpeedMult => 0.85f;
        /// <summary>
        /// This move can only be interrupted by any state after 80% of its segment has played.
        /// </summary>
        protected override float ExitFraction => 0.8f;
        protected override bool Root => true;

        public override void OnEnter()
        {
            base.OnEnter();
            PepsiSound.Maybe(0.6f, gameObject, "voicefstrong");
        }

        protected override void Events()
        {
            At(0.30f, () => PepsiSound.Play("chainsaw", gameObject));
            At(0.74f, () =>
            {
                Vector3 fwd = Forward;
                // Up crossed with the flat forward gives the body's right in Unity's left-handed
                // axes.
                Vector3 side = Vector3.Cross(Vector3.up, fwd);
                // Impact point is 1.9 units ahead of the feet and 0.45 to the right, scaled by
                // effect size S.
                Vector3 pos = characterBody.footPosition + (fwd * 1.9f + side * 0.45f) * S;
                DamageTypeCombo t = DamageTypeCombo.GenericSecondary | DamageType.Stun1s;
                // The blast is raised 0.5 units off the ground and covers 6.5 units times the area
                // scale, throwing enemies up 2500 and forward 1500. Its 1 s stun comes from the
                // damage type.
                Blast(pos + Vector3.up * 0.5f * S, 6.5f * SA, PepsiConfig.Dmg(9f, 4f),
                    Vector3.up * 2500f + fwd * 1500f, t);
                // The effect uses the same point and radius as the blast, so the visual matches
                // the damage area.
                PepsiFx.Slam(pos, 6.5f * SA, fwd);
                PepsiSound.Play("bang", gameObject);
                PepsiSound.Play("bighit2", gameObject);
            });
        }
    }
}
