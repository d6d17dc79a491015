// Stand-in for Unity's UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController, AnimationClip and AnimationEvent (engine stand-in, no skinning): trigger-started states that play a clip, fire its events and return to the default state.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public float floatParameter { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        private readonly float clipLength;
        private readonly List<AnimationEvent> clipEvents = new List<AnimationEvent>();

        // Built by the host (the scene's clip assets): a name and a length in seconds.
        public AnimationClip(string name, float length)
        {
            this.name = name;
            clipLength = length;
        }

        public float length
        {
            get { return clipLength; }
        }

        // A copy, sorted by time, as Unity returns it.
        public AnimationEvent[] events
        {
            get { return clipEvents.ToArray(); }
        }

        public void AddEvent(AnimationEvent evt)
        {
            var index = clipEvents.Count;
            while (index > 0 && clipEvents[index - 1].time > evt.time)
                index--;
            clipEvents.Insert(index, evt);
        }
    }

    // An animator controller asset, shared by every animator (and copy) that uses it: a default state
    // and, per trigger, the state the trigger starts and the clip that state plays once.
    public class RuntimeAnimatorController : Object
    {
        internal readonly string DefaultState;
        internal readonly int[] TriggerHashes;
        internal readonly string[] StateNames;
        internal readonly AnimationClip[] StateClips;
        private readonly List<AnimationClip> clips = new List<AnimationClip>();

        public RuntimeAnimatorController(string defaultState,
            params (string trigger, string state, AnimationClip clip)[] triggerStates)
        {
            // Unity sets no such limit on triggers; here each trigger needs one bit of the 64-bit
            // pending mask.
            if (triggerStates.Length > 64)
                throw new ArgumentException("At most 64 triggers");
            DefaultState = defaultState;
            TriggerHashes = new int[triggerStates.Length];
            StateNames = new string[triggerStates.Length];
            StateClips = new AnimationClip[triggerStates.Length];
            for (var i = 0; i < triggerStates.Length; i++)
            {
                TriggerHashes[i] = Animator.StringToHash(triggerStates[i].trigger);
                StateNames[i] = triggerStates[i].state;
                StateClips[i] = triggerStates[i].clip;
                if (triggerStates[i].clip != null && !clips.Contains(triggerStates[i].clip))
                    clips.Add(triggerStates[i].clip);
            }
        }

        // The distinct clips in the order their triggers were given.
        public AnimationClip[] animationClips
        {
            get { return clips.ToArray(); }
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string stateName;
        private readonly float stateLength;
        private readonly float stateTime;

        internal AnimatorStateInfo(string name, float length, float time)
        {
            stateName = name;
            stateLength = length;
            stateTime = time;
        }

        public float length
        {
            get { return stateLength; }
        }

        public float normalizedTime
        {
            get { return stateLength > 0f ? stateTime / stateLength : 0f; }
        }

        public bool IsName(string name)
        {
            return stateName != null && (name == stateName || name == "Base Layer." + stateName);
        }
    }

    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController controller;
        [SerializeField] private float playSpeed = 1f;

        // Runtime state, value types only: the playing trigger row (-1 = default state), its time,
        // whether it has just started, and the set triggers (a bit per row).
        private int current = -1;
        private float stateTime;
        private bool fresh;
        private ulong pending;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set
            {
                controller = value;
                current = -1;
                stateTime = 0f;
                pending = 0;
            }
        }

        public float speed
        {
            get { return playSpeed; }
            set { playSpeed = value; }
        }

        // CRC-32 of the UTF-8 name.
        public static int StringToHash(string name)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }

            return (int)~crc;
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        /// <summary>
        /// A hash that no trigger row has is ignored silently, whereas Unity logs a warning that
        /// the parameter does not exist.
        /// </summary>
        public void SetTrigger(int id)
        {
            var row = Row(id);
            if (row >= 0)
                pending |= 1UL << row;
        }

        public void ResetTrigger(string name)
        {
            ResetTrigger(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            var row = Row(id);
            if (row >= 0)
                pending &= ~(1UL << row);
        }

        /// <summary>
        /// The layer index is ignored, and the default state reports length 0, unlike Unity, which
        /// gives the length of that state's clip.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (controller == null)
                return new AnimatorStateInfo();
            if (current < 0)
                return new AnimatorStateInfo(controller.DefaultState, 0f, 0f);
            var clip = controller.StateClips[current];
            return new AnimatorStateInfo(controller.StateNames[current], clip != null ? clip.length : 0f, stateTime);
        }

        // States switch at once: never in a transition.
        public bool IsInTransition(int layerIndex)
        {
            // Unity returns true while a transition with a duration is blending.
            return false;
        }

        // Advances every enabled animator (with a controller) on an active object; called once per frame after Update.
        internal static void UpdateAll(float deltaTime)
        {
            var animators = new List<Animator>();
            foreach (var go in new List<GameObject>(Engine.Objects))
            {
                if (go && go.activeInHierarchy)
                    animators.AddRange(go.GetComponents<Animator>());
            }

            foreach (var animator in animators)
            {
                if (animator.IsPlaying)
                    animator.Advance(deltaTime);
            }
        }

        private bool IsPlaying
        {
            get { return this && enabled && gameObject.activeInHierarchy && controller != null; }
        }

        private int Row(int id)
        {
            return controller != null ? Array.IndexOf(controller.TriggerHashes, id) : -1;
        }

        private void Advance(float deltaTime)
        {
            if (pending != 0)
            {
                var row = 0;
                while ((pending & (1UL << row)) == 0)
                    row++;
                pending &= ~(1UL << row);
                current = row;
                stateTime = 0f;
                fresh = true;
            }

            var from = stateTime;
            stateTime += deltaTime * playSpeed;
            if (current < 0)
                return;

            var clip = controller.StateClips[current];
            var length = clip != null ? clip.length : 0f;
            var ended = stateTime >= length;
            var to = ended ? length : stateTime;
            if (clip != null)
            {
                foreach (var evt in clip.events)
                {
                    // Only the function name is sent and floatParameter is never passed, unlike
                    // Unity, which hands it to a receiver that takes a float.
                    if ((fresh ? evt.time >= from : evt.time > from) && evt.time <= to && IsPlaying)
                        Engine.Send(gameObject, evt.functionName);
                }
            }

            fresh = false;
            if (ended)
            {
                current = -1;
                stateTime = 0f;
            }
        }
    }
}
