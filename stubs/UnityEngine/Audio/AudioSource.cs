// Stand-in for UnityEngine.AudioSource and AudioClip: hold their settings; no sound is played.
namespace UnityEngine
{
    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public bool mute { get; set; }
    }
}
