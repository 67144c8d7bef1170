// Stand-in for RoR2's character body: CharacterBody stats and buffs, teams, buff catalog, input bank and character direction.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum BodyIndex { None = -1 }

    // Convention: the body's pivot (transform.position) is at its feet; the capsule's center is (0, height/2, 0).
    public partial class CharacterBody : NetworkBehaviour
    {
        [Flags]
        public enum BodyFlags : uint
        {
            None = 0, IgnoreFallDamage = 1 << 0, Mechanical = 1 << 1, Masterless = 1 << 2, ImmuneToGoo = 1 << 3,
            ImmuneToExecutes = 1 << 4, SprintAnyDirection = 1 << 5, ResistantToAOE = 1 << 6, HasBackstabPassive = 1 << 7, Void = 1 << 10,
        }

        public string baseNameToken, subtitleNameToken;
        public Color bodyColor = Color.white;
        public Texture portraitIcon;
        public float baseMaxHealth = 100f, levelMaxHealth = 30f, baseRegen = 1f, levelRegen = 0.2f;
        public float baseDamage = 12f, levelDamage = 2.4f, baseMoveSpeed = 7f, levelMoveSpeed, baseAcceleration = 80f;
        public float baseJumpPower = 15f, levelJumpPower, baseArmor, levelArmor, baseCrit = 1f, levelCrit;
        public float baseAttackSpeed = 1f, levelAttackSpeed;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public bool isChampion, isBoss, isPlayerControlled;
        public BodyFlags bodyFlags;
        public Transform aimOriginTransform;
        // Set on the prefab by BodyCatalog, so instances copy it.
        public BodyIndex bodyIndex = BodyIndex.None;
        public uint skinIndex;

        // Computed by RecalculateStats.
        public float level { get; private set; } = 1f;
        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; } = 1f;
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; set; }
        public float crit { get; private set; }
        public float armor { get; private set; }
        // Seconds left for the body to face its aim (SetAimTimer); counted down in FixedUpdate.
        public float aimTimer { get; private set; }

        private bool sprinting;
        public bool isSprinting
        {
            get => sprinting;
            set { if (sprinting == value) return; sprinting = value; RecalculateStats(); }
        }
        public bool hasEffectiveAuthority => true;
        public VehicleSeat currentVehicle { get; set; }

        private static readonly List<CharacterBody> instances = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = new ReadOnlyCollection<CharacterBody>(instances);

        // Component shortcuts, looked up on first use (also on prefabs, which get no Awake).
        private HealthComponent hc; private InputBankTest ib; private SkillLocator sl; private ModelLocator ml;
        private CharacterMotor cm; private CharacterDirection cd; private TeamComponent tc; private Rigidbody rb;
        private static T Get<T>(Component self, ref T cache) where T : Component { if (!cache) cache = self.GetComponent<T>(); return cache ? cache : null; }
        public HealthComponent healthComponent => Get(this, ref hc);
        public InputBankTest inputBank => Get(this, ref ib);
        public SkillLocator skillLocator => Get(this, ref sl);
        public ModelLocator modelLocator => Get(this, ref ml);
        public CharacterMotor characterMotor => Get(this, ref cm);
        public CharacterDirection characterDirection => Get(this, ref cd);
        public TeamComponent teamComponent => Get(this, ref tc);
        public Rigidbody rigidbody => Get(this, ref rb);
        public GameObject masterObject => null;

        private CapsuleCollider Capsule => characterMotor && characterMotor.Motor ? characterMotor.Motor.Capsule ?? GetComponent<CapsuleCollider>() : GetComponent<CapsuleCollider>();
        public Vector3 corePosition { get { var c = Capsule; return c ? transform.TransformPoint(c.center) : transform.position; } }
        public Vector3 footPosition
        {
            get
            {
                var c = Capsule;
                return c ? transform.TransformPoint(c.center - Vector3.up * (Mathf.Max(c.height, 2f * c.radius) * 0.5f)) : transform.position;
            }
        }
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;
        public float radius { get { var c = Capsule; return c ? c.radius * Mathf.Abs(transform.lossyScale.x) : 1f; } }
        public float bestFitRadius => radius;

        // Buffs: a stack count per BuffIndex, and timers for the timed stacks.
        private int[] buffs = new int[0];
        private readonly List<(BuffIndex index, float left)> timedBuffs = new List<(BuffIndex, float)>();

        protected virtual void Awake() => RecalculateStats();
        protected virtual void OnEnable() { if (!instances.Contains(this)) instances.Add(this); }
        protected virtual void OnDisable() => instances.Remove(this);
        protected virtual void OnDestroy() => instances.Remove(this);
        protected virtual void Start() => RecalculateStats();

        protected virtual void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (aimTimer > 0f) aimTimer = Mathf.Max(0f, aimTimer - dt);
            bool changed = false;
            for (int i = 0; i < timedBuffs.Count; i++)
            {
                var t = timedBuffs[i];
                t.left -= dt;
                if (t.left > 0f) { timedBuffs[i] = t; continue; }
                timedBuffs.RemoveAt(i--);
                if (Count(t.index) > 0) { buffs[(int)t.index]--; changed = true; }
            }
            if (changed) RecalculateStats();
            var h = healthComponent;
            if (h && h.alive && regen > 0f && h.health < h.fullHealth) h.Heal(regen * dt);
        }

        public void SetAimTimer(float duration) => aimTimer = duration;
        // Levels come from nowhere in the stand-in; this lets a caller set one.
        public void SetLevel(float value) { level = Mathf.Max(1f, value); RecalculateStats(); }

        public void RecalculateStats() => On.RoR2.CharacterBody.Invoke(this, s => s.RecalculateStatsOriginal());

        // The game's own computation: base + level values, R2API's coefficients, buffs, sprint.
        private void RecalculateStatsOriginal()
        {
            float lv = level - 1f;
            var a = R2API.RecalculateStatsAPI.Collect(this);
            float oldMax = maxHealth;
            maxHealth = (baseMaxHealth + levelMaxHealth * lv + a.baseHealthAdd) * (1f + a.healthMultAdd);
            regen = (baseRegen + levelRegen * lv + a.baseRegenAdd) * (1f + a.regenMultAdd);
            damage = (baseDamage + levelDamage * lv + a.baseDamageAdd) * (1f + a.damageMultAdd);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * lv + a.baseAttackSpeedAdd) * (1f + a.attackSpeedMultAdd);
            crit = baseCrit + levelCrit * lv + a.critAdd;
            armor = baseArmor + levelArmor * lv + a.armorAdd;
            jumpPower = (baseJumpPower + levelJumpPower * lv + a.baseJumpPowerAdd) * (1f + a.jumpPowerMultAdd);
            float walk = (baseMoveSpeed + levelMoveSpeed * lv + a.baseMoveSpeedAdd) * (1f + a.moveSpeedMultAdd) / (1f + a.moveSpeedReductionMultAdd);
            if (HasBuff(RoR2Content.Buffs.Slow80)) walk *= 0.2f;
            moveSpeed = sprinting ? walk * sprintingSpeedMultiplier : walk;
            // Acceleration grows and shrinks with the speed, so reaching full speed takes as long.
            acceleration = baseMoveSpeed > 0f ? baseAcceleration * moveSpeed / baseMoveSpeed : baseAcceleration;
            maxJumpCount = baseJumpCount;
            var h = healthComponent;
            if (h) h.OnMaxHealthChanged(oldMax, maxHealth);
        }

        // --- Buffs ---
        private int Count(BuffIndex i) => i >= 0 && (int)i < buffs.Length ? buffs[(int)i] : 0;
        public int GetBuffCount(BuffIndex i) => Count(i);
        public int GetBuffCount(BuffDef def) => def ? Count(def.buffIndex) : 0;
        public bool HasBuff(BuffIndex i) => Count(i) > 0;
        public bool HasBuff(BuffDef def) => def && HasBuff(def.buffIndex);
        public void AddBuff(BuffDef def) { if (def) AddBuff(def.buffIndex); }
        public void AddBuff(BuffIndex i)
        {
            if (i < 0) return;
            if ((int)i >= buffs.Length) Array.Resize(ref buffs, Math.Max((int)i + 1, BuffCatalog.buffCount));
            var def = BuffCatalog.GetBuffDef(i);
            if (def && !def.canStack && buffs[(int)i] > 0) return;
            buffs[(int)i]++;
            RecalculateStats();
        }
        public void RemoveBuff(BuffDef def) { if (def) RemoveBuff(def.buffIndex); }
        public void RemoveBuff(BuffIndex i)
        {
            if (Count(i) <= 0) return;
            buffs[(int)i]--;
            RecalculateStats();
        }
        public void ClearTimedBuffs(BuffIndex i)
        {
            int n = timedBuffs.RemoveAll(t => t.index == i);
            for (int k = 0; k < n && Count(i) > 0; k++) buffs[(int)i]--;
            if (n > 0) RecalculateStats();
        }
        // A stacking buff gets a new stack with its own timer; a non-stacking one has its timer extended.
        public void AddTimedBuff(BuffIndex i, float duration)
        {
            if (i < 0) return;
            var def = BuffCatalog.GetBuffDef(i);
            if (def && !def.canStack && Count(i) > 0)
            {
                int k = timedBuffs.FindIndex(t => t.index == i);
                if (k >= 0) timedBuffs[k] = (i, Mathf.Max(timedBuffs[k].left, duration));
                return;
            }
            timedBuffs.Add((i, duration));
            AddBuff(i);
        }
        public void AddTimedBuff(BuffDef def, float duration) { if (def) AddTimedBuff(def.buffIndex, duration); }
        public void AddTimedBuffAuthority(BuffIndex i, float duration) => AddTimedBuff(i, duration);

        // --- Status ---
        public string GetDisplayName()
        {
            string n = baseNameToken != null ? Language.GetString(baseNameToken) : null;
            return string.IsNullOrEmpty(n) || n == baseNameToken ? gameObject.name.Replace("(Clone)", "") : n;
        }
        public override string ToString() => GetDisplayName();

        private static string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);
        private static string V(Vector3 v) => $"({F(v.x)}, {F(v.y)}, {F(v.z)})";

        // One block per body, used by the console's `status`.
        public string Describe()
        {
            var s = new StringBuilder();
            var h = healthComponent;
            var m = characterMotor;
            string team = teamComponent ? teamComponent.teamIndex.ToString() : "None";
            s.Append($"{GetDisplayName()} [{gameObject.name}] team {team}");
            if (isPlayerControlled) s.Append(" (player)");
            s.Append(h ? $" health {F(h.health)}/{F(h.fullHealth)}{(h.alive ? "" : " dead")}" : " no health");
            s.Append($"\n  position {V(transform.position)} velocity {V(m ? m.velocity : rigidbody ? rigidbody.velocity : Vector3.zero)} grounded {(m ? m.isGrounded : false)}");
            s.Append($"\n  level {F(level)} damage {F(damage)} attackSpeed {F(attackSpeed)} moveSpeed {F(moveSpeed)} (base {F(baseMoveSpeed)})"
                + $" jumpPower {F(jumpPower)} jumps {maxJumpCount} regen {F(regen)} armor {F(armor)} crit {F(crit)}"
                + $" sprinting {isSprinting}");
            var names = new List<string>();
            for (int i = 0; i < buffs.Length; i++)
                if (buffs[i] > 0)
                {
                    var def = BuffCatalog.GetBuffDef((BuffIndex)i);
                    float left = timedBuffs.Where(t => (int)t.index == i).Select(t => t.left).DefaultIfEmpty(0f).Max();
                    names.Add((def ? def.name : "buff" + i) + (buffs[i] > 1 ? " x" + buffs[i] : "") + (left > 0f ? $" ({left:0.0}s)" : ""));
                }
            s.Append("\n  buffs: " + (names.Count > 0 ? string.Join(", ", names) : "none"));
            var machines = GetComponents<EntityStateMachine>();
            s.Append("\n  states: " + (machines.Length > 0 ? string.Join(" ", machines.Select(e => $"{e.customName}={(e.state != null ? e.state.GetType().Name : "none")}")) : "none"));
            var ml2 = modelLocator;
            Animator anim = ml2 && ml2.modelTransform ? ml2.modelTransform.GetComponentInChildren<Animator>() : null;
            s.Append($"\n  skin {skinIndex} animation {(anim ? anim.currentStateName ?? "none" : "none")}");
            return s.ToString();
        }
    }

    public class VehicleSeat : MonoBehaviour
    {
        public CharacterBody currentPassengerBody;
        public void EjectPassenger(GameObject passenger) { if (currentPassengerBody && currentPassengerBody.gameObject == passenger) EjectPassenger(); }
        public void EjectPassenger()
        {
            if (currentPassengerBody) currentPassengerBody.currentVehicle = null;
            currentPassengerBody = null;
        }
    }

    // --- Buffs ---
    public enum BuffIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public bool isHidden, canStack = true, isDebuff, isCooldown;
        public Color buffColor = Color.white;
        public Sprite iconSprite;
    }

    public static class BuffCatalog
    {
        private static readonly List<BuffDef> defs = new List<BuffDef>();
        public static int buffCount => defs.Count;
        // Assigns the next index; registering the same def again keeps its index.
        public static BuffIndex Register(BuffDef def)
        {
            if (!def) return BuffIndex.None;
            int at = defs.IndexOf(def);
            if (at < 0) { at = defs.Count; defs.Add(def); }
            return def.buffIndex = (BuffIndex)at;
        }
        public static BuffDef GetBuffDef(BuffIndex i) => i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
        public static BuffIndex FindBuffIndex(string name) => defs.FirstOrDefault(d => d.name == name)?.buffIndex ?? BuffIndex.None;
    }

    public static partial class RoR2Content
    {
        public static class Buffs
        {
            private static BuffDef hidden, slow;
            private static BuffDef Make(ref BuffDef d, string name, bool hiddenBuff, bool debuff)
            {
                if (d) return d;
                d = ScriptableObject.CreateInstance<BuffDef>();
                d.name = name; d.isHidden = hiddenBuff; d.isDebuff = debuff; d.canStack = false;
                BuffCatalog.Register(d);
                return d;
            }
            public static BuffDef HiddenInvincibility => Make(ref hidden, "HiddenInvincibility", true, false);
            public static BuffDef Slow80 => Make(ref slow, "Slow80", false, true);
        }
    }

    // --- Teams ---
    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player, Monster, Lunar, Void, Count }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
        public CharacterBody body => GetComponent<CharacterBody>();
        public static TeamIndex GetObjectTeam(GameObject g)
        {
            var t = g ? g.GetComponent<TeamComponent>() : null;
            return t ? t.teamIndex : TeamIndex.None;
        }
    }

    public struct TeamMask
    {
        public byte a;
        public static readonly TeamMask none = default;
        public static readonly TeamMask all = new TeamMask { a = (1 << (int)TeamIndex.Count) - 1 };
        public static readonly TeamMask allButNeutral = new TeamMask { a = (byte)(all.a & ~1) };
        public bool HasTeam(TeamIndex t) => t >= 0 && t < TeamIndex.Count && (a & (1 << (int)t)) != 0;
        public void AddTeam(TeamIndex t) { if (t >= 0 && t < TeamIndex.Count) a |= (byte)(1 << (int)t); }
        public void RemoveTeam(TeamIndex t) { if (t >= 0 && t < TeamIndex.Count) a &= (byte)~(1 << (int)t); }
        // Every team but the given one.
        public static TeamMask GetEnemyTeams(TeamIndex t) { var m = all; m.RemoveTeam(t); return m; }
        public static TeamMask AllExcept(TeamIndex t) => GetEnemyTeams(t);
        public override string ToString() { var m = this; return string.Join("|", Enumerable.Range(0, (int)TeamIndex.Count).Where(i => m.HasTeam((TeamIndex)i)).Select(i => ((TeamIndex)i).ToString())); }
    }

    public static class FriendlyFireManager
    {
        public enum FriendlyFireMode { Off, FriendlyFire, FreeForAll }
        public static FriendlyFireMode friendlyFireMode = FriendlyFireMode.Off;
        private static TeamIndex TeamOf(HealthComponent victim)
        {
            if (!victim) return TeamIndex.None;
            var t = victim.body ? victim.body.teamComponent : victim.GetComponent<TeamComponent>();
            return t ? t.teamIndex : TeamIndex.None;
        }
        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeam) =>
            victim && (TeamOf(victim) != attackerTeam || friendlyFireMode != FriendlyFireMode.Off);
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeam) => ShouldSplashHitProceed(victim, attackerTeam);
    }

    // --- Input ---
    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;
            public bool justReleased => !down && wasDown;
            public void PushState(bool newState) { wasDown = down; down = newState; }
        }

        public ButtonState skill1, skill2, skill3, skill4, jump, sprint, interact, activateEquipment;
        public Vector3 moveVector;
        private Vector3 aim;
        // Normalized; until set, the body's facing.
        public Vector3 aimDirection
        {
            get
            {
                if (aim.sqrMagnitude > 1e-8f) return aim;
                var d = GetComponent<CharacterDirection>();
                return d ? d.forward : transform.forward;
            }
            set => aim = value.sqrMagnitude > 1e-8f ? value.normalized : Vector3.zero;
        }
        public Vector3 aimOrigin { get { var b = GetComponent<CharacterBody>(); return b ? b.aimOrigin : transform.position; } }
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);

        // After every FixedUpdate of the frame has read the buttons, this frame's state becomes the previous one,
        // so justPressed is true for exactly one frame after a press.
        private void Update()
        {
            skill1.wasDown = skill1.down; skill2.wasDown = skill2.down; skill3.wasDown = skill3.down; skill4.wasDown = skill4.down;
            jump.wasDown = jump.down; sprint.wasDown = sprint.down; interact.wasDown = interact.down; activateEquipment.wasDown = activateEquipment.down;
        }
    }

    // --- Facing ---
    public class RootMotionAccumulator : MonoBehaviour
    {
        public Vector3 accumulatedRootMotion;
        public Vector3 ExtractRootMotion() { var m = accumulatedRootMotion; accumulatedRootMotion = Vector3.zero; return m; }
    }

    // Turns targetTransform's yaw toward moveVector at turnSpeed degrees per second.
    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public Transform targetTransform, overrideAnimatorForwardTransform;
        public RootMotionAccumulator rootMotionAccumulator;
        public Animator modelAnimator;
        public bool driveFromRootRotation;
        public float turnSpeed = 360f;
        [SerializeField] private float yaw = float.NaN;

        private Transform Target => targetTransform ? targetTransform : transform;
        private float Yaw => float.IsNaN(yaw) ? Target.eulerAngles.y : yaw;
        public float yawValue => Yaw;
        public Vector3 forward
        {
            get => Quaternion.Euler(0f, Yaw, 0f) * Vector3.forward;
            set
            {
                value.y = 0f;
                if (value.sqrMagnitude < 1e-8f) return;
                yaw = Mathf.Atan2(value.x, value.z) * Mathf.Rad2Deg;
                Apply();
            }
        }
        private void Apply() => Target.rotation = Quaternion.Euler(0f, yaw, 0f);

        private void Start() { if (float.IsNaN(yaw)) yaw = Target.eulerAngles.y; }

        private void Update()
        {
            float cur = Yaw;
            Vector3 mv = moveVector; mv.y = 0f;
            if (mv.sqrMagnitude > 1e-6f)
            {
                float want = Mathf.Atan2(mv.x, mv.z) * Mathf.Rad2Deg;
                cur = Mathf.MoveTowardsAngle(cur, want, turnSpeed * Time.deltaTime);
            }
            yaw = cur;
            Apply();
        }
    }
}
