/*
 * Checks the survivor in character select, his stats and movement in a run, and his death, by
 * reading the host's output: the listed skills and skins, the `status` blocks parsed by Body, and
 * the Play_Pepsi_ sounds picked out by Game.Played between two lines.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PepsimanSurvivor.Tests
{
    // Jobs 3, 4 and 15: character select, the body in the run, death.
    public class RunTests
    {
        [Fact]
        public void CharacterSelectListsHimShowsTheLoadoutAndShouts()
        {
            using var game = new Game();
            string o = game.Run("host 0", "survivor Pepsiman", "wait 1", "skin 11", "wait 1", "skin 3", "wait 1");
            Assert.Contains("Pepsiman — The Running Hero (Pepsiman, sort 102)", o);
            Assert.Contains("Passive: Super Meter — Hits fill the Super meter", o);
            foreach (string variant in new[] { "[0] Pepsi Combo", "[0] Vending Slam", "[1] Pepsi Puddle", "[0] Genocide Cutter",
                "[1] Pepsi Express", "[0] Mountain Dew", "[1] Pepsi Break" })
                Assert.Contains(variant + " — ", o);
            // Skill lines carry " — ", which the pattern rejects, so only the 15 skin lines with a
            // 64x64 icon count.
            Assert.Equal(15, Regex.Matches(o, @"\[\d+\] [^—\n]* \(icon 64x64\)\r?$", RegexOptions.Multiline).Count);
            Assert.Equal(new[] { "PEPSI MAX", "INVERT", "T-1000", "GOLDEN EXPERIENCE" },
                Regex.Matches(o, @"\[1\d\] (.*)  \(ultimate mode\) \(icon").Select(m => m.Groups[1].Value));
            // Choosing him plays only "selected"; skin 11, an ultimate skin, adds two sounds,
            // while skin 3 does not.
            Assert.Equal(new[] { "selected" }, Game.Played(o, "survivor Pepsiman", "> skin 11"));
            Assert.Equal(new[] { "selected", "screech", "explosionshake" }, Game.Played(o, "skin 11", "> skin 3"));
            Assert.Equal(new[] { "selected" }, Game.Played(o, "skin 3"));
        }

        [Fact]
        public void HeSpawnsWithHisStatsAndRunsSprintsJumpsAndLands()
        {
            using var game = new Game();
            string o = game.Play(new string[0], "status", "move 0 1", "wait 0.5", "status", "hold sprint", "wait 0.5", "status",
                "release", "move 0 0", "wait 0.5", "hold jump", "wait 0.1", "release", "wait 0.2", "status", "wait 0.7", "status", "wait 0.5", "status");
            Body p = Body.Pepsiman(o, 0);
            // 160 health and 2 jumps at spawn.
            Assert.Equal((160f, 2f), (p.Health, p.Stats["jumps"]));
            Assert.Equal(17.797f, p.Stats["moveSpeed"], 3);
            Assert.Equal(21.5f, p.Stats["jumpPower"], 3);
            Assert.Equal("Body=GenericCharacterMain Weapon=Idle", p.States);

            // Statuses 1 and 2 come after 0.5 s of running, then 0.5 s of sprinting.
            Body run = Body.Pepsiman(o, 1), sprint = Body.Pepsiman(o, 2);
            Assert.Equal("Loco_Run", run.Animation);
            Assert.True(run.Position[2] > 3f);
            Assert.Equal("Base_Sprint", sprint.Animation);
            // Sprinting multiplies move speed by 1.6.
            Assert.Equal(17.797f * 1.6f, sprint.Stats["moveSpeed"], 2);

            // Read 0.2 s after the jump he is rising, 0.9 s after it falling, and 1.4 s after it
            // landed.
            Assert.Equal("Base_JumpingUp", Body.Pepsiman(o, 3).Animation);
            Assert.False(Body.Pepsiman(o, 3).Grounded);
            Assert.Equal("Base_FallingIdle", Body.Pepsiman(o, 4).Animation);
            Assert.True(Body.Pepsiman(o, 5).Grounded);
            Assert.Equal("Base_FallingToLanding", Body.Pepsiman(o, 5).Animation);
            Assert.Equal(new[] { "jump", "land" }, Game.Played(o, "hold jump"));
        }

        [Fact]
        public void ALethalHitPlaysHisDeathAndRemovesTheBodyAboutFourSecondsLater()
        {
            using var game = new Game();
            // The statuses come 0.5, 3.8 and 4.2 s after the lethal hit.
            string o = game.Play(new string[0], "hit 100000", "wait 0.5", "status", "wait 3.3", "status", "wait 0.4", "status");
            Assert.Contains("Pepsiman died", o);
            Body dead = Body.Pepsiman(o, 0);
            Assert.True(dead.Dead);
            Assert.Equal("Body=PepsiDeath Weapon=Idle", dead.States);
            Assert.Equal("Base_FlyingBackDeath", dead.Animation);
            Assert.Equal(new[] { "voicedeath" }, Game.Played(o, "hit 100000"));
            // The body is still there at 3.8 s and gone by 4.2 s.
            Assert.Single(Body.Find(o, 1, "Pepsiman"));
            Assert.Empty(Body.Find(o, 2, "Pepsiman"));
        }
    }
}
