/*
 * Runs the in-stage pause menu: a menu button opens a panel of BGM, sound-effect, haptic and exit
 * toggles, animated by two tween tables built once at registration. Opening and closing are
 * coroutines guarded by isTweening, and a close requested mid-tween is deferred through
 * isReservedClose and replayed when the tween ends. Stage, tutorial and finish messages hide the
 * menu button or canvas and force the menu shut, while the result-summary message lets the menu
 * work again through isResultSummary. Exit either dispatches AppStateModule.ExitCall directly or
 * runs a confirmation dialog that can warn via an info bubble, ask a second time and, on a
 * canceled answer, dispatch GiveUpStage and block the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using MT.Model;

namespace MT
{
	public class StageMenuCanvasController : Module
	{
		/// <summary>
		/// Dispatched from the exit flow when the quit dialog ends canceled; this class sends it
		/// but does not handle it.
		/// </summary>
		public class GiveUpStage : MessageBase { }

		[Injection]
		StageTutorial stageTutorial;
		[Injection]
		StageData stageData;
		[Injection]
		NonstopEventDataManager nonstopEventDataManager;
		[Injection]
		ButterflyCollectingEventModule butterflyCollectingEventModule;
		[SceneObject("UIRoot/DialogCanvas")]
		Canvas dialogCanvas;
		[SceneObject("UIRoot/StageMenuCanvas")]
		RectTransform canvasTr;
		[SceneObject("UIRoot/StageMenuCanvas/MenuButton")]
		Transform menuButtonTr;
		[SceneObject("UIRoot/StageMenuCanvas/StageMenu")]
		RectTransform stageMenuTr;
		[SceneObject("UIRoot/StageMenuCanvas/StageMenu/Frame")]
		RectTransform stageMenuFrameTr;
		[SceneObject("UIRoot/StageMenuCanvas/StageMenu/StageMenuButton")]
		RectTransform stageMenuButtonTr;
		[SceneObject("UIRoot/StageMenuCanvas/StageMenu/BGMOnButton")]
		RectTransform bgmOnButtonTr;
		[SceneObject("UIRoot/StageMenuCanvas/StageMenu/BGMOffButton")]
		RectTransform bgmOffButtonTr;
		[SceneObject("UIRoot/StageMenuCanvas/StageMenu/FXOnButton")]
		RectTransform fxOnButtonTr;
		[SceneObject("UIRoot/StageMenuCanvas/StageMenu/FXOffButton")]
		RectTransform fxOffButtonTr;
		[SceneObject("UIRoot/StageMenuCanvas/StageMenu/HapticOnButton")]
		RectTransform hapticOnButtonTr;
		[SceneObject("UIRoot/StageMenuCanvas/StageMenu/HapticOffButton")]
		RectTransform hapticOffButtonTr;
		[SceneObject("UIRoot/StageMenuCanvas/StageMenu/ExitButton")]
		RectTransform exitButtonTr;

		/// <summary>
		/// True from the start of the open tween until the end of the close tween, so a repeated
		/// open or close request returns early.
		/// </summary>
		bool isMenuOpened;
		/// <summary>
		/// True while either tween plays; it makes IsEnabled false, so button clicks are ignored
		/// mid-animation.
		/// </summary>
		bool isTweening;
		/// <summary>
		/// Set when a close is requested during a tween; OpenMenu replays the close after its
		/// tween, and CloseMenu clears it.
		/// </summary>
		bool isReservedClose;
		/// <summary>
		/// Set after the player gives up the stage and never cleared here, so IsEnabled stays false
		/// from then on.
		/// </summary>
		bool isMenuOpenBlocked;

		/// <summary>
		/// Both lists are filled once by SetupTweenTable and replayed on every open and close.
		/// </summary>
		List<TweenAnimation.Data> openTween = new List<TweenAnimation.Data>();
		List<TweenAnimation.Data> closeTween = new List<TweenAnimation.Data>();

		/// <summary>
		/// Set up lazily on the first exit dialog and cleaned up in OnUnregistering.
		/// </summary>
		InfoBubble infoBubble = new InfoBubble();

		/// <summary>
		/// False only for main-kind stage 1, where the whole canvas stays hidden, including at the
		/// result summary.
		/// </summary>
		bool isMenuShowable;
		/// <summary>
		/// Set by ResultSummaryDisplaying and not reset here; it lets IsEnabled pass while stage
		/// input is off, and makes Exit skip the dialog.
		/// </summary>
		bool isResultSummary;

		/// <summary>
		/// Every button handler checks this. Example: while the open tween plays, isTweening is
		/// true, so a click on any menu button is dropped.
		/// </summary>
		public bool IsEnabled
		{
			get { return (StageInputModule.IsEnabled || isResultSummary) && !stageTutorial.IsTutorialRunning && !isTweening && !isMenuOpenBlocked; }
		}

		/// <summary>
		/// CloseMenuImmidiate runs before SetupTweenTable, which also puts every element at the
		/// open tween's starting scale and alpha, so the first open animates from the collapsed
		/// state.
		/// </summary>
		public override void OnRegistered()
		{
			isMenuShowable = !(stageData.PlayInfo.StageNumber == 1 && stageData.PlayInfo.Kind == Protocol.StageKind.Main);
			canvasTr.SetActive(isMenuShowable);
			// The menu button starts active even when the canvas above it is hidden; tutorial
			// handlers toggle it later.
			menuButtonTr.SetActive(true);
			CloseMenuImmidiate();
			SetupTweenTable();
			UpdateButtons();
		}

		/// <summary>
		/// Hides the canvas and releases the info bubble when the module goes away.
		/// </summary>
		public override void OnUnregistering()
		{
			canvasTr.SetActive(false);
			infoBubble.Cleanup();
		}

		[Handler("StageMenuCanvas/MenuButton")]
		System.Collections.IEnumerator Handler_MenuButton(InputAssistant.Clicked msg)
		{
			// Ignored while the menu is disabled; OpenMenu also ignores a second open.
			if (!IsEnabled) { yield break; }

			yield return OpenMenu();
		}

		[Handler("StageMenuCanvas/StageMenuButton")]
		System.Collections.IEnumerator Handler_MenuCloseButton(InputAssistant.Clicked msg)
		{
			if (!IsEnabled) { yield break; }

			yield return CloseMenu();
		}

		/// <summary>
		/// The "on" button is visible while BGM is not muted, so clicking it mutes BGM;
		/// UpdateButtons then swaps in the "off" button.
		/// </summary>
		[Handler("StageMenuCanvas/BGMOnButton")]
		void Handler_BGMOnButton(InputAssistant.Clicked msg)
		{
			if (!IsEnabled) { return; }

			new SoundModule.MuteBGMCall() { Value = true }.Dispatch();
			UpdateButtons();
		}

		[Handler("StageMenuCanvas/BGMOffButton")]
		void Handler_BGMOffButton(InputAssistant.Clicked msg)
		{
			if (!IsEnabled) { return; }

			new SoundModule.MuteBGMCall() { Value = false }.Dispatch();
			UpdateButtons();
		}

		[Handler("StageMenuCanvas/FXOnButton")]
		void Handler_FXOnButton(InputAssistant.Clicked msg)
		{
			if (!IsEnabled) { return; }

			new SoundModule.MuteSoundCall() { Value = true }.Dispatch();
			UpdateButtons();
		}

		[Handler("StageMenuCanvas/FXOffButton")]
		void Handler_FXOffButton(InputAssistant.Clicked msg)
		{
			if (!IsEnabled) { return; }

			new SoundModule.MuteSoundCall() { Value = false }.Dispatch();
			UpdateButtons();
		}

		[Handler("StageMenuCanvas/HapticOnButton")]
		void Handler_HapticOnButton(InputAssistant.Clicked msg)
		{
			if (!IsEnabled) { return; }

			// Haptics are muted by setting the static flag directly rather than dispatching a
			// call.
			HapticModule.HapticMuteStatus = true;
			UpdateButtons();
		}

		[Handler("StageMenuCanvas/HapticOffButton")]
		void Handler_HapticOffButton(InputAssistant.Clicked msg)
		{
			if (!IsEnabled) { return; }

			HapticModule.HapticMuteStatus = false;
			UpdateButtons();
		}

		[Handler("StageMenuCanvas/ExitButton")]
		IEnumerator Handler_ExitButton(InputAssistant.Clicked msg)
		{
			// The exit flow only runs when enabled; a disabled click does nothing.
			if (IsEnabled)
			{
				// The reserve flag is chosen by stage type (battery pack for nonstop stages, heart
				// otherwise); when it is false the app exits at once without a dialog.
				if (stageData.PlayInfo.IsNonstopStage() ? BatteryPack.ReserveUse : Heart.ReserveUse)
				{
					// At the result summary the exit is immediate, with no confirmation.
					if (isResultSummary)
					{
						new AppStateModule.ExitCall().Dispatch();
					}
					else
					{
						// Shows the stage partner on the left, one sorting order above the dialog
						// canvas so it draws over the dialog.
						new UICharacterEffect.Show()
						{
							ShowLeftForce = true,
							ShowRight = false,
							LeftCharacterId = stageData.PlayInfo.Partner.ToString().ToLower(),
							LeftAnimation = CharacterAnimation.AnimType.Suspicion,
							LeftAnimationLoop = CharacterAnimation.AnimType.Standing,
							SortingOrder = dialogCanvas.sortingOrder + 1,
						}.Dispatch();

						// The dialog offers continue and quit buttons;
						// DialogOptions.ConfirmWhenEscpae is passed through.
						var dialog = BasicDialog.Show(
							I18N.GetText("dialog_quitGame"),
							I18N.GetText(stageData.PlayInfo.IsNonstopStage() ? "desc_quitGameBattery" : "desc_quitGame"),
							I18N.GetText("btn_continue"), I18N.GetText("btn_quit"), DialogOptions.ConfirmWhenEscpae);

						yield return dialog.WaitForInput();

						// Progress counts as at risk when a nonstop stage has its event running at
						// level above 0, or a main stage with the butterfly event active has used
						// at least one butterfly.
						bool isOnNonstopProgress = stageData.PlayInfo.IsNonstopStage() && nonstopEventDataManager.EventStatus && nonstopEventDataManager.CurrentProgress.Level > 0;
						bool isOnEventEnabled = stageData.PlayInfo.Kind == Protocol.StageKind.Main && butterflyCollectingEventModule.IsEventActivated() && stageData.UsedButterflyCountOnStage > 0;

						// Set up on first use only; later exit dialogs reuse the same bubble.
						if (!infoBubble.IsInitialized) { infoBubble.Setup(); }

						// A first canceled answer while progress is at risk, and the bubble not
						// yet shown, displays a warning above the character's head bone (offset
						// 0.16, 0.38) and asks again once.
						if (dialog.IsCanceled && (isOnNonstopProgress || isOnEventEnabled) && !infoBubble.IsVisible)
						{
							var character = EntitySystem.Get<UICharacterEffect>();
							var position = character.GetLeftChracterBonePosition("head") + new Vector3(0.16f, 0.38f);

							// Text choice: both conditions give desc_butterflyLosing_3, butterfly
							// only gives desc_butterflyLosing_1, nonstop progress only gives
							// studioStageFail_2.
							if (isOnNonstopProgress && isOnEventEnabled)
							{
								infoBubble.Show(position, I18N.GetText("desc_butterflyLosing_3"));
							}
							else if (isOnEventEnabled)
							{
								infoBubble.Show(position, I18N.GetText("desc_butterflyLosing_1"));
							}
							else
							{
								infoBubble.Show(position, I18N.GetText("studioStageFail_2"));
							}

							// Waits 0.2 s, then clears the first answer so WaitForInput blocks for
							// a fresh one.
							yield return WaitFor.Seconds(0.2f);

							dialog.ResetInput();
							yield return dialog.WaitForInput();
						}

						// The dialog is closed before the bubble is hidden; hiding the bubble adds
						// a 0.2 s wait.
						dialog.Close();

						if (infoBubble.IsVisible)
						{
							infoBubble.Hide();
							yield return WaitFor.Seconds(0.2f);
						}

						// A canceled final answer waits for the dialog to finish closing, blocks
						// the menu and dispatches GiveUpStage; the character effect is not hidden
						// on this path.
						if (dialog.IsCanceled)
						{
							yield return dialog.WaitForClose();

							isMenuOpenBlocked = true;
							new GiveUpStage().Dispatch();
							yield break;
						}

						// Continuing hides the character and waits for the dialog to close; the
						// menu stays open.
						new UICharacterEffect.Hide().Dispatch();
						yield return dialog.WaitForClose();
					}
				}
				else
				{
					new AppStateModule.ExitCall().Dispatch();
				}
			}
		}

		/// <summary>
		/// A stage click closes an open menu, or reserves the close if a tween is running.
		/// </summary>
		[Handler]
		IEnumerator Handler(StageInputModule.Clicked msg)
		{
			yield return CheckAndClose();
		}

		/// <summary>
		/// The stage finishing closes the menu the same way.
		/// </summary>
		[Handler]
		IEnumerator Handler(Stage.Finished msg)
		{
			yield return CheckAndClose();
		}

		/// <summary>
		/// Tutorial delay, focusing and wait-for-stable phases each hide the menu button and close
		/// the menu; the matching end message shows the button again.
		/// </summary>
		[Handler]
		IEnumerator Handler(StageTutorial.TutorialDelayBegin msg)
		{
			menuButtonTr.SetActive(false);
			yield return CheckAndClose();
		}

		[Handler]
		void Handler(StageTutorial.TutorialDelayEnd msg)
		{
			menuButtonTr.SetActive(true);
		}

		[Handler]
		IEnumerator Handler(StageTutorial.FocusingBegin msg)
		{
			menuButtonTr.SetActive(false);
			yield return CheckAndClose();
		}

		[Handler]
		void Handler(StageTutorial.FocusingEnd msg)
		{
			menuButtonTr.SetActive(true);
		}

		[Handler]
		IEnumerator Handler(StageTutorial.TutorialWaitForStableBegin msg)
		{
			menuButtonTr.SetActive(false);
			yield return CheckAndClose();
		}

		[Handler]
		void Handler(StageTutorial.TutorialWaitForStableEnd msg)
		{
			menuButtonTr.SetActive(true);
		}

		/// <summary>
		/// Hides the whole canvas as well as closing the menu; ResultSummaryDisplaying can show it
		/// again.
		/// </summary>
		[Handler]
		IEnumerator Handler(StageFinishDirect.StageTotallyFinished msg)
		{
			canvasTr.SetActive(false);
			yield return CheckAndClose();
		}

		/// <summary>
		/// Re-shows the canvas only if it was showable at registration, and enables menu input past
		/// the stage input gate.
		/// </summary>
		[Handler]
		void Handler(StageResultCanvas.ResultSummaryDisplaying msg)
		{
			isResultSummary = true;
			canvasTr.SetActive(isMenuShowable);
		}

		/// <summary>
		/// Exactly one of each on/off pair is visible; both haptic buttons stay hidden when haptics
		/// are unsupported. The frame is 408 high with the haptic row and 340 without, and the exit
		/// button sits at y -310 or -230 to match; OverrideY keeps the X values.
		/// </summary>
		void UpdateButtons()
		{
			bgmOnButtonTr.SetActive(!SoundModule.IsBGMMute);
			bgmOffButtonTr.SetActive(SoundModule.IsBGMMute);

			fxOnButtonTr.SetActive(!SoundModule.IsSoundMute);
			fxOffButtonTr.SetActive(SoundModule.IsSoundMute);

			hapticOnButtonTr.SetActive(HapticModule.HapticSupportStatus && !HapticModule.HapticMuteStatus);
			hapticOffButtonTr.SetActive(HapticModule.HapticSupportStatus && HapticModule.HapticMuteStatus);

			stageMenuFrameTr.sizeDelta = stageMenuFrameTr.sizeDelta.OverrideY(HapticModule.HapticSupportStatus ? 408 : 340);

			exitButtonTr.anchoredPosition = exitButtonTr.anchoredPosition.OverrideY(HapticModule.HapticSupportStatus ? -310 : -230);
		}

		/// <summary>
		/// Hides the menu with no tween and leaves element scales and alphas as they are.
		/// </summary>
		void CloseMenuImmidiate()
		{
			isMenuOpened = false;
			stageMenuTr.SetActive(false);
		}

		/// <summary>
		/// isMenuOpened is set before the tween, so a second open during the animation returns
		/// early. A close reserved during the open tween runs right after it ends.
		/// </summary>
		IEnumerator OpenMenu()
		{
			if (isMenuOpened) { yield break; }

			isMenuOpened = true;
			isTweening = true;
			stageMenuTr.SetActive(true);
			yield return TweenAnimation.Play(openTween);
			isTweening = false;

			if (isReservedClose)
			{
				yield return CloseMenu();
			}
		}

		/// <summary>
		/// If a tween is running the close is only reserved. If the menu is closed and idle,
		/// CloseMenu returns at once.
		/// </summary>
		IEnumerator CheckAndClose()
		{
			if (isTweening)
			{
				isReservedClose = true;
			}
			else
			{
				yield return CloseMenu();
			}
		}

		/// <summary>
		/// Element scales and alphas end at the open tween's starting values, so the next open
		/// starts from the same collapsed state. A reservation made during this close tween is
		/// simply cleared, since the menu is already closing.
		/// </summary>
		IEnumerator CloseMenu()
		{
			if (!isMenuOpened) { yield break; }

			isTweening = true;
			yield return TweenAnimation.Play(closeTween);
			isTweening = false;
			isMenuOpened = false;

			if (isReservedClose)
			{
				isReservedClose = false;
			}

			stageMenuTr.SetActive(false);
		}

		/// <summary>
		/// Open entries animate alpha and scale separately (linear fade, BackOut pop), while close
		/// entries combine both flags in one entry with linear easing. Alpha delays stagger open
		/// rows by 0.025 s: BGM 0.05, FX 0.075, haptic 0.1, exit 0.125 with haptics or 0.1 without.
		/// Haptic support is read once here, though UpdateButtons reads it on every call.
		/// </summary>
		void SetupTweenTable()
		{
			openTween.Add(		// opening frame alpha
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.Linear,
					CanvasGroup = stageMenuFrameTr.GetComponent<CanvasGroup>(),
					AlphaFrom = 0.4f,
					AlphaTo = 1f,
					Duration = 0.05f,
				});
			openTween.Add(		// opening frame scale
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale,
					EasingFunc = Easing.Linear,
					RectTr = stageMenuFrameTr,
					ScaleFrom = new Vector3(0.8f, 0.2f, 0),
					ScaleTo = new Vector3(1f, 1f, 0),
					Duration = 0.1f,
				});
			openTween.Add(		// opening bgm on button alpha
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.Linear,
					CanvasGroup = bgmOnButtonTr.GetComponent<CanvasGroup>(),
					AlphaFrom = 0,
					AlphaTo = 1f,
					Duration = 0.05f,
					Delay = 0.05f,
				});
			openTween.Add(		// opening bgm on button scale
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale,
					EasingFunc = Easing.BackOut,
					RectTr = bgmOnButtonTr,
					ScaleFrom = Vector3.one * 0.8f,
					ScaleTo = Vector3.one,
					Duration = 0.05f,
					Delay = 0.05f,
				});
			openTween.Add(		// opening bgm off button alpha
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.Linear,
					CanvasGroup = bgmOffButtonTr.GetComponent<CanvasGroup>(),
					AlphaFrom = 0,
					AlphaTo = 1f,
					Duration = 0.05f,
					Delay = 0.05f,
				});
			openTween.Add(     // opening bgm off button scale
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale,
					EasingFunc = Easing.BackOut,
					RectTr = bgmOffButtonTr,
					ScaleFrom = Vector3.one * 0.8f,
					ScaleTo = Vector3.one,
					Duration = 0.05f,
					Delay = 0.05f,
				});
			openTween.Add(		// opening fx on button alpha
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.Linear,
					CanvasGroup = fxOnButtonTr.GetComponent<CanvasGroup>(),
					AlphaFrom = 0,
					AlphaTo = 1f,
					Duration = 0.05f,
					Delay = 0.075f,
				});
			openTween.Add(		// opening fx on button scale
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale,
					EasingFunc = Easing.BackOut,
					RectTr = fxOnButtonTr,
					ScaleFrom = Vector3.one * 0.8f,
					ScaleTo = Vector3.one,
					Duration = 0.05f,
					Delay = 0.05f,
				});
			openTween.Add(		// opening fx off button alpha
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.Linear,
					CanvasGroup = fxOffButtonTr.GetComponent<CanvasGroup>(),
					AlphaFrom = 0,
					AlphaTo = 1f,
					Duration = 0.05f,
					Delay = 0.075f,
				});
			openTween.Add(		// opening fx off button scale
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale,
					EasingFunc = Easing.BackOut,
					RectTr = fxOffButtonTr,
					ScaleFrom = Vector3.one * 0.8f,
					ScaleTo = Vector3.one,
					Duration = 0.05f,
					Delay = 0.05f,
				});

			if (HapticModule.HapticSupportStatus)
			{
				openTween.Add(		// opening haptic on button alpha
					new TweenAnimation.Data
					{
						AnimType = TweenAnimation.AnimationType.Alpha,
						EasingFunc = Easing.Linear,
						CanvasGroup = hapticOnButtonTr.GetComponent<CanvasGroup>(),
						AlphaFrom = 0,
						AlphaTo = 1f,
						Duration = 0.05f,
						Delay = 0.1f,
					});
				openTween.Add(		// opening haptic on button scale
					new TweenAnimation.Data
					{
						AnimType = TweenAnimation.AnimationType.Scale,
						EasingFunc = Easing.BackOut,
						RectTr = hapticOnButtonTr,
						ScaleFrom = Vector3.one * 0.8f,
						ScaleTo = Vector3.one,
						Duration = 0.05f,
						Delay = 0.05f,
					});
				openTween.Add(		// opening haptic off button alpha
					new TweenAnimation.Data
					{
						AnimType = TweenAnimation.AnimationType.Alpha,
						EasingFunc = Easing.Linear,
						CanvasGroup = hapticOffButtonTr.GetComponent<CanvasGroup>(),
						AlphaFrom = 0,
						AlphaTo = 1f,
						Duration = 0.05f,
						Delay = 0.1f,
					});
				openTween.Add(     // opening haptic off button scale
					new TweenAnimation.Data
					{
						AnimType = TweenAnimation.AnimationType.Scale,
						EasingFunc = Easing.BackOut,
						RectTr = hapticOffButtonTr,
						ScaleFrom = Vector3.one * 0.8f,
						ScaleTo = Vector3.one,
						Duration = 0.05f,
						Delay = 0.05f,
					});
			}

			openTween.Add(		// opening exit button alpha
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.Linear,
					CanvasGroup = exitButtonTr.GetComponent<CanvasGroup>(),
					AlphaFrom = 0,
					AlphaTo = 1f,
					Duration = 0.05f,
					Delay = HapticModule.HapticSupportStatus ? 0.125f : 0.1f,
				});
			openTween.Add(		// opening exit button scale
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale,
					EasingFunc = Easing.BackOut,
					RectTr = exitButtonTr,
					ScaleFrom = Vector3.one * 0.8f,
					ScaleTo = Vector3.one,
					Duration = 0.05f,
					Delay = 0.05f,
				});

			// Close runs in reverse order. With haptics the delays are exit 0, haptic 0.025, FX
			// 0.05, BGM 0.075 and frame alpha 0.1; without haptics each row after exit moves 0.025
			// s earlier.
			closeTween.Add(		// closing frame alpha
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.Linear,
					CanvasGroup = stageMenuFrameTr.GetComponent<CanvasGroup>(),
					AlphaFrom = 1f,
					AlphaTo = 0.4f,
					Duration = 0.05f,
					Delay = HapticModule.HapticSupportStatus ? 0.1f : 0.075f,
				});
			// The frame shrinks from full size to 0.8 by 0.2, the reverse of the open scale,
			// starting 0.025 s in.
			closeTween.Add(		// closing frame scale
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale,
					EasingFunc = Easing.Linear,
					RectTr = stageMenuFrameTr,
					ScaleFrom = new Vector3(1f, 1f, 0),
					ScaleTo = new Vector3(0.8f, 0.2f, 0),
					Duration = 0.1f,
					Delay = 0.025f,
				});
			closeTween.Add(		// closing bgm on button
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale | TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.Linear,
					CanvasGroup = bgmOnButtonTr.GetComponent<CanvasGroup>(),
					AlphaFrom = 1f,
					AlphaTo = 0,
					RectTr = bgmOnButtonTr,
					ScaleFrom = Vector3.one,
					ScaleTo = Vector3.one * 0.8f,
					Duration = 0.05f,
					Delay = HapticModule.HapticSupportStatus ? 0.075f : 0.05f,
				});
			closeTween.Add(		// closing bgm off button
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale | TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.Linear,
					CanvasGroup = bgmOffButtonTr.GetComponent<CanvasGroup>(),
					AlphaFrom = 1f,
					AlphaTo = 0,
					RectTr = bgmOffButtonTr,
					ScaleFrom = Vector3.one,
					ScaleTo = Vector3.one * 0.8f,
					Duration = 0.05f,
					Delay = HapticModule.HapticSupportStatus ? 0.075f : 0.05f,
				});
			closeTween.Add(		// closing fx on button
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale | TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.Linear,
					CanvasGroup = fxOnButtonTr.GetComponent<CanvasGroup>(),
					AlphaFrom = 1f,
					AlphaTo = 0,
					RectTr = fxOnButtonTr,
					ScaleFrom = Vector3.one,
					ScaleTo = Vector3.one * 0.8f,
					Duration = 0.05f,
					Delay = HapticModule.HapticSupportStatus ? 0.05f : 0.025f,
				});
			closeTween.Add(		// closing fx off button
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale | TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.Linear,
					CanvasGroup = fxOffButtonTr.GetComponent<CanvasGroup>(),
					AlphaFrom = 1f,
					AlphaTo = 0,
					RectTr = fxOffButtonTr,
					ScaleFrom = Vector3.one,
					ScaleTo = Vector3.one * 0.8f,
					Duration = 0.05f,
					Delay = HapticModule.HapticSupportStatus ? 0.05f : 0.025f,
				});

			if (HapticModule.HapticSupportStatus)
			{
				closeTween.Add(		// closing haptic on button
					new TweenAnimation.Data
					{
						AnimType = TweenAnimation.AnimationType.Scale | TweenAnimation.AnimationType.Alpha,
						EasingFunc = Easing.Linear,
						CanvasGroup = hapticOnButtonTr.GetComponent<CanvasGroup>(),
						AlphaFrom = 1f,
						AlphaTo = 0,
						RectTr = hapticOnButtonTr,
						ScaleFrom = Vector3.one,
						ScaleTo = Vector3.one * 0.8f,
						Duration = 0.05f,
						Delay = 0.025f,
					});
				closeTween.Add(     // closing haptic off button
					new TweenAnimation.Data
					{
						AnimType = TweenAnimation.AnimationType.Scale | TweenAnimation.AnimationType.Alpha,
						EasingFunc = Easing.Linear,
						CanvasGroup = hapticOffButtonTr.GetComponent<CanvasGroup>(),
						AlphaFrom = 1f,
						AlphaTo = 0,
						RectTr = hapticOffButtonTr,
						ScaleFrom = Vector3.one,
						ScaleTo = Vector3.one * 0.8f,
						Duration = 0.05f,
						Delay = 0.025f,
					});
			}
			// The exit row has no Delay set, so it starts the close sequence.
			closeTween.Add(		// closing exit button
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale | TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.Linear,
					CanvasGroup = exitButtonTr.GetComponent<CanvasGroup>(),
					AlphaFrom = 1f,
					AlphaTo = 0,
					RectTr = exitButtonTr,
					ScaleFrom = Vector3.one,
					ScaleTo = Vector3.one * 0.8f,
					Duration = 0.05f,
				});

			// These starting values match each open entry's From values (frame 0.8 by 0.2 at alpha
			// 0.4, buttons 0.8 at alpha 0), so opening does not jump. The haptic buttons get them
			// too even when unsupported, because they are hidden.
			stageMenuFrameTr.localScale = new Vector3(0.8f, 0.2f);
			stageMenuFrameTr.GetComponent<CanvasGroup>().alpha = 0.4f;

			bgmOnButtonTr.localScale = Vector3.one * 0.8f;
			bgmOnButtonTr.GetComponent<CanvasGroup>().alpha = 0;

			bgmOffButtonTr.localScale = Vector3.one * 0.8f;
			bgmOffButtonTr.GetComponent<CanvasGroup>().alpha = 0;

			fxOnButtonTr.localScale = Vector3.one * 0.8f;
			fxOnButtonTr.GetComponent<CanvasGroup>().alpha = 0;

			fxOffButtonTr.localScale = Vector3.one * 0.8f;
			fxOffButtonTr.GetComponent<CanvasGroup>().alpha = 0;

			hapticOnButtonTr.localScale = Vector3.one * 0.8f;
			hapticOnButtonTr.GetComponent<CanvasGroup>().alpha = 0;

			hapticOffButtonTr.localScale = Vector3.one * 0.8f;
			hapticOffButtonTr.GetComponent<CanvasGroup>().alpha = 0;

			exitButtonTr.localScale = Vector3.one * 0.8f;
			exitButtonTr.GetComponent<CanvasGroup>().alpha = 0;
		}
	}
}
