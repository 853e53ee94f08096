/*
 * Drives the pre-stage dialog where the player reviews the stage objectives, picks up to three
 * boosters and either starts, cancels or watches an ad for a stage bonus. Show fills the
 * properties and hands the dialog to DialogModule; OnSetup then picks the prefab, caches the child
 * widgets, shows the objectives and booster states, and may start a tutorial for the current Main
 * stage. Booster selections live in UseBoosters, which the click handlers, the infinite-booster
 * timers and the InfiniteBoosterAdded message all change through UpdateBoosterState. While a
 * tutorial runs, the OK, close and booster buttons stay disabled until TutorialEnd turns them back
 * on. The optional bonus-move button depends on a once-a-day random roll kept in StashStorage.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using MT.Common;
using MT.Model;

using MT.Protocol;

namespace MT
{

	public class StagePrepareDialog : Dialog
	{
		[SceneObject("UIRoot/TransitionCanvas")]
		GraphicRaycaster transitionRaycaster = default( GraphicRaycaster );

		[SceneObject("UIRoot/Camera")]
		Camera cameraUI = default( Camera );

		[Injection]
		ToyModule toyModule = default( ToyModule );

		[Injection]
		AdModule adModule = default( AdModule );

		[Injection]
		TailorClassEventModule tailorClassEventModule = default( TailorClassEventModule );

		[Injection]
		TimeModule timeModule = default( TimeModule );

		/// <summary>
		/// Both prefixes get PlayInfo.Kind appended, so each stage kind has its own pair of
		/// StashStorage keys, the stored roll result and the time of the last roll.
		/// </summary>
		public const string AVAILABLE_BONUS_MOVE_PREFIX = "IsBonusMoveAvailableOn";
		public const string LAST_BONUS_CHECK_TIME_PREFIX = "LastBonusAvailableCheckTimeOn";

		/// <summary>
		/// Describes one scripted tutorial: the Main stage it runs on, its kind, the key that marks
		/// it cleared, and the I18N key of its text.
		/// </summary>
		public struct Tutorial
		{
			public int StageNumber;
			public TutorialType Type;
			public string Key;
			public string Text;

			public Tutorial(int stageNumber, TutorialType type, string key, string text)
			{
				StageNumber = stageNumber;
				Type = type;
				Key = key;
				Text = text;
			}
		}

		public enum TutorialType
		{
			Booster,
			Character,
		}

		/// <summary>
		/// Built in OnSetup; entries 0 to 2 also give the unlock stage of boosters 0 to 2 in
		/// IsBoosterEnable.
		/// </summary>
		Tutorial[] tutorials = null;
		private string prefabName;

		public StagePrepareDialog()
		{
		}

		public override string PrefabName
		{
			get { return prefabName; }
		}

		public string Title { get; protected set; }

		public bool IsRetry { get; protected set; }

		public ObjectiveInfo Objective1 { get; protected set; }

		public ObjectiveInfo Objective2 { get; protected set; }

		/// <summary>
		/// UseBoosters is null until Show sets it, so these accessors only work on dialogs created
		/// through Show.
		/// </summary>
		public bool UseBooster1
		{
			get { return UseBoosters[0]; }
		}

		public bool UseBooster2
		{
			get { return UseBoosters[1]; }
		}

		public bool UseBooster3
		{
			get { return UseBoosters[2]; }
		}

		public bool InfiniteBooster1
		{
			get { return IsInfiniteMode(0); }
		}

		public bool InfiniteBooster2
		{
			get { return IsInfiniteMode(1); }
		}

		public bool InfiniteBooster3
		{
			get { return IsInfiniteMode(2); }
		}

		public StagePlayInfo PlayInfo { get; protected set; }

		protected Text TitleText = default( Text );
		protected Button CloseButtonScript = default( Button );

		protected RectTransform ButtonArea = default( RectTransform );
		protected RectTransform OkButtonTr = default( RectTransform );
		protected Button OkButtonScript = default( Button );
		protected Text OkButtonText = default( Text );

		protected RectTransform BoosterGroup = default( RectTransform );

		protected RectTransform AddBonusButtonTr = default( RectTransform );
		protected RectTransform BonusIconTr = default( RectTransform );

		protected RectTransform Objective1Tr = default( RectTransform );
		protected Image Objective1Image = default( Image );
		protected RectTransform Objective1CountTr = default( RectTransform );
		protected Text Objective1CountText = default( Text );
		protected RectTransform Objective2Tr = default( RectTransform );
		protected Image Objective2Image = default( Image );
		protected RectTransform Objective2CountTr = default( RectTransform );
		protected Text Objective2CountText = default( Text );

		protected Transform[] BoosterFocusAnchor = new Transform[3];
		protected Button[] BoosterButton = new Button[3];
		protected Transform[] BoosterBgLockeds = new Transform[3];
		protected Transform[] BoosterBgDeselecteds = new Transform[3];
		protected Transform[] BoosterBgSelecteds = new Transform[3];
		protected Transform[] BoosterBgInfiniteds = new Transform[3];
		protected RectTransform[] BoosterDeselecteds = new RectTransform[3];
		protected Text[] BoosterCountTexts = new Text[3];
		protected RectTransform[] BoosterSelecteds = new RectTransform[3];
		protected RectTransform[] BoosterChecks = new RectTransform[3];
		protected RectTransform[] BoosterInfinitys = new RectTransform[3];
		protected Text[] BoosterInfinieTimeTexts = new Text[3];
		protected RectTransform[] BoosterEmptys = new RectTransform[3];
		protected RectTransform[] BoosterLockeds = new RectTransform[3];
		/// <summary>
		/// One flag per booster, true when that booster is selected for the stage; forced true in
		/// OnSetup for boosters in infinite mode.
		/// </summary>
		protected bool[] UseBoosters = null;

		/// <summary>
		/// Index into tutorials of the running tutorial, or -1 when none runs; TutorialEnd resets
		/// it to -1.
		/// </summary>
		private int tutorialIndex = -1;
		[Managed]
		private Chore tutorialChore = null;
		private GameObject tutorialTextBox = null;
		private GameObject tutorialArrow = null;
		private GameObject tutorialArrow2 = null;
		/// <summary>
		/// These two flags are what BlockedByTutorial reads: a text box still animating in, or a
		/// text box waiting for a touch on the dialog canvas.
		/// </summary>
		private bool isTutorialTweening = false;
		private bool isWaitForClick = false;
		private CharacterSelector characterSelector = null;

		private TailoringClassProgress tailorEventScript = null;


		protected override bool OnSetup(RectTransform parentTr)
		{
			// The prefab name goes in before base.OnSetup so PrefabName already returns it while
			// the base setup runs.
			prefabName = PlayInfo.IsDifficultStage() ? "UI/HardStagePrepareDialog" : "UI/StagePrepareDialog";
			PrefabPool.Mark(prefabName);

			base.OnSetup(parentTr);

			// The array has to exist before InitBoosterComponents, because IsBoosterEnable reads
			// its StageNumber values.
			tutorials = new Tutorial[]{
				new Tutorial(14, TutorialType.Booster, "BoosterTutorial14", "tutorial_booster1"),
				new Tutorial(20, TutorialType.Booster, "BoosterTutorial20", "tutorial_booster2"),
				new Tutorial(23, TutorialType.Booster, "BoosterTutorial23", "tutorial_booster3"),
				new Tutorial(17, TutorialType.Character, "CharacterTutorial17", "tutorial_booster4"),
				new Tutorial(21, TutorialType.Character, "CharacterTutorial21", "tutorial_booster5"),
			};

			TitleText = Tr.FindChildByPath<Text>("TitleFrame/Text");

			ButtonArea = Tr.FindChildByPath<RectTransform>("ButtonArea");
			OkButtonTr = Tr.FindChildByPath<RectTransform>("OkButton");
			OkButtonScript = OkButtonTr.GetComponent<Button>();
			OkButtonText = Tr.FindChildByPath<Text>("OkButton/Text");
			CloseButtonScript = Tr.FindChildByPath<Button>("CloseButton");
			OkButtonScript.enabled = true;
			CloseButtonScript.enabled = true;

			AddBonusButtonTr = Tr.FindChildByPath<RectTransform>("AddBonusButton");
			BonusIconTr = AddBonusButtonTr.FindChildByPath<RectTransform>("BonusIcon");

			Objective1Tr = Tr.FindChildByPath<RectTransform>("ObjectiveGroup/Objective1");
			Objective1Image = Objective1Tr.GetComponent<Image>();
			Objective1CountTr = Objective1Tr.FindChildByName<RectTransform>("CountFrame");
			Objective1CountText = Objective1CountTr.FindChildByName<Text>("CountText");
			Objective2Tr = Tr.FindChildByPath<RectTransform>("ObjectiveGroup/Objective2");
			Objective2Image = Objective2Tr.GetComponent<Image>();
			Objective2CountTr = Objective2Tr.FindChildByName<RectTransform>("CountFrame");
			Objective2CountText = Objective2CountTr.FindChildByName<Text>("CountText");

			BoosterGroup = Tr.FindChildByPath<RectTransform>("BoosterGroup");
			InitBoosterComponents(0 , "BoosterGroup/Booster1");
			InitBoosterComponents(1, "BoosterGroup/Booster2");
			InitBoosterComponents(2, "BoosterGroup/Booster3");

			TitleText.SetText(Title);

			string okButtonKey = IsRetry ? I18N.GetText("btn_tryAgain") : I18N.GetText("btn_start");
			OkButtonText.SetText(okButtonKey);

			// The ad button is only offered for Main and Repeat stages; for other kinds it stays
			// hidden and the icon rotation never starts.
			bool isNormalKind = PlayInfo.Kind == StageKind.Main || PlayInfo.Kind == StageKind.Repeat;
			if (isNormalKind && adModule.IsAvailable(AdKind.BonusMove))
			{
				AddBonusButtonTr.SetActive(IsStageBonusAvailable() && adModule.Load(AdKind.BonusMove));
				bonusIconRotate = Chore.Execute(BonusIconRotateChore);
			}
			else
			{
				AddBonusButtonTr.SetActive(false);
			}
			// The bonus button shares the OK button's label, so it reads "try again" or "start"
			// the same way.
			Tr.FindChildByPath<Text>("AddBonusButton/Text").SetText(okButtonKey);

			if (Objective1.ObjectiveType != Common.ObjectiveType.None)
			{
				Objective1Tr.SetActive(true);
				Objective1Image.sprite = Objective.GetSprite(Objective1);
				// A zero or negative objective value keeps the sprite but hides the count frame.
				Objective1CountTr.SetActive(Objective1.ObjectiveValue > 0);
				Objective1CountText.SetText(Objective1.ObjectiveValue.ToString());
			}
			else
			{
				Objective1Tr.SetActive(false);
			}
			if (Objective2.ObjectiveType != Common.ObjectiveType.None)
			{
				Objective2Tr.SetActive(true);
				Objective2Image.sprite = Objective.GetSprite(Objective2);
				Objective2CountTr.SetActive(Objective2.ObjectiveValue > 0);
				Objective2CountText.SetText(Objective2.ObjectiveValue.ToString());
			}
			else 
			{
				Objective2Tr.SetActive(false);
			}

			// An infinite-mode booster always starts selected, whatever the caller passed in.
			UseBoosters[0] = UseBoosters[0] || IsInfiniteMode(0);
			UseBoosters[1] = UseBoosters[1] || IsInfiniteMode(1);
			UseBoosters[2] = UseBoosters[2] || IsInfiniteMode(2);
			UpdateBoosterState(0);
			UpdateBoosterState(1);
			UpdateBoosterState(2);

			// Runs after the booster buttons are cached, because a tutorial disables them and
			// focuses on their anchors.
			PlayBoosterTutorial();

			characterSelector = new CharacterSelector();
			characterSelector.Setup(PlayInfo);

			// The event progress panel is spawned only while the event is on and not yet cleared;
			// OnCleanup despawns it.
			bool tailorClassModuleExist = tailorClassEventModule.IsEventOn() && !tailorClassEventModule.IsEventCleared();
			if (tailorClassModuleExist)
			{
				GameObject eventObject = PrefabPool.Spawn("UI/TailoringClassProgress", "UIRoot/DialogCanvas");
				tailorEventScript = eventObject.GetComponent<TailoringClassProgress>();
				tailorEventScript.Setup(tailorClassEventModule.TailorClassWinCount, SyncResources.StageNumber);
				tailorEventScript.EnableTorsoAnimation(false);
			}

			return true;
		}

		/// <summary>
		/// Releases the tutorial objects, the character selector and the event panel before the
		/// base cleanup runs.
		/// </summary>
		protected override void OnCleanup()
		{
			Smart.Cleanup(ref tutorialArrow);
			Smart.Cleanup(ref tutorialArrow2);
			Smart.Cleanup(ref tutorialTextBox);
			Smart.Cleanup(ref characterSelector);


			if (tailorEventScript != null)
			{
				tailorEventScript.Clear();
				PrefabPool.Despawn(tailorEventScript.gameObject);
				tailorEventScript = null;
			}

			base.OnCleanup();
		}

		[Handler("./OkButton")]
		private void Handler_OkButton(InputAssistant.Clicked msg)
		{
			// The second arrow goes away before the block check, so even a blocked tap removes it.
			Smart.Cleanup(ref tutorialArrow2);

			if (BlockedByTutorial())
				return;

			// Sends the force-break message, ends any tutorial and records the funnel step before
			// Confirm closes the dialog.
			new TownPopupSequenceModule.ForceBreak().Dispatch(null);

			TutorialEnd();

			toyModule.SendFunnel("Tutorial_Select_Play");

			SoundModule.PlaySound("ButtonClick", 1);

			new UICharacterEffect.Hide().Dispatch(null);

			Confirm(DialogConfirmType.Ok);
		}

		/// <summary>
		/// Shows the rewarded ad and waits for its WatchFinished message; a failed watch hides the
		/// button and leaves the dialog open.
		/// </summary>
		[Handler("./AddBonusButton")]
		private IEnumerator Handler_AddBonusButton(InputAssistant.Clicked msg)
		{
			new UICharacterEffect.Hide().Dispatch(null);
			adModule.Show(AdKind.BonusMove);

			ChoreSignalMessage<AdModule.WatchFinished> wait = WaitFor.Message<AdModule.WatchFinished>();
			yield return wait;

			if (!wait.Message.Success)
			{
				AddBonusButtonTr.SetActive(false);
				yield break;
			}

			// A bonus type is rolled only if none is stored yet. Range with int arguments excludes
			// its upper bound, so with five BonusType names the result is 1 to 4 and the first
			// enum position is never picked.
			if (BasicStorage.StageBonusType == BonusType.None)
			{
				int stageBonusTypeNum = UnityEngine.Random.Range(1, Enum.GetNames(typeof(BonusType)).Length);
				BasicStorage.StageBonusType = stageBonusTypeNum.IntToEnum32<BonusType>();
			}

			BasicStorage.UseStageBonus = true;

			// The storage is saved right away so the bonus survives even if the game stops before
			// the stage starts.
			StorageModule.SaveNow<BasicStorage>();

			Confirm(DialogConfirmType.Ok);
		}

		[Handler("./CloseButton")]
		private void Handler_CancelButton(InputAssistant.Clicked msg)
		{
			Smart.Cleanup(ref tutorialArrow2);

			if (BlockedByTutorial())
				return;

			SoundModule.PlaySound("ButtonClick", 1);

			new UICharacterEffect.Hide().Dispatch(null);

			Cancel(DialogCancelType.Cancel);
		}
		/// <summary>
		/// Every booster handler makes the same checks: nothing happens while a tutorial text box
		/// blocks input, and a running tutorial ends before the toggle.
		/// </summary>
		[Handler("./Booster1")]
		private IEnumerator Handler_Booster1Button(InputAssistant.Clicked msg)
		{
			if (BlockedByTutorial())
				yield break;
			
			TutorialEnd();

			SoundModule.PlaySound("ButtonClick", 1);
			yield return ToggleBoosterChore(0);
		}

		[Handler("./Booster2")]
		private IEnumerator Handler_Booster2Button(InputAssistant.Clicked msg)
		{
			if (BlockedByTutorial())
				yield break;
			
			TutorialEnd();
			SoundModule.PlaySound("ButtonClick", 1);
			yield return ToggleBoosterChore(1);
		}

		[Handler("./Booster3")]
		private IEnumerator Handler_Booster3Button(InputAssistant.Clicked msg)
		{
			if (BlockedByTutorial())
				yield break;
			
			TutorialEnd();
			SoundModule.PlaySound("ButtonClick", 1);
			yield return ToggleBoosterChore(2);
		}

		[Handler("TailorEventReward1")]
		private void Handler_TailorEventReward1(InputAssistant.Clicked msg)
		{
			ShowTailorClassTooltip(1);
		}

		[Handler("TailorEventReward2")]
		private void Handler_TailorEventReward2(InputAssistant.Clicked msg)
		{
			ShowTailorClassTooltip(2);
		}

		[Handler("TailorEventReward3")]
		private void Handler_TailorEventReward3(InputAssistant.Clicked msg)
		{
			ShowTailorClassTooltip(3);
		}

		/// <summary>
		/// ChoreSignalMessage-style single scheme keeps a second press from opening another notice
		/// while one runs.
		/// </summary>
		[Handler("TailorEventInfo", ChoreScheme.Single)]
		private IEnumerator Handler_TailorEventInfo(InputAssistant.PointerDown msg)
		{
			// 의상 교체 이벤트 안내다이얼로그 표시를 직접 호출
			yield return tailorClassEventModule.NoticePopup();
		}

		/// <summary>
		/// A touch anywhere on the dialog canvas closes a locked-booster text box that waits for a
		/// click, and ends a character tutorial at once.
		/// </summary>
		[Handler("DialogCanvas/Touch")]
		private void Handler_Touch(InputAssistant.PointerDown msg)
		{
			if (isWaitForClick)
			{
				isWaitForClick = false;
				Smart.Cleanup(ref tutorialTextBox);
			}

			if(tutorialIndex != -1 && tutorials[tutorialIndex].Type == TutorialType.Character)
			{
				TutorialEnd();
			}
		}

		[Handler]
		void Handler(InfiniteBooster.InfiniteBoosterAdded msg)
		{
			// The message is ignored while the dialog transform is inactive; otherwise the booster
			// is selected and its visuals refreshed.
			if (!Tr.GetActiveSelf()) return;

			UseBoosters[msg.BoosterIndex] = true;
			UpdateBoosterState(msg.BoosterIndex);
		}

		/// <summary>
		/// The object initializer sets every property before DialogModule.Show, which matters
		/// because OnSetup reads PlayInfo, the objectives and UseBoosters. The default options let
		/// a touch outside cancel, though a tutorial replaces them.
		/// </summary>
		public static StagePrepareDialog Show(string title, bool isRetry, ObjectiveInfo objective1, ObjectiveInfo objective2, bool useBooster1, bool useBooster2, bool useBooster3, StagePlayInfo playInfo, DialogOptions options = DialogOptions.AutoClose|DialogOptions.CancelWhenTouchOutside)
		{
			var dialog = new StagePrepareDialog
			{
				Title = title,
				IsRetry = isRetry,
				Objective1 = objective1,
				Objective2 = objective2,
				UseBoosters = new[] {
					useBooster1, useBooster2, useBooster3
				},
				PlayInfo = playInfo,
				Options = options,
			};

			DialogModule.Show(dialog);

			return dialog;
		}

		/// <summary>
		/// The event panel and the character selector start their own show tweens before the base
		/// dialog animation is awaited.
		/// </summary>
		protected override IEnumerator InAnimation()
		{
			if(tailorEventScript != null)
			{
				tailorEventScript.ShowTween();
			}

			if (characterSelector != null)
			{
				characterSelector.Show();
			}

			yield return base.InAnimation();
		}

		protected override IEnumerator OutAnimation()
		{
			if (tailorEventScript != null)
			{
				tailorEventScript.HideTween();
			}

			if (characterSelector != null)
			{
				characterSelector.Hide();
			}

			yield return base.OutAnimation();
		}

		/// <summary>
		/// Shows one child of the bonus icon at a time, moving to the next every second; RotateInc
		/// advances the index with the child count as its bound.
		/// </summary>
		private IEnumerator BonusIconRotateChore()
		{
			int visibleIndex = 0;
			while (true)
			{
				for (int i = 0; i < BonusIconTr.childCount; ++i)
				{
					BonusIconTr.GetChild(i).SetActive(i == visibleIndex);
				}

				yield return WaitFor.Seconds(1.0f);

				visibleIndex = visibleIndex.RotateInc(BonusIconTr.childCount);
			}
		}

		/// <summary>
		/// Toggle order: ignore taps while a text box is up or the dialog has finished; leave
		/// infinite boosters selected; explain locked boosters; offer a purchase when selecting a
		/// booster the player has none of; else flip the flag.
		/// </summary>
		private IEnumerator ToggleBoosterChore(int index)
		{
			if(tutorialTextBox != null || IsClosed || IsConfirmed || IsCanceled)
			{
				yield break;
			}

			if (IsInfiniteMode(index))
			{
				yield break;
			}

			if (!IsBoosterEnable(index))
			{
				tutorialTextBox = PrefabPool.Spawn("UI/TutorialTextBox", "UIRoot/DialogCanvas", "TutorialTextBox");

				TutorialTextBox script = tutorialTextBox.GetComponent<TutorialTextBox>();
				// The text number is the index plus two, so index 1 gives tutorial_booster3Locked;
				// for any partner other than the first one checked, the tutorial_ prefix is
				// replaced with the alternate one.
				string textKey = string.Format("tutorial_booster{0}Locked", index + 2);
				textKey = characterSelector.CurrentCharacter == PartnerCharacter.Jamie 
					? textKey : textKey.Replace("tutorial_", "tutorial_jerome_");
				script.SetText(I18N.GetText(textKey));
				script.SetRectWithoutCharacter(700, 270);
				script.SetTouchEnable(true);

				tutorialTextBox.transform.SetPositionXY(0, -0.2f);
				tutorialTextBox.SetActive(true);
				script.SetCursorBlink(true);

				isTutorialTweening = true;
				yield return script.PlayTweenYield();
				isTutorialTweening = false;

				// The box now waits for a touch, which Handler_Touch handles; until then
				// BlockedByTutorial stops the other buttons.
				isWaitForClick = true;

				yield break;
			}

			// The buy dialog only opens when selecting, not deselecting. If it is cancelled the
			// flag stays as it was; if it closes any other way the booster gets selected.
			if (!UseBoosters[index] && SyncResources.BoosterIndexToCount(index) < 1)
			{
				var dialog = BoosterBuyDialog.Show(index, DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside | DialogOptions.ChildDialog);
				yield return dialog.WaitForClose();
				if (dialog.IsCanceled)
					yield break;
			}

			UseBoosters[index] = !UseBoosters[index];
			UpdateBoosterState(index);
		}
		/// <summary>
		/// Caches the widgets of one booster slot and draws it as locked or deselected, greying its
		/// images when locked; UpdateBoosterState then takes over for unlocked slots.
		/// </summary>
		void InitBoosterComponents(int index, string path)
		{
			var tr = Tr.FindChildByPath(path);

			BoosterFocusAnchor[index] = tr.FindChildByName<Transform>("FocusAnchor");
			BoosterBgLockeds[index] = tr.FindChildByPath<Transform>("BoosterFrame/BgLocked");
			BoosterBgDeselecteds[index] = tr.FindChildByPath<Transform>("BoosterFrame/BgDeselected");
			BoosterBgSelecteds[index] = tr.FindChildByPath<Transform>("BoosterFrame/BgSelected");
			BoosterBgInfiniteds[index] = tr.FindChildByPath<Transform>("BoosterFrame/BgInfinited");

			BoosterDeselecteds[index] = tr.FindChildByName<RectTransform>("Deselected");
			BoosterCountTexts[index] = BoosterDeselecteds[index].FindChildByName<Text>("Text");
			BoosterSelecteds[index] = tr.FindChildByName<RectTransform>("Selected");
			BoosterChecks[index] = tr.FindChildByPath<RectTransform>("Selected/Check");
			BoosterInfinitys[index] = tr.FindChildByPath<RectTransform>("Selected/Infinity");
			BoosterInfinieTimeTexts[index] = tr.FindChildByPath<Text>("Selected/Infinity/Timer/Text");
			BoosterEmptys[index] = tr.FindChildByName<RectTransform>("Empty");
			BoosterLockeds[index] = tr.FindChildByName<RectTransform>("Locked");
			BoosterButton[index] = tr.GetComponent<Button>();

			Transform boosterImageTransform = tr.FindChildByPath<Transform>("BoosterFrame/BoosterImage");
			Image boosterImageScript = boosterImageTransform.GetComponent<Image>();
			Image[] allImages = boosterImageTransform.GetComponentsInChildren<Image>();
			bool isEnable = IsBoosterEnable(index);
			
			BoosterBgLockeds[index].SetActive(!isEnable);
			BoosterBgDeselecteds[index].SetActive(isEnable);
			BoosterBgSelecteds[index].SetActive(false);
			BoosterBgInfiniteds[index].SetActive(false);

			BoosterLockeds[index].SetActive(!isEnable);
			BoosterDeselecteds[index].SetActive(false);
			BoosterSelecteds[index].SetActive(false);
			BoosterChecks[index].SetActive(true);
			BoosterInfinitys[index].SetActive(false);
			BoosterEmptys[index].SetActive(false);

			if (boosterImageScript != null)
			{
				boosterImageScript.color = isEnable ? Color.white : Color.grey;
			}
			if(allImages != null)
			{
				foreach(Image image in allImages)
				{
					image.color = isEnable ? Color.white : Color.grey;
				}
			}
		}

		/// <summary>
		/// Locked boosters return early, keeping the look set in InitBoosterComponents. For a
		/// selected booster in infinite mode the infinite background and timer show and the
		/// countdown starts; when it is not selected and the count is below one, the empty marker
		/// shows instead of the count.
		/// </summary>
		void UpdateBoosterState(int index)
		{
			if (IsBoosterEnable(index) == false) return;

			var itemCount = SyncResources.BoosterIndexToCount(index);

			BoosterBgDeselecteds[index].SetActive(!UseBoosters[index]);
			BoosterBgSelecteds[index].SetActive(UseBoosters[index] && !IsInfiniteMode(index));
			BoosterBgInfiniteds[index].SetActive(UseBoosters[index] && IsInfiniteMode(index));

			BoosterDeselecteds[index].SetActive(!UseBoosters[index] && itemCount > 0);
			BoosterCountTexts[index].SetText(itemCount.ToString());
			BoosterSelecteds[index].SetActive(UseBoosters[index]);
			BoosterChecks[index].SetActive(UseBoosters[index] && !IsInfiniteMode(index));
			BoosterInfinitys[index].SetActive(UseBoosters[index] && IsInfiniteMode(index));
			BoosterEmptys[index].SetActive(!UseBoosters[index] && itemCount < 1);

			SetInfiniteTimerChore(index, UseBoosters[index] && IsInfiniteMode(index));
		}

		/// <summary>
		/// With tutorials off every booster is enabled, and so is every booster outside the Main
		/// group. In Main, booster 1 opens once the stage number reaches tutorials[1].StageNumber,
		/// 20: stage 19 leaves it locked and stage 20 enables it.
		/// </summary>
		private bool IsBoosterEnable(int index)
		{
			if (TutorialOptions.IsTutorialOn == false)
			{
				return true;
			}

			if (index < 0 && tutorials.Length <= index)
			{
				return false;
			}

			if (PlayInfo.Group != "Main")
			{
				return true;
			}
			if (tutorials[index].StageNumber <= PlayInfo.StageNumber)
			{
				return true;
			}

			return false;
		}

		private bool IsInfiniteMode(int index)
		{
			ServerItemType boosterType = InfiniteBooster.TranslateInfiniteItem(index);
			return InfiniteBooster.IsInfiniteTime(boosterType);
		}

		/// <summary>
		/// Fields cannot be passed by ref through the switch, so the chosen timer is copied to a
		/// local, stopped, maybe replaced by a new chore, and written back to the same field.
		/// </summary>
		private void SetInfiniteTimerChore(int index, bool active)
		{
			Chore boosterInfiniteTimer;
			switch (index)
			{
				case 0:
					boosterInfiniteTimer = booster1InfiniteTimer;
					break;
				case 1:
					boosterInfiniteTimer = booster2InfiniteTimer;
					break;
				case 2:
					boosterInfiniteTimer = booster3InfiniteTimer;
					break;
				default:
					return;
			}

			Smart.Cleanup(ref boosterInfiniteTimer);

			if (active)
			{
				boosterInfiniteTimer = Chore.Create(InfiniteTimerChore(index));
				boosterInfiniteTimer.Execute();
			}

			switch (index)
			{
				case 0: booster1InfiniteTimer = boosterInfiniteTimer; break;
				case 1: booster2InfiniteTimer = boosterInfiniteTimer; break;
				case 2: booster3InfiniteTimer = boosterInfiniteTimer; break;
			}
		}

		[Managed]
		private Chore booster1InfiniteTimer = null;
		[Managed]
		private Chore booster2InfiniteTimer = null;
		[Managed]
		private Chore booster3InfiniteTimer = null;
		[Managed]
		private Chore bonusIconRotate = null;

		/// <summary>
		/// Refreshes the remaining-time text every game second; once infinite mode ends it
		/// deselects the booster, redraws it and leaves the loop.
		/// </summary>
		private IEnumerator InfiniteTimerChore(int index)
		{
			while (true)
			{
				if (!IsInfiniteMode(index))
				{
					UseBoosters[index] = false;
					UpdateBoosterState(index);
					break;
				}

				ServerItemType type = InfiniteBooster.TranslateInfiniteItem(index);
				BoosterInfinieTimeTexts[index].SetText(InfiniteBooster.GetInfiniteRemainTimeString(type, 0L));

				yield return WaitFor.GameSeconds(1);
			}
		}

		/// <summary>
		/// Only Main stages have tutorials. The loop stops at the first entry for the stage, so an
		/// already cleared entry leaves tutorialIndex at -1 and no tutorial runs.
		/// </summary>
		private void PlayBoosterTutorial()
		{
			if (PlayInfo.Group != "Main")
			{
				return;
			}

			tutorialIndex = -1;
			for(int i = 0; i < tutorials.Length; ++i)
			{
				if(tutorials[i].StageNumber == PlayInfo.StageNumber)
				{	
					if (MT.Tutorial.IsTutorialCleared(tutorials[i].Key) == false)
					{
						tutorialIndex = i;
					}
					break;
				}
			}

			if(tutorialIndex == -1)
			{
				return;
			}

			foreach (Button b in BoosterButton)
			{
				b.enabled = false;
			}
			OkButtonScript.enabled = false;
			CloseButtonScript.enabled = false;

			// Leaving out CancelWhenTouchOutside keeps a touch outside the dialog from cancelling
			// it during the tutorial.
			Options = DialogOptions.AutoClose;

			if (tutorials[tutorialIndex].Type == TutorialType.Booster)
			{
				tutorialChore = Chore.Execute(BoosterTutorialChore, tutorialIndex);
			}
			else if (tutorials[tutorialIndex].Type == TutorialType.Character)
			{
				tutorialChore = Chore.Execute(CharacterTutorialChore, tutorialIndex);
			}
		}

		/// <summary>
		/// Waits for the Opened message so the anchor position is read after the dialog is shown.
		/// The tutorial is marked cleared as soon as its text appears, not when the player acts.
		/// </summary>
		private IEnumerator BoosterTutorialChore(int index)
		{
			yield return WaitFor.Message<Opened>();

			Vector3 pos = BoosterFocusAnchor[index].position;

			tutorialTextBox = PrefabPool.Spawn("UI/TutorialTextBox", "UIRoot/TransitionCanvas", "TutorialTextBox");

			TutorialTextBox script = tutorialTextBox.GetComponent<TutorialTextBox>();
			string textKey = characterSelector.CurrentCharacter == PartnerCharacter.Jamie 
				? tutorials[index].Text : tutorials[index].Text.Replace("tutorial_", "tutorial_jerome_");
			script.SetText(I18N.GetText(textKey));
			script.SetRectWithoutCharacter(700, 200);
			script.SetTouchEnable(false);

			tutorialTextBox.transform.SetPositionXY(0, -0.72f);
			tutorialTextBox.SetActive(true);
			script.SetCursorBlink(false);
			script.PlayTween();
							
			MT.Tutorial.AddTutorialCleared(tutorials[index].Key);

			// Viewport points run from 0 to 1 and are mapped to -1 to 1 for the focus centre: a
			// viewport x of 0.75 gives 0.5. The radius is the viewport distance from the centre to
			// the point half a unit to the right.
			Vector3 viewportPoint = cameraUI.WorldToViewportPoint(pos);
			Vector3 sideRightPoint = cameraUI.WorldToViewportPoint(Vector3.right * 0.5f);

			TransitionModule.TutorialFocus(
				TransitionDirection.Out, 0.3f,
				new Vector2(viewportPoint.x*2-1, viewportPoint.y*2-1), 
				0.85f,
				Vector3.Distance(new Vector3(0.5f, 0.5f), sideRightPoint),
				Vector2.one
				);

			yield return WaitFor.Seconds(0.3f);
			// After the 0.3 second focus the transition canvas stops taking raycasts and only the
			// focused booster's button is turned on, so that booster is the one button the player
			// can press.
			transitionRaycaster.enabled = false;
			BoosterButton[index].enabled = true;

			tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", "UIRoot/TransitionCanvas", "Arrow");
			tutorialArrow.SetActive(true);
			tutorialArrow.transform.position = new Vector3(pos.x, pos.y + 0.45f);
			tutorialArrow.transform.localRotation = Quaternion.identity;
			tutorialArrow.transform.Rotate(Vector3.forward, -90);
		}

		/// <summary>
		/// Shows the character tutorial text; touch is only enabled after the tween ends, and the
		/// tutorial is then marked cleared.
		/// </summary>
		private IEnumerator CharacterTutorialChore(int index)
		{
			yield return WaitFor.Message<Opened>();
			
			characterSelector.AddTutorialArrow();

			tutorialTextBox = PrefabPool.Spawn("UI/TutorialTextBox", "UIRoot/DialogCanvas", "TutorialTextBox");

			TutorialTextBox script = tutorialTextBox.GetComponent<TutorialTextBox>();
			script.SetText(I18N.GetText(tutorials[index].Text));
			script.SetRectWithoutCharacter(700, 220);
			script.SetTouchEnable(false);

			tutorialTextBox.transform.SetPositionXY(0, -0.44f);
			tutorialTextBox.SetActive(true);
			script.SetCursorBlink(false);

			isTutorialTweening = true;
			yield return script.PlayTweenYield();
			isTutorialTweening = false;

			script.SetTouchEnable(true);

			MT.Tutorial.AddTutorialCleared(tutorials[index].Key);
		}

		/// <summary>
		/// Does nothing when no tutorial runs. Otherwise it removes the tutorial objects, stops the
		/// chore, turns every button and the transition raycaster back on and stops the focus; a
		/// character tutorial also leaves a second arrow under ButtonArea at x 250.
		/// </summary>
		private void TutorialEnd()
		{
			if (tutorialIndex == -1)
			{
				return;
			}

			new TownTutorial.Done().Dispatch(null);

			Smart.Cleanup(ref tutorialTextBox);
			Smart.Cleanup(ref tutorialArrow);
			Smart.Cleanup(ref tutorialChore);

			if (tutorials[tutorialIndex].Type == TutorialType.Character)
			{
				tutorialArrow2 = PrefabPool.Spawn("UI/TutorialArrow", ButtonArea, "Arrow");
				tutorialArrow2.transform.Rotate(Vector3.forward, 180);
				tutorialArrow2.transform.RectTransform().anchoredPosition = new Vector2(250, 0);
				tutorialArrow2.SetActive(true);
			}

			tutorialIndex = -1;
			

			foreach (Button b in BoosterButton)
			{
				b.enabled = true;
			}
			CloseButtonScript.enabled = true;
			OkButtonScript.enabled = true;
			transitionRaycaster.enabled = true;
			TransitionModule.Stop();

			characterSelector.RemoveTutorialArrow();
		}

		private bool BlockedByTutorial()
		{
			return isTutorialTweening || isWaitForClick;
		}

		private void ShowTailorClassTooltip(int index)
		{
			if (tailorEventScript != null)
			{
				tailorEventScript.ShowTooltip(index);
			}
		}

		/// <summary>
		/// A stored 1 returns true every time. A stored 0 returns false until the UTC date changes,
		/// and then the roll is made again. The chance grows with rewarded-video watches: 60
		/// watches need a random value below 30, about a 30% chance, and 100 or more raise it to
		/// 40%.
		/// </summary>
		private bool IsStageBonusAvailable()
		{
			string openKey = AVAILABLE_BONUS_MOVE_PREFIX + PlayInfo.Kind;
			string lastCheckTimeKey = LAST_BONUS_CHECK_TIME_PREFIX + PlayInfo.Kind;

			int val;

			// open check
			if (StashStorage.IntKeys.TryGetValue(openKey, out val))
			{
				if (val == 1) return true;

				DateTime c = StashStorage.GetDateTime(lastCheckTimeKey, DateTime.MinValue).Date;  // 마지막 체크날짜
				bool isSameDate = timeModule.UniversalTime.Date == c;							 // 오늘과 날짜를 비교 (시간 무시)
				if (isSameDate) return false;
			}

			// random check
			int totalWatchCount = adModule.GetRewardedVideoTotalWatchCount();
			int randValue = UnityEngine.Random.Range(0, 100);

			bool isCheckSuccess = false;
			if (totalWatchCount >= 100) isCheckSuccess = randValue < 40;
			else if (totalWatchCount >= 50) isCheckSuccess = randValue < 30;
			else isCheckSuccess = randValue < 20;

			// store
			StashStorage.SetInt(openKey, isCheckSuccess ? 1 : 0);
			StashStorage.SetDateTime(lastCheckTimeKey, timeModule.UniversalTime);
			StorageModule.SaveNow<StashStorage>();

			return isCheckSuccess;
		}
	}
}
