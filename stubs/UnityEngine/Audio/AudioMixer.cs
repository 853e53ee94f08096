// Stand-in for UnityEngine.Audio mixers: a mixer knows no snapshots (none are loaded headless).
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public AudioMixerSnapshot FindSnapshot(string name) { return null; }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach) { }
    }
}
