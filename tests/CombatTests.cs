/*
 * Drives the host through Game.Play with lobby lines and run lines, places monsters with `spawn`,
 * then reads the `status` blocks through Body and the Play_Pepsi_ sounds through Game.Played to
 * check each skill's damage, movement, states and sounds, the super meter and the ultimate skin.
 * Expected health is a monster's full health minus whole hits scaled by Armored. A status index n
 * counts the run's `status` lines from 0.
 */
using System.Linq;
using Xunit;

namespace PepsimanSurvivor.Tests
{
    // Jobs 5 to 14: the skills, the meter, the laser and the ultimate skins, through the console with monsters placed
    // by `spawn`. His damage stat is 13; golems and titans have 20 armor (damage x 100/120).
    public class CombatTests
    {
        /// <summary>
        /// Damage stat times the coefficient, then times 100/120 for 20 armor; a 10.4x punch gives
        /// 13 x 10.4 = 135.2, and 135.2 x 100/120 = 112.67.
        /// </summary>
        static float Armored(float coefficient) => 13f * coefficient * 100f / 120f;
        // The last spawned monster of that name in the n-th status.
        static Body Monster(string o, int status, string name) => Body.Find(o, status, name).Last();

        [Fact]
        public void ComboStepsThroughEightHitsAndStartsOver()
        {
            using var game = new Game();
            // The status comes 0.2 s into the hold, when only the first punch has landed; the 4.5
            // s that follow run the whole chain and start it again.
            string o = game.Play(new string[0], "spawn Titan 0 0 4", "hold skill1", "wait 0.2", "status", "wait 4.5", "release");
            // One punch (10.4x) on the titan 4 m ahead.
            Assert.Equal(2100f - Armored(10.4f), Monster(o, 0, "Stone Titan").Health, 2);
            // Only punch sounds and kickhit after the hold line are kept, so no other event played
            // between them shifts the order checked.
            string[] hits = Game.Played(o, "hold skill1").Where(s => s.StartsWith("punch") || s == "kickhit").ToArray();
            // Held, each step is cut when the next may start (70 % in): the two-hit flurries of steps 3 and 5 land once.
            Assert.Equal(new[] { "punchlight", "punchlight", "punchlight", "punchmedium", "punchheavy", "punchmedium",
                "punchmedium", "punchmedium", "kickhit", "punchlight" }, hits.Take(10));
        }

        [Fact]
        public void VendingSlamHitsBigAheadAndStuns()
        {
            using var game = new Game();
            // A primary press 0.2 s in does not cut off the blast.
            string o = game.Play(new string[0], "spawn Golem 0 0 9", "hold skill2", "move 0 1", "wait 0.2", "hold skill1", "wait 0.1",
                "status", "wait 0.3", "status");
            // Rooted: he walks at 30 % of his speed during the slam.
            Assert.InRange(Body.Pepsiman(o, 0).Position[2], 0.5f, 2f);
            // Status 1 comes 0.3 s after status 0, with the golem spawned 9 m ahead.
            Body golem = Monster(o, 1, "Stone Golem");
            // One 36x blast: 13 x 36 = 468, times 100/120 = 390, leaving 90 of 480.
            Assert.Equal(480f - Armored(36f), golem.Health, 2);
            // States lists the body state before the weapon state, so the prefix checks the body
            // machine.
            Assert.StartsWith("Body=StunState", golem.States);
        }

        [Fact]
        public void PuddleHitsWhatStandsInItForTenSeconds()
        {
            using var game = new Game();
            // A primary press 0.2 s in does not cut off the pour.
            string o = game.Play(new[] { "loadout secondary 1" }, "spawn Titan 0 0 3.5", "hold skill2", "wait 0.2", "hold skill1",
                "wait 0.05", "release", "wait 1", "status", "wait 10", "status", "wait 2", "status");
            // first is read 1 s after the pour and later 10 s after that.
            Body first = Monster(o, 0, "Stone Titan"), later = Monster(o, 1, "Stone Titan");
            // One pulse: 13 x 4 = 52, times 100/120 = 43.33.
            float pulse = Armored(4f);
            // Each pulse launches it; back in the puddle it is hit again, until the puddle is gone.
            Assert.True(first.Position[1] > 1f);
            // The pulse count is the health lost over one pulse, rounded, so the test does not fix
            // how many land, only that the loss is a whole number of pulses.
            int pulses = (int)System.Math.Round((2100f - later.Health) / pulse);
            Assert.Equal(2100f - pulses * pulse, later.Health, 1);
            Assert.True(pulses > (int)System.Math.Round((2100f - first.Health) / pulse));
            // Two seconds later the health is unchanged: nothing hits it once the puddle is gone.
            Assert.Equal(later.Health, Monster(o, 2, "Stone Titan").Health);
        }

