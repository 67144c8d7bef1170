/*
 * Drives one scripted solo run to check the mod by eye and saves a numbered screenshot at each
 * step. The static Start makes a persistent object holding the output folder, and Unity then runs
 * the instance Start as a coroutine. That coroutine hosts from the title screen, picks the
 * Pepsiman body, launches, and forces each skill state, effect, aura level and several skins in a
 * fixed order. Each step waits in real time before calling Shot, which names and saves the
 * capture.
 */
using System.Collections;
using System.IO;
using EntityStates;
using R2API;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace PepsimanSurvivor
{
    /// <summary>walks the mod in a run and drops screenshots into the given folder</summary>
    internal sealed class PepsiAutoTest : MonoBehaviour
    {
        string dir;
        int shot;

        /// <summary>
        /// Entry point: the folder is assigned right after AddComponent, which is before Unity
        /// calls the instance Start on a later frame, so dir is already set when Shot first runs.
        /// </summary>
        internal static void Start(string dir)
        {
            var go = new GameObject("PepsiAutoTest");
            // The object has to survive the scene loads from title to lobby to stage, or the
            // coroutine would stop halfway.
            DontDestroyOnLoad(go);
            go.AddComponent<PepsiAutoTest>().dir = dir;
        }

        /// <summary>
        /// Every pause uses real time, so it does not depend on the game's time scale.
        /// </summary>
        IEnumerator Start()
        {
            Log.Info("[autotest] waiting for the title screen");
            float t0 = Time.realtimeSinceStartup;
            while (Console.instance == null || RoR2.UI.MainMenu.MainMenuController.instance == null)
                yield return new WaitForSecondsRealtime(1.0f);
            yield return new WaitForSecondsRealtime(6.0f);
            Log.Info($"[autotest] title screen after {Time.realtimeSinceStartup - t0:F0} s, hosting");
            // Submits the console command to host, then polls until the pre-game controller and at
            // least one local network user exist, because the body preference needs that user.
            Console.instance.SubmitCmd(null, "host 0");
            while (PreGameController.instance == null || NetworkUser.readOnlyLocalPlayersList.Count == 0)
                yield return new WaitForSecondsRealtime(0.5f);
            yield return new WaitForSecondsRealtime(2.0f);
            var bodyIndex = BodyCatalog.FindBodyIndex(PepsiBody.BodyPrefab);
            NetworkUser.readOnlyLocalPlayersList[0].CallCmdSetBodyPreference(bodyIndex);
            Log.Info("[autotest] lobby, body preference set: " + bodyIndex);
            yield return new WaitForSecondsRealtime(4.0f);
            Shot("lobby");

            // After launch, the loop polls every half second until the first local user has a
            // body; the ?. keeps a missing user from throwing while the run is loading.
            PreGameController.instance.StartLaunch();
            CharacterBody pepsi = null;
            while (pepsi == null)
            {
                var lu = LocalUserManager.GetFirstLocalUser();
                pepsi = lu?.cachedBody;
                yield return new WaitForSecondsRealtime(0.5f);
            }
            Log.Info($"[autotest] in run: {pepsi.name} skin {pepsi.skinIndex}");
            yield return new WaitForSecondsRealtime(4.0f);

            // get him out of the pod and let the mesh stand still
            if (pepsi.currentVehicle != null)
            {
                pepsi.currentVehicle.EjectPassenger(pepsi.gameObject);
                Log.Info("[autotest] ejected from the pod");
            }
            yield return new WaitForSecondsRealtime(6.0f);
            // God mode keeps the forced states and the staged hit below from ending the run before
            // the last screenshot.
            if (pepsi.healthComponent)
                pepsi.healthComponent.godMode = true;
            Shot("idle");

            // hold one attack and press it again as it ends, so the chain has to follow
            var weapon = EntityStateMachine.FindByCustomName(pepsi.gameObject, "Weapon");
            // The deadline uses game time, while the waits inside the loop use real time.
            float until = Time.time + 4.0f;
            int shotsDone = 0;
            while (Time.time < until)
            {
                pepsi.skillLocator.primary.ExecuteIfReady();
                // until - 4 is the loop's start time, so shot n fires once 0.7·n seconds have
                // passed: combo1 at about 0.7 s, then 1.4, 2.1 and 2.8 s, and no more after four.
                if (Time.time > until - 4.0f + 0.7f * (shotsDone + 1) && shotsDone < 4)
                    Shot("combo" + (++shotsDone));
                yield return new WaitForSecondsRealtime(0.05f);
            }
            yield return new WaitForSecondsRealtime(1.0f);

            Log.Info("[autotest] dew via skill");
            pepsi.skillLocator.special.ExecuteIfReady();
            yield return new WaitForSecondsRealtime(0.15f);
            Shot("dew_skill");
            yield return new WaitForSecondsRealtime(2.5f);

            // every state in a loop
            (string name, System.Func<EntityState> make, float into)[] states =
            {
                ("vending", () => new VendingSlam(), 0.75f),
                ("puddle", () => new PepsiPuddleThrow(), 0.45f),
                ("cutter", () => new GenocideCutter(), 0.30f),
                ("express", () => new PepsiExpress(), 0.35f),
                ("dew", () => new MountainDew(), 0.30f),
                ("break", () => new PepsiBreak(), 0.40f),
                ("laser", () => new SuperLaser(), 1.20f),
            };
            foreach (var (name, make, into) in states)
            {
                Log.Info($"[autotest] state {name} t={Time.time:F2}");
                // Death is the highest interrupt priority, so each forced state replaces whatever
                // the weapon machine is running; into is how far into that state the screenshot is
                // taken.
                weapon.SetInterruptState(make(), InterruptPriority.Death);
                yield return new WaitForSecondsRealtime(into);
                Shot(name);
                // Only the dew state gets a second capture, 1.2 s later.
                if (name == "dew")
                {
                    yield return new WaitForSecondsRealtime(1.2f);
                    Shot("dewpillar");
                }
                yield return new WaitForSecondsRealtime(2.5f);
            }

            // the throw from the air: launch him and let it happen where he is
            pepsi.characterMotor.Motor.ForceUnground();
            // Ungrounding first lets the upward velocity take effect, and the throw starts 0.45 s
            // into the rise, so it begins in mid-air.
            pepsi.characterMotor.velocity = Vector3.up * 25f;
            yield return new WaitForSecondsRealtime(0.45f);
            weapon.SetInterruptState(new PepsiPuddleThrow(), InterruptPriority.Death);
            yield return new WaitForSecondsRealtime(1.2f);
            Shot("puddle_air");
            yield return new WaitForSecondsRealtime(1.5f);
            Log.Info($"[autotest] after sky puddle: grounded={pepsi.characterMotor.isGrounded} y={pepsi.footPosition.y:F1}");
            yield return new WaitForSecondsRealtime(1.5f);

            // counter path: break him, then let a monster hit him
            weapon.SetInterruptState(new PepsiBreak(), InterruptPriority.Death);
            yield return new WaitForSecondsRealtime(0.3f);
            CharacterBody foe = null;
            // Takes the first living monster-team body in the instance list; with none, the
            // counter step is only logged.
            foreach (var b in CharacterBody.readOnlyInstancesList)
                if (b != null && b.teamComponent && b.teamComponent.teamIndex == TeamIndex.Monster && b.healthComponent.alive) { foe = b; break; }
            if (foe != null)
            {
                // The hit comes from that monster as attacker, so the break state sees a real foe;
                // a proc coefficient of 0 keeps items from reacting to it.
                pepsi.healthComponent.TakeDamage(new DamageInfo { attacker = foe.gameObject, damage = 10f, position = pepsi.corePosition, procCoefficient = 0f });
                yield return new WaitForSecondsRealtime(0.4f);
                Shot("obliterate");
            }
            else Log.Info("[autotest] no monster for the counter test");
            yield return new WaitForSecondsRealtime(3.0f);

            // the dew detonation on its own, out ahead where the pillar is not
            var det = PepsiDew.Projectile ? PepsiDew.Projectile.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>()?.impactEffect : null;
            if (det != null)
            {
                var forward = pepsi.inputBank ? pepsi.inputBank.aimDirection : pepsi.transform.forward;
                // Flattening keeps the effect point level with his feet; an aim straight up or
                // down leaves a zero vector, so the effect lands at his feet.
                forward.y = 0; forward.Normalize();
                EffectManager.SpawnEffect(det, new EffectData { origin = pepsi.footPosition + forward * 8f, scale = 1f }, transmit: true);
                yield return new WaitForSecondsRealtime(0.5f);
                Shot("dewimpact");
                yield return new WaitForSecondsRealtime(2.0f);
            }

            // aura at half and full
            var meter = PepsiMeter.Of(pepsi);
            if (meter != null)
            {
                // Resetting the meter to 0 first makes the 55 and 100 captures each follow a
                // change in the meter.
                meter.meter = 0f; yield return new WaitForSecondsRealtime(0.2f);
                meter.meter = 55f; yield return new WaitForSecondsRealtime(1.2f);
                Shot("aura_half");
                meter.meter = 100f; yield return new WaitForSecondsRealtime(1.2f);
                Shot("aura_full");
            }
            yield return new WaitForSecondsRealtime(2.0f);

            // nuke
            PepsiFx.NukeVisual(pepsi.corePosition + pepsi.transform.forward * 10f);
            yield return new WaitForSecondsRealtime(0.7f);
            Shot("nuke_blackhole");
            yield return new WaitForSecondsRealtime(1.3f);
            Shot("nuke_explosion");
            yield return new WaitForSecondsRealtime(4.0f);

            // through some of the skins
            var msc = pepsi.modelLocator.modelTransform.GetComponent<ModelSkinController>();
            foreach (int s in new[] { 1, 6, 11, 14 }) // coke, fanta, pepsi max, golden experience
            {
                msc.ApplySkin(s);
                yield return new WaitForSecondsRealtime(1.0f);
                Shot("skin" + s);
            }
            Log.Info("[autotest] done");
        }

        void Shot(string name)
        {
            // The counter is post-incremented, so the first capture is autotest_00_lobby.png and
            // the two-digit prefix keeps the files in run order.
            var p = Path.Combine(dir, $"autotest_{shot++:00}_{name}.png");
            ScreenCapture.CaptureScreenshot(p);
            Log.Info("[autotest] screenshot " + p);
        }
    }
}
