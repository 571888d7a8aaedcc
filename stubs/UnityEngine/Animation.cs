// Stand-in for Unity's legacy Animation (Animation, AnimationState, AnimationClip, AnimationEvent), written for this project: no curves, but clip times, wrap modes and events run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Plays named clips. Each clip has a state whose time advances every frame while the state is enabled;
    /// events whose time is crossed call the method named by the event on the scripts of this GameObject.
    /// </summary>
    public class Animation : Behaviour, IEnumerable
    {
        /// <summary>The default clip, played by Play() and, with playAutomatically, when the animation first runs.</summary>
        public AnimationClip clip;

        public bool playAutomatically = true;

        /// <summary>The clips this animation holds; their names are the state names.</summary>
        public List<AnimationClip> clips = new List<AnimationClip>();

        [NonSerialized]
        private List<AnimationState> states;

        /// <summary>The states, built from the clips the first time they are needed (then the default clip plays if playAutomatically).</summary>
        private List<AnimationState> States
        {
            get
            {
                if (states == null)
                {
                    states = new List<AnimationState>();
                    foreach (AnimationClip each in clips)
                    {
                        if (each != null)
                            SetState(each.name, each);
                    }
                    if (clip != null && FindState(clip.name) == null)
                        SetState(clip.name, clip);
                    if (playAutomatically && clip != null)
                        Play(clip.name);
                }
                return states;
            }
        }

        private AnimationState FindState(string stateName)
        {
            return States.Find(x => x.name == stateName);
        }

        private void SetState(string stateName, AnimationClip stateClip)
        {
            AnimationState state = new AnimationState(this, stateName, stateClip);
            int index = States.FindIndex(x => x.name == stateName);
            if (index < 0)
                States.Add(state);
            else
                States[index] = state;
        }

        public AnimationState this[string name]
        {
            get { return FindState(name); }
        }

        /// <summary>Adds the clip under newName (replacing a state of that name); the clip is stored under that name.</summary>
        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
                return;
            AnimationClip named = clip.name == newName ? clip : clip.CopyNamed(newName);
            clips.RemoveAll(x => x != null && x.name == newName);
            clips.Add(named);
            SetState(newName, named);
        }

        /// <summary>Plays the default clip.</summary>
        public bool Play()
        {
            if (clip == null)
                return false;
            return Play(clip.name, PlayMode.StopSameLayer);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        /// <summary>
        /// Stops the other states (all of them, or those of the same layer) and enables the named state;
        /// a state that is already playing keeps its time, one that is not starts from 0.
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState other in States.ToArray())
            {
                if (other == state)
                    continue;
                if (mode == PlayMode.StopAll || other.layer == state.layer)
                    other.Stop();
            }
            if (!state.enabled)
                state.time = 0f;
            state.enabled = true;
            state.weight = 1f;
            return true;
        }

        /// <summary>Stops every state and rewinds it.</summary>
        public void Stop()
        {
            foreach (AnimationState state in States.ToArray())
                state.Stop();
        }

        /// <summary>Applies the states at their current times. Clips here carry no curves, so there is no pose to write.</summary>
        public void Sample()
        {
        }

        public IEnumerator GetEnumerator()
        {
            return States.ToArray().GetEnumerator();
        }

        /// <summary>Advances the enabled states by the frame's scaled time and fires their events.</summary>
        internal override void EngineUpdate()
        {
            foreach (AnimationState state in States.ToArray())
            {
                if (this == null)
                    return;
                if (state.enabled && states.Contains(state))
                    state.Advance(Time.deltaTime * state.speed);
            }
        }

        /// <summary>Calls the event's function on every script of this GameObject that has it (as animation events do in Unity).</summary>
        internal void FireEvent(AnimationEvent animationEvent)
        {
            bool received = false;
            foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>())
            {
                if (script == null)
                    continue;
                MethodInfo method;
                object[] arguments;
                if (!FindReceiver(script.GetType(), animationEvent, out method, out arguments))
                    continue;
                received = true;
                try
                {
                    method.Invoke(script, arguments);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogError(e.InnerException);
                }
            }
            if (!received)
                Debug.LogError("'" + name + "' AnimationEvent '" + animationEvent.functionName + "' has no receiver! Are you missing a component?");
        }

        private static bool FindReceiver(Type type, AnimationEvent animationEvent, out MethodInfo method, out object[] arguments)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (MethodInfo candidate in type.GetMethods(flags))
                {
                    if (candidate.Name != animationEvent.functionName)
                        continue;
                    ParameterInfo[] parameters = candidate.GetParameters();
                    if (parameters.Length == 0)
                    {
                        method = candidate;
                        arguments = null;
                        return true;
                    }
                    if (parameters.Length != 1)
                        continue;
                    Type parameterType = parameters[0].ParameterType;
                    object argument;
                    if (parameterType == typeof(string))
                        argument = animationEvent.stringParameter;
                    else if (parameterType == typeof(float))
                        argument = animationEvent.floatParameter;
                    else if (parameterType == typeof(int))
                        argument = animationEvent.intParameter;
                    else if (parameterType.IsEnum)
                        argument = Enum.ToObject(parameterType, animationEvent.intParameter);
                    else if (parameterType == typeof(AnimationEvent))
                        argument = animationEvent;
                    else if (typeof(Object).IsAssignableFrom(parameterType))
                        argument = parameterType.IsInstanceOfType(animationEvent.objectReferenceParameter) ? animationEvent.objectReferenceParameter : null;
                    else
                        continue;
                    method = candidate;
                    arguments = new object[] { argument };
                    return true;
                }
            }
            method = null;
            arguments = null;
            return false;
        }
    }

    /// <summary>
    /// The playing state of one clip in an Animation. time runs on without bound for looping modes
    /// (normalizedTime goes past 1), as in Unity; Once stops and rewinds at the end.
    /// </summary>
    public class AnimationState
    {
        private readonly Animation owner;
        private float stateTime;
        // When set, the next advance also fires events lying exactly at the current time
        // (the state was just started or moved).
        private bool includeCurrentTime = true;
        // Changes whenever the state is moved or stopped from outside, so an advance can tell that an
        // event handler has moved it.
        private int version;
        private bool stateEnabled;

        public string name;
        public AnimationClip clip;
        public float speed = 1f;
        public float weight;
        public int layer;
        public WrapMode wrapMode;

        internal AnimationState(Animation owner, string name, AnimationClip clip)
        {
            this.owner = owner;
            this.name = name;
            this.clip = clip;
            wrapMode = clip.wrapMode;
        }

        public float length
        {
            get { return clip.length; }
        }

        public bool enabled
        {
            get { return stateEnabled; }
            set
            {
                if (value == stateEnabled)
                    return;
                if (value)
                    includeCurrentTime = true;
                stateEnabled = value;
                version++;
            }
        }

        public float time
        {
            get { return stateTime; }
            set
            {
                if (value == stateTime)
                    return;
                stateTime = value;
                includeCurrentTime = true;
                version++;
            }
        }

        public float normalizedTime
        {
            get { return length != 0f ? stateTime / length : 0f; }
            set { time = value * length; }
        }

        internal void Stop()
        {
            stateEnabled = false;
            stateTime = 0f;
            includeCurrentTime = true;
            version++;
        }

        private WrapMode EffectiveWrapMode
        {
            get
            {
                if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever)
                    return wrapMode;
                return WrapMode.Once;
            }
        }

        /// <summary>Moves the time by delta, fires the events crossed in order, and ends a Once state at its end.</summary>
        internal void Advance(float delta)
        {
            float from = stateTime;
            float to = stateTime + delta;
            bool inclusive = includeCurrentTime;
            WrapMode mode = EffectiveWrapMode;
            float clipLength = length;

            stateTime = to;
            includeCurrentTime = false;
            int startVersion = version;

            foreach (KeyValuePair<float, AnimationEvent> occurrence in Occurrences(from, to, inclusive, mode, clipLength))
            {
                owner.FireEvent(occurrence.Value);
                if (owner == null || version != startVersion || !stateEnabled)
                    return;
            }

            if (mode == WrapMode.Once && ((delta > 0f && to >= clipLength) || (delta < 0f && to <= 0f)))
                Stop();
        }

        /// <summary>The events met when the state's time goes from 'from' to 'to', with the time at which each is met, in play order.</summary>
        private List<KeyValuePair<float, AnimationEvent>> Occurrences(float from, float to, bool inclusive, WrapMode mode, float clipLength)
        {
            List<KeyValuePair<float, AnimationEvent>> found = new List<KeyValuePair<float, AnimationEvent>>();
            if (clip.events == null || clip.events.Count == 0)
                return found;
            bool forward = to >= from;
            float low = forward ? from : to;
            float high = forward ? to : from;
            bool repeating = (mode == WrapMode.Loop || mode == WrapMode.PingPong) && clipLength > 0f;
            int firstCycle = repeating ? (int)Math.Floor(low / clipLength) : 0;
            int lastCycle = repeating ? (int)Math.Floor(high / clipLength) : 0;
            for (int cycle = firstCycle; cycle <= lastCycle; cycle++)
            {
                foreach (AnimationEvent animationEvent in clip.events)
                {
                    if (animationEvent == null)
                        continue;
                    float local = animationEvent.time;
                    if (repeating && mode == WrapMode.PingPong && (cycle & 1) != 0)
                        local = clipLength - local;
                    float at = repeating ? cycle * clipLength + local : local;
                    // Ping-pong turns at the ends: an event there is met once, at the end of the cycle before.
                    if (repeating && mode == WrapMode.PingPong && at == cycle * clipLength && cycle != firstCycle)
                        continue;
                    bool inside = forward
                        ? (at > from || (inclusive && at == from)) && at <= to
                        : (at < from || (inclusive && at == from)) && at >= to;
                    if (inside)
                        found.Add(new KeyValuePair<float, AnimationEvent>(at, animationEvent));
                }
            }
            // OrderBy is stable, so events that share a time keep the clip's order.
            return forward ? found.OrderBy(x => x.Key).ToList() : found.OrderByDescending(x => x.Key).ToList();
        }
    }

    /// <summary>An animation asset: its length in seconds, its wrap mode and its events (data fields).</summary>
    public class AnimationClip : Object
    {
        public float length;
        public WrapMode wrapMode;
        public List<AnimationEvent> events = new List<AnimationEvent>();

        internal AnimationClip CopyNamed(string newName)
        {
            AnimationClip copy = new AnimationClip();
            copy.name = newName;
            copy.length = length;
            copy.wrapMode = wrapMode;
            copy.events = events;
            return copy;
        }
    }

    /// <summary>A call made when a clip's time reaches 'time': functionName with one of the parameters as its argument.</summary>
    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }
}