        [Fact]
        public void PuddlePouredInTheAirHoldsHimUp()
        {
            using var game = new Game();
            // He jumps for 0.4 s and pours while still in the air.
            string o = game.Play(new[] { "loadout secondary 1" }, "hold jump", "wait 0.4", "release", "hold skill2", "wait 0.2",
                "release", "wait 2", "status");
            Body p = Body.Pepsiman(o, 0);
            Assert.True(p.Grounded);
            // Grounded more than 4 m up means he is standing on the puddle.
            Assert.True(p.Position[1] > 4f);
        }

        [Fact]
        public void GenocideCutterRisesAndCarriesWhatIsInFront()
        {
            using var game = new Game();
            // Alone, 0.04 s into the move, his upward speed is about 34 to 35.
            string alone = game.Play(new string[0], "hold skill3", "wait 0.04", "status");
            Assert.InRange(Body.Pepsiman(alone, 0).Velocity[1], 34f, 35.1f);
            string heavy = game.Play(new string[0], "spawn Golem 0 0 3", "hold skill3", "wait 0.04", "status", "wait 0.6", "status");
            // With a golem 3 m ahead he rises at under 20.
            Assert.True(Body.Pepsiman(heavy, 0).Velocity[1] < 20f);
            Body golem = Monster(heavy, 1, "Stone Golem");
            Assert.False(golem.Grounded);
            // Four hits of 8.8x: each 13 x 8.8 = 114.4, times 100/120 = 95.33; together 381.33,
            // leaving 98.67 of 480.
            Assert.Equal(480f - 4 * Armored(8.8f), golem.Health, 1);
        }

        [Fact]
        public void PepsiExpressDashesThenFliesUpHittingFourTimes()
        {
            using var game = new Game();
            // The three statuses fall 0.1, 0.2 and 0.5 s into the move: first the dash forward,
            // then the climb, then the damage.
            string o = game.Play(new[] { "loadout utility 1" }, "spawn Golem 0 0 5", "hold skill3", "wait 0.1", "status",
                "wait 0.1", "status", "wait 0.3", "status");
            Assert.True(Body.Pepsiman(o, 0).Position[2] > 1f);
            Assert.True(Body.Pepsiman(o, 1).Velocity[1] > 35f);
            // Four hits of 8x: each 104 x 100/120 = 86.67, together 346.67, leaving 133.33.
            Assert.Equal(480f - 4 * Armored(8f), Monster(o, 2, "Stone Golem").Health, 1);
        }

        [Fact]
        public void MountainDewCansExplodeInAColumnReachingHighAbove()
        {
            using var game = new Game();
            // The first can lands about 12 m ahead; the titan hangs 40 m above that spot when it goes off.
            string o = game.Play(new string[0], "spawn Titan 0 40 12", "hold skill4", "wait 0.1", "release", "wait 1", "status");
            Body titan = Monster(o, 0, "Stone Titan");
            Assert.True(titan.Position[1] > 10f);
            // One 24x blast: 13 x 24 = 312, times 100/120 = 260, leaving 1840 of 2100.
            Assert.Equal(2100f - Armored(24f), titan.Health, 1);
            Assert.Contains("throwshake", Game.Played(o, "hold skill4"));
        }

        [Fact]
        public void WithoutTheVfxBundleTheGrenadeBlastHitsOnlyNearTheGround()
        {
            // The game folder is built without the pepsimanvfx file.
            using var game = new Game("pepsimanvfx");
            string o = game.Play(new string[0], "spawn Titan 0 40 12", "spawn Titan 0 0 12", "hold skill4", "wait 0.1", "release", "wait 1", "status");
            // Both titans are 12 m ahead, in spawn order: the one 40 m up first, the one on the
            // ground last.
            var titans = Body.Find(o, 0, "Stone Titan");
            Assert.Equal(2100f, titans[^2].Health);
            Assert.Equal(2100f - Armored(24f), titans[^1].Health, 1);
        }

