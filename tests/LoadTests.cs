/*
 * Checks loading through the host's printed lines: what the bundles and effects register, what
 * happens when a bundle file is left out of the folder, the settings file's defaults and edits,
 * the sound and music banks, and icon PNGs put beside the plugin. Each test starts from a fresh
 * Game folder; Run alone starts and quits the host, while Play also hosts a lobby with Pepsiman
 * and launches a run.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PepsimanSurvivor.Tests
{
    // Jobs 1, 2, 16, 17 and 18: loading, settings, the sound bank, the music and the icons.
    public class LoadTests
    {
        /// <summary>
        /// The content pack line printed on load; the vfx test expects it with the effect count
        /// changed.
        /// </summary>
        const string Pack = "content pack com.dravelin.pepsimansurvivor: 1 bodies, 1 survivors, 7 skills, 4 skill families, "
            + "10 entity states, 1 buffs, 1 effects, 1 projectiles, 1 networked objects";

        [Fact]
        public void LoadBuildsAndRegistersEverything()
        {
            using var game = new Game();
            string o = game.Run();
            Assert.Contains("bundle: visual=True skins=15 machine=True cans=True/True", o);
            Assert.Contains("vfx: 6 GAPH effects", o);
            Assert.Contains("fx: slam=True warp=True freeze=True nuke=True dew=True flow=True/True/True", o);
            Assert.Contains("PEPSIMAAAN! R-Pepsi Man is ready.", o);
            Assert.Contains(Pack, o);
        }

        [Fact]
        public void MissingBundlesStopQuietlyOrFallBackToVanillaEffects()
        {
            using (var game = new Game("pepsimanassets"))
            {
                string o = game.Run("host 0");
                Assert.Contains("pepsimanassets not found beside the plugin", o);
                Assert.DoesNotContain("is ready", o);
                Assert.DoesNotContain("com.dravelin.pepsimansurvivor:", o);
                // From the `host 0` line on no Pepsiman appears at all, so he is not offered in
                // the lobby.
                Assert.DoesNotContain("Pepsiman", o.Substring(o.IndexOf("> host 0")));
            }
            using (var game = new Game("pepsimanvfx"))
            {
                string o = game.Run();
                Assert.Contains("pepsimanvfx not found: vanilla effects only", o);
                Assert.Contains("PEPSIMAAAN! R-Pepsi Man is ready.", o);
                // Without the pillar there is no effect trigger to register.
                Assert.Contains(Pack.Replace("1 effects", "0 effects"), o);
            }
        }

        [Fact]
        public void SettingsAreWrittenWithDefaultsAndReadBack()
        {
            using var game = new Game();
            // A first run writes the settings file with its defaults.
            game.Run();
            string cfg = File.ReadAllText(game.Config);
            foreach (string entry in new[] { "Absurd mode = true", "Animation speed = 1.6", "Super meter per hit = 4",
                "Super meter HUD = true", "Pepsiman theme = true", "Theme volume = 0.6", "Mute game music = true",
                "Model scale = 2.4", "Lobby scale = 1" })
                Assert.Contains(entry, cfg);
            Assert.Contains("# Default value: 2.4", cfg);
            Assert.Contains("## Pepsiman size in game (1 = 1.84 m). Hitboxes and effects follow.", cfg);

            // Absurd mode off and model scale 1 take effect on the next run.
            File.WriteAllText(game.Config, cfg.Replace("Absurd mode = true", "Absurd mode = false").Replace("Model scale = 2.4", "Model scale = 1"));
            string o = game.Play(new string[0], "status", "hold skill4", "wait 2", "release");
            // Out of absurd mode the skill descriptions show these percentages.
            foreach (string pct in new[] { "260% per punch, 500% for the knee", "900% in a big area", "for 100%", "3 hits of 220%",
                "4 hits of 200%", "for 600%", "barrage of 150% punches" })
                Assert.Contains(pct, o);
            Body p = Body.Pepsiman(o, 0);
            // At scale 1 his jump power is 18, against 21.5 at the defaults in RunTests.
            Assert.Equal(15.725f, p.Stats["base"], 3);
            Assert.Equal(18f, p.Stats["jumpPower"], 3);
            // Out of absurd mode the dew has two charges and a 3 s cooldown.
            Assert.Equal(2, Regex.Matches(o, "play Play_Pepsi_throwshake").Count);

            // With the file gone, the next run writes the defaults again.
            File.Delete(game.Config);
            game.Run();
            Assert.Contains("Absurd mode = true", File.ReadAllText(game.Config));
        }

        [Fact]
        public void BankLoadsAfterTheGameAndMovesPostTheirEvents()
        {
            using var game = new Game();
            string o = game.Play(new string[0], "hold skill2", "wait 1", "release");
            // The bank is loaded only after the content pack is registered.
            Assert.True(o.IndexOf("Loaded PepsimanBank (") > o.IndexOf(Pack));
            // The three slam sounds are played in this order.
            string slam = string.Join(",", Regex.Matches(o, @"play Play_Pepsi_(chainsaw|bang|bighit2) ").Select(m => m.Groups[1].Value));
            Assert.Equal("chainsaw,bang,bighit2", slam);
        }

        [Fact]
        public void ThemePlaysFromTheConfigBankFollowsTheVolumeAndStopsOnDeath()
        {
            using (var game = new Game())
            {
                // Banks are text lists of event names, so this bank holds the two theme events.
                File.WriteAllText(Path.Combine(game.ConfigDir, "PepsimanMusic.bnk"), "Play_PepsiMusic_Theme\nPlay_PepsiMusic_ThemeMax\n");
                // The copy in the config folder wins over the one beside the plugin.
                File.WriteAllText(Path.Combine(game.Plugins, "PepsimanMusic.bnk"), "Play_Something_Else\n");
                string o = game.Play(new string[0], "wait 0.5", "volume_sfx 50", "wait 0.5", "hit 100000", "wait 1");
                Assert.Contains("[Wwise] play Play_PepsiMusic_Theme on PepsiTheme", o);
                // Game music is muted to 0 while the theme plays and set back to 100 after his
                // death.
                Assert.Contains("[Wwise] rtpc Volume_MSX = 0.0", o);
                // 30 is the default theme volume 0.6 times the 50 set by `volume_sfx`.
                Assert.Contains("[Wwise] rtpc Volume_SFX = 30.0 on PepsiTheme", o);
                string after = o.Substring(o.IndexOf("> hit 100000"));
                // The theme stops with a 1500 ms fade once he dies.
                Assert.Matches(@"stop #\d+ \(Play_PepsiMusic_Theme\) fade 1500 ms", after);
                Assert.Contains("[Wwise] rtpc Volume_MSX = 100.0", after);

                // With skin 11 the other theme event is played.
                string max = game.Play(new[] { "skin 11" }, "wait 0.5");
                Assert.Contains("play Play_PepsiMusic_ThemeMax on PepsiTheme", max);
            }
            using (var game = new Game().Set("Music", "Pepsiman theme", "false"))
            {
                // With the theme off the bank still loads, but its event is never played.
                File.WriteAllText(Path.Combine(game.Plugins, "PepsimanMusic.bnk"), "Play_PepsiMusic_Theme\n");
                string o = game.Play(new string[0], "wait 1");
                Assert.Contains("Loaded PepsimanMusic", o);
                Assert.DoesNotContain("PepsiMusic_Theme on", o);
            }
        }

        [Fact]
        public void IconFilesBecomeSkillIconsAndBadOnesAreSkipped()
        {
            using var game = new Game();
            // A valid 32x32 red icon for the combo.
            File.WriteAllBytes(Path.Combine(game.Plugins, "PepsimanIcon_Combo.png"), Png.Solid(32, 32, 255, 0, 0));
            // A text file under a PNG name: it is skipped and counts as no icon.
            File.WriteAllText(Path.Combine(game.Plugins, "PepsimanIcon_Puddle.png"), "not a picture");
            string o = game.Run("host 0", "survivor Pepsiman");
            Assert.Contains("1 icons", o);
            // The combo takes the file's own 32x32 size; the puddle, whose file was bad, keeps a
            // 64x64 icon.
            Assert.Matches(@"\[0\] Pepsi Combo — .*\(icon 32x32\)", o);
            Assert.Matches(@"\[1\] Pepsi Puddle — .*\(icon 64x64\)", o);
        }
    }
}
