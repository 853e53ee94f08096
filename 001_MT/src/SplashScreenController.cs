/*
 * Shows a splash logo video on a canvas and signals when it ends. On registration the canvas is
 * shown, the video is prepared to draw into a temporary render texture cleared to white, and a
 * timer starts; playback begins once preparation completes. Either the end of the video or a
 * five-second timeout runs completion once, which starts a transition, hides the canvas after 0.3
 * seconds and dispatches Completed.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using DG.Tweening;

public class SplashScreenController : Module
{
  public bool IsCompleted { get; private set; }

  [Prefab("UI/SplashScreenCanvas", "UIRoot", null)]
  private RectTransform canvasTr;

  [Prefab("UI/SplashScreenCanvas", null, null, ChildPath = "LogoVideoPlayer")]
  private VideoPlayer logoVideoPlayer;

  [Prefab("UI/SplashScreenCanvas", null, null, ChildPath = "Logo")]
  private RawImage logoImage;

  [Prefab("UI/SplashScreenCanvas", null, null, ChildPath = "Logo")]
  private AudioSource logoAudio;

  private static readonly PointI LOGO_SIZE = new PointI(300, 300);

  private const string LOGO_PATH = "SplashScreen/melveZo_logo_360x360.mp4";
  private RenderTexture rt;

  public class Completed : MessageBase
  { }

  public override void OnRegistered()
  {
    canvasTr.SetActive(true);

    logoVideoPlayer.prepareCompleted += OnPrepareCompleted;
    logoVideoPlayer.loopPointReached += OnLoopPointReached;

    logoVideoPlayer.url = PathEx.Combine(Application.streamingAssetsPath, LOGO_PATH);
    logoVideoPlayer.Prepare();
    // A 300 by 300 temporary texture is cleared to white so the logo image stays white until video
    // frames arrive, and it is released on unregistering.
    rt = RenderTexture.GetTemporary(LOGO_SIZE.x, LOGO_SIZE.y, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
    var prev = UnityEngine.RenderTexture.active;
    UnityEngine.RenderTexture.active = rt;
    GL.Clear(false, true, Color.white);
    UnityEngine.RenderTexture.active = prev;

    logoImage.texture = rt;
    logoImage.rectTransform.sizeDelta = new Vector2(LOGO_SIZE.x, LOGO_SIZE.y);
    
    logoAudio.mute = MT.Model.BasicStorage.SoundMute;
    
    timer = new Timer();
  }

  public override void OnUnregistering()
  {
    canvasTr.SetActive(false);
    logoVideoPlayer.prepareCompleted -= OnPrepareCompleted;
    logoVideoPlayer.loopPointReached -= OnLoopPointReached;
    RenderTexture.ReleaseTemporary(rt);
  }

  public override void Update()
  {
    // Covers a video that never prepares or never ends; calls that come after completion return at
    // the IsCompleted guard.
    if(5.0f < timer.Elapsed) {
      OnLoopPointReached(null);
    }
  }

  private void OnPrepareCompleted(VideoPlayer source)
  {
    if (logoVideoPlayer.isPrepared == false)
      return;

    // Unsubscribes so that playback setup runs only once.
    logoVideoPlayer.prepareCompleted -= OnPrepareCompleted;
    logoVideoPlayer.targetTexture = rt;
    logoVideoPlayer.Play();
  }

  private void OnLoopPointReached(VideoPlayer source)
  {
    if(IsCompleted) {
      return;
    }
    IsCompleted = true;

    logoVideoPlayer.loopPointReached -= OnLoopPointReached;
    logoVideoPlayer.targetTexture = null;
    logoVideoPlayer.Stop();

    TransitionModule.Point(TransitionDirection.In, 0.3f, Vector2.zero);

    // The 0.3 second delay matches the transition duration above, and only then is the canvas
    // hidden and Completed sent.
    DPCModule.Reserve(0.3f, () =>
    {
      if (canvasTr)
        canvasTr.SetActive(false);

      new Completed().Dispatch();
    });
  }

  private Timer timer;
}