        [Fact]
        public void PepsiBreakCountersAHitAndObliteratesTheAttacker()
        {
            using var game = new Game();
            // The first hit lands during the counter, the first `hit 20` comes while he is
            // obliterating the titan, and the last comes after the move is over.
            string o = game.Play(new[] { "loadout special 1" }, "spawn Titan 0 0 5", "hold skill4", "wait 0.1", "release",
                "hit 50", "wait 0.1", "status", "hit 20", "wait 2.5", "status", "wait 1", "hit 20");
            Body p = Body.Pepsiman(o, 0);
            // 160 is his full health, so the countered 50 did no damage.
            Assert.Equal(160f, p.Health);
            Assert.Equal("Body=GenericCharacterMain Weapon=PepsiObliterate", p.States);
            Assert.True(p.Position[2] > 5f);
            Assert.Matches(@"hit PepsimanBody\(Clone\) for 20\.0: rejected", o);
            Assert.True(Monster(o, 1, "Stone Titan").Dead);
            // Looked for only after the last `hit 20`, once the move is over, that hit does damage
            // again.
            Assert.Matches(@"hit PepsimanBody\(Clone\) for 20\.0: took 16\.7", o.Substring(o.LastIndexOf("> hit 20")));
        }

        [Fact]
        public void MeterFillsFromHitsAndPrimaryPlusSecondaryFiresTheLaser()
        {
            // 100 per hit fills the meter after only a few punches.
            using var game = new Game().Set("Gameplay", "Super meter per hit", "100");
            // 3 s of punching fills the meter; then a lemurian is placed 10 m to the side and both
            // buttons are held to fire the laser.
            string o = game.Play(new string[0], "spawn Titan 0 0 4", "hold skill1", "wait 3", "release", "wait 0.5",
                "spawn Lemurian 10 0 0", "hold skill1 skill2", "wait 0.1", "status", "wait 2.3", "status");
            // Searched from the first `hold skill1` onward, the meter sound comes once and then
            // the laugh.
            Assert.Equal(new[] { "supermeter", "demonlaugh" }, Game.Played(o, "hold skill1").Where(s => s == "supermeter" || s == "demonlaugh"));
            Body p = Body.Pepsiman(o, 0);
            // States reads "Body=... Weapon=...", so its second word is the weapon state.
            Assert.Equal("Weapon=SuperLaser", p.States.Split(' ')[1]);
            Assert.Contains("Super Laser froze 2 enemies", o);
            Assert.StartsWith("Body=FrozenState", Monster(o, 0, "Lemurian").States);
            // The titan is slowed rather than frozen.
            Assert.StartsWith("Slow80", Body.Find(o, 0, "Stone Titan").First().Buffs);
            Assert.Equal(new[] { "supercombo", "lazercharge", "superlazer", "lazerfire" },
                Game.Played(o, "hold skill1 skill2").Where(s => s.Contains("laz") || s == "supercombo"));
            Assert.True(Monster(o, 1, "Stone Titan").Dead);
            Assert.True(Body.Pepsiman(o, 1).Position[2] < -1f);
        }

        [Fact]
        public void UltimateSkinsBoostHimFillTheMeterAndWipeTheMapOnDeath()
        {
            using var game = new Game();
            // skin 11 is chosen in the lobby; the status is read at once, then 12 s are waited to
            // fill the meter before a lethal hit.
            string o = game.Play(new[] { "skin 11" }, "status", "wait 12", "hit 100000", "wait 0.5", "status");
            Body p = Body.Pepsiman(o, 0);
            // His stats checked in RunTests, scaled: move speed 1.5x, attack speed 1.8, regen 2.5
            // + 7 and jump power 1.15x.
            Assert.Equal(17.797f * 1.5f, p.Stats["moveSpeed"], 2);
            Assert.Equal(1.8f, p.Stats["attackSpeed"], 3);
            Assert.Equal(2.5f + 7f, p.Stats["regen"], 3);
            Assert.Equal(21.5f * 1.15f, p.Stats["jumpPower"], 2);
            Assert.Equal(6f, p.Stats["jumps"]);
            Assert.Contains("supermeter", Game.Played(o, "wait 12"));
            Assert.Contains("PEPSI MAX died: map wiped", o);
            var after = Body.Statuses(o)[1];
            // Every body but him and the titan is dead in the status after his death; the titan is
            // left at 1050 of 2100.
            Assert.All(after.Where(b => b.Name != "Pepsiman" && b.Name != "Stone Titan"), b => Assert.True(b.Dead));
            Assert.Equal(1050f, after.Single(b => b.Name == "Stone Titan").Health);
        }

        [Fact]
        public void AHighFallHurtsHimUnlessHeIsUltimate()
        {
            using var game = new Game();
            // The express throws him up; after release he has 3 s to come down.
            string normal = game.Play(new[] { "loadout utility 1" }, "hold skill3", "wait 0.1", "release", "wait 3", "status");
            Assert.True(Body.Pepsiman(normal, 0).Health < 150f);
            string max = game.Play(new[] { "loadout utility 1", "skin 11" }, "hold skill3", "wait 0.1", "release", "wait 3", "status");
            // As PEPSI MAX he keeps his full 160.
            Assert.Equal(160f, Body.Pepsiman(max, 0).Health);
        }
    }
}
