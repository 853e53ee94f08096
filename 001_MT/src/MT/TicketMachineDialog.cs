/*
 * Runs the ticket machine popup, where the player claims event tickets once a cooldown has run
 * out. Show builds the dialog and hands it to DialogModule, then OnSetup finds the child UI
 * objects and creates the animation chores. UpdateChore polls the module every game second to
 * switch the OK button between its ready and cooldown states. An OK click runs
 * ProcessReceiveTicket, which hides the menu, calls TryReceiveTicket and plays the machine clip
 * with its effects and haptics. It then waits for a tap on the foreground, flies three tickets to
 * the status canvas and brings the menu back. The onWaitingContinue flag, shared by the three
 * click handlers, decides which input counts at each moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using MT.Model;
using DG.Tweening;

namespace MT
{
	public class TicketMachineDialog : Dialog
	{
		public override string PrefabName { get { return "UI/TicketMachineDialog"; } }

		/// <summary>
		/// Anchored positions for ShowMenu and HideMenu. Each hide position is its show position
		/// moved 250 units down (96 to -154, 150 to -100, 20 to -230), so all three controls slide
		/// the same distance together.
		/// </summary>
		static private readonly Vector3 OK_BUTTOM_SHOW_POSITION = new Vector3(0.0f, 96.0f);
		static private readonly Vector3 OK_BUTTOM_HIDE_POSITION = new Vector3(0.0f, -154.0f);
		static private readonly Vector3 TIMER_BUTTOM_SHOW_POSITION = new Vector3(0.0f, 150.0f);
		static private readonly Vector3 TIMER_BUTTOM_HIDE_POSITION = new Vector3(0.0f, -100.0f);
		static private readonly Vector3 BACK_BUTTOM_SHOW_POSITION = new Vector3(25.0f, 20.0f);
		static private readonly Vector3 BACK_BUTTOM_HIDE_POSITION = new Vector3(25.0f, -230.0f);
		/// <summary>
		/// Position of the right character sent with the show message in ShowCharacter.
		/// </summary>
		static private readonly Vector3 SPINE_CHARACTER_POSITION = new Vector3(-240.0f, -160.0f);

		private const float BUBBLE_ANIMATION_DURATION = 0.2f;
		private const float UI_ANIMATION_DURATION = 0.5f;

		/// <summary>
		/// Stagger between ticket flights. Its loop runs i = 2, 1, 0, so the delays are (3 - i) *
		/// 0.2 = 0.2, 0.4 and 0.6 seconds.
		/// </summary>
		private const float REWARD_TICKET_FLY_ANIMATION_DELAY = 0.2f;
		/// <summary>
		/// TicketTrs is indexed from REWARD_TICKET_COUNT - 1 down to 0, so this count must not
		/// exceed the three transforms added in OnSetup.
		/// </summary>
		private const int REWARD_TICKET_COUNT = 3;

		/// <summary>
		/// Haptic timeline: wait 0.85 s, give 8 pulses 0.1 s apart (0.8 s), wait 0.8 s, then give 3
		/// pulses 0.4 s apart, about 3.65 s in all. The 0.85 s first wait is also the
		/// PlayStartEffect delay, so the start effect and the first pulse coincide.
		/// </summary>
		private const float HAPTIC_FIRST_WAIT_DURATION = 0.85f;
		private const float HAPTIC_SHAKE_WAIT_TERM = 0.1f;
		private const float HAPTIC_SECOND_WAIT_DURATION = 0.8f;
		private const float HAPTIC_TICKET_WAIT_TERM = 0.4f;
		private const int HAPTIC_SHAKE_COUNT = 8;
		private const int HAPTIC_TICKET_COUNT = 3;

		[SceneObject("UIRoot/DialogCanvas")]
		Canvas canvas;
		[SceneObject("UIRoot/DialogCanvas/Background")]
		CanvasGroup backgroundCg;
		/// <summary>
		/// InAnimation reads this canvas's sorting order to place the dialog canvas one step below
		/// it.
		/// </summary>
		[SceneObject("UIRoot/PlayerStatusCanvas")]
		Canvas statusCanvas;

		/// <summary>
		/// Supplies the cooldown state read by the handler and UpdateChore, and performs the
		/// receive in ProcessReceiveTicket.
		/// </summary>
		[Injection]
		TicketMachineModule module;

		/// <summary>
		/// These references are looked up by child path in OnSetup and stay null until it has run.
		/// </summary>
		protected Button OkButton;
		protected Text OkButtonText;
		protected RectTransform TimerTr;
		protected RectTransform TimerIcon;
		protected Text TimeText;
		protected RectTransform OkActiveImageTr;
		protected RectTransform OkInactiveImageTr;

		protected RectTransform BubbleTr;
		protected Canvas BubbleCanvas;
		protected Text BubbleText;
		protected CanvasGroup BubbleTextCanvasGroup;

		protected CanvasGroup TapTextCanvasGroup;

		protected RectTransform BackButtonTr;

		protected Animator Animator;
		protected RectTransform FrameTr;
		protected RectTransform Foreground;
		protected RectTransform TicketParentTr;
		/// <summary>
		/// Holds Ticket_out1, Ticket_out2 and Ticket_out3 in that order; the reward loop indexes it
		/// directly.
		/// </summary>
		protected List<RectTransform> TicketTrs = new List<RectTransform>();

		/// <summary>
		/// True only from the end of the machine clip until the foreground tap. While it is set, OK
		/// and Back are ignored and only a Foreground click is accepted.
		/// </summary>
		bool onWaitingContinue;

		/// <summary>
		/// Saved in InAnimation and written back in OutAnimation, after the hide chores finish.
		/// </summary>
		int originalSortingOrder;
		UICharacterEffect uiCharacterEffect;

		/// <summary>
		/// Set by Show through the object initializer before setup, then written into the button
		/// label in OnSetup.
		/// </summary>
		public string OkButtonStr { get; protected set; }

		/// <summary>
		/// Only updateChore is started here with Chore.Execute. The ten animation chores are only
		/// created, and are run later through their own Execute calls.
		/// </summary>
		protected override bool OnSetup(RectTransform parentTr)
		{
			base.OnSetup(parentTr);

			uiCharacterEffect = new UICharacterEffect();
			uiCharacterEffect.Setup();

			onWaitingContinue = false;

			OkButton = Tr.FindChildByPath<Button>("OkButton");
			OkButtonText = Tr.FindChildByPath<Text>("OkButton/Text");
			OkActiveImageTr = Tr.FindChildByPath<RectTransform>("OkButton/ItemButton");
			OkInactiveImageTr = Tr.FindChildByPath<RectTransform>("OkButton/ItemButtonLock");

			TimerTr = Tr.FindChildByPath<RectTransform>("Timer");
			TimerIcon = Tr.FindChildByPath<RectTransform>("Timer/Icon");
			TimeText = Tr.FindChildByPath<Text>("Timer/TimeText");

			BubbleTr = Tr.FindChildByPath<RectTransform>("BubbleBox");
			BubbleCanvas = Tr.FindChildByPath<Canvas>("BubbleBox");
			BubbleText = Tr.FindChildByPath<Text>("BubbleBox/Description");
			BubbleTextCanvasGroup = Tr.FindChildByPath<CanvasGroup>("BubbleBox/Description");

			TapTextCanvasGroup = Tr.FindChildByPath<CanvasGroup>("Text_Tap");

			BackButtonTr = Tr.FindChildByPath<RectTransform>("ScreenArea/Back");
			Animator = Tr.FindChildByPath<Animator>("Frame_TicketMachine");
			FrameTr = Tr.FindChildByPath<RectTransform>("Frame_TicketMachine");

			Foreground = Tr.FindChildByPath<RectTransform>("Foreground");
			TicketParentTr = Tr.FindChildByPath<RectTransform>("Ticket_out/Ticket_out");
			TicketTrs.Add(Tr.FindChildByPath<RectTransform>("Ticket_out/Ticket_out1"));
			TicketTrs.Add(Tr.FindChildByPath<RectTransform>("Ticket_out/Ticket_out2"));
			TicketTrs.Add(Tr.FindChildByPath<RectTransform>("Ticket_out/Ticket_out3"));

			OkButtonText.SetText(OkButtonStr);

			// The tap hint starts invisible because ShowTapText fades it in from alpha 0.
			TapTextCanvasGroup.alpha = 0.0f;

			BubbleTr.SetActive(false);
			// Foreground is active only during ProcessReceiveTicket, the only time its click
			// handler has work to do.
			Foreground.SetActive(false);

			// Kept off so the machine clip does not play until a ticket is received.
			Animator.enabled = false;

			showCharacterChore = Chore.Create(ShowCharacter);
			hideCharacterChore = Chore.Create(HideCharacter);
			dialogInAnimationChore = Chore.Create(DialogInAnimation);
			dialogOutAnimationChore = Chore.Create(DialogOutAnimation);
			showMenuChore = Chore.Create(ShowMenu);
			hideMenuChore = Chore.Create(HideMenu);
			showTapTextChore = Chore.Create(ShowTapText);
			hideTapTextChore = Chore.Create(HideTapText);
			showBubbleChore = Chore.Create(ShowBubble);
			hideBubbleChore = Chore.Create(HideBubble);

			updateChore = Chore.Execute(UpdateChore);

			return true;
		}

		protected override void OnCleanup()
		{
			Smart.Cleanup(ref uiCharacterEffect);

			// The list is cleared because OnSetup appends to it rather than replacing it.
			TicketTrs.Clear();

			base.OnCleanup();
		}

		/// <summary>
		/// The handler returns early while the dialog is not interactable or a result is waiting
		/// for a tap, and also when the module reports that a ticket cannot be received. Otherwise
		/// the whole receive sequence runs inside this handler.
		/// </summary>
		[Handler("./OkButton", ChoreScheme.Single)]
		IEnumerator Handler_OkButton(InputAssistant.Clicked msg)
		{
			if (IsInteractable == false)
				yield break;

			if (onWaitingContinue)
				yield break;

			// 아직 티켓 받을 수 없음.
			if (module.CanReceiveTicket() == false)
				yield break;

			SoundModule.PlaySound("ButtonClick");

			yield return ProcessReceiveTicket();
		}

		/// <summary>
		/// Back is ignored while waiting for the continue tap, so the dialog cannot be cancelled in
		/// the middle of the reward sequence.
		/// </summary>
		[Handler("./Back")]
		void Handler_Back(InputAssistant.Clicked msg)
		{
			if (IsInteractable == false)
				return;

			if (onWaitingContinue)
				return;

			SoundModule.PlaySound("ButtonClick");

			Cancel();
		}

		/// <summary>
		/// A click here counts only while onWaitingContinue is set. It dispatches
		/// ForegroundClicked, which both ProcessReceiveTicket and the result effect wait on.
		/// Clearing the flag afterwards makes later clicks do nothing.
		/// </summary>
		[Handler("./Foreground")]
		void Handler_Foreground(InputAssistant.PointerClicked msg)
		{
			if (IsInteractable == false)
				return;

			if (onWaitingContinue == false)
				return;

			HapticModule.TriggerHaptic(HapticType.UI);

			new ForegroundClicked().Dispatch(null);
			onWaitingContinue = false;
		}

		/// <summary>
		/// A message with no data, used only as a signal between the foreground click and the
		/// waiting coroutines.
		/// </summary>
		public class ForegroundClicked : MessageBase {}

		/// <summary>
		/// By default the dialog closes automatically and is cancelled by a touch outside it.
		/// </summary>
		public static TicketMachineDialog Show(string ok, DialogOptions options = DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside)
		{
			var dialog = new TicketMachineDialog
			{
				OkButtonStr = ok,
				Options = options,
			};

			DialogModule.Show(dialog);

			return dialog;
		}

		/// <summary>
		/// Puts the dialog canvas one sorting step below the status canvas, switches the status bar
		/// to the event ticket view and disables it. The bubble starts 0.3 s after the character is
		/// shown because ShowBubble reads the character's head bone position.
		/// </summary>
		protected override IEnumerator InAnimation()
		{
			originalSortingOrder = canvas.sortingOrder;
			canvas.sortingOrder = statusCanvas.sortingOrder - 1;

			new PlayerStatus.SetVisibleCall{VisibleStatus = StatusType.EventTicket}.Dispatch(null);
			new PlayerStatus.SetEnableCall{Enable = false}.Dispatch(null);

			ResetAnimationChores();

			dialogInAnimationChore.Execute();
			showCharacterChore.Execute();
			
			DPC.Reserve(0.3f, () =>
			{
				showBubbleChore.Execute();
			});

			yield return WaitFor.All(WaitFor.Chore(dialogInAnimationChore), WaitFor.Chore(showCharacterChore), WaitFor.Chore(showBubbleChore));
		}

		/// <summary>
		/// Sorting order and status bar are restored only after all three hide chores have
		/// finished, so the status bar keeps its ticket view during the zoom out.
		/// </summary>
		protected override IEnumerator OutAnimation()
		{
			ResetAnimationChores();

			dialogOutAnimationChore.Execute();
			hideCharacterChore.Execute();
			hideBubbleChore.Execute();
			
			yield return WaitFor.All(WaitFor.Chore(dialogOutAnimationChore), WaitFor.Chore(hideCharacterChore), WaitFor.Chore(hideBubbleChore));

			canvas.sortingOrder = originalSortingOrder;
			new PlayerStatus.SetVisibleCall{VisibleStatus = StatusType.Default}.Dispatch(null);
			new PlayerStatus.SetEnableCall{Enable = true}.Dispatch(null);
		}

		[Managed]
		private Chore updateChore;
		/// <summary>
		/// Runs for the whole life of the dialog and refreshes once per game second. When a ticket
		/// is ready, it shows a fixed text, hides the timer icon and enables the button. Otherwise
		/// it shows the remaining cooldown as a short time span and locks the button. The display
		/// can lag the real state by up to a second, which is why the OK handler checks
		/// CanReceiveTicket again itself.
		/// </summary>
		protected IEnumerator UpdateChore()
		{
			while(true)
			{
				if (module.CanReceiveTicket())
				{
					TimeText.SetText(Model.I18N.GetText("desc_ticketMachine04"));
					TimerIcon.SetActive(false);
					OkButton.interactable = true;
					OkActiveImageTr.SetActive(true);
					OkInactiveImageTr.SetActive(false);
				}
				else
				{
					var cooldownRemainTime = module.GetRemainCooldownTime();
					TimeText.SetText(Model.I18N.GetLocalizedTimeSpanShort(cooldownRemainTime));
					TimerIcon.SetActive(true);
					OkButton.interactable = false;
					OkActiveImageTr.SetActive(false);
					OkInactiveImageTr.SetActive(true);
				}

				yield return WaitFor.GameSeconds(1.0f);
			}
		}

		[Managed]
		Chore showCharacterChore;
		[Managed]
		Chore hideCharacterChore;
		[Managed]
		Chore dialogInAnimationChore;
		[Managed]
		Chore dialogOutAnimationChore;
		[Managed]
		Chore showMenuChore;
		[Managed]
		Chore hideMenuChore;
		[Managed]
		Chore showTapTextChore;
		[Managed]
		Chore hideTapTextChore;
		[Managed]
		Chore showBubbleChore;
		[Managed]
		Chore hideBubbleChore;

		/// <summary>
		/// Each sequence calls this before starting its chores; updateChore is not included.
		/// </summary>
		void ResetAnimationChores()
		{
			showCharacterChore.Reset();
			hideCharacterChore.Reset();
			dialogInAnimationChore.Reset();
			dialogOutAnimationChore.Reset();
			showMenuChore.Reset();
			hideMenuChore.Reset();
			showTapTextChore.Reset();
			hideTapTextChore.Reset();
			showBubbleChore.Reset();
			hideBubbleChore.Reset();
		}

		IEnumerator DialogInAnimation()
		{
			SoundModule.PlaySound(PopupOpenSound);
			
			Tr.SetActive(true);
			yield return DialogAnimation.ZoomIn(Tr, backgroundCg, true);
		}

		/// <summary>
		/// Tr is deactivated only after the zoom out completes, and one more update passes before
		/// the chore ends.
		/// </summary>
		IEnumerator DialogOutAnimation()
		{
			SoundModule.PlaySound(PopupCloseSound, 1f, 0.2f);
			
			yield return DialogAnimation.ZoomOut(Tr, backgroundCg, true);
			Tr.SetActive(false);

			yield return WaitFor.Update();
		}

		/// <summary>
		/// Controls wait on each other in this order: menu hidden, ticket received, machine clip
		/// played, tap waited for, tickets flown, clip rewound, menu and bubble restored.
		/// Foreground stays active from start to end, so it goes inactive only after the bubble is
		/// back.
		/// </summary>
		IEnumerator ProcessReceiveTicket()
		{
			ResetAnimationChores();

			Foreground.SetActive(true);
			hideMenuChore.Execute();

			var eventTicketStatus = EntitySystem.Get<EventTicketStatus>();
			// Sets the status to a custom value equal to the current EventTicketValue before
			// TryReceiveTicket. SetTrackMode(true) after the fly chore ends this mode.
			eventTicketStatus.SetTrackMode(isTrackMode: false, customValue: eventTicketStatus.EventTicketValue);

			module.TryReceiveTicket();

			new UICharacterEffect.Animation
			{
				RightCharacter = CharacterAnimation.AnimType.Success,
			}.DelayedDispatch(2.0f);

			hideBubbleChore.Execute();
			
			// The start effect and haptics are started without being awaited, so they run
			// alongside the clip.
			Chore.Execute(PlayStartEffect(HAPTIC_FIRST_WAIT_DURATION));
			Chore.Execute(PlayHaptic);
			
			SoundModule.PlaySound("TicketMachine");
			
			// The clip length sets the wait. The result effect spawns 0.35 s before the clip ends;
			// a 3.0 s clip, for example, shows the effect at 2.65 s and the tap text at 3.0 s.
			var animLength = TownUtility.GetAnimationClipLength(Animator, "Frame_TicketMachine");

			Animator.enabled = true;
			
			Chore.Execute(PlayResultEffectUntilMessageReceived<ForegroundClicked>(animLength - 0.35f));

			yield return WaitFor.GameSeconds(animLength);

			{
				showTapTextChore.Execute();
				onWaitingContinue = true;

				yield return WaitFor.Message<ForegroundClicked>();

				hideTapTextChore.Execute();
			}

			{
				var flyDataList = new List<TownUtility.ItemFlyData>();

				// Runs backwards, so Ticket_out3 flies first at 0.2 s and Ticket_out1 last at 0.6
				// s. As each ticket lands, FuncOnEnd sets the custom value to EventTicketValue +
				// 1, read at that moment.
				for(int i = REWARD_TICKET_COUNT - 1; 0 <= i; --i)
				{
					flyDataList.Add(new TownUtility.ItemFlyData
					{
						Type = TownUtility.ItemFlyType.EventTicket,
						Tr = TicketTrs[i],
						CanvasTr = statusCanvas.transform,
						SkipRestoreTrVisibleStatus = true,
						ScaleFactors = new[] { 0.7f, 0.45f, 0.0f },
						Delay = (REWARD_TICKET_COUNT - i) * REWARD_TICKET_FLY_ANIMATION_DELAY,
						FuncOnEnd = () =>
						{
							eventTicketStatus.SetTrackMode(isTrackMode: false, customValue: eventTicketStatus.EventTicketValue + 1);
						}
					});
				}

				var flyChore = Chore.Execute(TownUtility.ItemFlyChore(flyDataList, 0));

				yield return WaitFor.Chore(flyChore);

				eventTicketStatus.SetTrackMode(isTrackMode: true);
			}

			// Play with layer -1 and normalized time 0 rewinds the clip to its first frame. One
			// update lets that pose apply before the Animator is disabled again, and the tickets
			// are then made visible.
			Animator.Play("Frame_TicketMachine", -1, 0.0f);

			foreach (var ticketTr in TicketTrs)
			{
				ticketTr.SetActive(true);
			}

			yield return WaitFor.Update();
			Animator.enabled = false;

			// Returns the character to its standing pose after the Success pose dispatched with a
			// 2 s delay.
			new UICharacterEffect.Animation
			{
				RightCharacter = CharacterAnimation.AnimType.Standing,
			}.Dispatch(null);

			showMenuChore.Execute();
			yield return WaitFor.Chore(showMenuChore);

			// The bubble runs after the menu has finished, not together with it.
			showBubbleChore.Execute();
			yield return WaitFor.Chore(showBubbleChore);

			Foreground.SetActive(false);
		}

		/// <summary>
		/// Places the effect on the machine frame, one sorting step above the dialog canvas.
		/// </summary>
		IEnumerator PlayStartEffect(float delay = 0.0f)
		{
			if (0.0f < delay)
			{
				yield return WaitFor.GameSeconds(delay);
			}

			var fx = FXPlayer.PlayOneShot("FX/Prefab/FX_ticketmachine_start", Vector3.zero, 3.0f, "UIRoot/DialogCanvas");
			fx.Fx.transform.position = FrameTr.position;
			fx.SetSortingOrder(canvas.sortingOrder + 1);
		}

		/// <summary>
		/// The spawned effect runs until a message of type T arrives. With ForegroundClicked, the
		/// same tap that ends ProcessReceiveTicket's wait also stops and despawns it.
		/// </summary>
		IEnumerator PlayResultEffectUntilMessageReceived<T>(float delay = 0.0f)
			where T : MessageBase
		{
			if (0.0f < delay)
			{
				yield return WaitFor.GameSeconds(delay);
			}

			var fx = FXPlayer.Spawn("FX/Prefab/FX_ticketmachine_result", Vector3.zero, "UIRoot/DialogCanvas");
			fx.Fx.transform.position = TicketParentTr.position;
			fx.SetSortingOrder(canvas.sortingOrder + 1);
			fx.Run();

			yield return WaitFor.Message<T>();

			fx.Stop();
			fx.Despawn();
		}

		IEnumerator PlayHaptic()
		{
			yield return WaitFor.GameSeconds(HAPTIC_FIRST_WAIT_DURATION);

			for (int i = 0; i < HAPTIC_SHAKE_COUNT; ++i)
			{
				// The last of the eight shake pulses is a heavy impact; the rest are medium.
				var isFinalHaptic = (i == HAPTIC_SHAKE_COUNT - 1);
				HapticModule.TriggerHaptic(isFinalHaptic ? HapticType.HeavyImpact : HapticType.MediumImpact);

				yield return WaitFor.GameSeconds(HAPTIC_SHAKE_WAIT_TERM);
			}

			yield return WaitFor.GameSeconds(HAPTIC_SECOND_WAIT_DURATION);

			for (int i = 0; i < HAPTIC_TICKET_COUNT; ++i)
			{
				HapticModule.TriggerHaptic(HapticType.UI);

				yield return WaitFor.GameSeconds(HAPTIC_TICKET_WAIT_TERM);
			}
		}

		/// <summary>
		/// Shows only the right character, one sorting step above the dialog canvas. The fixed 0.5
		/// s wait is how long the chore lasts.
		/// </summary>
		IEnumerator ShowCharacter()
		{
			new UICharacterEffect.Show
			{
				ShowLeft = false,
				ShowRightForce = true,
				RightCharacterId = "diana",
				RightCharacterPosition = SPINE_CHARACTER_POSITION,
				SortingOrder = canvas.sortingOrder + 1
			}.Dispatch(null);

			yield return WaitFor.GameSeconds(0.5f);
		}

		IEnumerator HideCharacter()
		{
			new UICharacterEffect.Hide().Dispatch(null);

			yield return WaitFor.GameSeconds(0.5f);
		}

		IEnumerator ShowBubble()
		{
			BubbleTr.SetActive(true);
			// Offset from the character's head bone. The sorting order of +2 keeps the bubble
			// above the character at +1.
			BubbleTr.position = uiCharacterEffect.GetRightChracterBonePosition("head") + new Vector3(-0.15f, 0.45f);
			BubbleText.SetText(Model.I18N.GetText("desc_ticketMachine05"));
			BubbleTextCanvasGroup.alpha = 0.0f;
			BubbleCanvas.sortingOrder = canvas.sortingOrder + 2;

			var animationList = new List<TweenAnimation.Data>
			{
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale,
					EasingFunc = Easing.BackOut,
					RectTr = BubbleTr,
					ScaleFrom = 0.1f * Vector3.one,
					ScaleTo = 1.0f * Vector3.one,
					Duration = BUBBLE_ANIMATION_DURATION,
				},

				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.SineIn,
					CanvasGroup = BubbleTextCanvasGroup,
					AlphaFrom = 0.0f,
					AlphaTo = 1.0f,
					Duration = BUBBLE_ANIMATION_DURATION,
				}
			};

			yield return TweenAnimation.Play(animationList);
		}

		/// <summary>
		/// The bubble is deactivated only after the text fade and the shrink to 0.1 scale have
		/// played.
		/// </summary>
		IEnumerator HideBubble()
		{
			var animationList = new List<TweenAnimation.Data>
			{
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Alpha,
					EasingFunc = Easing.SineOut,
					CanvasGroup = BubbleTextCanvasGroup,
					AlphaFrom = 1.0f,
					AlphaTo = 0.0f,
					Duration = BUBBLE_ANIMATION_DURATION,
				},

				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.Scale,
					EasingFunc = Easing.BackIn,
					RectTr = BubbleTr,
					ScaleFrom = 1.0f * Vector3.one,
					ScaleTo = 0.1f * Vector3.one,
					Duration = BUBBLE_ANIMATION_DURATION,
				}
			};

			yield return TweenAnimation.Play(animationList);

			BubbleTr.SetActive(false);
		}

		/// <summary>
		/// Slides the OK button, timer and Back button from their hide positions to their show
		/// positions with a BackOut ease.
		/// </summary>
		IEnumerator ShowMenu()
		{
			var animationList = new List<TweenAnimation.Data>
			{
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.AnchoredPosition,
					EasingFunc = Easing.BackOut,
					RectTr = OkButton.RectTransform(),
					AnchoredPositionFrom = OK_BUTTOM_HIDE_POSITION,
					AnchoredPositionTo = OK_BUTTOM_SHOW_POSITION,
					Duration = UI_ANIMATION_DURATION,
				},
				
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.AnchoredPosition,
					EasingFunc = Easing.BackOut,
					RectTr = TimerTr,
					AnchoredPositionFrom = TIMER_BUTTOM_HIDE_POSITION,
					AnchoredPositionTo = TIMER_BUTTOM_SHOW_POSITION,
					Duration = UI_ANIMATION_DURATION,
				},
				
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.AnchoredPosition,
					EasingFunc = Easing.BackOut,
					RectTr = BackButtonTr,
					AnchoredPositionFrom = BACK_BUTTOM_HIDE_POSITION,
					AnchoredPositionTo = BACK_BUTTOM_SHOW_POSITION,
					Duration = UI_ANIMATION_DURATION,
				}
			};

			yield return TweenAnimation.Play(animationList);
		}

		/// <summary>
		/// The reverse of ShowMenu, with a linear ease.
		/// </summary>
		IEnumerator HideMenu()
		{
			var animationList = new List<TweenAnimation.Data>
			{
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.AnchoredPosition,
					EasingFunc = Easing.Linear,
					RectTr = OkButton.RectTransform(),
					AnchoredPositionFrom = OK_BUTTOM_SHOW_POSITION,
					AnchoredPositionTo = OK_BUTTOM_HIDE_POSITION,
					Duration = UI_ANIMATION_DURATION,
				},
				
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.AnchoredPosition,
					EasingFunc = Easing.Linear,
					RectTr = TimerTr,
					AnchoredPositionFrom = TIMER_BUTTOM_SHOW_POSITION,
					AnchoredPositionTo = TIMER_BUTTOM_HIDE_POSITION,
					Duration = UI_ANIMATION_DURATION,
				},
				
				new TweenAnimation.Data
				{
					AnimType = TweenAnimation.AnimationType.AnchoredPosition,
					EasingFunc = Easing.Linear,
					RectTr = BackButtonTr,
					AnchoredPositionFrom = BACK_BUTTOM_SHOW_POSITION,
					AnchoredPositionTo = BACK_BUTTOM_HIDE_POSITION,
					Duration = UI_ANIMATION_DURATION,
				}
			};
			
			yield return TweenAnimation.Play(animationList);
		}

		IEnumerator ShowTapText()
		{
			var data = new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.Alpha,
				EasingFunc = Easing.Linear,
				CanvasGroup = TapTextCanvasGroup,
				AlphaFrom = 0.0f,
				AlphaTo = 1.0f,
				Duration = UI_ANIMATION_DURATION,
			};
			yield return TweenAnimation.Play(data);
		}

		/// <summary>
		/// Fades the tap hint out once the continue tap has been received.
		/// </summary>
		IEnumerator HideTapText()
		{
			var data = new TweenAnimation.Data
			{
				AnimType = TweenAnimation.AnimationType.Alpha,
				EasingFunc = Easing.BackOut,
				CanvasGroup = TapTextCanvasGroup,
				AlphaFrom = 1.0f,
				AlphaTo = 0.0f,
				Duration = UI_ANIMATION_DURATION,
			};
			yield return TweenAnimation.Play(data);
		}
	}
}
