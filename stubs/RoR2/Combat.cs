// Stand-in for RoR2's area hits and helpers: BlastAttack, SphereSearch, AttackerFiltering and Util.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum AttackerFiltering { Default, NeverHitSelf }

    public partial class BlastAttack
    {
        public enum FalloffModel { None, Linear }

        public struct Result { public int hitCount; }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius, baseDamage, baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public DamageTypeCombo damageType;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float procCoefficient = 1f;
        public AttackerFiltering attackerFiltering;

        // The hurtboxes on entityPrecise within the radius, the nearest one of each living entity, filtered by
        // attacker and team; each takes damage × falloff (Linear: 1 at the centre down to 0 at the edge; crit
        // doubling is the victim's HealthComponent's job).
        public Result Fire()
        {
            var nearest = new Dictionary<HealthComponent, (HurtBox hurtBox, float distanceSqr)>();
            foreach (Collider col in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox hb = col.GetComponent<HurtBox>();
                HealthComponent hc = hb ? hb.healthComponent : null;
                if (hc == null || !hc.alive) continue;
                if (attackerFiltering == AttackerFiltering.NeverHitSelf && attacker != null && hc.gameObject == attacker) continue;
                if (!FriendlyFireManager.ShouldSplashHitProceed(hc, teamIndex)) continue;
                float d2 = (col.ClosestPoint(position) - position).sqrMagnitude;
                if (nearest.TryGetValue(hc, out var known) && known.distanceSqr <= d2) continue;
                nearest[hc] = (hb, d2);
            }
            var hits = nearest.Values.OrderBy(h => h.distanceSqr).ToArray();
            foreach (var h in hits)
            {
                float falloff = falloffModel == FalloffModel.Linear && radius > 0f ? 1f - Mathf.Clamp01(Mathf.Sqrt(h.distanceSqr) / radius) : 1f;
                Vector3 at = h.hurtBox.transform.position;
                Vector3 dir = at - position;
                dir = dir.sqrMagnitude > 1e-8f ? dir.normalized : Vector3.up;
                h.hurtBox.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, position = at, force = dir * baseForce * falloff + bonusForce,
                    damage = baseDamage * falloff, crit = crit, procCoefficient = procCoefficient, damageType = damageType,
                });
            }
            return new Result { hitCount = hits.Length };
        }
    }

    // Colliders in a sphere turned into hurtbox candidates, then filtered; each step returns the search for chaining.
    public partial class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        private List<(HurtBox hurtBox, float distanceSqr)> candidates;

        public SphereSearch RefreshCandidates()
        {
            candidates = Physics.OverlapSphere(origin, radius, mask)
                .Select(c => (c.GetComponent<HurtBox>(), (c.ClosestPoint(origin) - origin).sqrMagnitude)).ToList();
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

        public HurtBox[] GetHurtBoxes() => candidates.Where(c => c.hurtBox != null).Select(c => c.hurtBox).ToArray();
    }

    public static partial class Util
    {
        // Posts the Wwise event on the object; returns the playing id (0 when nothing played).
        public static uint PlaySound(string soundString, GameObject gameObject) =>
            string.IsNullOrEmpty(soundString) || gameObject == null ? 0 : AkSoundEngine.PostEvent(soundString, gameObject);

        // LookRotation that gives identity for a zero vector instead of a warning.
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            forward.sqrMagnitude > Mathf.Epsilon ? Quaternion.LookRotation(forward) : Quaternion.identity;

        // A percent roll with UnityEngine.Random.
        public static bool CheckRoll(float percentChance) =>
            percentChance > 0f && (percentChance >= 100f || Random.value * 100f < percentChance);
    }
}
