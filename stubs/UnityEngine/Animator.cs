// Stand-in for Unity's Animator: one layer whose states are the controller's clips, played and crossfaded in time; no poses.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public class AnimationClip : Object
    {
        [SerializeField] private float clipLength;
        public AnimationClip() { }
        public AnimationClip(string name, float length) { this.name = name; clipLength = length; }
        public float length => clipLength;
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] clips = new AnimationClip[0];
        public RuntimeAnimatorController() { }
        public RuntimeAnimatorController(params AnimationClip[] clips) { this.clips = clips ?? new AnimationClip[0]; }
        public AnimationClip[] animationClips => (AnimationClip[])clips.Clone();
        internal AnimationClip Clip(string state)
        {
            foreach (var c in clips) if (c != null && (c.name == state || "Base Layer." + c.name == state)) return c;
            return null;
        }
        internal AnimationClip Clip(int hash)
        {
            foreach (var c in clips) if (c != null && (Animator.StringToHash(c.name) == hash || Animator.StringToHash("Base Layer." + c.name) == hash)) return c;
            return null;
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string state;
        private readonly float time, clipLength;
        internal AnimatorStateInfo(string state, float time, float length) { this.state = state; this.time = time; clipLength = length; }
        public bool IsName(string name) => state != null && (name == state || name == "Base Layer." + state);
        public float normalizedTime => clipLength > 0f ? time / clipLength : 0f;
        public float length => clipLength;
        public int shortNameHash => state == null ? 0 : Animator.StringToHash(state);
        public int fullPathHash => state == null ? 0 : Animator.StringToHash("Base Layer." + state);
    }

    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController controller;
        [SerializeField] private bool rootMotion;
        [SerializeField] private AnimatorCullingMode culling;
        [SerializeField] private float playbackSpeed = 1f;
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        // Runtime state (not kept by Instantiate, as in Unity): current and next state, their clip times in seconds.
        private AnimationClip current, next;
        private float time, nextTime, fadeLeft;

        public RuntimeAnimatorController runtimeAnimatorController { get => controller; set { controller = value; current = next = null; } }
        public bool applyRootMotion { get => rootMotion; set => rootMotion = value; }
        public AnimatorCullingMode cullingMode { get => culling; set => culling = value; }
        public float speed { get => playbackSpeed; set => playbackSpeed = value; }
        public string currentStateName => current?.name;

        // Unity's state and parameter ids: CRC-32 of the UTF-8 name.
        private static readonly uint[] crc = MakeCrc();
        private static uint[] MakeCrc()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++) { uint c = i; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[i] = c; }
            return t;
        }
        public static int StringToHash(string name)
        {
            uint c = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? "")) c = crc[(c ^ b) & 0xFF] ^ (c >> 8);
            return unchecked((int)~c);
        }

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        private float StateSpeed => floats.TryGetValue("ActionSpeed", out var a) ? a : 1f;
        public bool HasState(int layer, int stateID) => layer == 0 && controller != null && controller.Clip(stateID) != null;

        private AnimationClip Find(string stateName, int layer)
        {
            AnimationClip c = layer <= 0 && controller != null ? controller.Clip(stateName) : null;
            if (c == null) Debug.LogWarning("Animator.GotoState: State could not be found");
            return c;
        }

        // normalizedTime -infinity: from the start, or on where it is when the state already plays.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            AnimationClip c = Find(stateName, layer);
            if (c == null) return;
            if (float.IsNegativeInfinity(normalizedTime)) time = c == current && next == null ? time : 0f;
            else time = normalizedTime * c.length;
            current = c;
            next = null;
            fadeLeft = 0f;
        }

        // The new state is the next one for the fade, then becomes current; a fade under way is cut to its target.
        // The offset is in seconds of the state playing at its speed ("ActionSpeed"): 0.25 s at x2 is 0.5 s into the clip.
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            AnimationClip c = Find(stateName, layer);
            if (c == null) return;
            if (next != null) { current = next; time = nextTime; }
            float at = fixedTimeOffset * StateSpeed;
            if (current == null || fixedTransitionDuration <= 0f) { current = c; time = at; next = null; fadeLeft = 0f; return; }
            next = c;
            nextTime = at;
            fadeLeft = fixedTransitionDuration;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            layerIndex == 0 && current != null ? new AnimatorStateInfo(current.name, time, current.length) : default;
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) =>
            layerIndex == 0 && next != null ? new AnimatorStateInfo(next.name, nextTime, next.length) : default;

        // States advance by deltaTime x speed x the "ActionSpeed" parameter (1 when unset); a fade by deltaTime x speed.
        private void Update()
        {
            if (controller == null) return;
            float dt = Time.deltaTime * playbackSpeed, states = dt * StateSpeed;
            if (current != null) time += states;
            if (next == null) return;
            nextTime += states;
            fadeLeft -= dt;
            if (fadeLeft > 0f) return;
            current = next; time = nextTime; next = null;
        }
    }
}
