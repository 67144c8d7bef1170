// Stand-in for RoR2's character body: CharacterBody stats and buffs, teams, buff catalog, input bank and character direction.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum BodyIndex { None = -1 }

    // Convention: the body's pivot (transform.position) is at its feet; the capsule's center is (0, height/2, 0).
    public partial class CharacterBody : NetworkBehaviour
    {
        [Flags] public enum BodyFlags : uint { IgnoreFallDamage = 1 }

        public string baseNameToken, subtitleNameToken;
        public Color bodyColor = Color.white;
        public Texture portraitIcon;
        public float baseMaxHealth = 100f, levelMaxHealth = 30f, baseRegen = 1f, levelRegen = 0.2f;
        public float baseDamage = 12f, levelDamage = 2.4f, baseMoveSpeed = 7f, baseAcceleration = 80f;
        public float baseJumpPower = 15f, baseArmor, baseCrit = 1f, baseAttackSpeed = 1f;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public bool isChampion, isBoss, isPlayerControlled;
        public BodyFlags bodyFlags;
        public Transform aimOriginTransform;
        // Set on the prefab by BodyCatalog, so instances copy it.
        public BodyIndex bodyIndex = BodyIndex.None;
        public uint skinIndex;

        // Levels come from nowhere in the stand-in. The rest is computed by RecalculateStats.
        public float level => 1f;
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
        /// <summary>
        /// Always true in this stub; in RoR2 it holds only on the peer that has authority over the
        /// body's network object.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public VehicleSeat currentVehicle { get; set; }

        private static readonly List<CharacterBody> instances = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = new ReadOnlyCollection<CharacterBody>(instances);

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();

        private CapsuleCollider Capsule => GetComponent<CapsuleCollider>();
        public Vector3 corePosition { get { var c = Capsule; return c ? transform.TransformPoint(c.center) : transform.position; } }
        public Vector3 footPosition { get { var c = Capsule; return c ? transform.TransformPoint(c.center - Vector3.up * (Mathf.Max(c.height, 2f * c.radius) * 0.5f)) : transform.position; } }
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;
        public float radius { get { var c = Capsule; return c ? c.radius * Mathf.Abs(transform.lossyScale.x) : 1f; } }

        // Buffs: every stack is timed, with its own timer.
        private readonly List<(BuffIndex index, float left)> timedBuffs = new List<(BuffIndex, float)>();

        void Awake() => RecalculateStats();
        void OnEnable() { if (!instances.Contains(this)) instances.Add(this); }
        void OnDisable() => instances.Remove(this);
        void Start() => RecalculateStats();

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (aimTimer > 0f) aimTimer = Mathf.Max(0f, aimTimer - dt);
            for (int i = 0; i < timedBuffs.Count; i++) timedBuffs[i] = (timedBuffs[i].index, timedBuffs[i].left - dt);
            if (timedBuffs.RemoveAll(t => t.left <= 0f) > 0) RecalculateStats();
            var h = healthComponent;
            // This stub heals the body by its regen on every fixed step itself, whereas in RoR2
            // HealthComponent applies regeneration on the server.
            if (h && h.alive && regen > 0f && h.health < h.fullHealth) h.Heal(regen * dt);
        }

        public void SetAimTimer(float duration) => aimTimer = duration;

        public void RecalculateStats() => On.RoR2.CharacterBody.Invoke(this, s => s.RecalculateStatsOriginal());

        // The game's own computation at level 1: base values, R2API's coefficients, buffs, sprint.
        private void RecalculateStatsOriginal()
        {
            var a = R2API.RecalculateStatsAPI.Collect(this);
            float oldMax = maxHealth;
            maxHealth = (baseMaxHealth + a.baseHealthAdd) * (1f + a.healthMultAdd);
            regen = (baseRegen + a.baseRegenAdd) * (1f + a.regenMultAdd);
            damage = (baseDamage + a.baseDamageAdd) * (1f + a.damageMultAdd);
            attackSpeed = (baseAttackSpeed + a.baseAttackSpeedAdd) * (1f + a.attackSpeedMultAdd);
            crit = baseCrit + a.critAdd;
            armor = baseArmor + a.armorAdd;
            jumpPower = (baseJumpPower + a.baseJumpPowerAdd) * (1f + a.jumpPowerMultAdd);
            float walk = (baseMoveSpeed + a.baseMoveSpeedAdd) * (1f + a.moveSpeedMultAdd) / (1f + a.moveSpeedReductionMultAdd);
            if (HasBuff(RoR2Content.Buffs.Slow80)) walk *= 0.2f;
            moveSpeed = sprinting ? walk * sprintingSpeedMultiplier : walk;
            // Acceleration grows and shrinks with the speed, so reaching full speed takes as long.
            acceleration = baseMoveSpeed > 0f ? baseAcceleration * moveSpeed / baseMoveSpeed : baseAcceleration;
            // Items grant no extra jumps in this stub, unlike RoR2, where the jump count grows
            // with items that add jumps.
            maxJumpCount = baseJumpCount;
            var h = healthComponent;
            if (h) h.OnMaxHealthChanged(oldMax, maxHealth);
        }

        // --- Buffs ---
        public bool HasBuff(BuffIndex i) => timedBuffs.Exists(t => t.index == i);
        public bool HasBuff(BuffDef def) => def && HasBuff(def.buffIndex);
        // A stacking buff gets a new stack with its own timer; a non-stacking one has its timer extended.
        public void AddTimedBuff(BuffIndex i, float duration)
        {
            if (i < 0) return;
            int k = timedBuffs.FindIndex(t => t.index == i);
            if (k >= 0 && !BuffCatalog.GetBuffDef(i).canStack) { timedBuffs[k] = (i, Mathf.Max(timedBuffs[k].left, duration)); return; }
            timedBuffs.Add((i, duration));
            RecalculateStats();
        }
        public void AddTimedBuff(BuffDef def, float duration) { if (def) AddTimedBuff(def.buffIndex, duration); }
        /// <summary>
        /// Applies the buff locally at once in this stub; RoR2 applies it directly only on the
        /// server and otherwise sends a command to the server.
        /// </summary>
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
            s.Append($"{GetDisplayName()} [{gameObject.name}] team {(teamComponent ? teamComponent.teamIndex.ToString() : "None")}");
            if (isPlayerControlled) s.Append(" (player)");
            s.Append(h ? $" health {F(h.health)}/{F(h.fullHealth)}{(h.alive ? "" : " dead")}" : " no health");
            s.Append($"\n  position {V(transform.position)} velocity {V(m ? m.velocity : rigidbody ? rigidbody.velocity : Vector3.zero)} grounded {(m ? m.isGrounded : false)}");
            s.Append($"\n  level {F(level)} damage {F(damage)} attackSpeed {F(attackSpeed)} moveSpeed {F(moveSpeed)} (base {F(baseMoveSpeed)})"
                + $" jumpPower {F(jumpPower)} jumps {maxJumpCount} regen {F(regen)} armor {F(armor)} crit {F(crit)}"
                + $" sprinting {isSprinting}");
            var names = timedBuffs.GroupBy(t => t.index).OrderBy(g => g.Key).Select(g =>
            {
                var def = BuffCatalog.GetBuffDef(g.Key);
                int n = g.Count();
                float left = g.Max(t => t.left);
                return (def ? def.name : "buff" + (int)g.Key) + (n > 1 ? " x" + n : "") + (left > 0f ? $" ({left:0.0}s)" : "");
            }).ToList();
            s.Append("\n  buffs: " + (names.Count > 0 ? string.Join(", ", names) : "none"));
            var machines = GetComponents<EntityStateMachine>();
            s.Append("\n  states: " + (machines.Length > 0 ? string.Join(" ", machines.Select(e => $"{e.customName}={(e.state != null ? e.state.GetType().Name : "none")}")) : "none"));
            var ml2 = modelLocator;
            Animator anim = ml2 && ml2.modelTransform ? ml2.modelTransform.GetComponentInChildren<Animator>() : null;
            s.Append($"\n  skin {skinIndex} animation {(anim ? anim.currentStateName ?? "none" : "none")}");
            return s.ToString();
        }
    }

    // Nothing boards one in the stand-in.
    public class VehicleSeat : MonoBehaviour
    {
        /// <summary>
        /// Empty in this stub; in RoR2 it removes the passenger from the seat.
        /// </summary>
        public void EjectPassenger(GameObject passenger) { }
    }

    // --- Buffs ---
    public enum BuffIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public bool isHidden, canStack = true, isDebuff;
    }

    public static class BuffCatalog
    {
        private static readonly List<BuffDef> defs = new List<BuffDef>();
        // Assigns the next index; registering the same def again keeps its index.
        public static BuffIndex Register(BuffDef def)
        {
            int at = defs.IndexOf(def);
            if (at < 0) { at = defs.Count; defs.Add(def); }
            return def.buffIndex = (BuffIndex)at;
        }
        public static BuffDef GetBuffDef(BuffIndex i) => i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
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
    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player, Monster, Count }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
        public static TeamIndex GetObjectTeam(GameObject g)
        {
            var t = g ? g.GetComponent<TeamComponent>() : null;
            return t ? t.teamIndex : TeamIndex.None;
        }
    }

    public struct TeamMask
    {
        public byte a;
        /// <summary>
        /// Only Neutral, Player and Monster exist here, so masks use three bits; RoR2 also has
        /// Lunar and Void teams.
        /// </summary>
        public bool HasTeam(TeamIndex t) => t >= 0 && t < TeamIndex.Count && (a & (1 << (int)t)) != 0;
        // Every team but the given one.
        public static TeamMask GetEnemyTeams(TeamIndex t) =>
            new TeamMask { a = (byte)(((1 << (int)TeamIndex.Count) - 1) & ~(t >= 0 && t < TeamIndex.Count ? 1 << (int)t : 0)) };
    }

    // Friendly fire is always off in the stand-in.
    public static class FriendlyFireManager
    {
        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeam) =>
            victim && TeamComponent.GetObjectTeam(victim.gameObject) != attackerTeam;
    }

    // --- Input ---
    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState) { wasDown = down; down = newState; }
        }

        public ButtonState skill1, skill2, skill3, skill4, jump, sprint;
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
        public Ray GetAimRay() { var b = GetComponent<CharacterBody>(); return new Ray(b ? b.aimOrigin : transform.position, aimDirection); }

        // After every FixedUpdate of the frame has read the buttons, this frame's state becomes the previous one,
        // so justPressed is true for exactly one frame after a press.
        private void Update()
        {
            skill1.wasDown = skill1.down; skill2.wasDown = skill2.down; skill3.wasDown = skill3.down; skill4.wasDown = skill4.down;
            jump.wasDown = jump.down; sprint.wasDown = sprint.down;
        }
    }

    // --- Facing ---
    public class RootMotionAccumulator : MonoBehaviour { }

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
            if (mv.sqrMagnitude > 1e-6f) cur = Mathf.MoveTowardsAngle(cur, Mathf.Atan2(mv.x, mv.z) * Mathf.Rad2Deg, turnSpeed * Time.deltaTime);
            yaw = cur;
            Apply();
        }
    }
}
