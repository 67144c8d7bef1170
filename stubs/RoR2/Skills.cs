// Stand-in for the game's skills: SkillDef, SteppedSkillDef, SkillFamily, GenericSkill, SkillLocator, SkillCatalog, ViewablesCatalog.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public partial class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName = "Weapon";
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool isCombatSkill = true;
        public bool mustKeyPress;
        public bool cancelSprintingOnActivation = true;
        public bool canceledFromSprinting;
        public bool beginSkillCooldownOnSkillEnd;
        public bool fullRestockOnAssign = true;
        public bool resetCooldownTimerOnUse;
        public bool dontAllowPastMaxStocks;
        public bool forceSprintDuringState;
        public int skillIndex { get; set; } = -1;

        // Per-slot data a skill keeps while assigned to a GenericSkill.
        public class BaseSkillInstanceData { }
        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual void OnUnassigned(GenericSkill skillSlot) { }

        public virtual int GetMaxStock(GenericSkill skillSlot) => Mathf.Max(0, baseMaxStock);
        public virtual int GetRechargeStock(GenericSkill skillSlot) => rechargeStock;
        public virtual float GetRechargeInterval(GenericSkill skillSlot) => Mathf.Max(0f, baseRechargeInterval);

        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        // Ready, and the activation machine exists, takes the state type and lets this priority interrupt.
        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            if (!IsReady(skillSlot)) return false;
            EntityStateMachine m = skillSlot.stateMachine;
            return m != null && !m.destroying && m.CanInterruptState(interruptPriority)
                && EntityStateMachine.Accepts(activationState.stateType);
        }

        public virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState s = EntityStateCatalog.InstantiateState(activationState);
            if (s is BaseSkillState b) b.activatorSkillSlot = skillSlot;
            return s;
        }

        // Enters the activation state through the machine's interrupt rule and pays the stock.
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            EntityStateMachine m = skillSlot.stateMachine;
            EntityState s = InstantiateNextState(skillSlot);
            if (m == null || s == null || !m.SetInterruptState(s, interruptPriority)) return;
            skillSlot.launchedState = s;
            skillSlot.executed = true;
            CharacterBody body = skillSlot.characterBody;
            if (cancelSprintingOnActivation && body != null && body.isSprinting) body.isSprinting = false;
            skillSlot.DeductStock(stockToConsume);
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
        }

        public virtual void OnFixedUpdate(GenericSkill skillSlot)
        {
            skillSlot.RunRecharge(Time.fixedDeltaTime);
            CharacterBody body = skillSlot.characterBody;
            if (canceledFromSprinting && body != null && body.isSprinting && skillSlot.IsStateRunning())
                skillSlot.stateMachine.SetNextStateToMain();
        }
    }

    // A skill whose state takes a step number: each execution hands the next step; the count starts over
    // after the last step, and goes back to 0 when stepGraceDuration passes without an execution.
    public partial class SteppedSkillDef : SkillDef
    {
        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        public interface IStepSetter { void SetStep(int i); }

        public class InstanceData : BaseSkillInstanceData
        {
            public int step;
            public float lastExecuteTime = float.NegativeInfinity;
        }

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new InstanceData();

        InstanceData Data(GenericSkill skillSlot)
        {
            var d = skillSlot.skillInstanceData as InstanceData;
            if (d != null && Time.time - d.lastExecuteTime > stepGraceDuration) d.step = 0;
            return d;
        }

        public override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState s = base.InstantiateNextState(skillSlot);
            InstanceData d = Data(skillSlot);
            if (s is IStepSetter setter) setter.SetStep(d != null ? d.step : 0);
            return s;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.executed = false;
            base.OnExecute(skillSlot);
            InstanceData d = Data(skillSlot);
            if (d == null || !skillSlot.executed) return;
            d.step = stepCount > 0 ? (d.step + 1) % stepCount : 0;
            d.lastExecuteTime = Time.time;
        }

        public override void OnFixedUpdate(GenericSkill skillSlot)
        {
            base.OnFixedUpdate(skillSlot);
            Data(skillSlot);
        }
    }

    public partial class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
            public UnlockableDef unlockableDef;
        }

        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
        public int catalogIndex { get; set; } = -1;

        public SkillDef defaultSkillDef =>
            variants != null && defaultVariantIndex < variants.Length ? variants[defaultVariantIndex].skillDef : null;

        public int GetVariantIndex(SkillDef skillDef)
        {
            if (variants != null)
                for (int i = 0; i < variants.Length; i++) if (variants[i].skillDef == skillDef) return i;
            return -1;
        }
    }
}

