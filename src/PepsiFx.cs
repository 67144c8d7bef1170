/*
 * Spawns the survivor's visual and sound effects and builds the procedural meshes they use. Init
 * caches game prefabs that serve either as fallbacks when a PepsiVfx bundle effect is missing or
 * as companions spawned beside it; Spawn drops null prefabs, so calls made before Init only show
 * the bundle parts. Tube and MeshObject build the ring meshes and renderer objects that PepsiBeam
 * and PepsiDewColumn place under a root object, and each of those components destroys its own
 * meshes in OnDestroy. PepsiAura rebuilds its look every frame from the meter or ultimate state.
 * FreezeEveryone is the one effect that changes gameplay state, and it acts only on the server.
 */
using System.Collections.Generic;
using RoR2;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace PepsimanSurvivor
{
    internal static class PepsiFx
    {
        /// <summary>
        /// Prefab handles stay null until Init, and also when a load fails; every use goes through
        /// Spawn's null check.
        /// </summary>
        static GameObject slam;
        static GameObject warp;
        static GameObject freeze;
        static GameObject nuke;
        static GameObject dewExplosion;
        /// <summary>
        /// Read-only access to the explosion prefab loaded in Init; it is null before Init runs.
        /// </summary>
        internal static GameObject DewExplosionEffect => dewExplosion;

        /// <summary>
        /// Shorthand for PepsiConfig.S, which multiplies the scales and offsets of several effects
        /// below.
        /// </summary>
        static float S => PepsiConfig.S;

        internal static void Init()
        {
            slam = PepsiAssets.Load<GameObject>(RoR2_Base_Loader.LoaderGroundSlam_prefab);
            warp = PepsiAssets.Load<GameObject>(RoR2_Base_Huntress.HuntressBlinkEffect_prefab);
            freeze = PepsiAssets.Load<GameObject>(RoR2_Base_Mage.MageIceExplosion_prefab);
            nuke = PepsiAssets.Load<GameObject>(RoR2_Base_RoboBallBoss.OmniExplosionVFXRoboBallBossDeath_prefab);
            dewExplosion = PepsiAssets.Load<GameObject>(RoR2_Base_Golem.ExplosionGolem_prefab);
            // Prints true or false for each prefab and each of the three flow materials, so a
            // missing asset shows up in the log.
            Log.Info($"fx: slam={slam != null} warp={warp != null} freeze={freeze != null} nuke={nuke != null} dew={dewExplosion != null} flow={PepsiAssets.FlowBeam != null}/{PepsiAssets.FlowDewColumn != null}/{PepsiAssets.FlowDewRibbon != null}");
        }

        /// <summary>
        /// Every effect gets identity rotation, and transmit is handed to EffectManager.SpawnEffect
        /// unchanged; FreezeEveryone, which runs on the server, is the only caller here that leaves
        /// it true.
        /// </summary>
        static void Spawn(GameObject prefab, Vector3 pos, float scale, bool transmit = true)
        {
            if (prefab == null) return;
            EffectManager.SpawnEffect(prefab, new EffectData { origin = pos, scale = scale, rotation = Quaternion.identity }, transmit);
        }

        /// <summary>
        /// The bundle effect faces forward and is scaled by radius / 6.5, so a radius of 13 gives
        /// it scale 2, while the fallback takes the radius itself as its scale.
        /// </summary>
        internal static void Slam(Vector3 pos, float radius, Vector3 forward)
        {
            // where the bundle effect isn't loaded, keep the vanilla impact so the hit is never invisible
            if (PepsiVfx.Spawn(PepsiVfx.Slam, pos, Util.QuaternionSafeLookRotation(forward), radius / 6.5f, 0f, null, 1f) == null)
                Spawn(slam, pos, radius, false);
        }

        internal static void Warp(Vector3 pos)
        {
            // Both effects always spawn: the prefab puff is lifted by S and sized 1.5 S, and the
            // bundle warp sits at the given position at 0.8 S.
            Spawn(warp, pos + Vector3.up * S, 1.5f * S, false);
            PepsiVfx.Spawn(PepsiVfx.Warp, pos, Quaternion.identity, 0.8f * S, 0f, null, 1f);
        }

        internal static void CounterFlash(Vector3 pos)
        {
            // Reuses the warp prefab at the exact position and at 2 S, larger than in Warp.
            Spawn(warp, pos, 2f * S, false);
        }

        internal static void Rising(CharacterBody b, Vector3 forward)
        {
            if (b == null) return;
            // Spawned at the feet, facing forward, with the body's transform handed to
            // PepsiVfx.Spawn.
            PepsiVfx.Spawn(PepsiVfx.Rising, b.footPosition, Util.QuaternionSafeLookRotation(forward), 0.8f * S, 0f, b.transform, 1f);
        }

        // the bundle's black hole and explosion when loaded,
        // robot-ball composite as the vanilla-only look
        internal static void NukeVisual(Vector3 pos)
        {
            // With the bundle, the black hole appears at once and the huge explosion is scheduled
            // 1.2 seconds later; without it, three prefab explosions at scale 25 are scattered
            // within 3 units of the centre.
            if (PepsiVfx.Has(PepsiVfx.BlackHole))
            {
                PepsiVfx.Spawn(PepsiVfx.BlackHole, pos, Quaternion.identity, 2f, 1.6f, null, 1f);
                PepsiVfx.SpawnLater(1.2f, PepsiVfx.HugeExplosion, pos, Quaternion.identity, 2.5f, 0f);
            }
            else
                for (int i = 0; i < 3; i++)
                    Spawn(nuke, pos + Random.insideUnitSphere * 3f, 25f, false);
            // a temporary emitter for the blast sound
            var o = new GameObject("PepsiNukeSound");
            o.transform.position = pos;
            PepsiSound.Play("goldenexplode", o);
            // The emitter is removed after 8 seconds instead of being left in the scene.
            Object.Destroy(o, 8f);
        }

        internal static void MeterFull(CharacterBody b)
        {
            // Both sounds play from the body's own object; b is used without a null check.
            PepsiSound.Play("supermeter", b.gameObject);
            PepsiSound.Play("demonlaugh", b.gameObject);
        }

        internal static void DewPillar(Vector3 pos)
        {
            // The mist is scaled by PepsiConfig.SA rather than S and is destroyed after 1.7
            // seconds, the same span as PepsiDewColumn's Life; the check covers Spawn returning
            // nothing.
            var mist = PepsiVfx.Spawn(PepsiVfx.DewPillar, pos, Quaternion.identity, 1.3f * PepsiConfig.SA, 1.2f, null, 0.25f);
            if (mist) Object.Destroy(mist, 1.7f);
            // The column is sized to 55% of the dew radius.
            PepsiDewColumn.Spawn(pos, PepsiDew.Radius * 0.55f);
        }

        internal static void FreezeEveryone(CharacterBody pepsi, float seconds)
        {
            // Runs only on the server; on clients and for a null body it does nothing.
            if (!NetworkServer.active || pepsi == null) return;
            // A body without a team component is treated as being on the player team.
            var myTeam = pepsi.teamComponent ? pepsi.teamComponent.teamIndex : TeamIndex.Player;
            int n = 0;
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                // Skips the caller itself and every player-controlled body, including those on
                // other teams.
                if (body == null || body == pepsi || body.isPlayerControlled) continue;
                // Bodies without a team component pass this check and can be hit.
                if (body.teamComponent && body.teamComponent.teamIndex == myTeam) continue;
                // Squared distances are compared, so the 300-unit range becomes 90000 and no
                // square root is taken.
                if ((body.corePosition - pepsi.corePosition).sqrMagnitude > 300f * 300f) continue;
                // Frozen state where the enemy allows it; the rest get a near-total slow
                // so the freeze doesn't silently skip them.
                var sos = body.GetComponent<SetStateOnHurt>();
                if (sos != null && sos.canBeFrozen)
                {
                    sos.SetFrozen(seconds);
                    // Only frozen bodies are counted, so the logged number leaves out the slowed
                    // ones.
                    n++;
                }
                else if (body.healthComponent)
                    body.AddTimedBuff(RoR2Content.Buffs.Slow80, seconds);
                // The ice burst appears on every body that passed the filters, even one that got
                // neither freeze nor slow, and grows with the body's radius.
                Spawn(freeze, body.corePosition, 1f + body.radius);
            }
            Log.Info($"Super Laser froze {n} enemies");
        }

        // Rings along the dist array, normals radial for a tube or up for a ribbon.
        internal static Mesh Tube(float[] dist, System.Func<float, float> radius, int segs, bool alongY, System.Func<float, float> alpha)
        {
            // Parallel lists that are filled together and hold one entry per vertex.
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var normals = new List<Vector3>();
            var colors = new List<Color>();
            var tris = new List<int>();
            for (int i = 0; i < dist.Length; i++)
            {
                float d = dist[i];
                float r = radius(d);
                float a = alpha(d);
                // Each ring has segs + 1 vertices because j runs to segs inclusive, so the last
                // vertex repeats the first position with its own UV.
                for (int j = 0; j <= segs; j++)
                {
                    // t runs from 0 to 2π, so j = 0 and j = segs land on the same point.
                    float t = (float)j / segs * Mathf.PI * 2f;
                    var dir = new Vector2(Mathf.Cos(t), Mathf.Sin(t));
                    verts.Add(alongY
                        ? new Vector3(dir.x * r, d, dir.y * r)
                        : new Vector3(dir.x * r, dir.y * r, d));
                    normals.Add(alongY ? new Vector3(dir.x, 0, dir.y) : new Vector3(dir.x, dir.y, 0));
                    // U goes from 0 to 2, wrapping the texture twice around the ring, and V is the
                    // raw distance, so the texture repeats once per unit of length.
                    uvs.Add(new Vector2((float)j / segs * 2f, d));
                    // The alpha function is stored in vertex colour alpha, leaving RGB white.
                    colors.Add(new Color(1, 1, 1, a));
                }
            }
            // For example, segs 28 gives ring 29, so ring i starts at vertex i × 29.
            int ring = segs + 1;
            // Quads join each ring to the next one; a dist array with a single entry produces no
            // triangles.
            for (int i = 0; i < dist.Length - 1; i++)
                for (int j = 0; j < segs; j++)
                {
                    // p0 and p1 are neighbours on ring i, and p2 and p3 are the same two points on
                    // ring i + 1.
                    int p0 = i * ring + j, p1 = p0 + 1, p2 = p0 + ring, p3 = p2 + 1;
                    tris.AddRange(new[] { p0, p2, p1, p1, p2, p3 });
                }
            var m = new Mesh { name = "PepsiTube" };
            m.SetVertices(verts);
            m.SetNormals(normals);
            m.SetUVs(0, uvs);
            m.SetColors(colors);
            m.SetTriangles(tris, 0);
            // Bounds are computed from the vertices; callers that scale the object at runtime
            // still rely on these unscaled bounds.
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Creates a bare renderer object that uses the mesh and material as shared assets rather
        /// than copies, keeps its local transform when parented, and never casts or receives
        /// shadows; the caller stays responsible for destroying the mesh.
        /// </summary>
        internal static GameObject MeshObject(string name, Transform parent, Mesh mesh, Material mat)
        {
            var o = new GameObject(name);
            if (parent) o.transform.SetParent(parent, false);
            var mf = o.AddComponent<MeshFilter>();
            mf.sharedMesh = mesh;
            var mr = o.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return o;
        }
    }

    // The laser beam: an outer and a core tube along the aim, widening towards the tip,
    // following the finger bone.
    internal sealed class PepsiBeam : MonoBehaviour
    {
        /// <summary>
        /// Finger bone used as the beam origin; it is null when the model or the bone isn't found.
        /// </summary>
        Transform finger;
        CharacterBody body;
        MeshRenderer outer, core;
        MaterialPropertyBlock block;
        /// <summary>
        /// stopAt is −1 until Stop is called, and LateUpdate reads that as still firing.
        /// </summary>
        float born, stopAt = -1f;
        /// <summary>
        /// Meshes built in Create that OnDestroy must free, since shared meshes aren't destroyed
        /// with their objects.
        /// </summary>
        readonly List<Mesh> meshes = new List<Mesh>();

        /// <summary>
        /// Falls back from the finger bone to the body's aim origin, and then to the beam's own
        /// position once both are gone.
        /// </summary>
        internal Vector3 Origin => finger != null ? finger.position : body != null ? body.aimOrigin : transform.position;

        /// <summary>
        /// Builds the beam root at Origin, facing dir, with local Z running along the beam;
        /// LateUpdate only moves the root and rescales it, so the beam keeps its first direction.
        /// </summary>
        internal static PepsiBeam Create(PepsiAnimator driver, CharacterBody body,
            Vector3 dir, float range)
        {
            var root = new GameObject("PepsiBeam");
            var self = root.AddComponent<PepsiBeam>();
            self.body = body;
            self.born = Time.time;
            self.finger = driver != null && driver.Model != null
                ? PepsiAssets.FindDeep(driver.Model, "index3.r") : null;
            root.transform.SetPositionAndRotation(self.Origin, Util.QuaternionSafeLookRotation(dir));
            float s = PepsiConfig.S;
            const int rings = 34;
            var dist = new float[rings];
            // With an exponent of 2.4, the rings bunch up near the hand: for range 100, ring 1
            // sits at about 0.02, ring 16 at about 17.6 and ring 33 at 100.
            for (int i = 0; i < rings; i++) dist[i] = range * Mathf.Pow((float)i / (rings - 1), 2.4f);
            // The outer radius starts at 0.2 S and widens by 0.12 per unit, capped at 6 S, which
            // is reached near d = 48 when S is 1; the alpha fades in over the first 0.5 S and
            // fades out over the last 15% of range, so d = 90 of 100 gets about 0.67.
            self.outer = PepsiFx.MeshObject("Outer", root.transform,
                PepsiFx.Tube(dist,
                    d => Mathf.Min(0.2f * s + d * 0.12f, 6f * s),
                    28, false, d => Mathf.Clamp01(d / (0.5f * s)) * Mathf.Clamp01((range - d) / (range * 0.15f))),
                PepsiAssets.FlowBeam).GetComponent<MeshRenderer>();
            // The core uses the same profile at half the radius, with fewer segments.
            self.core = PepsiFx.MeshObject("Core", root.transform,
                PepsiFx.Tube(dist,
                    d => Mathf.Min(0.2f * s + d * 0.12f, 6f * s) * 0.5f,
                    20, false, d => Mathf.Clamp01(d / (0.5f * s)) * Mathf.Clamp01((range - d) / (range * 0.15f))),
                PepsiAssets.FlowBeam).GetComponent<MeshRenderer>();
            self.block = new MaterialPropertyBlock();
            // The tubes are built for this beam alone, so OnDestroy frees their meshes.
            foreach (var f in root.GetComponentsInChildren<MeshFilter>()) self.meshes.Add(f.sharedMesh);
            return self;
        }

        internal void Stop()
        {
            // Only the first call records the time, so repeated calls don't restart the fade.
            if (stopAt < 0f) stopAt = Time.time;
        }

        // LateUpdate so the beam follows the finger bone after the animation pass
        void LateUpdate()
        {
            // When the body is gone, the beam stops itself and then fades out as usual.
            if (body == null && stopAt < 0f) Stop();
            transform.position = Origin;
            // grow in, shrink away after Stop, plus a high-frequency pulse so the beam
            // visibly flows rather than sitting there.
            float grow = Mathf.Clamp01((Time.time - born) / 0.12f);
            float fade = stopAt < 0f ? 1f : 1f - Mathf.Clamp01((Time.time - stopAt) / 0.25f);
            // The beam grows to full width in 0.12 seconds and shrinks to nothing 0.25 seconds
            // after Stop; the two sine terms vary the width by up to 11%.
            float s = grow * fade * (1f + 0.07f * Mathf.Sin(Time.time * 37f) + 0.04f * Mathf.Sin(Time.time * 61f));
            // Only X and Y are scaled, so the beam's length stays equal to the range.
            transform.localScale = new Vector3(s, s, 1f);
            if (stopAt >= 0f && fade <= 0f) Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Frees the tube meshes recorded in Create.
            foreach (var m in meshes) Destroy(m);
        }
    }

    // A vertical column with three twisting ribbons around it, spawned once per dew pillar
    // and sized to the pool's radius.
    internal sealed class PepsiDewColumn : MonoBehaviour
    {
        /// <summary>
        /// The column reaches 600 units up, and each pillar lasts 1.7 seconds.
        /// </summary>
        const float Height = 600f;
        const float Life = 1.7f;
        Transform column, ribbons;
        MeshRenderer[] ribbonRenderers;
        MeshRenderer columnRenderer;
        MaterialPropertyBlock block;
        float born, radius;
        readonly List<Mesh> meshes = new List<Mesh>();

        internal static void Spawn(Vector3 pos, float radius)
        {
            // Does nothing when the column material is missing, even if a ribbon material exists.
            if (PepsiAssets.FlowDewColumn == null) return;
            var o = new GameObject("PepsiDewColumn");
            o.transform.position = pos;
            var self = o.AddComponent<PepsiDewColumn>();
            self.born = Time.time;
            self.radius = radius;
            self.block = new MaterialPropertyBlock();
            // The column has a unit radius and a constant width, so it needs only sparse rings;
            // its alpha rises from 0 at the base to 1 at a height of 1.
            var dist = new[] { 0f, 1f, 4f, 20f, 100f, Height };
            self.column = PepsiFx.MeshObject("Column", o.transform,
                PepsiFx.Tube(dist, d => 1f, 32, true, d => d < 1f ? d : 1f),
                PepsiAssets.FlowDewColumn).transform;
            self.columnRenderer = self.column.GetComponent<MeshRenderer>();
            self.ribbons = new GameObject("Ribbons").transform;
            self.ribbons.SetParent(o.transform, false);
            // Three twisters offset by 120 deg.
            self.ribbonRenderers = new MeshRenderer[3];
            for (int i = 0; i < 3; i++)
            {
                // The ribbons fall back to the column material when no ribbon material is loaded.
                var ribbonMat = PepsiAssets.FlowDewRibbon ?? PepsiAssets.FlowDewColumn;
                self.ribbonRenderers[i] = PepsiFx.MeshObject("Ribbon" + i, self.ribbons,
                    Helix(i * 120f, 160f), ribbonMat).GetComponent<MeshRenderer>();
            }
            // The column and ribbons are built for this pillar alone, so OnDestroy frees their meshes.
            foreach (var f in o.GetComponentsInChildren<MeshFilter>()) self.meshes.Add(f.sharedMesh);
            // The object outlives Life by 0.1 seconds, so Update's fade reaches zero before
            // removal.
            Object.Destroy(o, Life + 0.1f);
        }

        static Mesh Helix(float phase, float height)
        {
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var normals = new List<Vector3>();
            var colors = new List<Color>();
            var tris = new List<int>();
            // 161 pairs of vertices form a strip 1.8 units tall (±0.9) that winds around a unit
            // circle.
            const int n = 160;
            for (int i = 0; i <= n; i++)
            {
                float y = height * i / n;
                // The strip turns 0.11 times per unit of height, about 39.6° per unit, so a height
                // of 160 gives about 17.6 turns.
                float a = (phase + y * 0.11f * 360f) * Mathf.Deg2Rad;
                var tan = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                // The radius wobbles by ±12% around 1.
                float r = 1f + 0.12f * Mathf.Sin(y * 0.7f + phase);
                // The strip fades in over its first 2 units and out over its top 40%; at height
                // 160, y = 128 gets 0.5.
                float fade = Mathf.Clamp01(y / 2f) * Mathf.Clamp01((height - y) / (height * 0.4f));
                verts.Add(tan * r + Vector3.up * (y - 0.9f));
                verts.Add(tan * r + Vector3.up * (y + 0.9f));
                normals.Add(tan); normals.Add(tan);
                uvs.Add(new Vector2(0, y)); uvs.Add(new Vector2(1, y));
                colors.Add(new Color(1, 1, 1, fade)); colors.Add(new Color(1, 1, 1, fade));
                if (i < n)
                {
                    int b = i * 2;
                    // Two triangles join pair i to pair i + 1; the last pair starts no quad.
                    tris.AddRange(new[] { b, b + 2, b + 1, b + 1, b + 2, b + 3 });
                }
            }
            var m = new Mesh { name = "PepsiHelix" };
            m.SetVertices(verts); m.SetNormals(normals); m.SetUVs(0, uvs); m.SetColors(colors);
            m.SetTriangles(tris, 0); m.RecalculateBounds();
            return m;
        }

        void Update()
        {
            // t is the time since spawn in seconds, and u is the same time as a fraction of Life.
            float t = Time.time - born, u = t / Life;
            // radius swells on spawn, then the column narrows past 30% and fades out after 75%
            float w = radius * (t < 0.08f ? t / 0.08f : Mathf.Lerp(1f, 0.15f, Mathf.Clamp01((u - 0.3f) / 0.5f)));
            column.localScale = new Vector3(w, 1f, w);
            block.SetFloat("_Alpha", 0.9f * (1f - Mathf.Clamp01((u - 0.75f) / 0.25f)));
            // The shared block is applied to the column before _Alpha is overwritten for the
            // ribbons, so this order has to stay.
            columnRenderer.SetPropertyBlock(block);
            // The ribbons fade in between u = 0.15 and 0.3 and fade out from u = 0.7 to the end.
            float rA = Mathf.Clamp01((u - 0.15f) / 0.15f) * (1f - Mathf.Clamp01((u - 0.7f) / 0.3f));
            // The ribbons widen from 1.05 to 1.3 times the radius over the pillar's life, spin at
            // 220° per second and rise 6 units per second.
            ribbons.localScale = new Vector3(radius * (1.05f + 0.25f * u), 1f, radius * (1.05f + 0.25f * u));
            ribbons.localRotation = Quaternion.Euler(0, t * 220f, 0);
            ribbons.localPosition = Vector3.up * (t * 6f);
            block.SetFloat("_Alpha", 0.95f * rA);
            foreach (var r in ribbonRenderers) r.SetPropertyBlock(block);
        }

        void OnDestroy()
        {
            foreach (var m in meshes) Destroy(m);
        }
    }

    // The aura under Pepsiman: two layers of the same dome hull, blue while the meter
    // fills and gold during the ultimate.
    internal sealed class PepsiAura : MonoBehaviour
    {
        /// <summary>
        /// One hull mesh is built on first use and shared by every aura.
        /// </summary>
        static Mesh hull;
        CharacterBody body;
        Transform root;
        MeshRenderer inner, outer;
        MaterialPropertyBlock block;
        /// <summary>
        /// Displayed strength from 0 to 1, which eases toward the target instead of jumping.
        /// </summary>
        float shown;

        void Start()
        {
            body = GetComponent<CharacterBody>();
            block = new MaterialPropertyBlock();
        }

        // A dome standing on y=0, unit height.
        static Mesh Hull()
        {
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            const int rings = 28, divs = 36;
            for (int i = 0; i <= rings; i++)
            {
                float f = i / (float)rings;
                // The radius is 0 at both f = 0 and f = 1 and reaches 1 where f^0.62 = 0.5, about
                // a third of the way up.
                float rad = Mathf.Pow(Mathf.Sin(Mathf.PI * Mathf.Pow(f, 0.62f)), 0.85f);
                for (int j = 0; j <= divs; j++)
                {
                    float th = j / (float)divs * Mathf.PI * 2f;
                    verts.Add(new Vector3(Mathf.Cos(th) * rad, f, Mathf.Sin(th) * rad));
                    uvs.Add(new Vector2(j / (float)divs, f));
                }
            }
            // Each row has divs + 1 vertices, so the seam has its own UV at u = 1.
            int row = divs + 1;
            for (int i = 0; i < rings; i++)
                for (int j = 0; j < divs; j++)
                {
                    int p0 = i * row + j;
                    tris.AddRange(new[] { p0, p0 + row, p0 + 1, p0 + 1, p0 + row, p0 + row + 1 });
                }
            var m = new Mesh { name = "PepsiAuraHull" };
            m.SetVertices(verts);
            m.SetUVs(0, uvs);
            m.SetTriangles(tris, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            // Widened bounds so the hull isn't frustum-culled once it's scaled up.
            m.bounds = new Bounds(new Vector3(0, 0.5f, 0), new Vector3(3f, 2f, 3f));
            return m;
        }

        MeshRenderer Layer(string name, float width, float height)
        {
            // Each layer is a child of root that uses the shared hull and the Aura material.
            var o = PepsiFx.MeshObject(name, root, hull, PepsiAssets.Aura);
            o.transform.localScale = new Vector3(width, height, width);
            // Each layer sits 0.15 units below the root in its local space.
            o.transform.localPosition = Vector3.down * 0.15f;
            return o.GetComponent<MeshRenderer>();
        }

        void Update()
        {
            // Only bodies that PepsiBody identifies get an aura, and only while the Aura material
            // is loaded.
            if (body == null || !PepsiBody.IsPepsiman(body) || PepsiAssets.Aura == null) return;
            bool alive = body.healthComponent && body.healthComponent.alive;
            // During the ultimate the target is full; otherwise the meter out of 100 is used only
            // where this instance has authority, so for other instances the aura shows only during
            // the ultimate.
            float target = PepsiBody.IsUltimate(body) ? 1f
                : body.hasEffectiveAuthority ? (PepsiMeter.Of(body)?.meter ?? 0f) / 100f : 0f;
            if (!alive) target = 0f;
            // At 1.5 per second, a fade from 0 to 1 takes about 0.67 seconds.
            shown = Mathf.MoveTowards(shown, target, Time.deltaTime * 1.5f);
            // Below 0.1 the aura is hidden rather than drawn faintly.
            bool on = shown > 0.1f;
            if (on && root == null)
            {
                // The root is built the first time the aura turns on, and it is not parented to
                // the body.
                if (hull == null) hull = Hull();
                root = new GameObject("PepsiAura").transform;
                float s = 1.84f * PepsiConfig.S;
                inner = Layer("Inner", 0.36f * s, 1.12f * s);
                outer = Layer("Outer", 0.46f * s, 1.3f * s);
            }
            if (root == null) return;
            root.gameObject.SetActive(on);
            if (!on) return;
            // Stand the dome on the feet
            root.position = body.footPosition;
            root.localScale = Vector3.one * (0.8f + 0.2f * shown);
            // The pulse ranges from 0.8 to 1.0.
            float pulse = 0.9f + 0.1f * Mathf.Sin(Time.time * 23f) * Mathf.Sin(Time.time * 7f);
            // gold during the ultimate, blue while the meter fills
            bool gold = PepsiBody.IsUltimate(body);
            block.SetColor("_Color", gold ? new Color(1f, 0.62f, 0.04f) : new Color(0.05f, 0.4f, 1.0f));
            block.SetColor("_CoreColor", gold ? new Color(1f, 0.92f, 0.45f) : new Color(0.7f, 0.9f, 1f));
            block.SetFloat("_Intensity", (0.2f + 0.6f * shown) * pulse * (gold ? 1f : 1.35f));
            block.SetFloat("_Spike", 0.12f + 0.3f * shown);
            block.SetFloat("_Speed", 1.6f + 1.4f * shown);
            // The inner layer takes the block first; the outer layer keeps the colours and _Speed
            // and gets its own _Intensity and _Spike.
            inner.SetPropertyBlock(block);
            block.SetFloat("_Intensity", (0.08f + 0.35f * shown) * pulse * (gold ? 1f : 1.35f));
            block.SetFloat("_Spike", 0.2f + 0.4f * shown);
            outer.SetPropertyBlock(block);
        }

        void OnDestroy()
        {
            // The root isn't a child of the body, so it has to be destroyed here.
            if (root) Destroy(root.gameObject);
        }
    }
}
