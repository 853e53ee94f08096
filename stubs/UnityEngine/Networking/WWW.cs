// Stand-in for UnityEngine.WWW: no network is reached; every request is done at once with an error, no bytes and a blank texture.
namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        public WWW(string url)
        {
            this.url = url;
        }

        public string url { get; private set; }
        public bool isDone { get { return true; } }
        public string error { get { return "Cannot connect to destination host"; } }
        public byte[] bytes { get { return new byte[0]; } }
        public Texture2D texture { get { return new Texture2D(8, 8); } }

        public override bool keepWaiting { get { return false; } }
    }
}
