// Stand-in for UnityEngine.Animator and its controller types: holds its controller and a playable graph; state machines are not run,
// so no state is entered and no StateMachineBehaviour is found.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public bool loop { get; internal set; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public sealed class Animator : Behaviour
    {
        private Playables.PlayableGraph graph;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public Playables.PlayableGraph playableGraph
        {
            get
            {
                if (graph.data == null)
                    graph = Playables.PlayableGraph.Create();
                return graph;
            }
        }

        // A stable id for a state or parameter name (FNV-1a of its UTF-16 code units).
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (var c in name)
                    hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        /// <summary>
        /// Play is empty here, so no state changes; Unity moves the given layer, or each layer for
        /// -1, to the named state.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }

        public T GetBehaviour<T>() where T : StateMachineBehaviour { return null; }
    }

    public sealed class AnimationEvent
    {
        public string stringParameter { get; set; } = string.Empty;
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public float time { get; set; }
        public AnimationState animationState { get; internal set; }
        public AnimatorStateInfo animatorStateInfo { get; internal set; }
        public AnimatorClipInfo animatorClipInfo { get; internal set; }
        public bool isFiredByLegacy { get { return animationState != null; } }
    }
}
