/*
 * Builds an animated GIF on disk from a sequence of messages. A start message configures the
 * reused GifEncoder and opens the output file. Each add-frame message appends one frame and times
 * the encoder call. A finish message closes the file and can log a summary or open the result.
 * IsEncoding enforces this order: adding or finishing without a prior start only logs an error.
 */
namespace Melvezo
{
    using System.Diagnostics;
    using UnityEngine;
    using Moments.Encoder;
    using Debug = UnityEngine.Debug;

    public class AniGifEncodeModule : Module
    {
        public class StartEncodingCall : MessageBase
        {
            public string FilePath;
            public int FrameRate;
            public int Repeat = -1;
            public int Quality = 10;
        }

        public class AddFrameCall : MessageBase
        {
            public GifFrame Frame;
        }

        public class FinishEncodingCall : MessageBase
        {
            public bool ShowInfo;
            public bool OpenFile;
        }

        public class EncodingCompleted : MessageBase
        {
            public int FrameCount;
        }

        private string filePath;
        private int frameCount;
        /// <summary>
        /// Sums only the milliseconds spent inside encoder.AddFrame since the last start, so frame
        /// capture time is excluded.
        /// </summary>
        private long totalEncodingTime;

        private GifEncoder encoder = new GifEncoder();
        private Stopwatch stopwatch = new Stopwatch();

        public bool IsEncoding { get; private set; }

        public override void OnRegistered()
        {
        }

        public override void OnUnregistering()
        {
        }

        [Handler]
        private void Handler(StartEncodingCall msg)
        {
            encoder.SetRepeat(msg.Repeat);
            encoder.SetQuality(msg.Quality);
            encoder.SetFrameRate(msg.FrameRate);
            // Size is reset on every start because the same encoder instance serves every run.
            encoder.ResetSize();

            filePath = msg.FilePath;

            PathEx.AssurePath(filePath);
            encoder.Start(filePath);

            frameCount = 0;
            totalEncodingTime = 0;
            IsEncoding = true;
        }

        [Handler]
        private void Handler(AddFrameCall msg)
        {
            if (!IsEncoding)
            {
                Debug.LogError("AniGifEncodeModule.Handler(): Currently not encoding");
                return;
            }

            // Reset before Start so ElapsedMilliseconds covers just this frame; it truncates, so a
            // frame under 1 ms adds 0.
            stopwatch.Reset();
            stopwatch.Start();

            encoder.AddFrame(msg.Frame);

            stopwatch.Stop();
            ++frameCount;
            totalEncodingTime += stopwatch.ElapsedMilliseconds;

            // Despite its name, this goes out after every frame and carries the count added so
            // far.
            Cord.DispatchTo(null, new EncodingCompleted { FrameCount = frameCount });
        }

        [Handler]
        private void Handler(FinishEncodingCall msg)
        {
            if (!IsEncoding)
            {
                Debug.LogError("AniGifEncodeModule.Handler(): Currently not encoding");
                return;
            }

            encoder.Finish();
            // Cleared after Finish, so later add or finish calls only log errors until the next
            // start.
            IsEncoding = false;

            if (msg.ShowInfo)
                Debug.Log(string.Format("Encoding Finished: {0} / Frames: {1} / {2:F1}s", filePath, frameCount, totalEncodingTime / 1000.0f));

            if (msg.OpenFile)
            {
                // OpenFile has effect only on Windows, where shell execution opens the file with
                // its associated application.
                if (UnityPlatform.Kind == PlatformKind.Windows)
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = filePath,
                        UseShellExecute = true
                    });
                }
            }
        }
    }
}
