// Stand-in for RoR2's CharacterMotor and KinematicCharacterController's motor: walking, gravity, ground, jumps, fall damage, layers.
using System.Linq;
using KinematicCharacterController;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public LayerMask collisionMask => intVal == world.intVal ? (LayerMask)(world.mask | defaultLayer.mask) : (LayerMask)world.mask;
        private LayerIndex(int layer) { intVal = layer; }
        public static readonly LayerIndex defaultLayer = new LayerIndex(0);
        public static readonly LayerIndex world = new LayerIndex(11);
        public static readonly LayerIndex projectile = new LayerIndex(14);
        public static readonly LayerIndex entityPrecise = new LayerIndex(15);
        public static readonly LayerIndex fakeActor = new LayerIndex(17);
        public static readonly LayerIndex noCollision = new LayerIndex(18);
        public static readonly LayerIndex debris = new LayerIndex(19);
        public static readonly LayerIndex pickups = new LayerIndex(20);
        public static readonly LayerIndex ragdoll = new LayerIndex(21);

        static LayerIndex()
        {
            foreach (var (i, n) in new[] { (14, "Projectile"), (15, "EntityPrecise"), (17, "FakeActor"), (18, "NoCollision"), (19, "Debris"), (20, "Pickups"), (21, "Ragdoll") })
                if (!LayerMask.layerNames.ContainsKey(i)) LayerMask.layerNames[i] = n;
        }
    }

    // Moves the body in FixedUpdate (the pivot is at the feet):
    // - walking: the horizontal velocity approaches moveDirection × body.moveSpeed at body.acceleration on the ground,
    //   × airControl in the air (none while disableAirControlUntilCollision);
    // - gravity: Physics.gravity.y × gravityScale while airborne, falling no faster than maxFallSpeed;
    // - ground: a ray down against the world layer from a little above the feet; landing snaps the feet onto it,
    //   zeroes the downward velocity and resets jumpCount; an upward velocity or ForceUnground leaves the ground;
    // - fall damage on landing faster than fallDamageSpeed: 3% of full health per m/s over it, at most 60%,
    //   non-lethal and through armor, unless the body has BodyFlags.IgnoreFallDamage.
    // There are no walls: only the ground is collided with.
    public partial class CharacterMotor : NetworkBehaviour
    {
        public Vector3 velocity, moveDirection;
        public float mass = 100f, airControl = 0.25f, gravityScale = 1f;
        public bool useGravity = true, disableAirControlUntilCollision, isFlying;
        public int jumpCount;
        public const float stepHeight = 0.5f, groundSnapDistance = 0.5f, maxFallSpeed = 120f, fallDamageSpeed = 38f;
        // The landing speed of the last landing, and the fall damage it caused.
        public float lastLandingSpeed, lastFallDamage;

        [SerializeField] private KinematicCharacterMotor kcm;
        private CharacterBody bodyCache;
        public KinematicCharacterMotor Motor { get { if (!kcm) kcm = GetComponent<KinematicCharacterMotor>(); return kcm ? kcm : null; } set => kcm = value; }
        private CharacterBody body { get { if (!bodyCache) bodyCache = GetComponent<CharacterBody>(); return bodyCache ? bodyCache : null; } }
        public bool isGrounded => Motor ? Motor.GroundingStatus.IsStableOnGround : grounded;
        private bool grounded;
        public Vector3 estimatedGroundNormal => Motor ? Motor.GroundingStatus.GroundNormal : Vector3.up;

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (mass <= 0f) return;
            Vector3 dv = force / mass;
            if (dv.y > 0.01f && Motor) Motor.ForceUnground(0.1f);
            else if (dv.y > 0.01f) grounded = false;
            velocity += dv;
            if (disableAirControlUntilCollision) this.disableAirControlUntilCollision = true;
        }

        private void SetGrounded(bool g, Vector3 normal, Collider c, Vector3 point)
        {
            grounded = g;
            if (Motor) Motor.GroundingStatus = new CharacterGroundingReport { FoundAnyGround = g, IsStableOnGround = g, GroundNormal = g ? normal : Vector3.up, GroundCollider = c, GroundPoint = point };
        }

        // The nearest world surface below `from` within `distance`, ignoring this body's own colliders and triggers.
        private bool GroundBelow(Vector3 from, float distance, out RaycastHit hit)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (var h in Physics.SphereCastAll(from, 0f, Vector3.down, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                if (!h.collider || h.collider.transform.IsChildOf(transform) || h.distance >= best) continue;
                best = h.distance; hit = h;
            }
            return best < float.MaxValue;
        }

        // A body placed on the ground starts grounded.
        protected virtual void OnEnable()
        {
            if (isGrounded || velocity.y > 0f) return;
            Vector3 feet = transform.position;
            if (GroundBelow(feet + Vector3.up * 0.05f, 0.1f, out var hit) && hit.normal.y > 0.5f) SetGrounded(true, hit.normal, hit.collider, hit.point);
        }

        protected virtual void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            var b = body;
            var k = Motor;
            bool wasGrounded = isGrounded;
            bool forced = k && k.MustUnground();

            // walking
            Vector3 move = moveDirection; move.y = 0f;
            if (move.sqrMagnitude > 1f) move.Normalize();
            Vector3 target = move * (b ? b.moveSpeed : 7f);
            float accel = b ? b.acceleration : 80f;
            if (!wasGrounded) accel = disableAirControlUntilCollision ? 0f : accel * airControl;
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            flat = Vector3.MoveTowards(flat, target, accel * dt);
            velocity.x = flat.x; velocity.z = flat.z;

            // leaving the ground
            bool onGround = wasGrounded && !forced && velocity.y <= 0f;
            if (onGround) velocity.y = 0f;
            else if (useGravity && !isFlying) velocity.y = Mathf.Max(velocity.y + Physics.gravity.y * gravityScale * dt, -maxFallSpeed);

            Vector3 feet = transform.position;
            Vector3 next = feet + velocity * dt;
            bool landed = false;
            RaycastHit hit = default;
            if (!forced && velocity.y <= 0f)
            {
                // From above both the old and the new feet (stepping up), down past the new feet (snapping down when grounded).
                float top = Mathf.Max(feet.y, next.y) + (onGround ? stepHeight : 0.05f);
                float dist = top - next.y + (onGround ? groundSnapDistance : 0f);
                if (GroundBelow(new Vector3(next.x, top, next.z), dist, out hit) && hit.normal.y > 0.5f)
                {
                    next.y = hit.point.y;
                    landed = true;
                }
            }
            transform.position = next;

            if (landed)
            {
                float impact = -velocity.y;
                velocity.y = 0f;
                SetGrounded(true, hit.normal, hit.collider, hit.point);
                if (!wasGrounded) OnLanded(impact);
            }
            else SetGrounded(false, Vector3.up, null, Vector3.zero);
        }

        private void OnLanded(float impactSpeed)
        {
            jumpCount = 0;
            disableAirControlUntilCollision = false;
            lastLandingSpeed = impactSpeed;
            lastFallDamage = 0f;
            var b = body;
            var h = b ? b.healthComponent : GetComponent<HealthComponent>();
            if (impactSpeed <= fallDamageSpeed || !h || !h.alive) return;
            if (b && (b.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0) return;
            float damage = h.fullHealth * Mathf.Min(0.6f, (impactSpeed - fallDamageSpeed) * 0.03f);
            h.TakeDamage(new DamageInfo
            {
                damage = damage, position = transform.position, procCoefficient = 0f,
                damageType = DamageType.NonLethal | DamageType.BypassArmor | DamageType.FallDamage,
            });
            lastFallDamage = h.lastDamage;
        }
    }
}

