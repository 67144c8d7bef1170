/*
 * Animates and voices the character on the select screen, using timers checked in Update. Enabling
 * plays a random gesture and schedules a shout. After that, a rotating list of bored clips plays,
 * each held for its clip length but never less than three seconds. Skin changes are detected by
 * watching the renderer's shared material, and heavy-skin material names also schedule a screech
 * followed by an explosion sound.
 */
using UnityEngine;

namespace PepsimanSurvivor
{
    /// <summary>Character select screen: idle gestures (flex, victory, laugh, yawn, bored),
    /// a shout on selection and skin change, and a screech and explosion for the heavy skins.</summary>
    internal sealed class PepsiLobbyAnim : MonoBehaviour
    {
        private Animator animator;
        private float next;
        private int boredIndex;
        private Renderer main;
        private Material lastMat;
        /// <summary>
        /// Pending sound times; a negative value means nothing is scheduled.
        /// </summary>
        private float shoutAt = -1f, screechAt = -1f, boomAt = -1f;

        private static readonly string[] Gestures = { "Lobby_MutantFlexing", "Lobby_Victory", "Lobby_Laughing" };
        private static readonly string[] Bored = { "Lobby_Bored", "Lobby_Yawn", "Custom_PointingAtWrist" };

        private void OnEnable()
        {
            animator = GetComponent<Animator>();
            main = GetComponentInChildren<SkinnedMeshRenderer>(true);
            lastMat = null;
            shoutAt = Time.time + 0.15f;
            if (animator == null) return;
            animator.SetFloat("ActionSpeed", 1f);
            animator.Play(Gestures[Random.Range(0, Gestures.Length)], 0, 0f);
            next = Time.time + 3.5f;
        }

        private void Shout(string s)
        {
            // PostEvent returns 0 when the event could not be posted; that failure is only logged.
            if (AkSoundEngine.PostEvent("Play_Pepsi_" + s, gameObject) == 0)
                Log.Warning("lobby sound failed: " + s);
        }

        private void Update()
        {
            if (shoutAt > 0f && Time.time >= shoutAt) { shoutAt = -1f; Shout("selected"); }
            var m = main != null ? main.sharedMaterial : null;
            if (m != lastMat)
            {
                // The first material seen after enabling triggers no extra shout, since OnEnable
                // already scheduled one.
                bool first = lastMat == null;
                lastMat = m;
                bool heavy = m != null && (m.name.Contains("PepsiMax") || m.name.Contains("Invert") || m.name.Contains("T1000") || m.name.Contains("GoldenExperience"));
                if (!first)
                {
                    shoutAt = Time.time + 0.05f;
                }
                // Heavy skins, matched by substrings of the material name, get a screech at 0.25 s
                // and an explosion at 0.6 s, including on the first material.
                if (heavy) { screechAt = Time.time + 0.25f; boomAt = Time.time + 0.6f; }
            }
            if (screechAt > 0f && Time.time >= screechAt) { screechAt = -1f; Shout("screech"); }
            if (boomAt > 0f && Time.time >= boomAt) { boomAt = -1f; Shout("explosionshake"); }
            if (animator == null || Time.time < next) return;
            // The index keeps counting across cycles, so the three clips repeat in order; index 4
            // picks the second.
            string clip = Bored[boredIndex++ % Bored.Length];
            animator.CrossFadeInFixedTime(clip, 0.3f, 0);
            float len = 4f;
            foreach (AnimationClip c in animator.runtimeAnimatorController.animationClips)
                if (c.name == clip) len = c.length;
            // Falls back to 4 s when no clip name matches, and never waits less than 3 s.
            next = Time.time + Mathf.Max(3f, len);
        }
    }
}
