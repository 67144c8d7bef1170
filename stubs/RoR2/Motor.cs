// Stand-in for RoR2's CharacterMotor and KinematicCharacterController's motor: walking, gravity, ground, jumps, fall damage, layers.
using KinematicCharacterController;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex projectile = new LayerIndex { intVal = 14 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 15 };
    }

    // Moves the body in FixedUpdate (the pivot is at the feet) by the velocity as the states left it, then:
    // - walking: the horizontal velocity approaches moveDirection × body.moveSpeed at body.acceleration on the ground,
    //   × airControl in the air;
    // - gravity: Physics.gravity.y while airborne, falling no faster than maxFallSpeed;
    // - ground: a ray down against the world layer from a little above the feet; landing snaps the feet onto it,
    //   zeroes the downward velocity and resets jumpCount; an upward velocity or ForceUnground leaves the ground;
    // - fall damage on landing faster than fallDamageSpeed: 3% of full health per m/s over it, at most 60%,
    //   non-lethal and through armor, unless the body has BodyFlags.IgnoreFallDamage.
    // There are no walls: only the ground is collided with.
    public partial class CharacterMotor : NetworkBehaviour
    {
        public Vector3 velocity, moveDirection;
        public float mass = 100f, airControl = 0.25f;
        public int jumpCount;
        const float stepHeight = 0.5f, groundSnapDistance = 0.5f, maxFallSpeed = 120f, fallDamageSpeed = 38f;

        [SerializeField] private KinematicCharacterMotor kcm;
        public KinematicCharacterMotor Motor { get { if (!kcm) kcm = GetComponent<KinematicCharacterMotor>(); return kcm; } set => kcm = value; }
        private CharacterBody body => GetComponent<CharacterBody>();
        public bool isGrounded => Motor.grounded;

        public void ApplyForce(Vector3 force)
        {
            if (mass <= 0f) return;
            Vector3 dv = force / mass;
            if (dv.y > 0.01f) Motor.ForceUnground(0.1f);
            velocity += dv;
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
        void OnEnable()
        {
            if (isGrounded || velocity.y > 0f) return;
            if (GroundBelow(transform.position + Vector3.up * 0.05f, 0.1f, out var hit) && hit.normal.y > 0.5f) Motor.grounded = true;
        }

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            var b = body;
            bool wasGrounded = isGrounded;
            bool forced = Motor.MustUnground();

            // leaving the ground
            bool onGround = wasGrounded && !forced && velocity.y <= 0f;
            if (onGround) velocity.y = 0f;
            else velocity.y = Mathf.Max(velocity.y + Physics.gravity.y * dt, -maxFallSpeed);

            Vector3 feet = transform.position;
            Vector3 next = feet + velocity * dt;
            bool landed = false;
            if (!forced && velocity.y <= 0f)
            {
                // From above both the old and the new feet (stepping up), down past the new feet (snapping down when grounded).
                float top = Mathf.Max(feet.y, next.y) + (onGround ? stepHeight : 0.05f);
                float dist = top - next.y + (onGround ? groundSnapDistance : 0f);
                if (GroundBelow(new Vector3(next.x, top, next.z), dist, out var hit) && hit.normal.y > 0.5f)
                {
                    next.y = hit.point.y;
                    landed = true;
                }
            }
            transform.position = next;
            Motor.grounded = landed;

            // walking: the move above used the velocity the states set this step; it approaches the walk for the next
            Vector3 move = moveDirection; move.y = 0f;
            if (move.sqrMagnitude > 1f) move.Normalize();
            float accel = wasGrounded ? b.acceleration : b.acceleration * airControl;
            Vector3 flat = Vector3.MoveTowards(new Vector3(velocity.x, 0f, velocity.z), move * b.moveSpeed, accel * dt);
            velocity.x = flat.x; velocity.z = flat.z;
            if (!landed) return;
            float impact = -velocity.y;
            velocity.y = 0f;
            if (!wasGrounded) OnLanded(b, impact);
        }

        private void OnLanded(CharacterBody b, float impactSpeed)
        {
            jumpCount = 0;
            var h = b.healthComponent;
            if (impactSpeed <= fallDamageSpeed || !h || !h.alive || (b.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0) return;
            h.TakeDamage(new DamageInfo
            {
                damage = h.fullHealth * Mathf.Min(0.6f, (impactSpeed - fallDamageSpeed) * 0.03f), position = transform.position, procCoefficient = 0f,
                damageType = DamageType.NonLethal | DamageType.BypassArmor | DamageType.FallDamage,
            });
        }
    }
}

namespace KinematicCharacterController
{
    // Holds the capsule and the grounding state; CharacterMotor does the moving.
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public CapsuleCollider Capsule;
        internal bool grounded;
        private float ungroundUntil = -1f;

        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            var c = Capsule ? Capsule : Capsule = GetComponent<CapsuleCollider>();
            if (c) { c.radius = radius; c.height = Mathf.Max(height, radius * 2f); c.center = new Vector3(0f, yOffset, 0f); }
        }

        // No ground is detected until `time` seconds have passed.
        public void ForceUnground(float time = 0.1f)
        {
            ungroundUntil = Mathf.Max(ungroundUntil, Time.time + time);
            grounded = false;
        }
        public bool MustUnground() => Time.time < ungroundUntil - 1e-4f;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool bypassInterpolation = true) =>
            transform.SetPositionAndRotation(position, rotation);
    }
}
