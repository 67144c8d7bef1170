// Stand-in for RoR2's damage pipeline: HealthComponent, DamageInfo and damage types, death, stun and freeze, global events.
using System;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    [Flags] public enum DamageType : uint { NonLethal = 1, BypassArmor = 2, Stun1s = 4, IgniteOnHit = 8, BypassBlock = 16, FallDamage = 32 }

    // Damage sources are not modelled: every Generic* combo is plain Generic.
    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public static DamageTypeCombo GenericPrimary => default;
        public static DamageTypeCombo GenericSecondary => default;
        public static DamageTypeCombo GenericUtility => default;
        public static DamageTypeCombo GenericSpecial => default;
        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo { damageType = t };
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b) { a.damageType |= b; return a; }
        public bool HasFlag(DamageType t) => (damageType & t) == t;
    }

    public enum DamageColorIndex : byte { Default, WeakPoint }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public Vector3 position, force;
        public float damage, procCoefficient = 1f;
        public bool crit, rejected;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
    }

    /// <summary>
    /// Holds only the victim body; the game's DamageReport also carries the attacker, the
    /// DamageInfo and the damage dealt.
    /// </summary>
    public class DamageReport
    {
        public readonly CharacterBody victimBody;
        public DamageReport(CharacterBody victimBody) { this.victimBody = victimBody; }
    }

    // A plain object: raises the death event; the hits it is told about change nothing.
    public class GlobalEventManager
    {
        public static GlobalEventManager instance = new GlobalEventManager();
        public static event Action<DamageReport> onCharacterDeathGlobal;
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { }
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }
        public static void RaiseDeath(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
    }

    public partial class HealthComponent : NetworkBehaviour
    {
        public float health;
        public bool godMode;
        private bool initialized;

        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : Mathf.Max(health, 1f);
        // No shield or barrier in the stand-in.
        public float fullCombinedHealth => fullHealth;
        public float combinedHealth => health;
        public bool alive => health > 0f;

        // Called by CharacterBody.RecalculateStats: full health the first time, then a grown maximum adds its difference.
        internal void OnMaxHealthChanged(float oldMax, float newMax)
        {
            if (!initialized) { initialized = true; if (newMax > 0f) health = newMax; return; }
            if (!alive) return;
            if (newMax > oldMax) health += newMax - oldMax;
            health = Mathf.Min(health, newMax);
        }

        /// <summary>
        /// Unlike the game's HealthComponent, which applies damage only on the server and warns
        /// when called on a client, this stub takes damage wherever it is called.
        /// </summary>
        public void TakeDamage(DamageInfo damageInfo) =>
            On.RoR2.HealthComponent.Invoke(this, damageInfo, (self, info) => self.TakeDamageProcessOriginal(info));

        // The game's own damage step, innermost in the TakeDamageProcess hook chain.
        private void TakeDamageProcessOriginal(DamageInfo info)
        {
            if (info.rejected || !alive) return;
            var b = body;
            if (b && b.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) { info.rejected = true; return; }
            float dmg = info.damage;
            if (info.crit) dmg *= 2f;
            if (b && !info.damageType.HasFlag(DamageType.BypassArmor))
            {
                float armor = b.armor;
                dmg *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            }
            dmg = Mathf.Max(0f, dmg);
            if (info.force != Vector3.zero)
            {
                var motor = GetComponent<CharacterMotor>();
                var rb = GetComponent<Rigidbody>();
                if (motor) motor.ApplyForce(info.force);
                else if (rb) rb.AddForce(info.force, ForceMode.Impulse);
            }
            if (info.damageType.HasFlag(DamageType.Stun1s)) { var sos = GetComponent<SetStateOnHurt>(); if (sos) sos.SetStun(1f); }
            if (godMode) return;
            health -= dmg;
            if (info.damageType.HasFlag(DamageType.NonLethal)) health = Mathf.Max(health, 1f);
            if (health > 0f) return;
            health = 0f;
            GameLog.Info($"{(b ? b.GetDisplayName() : gameObject.name)} died");
            var death = GetComponent<CharacterDeathBehavior>();
            if (death) death.OnDeath();
            else Destroy(gameObject, 2f);
            GlobalEventManager.RaiseDeath(new DamageReport(b));
        }

        /// <summary>
        /// The game's Heal also takes a proc chain mask and a regen flag and returns the amount
        /// healed; this one returns nothing.
        /// </summary>
        public void Heal(float amount) { if (alive && amount > 0f) health = Mathf.Min(fullHealth, health + amount); }
    }

    // On death: the death state on the death machine (now), every other machine idle.
    public class CharacterDeathBehavior : MonoBehaviour
    {
        public SerializableEntityStateType deathState;
        public EntityStateMachine deathStateMachine;

        public void OnDeath()
        {
            var machine = deathStateMachine ? deathStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            Type t = deathState.stateType;
            if (machine && t != null) machine.SetState(EntityStateCatalog.InstantiateState(t));
            else Destroy(gameObject, 2f);
            foreach (var m in GetComponents<EntityStateMachine>()) if (m != machine) m.SetState(new Idle());
        }
    }

    // Stun and freeze put the "Body" machine into StunState / FrozenState and the others into Idle.
    public class SetStateOnHurt : NetworkBehaviour
    {
        public bool canBeStunned = true, canBeFrozen = true;

        private void Set(bool can, EntityState s, InterruptPriority priority)
        {
            var m = EntityStateMachine.FindByCustomName(gameObject, "Body");
            var h = GetComponent<HealthComponent>();
            if (!can || !m || h && !h.alive) return;
            if (m.state is StunState st && s is StunState ns) { st.stunDuration = Mathf.Max(st.stunDuration, st.fixedAge + ns.stunDuration); return; }
            if (m.state is FrozenState f && s is FrozenState nf) { f.freezeDuration = Mathf.Max(f.freezeDuration, f.fixedAge + nf.freezeDuration); return; }
            if (!m.SetInterruptState(s, priority)) return;
            foreach (var o in GetComponents<EntityStateMachine>()) if (o != m && !(o.state is Idle)) o.SetInterruptState(new Idle(), priority);
        }
        public void SetStun(float duration) => Set(canBeStunned, new StunState { stunDuration = duration }, InterruptPriority.Stun);
        public void SetFrozen(float duration) => Set(canBeFrozen, new FrozenState { freezeDuration = duration }, InterruptPriority.Frozen);
    }
}

