// Stand-in for Unity's Animator: one layer whose states are the controller's clips, played and crossfaded in time; no poses.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate }

    public class AnimationClip : Object
    {
        public AnimationClip(string name, float length) { this.name = name; this.length = length; }
        public float length { get; }
    }

    public class RuntimeAnimatorController : Object
    {
        private readonly AnimationClip[] clips;
        public RuntimeAnimatorController(params AnimationClip[] clips) { this.clips = clips; }
        // The float parameter that multiplies the states' speed.
        internal string speedParameter;
        public AnimationClip[] animationClips => (AnimationClip[])clips.Clone();
        internal AnimationClip Clip(int hash) => clips.FirstOrDefault(c => Animator.StringToHash(c.name) == hash);
    }

    public struct AnimatorStateInfo
    {
        private readonly string state;
        private readonly float time, clipLength;
        internal AnimatorStateInfo(AnimationClip clip, float time) { state = clip.name; this.time = time; clipLength = clip.length; }
        public bool IsName(string name) => name == state;
        public float normalizedTime => clipLength > 0f ? time / clipLength : 0f;
    }

    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController controller;
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        // Runtime state (not kept by Instantiate, as in Unity): current and next state, their clip times in seconds.
        private AnimationClip current, next;
        private float time, nextTime, fadeLeft;

        public RuntimeAnimatorController runtimeAnimatorController { get => controller; set { controller = value; current = next = null; } }
        [field: SerializeField] public bool applyRootMotion { get; set; }
        [field: SerializeField] public AnimatorCullingMode cullingMode { get; set; }
        [field: SerializeField] public float speed { get; set; } = 1f;
        public string currentStateName => current?.name;

        // Unity's state and parameter ids: CRC-32 of the UTF-8 name.
        public static int StringToHash(string name)
        {
            uint c = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            }
            return unchecked((int)~c);
        }

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        private float StateSpeed => floats.TryGetValue(controller?.speedParameter ?? "", out var a) ? a : 1f;
        public bool HasState(int layer, int stateID) => controller?.Clip(stateID) != null;

        private AnimationClip Find(string stateName)
        {
            AnimationClip c = controller?.Clip(StringToHash(stateName));
            if (c == null) Debug.LogWarning("Animator.GotoState: State could not be found");
            return c;
        }

        public void Play(string stateName, int layer, float normalizedTime) { if (Find(stateName) is AnimationClip c) Set(c, normalizedTime * c.length); }
        private void Set(AnimationClip c, float t) { current = c; time = t; next = null; fadeLeft = 0f; }

        // The new state is the next one for the fade, then becomes current; a fade under way is cut to its target.
        // The offset is in seconds of the state playing at its speed parameter: 0.25 s at x2 is 0.5 s into the clip.
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer, float fixedTimeOffset = 0f)
        {
            AnimationClip c = Find(stateName);
            if (c == null) return;
            if (next != null) { current = next; time = nextTime; }
            float at = fixedTimeOffset * StateSpeed;
            if (current == null || fixedTransitionDuration <= 0f) Set(c, at);
            else { next = c; nextTime = at; fadeLeft = fixedTransitionDuration; }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => current != null ? new AnimatorStateInfo(current, time) : default;
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => next != null ? new AnimatorStateInfo(next, nextTime) : default;

        // States advance by deltaTime x speed x the controller's speed parameter (1 when unset); a fade by deltaTime x speed.
        private void Update()
        {
            if (controller == null) return;
            float dt = Time.deltaTime * speed, states = dt * StateSpeed;
            if (current != null) time += states;
            if (next == null) return;
            nextTime += states;
            if ((fadeLeft -= dt) <= 0f) { current = next; time = nextTime; next = null; }
        }
    }
}
