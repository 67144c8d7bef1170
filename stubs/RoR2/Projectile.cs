// Stand-in for RoR2's projectiles (RoR2.Projectile): firing, flight under gravity, impacts, impact explosions, ghosts and the catalog.
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact, estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo? damageTypeOverride;
        public ProcChainMask procChainMask;
        public bool useSpeedOverride;
        private float speed;
        // Setting a speed turns the override on; -1 when none is set.
        public float speedOverride
        {
            get => useSpeedOverride ? speed : -1f;
            set { speed = value; useSpeedOverride = value >= 0f; }
        }
    }

    public partial class ProjectileManager
    {
        static readonly ManualLogSource log = new ManualLogSource("RoR2");
        public static ProjectileManager instance { get; } = new ProjectileManager();

        // Instantiates the prefab, hands it its owner, team, damage and speed, and spawns it on the host.
        public GameObject FireProjectile(FireProjectileInfo info)
        {
            if (info.projectilePrefab == null) { log.LogWarning("FireProjectile: no projectile prefab"); return null; }
            Quaternion rot = info.rotation.x == 0f && info.rotation.y == 0f && info.rotation.z == 0f && info.rotation.w == 0f
                ? Quaternion.identity : info.rotation;
            GameObject go = Object.Instantiate(info.projectilePrefab, info.position, rot);
            var controller = go.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = info.owner;
                controller.target = info.target;
                controller.procChainMask = info.procChainMask;
            }
            var filter = go.GetComponent<TeamFilter>();
            if (filter)
            {
                var team = info.owner ? info.owner.GetComponent<TeamComponent>() : null;
                filter.teamIndex = team ? team.teamIndex : TeamIndex.None;
            }
            var damage = go.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage;
                damage.crit = info.crit;
                damage.force = info.force;
                damage.damageColorIndex = info.damageColorIndex;
                if (info.damageTypeOverride.HasValue) damage.damageType = info.damageTypeOverride.Value;
            }
            var simple = go.GetComponent<ProjectileSimple>();
            if (simple && info.useSpeedOverride && info.speedOverride > 0f) simple.desiredForwardSpeed = info.speedOverride;
            if (NetworkServer.active && go.GetComponent<NetworkIdentity>()) NetworkServer.Spawn(go);
            return go;
        }

        public GameObject FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force,
            bool crit, DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f) =>
            FireProjectile(new FireProjectileInfo { projectilePrefab = prefab, position = position, rotation = rotation, owner = owner,
                damage = damage, force = force, crit = crit, damageColorIndex = damageColorIndex, target = target, speedOverride = speedOverride });
    }

    // Flies the projectile: each FixedUpdate its rigidbody velocity (plus gravity when useGravity) moves it, sweeping its own
    // sphere from the old to the new position against the world and hurtboxes; the first thing hit (not its owner, not its own
    // team, not the dead) stops it there and every IProjectileImpactBehavior on it is told. A projectile that survives its
    // impact rests where it hit.
    public partial class ProjectileController : NetworkBehaviour
    {
        public GameObject ghostPrefab;
        public GameObject owner, target;
        public float procCoefficient = 1f;
        public string startSound;
        public int catalogIndex = -1;
        public ProcChainMask procChainMask;
        public ProjectileGhostController ghost;
        private Vector3 ownVelocity;
        private bool resting;

        public TeamFilter teamFilter => GetComponent<TeamFilter>();
        public Vector3 velocity
        {
            get { var rb = GetComponent<Rigidbody>(); return rb ? rb.velocity : ownVelocity; }
            set { var rb = GetComponent<Rigidbody>(); if (rb) rb.velocity = value; else ownVelocity = value; }
        }

        private void Start()
        {
            if (ghostPrefab)
            {
                GameObject g = Instantiate(ghostPrefab, transform.position, transform.rotation);
                ghost = g.GetComponent<ProjectileGhostController>() ?? g.AddComponent<ProjectileGhostController>();
                ghost.authorityTransform = transform;
            }
            if (!string.IsNullOrEmpty(startSound)) Util.PlaySound(startSound, gameObject);
        }

        private void FixedUpdate()
        {
            if (resting) return;
            var rb = GetComponent<Rigidbody>();
            if (rb && rb.isKinematic) return;
            float dt = Time.fixedDeltaTime;
            Vector3 v = velocity;
            if (rb && rb.useGravity) v += Physics.gravity * dt;
            velocity = v;
            Vector3 from = transform.position, step = v * dt;
            float dist = step.magnitude;
            if (dist < 1e-6f) return;
            Vector3 dir = step / dist;
            if (!Sweep(from, dir, dist, out RaycastHit hit)) { transform.position = from + step; return; }
            transform.position = from + dir * hit.distance;
            resting = true;
            var info = new ProjectileImpactInfo { collider = hit.collider, estimatedPointOfImpact = hit.point, estimatedImpactNormal = hit.normal };
            foreach (var b in GetComponents<IProjectileImpactBehavior>())
                if (!(b is Object o) || o) b.OnProjectileImpact(info);
            if (this) velocity = Vector3.zero;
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
            TeamFilter filter = teamFilter;
            TeamIndex team = filter ? filter.teamIndex : TeamIndex.None;
            int mask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
            bool found = false;
            foreach (RaycastHit h in Physics.SphereCastAll(from, radius, dir, dist, mask, QueryTriggerInteraction.Collide))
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

    // Launches forward at desiredForwardSpeed on Start (every step when updateAfterFiring); destroyed after lifetime.
    public partial class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        public float lifetime = 5f;
        public bool updateAfterFiring;
        // No velocity curve in the stand-in: the speed stays desiredForwardSpeed.
        public bool enableVelocityOverLifetime;
        private float age;

        private void Start() => Launch();

        private void Launch()
        {
            var controller = GetComponent<ProjectileController>();
            Vector3 v = transform.forward * desiredForwardSpeed;
            if (controller) controller.velocity = v;
            else { var rb = GetComponent<Rigidbody>(); if (rb) rb.velocity = v; }
        }

        private void FixedUpdate()
        {
            if (updateAfterFiring) Launch();
            age += Time.fixedDeltaTime;
            if (lifetime > 0f && age > lifetime) Destroy(gameObject);
        }
    }

    public partial class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
    }

    public partial class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    // A blast from the projectile's damage (× blastDamageCoefficient) for its owner's team, an effect, then the projectile goes.
    public partial class ProjectileExplosion : MonoBehaviour
    {
        public float blastRadius, blastDamageCoefficient = 1f, blastProcCoefficient = 1f;
        public Vector3 bonusBlastForce;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public GameObject explosionEffect;
        protected bool detonated;

        protected virtual GameObject Effect => explosionEffect;

        public void Detonate()
        {
            if (detonated) return;
            detonated = true;
            DetonateServer();
            if (Effect) EffectManager.SpawnEffect(Effect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            Destroy(gameObject);
        }

        protected virtual BlastAttack.Result DetonateServer()
        {
            var damage = GetComponent<ProjectileDamage>();
            if (damage == null || blastRadius <= 0f) return new BlastAttack.Result { hitPoints = new BlastAttack.HitPoint[0] };
            var controller = GetComponent<ProjectileController>();
            var filter = GetComponent<TeamFilter>();
            return new BlastAttack
            {
                attacker = controller ? controller.owner : null,
                inflictor = gameObject,
                teamIndex = filter ? filter.teamIndex : TeamIndex.None,
                position = transform.position,
                radius = blastRadius,
                baseDamage = damage.damage * blastDamageCoefficient,
                baseForce = damage.force,
                bonusForce = bonusBlastForce,
                crit = damage.crit,
                damageType = damage.damageType,
                damageColorIndex = damage.damageColorIndex,
                procCoefficient = blastProcCoefficient * (controller ? controller.procCoefficient : 1f),
                procChainMask = controller ? controller.procChainMask : default,
                falloffModel = falloffModel,
                attackerFiltering = AttackerFiltering.Default,
            }.Fire();
        }
    }

    // Explodes on impact (world when destroyOnWorld, an entity when destroyOnEnemy), or lifetimeAfterImpact after one when
    // timerAfterImpact, or when its lifetime runs out (lifetime <= 0: never). Shows impactEffect (else explosionEffect).
    public partial class ProjectileImpactExplosion : ProjectileExplosion, IProjectileImpactBehavior
    {
        public GameObject impactEffect;
        public bool destroyOnWorld, destroyOnEnemy;
        public float lifetime, lifetimeAfterImpact;
        public bool timerAfterImpact;
        private float age, ageAfterImpact;
        private bool impacted;

        protected override GameObject Effect => impactEffect ? impactEffect : explosionEffect;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (detonated) return;
            bool entity = impactInfo.collider && impactInfo.collider.GetComponent<HurtBox>();
            if (entity ? destroyOnEnemy : destroyOnWorld) { Detonate(); return; }
            if (timerAfterImpact) impacted = true;
        }

        private void FixedUpdate()
        {
            if (detonated) return;
            age += Time.fixedDeltaTime;
            if (impacted) ageAfterImpact += Time.fixedDeltaTime;
            if (impacted && ageAfterImpact >= lifetimeAfterImpact || lifetime > 0f && age >= lifetime) Detonate();
        }
    }

    public static partial class ProjectileCatalog
    {
        private static readonly List<GameObject> prefabs = new List<GameObject>();
        public static int count => prefabs.Count;
        public static int projectilePrefabCount => prefabs.Count;

        // Adds the prefab (once) and stamps its index on its ProjectileController.
        public static int Register(GameObject prefab)
        {
            if (prefab == null) return -1;
            int i = prefabs.IndexOf(prefab);
            if (i < 0) { i = prefabs.Count; prefabs.Add(prefab); }
            var controller = prefab.GetComponent<ProjectileController>();
            if (controller) controller.catalogIndex = i;
            return i;
        }
        public static GameObject GetProjectilePrefab(int index) => index >= 0 && index < prefabs.Count ? prefabs[index] : null;
        public static int GetProjectileIndex(GameObject prefab) => prefabs.IndexOf(prefab);
        public static int FindProjectileIndex(string name) => prefabs.FindIndex(p => p && p.name == name);
    }
}
