/*
 * Binds the mod's settings to the BepInEx config file and exposes scale and absurd-mode helpers
 * built on them. Init must run before any helper is read, because S, SA, Cd and Dmg read entries
 * that stay null until then. Testing is a plain field rather than a config entry, so it is not
 * saved to the file.
 */
using BepInEx.Configuration;

namespace PepsimanSurvivor
{
    /// <summary>In-game settings (BepInEx config file / mod manager editor).</summary>
    internal static class PepsiConfig
    {
        internal static ConfigEntry<bool> AbsurdMode, ShowHud, Music, MuteGameMusic;
        internal static bool Testing;
        internal static ConfigEntry<float> MusicVolume, ModelScale, LobbyScale, AttackSpeed, MeterPerHit;

        internal static void Init(ConfigFile c)
        {
            AbsurdMode = c.Bind("Gameplay", "Absurd mode", true,
                "R-Pepsi Man (Rivals of Aether) mode: no cooldowns, absurd damage. Off = reasonable cooldowns and damage.");
            AttackSpeed = c.Bind("Gameplay", "Animation speed", 1.6f,
                "Playback speed of the attacks (before attack speed).");
            MeterPerHit = c.Bind("Gameplay", "Super meter per hit", 4f,
                "Super meter gained per enemy hit (100 = Super Laser ready), more during combos.");
            ShowHud = c.Bind("Visuals", "Super meter HUD", true,
                "Show the Super meter above the health bar.");
            Music = c.Bind("Music", "Pepsiman theme", true,
                "If a PepsimanMusic.bnk sound bank sits beside the plugin (not included), Pepsiman plays his theme, heard around him.");
            MusicVolume = c.Bind("Music", "Theme volume", 0.6f, "Volume of the Pepsiman theme (0 to 1).");
            MuteGameMusic = c.Bind("Music", "Mute game music", true,
                "Silence Risk of Rain 2's own music while the theme plays.");
            ModelScale = c.Bind("Visuals", "Model scale", 2.4f,
                "Pepsiman size in game (1 = 1.84 m). Hitboxes and effects follow.");
            LobbyScale = c.Bind("Visuals", "Lobby scale", 1f,
                "Pepsiman size on the character select screen.");
        }

        internal static float S => ModelScale.Value;
        /// <summary>
        /// Half-strength scale: 1 at scale 1, while the default 2.4 gives 1 + 1.4 × 0.5 = 1.7.
        /// </summary>
        internal static float SA => 1f + (ModelScale.Value - 1f) * 0.5f;

        /// <summary>
        /// Absurd mode replaces the cooldown outright, so Cd(8) is 0.15 when on and 8 when off.
        /// </summary>
        internal static float Cd(float normal, float absurd = 0.15f) => AbsurdMode.Value ? absurd : normal;
        /// <summary>
        /// With the default multiplier, Dmg(3) is 12 in absurd mode and 3 otherwise.
        /// </summary>
        internal static float Dmg(float normal, float absurdMultiplier = 4f) =>
            AbsurdMode.Value ? normal * absurdMultiplier : normal;
    }
}
