/*
 * Records a camera's output as an animated GIF by capturing rendered frames and passing their
 * pixels to an encoder module that runs inside a separate Cord. StartRecording lazily starts the
 * Cord, creates a frame texture of Options.Size, sends a start-encoding call with a unique .gif
 * path and enables RenderImageAssistant on the camera. Each Rendered message first copies the
 * image through to its destination, then, at most FrameRate times per second of real time, draws
 * Options.Area of it into the frame texture and sends the pixels as a new frame. StopRecording
 * sends the finish call and frees the texture, after which EncodingCompleted messages can be
 * logged as a percentage of the frames captured.
 */
namespace Melvezo
{
    using Moments.Encoder;
    using UnityEngine;
    using UnityEngine.Rendering;
    using Debug = UnityEngine.Debug;
    using Graphics = UnityEngine.Graphics;

    public class AniGifModule : Module
    {
        public const string DEFAULT_SAVE_DIRECTORY = "Screenshots/AniGif";
        public const string DEFAULT_SAVE_NAME = "Ani";

        public bool IsRecording { get; private set; }

        public int RecordedFrame { get { return this.frameCount; } }

        /// <summary>
        /// Elapsed real time between the time taken at the first capture and the time stored at the
        /// latest capture.
        /// </summary>
        public float RecordedTime
        {
            get { return this.lastFrameCaptureTime - this.captureStartTime; }
        }

        public string SaveFileFolder = DEFAULT_SAVE_DIRECTORY;

        public string SaveFileName = DEFAULT_SAVE_NAME;

        /// <summary>
        /// Quality, FrameRate and Repeat go straight to the encoder; Size is the pixel size of
        /// every GIF frame and Area picks the part of the camera image, in texture coordinates,
        /// that is stretched onto it.
        /// </summary>
        public class Options
        {
            public int Quality = 10;
            public int FrameRate = 15;
            public int Repeat;

            public PointI Size;
            public RectF Area;
            public float EncodingProgressPeriod = 4f;
            public bool LogEncodingProgress = false;
        }

        /// <summary>
        /// Cord that hosts the encoder module; Polling is turned off before the module is
        /// registered.
        /// </summary>
        private class EncodingCord : Cord
        {
            protected override void OnInitialize()
            {
                Polling = false;
                RegisterModule(new AniGifEncodeModule(), ModulePriority.Default);
            }
        }

        private Camera targetCamera;
        private Options opt;

        private float captureStartTime;
        private float lastFrameCaptureTime;

        private int frameCount = 0;

        private TimeTracker progressTracker;

        private Material blitMat;
        private Texture2D frameTex;
        /// <summary>
        /// Created by the first StartRecording and reused by later recordings until OnUnregistering
        /// sends it a StopCall.
        /// </summary>
        private Cord cord;

        public AniGifModule()
        { }

        public override void OnRegistered()
        {
            PrepareBlitMaterial();
        }

        /// <summary>
        /// Ends an active recording without opening the file before stopping the Cord, so the
        /// finish call is dispatched while the Cord still runs.
        /// </summary>
        public override void OnUnregistering()
        {
            if (this.IsRecording)
            {
                StopRecording(false);
            }

            if (this.cord != null)
            {
                var stopCall = new Cord.StopCall();
                Cord.DispatchTo(this.cord, stopCall);

                this.cord = null;
            }

            Smart.Cleanup(ref this.blitMat);
        }

