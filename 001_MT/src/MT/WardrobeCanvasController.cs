/*
 * Runs the wardrobe screen where a character's jacket, pants and cosmetic costumes are browsed,
 * previewed on the runway canvas and then bought or applied. A town character-selection message
 * sets targetCharacter and builds sorted item views from the wardrobe module. Item clicks and
 * color clicks are forwarded to the runway canvas as set calls and re-broadcast as Selected or
 * ColorSelected. The OK button first runs CheckCostume, which may buy selected but uncollected
 * items, and only then applies the parts; cancel and the back key close without applying.
 * targetCharacter, itemViews, isVisible and isCustomizable are shared by nearly every method, and
 * targetCharacter must be set before any wardrobe or shortcut setup, because those methods read
 * its CharacterId.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using DarkTonic.MasterAudio;
using Melvezo;
using MT.Model;
using MT.Common;

namespace MT
{
	/// <summary>
	/// A Module whose [Handler] methods receive dispatched messages. OnRegistered already reads the
	/// attribute-bound fields, so they must be filled before it runs.
	/// </summary>
	public class WardrobeCanvasController : Module
	{
		/// <summary>
		/// Broadcast by DispatchSelected for user picks and for the worn item of each type during
		/// setup. One instance, selectedMsg, is reused for every dispatch, so receivers should read
		/// it and not keep it.
		/// </summary>
		public class Selected : MessageBase
		{
			public CostumeItem Item;
			public Character TargetCharacter;
		}

		/// <summary>
		/// Broadcast with the chosen preset's name. A null PresetName stands for the character's
		/// default color swatch, which has no preset item.
		/// </summary>
		public class ColorSelected : MessageBase
		{
			public CostumeItemType ItemType;
			public string PresetName;
		}

		/// <summary>
		/// Asks for costume states to be re-read and the lists re-sorted. It is ignored while no
		/// character is targeted.
		/// </summary>
		public class RefreshCall : MessageBase
		{
		}

		/// <summary>
		/// Asks only for the tab counts and new marks to be recomputed. It is ignored while no
		/// character is targeted.
		/// </summary>
		public class UpdateCountCall : MessageBase
		{
		}

		/// <summary>
		/// Sent on tab toggles and at the end of Show. It is handled in this class to mark exposed
		/// new items one frame later.
		/// </summary>
		public class TabOpened : MessageBase
		{
		}

		/// <summary>
		/// Sent after a shortcut switch, once the wardrobe has been rebuilt for the new character.
		/// </summary>
		public class TargetCharacterChanged : MessageBase
		{
			public Character TargetCharacter;
		}

		/// <summary>
		/// Camera used to project the new-mark corners to screen space when visibility inside a
		/// scroll viewport is checked.
		/// </summary>
		[SceneObject("UIRoot/Camera")]
		Camera camera;

		/// <summary>
		/// Parent for the temporary preview characters that are built only to bake thumbnails.
		/// </summary>
		[SceneObject("CharacterView")]
		GameObject characterView;

		/// <summary>
		/// Root of the wardrobe UI. Show and Hide turn it on and off, and it is registered as the
		/// dispatch node in OnRegistered.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", "UIRoot/RunwayCanvas", "WardrobeCanvas")]
		RectTransform canvasTr;

		// 1062x1440의 크기를 가지고 있는 패널, 여자 캐릭터의 x값(-340) 인식을 위해서 앵커 포지션을 쓰지 않음
		[Prefab("Town/WardrobeCanvas", ChildPath = "WardrobePanel")]
		RectTransform panelTr;

		/// <summary>
		/// Content roots are switched on and off per tab in Show, and jacket is the one left
		/// active.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", ChildPath = "CustomizeContent")]
		RectTransform customizeContentRootTr;

		[Prefab("Town/WardrobeCanvas", ChildPath = "CosmeticContent")]
		RectTransform cosmeticContentRootTr;

		[Prefab("Town/WardrobeCanvas", ChildPath = "JacketContent")]
		RectTransform jacketContentRootTr;

		[Prefab("Town/WardrobeCanvas", ChildPath = "PantsContent")]
		RectTransform pantsContentRootTr;

		/// <summary>
		/// Scroll content transforms. A new character selection resets their local Y to 0 so each
		/// list starts at the top.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", ChildPath = "CustomizeContent/Content")]
		RectTransform customizeContentTr;

		[Prefab("Town/WardrobeCanvas", ChildPath = "CosmeticContent/Content")]
		RectTransform cosmeticContentTr;

		[Prefab("Town/WardrobeCanvas", ChildPath = "JacketContent/Content")]
		RectTransform jacketContentTr;

		[Prefab("Town/WardrobeCanvas", ChildPath = "PantsContent/Content")]
		RectTransform pantsContentTr;

		/// <summary>
		/// These share their objects with the content roots but are read as ScrollRects. Their
		/// viewport is the area that counts as exposed for new marks.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", ChildPath = "CosmeticContent")]
		ScrollRect cosmeticScrollRect;

		[Prefab("Town/WardrobeCanvas", ChildPath = "JacketContent")]
		ScrollRect jacketScrollRect;

		[Prefab("Town/WardrobeCanvas", ChildPath = "PantsContent")]
		ScrollRect pantsScrollRect;

		/// <summary>
		/// Slides between Y -50, hidden, and Y +50, shown.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", ChildPath = "BottomButtons")]
		RectTransform bottomButtonsTr;

		/// <summary>
		/// Slides between X -400, hidden, and X 0, shown.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", ChildPath = "LeftButtons")]
		RectTransform leftButtonsTr;

		/// <summary>
		/// Its active state decides whether the back key may close the wardrobe.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", ChildPath = "BottomButtons/CancelButton")]
		RectTransform cancelButtonTr;

		/// <summary>
		/// Customize tab, shown only for characters whose table row has the Customizable specialty.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", ChildPath = "Tabs/CustomizeTab")]
		Toggle customizeTab;

		[Prefab("Town/WardrobeCanvas", ChildPath = "Tabs/CosmeticTab")]
		Toggle cosmeticTab;

		[Prefab("Town/WardrobeCanvas", ChildPath = "Tabs/JacketTab")]
		Toggle jacketTab;

		[Prefab("Town/WardrobeCanvas", ChildPath = "Tabs/PantsTab")]
		Toggle pantsTab;

		/// <summary>
		/// Shows "collected/total" for the tab, or nothing when the tab has no items.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", ChildPath = "Tabs/CosmeticTab/Count")]
		Text cosmeticCountText;

		[Prefab("Town/WardrobeCanvas", ChildPath = "Tabs/JacketTab/Count")]
		Text jacketCountText;

		[Prefab("Town/WardrobeCanvas", ChildPath = "Tabs/PantsTab/Count")]
		Text pantsCountText;

		/// <summary>
		/// Shown while the tab has unseen items, and its Text child shows their number.
		/// </summary>
		[Prefab("Town/WardrobeCanvas", ChildPath = "Tabs/CosmeticTab/NewMark")]
		RectTransform cosmeticNewMark;

		[Prefab("Town/WardrobeCanvas", ChildPath = "Tabs/JacketTab/NewMark")]
		RectTransform jacketNewMark;

		[Prefab("Town/WardrobeCanvas", ChildPath = "Tabs/PantsTab/NewMark")]
		RectTransform pantsNewMark;

		// 캐릭터 바로가기 관련 UI
		[Prefab("Town/WardrobeCanvas", ChildPath = "LeftButtons/CharacterSelectButton/Name")]
		Text selectedShortcutName;

		/// <summary>
		/// Header image of the current character. It also serves as the size target when every
		/// thumbnail is baked at registration.
		/// </summary>
		[Prefab(
			"Town/WardrobeCanvas",
			ChildPath = "LeftButtons/CharacterSelectButton/CharacterImage/Image")]
		Image selectedShortcutImage;

		/// <summary>
		/// Its X scale is -1 while the shortcut list is open and 1 while it is closed.
		/// </summary>
		[Prefab(
			"Town/WardrobeCanvas",
			ChildPath = "LeftButtons/CharacterSelectButton/Arrow")]
		Transform shortcutArrow;

		/// <summary>
		/// Holds one button per character, cloned from defaultCharacterButton.
		/// </summary>
		[Prefab(
			"Town/WardrobeCanvas",
			ChildPath = "LeftButtons/CharacterSelectButton/List")]
		Transform shortcutList;

		/// <summary>
		/// Template for shortcut buttons. Each clone is named after a CharacterId, which
		/// Handler_CharacterShortcut uses to look the character up.
		/// </summary>
		[Prefab(
			"Town/WardrobeCanvas",
			ChildPath = "LeftButtons/CharacterSelectButton/ListItem")]
		GameObject defaultCharacterButton;

		/// <summary>
		/// Source of costume states, the worn and reserved items, seen flags and part application.
		/// </summary>
		[Injection]
		WardrobeModule wardrobeModule;

		[Injection]
		SyncReportModule syncModule;

		/// <summary>
		/// Owns the SpineCharacter that previews the outfit being edited.
		/// </summary>
		[Injection]
		RunwayCanvasController runwayCanvas;

		/// <summary>
		/// Lists town characters and finds one by id.
		/// </summary>
		[Injection]
		CharacterViewModule characterViewModule;

		/// <summary>
		/// Receives the tutorial funnel event.
		/// </summary>
		[Injection]
		ToyModule toyModule;

		/// <summary>
		/// Item views per costume type. A key is added on first use in AddToItemViews, and the
		/// whole map is emptied on each rebuild and on close.
		/// </summary>
		EnumDictionary<CostumeItemType, List<CostumeItemView>> itemViews
			= new EnumDictionary<CostumeItemType, List<CostumeItemView>>();

		/// <summary>
		/// Reused message instances, so no new allocation is made per dispatch.
		/// </summary>
		Selected selectedMsg
			= new Selected();

		ColorSelected colorSelectedMsg
			= new ColorSelected();

		/// <summary>
		/// Null while the wardrobe is closed. The Refresh and UpdateCount handlers check it before
		/// doing anything.
		/// </summary>
		Character targetCharacter;

		/// <summary>
		/// Category and color group views of the customize tab, cleaned up and rebuilt whenever
		/// that tab is set up again.
		/// </summary>
		List<EntityBase> customizeTabItems
			= new List<EntityBase>();

		//캐릭터 썸네일 관련 Variables
		public static Dictionary<string, Sprite> CharacterThumbnails = new Dictionary<string, Sprite>();

		/// <summary>
		/// Reused for every color pick and refilled before each dispatch.
		/// </summary>
		RunwayCanvasController.SetColorCall setColorCall
			= new RunwayCanvasController.SetColorCall();

		TabOpened tabOpenedMsg
			= new TabOpened();

		// 반복되는 컬렉션 정렬 기준 순서들
		static readonly List<UserRecordType> LOCKED_SALE_ITEM_SORT_ORDER
			= new List<UserRecordType>()
			{
				UserRecordType.GetAttendanceReward,
				UserRecordType.ConnectFacebook,
				UserRecordType.SendHeart,
				UserRecordType.ShareSnapshot,
				UserRecordType.ClearLevel,
				UserRecordType.UseButterfly,
				UserRecordType.UseCoin,
				UserRecordType.WatchAdvertisement,
				UserRecordType.ClearEpisode,
			};

		/// <summary>
		/// Scratch buffer for GetWorldCorners. Index 0 is the bottom-left corner and index 2 the
		/// top-right.
		/// </summary>
		Vector3[] cornerVectors
			= new Vector3[4];

		/// <summary>
		/// Frame slide-in tween, built once in OnRegistered. Each show tween is cancelled by Hide
		/// and each hide tween by Show.
		/// </summary>
		[Managed]
		Chore showFrameChore;
		/// <summary>
		/// Frame slide-out tween. Its end callback deactivates the canvas.
		/// </summary>
		[Managed]
		Chore hideFrameChore;
		/// <summary>
		/// Bottom buttons slide-in tween.
		/// </summary>
		[Managed]
		Chore showBottomButtonsChore;
		/// <summary>
		/// Bottom buttons slide-out tween.
		/// </summary>
		[Managed]
		Chore hideBottomButtonsChore;
		/// <summary>
		/// Left buttons slide-in tween.
		/// </summary>
		[Managed]
		Chore showLeftButtonsChore;
		/// <summary>
		/// Left buttons slide-out tween.
		/// </summary>
		[Managed]
		Chore hideLeftButtonsChore;

		/// <summary>
		/// Makes Show and Hide idempotent and stops runway zoom requests while the panel is hidden.
		/// </summary>
		bool isVisible;
		/// <summary>
		/// Copied from the character table's Customizable flag on every wardrobe setup.
		/// </summary>
		bool isCustomizable;

		/// <summary>
		/// Kept only so Dialog.Canceled can tell the tutorial dialog apart from other dialogs.
		/// </summary>
		Dialog tutorialDialog;
		/// <summary>
		/// Pooled tutorial arrow, or null when no arrow is shown.
		/// </summary>
		GameObject tutorialArrow;

		public WardrobeCanvasController()
		{
		}

		/// <summary>
		/// The frame tweens capture panelTr's anchored Y as it is at registration; only X is
		/// overridden. For a 1062-wide panel, the frame slides between X 1072, off-screen right
		/// (width + 10), and X -30. Showing takes 0.8 seconds and hiding 0.6 seconds. The
		/// screenshot button is shown only when the "UseScreenshotFeature" config is on, and the
		/// canvas starts inactive.
		/// </summary>
		public override void OnRegistered()
		{
			canvasTr.FindChildByName<RectTransform>("ScreenshotButton").SetActive(GameSystem.IsConfigOn("UseScreenshotFeature", false));
			canvasTr.SetActive(false);

			isVisible = false;
			// FuncOnStart activates the canvas so the slide-in can be seen from its first frame.
			showFrameChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = panelTr,
				AnchoredPositionFrom = panelTr.anchoredPosition.OverrideX(panelTr.rect.width + 10F),
				AnchoredPositionTo = panelTr.anchoredPosition.OverrideX(-30F),
				Duration = 0.8F,
				FuncOnStart = () => { canvasTr.SetActive(true); },
			});

			// FuncOnEnd deactivates the canvas only once the slide-out has finished.
			hideFrameChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = panelTr,
				AnchoredPositionFrom = panelTr.anchoredPosition.OverrideX(-30F),
				AnchoredPositionTo = panelTr.anchoredPosition.OverrideX(panelTr.rect.width + 10F),
				Duration = 0.6F,
				FuncOnEnd = () => { canvasTr.SetActive(false); },
			});

			showBottomButtonsChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = bottomButtonsTr,
				AnchoredPositionFrom = new Vector3(0F, -50F),
				AnchoredPositionTo = new Vector3(0F, +50F),
				Duration = 0.8F,
			});

			hideBottomButtonsChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = bottomButtonsTr,
				AnchoredPositionFrom = new Vector3(0F, +50F),
				AnchoredPositionTo = new Vector3(0F, -50F),
				Duration = 0.6F,
			});

			showLeftButtonsChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = leftButtonsTr,
				AnchoredPositionFrom = new Vector3(-400F, 0F),
				AnchoredPositionTo = new Vector3(0F, 0F),
				Duration = 0.8F,
			});

			hideLeftButtonsChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data()
			{
				AnimType = TweenAnimation.AnimationType.AnchoredPosition,
				EasingFunc = Easing.ExpoOut,
				RectTr = leftButtonsTr,
				AnchoredPositionFrom = new Vector3(0F, 0F),
				AnchoredPositionTo = new Vector3(-400F, 0F),
				Duration = 0.6F,
			});

			// Every scroll movement re-checks which new marks are fully inside the viewport.
			cosmeticScrollRect.onValueChanged.AddListener(x => ReserveExposedCostumeSeen(CostumeItemType.Cosmetic));
			jacketScrollRect.onValueChanged.AddListener(x => ReserveExposedCostumeSeen(CostumeItemType.Jacket));
			pantsScrollRect.onValueChanged.AddListener(x => ReserveExposedCostumeSeen(CostumeItemType.Pants));

			// Registers canvasTr as the dispatch node for this module. OnUnregistering undoes
			// this.
			DispatcherNodeComponent.Register(canvasTr, this);
			// Fills CharacterThumbnails for every customizable character up front.
			BakeAllCustomizableCharacterShorcutIcon();
		}

		/// <summary>
		/// The thumbnail sprites and their textures were created at runtime, so each is destroyed
		/// here before the static dictionary is emptied. The scroll listeners added in OnRegistered
		/// are removed as well.
		/// </summary>
		public override void OnUnregistering()
		{
			targetCharacter = null;
			ClearItemViews();
			Smart.Cleanup(ref customizeTabItems);
			Smart.Cleanup(ref tutorialArrow);
			tutorialDialog = null;
			foreach (var thumbnail in CharacterThumbnails.Values)
				ReleaseThumbnail(thumbnail);
			CharacterThumbnails.Clear();

			cosmeticScrollRect.onValueChanged.RemoveAllListeners();
			jacketScrollRect.onValueChanged.RemoveAllListeners();
			pantsScrollRect.onValueChanged.RemoveAllListeners();

			DispatcherNodeComponent.Unregister(canvasTr, this);
		}

		/// <summary>
		/// Reselecting the character already targeted does nothing. Otherwise, behind a focus
		/// transition, it sets the target, resets scroll positions, builds the wardrobe with a
		/// first-time runway ShowCall, rebuilds shortcuts and shows the panel at once.
		/// </summary>
		[Handler(ChoreScheme.SingleManaged)]
		IEnumerator Handler(TownCanvasController.CharacterSelectionStarted msg)
		{
			if (targetCharacter == msg.TargetCharacter)
				yield break;

			yield return TransitionManager.TransitionOn(TransitionType.Focus);
			targetCharacter = msg.TargetCharacter;
			customizeContentTr.localPosition = customizeContentTr.localPosition.OverrideY(0F);
			cosmeticContentTr.localPosition = cosmeticContentTr.localPosition.OverrideY(0F);
			jacketContentTr.localPosition = jacketContentTr.localPosition.OverrideY(0F);
			pantsContentTr.localPosition = pantsContentTr.localPosition.OverrideY(0F);
			SetupCharacterWardrobe(isFirstSetup: true);
			SetupCharacterShortcut();
			// The shortcut list opens by itself only when the selection came with the
			// "WardrobeMenu" filter and the character has no unseen costume.
			bool shortcutStatus = msg.Filter != null && msg.Filter.ToString() == "WardrobeMenu" && !wardrobeModule.HasAnyUnseenCostume(targetCharacter.CharacterId);
			SetCharacterShortcutVisible(shortcutStatus);

			Show(immediately: true);
			SetupTutorial();
			TransitionManager.TransitionOff();
		}

		/// <summary>
		/// CheckCostume runs first. If it returns false (purchase dialog cancelled or not enough
		/// currency), the wardrobe stays open unchanged. Once parts are applied, the panel slides
		/// away while the runway plays an outfit-change animation and recenters, and after 2
		/// seconds the screen transitions out. Both branches then end the selection, hide the
		/// runway, restore the default status bar and run the attendance check.
		/// </summary>
		[Handler("./OkButton", ChoreScheme.SingleManaged)]
		IEnumerator Handler_OkButton(InputAssistant.Clicked msg)
		{
			var checkResult = ChoreReturn.Call(CheckCostume());
			yield return checkResult;
			if (!checkResult.Value)
				yield break;

			// Captured before the waits so the thumbnail rebake uses the same id.
			var prevCharacterId = targetCharacter.CharacterId;
			var applied = wardrobeModule.ApplyCharacterParts(prevCharacterId, runwayCanvas.SpineCharacter);
			if (applied)
			{
				targetCharacter.UpdateCharacterParts();

				new RunwayCanvasController.FxPlayCall().Dispatch();
				Hide(immediately: false);
				UpdateTutorial(visible: false);

				var randomAnimRequest = new RunwayCanvasController.RandomAnimRequest()
				{
					AnimGroup = CharacterAnimation.AnimGroup.ChangeOutfit,
				};

				var moveRequest = new RunwayCanvasController.MoveRequest()
				{
					TargetPosition = Vector2.zero,
					Interval = 0.2F,
					Easing = Easing.Equation.CubicOut,
				};

				randomAnimRequest.Request();
				moveRequest.Request();

				yield return WaitFor.Seconds(2F);

				yield return TransitionManager.TransitionOn(TransitionType.Focus);

				// Customizing can change colors, so the header thumbnail is baked again. Doing so
				// replaces and releases the old sprite in CharacterThumbnails.
				if (isCustomizable)
					BakeCharacterShortcutIcon(prevCharacterId, targetCharacter.GetSpineCharacter(), selectedShortcutImage);

				ClearItemViews();
			}
			else
			{
				yield return TransitionManager.TransitionOn(TransitionType.Focus);

				Hide(immediately: true);
				ClearItemViews();
			}

			// Also dispatches TownTutorial.Done and may set up the next tutorial step.
			ClearTutorial();
			targetCharacter = null;

			new TownCanvasController.CharacterSelectionEnded().Dispatch();
			new RunwayCanvasController.HideCall()
			{
				Immediately = true,
			}.Dispatch();
			new PlayerStatus.SetVisibleCall
			{
				VisibleStatus = StatusType.Default
			}.Dispatch();

			// When parts were applied, an extra 0.2 seconds pass before the transition is lifted.
			if (applied)
				yield return WaitFor.Seconds(0.2F);

			TransitionManager.TransitionOff();
			var attendanceRequest = new AttendanceModule.CheckAttendanceRequest();
			yield return WaitFor.Reply(attendanceRequest);
		}

		/// <summary>
		/// Leaves without buying or applying anything.
		/// </summary>
		[Handler("./CancelButton", ChoreScheme.SingleManaged)]
		IEnumerator Handler_CancelButton(InputAssistant.Clicked msg)
		{
			yield return Close();
		}

		/// <summary>
		/// The back key acts as cancel only while the cancel button is active.
		/// </summary>
		[Handler(ChoreScheme.SingleManaged)]
		IEnumerator Handler(BackKeyModule.CloseWardrobeCall call)
		{
			if (!cancelButtonTr.GetActiveSelf())
				yield break;

			yield return Close();
		}

		/// <summary>
		/// Uses the same purchase gate as OK. The UI is hidden until screenshot mode replies. Then
		/// the panel slides back and the runway returns to X -340 at zoom 1. Show resets the tabs,
		/// so the jacket tab is open again afterwards.
		/// </summary>
		[Handler("./ScreenshotButton", ChoreScheme.SingleManaged)]
		IEnumerator Handler_ScreenshotButton(InputAssistant.Clicked msg)
		{
			var checkResult = ChoreReturn.Call(CheckCostume());
			yield return checkResult;
			if (!checkResult.Value)
				yield break;

			new PlayerStatus.SetVisibleCall
			{
				VisibleStatus = StatusType.None
			}.Dispatch();
			Hide(immediately: false);

			UpdateTutorial(visible: false);
			var request = new RunwayCanvasController.ScreenshotModeReqeust
			{
				ShareText = I18N.GetText("desc_wardrobeScreenshotShareDesc"),
			};
		
			yield return WaitFor.Reply(request);
			new PlayerStatus.SetVisibleCall
			{
				VisibleStatus = StatusType.EventTicket
			}.Dispatch();
			Show(immediately: false);
			UpdateTutorial(visible: true);

			var moveRequest = new RunwayCanvasController.MoveRequest()
			{
				TargetPosition = new Vector2(-340F, 0F),
				TargetZoom = 1F,
				Interval = 0.5F,
				Easing = Easing.Equation.CubicOut,
			};
			moveRequest.Request();
		}

		/// <summary>
		/// Plays UI haptics on any click inside this module's node.
		/// </summary>
		[Handler(Local = true)]
		void Handler_Clicked(InputAssistant.Clicked msg)
		{
			HapticModule.TriggerHaptic(HapticType.UI);
		}

		/// <summary>
		/// Any item pick closes the shortcut list. A locked (Invalid) item only shows its unlock
		/// condition and is neither previewed nor selected.
		/// </summary>
		[Handler]
		void Handler(
			CostumeItemView.Selected msg)
		{
			SetCharacterShortcutVisible(false);
			var state = wardrobeModule.GetState(msg.View.Item,
				targetCharacter.CharacterId);
			if (state == CostumeState.Invalid)
			{
				//코스튬 잠금 팝업 노출 후 종료
				ShowCostumeUnlockCondition(msg.View.Item);
				return;
			}

			new RunwayCanvasController.SetCall()
			{
				Item = msg.View.Item,
			}.Dispatch();

			DispatchSelected(msg.View.Item);

			if (isCustomizable)
			{
				//커스터마이즈 가능한데 의상 변경하면 커스터마이즈 다시 그려줘야함
				if (msg.View.Item.ItemType == CostumeItemType.Cosmetic)
				{
					// The customize colors take their defaults from the cosmetic being previewed,
					// so the tab is rebuilt from scratch.
					Smart.Cleanup(ref customizeTabItems);
					InitializeCustomizeTab();
				}
			}
		}

		/// <summary>
		/// A null PresetItem is the default swatch, so a null name is dispatched for it.
		/// </summary>
		[Handler]
		void Handler(
			CustomizeColorItemView.Selected msg)
		{
			setColorCall.ItemType = msg.View.ItemType;
			setColorCall.PresetItem = msg.View.PresetItem;
			setColorCall.Dispatch();
			DispatchColorSelected(
				msg.View.ItemType,
				msg.View.PresetItem == null ? null : msg.View.PresetItem.Name);
		}

		/// <summary>
		/// Haptics and TabOpened fire only when the tab turns on, but the zoom is requested on
		/// every value change. Customize and cosmetic zoom in, while jacket and pants zoom out.
		/// </summary>
		[Handler("./CustomizeTab")]
		void Handler_CustomizeTab(
			InputAssistant.BoolValueChanged msg)
		{
			if (msg.Value)
			{
				HapticModule.TriggerHaptic(HapticType.UI);
				tabOpenedMsg.Dispatch();
			}

			ZoomRunwayCavnas(true);
		}

		[Handler("./CosmeticTab")]
		void CosmeticTab(InputAssistant.BoolValueChanged msg)
		{
			if (msg.Value)
			{
				HapticModule.TriggerHaptic(HapticType.UI);
				tabOpenedMsg.Dispatch();
			}

			ZoomRunwayCavnas(true);
		}


		[Handler("./JacketTab")]
		void Handler_JacketTab(
			InputAssistant.BoolValueChanged msg)
		{
			if (msg.Value)
			{
				HapticModule.TriggerHaptic(HapticType.UI);
				tabOpenedMsg.Dispatch();
			}

			ZoomRunwayCavnas(false);
		}

		[Handler("./PantsTab")]
		void Handler_PantsTab(
			InputAssistant.BoolValueChanged msg)
		{
			if (msg.Value)
			{
				HapticModule.TriggerHaptic(HapticType.UI);
				tabOpenedMsg.Dispatch();
			}

			ZoomRunwayCavnas(false);
		}

		/// <summary>
		/// Does nothing while the panel is hidden. The zoom-in factor scales the canvas height to
		/// 1440: a canvas 1920 tall gives 0.75, and one 1440 tall gives 1.
		/// </summary>
		void ZoomRunwayCavnas(bool zoomIn)
		{
			if (!isVisible)
				return;

			var request = new RunwayCanvasController.MoveRequest()
			{
				TargetPosition = CalcRunwayCanvasPosition(zoomIn),
				TargetZoom = zoomIn ? 1440F / canvasTr.rect.height : 1F,
				Interval = 0.5F,
				Easing = Easing.Equation.CubicOut,
			};

			request.Request();
		}

		/// <summary>
		/// X is always -340, the character's spot beside the panel. Zooming in on Female or Male
		/// bodies moves Y to -270 × Growth, for example -270 at Growth 1. Dog01 and Cat01 bodies
		/// use Y 320, and any other body type keeps Y 0.
		/// </summary>
		Vector2 CalcRunwayCanvasPosition(bool zoomIn)
		{
			var result = new Vector2(-340F, 0F);
			if (zoomIn)
			{
				var character = runwayCanvas.SpineCharacter.GetSpineCharacter();
				switch (character.BodyType)
				{
					case BodyType.Female:
					case BodyType.Male:
						result = new Vector2(-340F, -270F * character.Growth);
						break;

					case BodyType.Dog01:
					case BodyType.Cat01:
						result = new Vector2(-340F, 320F);
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Counts are only refreshed while the canvas is active.
		/// </summary>
		[Handler]
		void Handler(WardrobeModule.Collected msg)
		{
			if (!canvasTr.GetActiveSelf())
				return;

			UpdateItemCount();
		}

		/// <summary>
		/// Toggles the shortcut list.
		/// </summary>
		[Handler("./CharacterSelectButton")]
		void Handler_CharacterSelectButton(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick");
			SetCharacterShortcutVisible(!shortcutList.GetActiveSelf());
		}

		/// <summary>
		/// The clicked button's name is a CharacterId. An id with no matching town character is
		/// ignored.
		/// </summary>
		[Handler("./CharacterShortcut", ChoreScheme.Single)]
		IEnumerator Handler_CharacterShortcut(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick");
			var target = characterViewModule.FindCharacter(msg.GameObject.name);
			if (target == null)
				yield break;

			yield return ChangeTargetCharacter(target);
		}

		[Handler]
		void Handler(RefreshCall call)
		{
			if (targetCharacter == null)
				return;

			RefreshItemViews();
		}

		[Handler]
		void Handler(UpdateCountCall call)
		{
			if (targetCharacter == null)
				return;

			UpdateItemCount();
		}

		/// <summary>
		/// The open tab decides which list is checked. With the customize tab open, or no tab on,
		/// nothing happens.
		/// </summary>
		[Handler(ChoreScheme.SingleReboot)]
		IEnumerator Handler(TabOpened msg)
		{
			CostumeItemType itemType;
			if (cosmeticTab.isOn)
				itemType = CostumeItemType.Cosmetic;
			else if (jacketTab.isOn)
				itemType = CostumeItemType.Jacket;
			else if (pantsTab.isOn)
				itemType = CostumeItemType.Pants;
			else
				yield break;

			// 탭 닫히는 작업이 일어나는 컨텐츠 한프레임 대기
			yield return WaitFor.Update();
			ReserveExposedCostumeSeen(itemType);
		}

		/// <summary>
		/// Only cancelling the tutorial dialog during the SelectWardrobe step ends the tutorial.
		/// </summary>
		[Handler]
		void Handler(Dialog.Canceled msg)
		{
			if (!isVisible)
				return;

			if (tutorialDialog == null || msg.Dialog != tutorialDialog)
				return;

			if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.SelectWardrobe)
				ClearTutorial();
		}

		/// <summary>
		/// The views are cleared without dispatching WardrobeMenu.UpdateCall because they are
		/// rebuilt right away. Each AddCostumeItems call dispatches Selected for that type's worn
		/// item. RefreshItemViews then sets states, re-sorts and updates counts. The runway call
		/// comes before InitializeCustomizeTab, which reads the runway's SpineCharacter.
		/// </summary>
		void SetupCharacterWardrobe(bool isFirstSetup)
		{
			ClearItemViews(updateWardrobeMenu: false);
			Smart.Cleanup(ref customizeTabItems);

			var itemMap = wardrobeModule.GetAllValidCostumes(targetCharacter);
			AddCostumeItems(itemMap[CostumeItemType.Jacket], wardrobeModule.GetOrDefault(CostumeItemType.Jacket, targetCharacter.CharacterId));
			AddCostumeItems(itemMap[CostumeItemType.Pants], wardrobeModule.GetOrDefault(CostumeItemType.Pants, targetCharacter.CharacterId));
			AddCostumeItems(itemMap[CostumeItemType.Cosmetic], wardrobeModule.GetOrDefault(CostumeItemType.Cosmetic, targetCharacter.CharacterId));
			RefreshItemViews();

			if (isFirstSetup)
			{
				new RunwayCanvasController.ShowCall()
				{
					CharacterId = targetCharacter.CharacterId,
					RunwayPosition = -340F,
					Immediately = true,
				}.Dispatch();
				new PlayerStatus.SetVisibleCall
				{
					VisibleStatus = StatusType.EventTicket
				}.Dispatch();
			}
			else
			{
				new RunwayCanvasController.ChangeCharacterCall()
				{
					CharacterId = targetCharacter.CharacterId,
				}.Dispatch();
			}

			var characterRow = GameDB.CharacterTable.IdMap[targetCharacter.CharacterId];
			isCustomizable = characterRow.Specialty.HasFlag(CharacterSpecialty.Customizable);
			customizeTab.SetActive(isCustomizable);
			if (isCustomizable)
				InitializeCustomizeTab();
		}

		/// <summary>
		/// Returns a negative number when a sorts before b. The tiers are tried in this order.
		/// During the wardrobe tutorial, tutorial costumes come first, collected ones leading.
		/// After that, unlocked items come before locked (Invalid) ones, and sale items before
		/// non-sale items. Locked sale items are sorted by unlock kind and then by its value, other
		/// sale items by price, and the rest by story timeline.
		/// </summary>
		int CompareCostumeOrder(CostumeItem a, CostumeItem b, bool onTutorial)
		{
			var aState = wardrobeModule.GetState(a, targetCharacter.CharacterId);
			var bState = wardrobeModule.GetState(b, targetCharacter.CharacterId);

			if (onTutorial)
			{
				var aIsTutorialCostume = IsTutorialCostume(a);
				var bIsTutorialCostume = IsTutorialCostume(b);

				if (!aIsTutorialCostume && bIsTutorialCostume)
					return 1;

				if (aIsTutorialCostume && !bIsTutorialCostume)
					return -1;

				if (aIsTutorialCostume && bIsTutorialCostume)
				{
					if (aState != CostumeState.Collected && bState == CostumeState.Collected)
						return 1;

					if (aState == CostumeState.Collected && bState != CostumeState.Collected)
						return -1;

					return 0;
				}
			}

			// 해금 여부별로 분류
			if (aState == CostumeState.Invalid && bState != CostumeState.Invalid)
				return 1;

			// Past this check, a and b are both locked or both unlocked.
			if (aState != CostumeState.Invalid && bState == CostumeState.Invalid)
				return -1;

			// 판매 의상 분류
			bool aIsOnSale = CostumeSaleDB.Exist(a.GetUniqueKey());
			// Sale items sort ahead of non-sale items.
			bool bIsOnSale = CostumeSaleDB.Exist(b.GetUniqueKey());

			if (!aIsOnSale && bIsOnSale)
				return 1;

			if (aIsOnSale && !bIsOnSale)
				return -1;

			// 둘 다 판매 의상
			if (aIsOnSale && bIsOnSale)
			{
				// Only reached when both sale items are locked. An unlocked pair goes straight to
				// the price comparison.
				if (aState == CostumeState.Invalid && bState == CostumeState.Invalid)
				{
					// 둘 다 잠긴 판매 의상
					var aRow = CostumeSaleDB.GetRow(a.GetUniqueKey());
					var bRow = CostumeSaleDB.GetRow(b.GetUniqueKey());

					// 잠금풀기 조건 종류로 분류
					var aIndex = LOCKED_SALE_ITEM_SORT_ORDER.FindIndex(aRow.UserRecordData.Type);
					// Unlock kinds follow their position in LOCKED_SALE_ITEM_SORT_ORDER.
					var bIndex = LOCKED_SALE_ITEM_SORT_ORDER.FindIndex(bRow.UserRecordData.Type);
					// A lower index sorts first.
					if (aIndex != bIndex)
						return aIndex > bIndex ? 1 : -1;

					// Within the same kind, a smaller requirement comes first. For example, two
					// ClearLevel items with IntArg 10 and 30 sort 10 then 30. Kinds not listed in
					// this switch fall through to the price comparison.
					switch (aRow.UserRecordData.Type)
					{
						case UserRecordType.ClearEpisode:
							{
								var aValue = UserRecordData.ConvertEpisodeNameToInt(aRow.UserRecordData.EpisodeName);
								var bValue = UserRecordData.ConvertEpisodeNameToInt(bRow.UserRecordData.EpisodeName);
								return aValue.CompareTo(bValue);
							}

						case UserRecordType.ClearLevel:
						case UserRecordType.GetAttendanceReward:
						case UserRecordType.UseCoin:
						case UserRecordType.UseButterfly:
						case UserRecordType.SendHeart:
						case UserRecordType.WatchAdvertisement:
							{
								var aValue = aRow.UserRecordData.IntArg;
								var bValue = bRow.UserRecordData.IntArg;
								return aValue.CompareTo(bValue);
							}
					}
				}

				// 잠기지 않은 판매 의상이라면 가격순으로 분류
				var aPrice = CostumeSaleHelper.GetPrice(a.GetUniqueKey()).GetAmount();
				// Cheaper first. The amount comes from the helper, not from the view.
				var bPrice = CostumeSaleHelper.GetPrice(b.GetUniqueKey()).GetAmount();
				return aPrice.CompareTo(bPrice);
			}

			// 둘다 판매 의상이 아님
			var aTimeline = CostumeTimeline.ItemMap.GetOrDefault(a);
			// Costumes found in the story timeline sort ahead of those that are not.
			var bTimeline = CostumeTimeline.ItemMap.GetOrDefault(b);
			if (aTimeline == null && bTimeline != null)
				return 1;

			if (aTimeline != null && bTimeline == null)
				return -1;

			if (aTimeline != null && bTimeline != null)
			{
				// 둘 다 타임라인에 있는 의상이면 챕터,에피소드 순으로 분류
				var aQuestData = StoryQuestDB.DictionaryData[aTimeline.QuestId];
				// An earlier chapter, then an earlier episode, sorts first.
				var bQuestData = StoryQuestDB.DictionaryData[bTimeline.QuestId];
				if (aQuestData.ChapterNum != bQuestData.ChapterNum)
					return aQuestData.ChapterNum > bQuestData.ChapterNum ? 1 : -1;

				if (aQuestData.EpisodeNum != bQuestData.EpisodeNum)
					return aQuestData.EpisodeNum > bQuestData.EpisodeNum ? 1 : -1;

				// 같은 에피소드에 나온 의상이면 현재 캐릭터 의상 우선순위 높이기
				var aIsMainCharacter = a.CharacterId == targetCharacter.CharacterId;
				// Within the same episode, the target character's own costume comes before another
				// character's.
				var bIsMainCharacter = b.CharacterId == targetCharacter.CharacterId;
				if (aIsMainCharacter != bIsMainCharacter)
					return bIsMainCharacter ? 1 : -1;

				return 0;
			}

			// 둘다 타임라인에 없음
			return 0;
		}

		/// <summary>
		/// False when no TownTutorial module is found. True only for the two wardrobe tutorial
		/// steps.
		/// </summary>
		bool OnWardrobeTutorial()
		{
			var tutorial = GameSystem.FindModule<TownTutorial>();
			if (tutorial == null)
				return false;

			return (tutorial.CurrentKind == TownTutorial.Kind.SelectWardrobe || tutorial.CurrentKind == TownTutorial.Kind.SelectWardrobeConfirm);
		}

		/// <summary>
		/// Matches only jackets of "jamie" with one of two fixed costume ids, and only while
		/// "jamie" is the target.
		/// </summary>
		bool IsTutorialCostume(CostumeItem item)
		{
			return (
				item.ItemType == CostumeItemType.Jacket &&
				item.CharacterId == "jamie" &&
				(item.CostumeId == "434" || item.CostumeId == "436") &&
				targetCharacter.CharacterId == "jamie");
		}

		/// <summary>
		/// An empty list returns early, so no Selected is dispatched for that type. The list is
		/// sorted in place before views are spawned, so spawn order follows the sort order. A worn
		/// item whose ItemType is Unknown means nothing is worn, and no Selected is sent for it.
		/// </summary>
		void AddCostumeItems(List<CostumeItem> items, CostumeItem selected)
		{
			if (items.Count == 0)
				return;

			var onTutorial = OnWardrobeTutorial();
			items.Sort((a, b) => CompareCostumeOrder(a, b, onTutorial));
			for (int ii = 0; ii < items.Count; ++ii)
				AddCostumeItem(items[ii], force: false);

			if (selected.ItemType != CostumeItemType.Unknown)
			{
				DispatchSelected(selected);
			}
		}

		/// <summary>
		/// Items of a type with no content list are skipped. With force set, the view is spawned in
		/// CostumeState.Force instead of the module's state.
		/// </summary>
		void AddCostumeItem(CostumeItem costumeItem,
			bool force = false)
		{
			var rt = GetContentTr(costumeItem.ItemType);
			if (rt == null)
				return;

			var state = wardrobeModule.GetState(costumeItem, targetCharacter.CharacterId);
			var itemView = EntityPool<CostumeItemView>.Spawn(
				rt, costumeItem,
				force ? CostumeState.Force : state);
			// Makes the view's Selected message reach this controller.
			itemView.Receiver = this;
			itemView.TargetCharacter = targetCharacter;
			AddToItemViews(itemView);
		}

		void AddToItemViews(
			CostumeItemView itemView)
		{
			if (!itemViews.ContainsKey(itemView.Item.ItemType))
				itemViews.Add(itemView.Item.ItemType, new List<CostumeItemView>());

			itemViews[itemView.Item.ItemType].Add(itemView);
		}

		/// <summary>
		/// Each list is cleaned up through a local copy, after which the map itself is emptied. By
		/// default, WardrobeMenu is told to update.
		/// </summary>
		void ClearItemViews(bool updateWardrobeMenu = true)
		{
			foreach (var it in itemViews)
			{
				var views = it.Value;
				Smart.Cleanup(ref views);
			}

			itemViews.Clear();

			if (updateWardrobeMenu)
				new WardrobeMenu.UpdateCall().Dispatch();
		}

		RectTransform GetContentTr(CostumeItemType itemType)
		{
			if (itemType == CostumeItemType.Cosmetic)
				return cosmeticContentTr;
			else if (itemType == CostumeItemType.Jacket)
				return jacketContentTr;
			else if (itemType == CostumeItemType.Pants)
				return pantsContentTr;
			else
				return null;
		}

		/// <summary>
		/// A second call while already visible does nothing. The running hide tweens are cancelled
		/// so they no longer move the same transforms. Immediate mode snaps to the show tweens' end
		/// positions. Every show reopens the jacket tab, and TabOpened is dispatched so its exposed
		/// new items are checked.
		/// </summary>
		void Show(bool immediately)
		{
			if (isVisible)
				return;

			isVisible = true;
			SoundModule.SwitchAudioSnapshot("Snapshot_runway");
			SoundModule.PlaySound("RunwayOpen");
			hideFrameChore.Cancel();
			hideBottomButtonsChore.Cancel();
			hideLeftButtonsChore.Cancel();

			if (immediately)
			{
				canvasTr.SetActive(true);
				panelTr.anchoredPosition = panelTr.anchoredPosition.OverrideX(-30F);
				bottomButtonsTr.anchoredPosition = new Vector2(0F, +50F);
				leftButtonsTr.anchoredPosition = Vector2.zero;
			}
			else
			{
				showFrameChore.Execute();
				showBottomButtonsChore.Execute();
				showLeftButtonsChore.Execute();
			}

			customizeTab.isOn = false;
			cosmeticTab.isOn = false;
			jacketTab.isOn = true;
			pantsTab.isOn = false;
			customizeContentRootTr.SetActive(false);
			cosmeticContentRootTr.SetActive(false);
			jacketContentRootTr.SetActive(true);
			pantsContentRootTr.SetActive(false);

			tabOpenedMsg.Dispatch();
		}

		/// <summary>
		/// Mirrors Show. Immediate mode snaps to the hide tweens' end positions and deactivates the
		/// canvas at once, while the animated path leaves that to hideFrameChore's end callback.
		/// </summary>
		void Hide(bool immediately)
		{
			if (!isVisible)
				return;

			isVisible = false;
			SoundModule.PlaySound("RunwayClose");
			SoundModule.SwitchAudioSnapshot("Snapshot");
			SetCharacterShortcutVisible(false);
			showFrameChore.Cancel();
			showBottomButtonsChore.Cancel();
			showLeftButtonsChore.Cancel();

			if (immediately)
			{
				panelTr.anchoredPosition = panelTr.anchoredPosition.OverrideX(panelTr.rect.width + 10F);
				bottomButtonsTr.anchoredPosition = new Vector2(0F, -50F);
				leftButtonsTr.anchoredPosition = new Vector2(-400F, 0F);
				canvasTr.SetActive(false);
			}
			else
			{
				hideFrameChore.Execute();
				hideBottomButtonsChore.Execute();
				hideLeftButtonsChore.Execute();
			}
		}

		/// <summary>
		/// Tears down like OK's not-applied branch, but without the extra 0.2-second wait. The
		/// attendance check still runs at the end.
		/// </summary>
		IEnumerator Close()
		{
			yield return TransitionManager.TransitionOn(TransitionType.Focus);

			Hide(immediately: true);
			ClearItemViews();
			ClearTutorial();
			targetCharacter = null;

			new TownCanvasController.CharacterSelectionEnded().Dispatch();
			new RunwayCanvasController.HideCall()
			{
				Immediately = true,
			}.Dispatch();

			new PlayerStatus.SetVisibleCall()
			{
				VisibleStatus = StatusType.Default
			}.Dispatch();
			TransitionManager.TransitionOff();

			var attendanceRequest = new AttendanceModule.CheckAttendanceRequest();
			yield return WaitFor.Reply(attendanceRequest);
		}

		/// <summary>
		/// The reused selectedMsg is overwritten and sent again on each call.
		/// </summary>
		void DispatchSelected(CostumeItem costumeItem)
		{
			selectedMsg.Item = costumeItem;
			selectedMsg.TargetCharacter = targetCharacter;
			selectedMsg.Dispatch();
		}

		/// <summary>
		/// Yields true when the caller may go on. No selected uncollected item means true without a
		/// dialog. A cancelled dialog means false. Coin is checked before event tickets: with a 300
		/// gold total and 250 coins, the coin purchase dialog shows and false is returned. After a
		/// confirmed, affordable purchase, control falls through to true.
		/// </summary>
		IEnumerator<ChoreReturn<bool>> CheckCostume()
		{
			List<CostumeItemView> buyItemViews = new List<CostumeItemView>();
			List<CostumeItem> buyItems = new List<CostumeItem>();
			CostumeSalePrice totalBuyPrice = new CostumeSalePrice();
			foreach (var e in itemViews)
			{
				foreach (var itemView in e.Value)
				{
					if (itemView.IsSelected
						&& !itemView.IsCollected)
					{
						totalBuyPrice += itemView.Price;
						buyItemViews.Add(itemView);
						buyItems.Add(itemView.Item);
					}
				}
			}

			if (0 < buyItems.Count)
			{
				var dialog = CostumeBuyDialog.Show(
					buyItems,
					totalBuyPrice,
					DialogOptions.AutoClose |
					DialogOptions.CancelWhenTouchOutside);

				yield return ChoreReturn.Control(dialog.WaitForClose());
				if (dialog.IsConfirmed)
				{
					if (totalBuyPrice.Gold <= SyncResources.Coin &&
						totalBuyPrice.EventTicket <= SyncResources.EventTicket)
					{
						SoundModule.PlaySound("PayCoin");
						for (int ii = 0; ii < buyItems.Count; ++ii)
						{
							var item = buyItems[ii];
							var price = CostumeSaleHelper.GetPrice(item.GetUniqueKey());
							// Free items are only collected locally, with no purchase sent. Each
							// item's price is looked up again by its unique key.
							if (0 < price.Gold ||
								0 < price.EventTicket)
							{
								syncModule.BuyCostume(
									item.GetUniqueKey(), price);
							}

							wardrobeModule.Collect(item);
							// buyItemViews and buyItems were filled in step, so index ii points to
							// the same item in both.
							buyItemViews[ii].SetState(CostumeState.Collected);
						}
					}
					else
					{
						if (SyncResources.Coin < totalBuyPrice.Gold)
						{
							yield return ChoreReturn.Control(
								DialogSequence.PurchaseCoin(
									showCurrent: true,
									description: I18N.GetText("dialog_noCoin")));
						}
						else
						{
							var eventTicketStatus = EntitySystem.Get<EventTicketStatus>();
							yield return ChoreReturn.Control(eventTicketStatus.ShowNoticeDialog());
						}

						yield return ChoreReturn.Return(false);
					}
				}
				else
				{
					yield return ChoreReturn.Return(false);
				}
			}

			yield return ChoreReturn.Return(true);
		}

		/// <summary>
		/// Collected counts only the Collected state. Unseen counts items that are neither Invalid
		/// nor Hidden and not yet seen, whether collected or not. Total counts every view. All
		/// three tabs start at zero, so a type with no views still gets an empty count and a hidden
		/// new mark.
		/// </summary>
		void UpdateItemCount()
		{
			var collectedCount = new Dictionary<CostumeItemType, int>() {
				{ CostumeItemType.Jacket, 0},
				{ CostumeItemType.Pants, 0},
				{ CostumeItemType.Cosmetic, 0},
			};

			var unseenCount = new Dictionary<CostumeItemType, int>() {
				{ CostumeItemType.Jacket, 0},
				{ CostumeItemType.Pants, 0},
				{ CostumeItemType.Cosmetic, 0},
			};

			var totalCount = new Dictionary<CostumeItemType, int>() {
				{ CostumeItemType.Jacket, 0},
				{ CostumeItemType.Pants, 0},
				{ CostumeItemType.Cosmetic, 0},
			};

			foreach (var it in this.itemViews)
			{
				var itemType = it.Key;

				// 각 타입(pants, cosmetic, jacket) itemView 목록 중
				// 없는 타입이면 패스
				if (!totalCount.ContainsKey(itemType))
					continue;

				// 해당 타입의 수집된 아이템, 보지 않은 아이템 (수집여부랑 별개), 총 합 계산
				foreach (var view in it.Value)
				{
					var state = wardrobeModule.GetState(view.Item, targetCharacter.CharacterId);
					if (state == CostumeState.Collected)
						collectedCount[itemType] = collectedCount[itemType] + 1;

					if (state != CostumeState.Invalid && state != CostumeState.Hidden)
					{
						if (!WardrobeModule.HasSeenCostume(targetCharacter.CharacterId, view.Item))
							unseenCount[itemType] = unseenCount[itemType] + 1;
					}

					totalCount[itemType] = totalCount[itemType] + 1;
				}
			}

			// 수집여부에 따른 텍스트 박스 초기화
			foreach (var it in collectedCount)
			{
				Text text;
				switch (it.Key)
				{
					case CostumeItemType.Jacket:
						text = jacketCountText;
						break;
					case CostumeItemType.Pants:
						text = pantsCountText;
						break;
					case CostumeItemType.Cosmetic:
						text = cosmeticCountText;
						break;
					default:
						continue;
				}

				// For example, 3 collected of 12 shows "3/12".
				text.SetText(
					totalCount[it.Key] == 0
						? string.Empty
						: $"{it.Value}/{totalCount[it.Key]}");
			}

			// 안본 아이템 갯수에 따른 뉴마크 초기화
			foreach (var it in unseenCount)
			{
				RectTransform unseenMarkTr;
				switch (it.Key)
				{
					case CostumeItemType.Jacket:
						unseenMarkTr = jacketNewMark;
						break;
					case CostumeItemType.Pants:
						unseenMarkTr = pantsNewMark;
						break;
					case CostumeItemType.Cosmetic:
						unseenMarkTr = cosmeticNewMark;
						break;
					default:
						continue;
				}

				unseenMarkTr.SetActive(0 < it.Value);
				unseenMarkTr
					.FindChildByName<Text>("Text")
					.SetText(it.Value.ToString());
			}
		}

		/// <summary>
		/// Empty lists are skipped. Views are re-sorted with the current tutorial step, and their
		/// sibling indices are rewritten so the on-screen order matches the list. Counts are
		/// updated afterwards.
		/// </summary>
		void RefreshItemViews()
		{
			foreach (var it in itemViews)
			{
				if (it.Value.Count == 0)
					continue;

				foreach (var view in it.Value)
				{
					var state = wardrobeModule.GetState(view.Item, targetCharacter.CharacterId);
					view.SetState(state);
				}

				var onTutorial = OnWardrobeTutorial();
				it.Value.Sort((a, b) => CompareCostumeOrder(a.Item, b.Item, onTutorial));
				for (int ii = 0; ii < it.Value.Count; ++ii)
					it.Value[ii].Tr.SetSiblingIndex(ii);
			}

			UpdateItemCount();
		}

		/// <summary>
		/// When the runway has a cosmetic override, hair, eyebrow, eyelash and lip defaults come
		/// from that costume's spine row instead of the character's own cosmetic. Eyelash and lip
		/// groups exist only for Female or Male bodies, each with its own presets. ColorSelected is
		/// still dispatched for all six color types with the stored id, reserved changes included.
		/// </summary>
		void InitializeCustomizeTab()
		{
			var spineInfo = runwayCanvas.SpineCharacter.Info;
			var cosmeticInfo = runwayCanvas.SpineCharacter.Cosmetic;
			var overrideCosmetic = runwayCanvas.SpineCharacter.OverrideCosmetic;
			if (overrideCosmetic.ItemType == CostumeItemType.Cosmetic)
			{
				var characterRow = GameDB.CharacterTable[overrideCosmetic.CharacterId];
				var spineRow = SpineDB.GetRow(characterRow.Spine);
				cosmeticInfo = spineRow.GetCosmeticInfo(overrideCosmetic.CostumeId);
			}

			AddColorSet(
				"UI/Icons/category_body",
				"category_body",
				CostumeItemType.BodyColor,
				ColorPresetDB.BodyPreset,
				new Color[] { spineInfo.BaseColor, spineInfo.GradientColor });

			AddColorSet(
				"UI/Icons/category_hair",
				"category_hair",
				CostumeItemType.HairColor,
				ColorPresetDB.HairPreset,
				cosmeticInfo == null ? null : new Color[] { cosmeticInfo.HairColor, cosmeticInfo.HairColor2 });

			AddColorSet(
				"UI/Icons/category_eyebrow",
				"category_eyebrow",
				CostumeItemType.EyebrowColor,
				ColorPresetDB.EyebrowPreset,
				cosmeticInfo == null ? null : new Color[] { cosmeticInfo.EyebrowColor });

			if (spineInfo.BodyType == BodyType.Female)
			{
				AddColorSet(
					"UI/Icons/category_eyelashes",
					"category_eyelashes",
					CostumeItemType.EyelashesColor,
					ColorPresetDB.EyelashesPreset,
					cosmeticInfo == null ? null : new Color[] { cosmeticInfo.EyelashesColor });

				AddColorSet(
					"UI/Icons/category_lips",
					"category_lips",
					CostumeItemType.LipsColor,
					ColorPresetDB.LipsPreset,
					cosmeticInfo == null ? null : new Color[] { cosmeticInfo.LipsColor });
			}
			else if (spineInfo.BodyType == BodyType.Male)
			{
				AddColorSet(
					"UI/Icons/category_eyelashes",
					"category_eyelashes",
					CostumeItemType.EyelashesColor,
					ColorPresetDB.EyelashesPresetForMale,
					cosmeticInfo == null ? null : new Color[] { cosmeticInfo.EyelashesColor });

				AddColorSet(
					"UI/Icons/category_lips",
					"category_lips",
					CostumeItemType.LipsColor,
					ColorPresetDB.LipsPresetForMale,
					cosmeticInfo == null ? null : new Color[] { cosmeticInfo.LipsColor });
			}

			AddColorSet(
				"UI/Icons/category_pupil",
				"category_pupil",
				CostumeItemType.PupilColor,
				ColorPresetDB.PupilPreset,
				new Color[] { spineInfo.PupilColor, spineInfo.PupilColor2, });

			DispatchColorSelected(
				CostumeItemType.BodyColor,
				wardrobeModule.Get(
						CostumeItemType.BodyColor,
						targetCharacter.CharacterId,
						withReserved: true)
					.GetValidCostumeId());

			DispatchColorSelected(
				CostumeItemType.HairColor,
				wardrobeModule.Get(
						CostumeItemType.HairColor,
						targetCharacter.CharacterId,
						withReserved: true)
					.GetValidCostumeId());

			DispatchColorSelected(
				CostumeItemType.EyebrowColor,
				wardrobeModule.Get(
						CostumeItemType.EyebrowColor,
						targetCharacter.CharacterId,
						withReserved: true)
					.GetValidCostumeId());

			DispatchColorSelected(
				CostumeItemType.EyelashesColor,
				wardrobeModule.Get(
						CostumeItemType.EyelashesColor,
						targetCharacter.CharacterId,
						withReserved: true)
					.GetValidCostumeId());

			DispatchColorSelected(
				CostumeItemType.LipsColor,
				wardrobeModule.Get(
						CostumeItemType.LipsColor,
						targetCharacter.CharacterId,
						withReserved: true)
					.GetValidCostumeId());

			DispatchColorSelected(
				CostumeItemType.PupilColor,
				wardrobeModule.Get(
						CostumeItemType.PupilColor,
						targetCharacter.CharacterId,
						withReserved: true)
					.GetValidCostumeId());
		}

		/// <summary>
		/// An empty preset creates neither a category header nor a group. The group is disabled
		/// when the runway character overrides that color type.
		/// </summary>
		void AddColorSet(string iconPath, string textId, CostumeItemType itemType, ColorPreset preset, Color[] defaultColor)
		{
			// 프리셋이 비어있으면 생성하지 않음
			if (preset.Items.Count == 0)
				return;

			// 카테고리, 아이템 순으로 생성
			AddCustomizeCategory(iconPath, I18N.GetText(textId));
			AddCustomizeColorGroup(itemType, preset, defaultColor, runwayCanvas.SpineCharacter.IsOverridden(itemType));
		}

		CustomizeCategoryView AddCustomizeCategory(string iconPath, string categoryName)
		{
			var customizeCategoryView = new CustomizeCategoryView();
			customizeCategoryView.Setup(
				customizeContentTr,
				iconPath,
				categoryName);

			customizeTabItems.Add(customizeCategoryView);
			return customizeCategoryView;
		}

		/// <summary>
		/// Presets whose names start with "#" are skipped. The first preset that equals
		/// defaultColor element by element is replaced, at its place, by a default swatch, and
		/// later equal presets are dropped. Without a match, the default swatch is appended at the
		/// end. For a default of {red, black} and presets A {blue, black} and B {red, black}, the
		/// result is A followed by the default swatch. A null defaultColor adds no default swatch.
		/// </summary>
		CustomizeColorGroupView AddCustomizeColorGroup(CostumeItemType itemType, ColorPreset preset, Color[] defaultColor, bool groupDisabled)
		{
			var customizeColorGroupView = new CustomizeColorGroupView();
			customizeColorGroupView.Setup(customizeContentTr, groupDisabled);
			customizeTabItems.Add(customizeColorGroupView);

			var isDefaultPreset = defaultColor == null;
			foreach (var item in preset.Items)
			{
				if (item.Name.StartsWith("#"))
					continue;

				if (defaultColor != null && item.Length == defaultColor.Length)
				{
					bool isMatch = true;
					for (int ii = 0; ii < defaultColor.Length; ++ii)
					{
						if (defaultColor[ii] != item.Get(ii))
						{
							isMatch = false;
							break;
						}
					}

					if (isMatch)
					{
						if (!isDefaultPreset)
						{
							var customizeColorItemView = customizeColorGroupView.AddColorItem(itemType, null);
							customizeColorItemView.SetColor(defaultColor);
							isDefaultPreset = true;
						}

						continue;
					}
				}

				var colorItemView = customizeColorGroupView.AddColorItem(itemType, item);
				colorItemView.Receiver = this;
			}

			if (!isDefaultPreset)
			{
				var customizeColorItemView = customizeColorGroupView.AddColorItem(itemType, null);
				customizeColorItemView.SetColor(defaultColor);
			}

			return customizeColorGroupView;
		}

		/// <summary>
		/// Reuses colorSelectedMsg for every dispatch.
		/// </summary>
		void DispatchColorSelected(CostumeItemType itemType, string name)
		{
			colorSelectedMsg.ItemType = itemType;
			colorSelectedMsg.PresetName = name;
			colorSelectedMsg.Dispatch();
		}

		/// <summary>
		/// Closes the list before rebuilding every button.
		/// </summary>
		void SetupCharacterShortcut()
		{
			// 숏컷 리스트 초기화
			SetCharacterShortcutVisible(false);
			UpdateCharacterShortcut(true /* recreate */);
		}

		/// <summary>
		/// With recreate, all buttons are destroyed and one is cloned per character found in the
		/// character table, each with a freshly baked thumbnail. Without it, existing buttons are
		/// found by name and missing ones are skipped. targetCharacter must be set, because it
		/// picks the header and the selected marker.
		/// </summary>
		void UpdateCharacterShortcut(bool recreate = false)
		{
			if (recreate)
				shortcutList.DestroyAllChildren();

			var characters = characterViewModule.GetCharacters();
			foreach (var character in characters)
			{
				if (!GameDB.CharacterTable.IdMap.ContainsKey(character.CharacterId))
					continue;

				GameObject characterButton;
				if (recreate)
				{
					characterButton = Object.Instantiate(defaultCharacterButton, shortcutList);
					characterButton.name = character.CharacterId;
					characterButton.SetActive(true);
					var image = characterButton.transform.FindChildByPath<Image>("CharacterImage/Image");
					image.sprite = BakeCharacterShortcutIcon(character.CharacterId, character.GetSpineCharacter(), image);
				}
				else
				{
					var buttonTr = shortcutList.FindChildByName(character.CharacterId);
					if (buttonTr == null)
						continue;

					characterButton = buttonTr.gameObject;
				}

				if (character.CharacterId == targetCharacter.CharacterId)
				{
					selectedShortcutName.SetText(character.GetCharacterName());
					// Sizes the header image to its parent before copying in the button's
					// thumbnail.
					selectedShortcutImage.transform.RectTransform().sizeDelta = selectedShortcutImage.transform.parent.RectTransform().sizeDelta;
					selectedShortcutImage.sprite = characterButton.transform.FindChildByPath<Image>("CharacterImage/Image").sprite;
					characterButton.transform.FindChildByName("Selected").SetActive(true);
				}
				else
				{
					characterButton.transform.FindChildByName("Selected").SetActive(false);
				}

				// 새로운 의상이 있는지 체크해서 닷 표시
				var hasUnseenCostume = wardrobeModule.HasAnyUnseenCostume(character.CharacterId);
				characterButton.transform.FindChildByName("NewMark").SetActive(hasUnseenCostume);
			}
		}

		/// <summary>
		/// Does nothing when the list is already in the requested state. Opening first refreshes
		/// the selected markers and new marks without rebuilding.
		/// </summary>
		void SetCharacterShortcutVisible(bool status)
		{
			if (shortcutList.GetActiveSelf() == status)
				return;

			if (status)
			{
				UpdateCharacterShortcut(recreate: false);
				shortcutList.SetActive(true);
				shortcutArrow.localScale = shortcutArrow.localScale.OverrideX(-1F);
			}
			else
			{
				shortcutList.SetActive(false);
				shortcutArrow.localScale = shortcutArrow.localScale.OverrideX(1F);
			}
		}

		/// <summary>
		/// Picking the current character just closes the list. The target is set before
		/// UpdateCharacterShortcut so the selected marker moves to the new character. Scroll
		/// positions are kept, unlike on a new selection. If the new character has no customize tab
		/// and it was open, the jacket tab is opened; otherwise the runway zoom follows the open
		/// tab.
		/// </summary>
		IEnumerator ChangeTargetCharacter(Character targetCharacter_)
		{
			if (targetCharacter == targetCharacter_)
			{
				SetCharacterShortcutVisible(false);
				yield break;
			}

			yield return TransitionManager.TransitionOn(TransitionType.Focus);
			targetCharacter = targetCharacter_;
			UpdateCharacterShortcut(); // 선택한 캐릭터 쇼컷 UI 업데이트
			SetCharacterShortcutVisible(false);
			SetupCharacterWardrobe(isFirstSetup: false);
			if (!isCustomizable && customizeTab.isOn)
			{
				customizeTab.isOn = false;
				jacketTab.isOn = true;
			}
			else
			{
				ZoomRunwayCavnas(customizeTab.isOn || cosmeticTab.isOn);
			}

			tabOpenedMsg.Dispatch();
			new TargetCharacterChanged()
			{
				TargetCharacter = targetCharacter,
			}.Dispatch();
			TransitionManager.TransitionOff();
		}

		/// <summary>
		/// Sets the pose for the picture, then forces one skeleton update so the mesh matches the
		/// pose before rendering: unflipped, pose reset, paused on the standing clip at 10. The
		/// focus point is a bone position plus a per-body offset, and the box size is the scale.
		/// Both are handed to RenderNow as Bounds. An unsupported body type logs an error and
		/// returns null, leaving CharacterThumbnails untouched.
		/// </summary>
		Sprite BakeCharacterShortcutIcon(string characterId, SpineCharacter spineCharacter, Image targetImage)
		{
			// 여자, 남자 기준 : px, 0, 0
			var CharacterOffset = new Vector3(0.01F, 0F, 0F);
			// 강아지 기준 : px, py, 0
			var DogOffset = new Vector3(0.02F, 0.07F, 0F);
			// 고양이 기준 : px, py, 0
			var CatOffset = new Vector3(-0.05F, 0.01F, 0F);

			var meshFilter = spineCharacter.Tr.GetComponent<MeshFilter>();
			var meshRenderer = spineCharacter.Tr.GetComponent<MeshRenderer>();
			var skeletonAnimation = spineCharacter.Tr.GetComponent<SkeletonAnimation>();

			// 캐릭터 위치 및 상태 설정
			var flipped = spineCharacter.FlipX;
			spineCharacter.FlipX = false;
			spineCharacter.ResetPose();
			spineCharacter.PauseAt(CharacterAnimation.GetClipName(CharacterAnimation.AnimType.Standing), 10);
			skeletonAnimation.Update(0F);
			skeletonAnimation.LateUpdate();

			// 강아지, 고양이별 각각 다른 연산 실행
			Vector3 point;
			Vector3 scale;
			switch (spineCharacter.BodyType)
			{
				case BodyType.Female:
				case BodyType.Male:
					point = (spineCharacter.GetBonePosition("pupil-front") + CharacterOffset);
					scale = new Vector3(0.55F, 0.55F, 0F);
					break;

				case BodyType.Dog01:
					point = (spineCharacter.GetBonePosition("spine") + DogOffset);
					scale = new Vector3(0.525F, 0.525F, 0F); //기존 bounds값 등배줌
					break;

				case BodyType.Cat01:
					point = (spineCharacter.GetBonePosition("head") + CatOffset);
					scale = new Vector3(0.525F, 0.525F, 0F); //기존 bounds값 등배줌
					break;

				default:
					Debug.LogError(string.Format("{0}, 유효하지 않은 BodyType의 캐릭터입니다, characterId={1}, bodyType={2}", nameof(WardrobeCanvasController) + "." + nameof(BakeCharacterShortcutIcon), characterId, spineCharacter.BodyType));
					return null;
			}

			// 타겟 이미지의 사이즈를 가져와 텍스쳐 생성 및 캐릭터 썸네일 렌더링
			var targetRectSize = targetImage.transform.parent.RectTransform().sizeDelta;
			targetImage.transform.RectTransform().sizeDelta = targetRectSize;
			// The size is truncated to whole pixels, so 120.6 becomes 120.
			var texture = RenderTexture.GetTemporary((int)targetRectSize.x, (int)targetRectSize.y, 0, RenderTextureFormat.ARGB32);
			RenderTextureHelper.RenderNow(texture, meshFilter, meshRenderer, Color.clear, new Bounds(point, scale));

			// 렌더링한 캐릭터(Sprite)를 targetImage에 넘기기
			RenderTexture.active = texture;
			// ReadPixels copies from the active RenderTexture, which is why the active one is set
			// just before.
			Texture2D convertedTexture = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
			convertedTexture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
			convertedTexture.Apply();
			var sprite = Sprite.Create(convertedTexture, new Rect(0F, 0F, convertedTexture.width, convertedTexture.height), new Vector2(0.5F, 0.5F));

			// 캐릭터 관련 변경사항 초기화 (원상복귀)
			spineCharacter.FlipX = flipped;
			spineCharacter.Stop();
			skeletonAnimation.Update(0F);
			skeletonAnimation.LateUpdate();

			//Texture 관련 캐시 정보 릴리즈
			RenderTexture.active = null;
			RenderTexture.ReleaseTemporary(texture);

			//캐릭터 숏컷 이미지 저장
			Sprite oldSprite;
			// The earlier thumbnail of that character is destroyed once it is replaced.
			// CharacterThumbnails owns these sprites.
			if (CharacterThumbnails.TryGetValue(characterId, out oldSprite) && oldSprite != sprite)
				ReleaseThumbnail(oldSprite);
			CharacterThumbnails.AddOrUpdate(characterId, sprite);

			return sprite;
		}

		/// <summary>
		/// Null input is ignored. The texture is destroyed before the sprite.
		/// </summary>
		void ReleaseThumbnail(Sprite thumbnail)
		{
			if (thumbnail == null)
				return;

			if (thumbnail.texture != null)
				Object.Destroy(thumbnail.texture);
			Object.Destroy(thumbnail);
		}

		/// <summary>
		/// Each customizable character gets a throwaway preview character under characterView,
		/// dressed with its spine row and stored wardrobe parts. It is baked against
		/// selectedShortcutImage's size and then cleaned up.
		/// </summary>
		void BakeAllCustomizableCharacterShorcutIcon()
		{
			foreach (var chracterRow in GameDB.CharacterTable.Rows)
			{
				// 커스터마이즈 불가능한 캐릭터는 건너뜀
				if (!chracterRow.Specialty.HasFlag(CharacterSpecialty.Customizable))
					continue;

				var previewCharacter = new CompositeSpineCharacter();
				previewCharacter.Setup(null, SpineSkeletonType.Animation);
				previewCharacter.Tr.SetParent(characterView.transform);
				previewCharacter.Tr.transform.localScale = TownCharacter.DEFAULT_LOCAL_SCALE;
				SpineRowEx.ApplyRow(previewCharacter, SpineDB.GetRow(chracterRow.Spine));
				wardrobeModule.UpdateCharacterParts(chracterRow.Id, previewCharacter);

				BakeCharacterShortcutIcon(chracterRow.Id, previewCharacter.GetSpineCharacter(), selectedShortcutImage);
				previewCharacter.Cleanup();
			}
		}

		/// <summary>
		/// Starts from the generic locked text. Timeline costumes of the target character show
		/// quest or episode text depending on OpenCondition, and other open conditions keep the
		/// generic text. Another character's timeline costume always shows episode text. Sale
		/// costumes replace all of this with their sale lock text.
		/// </summary>
		void ShowCostumeUnlockCondition(CostumeItem item)
		{
			string costumeLockedMessage = I18N.GetText("desc_costumeLocked");

			var timeline = CostumeTimeline.ItemMap.GetOrDefault(item);
			if (timeline != null)
			{
				var questData = StoryQuestDB.DictionaryData[timeline.QuestId];
				if (item.CharacterId == targetCharacter.CharacterId)
				{
					switch (timeline.OpenCondition)
					{
						case OpenCondition.ChapterUnlock:
						case OpenCondition.ChapterClear:
							costumeLockedMessage = string.Format(I18N.GetText("desc_costumeUnlockQuest"), questData.ChapterNum, questData.EpisodeNum);
							break;

						case OpenCondition.EpisodeClear:
							costumeLockedMessage = string.Format(I18N.GetText("desc_costumeUnlockEpisode"), questData.ChapterNum, questData.EpisodeNum);
							break;

						default:
							break;
					}
				}
				else
				{
					costumeLockedMessage = string.Format(I18N.GetText("desc_costumeUnlockEpisode"), questData.ChapterNum, questData.EpisodeNum);
				}
			}

			var saleUniqueKey = item.GetUniqueKey();
			if (CostumeSaleDB.Exist(saleUniqueKey))
			{
				costumeLockedMessage = CostumeSaleHelper.GetLockedText(saleUniqueKey);
			}

			BasicDialog.Wait(I18N.GetText("dialog_costumeLocked"), costumeLockedMessage, I18N.GetText("btn_ok"), DialogOptions.AutoClose);
		}

		/// <summary>
		/// Only views whose new mark is active are checked. A view is reserved as seen when both
		/// the bottom-left and top-right corners of its mark lie inside the scroll viewport, so a
		/// partly visible mark does not count.
		/// </summary>
		void ReserveExposedCostumeSeen(CostumeItemType itemType)
		{
			if (!itemViews.ContainsKey(itemType))
				return;

			ScrollRect scrollRect;
			switch (itemType)
			{
				case CostumeItemType.Cosmetic:
					scrollRect = cosmeticScrollRect;
					break;
				case CostumeItemType.Jacket:
					scrollRect = jacketScrollRect;
					break;
				case CostumeItemType.Pants:
					scrollRect = pantsScrollRect;
					break;
				default:
					return;
			}

			foreach (var view in itemViews[itemType])
			{
				if (!view.NewMarkTr.GetActiveSelf())
					continue;

				view.NewMarkTr.GetWorldCorners(cornerVectors);
				Vector2 position1 = RectTransformUtility.WorldToScreenPoint(camera, cornerVectors[0]);
				Vector2 position2 = RectTransformUtility.WorldToScreenPoint(camera, cornerVectors[2]);
				if (RectTransformUtility.RectangleContainsScreenPoint(
						scrollRect.viewport,
						position1,
						camera) &&
					RectTransformUtility.RectangleContainsScreenPoint(
						scrollRect.viewport,
						position2,
						camera))
				{
					view.ReserveCostumeSeen = true;
				}
			}
		}

		/// <summary>
		/// In SelectWardrobe, the arrow sits in the jacket list at X -420 and Y half the panel
		/// height minus 130, which is 590 for a 1440-tall panel. The text box is then shifted left
		/// by half the panel width and down by half its height minus 120, which is (531, 600) for
		/// 1062×1440. In SelectWardrobeConfirm, the arrow is turned -90 degrees about Z and placed
		/// 110 above the OK button.
		/// </summary>
		void SetupTutorial()
		{
			var currentKind = TownTutorial.GetCurrentKind();
			if (currentKind == TownTutorial.Kind.SelectWardrobe)
			{
				toyModule.SendFunnel("Tutorial_Collection_Start");
				tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", "UIRoot/WardrobeCanvas/JacketContent", "Arrow", false);
				tutorialArrow.transform.rotation = Quaternion.identity;
				tutorialArrow.RectTransform().anchoredPosition = new Vector2(-420F, panelTr.rect.height / 2F - 130F);
				tutorialArrow.SetActive(true);

				tutorialDialog = TutorialTextBoxDialog.Show(
					I18N.GetText("tutorial_townEnterCollection4"), new Vector2(panelTr.rect.width + 40F, 200F),
					panelTr.position,
					true,
					false,
					DialogOptions.AutoClose | DialogOptions.NoBackground);

				tutorialDialog.Tr.anchoredPosition -= new Vector2(panelTr.rect.width/ 2F, panelTr.rect.height / 2F - 120F);
			}
			else if (currentKind == TownTutorial.Kind.SelectWardrobeConfirm)
			{
				tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", "UIRoot/WardrobeCanvas/OkButton", "Arrow", false);
				tutorialArrow.transform.rotation = Quaternion.identity;
				tutorialArrow.transform.Rotate(Vector3.forward, -90F);
				tutorialArrow.RectTransform().anchoredPosition = new Vector2(0F, 110F);
				tutorialArrow.SetActive(true);
			}
		}
		
		void UpdateTutorial(bool visible)
		{
			// 화살표를 show/hide만 하기 때문에 count 계산 할 필요 없이 끄고 키면 됨
			if (tutorialArrow == null)
				return;

			tutorialArrow.SetActive(visible);
		}
		
		/// <summary>
		/// Done is dispatched before SetupTutorial reads TownTutorial's current step again.
		/// </summary>
		void ClearTutorial()
		{
			new TownTutorial.Done().Dispatch();

			Smart.Cleanup(ref tutorialArrow);
			tutorialDialog = null;

			// 옷 수집, 장착하기 같은 경우에는 코스튬 관련 튜토리얼을 계속 진행
			SetupTutorial();
		}
	}
}