namespace KinematicCharacterController
{
    using RoR2;

    public struct CharacterGroundingReport
    {
        public bool FoundAnyGround, IsStableOnGround, SnappingPrevented;
        public Vector3 GroundNormal, InnerGroundNormal, OuterGroundNormal, GroundPoint;
        public Collider GroundCollider;
    }

    // Holds the capsule and the grounding state; CharacterMotor does the moving.
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public CapsuleCollider Capsule;
        [SerializeField] private float capsuleRadius = 0.5f, capsuleHeight = 2f, capsuleYOffset = 1f;
        public CharacterGroundingReport GroundingStatus, LastGroundingStatus;
        private float ungroundUntil = -1f;

        public float CapsuleRadius => capsuleRadius;
        public float CapsuleHeight => capsuleHeight;
        public float CapsuleYOffset => capsuleYOffset;
        public Vector3 TransientPosition => transform.position;
        public Quaternion TransientRotation => transform.rotation;
        public Vector3 InitialSimulationPosition => transform.position;
        public Vector3 CharacterUp => transform.up;
        public Vector3 CharacterForward => transform.forward;
        public Vector3 BaseVelocity
        {
            get { var m = GetComponent<CharacterMotor>(); return m ? m.velocity : Vector3.zero; }
            set { var m = GetComponent<CharacterMotor>(); if (m) m.velocity = value; }
        }
        public Vector3 Velocity => BaseVelocity;

        private CapsuleCollider Cap() { if (!Capsule) Capsule = GetComponent<CapsuleCollider>(); return Capsule ? Capsule : null; }

        private void Awake()
        {
            var c = Cap();
            if (c) { capsuleRadius = c.radius; capsuleHeight = c.height; capsuleYOffset = c.center.y; }
        }

        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            capsuleRadius = radius; capsuleHeight = Mathf.Max(height, radius * 2f); capsuleYOffset = yOffset;
            var c = Cap();
            if (c) { c.radius = capsuleRadius; c.height = capsuleHeight; c.center = new Vector3(0f, yOffset, 0f); }
        }

        // No ground is detected until `time` seconds have passed.
        public void ForceUnground(float time = 0.1f)
        {
            ungroundUntil = Mathf.Max(ungroundUntil, Time.time + time);
            LastGroundingStatus = GroundingStatus;
            GroundingStatus = new CharacterGroundingReport { GroundNormal = Vector3.up };
        }
        public bool MustUnground() => Time.time < ungroundUntil - 1e-4f;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool bypassInterpolation = true) =>
            transform.SetPositionAndRotation(position, rotation);
        public void SetPosition(Vector3 position, bool bypassInterpolation = true) => transform.position = position;
        public void SetRotation(Quaternion rotation, bool bypassInterpolation = true) => transform.rotation = rotation;
        public void MoveCharacter(Vector3 toPosition) => transform.position = toPosition;
    }
}
