using System.IO;
using System.Linq;
using Xunit;

namespace PepsimanSurvivor.Tests
{
    // Jobs 12 (the HUD), 19 and 20: what the screenshots show, the effects and the self-test.
    public class ScreenTests
    {
        // The frame sits at x 122.88, y 897.76 on a 1920x1080 screen, 4 screen pixels a texture pixel.
        static readonly (int r, int g, int b) White = (255, 255, 255), Bar = (102, 228, 255), Stripe = (116, 122, 134),
            Black = (0, 0, 0), Ring = (62, 221, 49);

        static StbImageSharp.ImageResult Shot(Game game, string[] settings, params string[] run)
        {
            for (int i = 0; i < settings.Length; i += 3) game.Set(settings[i], settings[i + 1], settings[i + 2]);
            string path = Path.Combine(game.Root, "hud.png");
            game.Play(new string[0], new[] { "spawn Titan 0 0 4", "hold skill1" }.Concat(run).Append("screenshot " + path).ToArray());
            return Png.Load(path);
        }

        [Fact]
        public void HudShowsTheFrameAndABarAsWideAsTheMeter()
        {
            using var game = new Game();
            // The first punch hits the titan and the lemurian behind it: 4 x 2 x 1.1 (combo bonus) = 8.8 of 100, a bar
            // 67 x 4 x 0.088 = 23.6 px wide from x 174.9.
            var img = Shot(game, new string[0], "wait 0.2");
            Assert.Equal((1920, 1080), (img.Width, img.Height));
            Assert.Equal(White, img.At(128, 911));
            Assert.Equal(Bar, img.At(196, 919));
            Assert.Equal(Stripe, img.At(200, 919));
            Assert.Equal(Black, img.At(300, 911));

            // A call gains at most 10: at 100 a hit the same punch makes a bar 26.8 px wide.
            using var big = new Game();
            img = Shot(big, new[] { "Gameplay", "Super meter per hit", "100" }, "wait 0.2");
            Assert.Equal(Bar, img.At(200, 919));
            Assert.Equal(Stripe, img.At(203, 919));
        }

        [Fact]
        public void FullMeterShowsThePromptAndTheHudCanBeHiddenOrReplaced()
        {
            using (var game = new Game())
                Assert.Equal(Ring, Shot(game, new[] { "Gameplay", "Super meter per hit", "100" }, "wait 3").At(240, 903));
            using (var game = new Game())
                Assert.Equal(Black, Shot(game, new[] { "Visuals", "Super meter HUD", "false" }, "wait 0.2").At(128, 911));
            using (var game = new Game())
            {
                File.WriteAllBytes(Path.Combine(game.Plugins, "PepsimanHud_spmeter.png"), Png.Solid(81, 11, 200, 0, 0));
                Assert.Equal((200, 0, 0), Shot(game, new string[0], "wait 0.2").At(128, 911));
            }
        }

        [Fact]
        public void EffectTriggersFireTheirBundleEffects()
        {
            using var game = new Game();
            File.WriteAllText(Path.Combine(game.Plugins, "autotest.flag"), "");
            // The flag turns the plugin's own trace on; the self-test only starts acting after 6 s.
            string o = game.Play(new[] { "skin 11" }, "hold skill4", "wait 1.2", "release", "hit 100000", "wait 0.1");
            Assert.Matches(@"\[vfx\] trigger DewPillar at \(", o);
            Assert.Contains("play Play_Pepsi_goldenexplode on PepsiNukeSound", o);
        }

        [Fact]
        public void SelfTestWalksTheWholeModAndWritesItsScreenshots()
        {
            using var game = new Game();
            File.WriteAllText(Path.Combine(game.Plugins, "autotest.flag"), "");
            string o = game.Run("wait 200");
            Assert.Contains("[autotest] in run: PepsimanBody(Clone) skin 0", o);
            Assert.DoesNotContain("no monster for the counter test", o);
            Assert.Contains("[autotest] done", o);
            string[] shots = Directory.GetFiles(game.Plugins, "autotest_*.png").Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(26, shots.Length);
            Assert.Equal("autotest_00_lobby.png", shots[0]);
            Assert.Equal("autotest_25_skin14.png", shots[25]);
            Assert.All(shots, f => Assert.Equal(1920, Png.Load(Path.Combine(game.Plugins, f)).Width));
        }
    }
}