namespace RoR2
{
    public partial class UnlockableDef : ScriptableObject { }

    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    // One skill slot of a body: the chosen variant of its family, stock and recharge.
    public partial class GenericSkill : MonoBehaviour
    {
        public SkillFamily _skillFamily;
        public string skillName;
        public bool hideInCharacterSelect;
        // The chosen variant (-1: the family's default); serialized so a prefab's choice reaches its instances.
        [SerializeField] int variantIndex = -1;

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef => baseSkill != null ? baseSkill : Pick();
        public SkillDef defaultSkillDef => _skillFamily != null ? _skillFamily.defaultSkillDef : null;
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; private set; }
        public int skillVariantIndex => variantIndex >= 0 ? variantIndex : (_skillFamily != null ? (int)_skillFamily.defaultVariantIndex : 0);

        public int stock { get; set; }
        public int maxStock { get; private set; }
        public float rechargeStopwatch { get; set; }
        // The state the last execution entered (to know whether it still runs).
        public EntityState launchedState { get; internal set; }
        internal bool executed;

        public float baseRechargeInterval => skillDef != null ? skillDef.baseRechargeInterval : 0f;
        public float finalRechargeInterval => skillDef != null ? skillDef.GetRechargeInterval(this) : 0f;
        public int rechargeStock => skillDef != null ? skillDef.GetRechargeStock(this) : 0;
        public int requiredStock => skillDef != null ? skillDef.requiredStock : 0;
        public int stockToConsume => skillDef != null ? skillDef.stockToConsume : 0;
        public bool mustKeyPress => skillDef != null && skillDef.mustKeyPress;
        public bool isCombatSkill => skillDef != null && skillDef.isCombatSkill;
        public string skillNameToken => skillDef != null ? skillDef.skillNameToken : null;
        public string skillDescriptionToken => skillDef != null ? skillDef.skillDescriptionToken : null;
        public Sprite icon => skillDef != null ? skillDef.icon : null;
        public float cooldownRemaining => stock >= maxStock ? 0f : Mathf.Max(0f, finalRechargeInterval - rechargeStopwatch);

        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public EntityStateMachine stateMachine =>
            skillDef != null ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;

        SkillDef Pick()
        {
            if (_skillFamily == null || _skillFamily.variants == null || _skillFamily.variants.Length == 0) return null;
            int i = Mathf.Clamp(skillVariantIndex, 0, _skillFamily.variants.Length - 1);
            return _skillFamily.variants[i].skillDef;
        }

        void Awake()
        {
            if (baseSkill == null) Assign(Pick(), true);
        }

