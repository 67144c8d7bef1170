// Stand-in for RoR2's damage pipeline: HealthComponent, DamageInfo and damage types, death, stun and freeze, global events.
using System;
using System.Linq;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0, NonLethal = 1u << 0, BypassArmor = 1u << 1, ResetCooldownsOnKill = 1u << 2, SlowOnHit = 1u << 3,
        WeakPointHit = 1u << 4, Stun1s = 1u << 5, BleedOnHit = 1u << 6, IgniteOnHit = 1u << 7, Freeze2s = 1u << 8,
        ClayGoo = 1u << 9, BypassOneShotProtection = 1u << 10, BypassBlock = 1u << 11, Shock5s = 1u << 12,
        FallDamage = 1u << 13, AOE = 1u << 14, Silent = 1u << 15, PercentIgniteOnHit = 1u << 16,
    }
    [Flags] public enum DamageTypeExtended : uint { Generic = 0 }
    [Flags] public enum DamageSource : uint { NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8, Equipment = 16, DOT = 32, Hazard = 64 }

    [Serializable]
    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType type, DamageTypeExtended extended, DamageSource source)
        { damageType = type; damageTypeExtended = extended; damageSource = source; }

        public static DamageTypeCombo Generic => new DamageTypeCombo(DamageType.Generic, 0, DamageSource.NoneSpecified);
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Secondary);
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Utility);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Special);

        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo(t, 0, DamageSource.NoneSpecified);
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b) { a.damageType |= b; return a; }
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b) =>
            new DamageTypeCombo(a.damageType | b.damageType, a.damageTypeExtended | b.damageTypeExtended, a.damageSource | b.damageSource);
        public static DamageTypeCombo operator &(DamageTypeCombo a, DamageType b) { a.damageType &= b; return a; }
        public static bool operator ==(DamageTypeCombo a, DamageTypeCombo b) =>
            a.damageType == b.damageType && a.damageTypeExtended == b.damageTypeExtended && a.damageSource == b.damageSource;
        public static bool operator !=(DamageTypeCombo a, DamageTypeCombo b) => !(a == b);
        public override bool Equals(object o) => o is DamageTypeCombo c && c == this;
        public override int GetHashCode() => (int)damageType ^ ((int)damageSource << 24);
        public bool HasFlag(DamageType t) => (damageType & t) == t;
        public bool IsDamageSourceSkillBased => (damageSource & (DamageSource.Primary | DamageSource.Secondary | DamageSource.Utility | DamageSource.Special)) != 0;
        public override string ToString() => $"{damageType} ({damageSource})";
    }

    public enum DamageColorIndex : byte { Default, Bleed, Heal, Item, WeakPoint, CritHeal, Poison, DeathMark, Count }

    // The proc chain: one bit per proc type already in the chain.
    [Serializable]
    public struct ProcChainMask
    {
        public uint mask;
        public void AddProc(int procType) => mask |= 1u << procType;
        public void RemoveProc(int procType) => mask &= ~(1u << procType);
        public bool HasProc(int procType) => (mask & (1u << procType)) != 0;
    }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public Vector3 position, force;
        public float damage, procCoefficient = 1f;
        public bool crit, rejected, canRejectForce = true;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
    }

    public class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly HealthComponent victim;
        public readonly CharacterBody victimBody, attackerBody;
        public readonly GameObject attacker;
        public readonly TeamIndex victimTeamIndex, attackerTeamIndex;
        public readonly float damageDealt;
        public bool victimIsBoss => victimBody && (victimBody.isBoss || victimBody.isChampion);
        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            victimBody = victim ? victim.body : null;
            attacker = damageInfo?.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            victimTeamIndex = victim ? TeamComponent.GetObjectTeam(victim.gameObject) : TeamIndex.None;
            attackerTeamIndex = TeamComponent.GetObjectTeam(attacker);
        }
    }

    // A plain object: counts the hits it is told about and raises the death event.
    public class GlobalEventManager
    {
        public static GlobalEventManager instance = new GlobalEventManager();
        public static event Action<DamageReport> onCharacterDeathGlobal;
        public static event Action<DamageReport> onServerDamageDealt;
        public int hitEnemyCount, hitAllCount;
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { if (damageInfo != null && victim) hitEnemyCount++; }
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { if (damageInfo != null) hitAllCount++; }
        public static void RaiseDeath(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
        public static void RaiseDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
    }

    public partial class HealthComponent : NetworkBehaviour
    {
        public float health, shield, barrier;
        public bool godMode;
        // What the last hit did, for the console (no log line per hit).
        public float lastDamage, totalDamageTaken;
        public GameObject lastHitAttacker;
        private bool initialized;

        private CharacterBody bodyCache;
        public CharacterBody body { get { if (!bodyCache) bodyCache = GetComponent<CharacterBody>(); return bodyCache ? bodyCache : null; } }
        public float fullHealth => body ? body.maxHealth : Mathf.Max(health, 1f);
        public float fullShield => 0f;
        public float fullBarrier => fullCombinedHealth;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealth => health + shield + barrier;
        public float combinedHealthFraction => fullCombinedHealth > 0f ? combinedHealth / fullCombinedHealth : 0f;
        public bool alive => health > 0f;
        public bool isInFrozenState => body && body.GetComponents<EntityStateMachine>().Any(m => m.state is FrozenState);

        // Called by CharacterBody.RecalculateStats: full health the first time, then a grown maximum adds its difference.
        internal void OnMaxHealthChanged(float oldMax, float newMax)
        {
            if (!initialized) { initialized = true; if (newMax > 0f) health = newMax; return; }
            if (!alive) return;
            if (newMax > oldMax) health += newMax - oldMax;
            health = Mathf.Min(health, newMax);
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (damageInfo == null) return;
            On.RoR2.HealthComponent.Invoke(this, damageInfo, (self, info) => self.TakeDamageProcessOriginal(info));
        }

        // The game's own damage step, innermost in the TakeDamageProcess hook chain.
        private void TakeDamageProcessOriginal(DamageInfo info)
        {
            lastDamage = 0f;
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
            if (info.damageType.HasFlag(DamageType.Freeze2s)) { var sos = GetComponent<SetStateOnHurt>(); if (sos) sos.SetFrozen(2f); }
            lastDamage = dmg;
            totalDamageTaken += dmg;
            lastHitAttacker = info.attacker;
            if (godMode) return;
            float take = dmg;
            float fromBarrier = Mathf.Min(barrier, take); barrier -= fromBarrier; take -= fromBarrier;
            float fromShield = Mathf.Min(shield, take); shield -= fromShield; take -= fromShield;
            health -= take;
            if (info.damageType.HasFlag(DamageType.NonLethal)) health = Mathf.Max(health, 1f);
            GlobalEventManager.RaiseDamageDealt(new DamageReport(info, this, dmg));
            if (health <= 0f) { health = 0f; Die(info, dmg); }
        }

        private void Die(DamageInfo info, float dmg)
        {
            var b = body;
            GameLog.Info($"{(b ? b.GetDisplayName() : gameObject.name)} died");
            var death = GetComponent<CharacterDeathBehavior>();
            if (death) death.OnDeath();
            else Destroy(gameObject, 2f);
            GlobalEventManager.RaiseDeath(new DamageReport(info, this, dmg));
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            return health - before;
        }
        public float Heal(float amount) => Heal(amount, default, true);

        public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null, DamageTypeCombo damageType = default)
        {
            if (!alive) return;
            var info = new DamageInfo { attacker = killerOverride, inflictor = inflictorOverride, damage = combinedHealth, damageType = damageType,
                position = transform.position, procCoefficient = 0f };
            shield = barrier = 0f;
            health = 0f;
            lastDamage = info.damage;
            Die(info, info.damage);
        }
    }

    // On death: the death state on the death machine (now), every other machine idle.
    public class CharacterDeathBehavior : MonoBehaviour
    {
        public SerializableEntityStateType deathState;
        public EntityStateMachine deathStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        public void OnDeath()
        {
            var machine = deathStateMachine ? deathStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            Type t = deathState.stateType;
            if (machine && t != null) machine.SetState(EntityStateCatalog.InstantiateState(t));
            else Destroy(gameObject, 2f);
            var idle = idleStateMachine != null && idleStateMachine.Length > 0
                ? idleStateMachine : GetComponents<EntityStateMachine>().Where(m => m != machine).ToArray();
            foreach (var m in idle) if (m && m != machine) m.SetState(new Idle());
        }
    }

    // Stun and freeze put the target machine ("Body" unless set) into StunState / FrozenState.
    public class SetStateOnHurt : NetworkBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeHitStunned = true, canBeStunned = true, canBeFrozen = true;
        public SerializableEntityStateType hurtState;

        private EntityStateMachine Target => targetStateMachine ? targetStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
        private bool Alive { get { var h = GetComponent<HealthComponent>(); return !h || h.alive; } }

        private void IdleOthers(EntityStateMachine target, InterruptPriority priority)
        {
            var idle = idleStateMachine != null && idleStateMachine.Length > 0
                ? idleStateMachine : GetComponents<EntityStateMachine>().Where(m => m != target).ToArray();
            foreach (var m in idle) if (m && m != target && !(m.state is Idle)) m.SetInterruptState(new Idle(), priority);
        }

        public void SetStun(float duration)
        {
            var m = Target;
            if (!canBeStunned || !m || !Alive) return;
            if (m.state is StunState s) { s.ExtendStun(duration); return; }
            if (m.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Stun)) IdleOthers(m, InterruptPriority.Stun);
        }

        public void SetFrozen(float duration)
        {
            var m = Target;
            if (!canBeFrozen || !m || !Alive) return;
            if (m.state is FrozenState f) { f.ExtendFreeze(duration); return; }
            if (m.SetInterruptState(new FrozenState { freezeDuration = duration }, InterruptPriority.Frozen)) IdleOthers(m, InterruptPriority.Frozen);
        }

        public void Cleanse()
        {
            var m = Target;
            if (m && (m.state is StunState || m.state is FrozenState)) m.SetNextStateToMain();
        }
    }
}

namespace EntityStates
{
    using RoR2;

    // Stunned: no movement input until the duration has passed, then back to the main state.
    public class StunState : BaseState
    {
        public float stunDuration = 1f;
        public float duration => stunDuration;
        public void ExtendStun(float seconds) => stunDuration = Mathf.Max(stunDuration, fixedAge + seconds);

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
        public float duration => freezeDuration;
        public void ExtendFreeze(float seconds) => freezeDuration = Mathf.Max(freezeDuration, fixedAge + seconds);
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
