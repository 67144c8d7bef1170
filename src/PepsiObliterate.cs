/*
 * Runs the counter started by PepsiBreak: on entry the authority teleports him behind the given
 * target and grants 2.5 seconds of hidden invincibility, which outlasts the 2.2 second state. Each
 * fixed step then pins him in place facing the target, chains random barrage clips through the
 * PepsiAnimator back to back, and fires a small blast on the target every 0.06 seconds, with one
 * meter hit per blast. After Duration the authority returns to the main state, and OnExit releases
 * the animator.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace PepsimanSurvivor
{
    // the counter: teleport behind the attacker, briefly invincible, and
    // hammer it with a punch barrage
    public class PepsiObliterate : BaseSkillState
    {
        public GameObject target;
        private const float Speed = 3.4f;
        private const float Duration = 2.2f;
        private int part = -1;
        private PepsiAnimator driver;
        private float partEnd;
        private float nextHit;
        private Vector3 face;
        /// <summary>
        /// Each entry is a clip with the start and end times of the slice to play; a slice lasts
        /// (to - from) / Speed, so Combo_Jab runs 0.4 / 3.4, about 0.12 seconds.
        /// </summary>
        private static readonly (string clip, float from, float to)[] Barrage =
        {
            ("Combo_Jab", 0.35f, 0.75f),
            ("Combo_Cross", 0.15f, 0.55f),
            ("Combo_Hook", 0.2f, 0.62f),
            ("Jojo_EightPunch", 0.8f, 1.5f),
            ("Combo_FourPunch", 0.6f, 1.45f),
            ("Express_Uppercut", 0.2f, 0.72f),
            ("Combo_QuadPunch", 0.5f, 1.3f),
            ("Jojo_PunchingBag", 1f, 1.7f),
            ("Combo_IllegalKnee", 0.6f, 1.1f),
            ("Genocide_MmaRoundhouse", 0.5f, 0.95f),
            ("Jojo_Speedbag", 1.6f, 2.2f),
        };

        public override void OnEnter()
        {
            base.OnEnter();
            driver = GetComponent<PepsiAnimator>();
            face = characterDirection ? characterDirection.forward : transform.forward;
            if (isAuthority && target != null)
            {
                CharacterBody tb = target.GetComponent<CharacterBody>();
                Vector3 tfeet = tb ? tb.footPosition : target.transform.position;
                // The back direction is opposite the target's facing; without a direction
                // component it is the line from him to the target, which still puts him on the far
                // side.
                Vector3 tback = tb && tb.characterDirection ? -tb.characterDirection.forward : (tfeet - transform.position).normalized;
                tback.y = 0f;
                // Flattening can leave a near-zero vector, for example when the target faces
                // straight up or down, so it falls back to his own backward direction.
                tback = tback.sqrMagnitude > 0.0001f ? tback.normalized : -transform.forward;
                // a little space beyond the target's radius
                float gap = (tb ? Mathf.Max(1.2f, tb.radius + 0.8f) : 1.5f) + 0.5f * PepsiConfig.S;
                // With a target radius of 1 the gap is max(1.2, 1.8) = 1.8 plus 0.5 times
                // PepsiConfig.S, measured from the target's feet.
                Vector3 behind = tfeet + tback * gap + Vector3.up * 0.2f;
                face = -tback;
                if (characterMotor) characterMotor.Motor.SetPositionAndRotation(behind, Quaternion.LookRotation(face), true);
                characterBody.AddTimedBuffAuthority(RoR2.RoR2Content.Buffs.HiddenInvincibility.buffIndex, 2.5f);
            }
            PepsiFx.Warp(transform.position);
            PepsiSound.Play("tauntcounter", gameObject);
            PepsiSound.Play("shock1", gameObject);
        }

        private void Face()
        {
            if (target != null)
            {
                Vector3 d = target.transform.position - transform.position;
                d.y = 0f;
                // Turning toward the target is skipped within 0.1 units horizontally, where
                // normalizing would be unstable; the last facing is kept instead.
                if (d.sqrMagnitude > 0.01f) face = d.normalized;
            }
            if (characterDirection)
            {
                characterDirection.forward = face;
                characterDirection.moveVector = face;
            }
        }

        public override void Update()
        {
            base.Update();
            Face();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Face();
            if (isAuthority && characterMotor)
            {
                characterMotor.velocity = Vector3.zero;
                characterMotor.moveDirection = Vector3.zero;
            }
            if (driver != null && fixedAge >= partEnd)
            {
                // a new part never repeats the one just played, so no two
                // identical punches sit against each other
                int next = UnityEngine.Random.Range(0, Barrage.Length - 1);
                // With part = 3, Range gives 0 to 9 and values of 3 or more shift up by one, so
                // the result is any index from 0 to 10 except 3.
                if (next >= part) next++;
                part = Mathf.Clamp(next, 0, Barrage.Length - 1);
                var p = Barrage[part];
                // The clip is held 0.05 seconds longer than its slice so it is still playing when
                // partEnd triggers the next one.
                driver.PlayAction(p.clip, p.from, Speed, (p.to - p.from) / Speed + 0.05f, 0.04f);
                partEnd = fixedAge + (p.to - p.from) / Speed;
                if (PepsiConfig.Testing) Log.Info("[obliterate] " + p.clip);
            }
            if (isAuthority && fixedAge >= nextHit && target != null)
            {
                nextHit = fixedAge + 0.06f;
                CharacterBody tb = target.GetComponent<CharacterBody>();
                new RoR2.BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = teamComponent.teamIndex,
                    baseDamage = damageStat * PepsiConfig.Dmg(1.5f, 4f),
                    baseForce = 0f,
                    crit = RollCrit(),
                    damageType = DamageTypeCombo.GenericSpecial,
                    falloffModel = RoR2.BlastAttack.FalloffModel.None,
                    position = tb ? tb.corePosition : target.transform.position,
                    radius = 2.5f * PepsiConfig.SA,
                    procCoefficient = 0.3f,
                    attackerFiltering = RoR2.AttackerFiltering.NeverHitSelf
                }.Fire();
                PepsiMeter.Of(characterBody)?.OnHit(1);
                if (UnityEngine.Random.value < 0.4f) PepsiSound.Any(gameObject, "punchlight", "punchmedium", "punchheavy");
            }
            if (isAuthority && fixedAge >= Duration) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (driver != null && !outer.destroying) driver.Release();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}
