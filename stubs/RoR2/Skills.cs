// Stand-in for the game's skills: SkillDef, SteppedSkillDef, SkillFamily, GenericSkill, SkillLocator, SkillCatalog, ViewablesCatalog.
using System;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public partial class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName = "Weapon";
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool isCombatSkill = true, mustKeyPress, cancelSprintingOnActivation = true, canceledFromSprinting;
        public bool beginSkillCooldownOnSkillEnd, fullRestockOnAssign = true;

        public virtual EntityState InstantiateNextState(GenericSkill skillSlot) => EntityStateCatalog.InstantiateState(activationState);

        // Enters the activation state through the machine's interrupt rule and pays the stock.
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            EntityStateMachine m = skillSlot.stateMachine;
            EntityState s = InstantiateNextState(skillSlot);
            if (m == null || s == null || !m.SetInterruptState(s, interruptPriority)) return;
            skillSlot.launchedState = s;
            skillSlot.executed = true;
            CharacterBody body = skillSlot.GetComponent<CharacterBody>();
            if (cancelSprintingOnActivation && body != null && body.isSprinting) body.isSprinting = false;
            skillSlot.stock = Mathf.Max(0, skillSlot.stock - stockToConsume);
        }
    }

    // A skill whose state takes a step number: each execution hands the next step; the count starts over
    // after the last step, and goes back to 0 when stepGraceDuration passes without an execution.
    public partial class SteppedSkillDef : SkillDef
    {
        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        public interface IStepSetter { void SetStep(int i); }

        int Step(GenericSkill slot)
        {
            if (Time.time - slot.lastExecuteTime > stepGraceDuration) slot.step = 0;
            return slot.step;
        }

        public override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState s = base.InstantiateNextState(skillSlot);
            if (s is IStepSetter setter) setter.SetStep(Step(skillSlot));
            return s;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            if (!skillSlot.executed) return;
            skillSlot.step = stepCount > 0 ? (Step(skillSlot) + 1) % stepCount : 0;
            skillSlot.lastExecuteTime = Time.time;
        }
    }

    public partial class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = new Variant[0];
    }
}

namespace RoR2
{
    // One skill slot of a body: the chosen variant of its family, stock and recharge.
    public partial class GenericSkill : MonoBehaviour
    {
        public SkillFamily _skillFamily;
        // The chosen variant (-1: the first); serialized so a prefab's choice reaches its instances.
        [SerializeField] int variantIndex = -1;

        SkillDef baseSkill;
        public SkillDef skillDef => baseSkill != null ? baseSkill : Pick();
        internal int stock, maxStock;
        float rechargeStopwatch;
        // The state the last execution entered (to know whether it still runs).
        internal EntityState launchedState;
        internal bool executed;
        // SteppedSkillDef's data for the assigned skill.
        internal int step;
        internal float lastExecuteTime;

        public bool mustKeyPress => skillDef != null && skillDef.mustKeyPress;
        public EntityStateMachine stateMachine =>
            skillDef != null ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;

        SkillDef Pick() => _skillFamily != null && _skillFamily.variants.Length > 0
            ? _skillFamily.variants[Mathf.Clamp(variantIndex, 0, _skillFamily.variants.Length - 1)].skillDef : null;

        void Awake()
        {
            if (baseSkill == null) Assign(Pick(), true);
        }

        public void SetSkillVariant(int index)
        {
            variantIndex = index;
            Assign(Pick(), false);
        }

        void Assign(SkillDef def, bool first)
        {
            if (def == baseSkill && !first) return;
            baseSkill = def;
            launchedState = null;
            step = 0;
            lastExecuteTime = float.NegativeInfinity;
            maxStock = def != null ? Mathf.Max(0, def.baseMaxStock) : 0;
            if (def == null) stock = 0;
            else if (first || def.fullRestockOnAssign) stock = maxStock;
            else stock = Mathf.Min(stock, maxStock);
            rechargeStopwatch = 0f;
        }

        // Recharge: rechargeStock stocks every recharge interval while below the maximum.
        void FixedUpdate()
        {
            if (baseSkill == null) return;
            if (stock >= maxStock) rechargeStopwatch = 0f;
            else if (!baseSkill.beginSkillCooldownOnSkillEnd || !IsStateRunning())
            {
                rechargeStopwatch += Time.fixedDeltaTime;
                float interval = Mathf.Max(0f, baseSkill.baseRechargeInterval);
                if (rechargeStopwatch + 1e-5f >= interval)
                {
                    stock = Mathf.Min(maxStock, stock + Mathf.Max(1, baseSkill.rechargeStock));
                    rechargeStopwatch = stock >= maxStock ? 0f : Mathf.Max(0f, rechargeStopwatch - interval);
                }
            }
            CharacterBody body = GetComponent<CharacterBody>();
            if (baseSkill.canceledFromSprinting && body != null && body.isSprinting && IsStateRunning()) stateMachine.SetNextStateToMain();
        }

        // Ready, and the activation machine exists, takes the state type and lets the skill's priority interrupt.
        public bool ExecuteIfReady()
        {
            if (baseSkill == null || stock < baseSkill.requiredStock) return false;
            EntityStateMachine m = stateMachine;
            if (m == null || m.destroying || !m.CanInterruptState(baseSkill.interruptPriority)
                || !EntityStateMachine.Accepts(baseSkill.activationState.stateType)) return false;
            executed = false;
            baseSkill.OnExecute(this);
            return executed;
        }

        // Whether the state of the last execution is still running (or about to) on its machine.
        public bool IsStateRunning()
        {
            EntityStateMachine m = stateMachine;
            return launchedState != null && m != null && (m.state == launchedState || m.nextState == launchedState);
        }
    }

    public partial class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;

        public GenericSkill[] allSkills => GetComponents<GenericSkill>();
    }

    // The game's skill catalog: nothing looks skills up in the stand-in.
    public static class SkillCatalog
    {
        public static void Register(SkillDef skillDef) { }
        public static void Register(SkillFamily family) { }
    }

    // The tree of things shown in the game's menus (skill variants are leaves of it); no menu reads it here.
    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            public Node(string name, bool isFolder, Node parent = null) { this.name = name ?? ""; }
        }
    }
}
