// Stand-in for RoR2's projectiles (RoR2.Projectile): firing, flight under gravity, impacts, impact explosions, ghosts and the catalog.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force;
        public bool crit;
        // Used when above 0.
        public float speedOverride;
    }

    public partial class ProjectileManager
    {
        public static ProjectileManager instance { get; } = new ProjectileManager();

        // Instantiates the prefab, hands it its owner, team, damage and speed, and spawns it on the host.
        public GameObject FireProjectile(FireProjectileInfo info)
        {
            GameObject go = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            var controller = go.GetComponent<ProjectileController>();
            if (controller) controller.owner = info.owner;
            var filter = go.GetComponent<TeamFilter>();
            if (filter) filter.teamIndex = TeamComponent.GetObjectTeam(info.owner);
            var damage = go.GetComponent<ProjectileDamage>();
            if (damage) { damage.damage = info.damage; damage.crit = info.crit; damage.force = info.force; }
            var simple = go.GetComponent<ProjectileSimple>();
            if (simple && info.speedOverride > 0f) simple.desiredForwardSpeed = info.speedOverride;
            if (NetworkServer.active && go.GetComponent<NetworkIdentity>()) NetworkServer.Spawn(go);
            return go;
        }
    }

    // Flies the projectile: each FixedUpdate its rigidbody velocity (plus gravity when useGravity) moves it, sweeping its own
    // sphere from the old to the new position against the world and hurtboxes; the first thing hit (not its owner, not its own
    // team, not the dead) stops it there and every IProjectileImpactBehavior on it is told. A projectile that survives its
    // impact rests where it hit.
    public partial class ProjectileController : NetworkBehaviour
    {
        public GameObject ghostPrefab, owner;
        private ProjectileGhostController ghost;
        private bool resting;

        private void Start()
        {
            if (!ghostPrefab) return;
            GameObject g = Instantiate(ghostPrefab, transform.position, transform.rotation);
            ghost = g.GetComponent<ProjectileGhostController>() ?? g.AddComponent<ProjectileGhostController>();
            ghost.authorityTransform = transform;
        }

        private void FixedUpdate()
        {
            var rb = GetComponent<Rigidbody>();
            if (resting || rb.isKinematic) return;
            float dt = Time.fixedDeltaTime;
            if (rb.useGravity) rb.velocity += Physics.gravity * dt;
            Vector3 from = transform.position, step = rb.velocity * dt;
            float dist = step.magnitude;
            if (dist < 1e-6f) return;
            Vector3 dir = step / dist;
            if (!Sweep(from, dir, dist, out RaycastHit hit)) { transform.position = from + step; return; }
            transform.position = from + dir * hit.distance;
            resting = true;
            var info = new ProjectileImpactInfo { collider = hit.collider, estimatedPointOfImpact = hit.point };
            foreach (var b in GetComponents<IProjectileImpactBehavior>())
                if (!(b is Object o) || o) b.OnProjectileImpact(info);
            if (this) rb.velocity = Vector3.zero;
        }

        private bool Sweep(Vector3 from, Vector3 dir, float dist, out RaycastHit best)
        {
            best = default;
            float radius = 0f;
            var sphere = GetComponent<SphereCollider>();
            if (sphere)
            {
                Vector3 s = transform.lossyScale;
                radius = sphere.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
            TeamFilter filter = GetComponent<TeamFilter>();
            TeamIndex team = filter ? filter.teamIndex : TeamIndex.None;
            bool found = false;
            foreach (RaycastHit h in Physics.SphereCastAll(from, radius, dir, dist, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                if (found && h.distance >= best.distance) continue;
                Transform t = h.collider.transform;
                if (t.IsChildOf(transform) || owner && t.IsChildOf(owner.transform)) continue;
                HurtBox hb = h.collider.GetComponent<HurtBox>();
                if (hb)
                {
                    HealthComponent hc = hb.healthComponent;
                    if (hc == null || !hc.alive || hc.gameObject == owner) continue;
                    if (!FriendlyFireManager.ShouldSplashHitProceed(hc, team)) continue;
                }
                else if (h.collider.gameObject.layer != LayerIndex.world.intVal) continue;
                best = h;
                found = true;
            }
            return found;
        }

        private void OnDestroy()
        {
            if (ghost) Destroy(ghost.gameObject);
        }
    }

    // The visual that follows its projectile every frame and goes when the projectile does.
    public partial class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;

        private void Update()
        {
            if (!authorityTransform) { Destroy(gameObject); return; }
            transform.SetPositionAndRotation(authorityTransform.position, authorityTransform.rotation);
        }
    }

    // Launches forward at desiredForwardSpeed on Start; destroyed after lifetime.
    public partial class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        public float lifetime = 5f;
        private float age;

        private void Start() => GetComponent<Rigidbody>().velocity = transform.forward * desiredForwardSpeed;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (lifetime > 0f && age > lifetime) Destroy(gameObject);
        }
    }

    public partial class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageTypeCombo damageType;
    }

    public partial class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    // Explodes on impact (world when destroyOnWorld, an entity when destroyOnEnemy) or when its lifetime runs out
    // (lifetime <= 0: never): a blast from the projectile's damage (× blastDamageCoefficient) for its owner's team,
    // impactEffect, then the projectile goes. No timer after impact in the stand-in.
    public partial class ProjectileImpactExplosion : MonoBehaviour, IProjectileImpactBehavior
    {
        public float blastRadius, blastDamageCoefficient = 1f, blastProcCoefficient = 1f;
        public Vector3 bonusBlastForce;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public GameObject impactEffect;
        public bool destroyOnWorld, destroyOnEnemy, timerAfterImpact;
        public float lifetime;
        private float age;
        private bool detonated;

        private void Detonate()
        {
            if (detonated) return;
            detonated = true;
            var damage = GetComponent<ProjectileDamage>();
            if (damage != null && blastRadius > 0f)
            {
                var controller = GetComponent<ProjectileController>();
                var filter = GetComponent<TeamFilter>();
                new BlastAttack
                {
                    attacker = controller ? controller.owner : null, inflictor = gameObject, teamIndex = filter ? filter.teamIndex : TeamIndex.None,
                    position = transform.position, radius = blastRadius, baseDamage = damage.damage * blastDamageCoefficient,
                    baseForce = damage.force, bonusForce = bonusBlastForce, crit = damage.crit, damageType = damage.damageType,
                    procCoefficient = blastProcCoefficient, falloffModel = falloffModel,
                }.Fire();
            }
            if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            Destroy(gameObject);
        }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            bool entity = impactInfo.collider && impactInfo.collider.GetComponent<HurtBox>();
            if (entity ? destroyOnEnemy : destroyOnWorld) Detonate();
        }

        private void FixedUpdate()
        {
            if (detonated) return;
            age += Time.fixedDeltaTime;
            if (lifetime > 0f && age >= lifetime) Detonate();
        }
    }

    public static partial class ProjectileCatalog
    {
        // The game's projectile catalog: nothing looks projectiles up in the stand-in.
        public static void Register(GameObject prefab) { }
    }
}
