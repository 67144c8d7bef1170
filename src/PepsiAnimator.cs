/*
 * Picks animator states for the character model each frame from movement and grounded state, and
 * lets timed actions hold that choice off. PlayAction starts a move and sets a lock time. While
 * Time.time is before the lock, Update only refreshes props; after it, Jump handles airborne and
 * landing poses, and otherwise idle, run or sprint is chosen from horizontal speed. The current
 * state name is shared by all these paths: crossfades fire only when it changes, and it also
 * decides which prop, the machine or the can, is spawned and kept on its attach point.
 */
using RoR2;
using UnityEngine;

namespace PepsimanSurvivor
{
    /// <summary>Drives the mesh: idle and locomotion from body state and speed, vending
    /// machine slam and can shown only during the move that uses them.</summary>
    internal sealed class PepsiAnimator : MonoBehaviour
    {
        private CharacterBody body;
        private CharacterMotor motor;
        private Animator animator;
        /// <summary>
        /// Name of the state last crossfaded to; null after Release, so the next Update always
        /// crossfades back to locomotion.
        /// </summary>
        private string current;
        /// <summary>
        /// Time of the one-shot debug check in Update; a negative value means no check is pending.
        /// </summary>
        private float checkAt = -1f;
        private float lockedUntil;
        /// <summary>
        /// Airborne phase: 0 grounded, 1 rising, 2 falling.
        /// </summary>
        private int air;
        private float airborneFor;
        private Transform propVending, propCan;
        private GameObject machine, can;

        internal const string Idle = "Base_FightingIdle";
        internal const string Run = "Loco_Run";
        internal const string Sprint = "Base_Sprint";
        // Mid-air poses: rise, fall, landing.
        private const string JumpUp = "Base_JumpingUp";
        private const string Fall = "Base_FallingIdle";
        private const string Land = "Base_FallingToLanding";

        // Resolved on first use if Awake found no model.
        internal Animator Animator { get { if (animator != null) { return animator; } return Resolve(); } }
        internal Transform Model => Animator != null ? animator.transform : null;

        private Animator Resolve()
        {
            var mdl = GetComponent<ModelLocator>();
            // Props are looked up only among direct children of the animator's transform, since
            // Transform.Find with a plain name does not search deeper.
            if (mdl != null && mdl.modelTransform != null)
                animator = mdl.modelTransform.GetComponentInChildren<Animator>(true);
            if (animator != null)
            {
                propVending = animator.transform.Find("prop_vending");
                propCan = animator.transform.Find("prop_can");
            }
            return animator;
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            Resolve();
        }

        internal float ClipLength(string state)
        {
            var a = Animator;
            if (a == null || a.runtimeAnimatorController == null) return 0f;
            foreach (AnimationClip c in a.runtimeAnimatorController.animationClips)
                if (c.name == state) return c.length;
            return 0f;
        }

        internal void PlayAction(string state, float startSeconds, float speed, float lockSeconds, float fade = 0.08f)
        {
            if (Animator == null) return;
            animator.speed = 1f;
            // Clears the airborne phase so a landing pose is not played over the action once the
            // lock runs out.
            air = 0;
            animator.SetFloat("ActionSpeed", speed);
            // The start offset is divided by the playback speed, e.g. 0.4 s at speed 2 gives 0.2;
            // the 0.01 floor keeps a zero speed from dividing by zero.
            animator.CrossFadeInFixedTime(state, fade, 0, startSeconds / Mathf.Max(0.01f, speed));
            current = state;
            // While this lock holds, Update skips every locomotion and airborne choice, and props
            // are allowed to show.
            lockedUntil = Time.time + lockSeconds;
            if (PepsiConfig.Testing)
            {
                Log.Info($"[anim] play {state} at {startSeconds:F2} x{speed:F2} lock {lockSeconds:F2} has={animator.HasState(0, Animator.StringToHash(state))}");
                checkAt = Time.time + 0.12f;
            }
        }
        /// <summary>Action ended early (cancelled slam): hands back to the locomotion.</summary>
        internal void Release()
        {
            lockedUntil = 0f;
            current = null;
            air = 0;
        }

