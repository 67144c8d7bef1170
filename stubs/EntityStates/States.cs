// Stand-in for the game's EntityStates: the state base classes, the state type catalog and the game's own states (main, death, idle).
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    // The state types the game accepts: its own and those of the content packs.
    public static class EntityStateCatalog
    {
        static readonly List<Type> types = new List<Type>();
        static readonly HashSet<Type> set = new HashSet<Type>();
        public static IReadOnlyList<Type> stateTypes => types;
        public static int stateCount => types.Count;

        public static void Register(Type t)
        {
            if (t == null || !typeof(EntityState).IsAssignableFrom(t) || t.IsAbstract)
            {
                GameLog.Warning($"not an entity state type: {t?.FullName ?? "null"}");
                return;
            }
            if (set.Add(t)) types.Add(t);
        }
        public static bool IsRegistered(Type t) => t != null && set.Contains(t);
        public static int GetStateIndex(Type t) => types.IndexOf(t);
        public static EntityState InstantiateState(Type t)
        {
            if (t == null || !typeof(EntityState).IsAssignableFrom(t) || t.IsAbstract) return null;
            return (EntityState)Activator.CreateInstance(t, true);
        }
        public static EntityState InstantiateState(SerializableEntityStateType t) => InstantiateState(t.stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float age;
        public float fixedAge;

        EntityStateMachine.CommonComponentCache cc => outer != null ? outer.commonComponents : null;
        public GameObject gameObject => outer != null ? outer.gameObject : null;
        public Transform transform => cc?.transform;
        // One host controls every body.
        public bool isAuthority => true;
        public CharacterBody characterBody => cc?.characterBody;
        public CharacterMotor characterMotor => cc?.characterMotor;
        public CharacterDirection characterDirection => cc?.characterDirection;
        public InputBankTest inputBank => cc?.inputBank;
        public TeamComponent teamComponent => cc?.teamComponent;
        public HealthComponent healthComponent => cc?.healthComponent;
        public SkillLocator skillLocator => cc?.skillLocator;
        public ModelLocator modelLocator => cc?.modelLocator;
        public Rigidbody rigidbody => cc?.rigidbody;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        public T GetComponent<T>() where T : Component => outer != null ? outer.GetComponent<T>() : null;
        public Component GetComponent(Type t) => outer != null ? outer.GetComponent(t) : null;
        public Transform GetModelTransform() => modelLocator != null ? modelLocator.modelTransform : null;
        protected static void Destroy(UnityEngine.Object o) => UnityEngine.Object.Destroy(o);
    }

    // The placeholder a machine holds between Awake and Start.
    public sealed class Uninitialized : EntityState
    {
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    public class BaseState : EntityState
    {
        public float damageStat, attackSpeedStat = 1f, critStat, moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody b = characterBody;
            if (b == null) return;
            damageStat = b.damage;
            attackSpeedStat = b.attackSpeed;
            critStat = b.crit;
            moveSpeedStat = b.moveSpeed;
        }

        public bool RollCrit() => Util.CheckRoll(critStat);

        public Ray GetAimRay()
        {
            if (inputBank != null) return inputBank.GetAimRay();
            return new Ray(transform.position, transform.forward);
        }

        // Turns the body toward the aim for the duration (at once with snap).
        public void StartAimMode(float duration = 2f, bool snap = false) => StartAimMode(GetAimRay(), duration, snap);
        public void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false)
        {
            // The body's aim timer keeps the main state facing the aim; the longer of the two timers wins.
            CharacterBody body = characterBody;
            if (body != null) body.SetAimTimer(Mathf.Max(body.aimTimer, duration));
            CharacterDirection dir = characterDirection;
            Vector3 flat = new Vector3(aimRay.direction.x, 0f, aimRay.direction.z);
            if (dir == null || flat.sqrMagnitude < 1e-6f) return;
            flat.Normalize();
            dir.moveVector = flat;
            if (snap) dir.forward = flat;
        }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;

        // Whether the button of the skill slot that started this state is held.
        public bool IsKeyDownAuthority()
        {
            SkillLocator loc = skillLocator;
            InputBankTest bank = inputBank;
            if (loc == null || bank == null || activatorSkillSlot == null) return false;
            switch (loc.FindSkillSlot(activatorSkillSlot))
            {
                case SkillSlot.Primary: return bank.skill1.down;
                case SkillSlot.Secondary: return bank.skill2.down;
                case SkillSlot.Utility: return bank.skill3.down;
                case SkillSlot.Special: return bank.skill4.down;
                default: return false;
            }
        }
    }

    public class Idle : EntityState
    {
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    public class BaseCharacterMain : BaseState
    {
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    // Turns the input bank into movement, sprint, jumps and skills each fixed step.
    public class GenericCharacterMain : BaseCharacterMain
    {
        // A press is claimed once it made a jump or started a skill; it is freed when the button is seen up.
        bool jumpClaimed;
        readonly bool[] skillClaimed = new bool[4];

        public override void OnEnter()
        {
            base.OnEnter();
            InputBankTest bank = inputBank;
            if (bank == null) return;
            // Buttons already held when the state starts are not fresh presses.
            jumpClaimed = bank.jump.down && !bank.jump.justPressed;
            skillClaimed[0] = bank.skill1.down && !bank.skill1.justPressed;
            skillClaimed[1] = bank.skill2.down && !bank.skill2.justPressed;
            skillClaimed[2] = bank.skill3.down && !bank.skill3.justPressed;
            skillClaimed[3] = bank.skill4.down && !bank.skill4.justPressed;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority) PerformInputs();
        }

        protected virtual void PerformInputs()
        {
            InputBankTest bank = inputBank;
            if (bank == null) return;
            Vector3 move = bank.moveVector;
            bool moving = move.sqrMagnitude > 1e-4f;
            CharacterMotor motor = characterMotor;
            CharacterBody body = characterBody;
            if (motor != null) motor.moveDirection = move;
            CharacterDirection dir = characterDirection;
            if (dir != null)
            {
                Vector3 face = move;
                if (body != null && body.aimTimer > 0f)
                {
                    Vector3 aim = new Vector3(bank.aimDirection.x, 0f, bank.aimDirection.z);
                    if (aim.sqrMagnitude > 1e-6f) face = aim.normalized;
                }
                dir.moveVector = face;
            }
            if (body != null)
            {
                bool sprint = bank.sprint.down && moving && !SprintBlockedBySkill();
                if (body.isSprinting != sprint) body.isSprinting = sprint;
            }

            // Jumps: a fresh press, while jumps remain.
            if (!bank.jump.down) jumpClaimed = false;
            else if (!jumpClaimed || bank.jump.justPressed)
            {
                jumpClaimed = true;
                if (motor != null && body != null && motor.jumpCount < body.maxJumpCount) Jump(motor, body);
            }

            SkillLocator loc = skillLocator;
            if (loc == null) return;
            HandleSkill(loc.primary, bank.skill1, 0);
            HandleSkill(loc.secondary, bank.skill2, 1);
            HandleSkill(loc.utility, bank.skill3, 2);
            HandleSkill(loc.special, bank.skill4, 3);
        }

        protected virtual void Jump(CharacterMotor motor, CharacterBody body)
        {
            motor.Motor.ForceUnground();
            motor.velocity.y = body.jumpPower;
            motor.jumpCount++;
        }

        // A fresh press fires under the skill's priority; a button kept down fires again only when the
        // machine's running state may be interrupted by anything (mustKeyPress skills need a new press).
        void HandleSkill(GenericSkill skill, InputBankTest.ButtonState button, int i)
        {
            if (!button.down) { skillClaimed[i] = false; return; }
            if (skill == null || skill.skillDef == null) return;
            bool fresh = !skillClaimed[i] || button.justPressed;
            if (!fresh)
            {
                if (skill.mustKeyPress) return;
                EntityStateMachine m = skill.stateMachine;
                if (m != null && !m.CanInterruptState(InterruptPriority.Any)) return;
            }
            if (skill.ExecuteIfReady()) skillClaimed[i] = true;
        }

        bool SprintBlockedBySkill()
        {
            SkillLocator loc = skillLocator;
            if (loc == null) return false;
            foreach (GenericSkill s in loc.allSkills)
                if (s != null && s.skillDef != null && s.skillDef.cancelSprintingOnActivation && s.IsStateRunning()) return true;
            return false;
        }
    }

    // Death: input stops, the other machines go idle, the body is removed after 2 s unless a subclass keeps it.
    public class GenericCharacterDeath : BaseState
    {
        bool destroyed;
        public virtual bool shouldAutoDestroy => true;
        protected virtual float destroyDelay => 2f;

        public override void OnEnter()
        {
            base.OnEnter();
            StopMoving();
            GameObject g = gameObject;
            if (g == null) return;
            foreach (EntityStateMachine m in g.GetComponents<EntityStateMachine>())
                if (m != outer && !m.destroying && !(m.state is Idle)) m.SetInterruptState(new Idle(), InterruptPriority.Death);
        }

        void StopMoving()
        {
            if (characterMotor != null) characterMotor.moveDirection = Vector3.zero;
            if (characterDirection != null) characterDirection.moveVector = Vector3.zero;
            if (characterBody != null && characterBody.isSprinting) characterBody.isSprinting = false;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StopMoving();
            if (shouldAutoDestroy && NetworkServer.active && fixedAge >= destroyDelay) DestroyBodyAsapServer();
        }

        // Removes the body once.
        public void DestroyBodyAsapServer()
        {
            if (destroyed) return;
            destroyed = true;
            GameObject g = gameObject;
            if (g != null) NetworkServer.Destroy(g);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
