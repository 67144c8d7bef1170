/*
 * Registers the sound bank to load after the game finishes loading, and offers wrappers that post
 * "Play_Pepsi_" plus a short name on a game object. Any picks one name at random; Maybe does so
 * only with the given chance.
 */
using System.IO;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PepsimanSurvivor
{
    /// <summary>
    /// Loads the mod's sound bank and provides emitter helpers.
    /// </summary>
    internal static class PepsiSound
    {
        static string bankPath;

        internal static void Init(string dir)
        {
            bankPath = Path.Combine(dir, "PepsimanBank.bnk");
            // When the bank file is absent, nothing is registered, but Play still posts events,
            // which then have no bank to play from.
            if (!File.Exists(bankPath))
            {
                Log.Warning("PepsimanBank.bnk missing: no sounds");
                return;
            }
            RoR2Application.onLoad += () =>
            {
                // A bank that is already loaded counts as success.
                AKRESULT result = AkSoundEngine.LoadBank(bankPath, out uint id);
                if (result == AKRESULT.AK_Success || result == AKRESULT.AK_BankAlreadyLoaded)
                {
                    Log.Info("Loaded PepsimanBank (" + id + ")");
                    return;
                }
                Log.Error("Could not load " + bankPath + ": " + result);
            };
        }

        /// <summary>Plays a Pepsi sound attached to a game object at the character.</summary>
        internal static void Play(string name, GameObject source)
        {
            if (source) Util.PlaySound("Play_Pepsi_" + name, source);
        }

        internal static void Any(GameObject source, params string[] names)
        {
            // The integer overload of Random.Range excludes its upper bound, so each name has an
            // equal chance.
            Play(names[Random.Range(0, names.Length)], source);
        }

        internal static void Maybe(float chance, GameObject source, params string[] names)
        {
            // Example: a chance of 0.3 plays a sound on about 30% of calls.
            if (Random.value < chance) Any(source, names);
        }
    }
}
