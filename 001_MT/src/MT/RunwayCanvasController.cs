/*
 * Runs the runway canvas: it slides and fades the runway panel in and out, pans and zooms it on
 * request, dresses and recolours one spine character, plays its animations, and runs a screenshot
 * mode with sliding buttons and a movable logo. Calls are one-way messages, while requests end
 * with Reply so the sender can wait for them. OnRegistered must run first, because it builds the
 * character, the hidden X position and the tween chores that the handlers reuse. The handlers
 * share the runway's anchored position and zoom, the character, and its animation player.
 */
using System;
using System.Collections;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	/// <summary>
	/// 런웨이 UI 및 캐릭터 컨트롤러
	/// </summary>
	public class RunwayCanvasController : Module
	{
		/// <summary>
		/// RunwayPosition is only the target X of the runway; Y and zoom are left as they are.
		/// Immediately skips the 0.8 s fade and slide.
		/// </summary>
		public class ShowCall : MessageBase
		{
			public string CharacterId;
			public float RunwayPosition;
			public bool Immediately;
		}
		
		public class SetCall : MessageBase
		{
			public CostumeItem Item;
		}
		
		public class SetColorCall : MessageBase
		{
			public CostumeItemType ItemType;
			public ColorPresetItem PresetItem;
		}
		
		public class HideCall : MessageBase
		{
			public bool Immediately;
		}
		
		/// <summary>
		/// A Delay of 0.01 s or less is ignored, and an Interval near zero jumps straight to the
		/// target. TargetZoom defaults to 1, so a request that leaves it out resets the zoom.
		/// </summary>
		public class MoveRequest : RequestBase
		{
			public Vector2 TargetPosition;
			public float TargetZoom = 1f;
			public float Delay;
			public float Interval;
			public Easing.Equation Easing;
		}
		
		public class AnimRequest : RequestBase
		{
			public CharacterAnimation.AnimType AnimType;
		}
		
		public class RandomAnimRequest : RequestBase
		{
			public CharacterAnimation.AnimGroup AnimGroup;
		}
		
		/// <summary>
		/// ShareText is passed to the capture preview. An empty or null ExitButtonText falls back
		/// to the localized "btn_exit" text.
		/// </summary>
		public class ScreenshotModeReqeust : RequestBase
		{
			public string ShareText;
			public string ExitButtonText;
		}
		
		public class FxPlayCall : MessageBase { }
		
		public class ChangeCharacterCall : MessageBase
		{
			public string CharacterId;
		}

		[SceneObject("UIRoot/Camera")]		private Camera camera;
		[SceneObject("UIRoot/RunwayCanvas")]		private Canvas canvas;
		[SceneObject("UIRoot/RunwayCanvas")]		private RectTransform canvasTr;
		[SceneObject("UIRoot/RunwayCanvas/Runway")]		private RectTransform runwayTr;
		[SceneObject("UIRoot/RunwayCanvas/Runway")]		private CanvasGroup runwayGroup;
		[SceneObject("UIRoot/RunwayCanvas/CharacterOrigin")]		private Transform characterOriginTr;
		[SceneObject("UIRoot/RunwayCanvas/ScreenshotMode")]		private RectTransform screenshotModeTr;
		[SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/Overlay")]		private CanvasGroup overlayGroup;
		[SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/Overlay/Logo")]		private RectTransform logoTr;
		[SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/LeftButtons")]		private RectTransform screenshotModeLeftButtonsTr;
		[SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/RightButtons")]		private RectTransform screenshotModeRightButtonsTr;
		[SceneObject("UIRoot/RunwayCanvas/Runway/Fx_house_clothes_loop_light")]		private ParticleSystem loopFx;
		[SceneObject("UIRoot/RunwayCanvas/Runway/Fx_house_clothes_change_01")]		private ParticleSystem changeFx;
		[SceneObject("UIRoot/RunwayCanvas/ExitButton/Text")]		private Text exitButtonText;

		[Injection] WardrobeModule wardrobeModule;
		
		/// <summary>
		/// The hidden X is half the canvas width to the left plus this offset. For example, a
		/// 1280-wide canvas gives -640 - 200 = -840, so the runway rests fully off the left edge.
		/// </summary>
		private const float HIDE_POSITION_OFFSET = 200;
		/// <summary>
		/// This is the character scale for a canvas 720 units high, and it grows with the canvas
		/// height. For example, a height of 1080 gives 1.5 × 45 = 67.5.
		/// </summary>
		private const float CHARACTER_SCALE = 45f;
		/// <summary>
		/// This buffer is reused by GetWorldCorners, so the per-frame correction during moves does
		/// not allocate.
		/// </summary>
		private Vector3[] cornerVectors = new Vector3[4];
		private CompositeSpineCharacter spineCharacter;
		private CharacterAnimation animation = new CharacterAnimation();
		private float hidePositonX;
		private int screenshotLogoPos; // 0 : none, 1 : LB, 2 : LT, 3 : RT, 4 : RB

		/// <summary>
		/// The chores are built once in OnRegistered and are Reset before each Execute, so they can
		/// be replayed from the start.
		/// </summary>
		[Managed]		private Chore showLeftButtonsChore;
		[Managed]		private Chore showRightButtonsChore;
		[Managed]		private Chore hideLeftButtonsChore;
		[Managed]		private Chore hideRightButtonsChore;
		[Managed]		private Chore showOverlayChore;
		[Managed]		private Chore hideOverlayChore;
		/// <summary>
		/// This holds the endless dress-room animation loop while screenshot mode is open, and it
		/// is cleaned up on exit.
		/// </summary>
		[Managed]		private Chore animationChore;

		public Vector2 RunwayPosition
		{
			get { return runwayTr.anchoredPosition; }
			set { runwayTr.anchoredPosition = value; }
		}
		
		/// <summary>
		/// The getter reads only the x scale. The setter writes x and y alike and keeps z at 1.
		/// </summary>
		public float RunwayZoom
		{
			get { return runwayTr.localScale.x; }
			set { runwayTr.localScale = new Vector3(value, value, 1); }
		}
		
		public CompositeSpineCharacter SpineCharacter => spineCharacter;
		/// <summary>
		/// Set true at the start of a show and false only at the end of a hide, so it stays true
		/// while the runway slides out.
		/// </summary>
		public bool IsVisible { get; private set; }

		public override void OnRegistered()
		{
			// The canvas stays hidden until the first ShowCall.
			canvasTr.SetActive(false);
			IsVisible = false;
			
			hidePositonX = -canvasTr.rect.width / 2 - HIDE_POSITION_OFFSET;
			float scale = canvasTr.rect.height / 720;
			float characterScale = CHARACTER_SCALE * scale;
			// The character is parented under the character origin and sorted one above the
			// canvas, so it draws over the runway.
			spineCharacter = UICharacterManager.Create(null, new Vector3(characterScale, characterScale, 1), Vector3.zero, false, canvas.sortingOrder + 1, characterOriginTr, false);
			logoTr.SetLocalScaleXY(scale, scale);
			animation.Initialize(spineCharacter);

			// The screenshot button is shown only when the "UseScreenshotFeature" config is on,
			// and it is off if the config is unset.
			screenshotModeTr.FindChildByName<RectTransform>("ScreenshotButton").SetActive(GameSystem.IsConfigOn("UseScreenshotFeature", false)); 
			screenshotModeTr.SetActive(false);
			
			// Each button tween keeps the buttons' anchored Y as captured at registration and
			// moves only X. The left group slides in from -400 and the right group from +400.
			// Showing takes 0.8 s and hiding takes 0.6 s.
			showLeftButtonsChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = screenshotModeLeftButtonsTr,
				AnchoredPositionFrom = screenshotModeLeftButtonsTr.anchoredPosition.OverrideX(-400),
				AnchoredPositionTo = screenshotModeLeftButtonsTr.anchoredPosition.OverrideX(0),
				Duration = 0.8f,
			});
			
			hideLeftButtonsChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = screenshotModeLeftButtonsTr,
				AnchoredPositionFrom = screenshotModeLeftButtonsTr.anchoredPosition.OverrideX(0),
				AnchoredPositionTo = screenshotModeLeftButtonsTr.anchoredPosition.OverrideX(-400),
				Duration = 0.6f,
			});
			
			showRightButtonsChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = screenshotModeRightButtonsTr,
				AnchoredPositionFrom = screenshotModeRightButtonsTr.anchoredPosition.OverrideX(400),
				AnchoredPositionTo = screenshotModeRightButtonsTr.anchoredPosition.OverrideX(0),
				Duration = 0.8f,
			});
			
			hideRightButtonsChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = screenshotModeRightButtonsTr,
				AnchoredPositionFrom = screenshotModeRightButtonsTr.anchoredPosition.OverrideX(0),
				AnchoredPositionTo = screenshotModeRightButtonsTr.anchoredPosition.OverrideX(400),
				Duration = 0.6f,
			});
			
			// The overlay fades in and out over 0.6 s through its CanvasGroup alpha.
			showOverlayChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.Alpha,
				EasingFunc = Easing.ExpoOut,
				CanvasGroup = overlayGroup,
				AlphaFrom = 0,
				AlphaTo = 1,
				Duration = 0.6f,
			});
			
			hideOverlayChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.Alpha,
				EasingFunc = Easing.ExpoOut,
				CanvasGroup = overlayGroup,
				AlphaFrom = 1,
				AlphaTo = 0,
				Duration = 0.6f,
			});
			
			// These start inactive. PlayChangeFx activates changeFx on its first use and calls
			// Play on later uses.
			logoTr.SetActive(false);
			loopFx.SetActive(false);
			changeFx.SetActive(false);
		}

		public override void OnUnregistering()
		{
			canvasTr.SetActive(false);
			animation.Cleanup();
			UICharacterManager.Cleanup(spineCharacter);
			screenshotModeTr.SetActive(false);
		}

		[Handler]
		private IEnumerator Handler(ShowCall msg)
		{
			// The character is set before the canvas is activated, so the first visible frame
			// already shows it.
			SetCharacter(msg.CharacterId);
			canvasTr.SetActive(true);
			IsVisible = true;

			if (!msg.Immediately)
			{
				// Over 0.8 s, alpha and X both follow ExpoOut, moving from the hidden X to the
				// requested X.
				var tracker = TimeTracker.Create(0.8f);
				while (!tracker.IsIntervalOver)
				{
					float t = Easing.ExpoOut(tracker.IntervalRate01);
					runwayGroup.alpha = t;
					RunwayPosition = RunwayPosition.OverrideX(Mathf.Lerp(hidePositonX, msg.RunwayPosition, t));
					yield return WaitFor.Update();
				}
			}
			
			// The final values are forced after the loop because the last frame's eased value may
			// fall short of 1; with Immediately, this is the only step that runs.
			runwayGroup.alpha = 1;
			RunwayPosition = RunwayPosition.OverrideX(msg.RunwayPosition);
			// The looping light effect turns on only once the runway has arrived.
			loopFx.SetActive(true);
		}

		[Handler]
		private IEnumerator Handler(HideCall msg)
		{
			loopFx.Stop();
			
			// The start position is captured once so the lerp runs from wherever the runway was
			// when the hide began. The target keeps that Y.
			var from = RunwayPosition;
			var to = RunwayPosition.OverrideX(hidePositonX);
			if (!msg.Immediately)
			{
				var tracker = TimeTracker.Create(0.4f);
				while (!tracker.IsIntervalOver)
				{
					float t = Easing.ExpoOut(tracker.IntervalRate01);
					runwayGroup.alpha = 1 - t;
					RunwayPosition = Vector2.Lerp(from, to, t);
					yield return WaitFor.Update();
				}
			}
			
			runwayGroup.alpha = 0;
			// Zoom and Y are reset here because ShowCall only moves X. The next show therefore
			// starts from zoom 1 and Y 0.
			RunwayZoom = 1;
			RunwayPosition = new Vector2(hidePositonX, 0);
			spineCharacter.Stop();
			canvasTr.SetActive(false);
			IsVisible = false;
			loopFx.SetActive(false);
			changeFx.SetActive(false);
		}

		[Handler]
		private void Handler(SetCall msg)
		{
			// The costume is applied right away. SetColorCall also calls Apply after setting an
			// override.
			spineCharacter.SetCostume(msg.Item);
			spineCharacter.Apply();
		}

		[Handler]
		private void Handler(SetColorCall msg)
		{
			switch (msg.ItemType)
			{
				case CostumeItemType.BodyColor:
					spineCharacter.OverrideBodyColor = msg.PresetItem;
					break;
				
				case CostumeItemType.HairColor:
					spineCharacter.OverrideHairColor = msg.PresetItem;
					break;
				
				case CostumeItemType.EyebrowColor:
					spineCharacter.OverrideEyebrowColor = msg.PresetItem;
					break;
				
				case CostumeItemType.EyelashesColor:
					spineCharacter.OverrideEyelashesColor = msg.PresetItem;
					break;
				
				case CostumeItemType.LipsColor:
					spineCharacter.OverrideLipsColor = msg.PresetItem;
					break;
				
				case CostumeItemType.PupilColor:
					spineCharacter.OverridePupilColor = msg.PresetItem;
					break;
				
				default:
					// Any other item type throws before Apply, so the character is left unchanged.
					throw new ArgumentOutOfRangeException();
			}
			
			spineCharacter.Apply();
		}

		[RequestHandler]
		private IEnumerator Handler(MoveRequest req)
		{
			if (req.Delay > 0.01f)
			{
				yield return WaitFor.Seconds(req.Delay);
			}

			// A zero interval jumps to the target without CorrectRunwayCanvas and replies at once.
			if (Mathf.Approximately(req.Interval, 0))
			{
				RunwayPosition = req.TargetPosition;
				RunwayZoom = req.TargetZoom;
				req.Reply();
				yield break;
			}
			
			var tracker = TimeTracker.Create(req.Interval);
			// The unclamped lerps below follow the eased value even when it leaves 0..1.
			var easing = Easing.Select(req.Easing);
			var fromPos = RunwayPosition;
			var fromZoom = RunwayZoom;
			while (!tracker.IsIntervalOver)
			{
				float t = easing.Invoke(tracker.IntervalRate01);
				RunwayPosition = Vector2.LerpUnclamped(fromPos, req.TargetPosition, t);
				RunwayZoom = Mathf.LerpUnclamped(fromZoom, req.TargetZoom, t);
				// The correction runs every frame, so the runway's vertical edges are pulled back
				// to the screen while zooming.
				CorrectRunwayCanvas();
				yield return WaitFor.Update();
			}
			
			// Snapping to the exact target removes any shortfall from the last frame before the
			// sender gets its Reply.
			RunwayPosition = req.TargetPosition;
			RunwayZoom = req.TargetZoom;
			CorrectRunwayCanvas();
			req.Reply();
		}

		void CorrectRunwayCanvas()
		{
			// GetWorldCorners lists corners in the order bottom-left, top-left, top-right,
			// bottom-right, so index 0 is the bottom-left corner and index 2 is the top-right
			// corner.
			runwayTr.GetWorldCorners(cornerVectors);
			Vector2 lbPos = RectTransformUtility.WorldToScreenPoint(camera, cornerVectors[0]);
			Vector2 rtPos = RectTransformUtility.WorldToScreenPoint(camera, cornerVectors[2]);
			var deltaY = 0f;
			// If the bottom edge sits above the screen bottom, the runway moves down by the gap.
			// Otherwise, if the top edge sits below the screen top, it moves up. Only one side is
			// corrected per call, and the bottom wins. Pixels are divided by the scale factor to
			// get canvas units, so lbPos.y = 30 at factor 1.5 gives deltaY = -20.
			if (0 < lbPos.y)
			{
				deltaY = -lbPos.y / canvas.scaleFactor;
			}
			else if (rtPos.y < Screen.height)
			{
				deltaY = (Screen.height - rtPos.y) / canvas.scaleFactor;
			}

			if (!deltaY.Approximately(0))
			{
				RunwayPosition = RunwayPosition.OverrideY(RunwayPosition.y + deltaY);
			}
		}
		
		[RequestHandler]
		private IEnumerator Handler(RandomAnimRequest req)
		{
			animation.PlayRandom(req.AnimGroup);
			yield return WaitFor.Message<CharacterAnimation.AnimationCompleted>(animation);
			req.Reply();
		}

		[RequestHandler]
		private IEnumerator Handler(AnimRequest req)
		{
			// When Play returns false, the request replies at once without waiting for completion.
			if (animation.Play(req.AnimType))
			{
				yield return WaitFor.Message<CharacterAnimation.AnimationCompleted>(animation);
			}
			
			req.Reply();
		}
		
		[RequestHandler(ChoreScheme.SingleManaged)]
		private IEnumerator Handler(ScreenshotModeReqeust req)
		{
			// The runway first eases to the origin over 0.2 s. TargetZoom is left at its default
			// of 1, so the zoom is also reset.
			yield return WaitFor.Reply(new MoveRequest
			{
				TargetPosition = Vector2.zero,
				Interval = 0.2f,
				Easing = Easing.Equation.CubicOut,
			});

			screenshotModeTr.SetActive(true);
			screenshotModeLeftButtonsTr.SetActive(true);
			screenshotModeRightButtonsTr.SetActive(true);
			exitButtonText.SetText(!req.ExitButtonText.IsNullOrEmpty() ? req.ExitButtonText : I18N.GetText("btn_exit"));
			// The logo starts in the bottom-left corner.
			screenshotLogoPos = 1;
			UpdateLogo();

			showLeftButtonsChore.Reset();
			showRightButtonsChore.Reset();
			showOverlayChore.Reset();
			
			showOverlayChore.Execute();
			showLeftButtonsChore.Execute();
			showRightButtonsChore.Execute();
			// Only the right-button chore is awaited. The overlay and left buttons run alongside
			// it and finish no later than it does.
			yield return WaitFor.Chore(showRightButtonsChore);

			// This runs in the background and keeps playing random dress-room animations with the
			// change effect until the mode exits.
			animationChore = Chore.Execute(PlayRandomDressRoomAnimation);
			
			bool stayMode = true;
			while (stayMode)
			{
				// The waiters are recreated on each pass so every pass waits for a new event. When
				// events arrive together, the screenshot button is checked first.
				var screenshotButtonClicked = WaitFor.Message<InputAssistant.Clicked>("RunwayCanvas/ScreenshotButton");
				var cancelButtonClicked = WaitFor.Message<InputAssistant.Clicked>("RunwayCanvas/ExitButton");
				var logoButtonClicked = WaitFor.Message<InputAssistant.Clicked>("RunwayCanvas/LogoButton");
				var backKeyDowned = WaitFor.Message<BackKeyModule.ExitScreenshotModeCall>();
				yield return WaitFor.Any(screenshotButtonClicked, cancelButtonClicked, logoButtonClicked, backKeyDowned);

				if (screenshotButtonClicked.IsTriggered)
				{
					// Only the buttons are hidden for the capture, so the overlay and logo stay in
					// the shot. After the white fade, capture and preview, and a 0.1 s pause, the
					// buttons slide back in.
					screenshotModeLeftButtonsTr.SetActive(false);
					screenshotModeRightButtonsTr.SetActive(false);
					SoundModule.PlaySound("TakeScreenshot");
					TransitionModule.Fade(TransitionDirection.OutIn, 0.1f, Color.white);
					yield return WaitFor.Message<TransitionModule.Ended>();
					ScreenshotModule.CaptureAndPreview(req.ShareText);
					yield return WaitFor.Message<ScreenshotModule.Finished>();
					yield return WaitFor.Seconds(0.1f);
					screenshotModeLeftButtonsTr.SetActive(true);
					screenshotModeRightButtonsTr.SetActive(true);
					showLeftButtonsChore.Reset();
					showRightButtonsChore.Reset();
					showLeftButtonsChore.Execute();
					showRightButtonsChore.Execute();
					yield return WaitFor.Chore(showRightButtonsChore);
				}
				else if (cancelButtonClicked.IsTriggered || backKeyDowned.IsTriggered)
				{
					stayMode = false;
				}
				else if (logoButtonClicked.IsTriggered)
				{
					// UpdateLogo applies the new value: 0 hides the logo, and any other value
					// places it in a corner.
					screenshotLogoPos = screenshotLogoPos.RotateInc(5);
					UpdateLogo();
				}
			}
			
			// The animation loop is stopped before idle is played, or the loop would replace the
			// idle on its next completion.
			Smart.Cleanup(ref animationChore);
			animation.PlayIdle(CharacterAnimation.IdleAnimType.DressRoom);
			// The reply is sent before the hide tweens, so the sender resumes while the buttons
			// slide out. The screenshot panel is deactivated only after the right-button hide
			// finishes.
			req.Reply();
			
			hideLeftButtonsChore.Reset();
			hideRightButtonsChore.Reset();
			hideOverlayChore.Reset();
			
			hideOverlayChore.Execute();
			hideLeftButtonsChore.Execute();
			hideRightButtonsChore.Execute();
			yield return WaitFor.Chore(hideRightButtonsChore);
			screenshotModeTr.SetActive(false);
		}
		
		[Handler]
		private void Handler(FxPlayCall msg)
		{
			PlayChangeFx();
		}

		[Handler]
		private void Handler(ChangeCharacterCall msg)
		{
			SetCharacter(msg.CharacterId);
		}

		void SetCharacter(string characterId)
		{
			CharacterRow characterRow = GameDB.CharacterTable[characterId];
			SpineRow spineRow = SpineDB.GetRow(characterRow.Spine);
			spineCharacter.ApplyRow(spineRow);
			// The wardrobe module applies the character's parts once the spine row has set up the
			// base rig.
			wardrobeModule.UpdateCharacterParts(characterId, spineCharacter);
			animation.PlayIdle(CharacterAnimation.IdleAnimType.DressRoom);
		}

		void UpdateLogo()
		{
			if (screenshotLogoPos == 0)
			{
				logoTr.SetActive(false);
				return;
			}

			// Anchors and pivot share one corner, so a zero anchored position puts the logo flush
			// in that corner. 1 gives (0,0) bottom-left, 2 gives (0,1) top-left, 3 gives (1,1)
			// top-right and 4 gives (1,0) bottom-right. Any other non-zero value lands top-right.
			var anchorPosition = Vector2.zero;
			anchorPosition.x = screenshotLogoPos == 1 || screenshotLogoPos == 2 ? 0 : 1;
			anchorPosition.y = screenshotLogoPos == 1 || screenshotLogoPos == 4 ? 0 : 1;
			logoTr.anchorMin = anchorPosition;
			logoTr.anchorMax = anchorPosition;
			logoTr.pivot = anchorPosition;
			logoTr.anchoredPosition = Vector2.zero;
			logoTr.SetActive(true);
		}
		
		private IEnumerator PlayRandomDressRoomAnimation()
		{
			// The loop never ends by itself and stops only when its chore is cleaned up.
			while (true)
			{
				PlayChangeFx();
				animation.PlayRandom(CharacterAnimation.AnimGroup.DressRoom);
				yield return WaitFor.Message<CharacterAnimation.AnimationCompleted>(animation);
			}
		}

		void PlayChangeFx()
		{
			// The first call after a hide only activates the object, because HideCall deactivates
			// it. Later calls restart it with Play.
			if (changeFx.gameObject.GetActiveSelf())
			{
				changeFx.Play();
			}
			else
			{
				changeFx.SetActive(true);
			}
		}
	}
}
