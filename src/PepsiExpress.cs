/*
 * Launches him forward and slightly up on entry, then at 0.42 of the clip swaps that for a steep
 * upward velocity, with four hit checks spread across the move. Motion changes run only on the
 * authority; the hits go through Blast at 0.3, 0.45, 0.6 and 0.75, so the first lands during the
 * dash and the rest during the rise.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace PepsimanSurvivor
{
    // 5R Pepsi Express: a forward dash into a rising uppercut
    public class PepsiExpress : PepsiAction
    {
        protected override string Clip => "Custom_Uppercut";
        protected override float SegStart => 0.12f;
        protected override float SpeedMult => 1.1f;
        protected override float ExitFraction => 0.5f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority && characterMotor)
            {
                // Ungrounding first keeps the motor from pinning him to the floor, so the upward
                // part of the velocity takes effect.
                characterMotor.Motor.ForceUnground(0.1f);
                characterMotor.velocity = Forward * 16f * SV + Vector3.up * 8f;
            }
            PepsiSound.Play("dashcharge", gameObject);
            PepsiSound.Maybe(0.6f, gameObject, "voicefspecial");
        }

        protected override void Events()
        {
            At(0.42f, () =>
            {
                if (isAuthority && characterMotor)
                    characterMotor.velocity = Forward * 5f + Vector3.up * 30f * SV;
                PepsiSound.Play("trainwhistle", gameObject);
                PepsiSound.Play("dash2", gameObject);
                PepsiFx.Rising(characterBody, Forward);
            });
            foreach (float t in new[] { 0.3f, 0.45f, 0.6f, 0.75f })
            {
                At(t, () =>
                {
                    if (Blast(Body + Forward * 0.6f * S, 3.4f * S,
                        PepsiConfig.Dmg(2f, 4f), Vector3.up * 2000f, DamageTypeCombo.GenericUtility, 1f) > 0)
                        PepsiSound.Play("bighit", gameObject);
                });
            }
        }
    }
}
