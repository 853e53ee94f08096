/*
 * Runs the stage UI canvas and its timed on-screen notices. Registering turns on the canvas, hides
 * the notice banners, sets up the info and item panels, adds a butterfly count panel for main
 * stages while that event runs, and then dispatches Initialized. The stuck handler plays the
 * no-moves banner, dispatches DrawStuckEnd partway through, then shows the shuffle effect and the
 * reshuffle banner. The last-one, few-left and compliment notices share the isDrawing flag, so
 * only one shows at a time and any that arrives while another is up is dropped. Opening certain
 * dialogs after the stage has finished fades a cover over the stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class StageCanvasController :
		Module
	{
		/// <summary>
		/// Dispatched once at the end of OnRegistered, after the panels are set up and the layout
		/// is rebuilt.
		/// </summary>
		public class Initialized : MessageBase { }
		public class DrawStuckCall : MessageBase { }
		/// <summary>
		/// Dispatched by the stuck handler after the no-moves banner has played and held for 0.5 s,
		/// before the shuffle effect and reshuffle banner; the single instance in drawStuckEnd is
		/// reused each time.
		/// </summary>
		public class DrawStuckEnd : MessageBase { }

		[SceneObject("UIRoot/StageCanvas")]
		RectTransform canvasTr = null;

		[SceneObject("UIRoot/Camera")]
		Camera cameraUI = null;

		[SceneObject("2DRoot/Camera")]
		Camera camera2D = null;

		// 노 무브 팝업
		[SceneObject("UIRoot/StageCanvas/PlayableAreaBox/Stuck")]
		RectTransform stuckTr = null;

		[SceneObject("UIRoot/StageCanvas/PlayableAreaBox/Stuck/NoMoves")]
		RectTransform noMovesTr = null;

		[SceneObject("UIRoot/StageCanvas/PlayableAreaBox/Stuck/Reshuffle")]
		RectTransform reshuffleTr = null;

		// Notice Left
		[SceneObject("UIRoot/StageCanvas/PlayableAreaBox/NoticeLeft/LastOne")]
		RectTransform lastOneTr = null;

		[SceneObject("UIRoot/StageCanvas/PlayableAreaBox/NoticeLeft/FewLeft")]
		RectTransform fewLeftTr = null;

		/// <summary>
		/// Of fewLeft2 to fewLeft5, only the one matching the few-left message's Count is made
		/// active, and counts outside 2–5 leave all four hidden.
		/// </summary>
		[SceneObject("UIRoot/StageCanvas/PlayableAreaBox/NoticeLeft/FewLeft/Text/2")]
		RectTransform fewLeft2 = null;

		[SceneObject("UIRoot/StageCanvas/PlayableAreaBox/NoticeLeft/FewLeft/Text/3")]
		RectTransform fewLeft3 = null;

		[SceneObject("UIRoot/StageCanvas/PlayableAreaBox/NoticeLeft/FewLeft/Text/4")]
		RectTransform fewLeft4;

		[SceneObject("UIRoot/StageCanvas/PlayableAreaBox/NoticeLeft/FewLeft/Text/5")]
		RectTransform fewLeft5;

		[SceneObject("UIRoot/StageCanvas/PlayableAreaBox/NoticeLeft/StabilizedBoard")]
		RectTransform stabilizedBoardTr = null;

		[SceneObject("UIRoot/StageCanvas/PlayableAreaBox/NoticeLeft/StabilizedBoard/Text/Good")]
		RectTransform goodTr = null;

		[SceneObject("UIRoot/StageCanvas/PlayableAreaBox/NoticeLeft/StabilizedBoard/Text/Great")]
		RectTransform greatTr = null;

		[SceneObject("UIRoot/StageCanvas/PlayableAreaBox/NoticeLeft/StabilizedBoard/Text/Awesome")]
		RectTransform awesomeTr = null;

		[SceneObject("UIRoot/StageCanvas/PlayableAreaBox/NoticeLeft/StabilizedBoard/Text/Fantastic")]
		RectTransform fantasticTr = null;

		/// <summary>
		/// The same path is bound twice: HideStage checks this RectTransform's active state, and
		/// HideStageChore fades the Image alpha.
		/// </summary>
		[SceneObject("UIRoot/StageCanvas/HideStage")]
		RectTransform hideStage = null;

		[SceneObject("UIRoot/StageCanvas/HideStage")]
		Image hideStageImage = null;

		[Injection]
		StageData stageData = null;

		[Injection]
		Stage stage;

		[Injection]
		ButterflyCollectingEventModule butterflyCollectEventModule = null;

		DrawStuckEnd drawStuckEnd = new DrawStuckEnd();
		const string STUCK_SOUND = "NoMoreMoves_jingle";

		InfoPanel infoPanel = new InfoPanel();
		ItemPanel itemPanel = new ItemPanel();

		[Managed]
		Chore hideStageChore = null;
		/// <summary>
		/// Shared by the LastOne, FewLeft and Compliment handlers; it is set while a notice is on
		/// screen and cleared after its 2 s display.
		/// </summary>
		bool isDrawing = false;

		/// <summary>
		/// Stays null unless the stage kind is Main and the butterfly event is in progress at
		/// registration.
		/// </summary>
		ButterflyCollectCountPanel butterflyCollectCountPanel = null;

		public override void OnRegistered()
		{
			canvasTr.SetActive(true);

			noMovesTr.SetActive(false);
			reshuffleTr.SetActive(false);

			lastOneTr.SetActive(false);
			fewLeftTr.SetActive(false);

			infoPanel.Setup();
			itemPanel.Setup();

			// Forces the canvas layout to be computed now, so positions reflect the panels' setup
			// before Initialized goes out.
			LayoutRebuilder.ForceRebuildLayoutImmediate(canvasTr);

			//버터플라이 수집이벤트
			if(stageData.PlayInfo.Kind == Protocol.StageKind.Main)
			{
				if(this.butterflyCollectEventModule.IsEventInProgress())
				{
					this.butterflyCollectCountPanel = new ButterflyCollectCountPanel();
					this.butterflyCollectCountPanel.Setup(this.canvasTr);
				}
			}

			new Initialized().Dispatch();
		}

		public override void OnUnregistering()
		{
			infoPanel.Cleanup();
			itemPanel.Cleanup();

			canvasTr.SetActive(false);
			// Deactivating the cover matters because HideStage only starts a fade while the cover
			// is inactive.
			hideStage.SetActive(false);
				
			Smart.Cleanup(ref this.butterflyCollectCountPanel);
		}

		[Handler]
		IEnumerator Handler(DrawStuckCall msg)
		{
			// Waits 0.5 game seconds before anything appears.
			yield return WaitFor.GameSeconds(0.5f);

			// Converts the 2D camera's viewport centre to screen pixels, then to the UI camera's
			// world space, so the banner sits over the middle of the stage view even though the
			// two cameras differ.
			Vector3 stageCameraCenter = camera2D.ViewportToScreenPoint(new Vector3(0.5f, 0.5f));
			stageCameraCenter = cameraUI.ScreenToWorldPoint(stageCameraCenter);
			stuckTr.position = stageCameraCenter;
			SoundModule.PlaySound(STUCK_SOUND);
			noMovesTr.SetActive(true);
			CanvasGroup noMoreCanvas = noMovesTr.GetComponent<CanvasGroup>();
			// Starts fully transparent so the banner does not show at full opacity before the
			// first tween step applies.
			noMoreCanvas.alpha = 0;

			// Entry runs in four steps: rise and unfold with QuadIn (0.15 s), settle to rest at
			// full scale and opacity (0.2 s), then a 2-unit nudge out and back (0.1 s each).
			yield return TweenAnimation.Play(new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.Position | TweenAnimation.AnimationType.Scale | TweenAnimation.AnimationType.Alpha,
				EasingFunc = Easing.QuadIn,
				RectTr = noMovesTr,
				PositionFrom = Vector3.up * 5,
				PositionTo = Vector3.up * 20,
				ScaleFrom = new Vector3(0.5f, 0),
				ScaleTo = new Vector3(0.7f, 0.3f),
				CanvasGroup = noMoreCanvas,
				AlphaFrom = 0f,
				AlphaTo = 0.8f,
				Duration = 0.15f
			});

			yield return TweenAnimation.Play(new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.Position | TweenAnimation.AnimationType.Scale | TweenAnimation.AnimationType.Alpha,
				EasingFunc = Easing.QuadOut,
				RectTr = noMovesTr,
				PositionFrom = Vector3.up * 20,
				PositionTo = Vector3.zero,
				ScaleFrom = new Vector3(0.7f, 0.4f),
				ScaleTo = Vector3.one,
				CanvasGroup = noMoreCanvas,
				AlphaFrom = 0.9f,
				AlphaTo = 1.0f,
				Duration = 0.2f
			});

			yield return TweenAnimation.Play(new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.Position,
				EasingFunc = Easing.QuadOut,
				RectTr = noMovesTr,
				PositionFrom = Vector3.zero,
				PositionTo = Vector3.one * 2,
				Duration = 0.1f
			});
			yield return TweenAnimation.Play(new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.Position,
				EasingFunc = Easing.QuadIn,
				RectTr = noMovesTr,
				PositionFrom = Vector3.one * 2,
				PositionTo = Vector3.zero,
				Duration = 0.1f
			});

			yield return WaitFor.GameSeconds(0.5f);
			// Listeners learn that the no-moves banner has finished here, before the swirl effect
			// and the reshuffle banner start.
			drawStuckEnd.Dispatch();

			Vector3 effpos = camera2D.ViewportToWorldPoint(new Vector3(0.5f, 0.5f));
			// The effect goes at the 2D camera's viewport centre in that camera's world space,
			// under 2DRoot, so no UI conversion is needed.
			FXPlayer.PlayOneShot("FX/Prefab/Fx_shuffle_swirl", effpos, 2, "2DRoot");

			reshuffleTr.SetActive(true);
			CanvasGroup reCanvasGroup = reshuffleTr.GetComponent<CanvasGroup>();
			reCanvasGroup.alpha = 1;
			// One call with two entries: the no-moves banner drops 15 units, flattens to zero
			// height and fades to 0.5, and the reshuffle banner comes down from 15 units above and
			// unfolds to full scale, both over 0.3 s.
			yield return TweenAnimation.Play(new List<TweenAnimation.Data>()
			{
				new TweenAnimation.Data()
				{
					AnimType = TweenAnimation.AnimationType.Position | TweenAnimation.AnimationType.Scale | TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.CircOut,
					RectTr = noMovesTr,
					PositionFrom = Vector3.zero,
					PositionTo = Vector3.down * 15,
					ScaleFrom = Vector3.one,
					ScaleTo = new Vector3(1, 0),
					CanvasGroup = noMoreCanvas,
					AlphaFrom = 1,
					AlphaTo = 0.5f,
					Duration = 0.3f
				},
				new TweenAnimation.Data()
				{
					AnimType = TweenAnimation.AnimationType.Position | TweenAnimation.AnimationType.Scale,
					EasingFunc = Easing.CircIn,
					RectTr = reshuffleTr,
					PositionFrom = Vector3.up * 15,
					PositionTo = Vector3.zero,
					ScaleFrom = new Vector3(1, 0),
					ScaleTo = Vector3.one,
					Duration = 0.3f
				}
			});

			// The reshuffle banner nudges to -2 and back (0.1 s each), then waits 0.5 s before
			// shrinking to 0.7 and fading out.
			yield return TweenAnimation.Play(new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.Position,
				EasingFunc = Easing.Linear,
				RectTr = reshuffleTr,
				PositionFrom = Vector3.zero,
				PositionTo = Vector3.one * -2,
				Duration = 0.1f
			});

			yield return TweenAnimation.Play(new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.Position,
				EasingFunc = Easing.Linear,
				RectTr = reshuffleTr,
				PositionFrom = Vector3.one * -2,
				PositionTo = Vector3.zero,
				Duration = 0.1f
			});

			yield return TweenAnimation.Play(new TweenAnimation.Data()
			{
				Delay = 0.5f,
				AnimType = TweenAnimation.AnimationType.Position | TweenAnimation.AnimationType.Scale | TweenAnimation.AnimationType.Alpha,
				EasingFunc = Easing.QuadOut,
				RectTr = reshuffleTr,
				PositionFrom = Vector3.zero,
				PositionTo = Vector3.down,
				ScaleFrom = Vector3.one,
				ScaleTo = Vector3.one * 0.7f,
				CanvasGroup = reCanvasGroup,
				AlphaFrom = 1,
				AlphaTo = 0,
				Duration = 0.3f
			});

			reshuffleTr.SetActive(false);
		}



		[Handler(ChoreScheme.Single)]
		IEnumerator Handler(StagePlayDirect.LastOne msg)
		{
			// A notice that arrives while another is showing is dropped, not queued.
			if (this.isDrawing == true)
				yield break;
			this.isDrawing = true;

			StageDirectorModule.PlayVoice("LastOne", 0f, true, false, 1f);

			Vector3 stageCameraCenter = camera2D.ViewportToScreenPoint(new Vector3(0.5f, 0.5f));
			stageCameraCenter = cameraUI.ScreenToWorldPoint(stageCameraCenter);
			lastOneTr.position = stageCameraCenter;
			lastOneTr.SetActive(true);

			yield return WaitFor.GameSeconds(2f);

			lastOneTr.SetActive(false);
			this.isDrawing = false;
		}

		[Handler(ChoreScheme.Single)]
		IEnumerator Handler(StagePlayDirect.FewLeft msg)
		{
			if (this.isDrawing == true)
				yield break;
			this.isDrawing = true;

			StageDirectorModule.PlayVoice("YouAlmostThere", 0f, true, false, 1f);

			Vector3 stageCameraCenter = camera2D.ViewportToScreenPoint(new Vector3(0.5f, 0.5f));
			stageCameraCenter = cameraUI.ScreenToWorldPoint(stageCameraCenter);
			fewLeftTr.position = stageCameraCenter;
			fewLeftTr.SetActive(true);

			// For example, Count 3 leaves only fewLeft3 active, and Count 6 hides all four.
			fewLeft2.SetActive(2 == msg.Count);
			fewLeft3.SetActive(3 == msg.Count);
			fewLeft4.SetActive(4 == msg.Count);
			fewLeft5.SetActive(5 == msg.Count);

			yield return WaitFor.GameSeconds(2f);

			fewLeftTr.SetActive(false);
			this.isDrawing = false;
		}

		[Handler(ChoreScheme.Single)]
		IEnumerator Handler(StagePlayDirect.Compliment msg)
		{
			// Counts below 8 show no compliment at all.
			if (this.isDrawing == true || msg.Count < 8)
				yield break;
			this.isDrawing = true;

			Vector3 stageCameraCenter = camera2D.ViewportToScreenPoint(new Vector3(0.5f, 0.5f));
			stageCameraCenter = cameraUI.ScreenToWorldPoint(stageCameraCenter);
			stabilizedBoardTr.position = stageCameraCenter;
			stabilizedBoardTr.SetActive(true);

			// All four are cleared first, because the choice from the previous compliment would
			// otherwise stay visible.
			goodTr.SetActive(false);
			greatTr.SetActive(false);
			awesomeTr.SetActive(false);
			fantasticTr.SetActive(false);

			// The thresholds are strict: 61 and up gives Fantastic, 46–60 Awesome, 31–45 Great,
			// and 8–30 Good with the "Nice" voice. Count 45 gives Great, since 45 < 45 is false
			// and 30 < 45 is true.
			if (60 < msg.Count)
			{
				fantasticTr.SetActive(true);
				StageDirectorModule.PlayVoice("Fantastic", 0f, false, false, 1f);
			}
			else if (45 < msg.Count)
			{
				awesomeTr.SetActive(true);
				StageDirectorModule.PlayVoice("Awesome", 0f, false, false, 1f);
			}
			else if (30 < msg.Count)
			{
				greatTr.SetActive(true);
				StageDirectorModule.PlayVoice("Great", 0f, false, false, 1f);
			}
			else
			{
				goodTr.SetActive(true);
				StageDirectorModule.PlayVoice("Nice", 0f, false, false, 1f);
			}

			yield return WaitFor.GameSeconds(2f);

			stabilizedBoardTr.SetActive(false);
			this.isDrawing = false;
		}

		[Handler]
		void Handler(Dialog.Opening msg)
		{
			// Covers the stage only once it has finished, and only when the dialog being opened is
			// a booster recommend or stage prepare dialog.
			if (stage.IsFinished == true)
			{
				// 스테이지 완료 후 터치 방지
				if (Dialog.CurrentDialog is BoosterRecommendDialog
					|| Dialog.CurrentDialog is StagePrepareDialog)
				{
					this.HideStage();
				}
			}
		}






		/// <summary>
		/// The cover is activated at the start of the chore, so repeated calls, including calls
		/// during a fade, start no second fade.
		/// </summary>
		public void HideStage()
		{
			if (this.hideStage.GetActiveSelf() == false)
			{
				this.hideStageChore = Chore.Execute(this.HideStageChore);
			}
		}

		IEnumerator HideStageChore()
		{
			// Alpha is reset to 0 before activation so the cover does not appear at a leftover
			// opacity.
			this.hideStageImage.color = this.hideStageImage.color.OverrideAlpha(0);

			this.hideStage.SetActive(true);

			// Fades over 0.3 s of Unity frame time, setting alpha to the tracker's 0–1 rate each
			// frame.
			for (TimeTracker tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime); tracker.IsIntervalOver == false;)
			{
				this.hideStageImage.color = this.hideStageImage.color.OverrideAlpha(tracker.IntervalRate01);

				yield return WaitFor.Update();
			}

			// Forces full opacity because the loop can exit before the last frame's rate reaches
			// 1.
			this.hideStageImage.color = this.hideStageImage.color.OverrideAlpha(1);

			this.hideStageChore = null;
		}
	}
}
