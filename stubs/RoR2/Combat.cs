// Stand-in for RoR2's area hits and helpers: BlastAttack, SphereSearch, AttackerFiltering and Util.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }

    public partial class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }

        public struct HitPoint
        {
            public HurtBox hurtBox;
            public Vector3 hitPosition, hitNormal;
            public float distanceSqr;
        }

        public struct Result
        {
            public int hitCount;
            public HitPoint[] hitPoints;
        }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius, baseDamage, baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float procCoefficient = 1f;
        public AttackerFiltering attackerFiltering;
        public ProcChainMask procChainMask;

        // None: 1; Linear: 1 at the centre down to 0 at the edge; SweetSpot: 1 within a quarter of the radius, else 0.5.
        public float CalcFalloff(float distance)
        {
            float f = radius > 0f ? Mathf.Clamp01(distance / radius) : 0f;
            switch (falloffModel)
            {
                case FalloffModel.Linear: return 1f - f;
                case FalloffModel.SweetSpot: return f <= 0.25f ? 1f : 0.5f;
                default: return 1f;
            }
        }

        // The hurtboxes on entityPrecise within the radius, the nearest one of each living entity, filtered by
        // attacker and team; each takes damage × falloff (crit doubling is the victim's HealthComponent's job).
        public Result Fire()
        {
            var nearest = new Dictionary<HealthComponent, HitPoint>();
            foreach (Collider col in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox hb = col.GetComponent<HurtBox>();
                HealthComponent hc = hb ? hb.healthComponent : null;
                if (hc == null || !hc.alive) continue;
                if (!Accepts(hc)) continue;
                Vector3 closest = col.ClosestPoint(position);
                float d2 = (closest - position).sqrMagnitude;
                if (nearest.TryGetValue(hc, out var known) && known.distanceSqr <= d2) continue;
                Vector3 n = closest - position;
                nearest[hc] = new HitPoint { hurtBox = hb, hitPosition = closest, distanceSqr = d2,
                    hitNormal = n.sqrMagnitude > 1e-8f ? -n.normalized : Vector3.up };
            }
            HitPoint[] hits = nearest.Values.OrderBy(h => h.distanceSqr).ToArray();
            foreach (HitPoint h in hits)
            {
                HealthComponent victim = h.hurtBox.healthComponent;
                float falloff = CalcFalloff(Mathf.Sqrt(h.distanceSqr));
                Vector3 dir = h.hurtBox.transform.position - position;
                dir = dir.sqrMagnitude > 1e-8f ? dir.normalized : Vector3.up;
                var info = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    position = h.hurtBox.transform.position,
                    force = dir * baseForce * falloff + bonusForce,
                    damage = baseDamage * falloff,
                    crit = crit,
                    procCoefficient = procCoefficient,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex,
                    procChainMask = procChainMask,
                };
                victim.TakeDamage(info);
                if (GlobalEventManager.instance != null)
                {
                    if (!info.rejected) GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
                    GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
                }
            }
            return new Result { hitCount = hits.Length, hitPoints = hits };
        }

        private bool Accepts(HealthComponent hc)
        {
            bool self = attacker != null && hc.gameObject == attacker;
            switch (attackerFiltering)
            {
                case AttackerFiltering.NeverHitSelf: if (self) return false; break;
                case AttackerFiltering.AlwaysHitSelf: if (self) return true; break;
                case AttackerFiltering.AlwaysHit: return true;
            }
            return FriendlyFireManager.ShouldSplashHitProceed(hc, teamIndex);
        }
    }

    // Colliders in a sphere turned into hurtbox candidates, then filtered; each step returns the search for chaining.
    public partial class SphereSearch
    {
        public struct Candidate
        {
            public Collider collider;
            public HurtBox hurtBox;
            public Vector3 position, difference;
            public float distanceSqr;
        }

        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;
        private List<Candidate> candidates = new List<Candidate>();

        public SphereSearch ClearCandidates() { candidates.Clear(); return this; }

        public SphereSearch RefreshCandidates()
        {
            candidates = Physics.OverlapSphere(origin, radius, mask, queryTriggerInteraction).Select(c =>
            {
                Vector3 p = c.ClosestPoint(origin);
                return new Candidate { collider = c, hurtBox = c.GetComponent<HurtBox>(), position = p, difference = p - origin,
                    distanceSqr = (p - origin).sqrMagnitude };
            }).ToList();
            return this;
        }

        // Keeps hurtboxes whose team is in the mask (candidates without a hurtbox go).
        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            candidates.RemoveAll(c => c.hurtBox == null || !teamMask.HasTeam(c.hurtBox.teamIndex));
            return this;
        }

        // Keeps the nearest hurtbox of each HealthComponent (candidates without one go).
        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            candidates = candidates.Where(c => c.hurtBox != null && c.hurtBox.healthComponent != null)
                .GroupBy(c => c.hurtBox.healthComponent)
                .Select(g => g.OrderBy(c => c.distanceSqr).First())
                .ToList();
            return this;
        }

        public SphereSearch OrderCandidatesByDistance()
        {
            candidates = candidates.OrderBy(c => c.distanceSqr).ToList();
            return this;
        }

        public HurtBox[] GetHurtBoxes() => candidates.Where(c => c.hurtBox != null).Select(c => c.hurtBox).ToArray();
        public void GetHurtBoxes(List<HurtBox> dest) => dest.AddRange(GetHurtBoxes());
        public Collider[] GetColliders() => candidates.Select(c => c.collider).ToArray();
    }

    public static partial class Util
    {
        // Posts the Wwise event on the object; returns the playing id (0 when nothing played).
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(soundString) || gameObject == null) return 0;
            return AkSoundEngine.PostEvent(soundString, gameObject);
        }

        // LookRotation that gives identity for a zero vector instead of a warning.
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            forward.sqrMagnitude > Mathf.Epsilon ? Quaternion.LookRotation(forward) : Quaternion.identity;
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 upwards) =>
            forward.sqrMagnitude > Mathf.Epsilon ? Quaternion.LookRotation(forward, upwards) : Quaternion.identity;

        // A percent roll with UnityEngine.Random; positive luck keeps the best of 1 + luck rolls, negative the worst.
        public static bool CheckRoll(float percentChance, float luck = 0f)
        {
            if (percentChance <= 0f) return false;
            if (percentChance >= 100f) return true;
            int rolls = 1 + Mathf.Abs(Mathf.RoundToInt(luck));
            float roll = Random.value * 100f;
            for (int i = 1; i < rolls; i++)
                roll = luck > 0f ? Mathf.Min(roll, Random.value * 100f) : Mathf.Max(roll, Random.value * 100f);
            return roll < percentChance;
        }

        public static Vector3 GetCorePosition(CharacterBody body) => body ? body.corePosition : Vector3.zero;
        public static Vector3 GetCorePosition(GameObject gameObject)
        {
            if (gameObject == null) return Vector3.zero;
            var body = gameObject.GetComponent<CharacterBody>();
            return body ? body.corePosition : gameObject.transform.position;
        }
    }
}
