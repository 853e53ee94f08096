// Stand-in for UnityEngine.Animations playables: clip and mixer playables and the output to an Animator, as nodes of a PlayableGraph.
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public struct AnimationClipPlayable : IPlayable
    {
        private PlayableHandle handle;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            return new AnimationClipPlayable { handle = graph.data.Add(new PlayableNode { clip = clip }) };
        }

        public PlayableHandle GetHandle() { return handle; }
        public AnimationClip GetAnimationClip() { return handle.node.clip; }
    }

    public struct AnimationMixerPlayable : IPlayable
    {
        private PlayableHandle handle;

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0)
        {
            var mixer = new AnimationMixerPlayable { handle = graph.data.Add(new PlayableNode()) };
            mixer.SetInputCount(inputCount);
            return mixer;
        }

        public PlayableHandle GetHandle() { return handle; }
    }

    public struct AnimationPlayableOutput
    {
        /// <summary>
        /// Nothing is bound here: the Animator is ignored and SetSourcePlayable keeps no source,
        /// whereas Unity's output makes the graph drive that Animator.
        /// </summary>
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) { return new AnimationPlayableOutput(); }

        public void SetSourcePlayable<U>(U value) where U : struct, IPlayable { }
    }
}