        public void SetSkillVariant(int index)
        {
            variantIndex = index;
            Assign(Pick(), false);
        }

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            if (_skillFamily != null)
            {
                int i = _skillFamily.GetVariantIndex(newSkillDef);
                if (i >= 0) variantIndex = i;
            }
            Assign(newSkillDef, false);
        }

        void Assign(SkillDef def, bool first)
        {
            if (def == baseSkill && !first) return;
            if (baseSkill != null) baseSkill.OnUnassigned(this);
            baseSkill = def;
            launchedState = null;
            skillInstanceData = def != null ? def.OnAssigned(this) : null;
            maxStock = def != null ? def.GetMaxStock(this) : 0;
            if (def == null) stock = 0;
            else if (first || def.fullRestockOnAssign) stock = maxStock;
            else stock = Mathf.Min(stock, maxStock);
            rechargeStopwatch = 0f;
        }

        void FixedUpdate()
        {
            if (baseSkill != null) baseSkill.OnFixedUpdate(this);
        }

        // Recharge: rechargeStock stocks every finalRechargeInterval while below the maximum.
        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) { rechargeStopwatch = 0f; return; }
            if (skillDef != null && skillDef.beginSkillCooldownOnSkillEnd && IsStateRunning()) return;
            rechargeStopwatch += dt;
            float interval = finalRechargeInterval;
            if (rechargeStopwatch + 1e-5f < interval) return;
            stock = Mathf.Min(maxStock, stock + Mathf.Max(1, rechargeStock));
            rechargeStopwatch = stock >= maxStock ? 0f : Mathf.Max(0f, rechargeStopwatch - interval);
        }

        public void DeductStock(int count) => stock = Mathf.Max(0, stock - count);
        public void AddOneStock() => stock = Mathf.Min(maxStock, stock + 1);
        public void RemoveAllStocks() { stock = 0; rechargeStopwatch = 0f; }
        public void Reset() { stock = maxStock; rechargeStopwatch = 0f; }

        public bool IsReady() => skillDef != null && skillDef.IsReady(this);
        public bool CanExecute() => baseSkill != null && baseSkill.CanExecute(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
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
            public string skillNameToken;
            public string skillDescriptionToken;
            public string keywordToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;

        public GenericSkill[] allSkills => GetComponents<GenericSkill>();
        public int skillSlotCount => allSkills.Length;
        public GenericSkill GetSkillAtIndex(int i) { var a = allSkills; return i >= 0 && i < a.Length ? a[i] : null; }

        public GenericSkill GetSkill(SkillSlot slot)
        {
            switch (slot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }

        public SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (skill == null) return SkillSlot.None;
            if (skill == primary) return SkillSlot.Primary;
            if (skill == secondary) return SkillSlot.Secondary;
            if (skill == utility) return SkillSlot.Utility;
            if (skill == special) return SkillSlot.Special;
            return SkillSlot.None;
        }

        public GenericSkill FindSkill(string skillName)
        {
            foreach (var s in allSkills) if (s.skillName == skillName) return s;
            return null;
        }

        public GenericSkill FindSkillByFamilyName(string familyName)
        {
            foreach (var s in allSkills) if (s.skillFamily != null && s.skillFamily.name == familyName) return s;
            return null;
        }

        public void ResetSkills() { foreach (var s in allSkills) s.Reset(); }
    }

    // The skills and skill families the game knows, each with its index.
    public static class SkillCatalog
    {
        static readonly List<SkillDef> skills = new List<SkillDef>();
        static readonly List<SkillFamily> families = new List<SkillFamily>();
        public static IReadOnlyList<SkillDef> allSkillDefs => skills;
        public static IReadOnlyList<SkillFamily> allSkillFamilies => families;
        public static int skillCount => skills.Count;
        public static int familyCount => families.Count;

        public static void Register(SkillDef skillDef)
        {
            if (skillDef == null || skills.Contains(skillDef)) return;
            skillDef.skillIndex = skills.Count;
            skills.Add(skillDef);
        }
        public static void Register(SkillFamily family)
        {
            if (family == null || families.Contains(family)) return;
            family.catalogIndex = families.Count;
            families.Add(family);
        }
        public static SkillDef GetSkillDef(int skillIndex) => skillIndex >= 0 && skillIndex < skills.Count ? skills[skillIndex] : null;
        public static SkillFamily GetSkillFamily(int index) => index >= 0 && index < families.Count ? families[index] : null;
        public static string GetSkillName(int skillIndex) => GetSkillDef(skillIndex)?.skillName;
        public static int FindSkillIndexByName(string name) => skills.FindIndex(s => s.skillName == name);
    }

    // The tree of things shown in the game's menus (skill variants are leaves of it).
    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            public readonly bool isFolder;
            public Node parent { get; private set; }
            public readonly List<Node> children = new List<Node>();
            public string fullName => parent == null ? name : parent.fullName + "/" + name;

            public Node(string name, bool isFolder, Node parent = null)
            {
                this.name = name ?? "";
                this.isFolder = isFolder;
                SetParent(parent);
            }
            public void SetParent(Node newParent)
            {
                parent?.children.Remove(this);
                parent = newParent;
                newParent?.children.Add(this);
            }
        }

        static readonly List<Node> roots = new List<Node>();
        public static IReadOnlyList<Node> rootNodes => roots;
        public static void AddNodeToRoot(Node node) { if (node != null && !roots.Contains(node)) roots.Add(node); }
    }
}