namespace EntityStates
{
    using RoR2;

    // Stunned: no movement input until the duration has passed, then back to the main state.
    public class StunState : BaseState
    {
        public float stunDuration = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            Hold();
        }
        private void Hold()
        {
            if (!characterMotor) return;
            characterMotor.moveDirection = Vector3.zero;
            if (characterBody) characterBody.isSprinting = false;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (fixedAge >= stunDuration) outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }

    // Frozen: no movement at all, the animation stopped; back to the main state after the duration.
    public class FrozenState : BaseState
    {
        public float freezeDuration = 0.35f;
        private Animator animator;
        private float animatorSpeed = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            var ml = modelLocator;
            animator = ml && ml.modelTransform ? ml.modelTransform.GetComponentInChildren<Animator>() : null;
            if (animator) { animatorSpeed = animator.speed; animator.speed = 0f; }
            Hold();
        }
        private void Hold()
        {
            if (!characterMotor) return;
            characterMotor.moveDirection = Vector3.zero;
            characterMotor.velocity.x = 0f;
            characterMotor.velocity.z = 0f;
            if (characterBody) characterBody.isSprinting = false;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (fixedAge >= freezeDuration) outer.SetNextStateToMain();
        }
        public override void OnExit()
        {
            if (animator) animator.speed = animatorSpeed;
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}
