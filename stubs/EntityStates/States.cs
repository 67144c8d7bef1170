// Stand-in for the game's EntityStates: the state base classes, the state type catalog and the game's own states (main, death, idle).
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Stun, Frozen, Death }

    // The state types the game accepts: its own and those of the content packs.
    public static class EntityStateCatalog
    {
        static readonly HashSet<Type> types = new HashSet<Type>();

        public static void Register(Type t)
        {
            if (t == null || !typeof(EntityState).IsAssignableFrom(t) || t.IsAbstract) GameLog.Warning($"not an entity state type: {t?.FullName ?? "null"}");
            else types.Add(t);
        }
        public static bool IsRegistered(Type t) => types.Contains(t);
        public static EntityState InstantiateState(Type t) => t == null ? null : (EntityState)Activator.CreateInstance(t, true);
        public static EntityState InstantiateState(SerializableEntityStateType t) => InstantiateState(t.stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;

        public GameObject gameObject => outer != null ? outer.gameObject : null;
        public Transform transform => outer != null ? outer.transform : null;
        // One host controls every body.
        public bool isAuthority => true;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        public T GetComponent<T>() where T : Component => outer != null ? outer.GetComponent<T>() : null;
    }

    // The placeholder a machine holds between Awake and Start.
    public sealed class Uninitialized : EntityState
    {
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    public class BaseState : EntityState
    {
        public float damageStat, attackSpeedStat = 1f, critStat;

        public override void OnEnter()
        {
            CharacterBody b = characterBody;
            if (b == null) return;
            damageStat = b.damage;
            attackSpeedStat = b.attackSpeed;
            critStat = b.crit;
        }

        public bool RollCrit() => Util.CheckRoll(critStat);

        public Ray GetAimRay() => inputBank.GetAimRay();

        // Turns the body toward the aim for the duration (at once with snap).
        public void StartAimMode(float duration = 2f, bool snap = false)
        {
            // The body's aim timer keeps the main state facing the aim; the longer of the two timers wins.
            characterBody.SetAimTimer(Mathf.Max(characterBody.aimTimer, duration));
            Vector3 aim = GetAimRay().direction, flat = new Vector3(aim.x, 0f, aim.z);
            if (flat.sqrMagnitude < 1e-6f) return;
            flat.Normalize();
            characterDirection.moveVector = flat;
            if (snap) characterDirection.forward = flat;
        }
    }

    public class BaseSkillState : BaseState { }

    public class Idle : EntityState
    {
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    // Turns the input bank into movement, sprint, jumps and skills each fixed step.
    public class GenericCharacterMain : BaseState
    {
        // A press is claimed once it made a jump or started a skill; it is freed when the button is seen up.
        bool jumpClaimed;
        readonly bool[] skillClaimed = new bool[4];

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public override void OnEnter()
        {
            base.OnEnter();
            // Buttons already held when the state starts are not fresh presses.
            InputBankTest bank = inputBank;
            jumpClaimed = bank.jump.down && bank.jump.wasDown;
            skillClaimed[0] = bank.skill1.down && bank.skill1.wasDown;
            skillClaimed[1] = bank.skill2.down && bank.skill2.wasDown;
            skillClaimed[2] = bank.skill3.down && bank.skill3.wasDown;
            skillClaimed[3] = bank.skill4.down && bank.skill4.wasDown;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            InputBankTest bank = inputBank;
            CharacterMotor motor = characterMotor;
            CharacterBody body = characterBody;
            Vector3 move = bank.moveVector;
            motor.moveDirection = move;
            Vector3 face = move, aim = new Vector3(bank.aimDirection.x, 0f, bank.aimDirection.z);
            if (body.aimTimer > 0f && aim.sqrMagnitude > 1e-6f) face = aim.normalized;
            characterDirection.moveVector = face;
            bool sprint = bank.sprint.down && move.sqrMagnitude > 1e-4f && !SprintBlockedBySkill();
            if (body.isSprinting != sprint) body.isSprinting = sprint;

            // Jumps: a fresh press, while jumps remain.
            if (!bank.jump.down) jumpClaimed = false;
            else if (!jumpClaimed || bank.jump.justPressed)
            {
                jumpClaimed = true;
                if (motor.jumpCount < body.maxJumpCount)
                {
                    motor.Motor.ForceUnground();
                    motor.velocity.y = body.jumpPower;
                    motor.jumpCount++;
                }
            }

            SkillLocator loc = skillLocator;
            HandleSkill(loc.primary, bank.skill1, 0);
            HandleSkill(loc.secondary, bank.skill2, 1);
            HandleSkill(loc.utility, bank.skill3, 2);
            HandleSkill(loc.special, bank.skill4, 3);
        }

        // A fresh press fires under the skill's priority; a button kept down fires again only when the
        // machine's running state may be interrupted by anything (mustKeyPress skills need a new press).
        void HandleSkill(GenericSkill skill, InputBankTest.ButtonState button, int i)
        {
            if (!button.down) { skillClaimed[i] = false; return; }
            if (skill == null || skill.skillDef == null) return;
            if (skillClaimed[i] && !button.justPressed)
            {
                if (skill.mustKeyPress) return;
                EntityStateMachine m = skill.stateMachine;
                if (m != null && !m.CanInterruptState(InterruptPriority.Any)) return;
            }
            if (skill.ExecuteIfReady()) skillClaimed[i] = true;
        }

        bool SprintBlockedBySkill()
        {
            foreach (GenericSkill s in skillLocator.allSkills)
                if (s.skillDef != null && s.skillDef.cancelSprintingOnActivation && s.IsStateRunning()) return true;
            return false;
        }
    }

    // Death: input stops, the other machines go idle, the body is removed after 2 s unless a subclass keeps it.
    public class GenericCharacterDeath : BaseState
    {
        bool destroyed;
        public virtual bool shouldAutoDestroy => true;

        public override void OnEnter()
        {
            base.OnEnter();
            StopMoving();
            foreach (EntityStateMachine m in gameObject.GetComponents<EntityStateMachine>())
                if (m != outer && !m.destroying && !(m.state is Idle)) m.SetInterruptState(new Idle(), InterruptPriority.Death);
        }

        void StopMoving()
        {
            characterMotor.moveDirection = Vector3.zero;
            characterDirection.moveVector = Vector3.zero;
            characterBody.isSprinting = false;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StopMoving();
            if (shouldAutoDestroy && NetworkServer.active && fixedAge >= 2f) DestroyBodyAsapServer();
        }

        // Removes the body once.
        public void DestroyBodyAsapServer()
        {
            if (destroyed) return;
            destroyed = true;
            NetworkServer.Destroy(gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
