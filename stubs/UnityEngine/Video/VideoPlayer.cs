// Stand-in for UnityEngine.Video.VideoPlayer: no video decoder headless, so preparing never completes and nothing plays.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

#pragma warning disable 67 // never raised: nothing is prepared or played
        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
#pragma warning restore 67

        public string url { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool isPrepared { get { return false; } }

        public void Prepare() { }
        public void Play() { }
        public void Stop() { }
    }
}
