/*
 * Plays the Pepsiman theme through Wwise while a living Pepsiman body exists, from a SoundBank
 * loaded once at startup. Init locates the bank and loads it when the game finishes loading, and
 * the static Loaded flag it sets gates every PepsiThemeEmitter. Each emitter re-evaluates every
 * frame which theme event it wants, cross-fades to it on a child object, and keeps that object's
 * volume tied to the SFX slider. Only the emitter on the locally controlled player body touches
 * the global music mute, which MuteGameMusic applies on state changes alone.
 */
using UnityEngine;

namespace PepsimanSurvivor
{
    // The Pepsiman theme, played from its own Wwise SoundBank.
    // The RoR2 game-music bus is "Volume_MSX" (AkSoundEngine.SetRTPCValue).
    internal static class PepsiMusic
    {
        internal static bool Loaded;
        /// <summary>
        /// Last applied mute state, shared by all emitters.
        /// </summary>
        private static bool gameMusicMuted;

        internal static void Init(string dir)
        {
            // Prefer your own edit in BepInEx/config/, otherwise the one we ship.
            string outside = System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "PepsimanMusic.bnk");
            string path = System.IO.File.Exists(outside) ? outside : System.IO.Path.Combine(dir, "PepsimanMusic.bnk");
            // Without a bank nothing is hooked, so Loaded stays false and no emitter ever posts.
            if (!System.IO.File.Exists(path))
            {
                Log.Info("PepsimanMusic.bnk not found (BepInEx/config or the plugin folder): no Pepsiman theme");
                return;
            }
            RoR2.RoR2Application.onLoad += delegate
            {
                AKRESULT r = AkSoundEngine.LoadBank(path, out uint id);
                // Success, or the bank was already loaded.
                Loaded = r == AKRESULT.AK_Success || r == AKRESULT.AK_BankAlreadyLoaded;
                Log.Info(Loaded ? "Loaded PepsimanMusic" : "Could not load PepsimanMusic.bnk: " + r);
            };
        }

        // Music volume follows the game's SFX slider.
        internal static float SfxVolume()
        {
            float v = 100f;
            // With no convar the full 100 is used; if the string does not parse, TryParse leaves v
            // at 0.
            if (RoR2.AudioManager.cvVolumeSfx != null)
                float.TryParse(RoR2.AudioManager.cvVolumeSfx.GetString(), System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out v);
            return v;
        }

        // Silences the game's own music, restoring the music slider's value afterwards.
        internal static void MuteGameMusic(bool mute)
        {
            // The RTPC is written only on transitions, so calling this every frame is cheap and an
            // unmute restores the slider just once.
            if (mute == gameMusicMuted) return;
            gameMusicMuted = mute;
            float msx = 100f;
            // On unmute the current music slider is reread, so a change made while muted is kept.
            if (!mute && RoR2.AudioManager.cvVolumeMsx != null)
                float.TryParse(RoR2.AudioManager.cvVolumeMsx.GetString(), System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out msx);
            AkSoundEngine.SetRTPCValue("Volume_MSX", mute ? 0f : msx);
        }
    }

    // Plays the Pepsiman theme from a child object of the body.
    internal sealed class PepsiThemeEmitter : MonoBehaviour
    {
        private RoR2.CharacterBody body;
        private GameObject emitter;
        private uint playing;
        private string playingEvent;
        private bool local;
        /// <summary>
        /// -1 never matches a real volume, which forces the next SetVolume to send.
        /// </summary>
        private float volume = -1f;
        private void Start() { body = GetComponent<RoR2.CharacterBody>(); }

        private void Update()
        {
            if (body == null) return;
            bool alive = body.healthComponent && body.healthComponent.alive;
            // Null means no theme; ThemeMax replaces the normal theme while the body is ultimate.
            string want = PepsiMusic.Loaded && PepsiConfig.Music.Value && alive && PepsiBody.IsPepsiman(body)
                ? (PepsiBody.IsUltimate(body) ? "Play_PepsiMusic_ThemeMax" : "Play_PepsiMusic_Theme") : null;

            if (want != playingEvent)
            {
                // Fades out whatever is playing over 1.5 seconds before posting the new event,
                // including when want is null.
                Stop(1500);
                if (want != null)
                {
                    if (emitter == null) { emitter = new GameObject("PepsiTheme"); emitter.transform.SetParent(transform, false); }
                    // Resetting the cache makes the volume reach the emitter before the event
                    // starts.
                    volume = -1f;
                    SetVolume();
                    playing = AkSoundEngine.PostEvent(want, emitter);
                    if (playing == 0) Log.Warning("Pepsiman theme: could not post " + want);
                }
                // Recorded even when posting failed, so the post is not retried until the wanted
                // event changes.
                playingEvent = want;
            }
            // Keep following the volume preferences while the theme plays.
            if (playingEvent != null) SetVolume();

            if (body.hasEffectiveAuthority && body.isPlayerControlled)
            {
                // Remembers that this emitter changed the global mute, so OnDestroy can undo it.
                local = true;
                PepsiMusic.MuteGameMusic(playingEvent != null && PepsiConfig.MuteGameMusic.Value);
            }
        }

        // The musicVolume preference scales the game's SFX slider, set on the emitter alone.
        private void SetVolume()
        {
            float v = PepsiMusic.SfxVolume() * Mathf.Clamp01(PepsiConfig.MusicVolume.Value);
            // Changes under half a point are not sent. Example: an SFX slider of 80 and a
            // MusicVolume of 0.5 give 40.
            if (Mathf.Abs(v - volume) < 0.5f || emitter == null) return;
            volume = v;
            // Scoped to the emitter object, so other SFX keep the slider's own level.
            AkSoundEngine.SetRTPCValue("Volume_SFX", v, emitter);
        }

        private void Stop(int fadeMs)
        {
            if (playing != 0) AkSoundEngine.StopPlayingID(playing, fadeMs, AkCurveInterpolation.AkCurveInterpolation_Linear);
            playing = 0;
        }

        /// <summary>
        /// Uses a shorter 800 ms fade when the body goes away, and only the local player's emitter
        /// unmutes.
        /// </summary>
        private void OnDestroy() { Stop(800); if (local) PepsiMusic.MuteGameMusic(false); }
    }
}
