// Stand-in for UnityEngine.Playables: graphs of playables that a hidden ticker advances once a frame while they play
// (clip times move by deltaTime x speed, then each script behaviour's PrepareFrame runs); no pose is evaluated.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { GameTime, Manual }

    public struct FrameData
    {
        public float deltaTime { get; internal set; }
    }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public struct PlayableHandle
    {
        internal PlayableNode node;
    }

    internal sealed class PlayableNode
    {
        public GraphData graph;
        public PlayableBehaviour behaviour;
        public AnimationClip clip;
        public double time;
        public double speed = 1d;
        public bool paused;
        public readonly List<PlayableNode> inputs = new List<PlayableNode>();
        public readonly List<float> weights = new List<float>();
    }

    internal sealed class GraphData
    {
        public readonly List<PlayableNode> nodes = new List<PlayableNode>();
        public DirectorUpdateMode updateMode = DirectorUpdateMode.GameTime;
        public bool playing;
        public bool destroyed;

        public PlayableHandle Add(PlayableNode node)
        {
            node.graph = this;
            nodes.Add(node);
            return new PlayableHandle { node = node };
        }

        public void Tick(float deltaTime)
        {
            // Only clip nodes move their time, so a script playable's GetTime stays where it was
            // set. Unity advances the time of every playing playable.
            foreach (var n in nodes.ToArray())
                if (n.clip != null && !n.paused)
                    n.time += deltaTime * n.speed;
            foreach (var n in nodes.ToArray())
                if (n.behaviour != null && playing && !n.paused)
                    n.behaviour.PrepareFrame(new Playable(new PlayableHandle { node = n }), new FrameData { deltaTime = deltaTime });
        }
    }

    // Advances every playing graph once a frame.
    internal sealed class PlayableGraphTicker : MonoBehaviour
    {
        private static PlayableGraphTicker instance;
        private static readonly List<GraphData> graphs = new List<GraphData>();

        public static void Register(GraphData graph)
        {
            if (!graphs.Contains(graph))
                graphs.Add(graph);
            if (instance == null)
            {
                var go = new GameObject("PlayableGraphTicker");
                Object.DontDestroyOnLoad(go);
                instance = go.AddComponent<PlayableGraphTicker>();
            }
        }

        private void Update()
        {
            graphs.RemoveAll(g => !g.playing || g.destroyed);
            // A Manual graph is never advanced, since no Evaluate is offered here to step it as
            // Unity does.
            foreach (var g in graphs.ToArray())
                if (g.updateMode != DirectorUpdateMode.Manual)
                    g.Tick(Time.deltaTime);
        }
    }

    public struct PlayableGraph
    {
        internal GraphData data;

        public static PlayableGraph Create() { return new PlayableGraph { data = new GraphData() }; }

        public bool IsPlaying() { return data != null && data.playing && !data.destroyed; }

        public void Play()
        {
            if (data == null || data.destroyed)
                return;
            data.playing = true;
            PlayableGraphTicker.Register(data);
        }

        public void Stop()
        {
            if (data != null)
                data.playing = false;
        }

        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
            if (data != null)
                data.updateMode = value;
        }

        public void Destroy()
        {
            if (data == null || data.destroyed)
                return;
            data.playing = false;
            data.destroyed = true;
            foreach (var n in data.nodes)
                if (n.behaviour != null)
                    n.behaviour.OnPlayableDestroy(new Playable(new PlayableHandle { node = n }));
            data.nodes.Clear();
        }

        public void Disconnect<U>(U input, int inputPort) where U : struct, IPlayable
        {
            var node = input.GetHandle().node;
            if (node != null && inputPort < node.inputs.Count)
                node.inputs[inputPort] = null;
        }
    }

    public struct Playable : IPlayable
    {
        private readonly PlayableHandle handle;

        internal Playable(PlayableHandle handle) { this.handle = handle; }

        public PlayableHandle GetHandle() { return handle; }
    }

    /// <summary>
    /// Only OnPlayableDestroy and PrepareFrame are ever called here. Unity also raises
    /// OnGraphStart, OnBehaviourPlay, ProcessFrame and other callbacks.
    /// </summary>
    public abstract class PlayableBehaviour
    {
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
    }

    public struct ScriptPlayable<T> : IPlayable where T : PlayableBehaviour, new()
    {
        private PlayableHandle handle;

        public static ScriptPlayable<T> Create(PlayableGraph graph)
        {
            // No callback runs on the new behaviour, where Unity would call OnPlayableCreate.
            return new ScriptPlayable<T> { handle = graph.data.Add(new PlayableNode { behaviour = new T() }) };
        }

        public PlayableHandle GetHandle() { return handle; }
        public T GetBehaviour() { return (T)handle.node.behaviour; }
    }

    public struct ScriptPlayableOutput
    {
        public static ScriptPlayableOutput Create(PlayableGraph graph, string name) { return new ScriptPlayableOutput(); }

        /// <summary>
        /// Ignores its argument, and the ticker prepares every script node in the graph whether or
        /// not an output reaches it. Unity only processes playables reachable from an output.
        /// </summary>
        public void SetSourcePlayable<U>(U value) where U : struct, IPlayable { }
    }

    public static class PlayableExtensions
    {
        public static void Play<U>(this U playable) where U : struct, IPlayable { playable.GetHandle().node.paused = false; }
        public static void Pause<U>(this U playable) where U : struct, IPlayable { playable.GetHandle().node.paused = true; }
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable { playable.GetHandle().node.time = value; }
        public static double GetTime<U>(this U playable) where U : struct, IPlayable { return playable.GetHandle().node.time; }
        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable { playable.GetHandle().node.speed = value; }
        public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable { return new PlayableGraph { data = playable.GetHandle().node.graph }; }
        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable { return playable.GetHandle().node.inputs.Count; }

        public static void SetInputCount<U>(this U playable, int value) where U : struct, IPlayable
        {
            var node = playable.GetHandle().node;
            while (node.inputs.Count < value)
            {
                node.inputs.Add(null);
                node.weights.Add(0f);
            }
            if (node.inputs.Count > value)
            {
                node.inputs.RemoveRange(value, node.inputs.Count - value);
                node.weights.RemoveRange(value, node.weights.Count - value);
            }
        }

        public static void ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            playable.GetHandle().node.inputs[inputIndex] = sourcePlayable.GetHandle().node;
        }

        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
        {
            playable.GetHandle().node.weights[inputIndex] = weight;
        }
    }
}
