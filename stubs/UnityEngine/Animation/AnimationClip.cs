// Stand-in for UnityEngine.AnimationClip, AnimationState and the legacy Animation component: clips carry their length and looping; nothing is sampled.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Motion : Object { }

    public sealed class AnimationClip : Motion
    {
        public float length { get; set; }
        public bool isLooping { get; set; }
    }

    public sealed class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public float time { get; set; }
    }

    public sealed class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public bool playAutomatically { get; set; } = true;
        public AnimationClip clip { get; set; }

        // The state of the named clip, or null when the component has no such clip.
        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (!states.TryGetValue(name, out state) && clip != null && clip.name == name)
                    states[name] = state = new AnimationState { clip = clip, name = name };
                return state;
            }
        }
    }
}
