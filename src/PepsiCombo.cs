/*
 * Eight-step primary built on PepsiAction. The SteppedSkillDef calls SetStep before entry to pick
 * a row of Steps, and the index is serialized as one byte so remote copies play the same row. Each
 * row gives the clip, segment bounds and the clip times at which Events schedules a Blast in front
 * of the body. The heavy row and the uppercut row get stronger force and their own hit sounds.
 * Hits while airborne raise upward velocity to at least 4, so juggling keeps the body aloft.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace PepsimanSurvivor
{
    /// <summary>
    /// Pepsi Combo: an eight-step stepped primary. Each step plays its own clip
    /// segment and hits on the listed clip times, grounded or airborne; the
    /// last step is a heavy knee.
    /// </summary>
    public class PepsiCombo : PepsiAction, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Fields: clip name, segment start and end in clip seconds, hit times inside that segment,
        /// and heavy flag. Example: the jab plays 0.32 to 0.82 and hits at 0.57. A hit time below
        /// start would be dropped by the base state.
        /// </summary>
        internal static readonly (string clip, float start, float end, float[] hits, bool heavy)[] Steps =
        {
            ("Combo_Jab", 0.32f, 0.82f, new[] { 0.57f }, false),
            ("Combo_Cross", 0.12f, 0.62f, new[] { 0.35f }, false),
            ("Combo_Hook", 0.17f, 0.68f, new[] { 0.40f }, false),
            ("Combo_FourPunch", 0.60f, 1.50f, new[] { 0.87f, 1.35f }, false),
            ("Express_Uppercut", 0.15f, 0.80f, new[] { 0.47f }, false),
            ("Combo_QuadPunch", 0.50f, 1.35f, new[] { 0.70f, 1.17f }, false),
            ("Jojo_EightPunch", 0.80f, 1.45f, new[] { 0.95f, 1.25f }, false),
            ("Combo_IllegalKnee", 0.52f, 1.35f, new[] { 0.90f }, true),
        };
        /// <summary>
        /// Indexed by step modulo 4, so steps 0 and 4 share the first voice and the knee (step 7)
        /// gets the last.
        /// </summary>
        static readonly string[] Voices = new[] { "voicejab1", "voicejab2", "voicejab3", "voicedattack" };
        int step;

        /// <summary>
        /// Clamping keeps any step count from the skill def inside the eight rows.
        /// </summary>
        public void SetStep(int i) => step = Mathf.Clamp(i, 0, Steps.Length - 1);
        public override void OnSerialize(NetworkWriter w) { base.OnSerialize(w); w.Write((byte)step); }
        public override void OnDeserialize(NetworkReader r)
        {
            base.OnDeserialize(r);
            // The byte read is clamped too, so a bad value from the network cannot index past
            // Steps.
            step = Mathf.Clamp(r.ReadByte(), 0, Steps.Length - 1);
        }
        protected override string Clip => Steps[step].clip;
        protected override float SegStart => Steps[step].start;
        protected override float SegEnd => Steps[step].end;
        protected override float SpeedMult => 1.15f;
        /// <summary>
        /// The next step can only cut in after 70% of this segment, because the combo skill
        /// interrupts at priority Any.
        /// </summary>
        protected override float ExitFraction => 0.7f;

        public override void OnEnter()
        {
            base.OnEnter();
            bool heavy = Steps[step].heavy;
            PepsiSound.Any(gameObject, new[] { heavy ? "whiffheavy" : "whifffast", heavy ? "whiffmedium" : "whifflight" });
            // 30% chance of a voice line per step.
            PepsiSound.Maybe(0.3f, gameObject, Voices[step % Voices.Length]);
            if (PepsiConfig.Testing) Log.Info($"[combo] step {step} {Clip}");
        }

        protected override void Events()
        {
            var current = Steps[step];
            foreach (float h in current.hits)
            {
                At(h, () =>
                {
                    bool heavy = current.heavy;
                    bool launch = current.clip == "Express_Uppercut";
                    float coeff = PepsiConfig.Dmg(heavy ? 5f : 2.6f, 4f);
                    Vector3 fwd = Forward;
                    // Knockback: the knee is forward 2500 plus up 900, the uppercut is forward 600
                    // plus up 1800, and other punches are forward 600 only.
                    Vector3 force = fwd * (heavy ? 2500f : 600f) + Vector3.up * (heavy ? 900f : (launch ? 1800f : 0f));
                    // Centre 1.4 (knee) or 1.6 units ahead, radius 2.4 or 2.1, all scaled by
                    // effect size S.
                    int hit = Blast(Body + fwd * (heavy ? 1.4f : 1.6f) * S, (heavy ? 2.4f : 2.1f) * S, coeff, force,
                        DamageTypeCombo.GenericPrimary);
                    if (hit > 0)
                        PepsiSound.Play(heavy ? "kickhit" : (launch ? "punchheavy" : (current.hits.Length > 1 ? "punchmedium" : "punchlight")), gameObject);
                    if (isAuthority && characterMotor && !characterMotor.isGrounded)
                        characterMotor.velocity.y = Mathf.Max(characterMotor.velocity.y, 4f);
                });
            }
        }
    }
}