        /// <summary>
        /// The Cord must exist before the start call is dispatched and the texture must exist
        /// before capture is enabled, which is why both Prepare calls come first.
        /// </summary>
        public void StartRecording(Camera camera, Options options)
        {
            this.targetCamera = camera;
            this.opt = options;

            PrepareEncoder();
            PrepareTexture();

            // command
            var call = new AniGifEncodeModule.StartEncodingCall();
            call.FilePath = PathEx.AssureUniqueFilePath(UnityPath.ProjectToFullPath(this.SaveFileFolder), this.SaveFileName, ".gif");
            call.Quality = this.opt.Quality;
            call.FrameRate = this.opt.FrameRate;
            call.Repeat = this.opt.Repeat;
            Cord.DispatchTo(this.cord, call);

            this.IsRecording = true;
            // Zero marks that no frame has been captured yet; the Rendered handler uses it to take
            // the start time and reset the frame count.
            this.lastFrameCaptureTime = 0f;

            RenderImageAssistant.Enable(this.targetCamera, this);
        }

        /// <summary>
        /// Capture is switched off before the frame texture is freed, because the Rendered handler
        /// reads frameTex.
        /// </summary>
        public void StopRecording(bool openFile)
        {
            this.IsRecording = false;
            RenderImageAssistant.Disable(this.targetCamera, false);

            var call = new AniGifEncodeModule.FinishEncodingCall();
            call.ShowInfo = true;
            call.OpenFile = openFile;
            Cord.DispatchTo(this.cord, call);

            CleanupTexture();

            this.targetCamera = null;

            // Started here so that the EncodingCompleted handler can rate-limit its progress logs
            // after recording ends.
            this.progressTracker = TimeTracker.Create(this.opt.EncodingProgressPeriod, ClockType.UnityFrameTime);
        }

        [Handler]
        private void Handler(RenderImageAssistant.Rendered msg)
        {
            // force blit original rendertexture to back buffer
            this.blitMat.SetTexture("_MainTex", msg.Source);
            // Done on every render, captured or not, so the camera image still reaches its
            // destination.
            Graphics.Blit(msg.Source, msg.Dest, this.blitMat);

            // early out for frame rate
            var frameLifeSpan = 1f / this.opt.FrameRate;
            // With FrameRate 15 each frame lives 1/15 ≈ 0.0667 s, so a render less than that long
            // after the last capture returns here without capturing.
            var nextTimeToCapture = this.lastFrameCaptureTime + frameLifeSpan;
            var now = TimeEx.RealtimeSinceStartup;
            if (now < nextTimeToCapture)
            {
                return;
            }

            if (this.lastFrameCaptureTime == 0f)
            {
                // first frame
                this.lastFrameCaptureTime = nextTimeToCapture;

                this.captureStartTime = TimeEx.RealtimeSinceStartup;
                this.frameCount = 0;
            }
            else
            {
                // next frame
                this.lastFrameCaptureTime = now;
            }

            // make tex
            var captureRT = RenderTexture.GetTemporary(this.opt.Size.x, this.opt.Size.y, 0, msg.Source.format);
            // Draws the chosen Area into a temporary render texture of Options.Size and reads it
            // back into frameTex.
            BlitToFrameTexture(msg.Source, captureRT);

            // this must be called after BlitToFrameTexture(),
            //  BlitToFrameTexture() contains Texture2D.ReadPixel() call so that
            //   its return texture must be the last command of this frame (end of this frame)
            RenderTexture.ReleaseTemporary(captureRT);

            // request
            var call = new AniGifEncodeModule.AddFrameCall();
            // Pixels are read from frameTex as Color32 and sent with its width and height as one
            // GIF frame.
            call.Frame = new GifFrame();
            call.Frame.Width = this.frameTex.width;
            call.Frame.Height = this.frameTex.height;
            call.Frame.Data = this.frameTex.GetPixels32();
            Cord.DispatchTo(this.cord, call);

            this.frameCount++;
        }

        /// <summary>
        /// Logs only after recording has stopped, when LogEncodingProgress is set and the tracker
        /// reports its period over.
        /// </summary>
        [Handler]
        private void Handler(AniGifEncodeModule.EncodingCompleted msg)
        {
            if (this.IsRecording)
                return;
            if (!this.opt.LogEncodingProgress)
                return;

            if (this.progressTracker.IsPeriodOver)
            {
                // For example 30 encoded frames out of 120 captured gives 25.00%.
                var completedAmount = ((float) msg.FrameCount / this.frameCount) * 100f;
                Debug.Log("EncodingProgress: " + completedAmount.ToString("F2") + "%");
            }
        }

