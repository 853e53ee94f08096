/*
 * Drives the partner-character picker on the dialog canvas: two Spine characters shown front and
 * back, a change button, and an icon for the front partner's item. The selection is kept in
 * StashStorage, unless the play info fixes a partner; in that case the back character and change
 * button are hidden and swapping is refused. Pointer-down handlers route into SwapCharacter, which
 * starts the swap animation and flips the stored selection. Show and Hide slide the whole group in
 * from, and out to, the off-screen position that OnSetup leaves it in.
 */
using System.Collections;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class CharacterSelector : ResettableEntity<StagePlayInfo>
	{
		#region Static

		/// <summary>
		/// Anchored positions of the change button; the hidden one sits 140 units lower.
		/// </summary>
		private static readonly Vector3 CHANGE_BUTTON_SHOW = new Vector3(20.0f, 20.0f);
		private static readonly Vector3 CHANGE_BUTTON_HIDE = new Vector3(20.0f, -120.0f);

		#endregion

		#region Fields

		[PrefabPool("UI/CharacterSelector")]
		private Transform characterSelector = null;

		[PrefabPool("UI/CharacterSelector", ChildPath = "CharacterGroup")]
		private Transform characterGroupTr = null;
		[PrefabPool("UI/CharacterSelector", ChildPath = "CharacterGroupOutAnchor")]
		private Transform characterGroupOutAnchorTr = null;
		[PrefabPool("UI/CharacterSelector", ChildPath = "CharacterGroupInAnchor")]
		private Transform characterGroupInAnchorTr = null;
		[PrefabPool("UI/CharacterSelector", ChildPath = "ChangeButton")]
		private RectTransform changeButtonTr = null;
		[PrefabPool("UI/CharacterSelector", ChildPath = "Characters")]
		private Transform charactersTr = null;
		[PrefabPool("UI/CharacterSelector", ChildPath = "Anchors/BackAnchor")]
		private Transform backAnchorTr = null;
		[PrefabPool("UI/CharacterSelector", ChildPath = "Anchors/FrontAnchor")]
		private Transform frontAnchorTr = null;
		[PrefabPool("UI/CharacterSelector", ChildPath = "Characters/CharacterHolderA")]
		private Transform characterHolderA = null;
		[PrefabPool("UI/CharacterSelector", ChildPath = "Characters/CharacterHolderB")]
		private Transform characterHolderB = null;
		[PrefabPool("UI/CharacterSelector", ChildPath = "CharactersItem")]
		private Transform itemTr = null;
		[PrefabPool("UI/CharacterSelector", ChildPath = "CharactersItem/hammer")]
		private Transform hammerItemTr = null;
		[PrefabPool("UI/CharacterSelector", ChildPath = "CharactersItem/scissors")]
		private Transform scissorsItemTr = null;

		[SceneObject("UIRoot/DialogCanvas")]
		private RectTransform dialogCanvasTr = null;

		private CompositeSpineCharacter jamieCharacter = null;
		private CompositeSpineCharacter jeromeCharacter = null;
		private SpineSkeletonGraphic jamieSkeleton = null;
		private SpineSkeletonGraphic jeromeSkeleton = null;

		[Managed]
		private Chore swapChore = null;
		private Chore showChore = null;
		private Chore hideChore = null;

		private bool isScissorsUnlocked = false;
		private bool isHammerUnlocked = false;

		private GameObject tutorialArrow = null;
		#endregion


		#region Properties
		/// <summary>
		/// A fixed partner overrides the stored selection on read and silently drops writes, so
		/// swapping never touches storage while a partner is fixed.
		/// </summary>
		public PartnerCharacter CurrentCharacter
		{
			get
			{
				if (FixCharacter != PartnerCharacter.None)
					return FixCharacter;

				// With nothing stored, the value 0 is converted to the enum.
				return BitConvert.IntToEnum32<PartnerCharacter>(StashStorage.GetInt("SelectedCharacter", 0));
			}
			set
			{
				if (FixCharacter != PartnerCharacter.None)
					return;

				StashStorage.SetInt("SelectedCharacter", BitConvert.Enum32ToInt(value));
			}
		}

		public PartnerCharacter FixCharacter { get; private set; }
		#endregion


		#region Initialize-Cleanup
		protected override bool OnSetup(StagePlayInfo playInfo)
		{
			FixCharacter = playInfo.GetFixPartnerCharacter();

			isScissorsUnlocked = ItemModule.IsUnlocked(playInfo, ItemType.Scissors);
			isHammerUnlocked = ItemModule.IsUnlocked(playInfo, ItemType.Hammer);

			// connect gameobject hierarchy
			characterSelector.SetParent(dialogCanvasTr, false);
			characterSelector.SetActive(true);
			// Rebuilds layout now, so the anchor positions read below come from the canvas the
			// selector was just parented into.
			LayoutRebuilder.ForceRebuildLayoutImmediate(dialogCanvasTr);

			// register input event listener
			DispatcherNodeComponent.Register(characterSelector, this);

			// init icon
			InitCharacter("jamie", characterHolderA, out jamieCharacter, out jamieSkeleton);
			InitCharacter("jerome", characterHolderB, out jeromeCharacter, out jeromeSkeleton);
			// The front character is picked from CurrentCharacter, so this must follow the
			// FixCharacter assignment above; as the last sibling, it draws over the back
			// character.
			GetCharacter(true, out var frontCharacter, out var frontSkeleton);
			frontCharacter.Tr.position = frontAnchorTr.position;
			frontCharacter.Tr.localScale = frontAnchorTr.localScale;
			frontCharacter.Tr.SetAsLastSibling();
			frontCharacter.Play("standing", true);

			GetCharacter(false, out var backCharacter, out var backSkeleton);
			backCharacter.Tr.position = backAnchorTr.position;
			backCharacter.Tr.localScale = backAnchorTr.localScale;
			// Back character is tinted half grey; SwapChore blends between this and white when the
			// pair trade places.
			backSkeleton.SetColor(new Color(0.5f, 0.5f, 0.5f));

			backCharacter.Tr.SetActive(FixCharacter == PartnerCharacter.None);

			// init ui
			changeButtonTr.SetActive(FixCharacter == PartnerCharacter.None);

			UpdateItem();
			// The item group is visible only if the front partner's item is unlocked; UpdateItem
			// has already chosen which icon is active.
			itemTr.SetActive(IsPartnerItemUnlocked(CurrentCharacter));
			itemTr.localScale = Vector3.one;

			// create chores
			swapChore = Chore.Create(SwapChore);

			// ready to show
			characterGroupTr.position = characterGroupOutAnchorTr.position;
			// With the group at the out anchor and the button lowered, ShowChore can animate both
			// in.
			changeButtonTr.anchoredPosition = CHANGE_BUTTON_HIDE;

			return true;
		}

		protected override void OnCleanup()
		{
			// unregister input event listener
			DispatcherNodeComponent.Unregister(characterSelector, this);

			// cleanup spine instance
			Smart.Cleanup(ref jamieCharacter);
			Smart.Cleanup(ref jeromeCharacter);

			// remove from dispatcher
			Smart.Cleanup(ref showChore);
			Smart.Cleanup(ref hideChore);

			Smart.Cleanup(ref tutorialArrow);
		}

		/// <summary>
		/// Spawns an arrow under the item group, rotated 180 degrees about z and offset 150 units
		/// on x; RemoveTutorialArrow or OnCleanup releases it.
		/// </summary>
		public void AddTutorialArrow()
		{
			tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", itemTr, "Arrow");
			tutorialArrow.transform.Rotate(Vector3.forward, 180.0f);
			tutorialArrow.transform.RectTransform().anchoredPosition = new Vector2(150f, 0f);
			tutorialArrow.SetActive(true);
		}

		public void RemoveTutorialArrow()
		{
			Smart.Cleanup(ref tutorialArrow);
		}

		#endregion


		#region Input Message Handler

		[Handler("./ChangeButton")]
		private void Handler_ChangeButton(InputAssistant.PointerDown msg)
		{
			// Taps during a swap are ignored before any sound or haptic fires; SwapCharacter
			// repeats this check and also refuses when a partner is fixed.
			if (swapChore.IsExecuting)
				return;

			SoundModule.PlaySound("ButtonClick");
			HapticModule.TriggerHaptic(HapticType.UI);
			SwapCharacter();
		}

		/// <summary>
		/// Tapping the item or either character area swaps the same way as the change button, but
		/// without the click sound.
		/// </summary>
		[Handler("./CharactersItem")]
		private void Handler_CharactersItem(InputAssistant.PointerDown msg)
		{
			if (swapChore.IsExecuting)
				return;

			HapticModule.TriggerHaptic(HapticType.UI);
			SwapCharacter();
		}

		[Handler("./BackCharacterArea")]
		private void Handler_BackCharacterArea(InputAssistant.PointerDown msg)
		{
			if (swapChore.IsExecuting)
				return;

			HapticModule.TriggerHaptic(HapticType.UI);
			SwapCharacter();
		}

		[Handler("./FrontCharacterArea")]
		private void Handler_FrontCharacterArea(InputAssistant.PointerDown msg)
		{
			if (swapChore.IsExecuting)
				return;

			HapticModule.TriggerHaptic(HapticType.UI);
			SwapCharacter();
		}
		#endregion
		#region Chore

		/// <summary>
		/// Runs in three phases. First, both characters spread apart for 0.15s while an unlocked
		/// item shrinks. Next, the pair trade draw order and the item icon updates. Finally, a 0.4s
		/// slide carries each character from its spread position to the other's anchor position,
		/// scale and tint. The characters looked up before the first yield are treated as the
		/// outgoing front and the incoming back.
		/// </summary>
		private IEnumerator SwapChore()
		{
			// --------
			// get opponent character

			GetCharacter(true, out var frontCharacter, out var frontSkeleton);
			GetCharacter(false, out var backCharacter, out var backSkeleton);

			// Item state of the outgoing partner, compared later with the incoming partner's to
			// decide whether the item group shows or hides.
			bool isItemUnlocked = IsPartnerItemUnlocked(CurrentCharacter);

			// --------
			// scaling animation

			var frontPos = frontAnchorTr.localPosition;
			var backPos = backAnchorTr.localPosition;
			// Front is pushed 45 right and 15 up, and the back the mirror amount, so the two
			// separate before crossing.
			var frontExtPos = frontPos + new Vector3(45.0f, 15.0f, 0.0f);
			var backExtPos = backPos + new Vector3(-45.0f, -15.0f, 0.0f);
			var frontScale = frontAnchorTr.localScale;
			var backScale = backAnchorTr.localScale;
			var frontColor = Color.white;
			var backColor = new Color(0.5f, 0.5f, 0.5f);

			var hideTracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);

			while (hideTracker.IsIntervalOver == false)
			{
				yield return WaitFor.Update();

				var t = Easing.CubicIn(hideTracker.IntervalRate01);
				frontCharacter.Tr.localPosition = Vector3.LerpUnclamped(frontPos, frontExtPos, t);
				backCharacter.Tr.localPosition = Vector3.LerpUnclamped(backPos, backExtPos, t);

				if (isItemUnlocked)
				{
					itemTr.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);
				}
			}

			// --------
			// swap character
			SoundModule.PlaySound("item_move");

			DPCModule.Reserve(0.15f, () => { frontCharacter.Stop(); });

			frontCharacter.Tr.SetAsFirstSibling();
			var backTrackEntry = backCharacter.Play("standing", true);
			// Starts the incoming character's looping standing animation at a random point within
			// the clip.
			backTrackEntry.TrackTime = UnityEngine.Random.Range(0.0f, backTrackEntry.Animation.Duration);
			backCharacter.Tr.SetAsLastSibling();

			// Runs after the hide phase has yielded and SwapCharacter has flipped
			// CurrentCharacter, so it shows the incoming partner's icon.
			UpdateItem();

			// --------
			bool isItemUnlockedNow = IsPartnerItemUnlocked(CurrentCharacter);
			// If the item is newly unlocked, it is enabled at zero scale so the slide grows it; if
			// newly locked, it is hidden at once. If it is unlocked both times, it stays active at
			// the zero scale the hide phase left and grows back. Example: swapping from Jamie,
			// with scissors unlocked, to Jerome, with the hammer locked, hides the item.
			if (!isItemUnlocked && isItemUnlockedNow)
			{
				itemTr.SetActive(true);
				itemTr.localScale = Vector3.zero;
			}
			else if (isItemUnlocked && !isItemUnlockedNow)
			{
				itemTr.SetActive(false);
			}

			// --------
			// slide animation

			var tracker = TimeTracker.Create(0.4f, ClockType.UnityFrameTime);

			while (tracker.IsIntervalOver == false)
			{
				yield return WaitFor.Update();

				var t = Easing.CubicOut(tracker.IntervalRate01);
				frontCharacter.Tr.localPosition = Vector3.LerpUnclamped(frontExtPos, backPos, t);
				frontCharacter.Tr.localScale = Vector3.LerpUnclamped(frontScale, backScale, t);
				backCharacter.Tr.localPosition = Vector3.LerpUnclamped(backExtPos, frontPos, t);
				backCharacter.Tr.localScale = Vector3.LerpUnclamped(backScale, frontScale, t);

				frontSkeleton.SetColor(Color.Lerp(frontColor, backColor, t));
				backSkeleton.SetColor(Color.Lerp(backColor, frontColor, t));

				if (isItemUnlockedNow)
				{
					itemTr.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t);
				}
			}
		}

		/// <summary>
		/// Slides the group from the out anchor to the in anchor over 0.5s with CubicOut. The
		/// button moves up only when no partner is fixed. The slide always starts from the out
		/// anchor, so showing during a Hide makes the group jump there first.
		/// </summary>
		private IEnumerator ShowChore()
		{
			bool isCharacterFixed = (FixCharacter != PartnerCharacter.None);

			var from = characterGroupOutAnchorTr.position;
			var to = characterGroupInAnchorTr.position;

			var tracker = TimeTracker.Create(0.5f, ClockType.UnityFrameTime);

			while(tracker.IsIntervalOver == false)
			{
				yield return WaitFor.Update();

				var t = Easing.CubicOut(tracker.IntervalRate01);
				characterGroupTr.position = Vector3.LerpUnclamped(from, to, t);

				if(isCharacterFixed == false)
				changeButtonTr.anchoredPosition = Vector3.LerpUnclamped(CHANGE_BUTTON_HIDE, CHANGE_BUTTON_SHOW, t);
			}
		}

		/// <summary>
		/// Mirror of ShowChore using CubicIn, always starting from the in anchor.
		/// </summary>
		private IEnumerator HideChore()
		{
			bool isCharacterFixed = (FixCharacter != PartnerCharacter.None);

			var from = characterGroupInAnchorTr.position;
			var to = characterGroupOutAnchorTr.position;

			var tracker = TimeTracker.Create(0.5f, ClockType.UnityFrameTime);

			while (tracker.IsIntervalOver == false)
			{
				yield return WaitFor.Update();

				var t = Easing.CubicIn(tracker.IntervalRate01);
				characterGroupTr.position = Vector3.LerpUnclamped(from, to, t);

				if (isCharacterFixed == false)
				changeButtonTr.anchoredPosition = Vector3.LerpUnclamped(CHANGE_BUTTON_SHOW, CHANGE_BUTTON_HIDE, t);
			}
		}
		#endregion

		#region Public

		/// <summary>
		/// Cancelling the opposite chore first keeps the two from writing the same positions on the
		/// same frames.
		/// </summary>
		public void Show()
		{
			Smart.Cleanup(ref hideChore);
			showChore = Chore.Execute(ShowChore);
		}

		public void Hide()
		{
			Smart.Cleanup(ref showChore);
			hideChore = Chore.Execute(HideChore);
		}
		#endregion


		#region Private

		/// <summary>
		/// Builds one Spine character under the holder transform and moves it into the Characters
		/// container on the UI layer. It applies the Spine row named by the character table entry
		/// and the wardrobe parts for that id, then returns the graphic skeleton used for tinting.
		/// </summary>
		private void InitCharacter(string characterId, Transform tr, out CompositeSpineCharacter character, out SpineSkeletonGraphic skeleton)
		{
			// create spine instance
			character = new CompositeSpineCharacter();
			character.Setup(tr, SpineSkeletonType.Graphic);

			character.Tr.SetParent(charactersTr, false);
			character.Layer = "UI";

			// setup spine information
			var spineKey = GameDB.CharacterTable[characterId].Spine;
			SpineRowEx.ApplyRow(character, SpineDB.GetRow(spineKey));

			// setup part information
			var wardrobeModule = GameSystem.FindModule<WardrobeModule>();
			wardrobeModule.UpdateCharacterParts(characterId, character);

			// get skeleton
			skeleton = (SpineSkeletonGraphic)character.GetSpineCharacter().GetSpineSkeleton();
		}

		/// <summary>
		/// Front is the instance matching CurrentCharacter; any value other than Jamie, None
		/// included, counts as Jerome.
		/// </summary>
		private void GetCharacter(bool front, out CompositeSpineCharacter character, out SpineSkeletonGraphic skeleton)
		{
			bool isJamie = CurrentCharacter == PartnerCharacter.Jamie;

			if (front)
			{
				character = isJamie ? jamieCharacter : jeromeCharacter;
				skeleton = isJamie ? jamieSkeleton : jeromeSkeleton;
			}
			else
			{
				character = isJamie ? jeromeCharacter : jamieCharacter;
				skeleton = isJamie ? jeromeSkeleton : jamieSkeleton;
			}
		}

		/// <summary>
		/// Jamie uses scissors and Jerome the hammer; any other partner has no item.
		/// </summary>
		private bool IsPartnerItemUnlocked(PartnerCharacter partner)
		{
			switch(partner)
			{
				case PartnerCharacter.Jamie: return isScissorsUnlocked;
				case PartnerCharacter.Jerome: return isHammerUnlocked;
				default: return false;
			}
		}

		private void UpdateItem()
		{
			// At most one icon is active, and for a partner other than these two, both are off.
			scissorsItemTr.SetActive(CurrentCharacter == PartnerCharacter.Jamie);
			hammerItemTr.SetActive(CurrentCharacter == PartnerCharacter.Jerome);
		}

		private void SwapCharacter()
		{
			if (swapChore.IsExecuting || FixCharacter != PartnerCharacter.None)
				return;

			// The chore starts before the selection flips, because SwapChore needs its first
			// lookups to see the old selection.
			swapChore.Execute();

			// Toggles Jamie to Jerome, and anything else, None included, to Jamie.
			switch(CurrentCharacter)
			{
				case PartnerCharacter.Jamie: CurrentCharacter = PartnerCharacter.Jerome; break;
				default: CurrentCharacter = PartnerCharacter.Jamie; break;
			}

			// Writes the new selection to storage at once, rather than waiting for a later save.
			StorageModule.SaveNow<StashStorage>();
		}
		#endregion
	}
}
