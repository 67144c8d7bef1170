/*
 * Spawns a networked puddle that lives ten seconds, pulses damage at enemies on it and offers a
 * walkable slab. Build makes the prefab and shared material once. Spawn, on the server, places an
 * instance, sets owner, team and damage, and spawns it to clients. Start then runs on every
 * instance and builds the blob's meshes from a generator seeded by the network id, so all peers
 * draw the same shape. FixedUpdate grows and shrinks the puddle everywhere, and on the server
 * alone it pulses damage and destroys the object at the end of its life.
 */
using System;
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PepsimanSurvivor
{
    // The F.I.Z.: a puddle of Pepsi that damages enemies standing in it. A flat
    // dark-amber blob with a few satellite drops, and a collider to stand on.
    internal sealed class PepsiPuddle : NetworkBehaviour
    {
        /// <summary>
        /// Cloned from a template carrying a NetworkIdentity and registered in Content.Networked so
        /// clients can spawn it.
        /// </summary>
        internal static GameObject Prefab;
        /// <summary>
        /// Shared by every puddle and drop, and never destroyed with them.
        /// </summary>
        private static Material material;

        private const float Life = 10f;
        /// <summary>
        /// The slab is 0.06 thick and centred on the origin: top at +0.03, bottom at -0.03.
        /// </summary>
        private const float Thickness = 0.06f;

        /// <summary>
        /// 3.2 times PepsiConfig.SA; sets the blob size, the drop ring and the damage sphere.
        /// </summary>
        private static float Radius { get { return 3.2f * PepsiConfig.SA; } }

        // --- Model ----------------------------------------------------------------

        internal static void Build()
        {
            GameObject templ = new GameObject("PepsiPuddle");
            templ.AddComponent<NetworkIdentity>();
            templ.AddComponent<PepsiPuddle>();
            Prefab = templ.InstantiateClone("PepsiPuddle", true);
            // Only the clone is kept; the live template is removed from the scene.
            Destroy(templ);

            material = new Material(PepsiAssets.HG);
            material.SetColor("_Color", new Color(0.46f, 0.22f, 0.08f, 1f));
            material.SetFloat("_Smoothness", 0.95f);
            material.SetFloat("_SpecularStrength", 1f);
            material.SetFloat("_SpecularExponent", 20f);
            Content.Networked.Add(Prefab);
        }

        internal static void Spawn(GameObject owner, Vector3 pos, float damageStat, TeamIndex team)
        {
            // Clients cannot spawn networked objects, so calls off the server do nothing.
            if (!NetworkServer.active) return;
            GameObject o = Instantiate(Prefab, pos, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
            PepsiPuddle p = o.GetComponent<PepsiPuddle>();
            // owner and team are plain fields and so exist only on the server, where damage is
            // dealt; damage itself is a SyncVar.
            p.owner = owner;
            p.team = team;
            p.damage = damageStat * PepsiConfig.Dmg(1f, 4f);
            NetworkServer.Spawn(o);
        }

        private void Start()
        {
            // Sine harmonics over a unit circle: an irregular blob, seeded per puddle
            // so every client agrees on the shape.
            NetworkIdentity id = GetComponent<NetworkIdentity>();
            // netId is the same on every peer, so each peer builds the same shape; a puddle
            // without a NetworkIdentity uses seed 1.
            System.Random rng = new System.Random(id != null ? (int)id.netId.Value * 7919 + 17 : 1);
            visual = new GameObject("Puddle").transform;
            visual.SetParent(transform, false);

            // The main outline uses the first 10 draws and the drops draw after it, so every peer
            // must make the calls in this exact order.
            Vector3[] outline = Outline(rng, Radius, 56);
            visual.gameObject.AddComponent<MeshFilter>().sharedMesh = Fan(outline, Thickness * 0.5f);
            visual.gameObject.AddComponent<MeshRenderer>().sharedMaterial = material;

            // a few satellite drops
            int drops = rng.Next(4, 8);
            for (int i = 0; i < drops; i++)
            {
                float a = (float)rng.NextDouble() * Mathf.PI * 2f;
                // Drops sit 1.1 to 1.45 radii from the centre, outside the main blob; with Radius
                // 3.2 that is 3.52 to 4.64.
                float r = Radius * (1.1f + 0.35f * (float)rng.NextDouble());
                GameObject d = new GameObject("Drop");
                d.transform.SetParent(visual, false);
                d.transform.localPosition = new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
                // The drop's radius draw is evaluated before Outline takes its own 10 draws, and
                // gives drop radii of 0.07 to 0.15 of Radius.
                d.AddComponent<MeshFilter>().sharedMesh = Fan(Outline(rng, Radius * (0.07f + 0.08f * (float)rng.NextDouble()), 16),
                    Thickness * 0.5f);
                d.AddComponent<MeshRenderer>().sharedMaterial = material;
            }

            // the collider, on the world layer
            GameObject col = new GameObject("Platform") { layer = LayerIndex.world.intVal };
            col.transform.SetParent(transform, false);
            col.AddComponent<MeshCollider>().sharedMesh = Prism(outline, Thickness * 0.5f, -Thickness * 0.5f);
            // The meshes are built for this puddle alone, so OnDestroy frees them.
            foreach (MeshFilter f in visual.GetComponentsInChildren<MeshFilter>()) meshes.Add(f.sharedMesh);
            meshes.Add(col.GetComponent<MeshCollider>().sharedMesh);

            // Starts nearly flat in width so the first frame does not show the puddle at full size
            // before FixedUpdate scales it.
            transform.localScale = new Vector3(0.01f, 1f, 0.01f);
        }

        private static Vector3[] Outline(System.Random rng, float radius, int n)
        {
            float[] amp = new float[7], phase = new float[7];
            for (int h = 2; h <= 6; h++)
            {
                // Harmonics 2 to 6 only, with amplitude 0.16/h times 0.5 to 1.5, so h = 2 gets
                // 0.04 to 0.12. The largest total is 0.24 × (1/2 + … + 1/6), about 0.35. The
                // factor f therefore stays above 0.65, and the outline never crosses the centre.
                amp[h] = 0.16f / h * (0.5f + (float)rng.NextDouble());
                phase[h] = (float)rng.NextDouble() * Mathf.PI * 2f;
            }
            Vector3[] pts = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                // t walks the circle in n equal steps; the last point stops one step short of the
                // first, and the meshes close that gap.
                float t = i / (float)n * Mathf.PI * 2f;
                float f = 1f;
                for (int h = 2; h <= 6; h++) f += amp[h] * Mathf.Sin(h * t + phase[h]);
                pts[i] = new Vector3(Mathf.Cos(t), 0f, Mathf.Sin(t)) * radius * f;
            }
            return pts;
        }

        // A flat fan at local y: the puddle's top.
        private static Mesh Fan(Vector3[] outline, float y)
        {
            // Vertex 0 is the centre and vertices 1 to n are the rim.
            List<Vector3> verts = new List<Vector3> { Vector3.up * y };
            List<int> tris = new List<int>();
            List<Vector3> normals = new List<Vector3> { Vector3.up };
            foreach (Vector3 p in outline)
            {
                verts.Add(p + Vector3.up * y);
                normals.Add(Vector3.up);
            }
            for (int i = 0; i < outline.Length; i++)
            {
                // The modulo joins the last rim vertex back to the first, so n rim points give n
                // triangles.
                tris.Add(0); tris.Add(1 + (i + 1) % outline.Length); tris.Add(1 + i);
            }
            Mesh m = new Mesh();
            m.name = "PuddleTop";
            m.SetVertices(verts);
            m.SetNormals(normals);
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        // The filled slab for the collider: caps plus a wall around the whole rim.
        private static Mesh Prism(Vector3[] outline, float top, float bottom)
        {
            int n = outline.Length;
            // Layout: 0 is the top centre, 1 the bottom centre, 2 to n+1 the top rim, and n+2 to
            // 2n+1 the bottom rim.
            List<Vector3> v = new List<Vector3> { Vector3.up * top, Vector3.up * bottom };
            List<int> t = new List<int>();
            foreach (Vector3 p in outline) v.Add(p + Vector3.up * top);
            foreach (Vector3 p in outline) v.Add(p + Vector3.up * bottom);
            for (int i = 0; i < n; i++)
            {
                int at = 2 + i, b2 = 2 + (i + 1) % n, bt = 2 + n + i, bb = 2 + n + (i + 1) % n;
                t.Add(0); t.Add(b2); t.Add(at);
                // The bottom cap lists its corners in the reverse order of the top, so it faces
                // the other way.
                t.Add(1); t.Add(bt); t.Add(bb);
                // Two triangles per rim segment form the wall quad between top and bottom.
                t.Add(at); t.Add(b2); t.Add(bt); t.Add(bt); t.Add(b2); t.Add(bb);
            }
            Mesh m = new Mesh();
            m.name = "PuddlePlatform";
            m.SetVertices(v);
            m.SetTriangles(t, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        private void OnDestroy()
        {
            // Frees the meshes this puddle made; the shared material stays.
            foreach (Mesh m in meshes) Destroy(m);
        }

        // --- Damage ---------------------------------------------------------------
        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            // Fades in over 0.25 s and out over the last 0.5 s; at age 9.75 the factor is 0.25/0.5
            // = 0.5.
            float s = Mathf.Clamp01(age / 0.25f) * Mathf.Clamp01((Life - age) / 0.5f);
            // The 0.01 floor keeps the scale from reaching zero, and y stays 1 so the slab keeps
            // its thickness.
            transform.localScale = new Vector3(Mathf.Max(0.01f, s), 1f, Mathf.Max(0.01f, s));
            // Scaling runs on every peer; the rest is server-only.
            if (!NetworkServer.active) return;
            if (age >= Life) { NetworkServer.Destroy(gameObject); return; }
            if (age < nextPulse) return;
            // Pulses every 0.35 s, rounded to fixed ticks, with the first on the first tick: about
            // 29 pulses in a 10 s life.
            nextPulse = age + 0.35f;

            HashSet<HealthComponent> hit = new HashSet<HealthComponent>();
            foreach (Collider col in Physics.OverlapSphere(transform.position, Radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox hb = col.GetComponent<HurtBox>();
                if (hb == null || hb.healthComponent == null || !hb.healthComponent.alive) continue;
                // One hit per victim per pulse, despite several hurtboxes.
                if (!hit.Add(hb.healthComponent)) continue;
                CharacterBody cb = hb.healthComponent.body;
                if (cb == null) continue;
                // Bodies without a TeamComponent are not filtered out.
                if (cb.teamComponent && cb.teamComponent.teamIndex == team) continue;
                if (cb.footPosition.y > transform.position.y + 1.5f) continue;   // standing in it
                // Upward knock of 4000, or 2000 for champions, times mass/100 with a floor of 1,
                // so a 300-mass body takes 12000. Hits never crit and have a proc of 0.5.
                DamageInfo info = new DamageInfo
                {
                    attacker = owner,
                    inflictor = gameObject,
                    position = cb.corePosition,
                    damage = damage,
                    procCoefficient = 0.5f,
                    force = Vector3.up * (cb.isChampion ? 2000f : 4000f) * Mathf.Max(1f, cb.rigidbody ? cb.rigidbody.mass / 100f : 1f),
                    damageType = DamageTypeCombo.GenericSecondary,
                    crit = false
                };
                hb.healthComponent.TakeDamage(info);
                GlobalEventManager.instance.OnHitEnemy(info, cb.gameObject);
                // Calls OnHit(1) once per victim per pulse.
                if (owner) PepsiMeter.Of(owner.GetComponent<CharacterBody>())?.OnHit(1);   // the F.I.Z. fills the meter
            }
        }

        // --- Fields ---------------------------------------------------------------
        [SyncVar] internal float damage;
        private GameObject owner;
        private TeamIndex team;
        /// <summary>
        /// age advances on every peer from its own ticks; nextPulse starts at 0, so the first
        /// server tick pulses.
        /// </summary>
        private float age, nextPulse;
        private Transform visual;
        /// <summary>
        /// Meshes built in Start and destroyed in OnDestroy.
        /// </summary>
        private readonly List<Mesh> meshes = new List<Mesh>();
    }
}
