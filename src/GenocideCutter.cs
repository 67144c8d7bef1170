using EntityStates;
using RoR2;
using UnityEngine;

namespace PepsimanSurvivor
{
    // 5E: mma roundhouse. Grabs enemies in the sweep and flings
    // them upward with him.
    public class GenocideCutter : PepsiAction
    {
        protected override string Clip => "Genocide_MmaRoundhouse";
        protected override float SegStart => 0.38f;
        protected override float SegEnd => 1.25f;
        protected override float SpeedMult => 1.3f;
        protected override float ExitFraction => 0.45f;

        public override void OnEnter()
        {
            base.OnEnter();
            PepsiSound.Play("genocidecutter", gameObject);
            PepsiFx.Rising(characterBody, Forward);
            if (!isAuthority || !characterMotor) return;
            Vector3 fwd = Forward;
            // one sphere search for both the boost and the heavy check
            HurtBox[] near = new SphereSearch
            {
                origin = Body + fwd * 1.2f * S,
                radius = 3.2f * S,
                mask = LayerIndex.entityPrecise.mask
            }.RefreshCandidates()
                .FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(teamComponent.teamIndex))
                .FilterCandidatesByDistinctHurtBoxEntities()
                .GetHurtBoxes();
            float heaviest = 0f;
            // With nothing caught, heaviest stays 0 and the boost below is the full amount.
            foreach (HurtBox hb in near) heaviest = Mathf.Max(heaviest, Mass(hb.healthComponent ? hb.healthComponent.body : null));
            // enemies scale the boost by sqrt(mass) so the huge ones barely
            // budge for him; 150kg is full power
            float carried = heaviest <= 0f ? 1f : Mathf.Clamp(Mathf.Sqrt(150f / heaviest), 0.25f, 1f);
            float boost = 26f * SV * carried;
            characterMotor.Motor.ForceUnground(0.1f);
            characterMotor.velocity = fwd * 6f + Vector3.up * boost;
            // the grab: anything close comes up with him and gets slammed
            foreach (HurtBox hb in near)
            {
                CharacterBody b = hb.healthComponent ? hb.healthComponent.body : null;
                if (!b) continue;
                Blast(hb.transform.position, 0.6f, PepsiConfig.Dmg(2.2f, 4f),
                    (Vector3.up * boost + fwd * 4f) * Mass(b),
                    DamageTypeCombo.GenericUtility, 0.5f);
            }
            if (PepsiConfig.Testing) Log.Info($"[cutter] {near.Length} carried, heaviest {heaviest:F0} -> x{carried:F2}");
        }

        private static float Mass(CharacterBody b)
        {
            // A missing body weighs 0 so it never raises the heaviest value.
            if (!b) return 0f;
            if (b.characterMotor) return Mathf.Max(1f, b.characterMotor.mass);
            if (b.rigidbody) return Mathf.Max(1f, b.rigidbody.mass);
            // Bodies with neither a motor nor a rigidbody count as 100kg, so they still get lifted
            // and still weigh in on the boost.
            return 100f; // neither motor nor rigidbody
        }

        protected override void Events()
        {
            // three spread hits along the kick
            foreach (float t in new[] { 0.55f, 0.72f, 0.85f })
                At(t, () =>
                {
                    // hits once every time his leg passes
                    if (Blast(Body + Forward * 0.8f * S, 3.6f * S,
                        PepsiConfig.Dmg(2.2f, 4f), Vector3.zero, DamageTypeCombo.GenericUtility, 1f) > 0)
                        PepsiSound.Play("stinghit", gameObject);
                });
        }
    }
}