        private void PrepareBlitMaterial()
        {
            // Material for the Hidden/BlitCopy shader, used both for the pass-through blit and for
            // drawing the capture quad.
            this.blitMat = new Material(Shader.Find("Hidden/BlitCopy"));
            this.blitMat.hideFlags = HideFlags.HideAndDontSave;
        }

        private void PrepareEncoder()
        {
            if (this.cord != null)
                return;

            this.cord = new EncodingCord();
            this.cord.Run("AniGifEncodingCord");
        }

        private void PrepareTexture()
        {
            // ARGB32 without mipmaps, so ReadPixels can fill it straight from the capture render
            // texture.
            this.frameTex = new Texture2D(this.opt.Size.x, this.opt.Size.y, TextureFormat.ARGB32, false);
        }

        private void CleanupTexture()
        {
            Smart.Cleanup(ref this.frameTex);
        }

        /// <summary>
        /// ReadPixels reads from the active render texture, so dest is pushed as active before
        /// drawing and popped afterwards to restore the previous target.
        /// </summary>
        private void BlitToFrameTexture(RenderTexture src, RenderTexture dest)
        {
            RenderTextureEx.PushActive(dest);

            this.blitMat.SetTexture("_MainTex", src);
            GL.PushMatrix();
            GL.LoadOrtho();
            this.blitMat.SetPass(0);
            DrawQuad();
            GL.PopMatrix();

            // Uses recalculateMipMaps false and no Apply; GetPixels32 afterwards reads the
            // CPU-side copy this fills.
            this.frameTex.ReadPixels(new Rect(0, 0, this.frameTex.width, this.frameTex.height), 0, 0, false);

            RenderTextureEx.PopActive(); // recover state
        }

        /// <summary>
        /// Draws a unit quad in the orthographic 0..1 space, so the whole target is covered with
        /// the Area region of the source.
        /// </summary>
        private void DrawQuad()
        {
            GL.Begin(GL.TRIANGLE_STRIP);

            // Vertical texture coordinates are taken as 1 minus Area's value; with top 0 and
            // bottom 1, the quad's top edge samples v 1 and its bottom edge v 0.
            GL.TexCoord2(this.opt.Area.left, 1f - this.opt.Area.bottom);
            GL.Vertex3(0f, 0f, 0f);
            GL.TexCoord2(this.opt.Area.left, 1f - this.opt.Area.top);
            GL.Vertex3(0f, 1f, 0f);
            GL.TexCoord2(this.opt.Area.right, 1f - this.opt.Area.bottom);
            GL.Vertex3(1f, 0f, 0f);
            GL.TexCoord2(this.opt.Area.right, 1f - this.opt.Area.top);
            GL.Vertex3(1f, 1f, 0f);

            GL.End();
        }

        /// <summary>
        /// Resamples the texture in place by bilinear sampling; it returns at once if the size
        /// already matches.
        /// </summary>
        private void Resize(Texture2D tex, int width, int height)
        {
            if (tex.width == width && tex.height == height)
                return;

            var pixels = new Color[width * height];
            var rwidth = 1f / width;
            var rheight = 1f / height;
            for (int i = 0; i < pixels.Length; i++)
            {
                // Pixel i maps to column i % width and row i / width; with width 4 the columns
                // sample u = 0, 0.25, 0.5 and 0.75.
                var col = i % width;
                var row = i / width;
                pixels[i] = tex.GetPixelBilinear(rwidth * col, rheight * row);
            }

            // The samples are gathered before the resize so that they come from the old contents.
            tex.Resize(width, height);
            tex.SetPixels(pixels, 0);
            tex.Apply();
        }
    }
}
