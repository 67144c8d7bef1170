/*
 * Base entity state for the character's clip-driven moves. On entry it computes a playback speed,
 * starts the clip segment on the PepsiAnimator, fixes or aims the facing, and collects timed
 * actions from the subclass's Events override. Each FixedUpdate advances clipTime in clip seconds,
 * runs every action whose time has been reached, calls Tick, and returns the machine to its main
 * state once the segment end is passed, unless handedOff is set. Subclasses shape a move by
 * overriding the properties and deal damage through Blast, which also feeds the PepsiMeter. Until
 * ExitFraction of the segment has played, the state only yields to PrioritySkill.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace PepsimanSurvivor
{
    /// <summary>
    /// Shared machinery: animation playback, timed clip events, aiming and
    /// blast attacks. Attacks bite on frames, grounded or airborne.
    /// </summary>
    public abstract class PepsiAction : BaseSkillState
    {
        protected abstract string Clip { get; }
        protected virtual float SegStart => 0f;
        /// <summary>
        /// A value of zero or below means play to the clip's full length, which OnEnter reads from
        /// the animator.
        /// </summary>
        protected virtual float SegEnd => -1f;
        protected virtual float SpeedMult => 1f;
        protected virtual bool ScaleWithAttackSpeed => true;
        protected virtual float ExitFraction => 1f;
        protected virtual bool Root => false;
        protected virtual bool LockFacing => false;
        protected virtual float FacingYaw => 0f;
        protected static float S => PepsiConfig.S;              // effect size
        protected static float SA => PepsiConfig.SA;            // area
        /// <summary>
        /// Velocity scales at a quarter of the size scale: with S at 2, SV is 1 + 1 × 0.25 = 1.25.
        /// </summary>
        protected static float SV => 1f + (S - 1f) * 0.25f;     // velocity

        /// <summary>
        /// Clip seconds played per real second. It is set once in OnEnter, so later attack speed
        /// changes do not affect a move already running.
        /// </summary>
        protected float speed;
        /// <summary>
        /// Position in the clip in clip seconds. It starts at SegStart, so event times and segment
        /// bounds all share this scale.
        /// </summary>
        protected float clipTime;
        protected float segEnd;
        /// <summary>
        /// When a subclass sets this, reaching segEnd no longer sends the machine back to main.
        /// </summary>
        protected bool handedOff;
        protected Vector3 lockFwd;
        internal PepsiAnimator driver;

        /// <summary>
        /// Pending (clip time, action) pairs. Each one fires once and is then removed.
        /// </summary>
        readonly System.Collections.Generic.List<(float, System.Action)> events
            = new System.Collections.Generic.List<(float, System.Action)>();
        /// <summary>
        /// Times are clip positions, not seconds since entry. FixedUpdate scans the list on every
        /// tick, so an action added after OnEnter still fires.
        /// </summary>
        protected void At(float clipSeconds, System.Action a)
        {
            events.Add((clipSeconds, a));
        }

        public override void OnEnter()
        {
            base.OnEnter();
            driver = GetComponent<PepsiAnimator>();
            // Example: config AttackSpeed 1, SpeedMult 1.15 and attackSpeedStat 1.5 give 1.725
            // clip seconds per second.
            speed = PepsiConfig.AttackSpeed.Value * SpeedMult * (ScaleWithAttackSpeed ? attackSpeedStat : 1f);
            // With no animator the length is 0. Without a SegEnd override, segEnd is then 0 and
            // the state ends on its first authority FixedUpdate.
            float length = driver ? driver.ClipLength(Clip) : 0f;
            segEnd = SegEnd > 0f ? SegEnd : length;
            clipTime = SegStart;
            // Real duration is segment length over speed plus 0.05 s. Example: a 0.5 s segment at
            // speed 1.15 plays for about 0.485 s.
            if (driver) driver.PlayAction(Clip, SegStart, speed, (segEnd - SegStart) / speed + 0.05f, 0.08f);
            if (LockFacing)
            {
                // Rotates the flat aim direction by FacingYaw degrees around the up axis and keeps
                // it for the whole move.
                lockFwd = Quaternion.Euler(0f, FacingYaw, 0f) * Forward;
                Face();
            }
            else
            {
                // the body only turns toward the aim ray while the aim timer is up
                if (characterBody) characterBody.SetAimTimer(2f);
                StartAimMode(2f, false);
            }
            // Events that fall before SegStart are dropped. Otherwise they would all fire on the
            // first tick, because clipTime already starts past them.
            Events();
            for (int i = events.Count - 1; i >= 0; i--)
            {
                if (events[i].Item1 < SegStart) events.RemoveAt(i);
            }
        }

        protected virtual void Events() { }

        protected void Face()
        {
            if (!characterDirection) return;
            characterDirection.forward = lockFwd;
            characterDirection.moveVector = lockFwd;
        }
        public override void Update()
        {
            base.Update();
            // Re-applied every frame as well as every physics step so nothing else can turn the
            // body in between.
            if (LockFacing) Face();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            clipTime += Time.fixedDeltaTime * speed;
            if (Root && isAuthority && characterMotor)
                characterMotor.moveDirection *= 0.3f;
            if (LockFacing) Face();
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i].Item1 <= clipTime)
                {
                    System.Action a = events[i].Item2;
                    // Decrementing i after removal keeps the loop from skipping the next entry.
                    // Several events due in the same tick fire in list order.
                    events.RemoveAt(i--);
                    a();
                }
            }
            Tick();
            // Only the authority changes state; other copies follow through networking.
            if (clipTime >= segEnd && isAuthority && !handedOff) outer.SetNextStateToMain();
        }
        protected virtual void Tick() { }

        protected Vector3 Forward
        {
            get
            {
                Vector3 f = inputBank ? inputBank.aimDirection : transform.forward;
                f.y = 0f;
                // Aim is flattened to the horizontal plane. If it was almost straight up or down
                // (squared length under 0.0001), the transform's forward is used instead.
                return f.sqrMagnitude > 0.0001f ? f.normalized : transform.forward;
            }
        }
        protected Vector3 Body => characterBody.corePosition;

        /// <summary>Fires a blast on the authority and feeds the meter with its hit count.</summary>
        protected int Blast(Vector3 pos, float radius, float coefficient, Vector3 force,
                            DamageTypeCombo type, float proc = 1f)
        {
            // Events run on every copy, but only the authority fires damage, so other copies get 0
            // hits and do not fill the meter.
            if (!isAuthority) return 0;
            // Damage is flat across the radius (no falloff). The only knockback is the given force
            // vector, because base force is 0.
            int hits = new BlastAttack
            {
                attacker = gameObject, inflictor = gameObject, teamIndex = teamComponent.teamIndex,
                baseDamage = damageStat * coefficient, baseForce = 0f, bonusForce = force,
                crit = RollCrit(), damageType = type, falloffModel = BlastAttack.FalloffModel.None,
                position = pos, radius = radius, procCoefficient = proc,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire().hitCount;
            if (hits > 0) PepsiMeter.Of(characterBody)?.OnHit(hits);
            return hits;
        }

        public override void OnExit()
        {
            // Skips giving the animator back when the whole state machine is being torn down.
            if (driver != null && !outer.destroying) driver.Release();
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Example: a 0.5 clip-second segment with ExitFraction 0.7 can be cut by any state
            // after 0.35 clip seconds have played.
            return clipTime - SegStart < (segEnd - SegStart) * ExitFraction
                ? InterruptPriority.PrioritySkill : InterruptPriority.Any;
        }
    }
}