        /// <summary>Mid-air poses: rise, fall and landing, driven by the motor's grounded state.</summary>
        private bool Jump()
        {
            // A missing motor counts as grounded, so a body without one never enters airborne
            // poses.
            bool grounded = motor == null || motor.isGrounded;
            airborneFor = grounded ? 0f : airborneFor + Time.deltaTime;
            if (air == 0)
            {
                // Airborne time must reach 0.1 s before any pose changes, which filters out brief
                // losses of ground contact.
                if (airborneFor < 0.1f) return false;
                // Upward speed above 1 picks the rise pose and jump sound; any other speed goes
                // straight to the fall pose with no sound.
                bool up = motor != null && motor.velocity.y > 1f;
                if (up) PepsiSound.Play("jump", gameObject);
                Cross(up ? JumpUp : Fall, 1f, 0.08f);
                air = up ? 1 : 2;
                return true;
            }
            if (!grounded)
            {
                // falling catches the rise the moment velocity turns down
                if (air == 1 && (current != JumpUp || motor.velocity.y < 2f)) { Cross(Fall, 1f, 0.2f); air = 2; }
                return true;
            }
            air = 0;
            PepsiSound.Play("land", gameObject);
            // Landing skips the first 0.15 s of its clip at 1.6x speed, and the 0.3 s lock then
            // stops locomotion from replacing it at once.
            Cross(Land, 1.6f, 0.06f, 0.15f);
            lockedUntil = Time.time + 0.3f;
            return true;
        }

        /// <summary>start = seconds skipped at the beginning of the clip.</summary>
        private void Cross(string state, float speed, float fade, float start = 0f)
        {
            animator.speed = 1f;
            animator.SetFloat("ActionSpeed", speed);
            animator.CrossFadeInFixedTime(state, fade, 0, start / Mathf.Max(0.01f, speed));
            current = state;
        }

        private void Update()
        {
            // Armed only by PlayAction in testing mode; logs whether the requested state became
            // the current or the next state.
            if (checkAt > 0f && Time.time >= checkAt && Animator != null)
            {
                checkAt = -1f;
                var cur = animator.GetCurrentAnimatorStateInfo(0);
                var next = animator.GetNextAnimatorStateInfo(0);
                Log.Info($"[anim] now: wanted {current} cur={(cur.IsName(current ?? "") ? "yes" : "no")} next={(next.IsName(current ?? "") ? "yes" : "no")} t={cur.normalizedTime:F2} speed={animator.speed:F2} actionSpeed={animator.GetFloat("ActionSpeed"):F2}");
            }
            // Props update before the lock check so they follow and hide even while an action
            // holds the animator.
            UpdateProps();
            if (Animator == null || body == null || Time.time < lockedUntil) return;
            if (Jump()) return;
            Vector3 v = motor != null ? motor.velocity : Vector3.zero;
            v.y = 0f;
            // Speed thresholds scale with the model's world size. Sprinting at 14 with scale 1
            // gives 14/7 = 2, the upper clamp; at scale 2.4 it gives 14/16.8 ≈ 0.83, which is
            // clamped up to 0.9.
            float scale = Model != null ? Model.lossyScale.x : 1f;
            float speed = v.magnitude;
            string target;
            float factor = 1f;
            if (speed < 0.3f)
                target = Idle;
            else if (body.isSprinting)
            {
                target = Sprint;
                factor = Mathf.Clamp(speed / (7f * scale), 0.9f, 2f);
            }
            else
            {
                target = Run;
                factor = Mathf.Clamp(speed / (5f * scale), 0.85f, 1.8f);
            }
            // Idle plays at its own speed; locomotion scales with ground speed.
            animator.speed = target == Idle ? 1f : factor;
            // Frames with an unchanged target only adjust animator.speed; the crossfade fires on
            // change alone.
            if (target == current) return;
            animator.SetFloat("ActionSpeed", 1f);
            animator.CrossFadeInFixedTime(target, 0.15f, 0);
            current = target;
        }

        /// <summary>Props (machine, can) follow their attach points while the move that
        /// uses them plays.</summary>
        private void UpdateProps()
        {
            if (Animator == null) return;
            Follow(propVending, ref machine, PepsiAssets.VendingMachine, current == "Custom_VendingSlam");
            Follow(propCan, ref can, PepsiAssets.PepsiCan, current == "Custom_Puddle" || current == "Custom_PepsiBreak");
        }

        private void Follow(Transform attach, ref GameObject obj, GameObject prefab, bool allowed)
        {
            if (attach == null || prefab == null) return;
            // A prop shows only during its move, while the lock holds, and while its attach bone's
            // x scale is above 0.5, so scaling that bone down in a clip hides it.
            bool show = allowed && attach.localScale.x > 0.5f && Time.time < lockedUntil;
            // Instantiated once on first show and afterwards only toggled; OnDestroy removes it.
            if (show && obj == null) obj = Instantiate(prefab);
            if (obj == null) return;
            if (obj.activeSelf != show) obj.SetActive(show);
            if (show) obj.transform.SetPositionAndRotation(attach.position, attach.rotation);
            // Scaled with the model.
            obj.transform.localScale = Vector3.one * (Model != null ? Model.lossyScale.x : 1f);
        }

        private void OnDestroy()
        {
            if (machine) Destroy(machine);
            if (can) Destroy(can);
        }
    }
}
