/*
 * Flies reward icons from a source transform to the matching on-screen status display, and widens
 * what the HUD shows so each destination is visible during the flight. Names or server item types
 * are mapped to an ItemFlyType. ItemFlyChore then adds any missing status flags and may force the
 * play-stage menu visible. It starts one ItemFlyImplChore per entry so they run together, waits
 * for all of them, and then puts back the earlier status and clears the forced menu. Each per-item
 * chore clones the source under a canvas, grows the clone, arcs it to the destination, shrinks it
 * and destroys it, calling optional callbacks at fixed points.
 */
using Melvezo;
using MT.Common;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MT {

public class TownUtility {
	#region External Member Type
	/// <summary>
	/// Invalid is what both lookups return when nothing matches; ItemFlyImplChore ends at once for
	/// it.
	/// </summary>
	public enum ItemFlyType {
		Invalid = 0,
		Coin,
		Heart,
		Star,
		Item,
		BatteryPack,
		EventTicket,
	}

	/// <summary>
	/// Per-flight settings; ScaleFactors may hold up to three entries, one for each animation
	/// phase, and missing entries fall back to 1.1, 1.2 and 0.
	/// </summary>
	public struct ItemFlyData {
		public ItemFlyType Type;
		public Transform Tr;
		public Transform CanvasTr;
		/// <summary>
		/// When true the source stays visible throughout; SkipRestoreTrVisibleStatus only matters
		/// when this is false, and leaves the source hidden after the flight.
		/// </summary>
		public bool KeepTrVisibleStatus;
		public bool SkipRestoreTrVisibleStatus;
		public float[] ScaleFactors;
		/// <summary>
		/// Game-time seconds to wait before the clone is created; zero or less means no wait.
		/// </summary>
		public float Delay;
		/// <summary>
		/// FuncOnBegin runs after the grow phase, just before the clone starts moving; FuncOnEnd
		/// runs after the clone is destroyed and the source is re-shown.
		/// </summary>
		public System.Action FuncOnBegin;
		public System.Action FuncOnEnd;
	}
	#endregion

	/// <summary>
	/// 리소스 이름기반으로 ItemFlyType을 추출합니다.
	/// </summary>
	public static ItemFlyType GetItemFlyTypeFromName(string trName, bool isTypeTest = false) {
		// Checks are substring tests in a fixed order and the first hit wins, so "StarCoin" gives
		// Coin; "Item" must match exactly, so "ItemIcon" falls through to Invalid.
		if (trName.Contains("Coin"))
			return ItemFlyType.Coin;
		if (trName.Contains("Heart"))
			return ItemFlyType.Heart;
		if (trName.Contains("Star"))
			return ItemFlyType.Star;
		if (trName.Contains("BatteryPack"))
			return ItemFlyType.BatteryPack;
		if (trName.Contains("EventTicket"))
			return ItemFlyType.EventTicket;
		if (trName == "Item")
			return ItemFlyType.Item;

		// Callers that only probe a name pass isTypeTest to suppress the warning.
		if (isTypeTest == false)
			Debug.LogWarning("TownUtility.GetItemFlyTypeFromName, Type을 유추할 수 없는 이름입니다. name = " + trName);
		return ItemFlyType.Invalid;
	}

	/// <summary>
	/// ServerItemType 기반으로 ItemFlyType을 추출합니다.
	/// </summary>
	public static ItemFlyType GetItemFlyTypeFromItemType(ServerItemType itemType) {
		// Several server types share one fly type; every booster, tool and infinite-booster type
		// flies to the stage item icon.
		switch (itemType) {
		case ServerItemType.Coin:
		case ServerItemType.CashCoin:
		case ServerItemType.FreeCoin:
			return ItemFlyType.Coin;
		case ServerItemType.Heart:
		case ServerItemType.InfiniteHeart:
			return ItemFlyType.Heart;
		case ServerItemType.Star:
			return ItemFlyType.Star;
		case ServerItemType.EventTicket:
			return ItemFlyType.EventTicket;
		case ServerItemType.BoosterRocketAndButterfly:
		case ServerItemType.BoosterBomb:
		case ServerItemType.BoosterCube:
		case ServerItemType.Eraser:
		case ServerItemType.Scissors:
		case ServerItemType.Hammer:
		case ServerItemType.InfiniteBoosterRocketAndButterfly:
		case ServerItemType.InfiniteBoosterBomb:
		case ServerItemType.InfiniteBoosterCube:
			return ItemFlyType.Item;
		default:
			return ItemFlyType.Invalid;
		}
	}

	/// <summary>
	/// 모든 ItemFly가 종료될 때까지 StatusType을 유지해주는 Chore입니다.
	///
	/// Target을 옵션으로 두어 바꿔줄 수만 있다면 Status가 보여지는 형태에는 관계없이 사용할 수 있습니다.
	///
	/// ex)
	///  1. Show:  FlyType = Coin,    StatusType = Coin,    ShowAction = PlayerStatus.SetVisibleCall.
	///  2. Hide:  FlyType = Item,    MenuType = PlayStage, ShowAction = sprite parent setActive
	///  3. Click: FlyType = BattPack StatusType = Item,    ShowAction = 말풍선 나타내기
	///  4. Act:   FlyType = Heart    StatusType = Heart,   ShowAction = ToastModule, DimmedModule
	/// </summary>
	public static IEnumerator ItemFlyChore(List<ItemFlyData> flyDataList, float endDelay = 0f) {
		PlayerStatus player = GameSystem.FindModule<PlayerStatus>();
		TownMenu town = GameSystem.FindModule<TownMenu>();

		// Snapshot taken before any change; the restore step at the end compares against it.
		StatusType orgStatus = player.CurVisibleStatus;
		StatusType addStatus = StatusType.None;
		MenuType forcedMenu = MenuType.None;

		// Only flags not already visible go into addStatus, so the later restore removes just
		// those; with Coin showing and a Coin+Heart list, addStatus is Heart and Coin|Heart is
		// dispatched.
		foreach (ItemFlyData flyData in flyDataList) {
			switch (flyData.Type) {
			case ItemFlyType.Coin:
				if (EnumEx.HasFlag(player.CurVisibleStatus, StatusType.Coin) == false)
					addStatus |= StatusType.Coin;
				break;
			case ItemFlyType.Heart:
				if (EnumEx.HasFlag(player.CurVisibleStatus, StatusType.Heart) == false)
					addStatus |= StatusType.Heart;
				break;
			case ItemFlyType.Star:
				if (EnumEx.HasFlag(player.CurVisibleStatus, StatusType.Star) == false)
					addStatus |= StatusType.Star;
				break;
			case ItemFlyType.BatteryPack:
				if (EnumEx.HasFlag(player.CurVisibleStatus, StatusType.BatteryPack) == false)
					addStatus |= StatusType.BatteryPack;
				break;
			case ItemFlyType.EventTicket:
				if (EnumEx.HasFlag(player.CurVisibleStatus, StatusType.EventTicket) == false)
					addStatus |= StatusType.EventTicket;
				break;
			case ItemFlyType.Item:
				// PlayStage is forced only when all three play menus are hidden, giving Item
				// flights a visible icon to land on.
				if (town.GetMenuState(MenuType.PlayStage) == MenuEntity.State.Hide &&
						town.GetMenuState(MenuType.PlayRepeatStage) == MenuEntity.State.Hide &&
						town.GetMenuState(MenuType.PlayNonstopEvent) == MenuEntity.State.Hide)
					forcedMenu |= MenuType.PlayStage;
				break;
			default:
				break;
			}
		}

		if (addStatus != StatusType.None) {
			new PlayerStatus.SetVisibleCall {
				VisibleStatus = (orgStatus | addStatus),
			}.Dispatch();
		}

		if (forcedMenu != MenuType.None) {
			new TownMenu.SetVisibleCall {
				Tag = nameof(TownUtility),
				ForcedVisibleStatus = forcedMenu,
			}.Dispatch();
		}
		// Every flight chore is started inside this loop before any waiting, so all flights run at
		// the same time and WaitFor.All resumes after the last one ends.
		List<ChoreSignalChoreFinished> chore_list = new List<ChoreSignalChoreFinished>();
		foreach (ItemFlyData flyData in flyDataList) {
			ChoreSignalChoreFinished finish = WaitFor.Chore(Chore.Execute(ItemFlyImplChore(flyData)));
			chore_list.Add(finish);
		}

		yield return WaitFor.All(chore_list);

		if (endDelay > 0f) {
			yield return WaitFor.GameSeconds(endDelay);
		}

		
		// Restores only when the status is still exactly the value set here; if other code changed
		// it during the flights, it is left alone.
		if (player.CurVisibleStatus != orgStatus &&
				player.CurVisibleStatus == (orgStatus | addStatus)) {
			new PlayerStatus.SetVisibleCall {
				VisibleStatus = orgStatus,
			}.Dispatch();
		}

		// Sent even when nothing was forced, so any forced menu tagged by this class is cleared.
		new TownMenu.SetVisibleCall {
			Tag = nameof(TownUtility),
			ForcedVisibleStatus = MenuType.None,
		}.Dispatch();
	}

	/// <summary>
	/// 한개의 itemFlyData를 처리합니다.
	/// </summary>
	public static IEnumerator ItemFlyChore(ItemFlyData flyData, float endDelay = 0f) {
		// Wraps the single entry in a list; all status handling comes from the list version.
		yield return ItemFlyChore(new List<ItemFlyData> { flyData }, endDelay);
	}

	#region Implement

	/// <summary>
	/// Tr -> destinationTr로 아이템이 날아가는 구현
	/// </summary>
	private static IEnumerator ItemFlyImplChore(ItemFlyData flyData) {
		RectTransform destinationTr;
		string sound;

		// Picks the destination child and arrival sound per type; Invalid exits before the delay,
		// cloning and both callbacks.
		switch (flyData.Type) {
		case ItemFlyType.Coin:
			CoinStatus coinStatus = EntitySystem.Get<CoinStatus>();
			destinationTr = coinStatus.RectTr.FindChildByName<RectTransform>("Board");
			sound = "Match3BonusGoldAppear";
			break;
		case ItemFlyType.Star:
			StarStatus starStatus = EntitySystem.Get<StarStatus>();
			destinationTr = starStatus.RectTr.FindChildByName<RectTransform>("Image");
			sound = "Match3BonusGoldAppear";
			break;
		case ItemFlyType.Heart:
			HeartStatus heartStatus = EntitySystem.Get<HeartStatus>();
			destinationTr = heartStatus.RectTr.FindChildByName<RectTransform>("Image");
			sound = "AddLife";
			break;
		case ItemFlyType.BatteryPack:
			BatteryPackStatus batteryStatus = EntitySystem.Get<BatteryPackStatus>();
			destinationTr = batteryStatus.RectTr.FindChildByName<RectTransform>("Image");
			sound = "AddLife";
			break;
		case ItemFlyType.EventTicket:
			EventTicketStatus eventTicketStatus = EntitySystem.Get<EventTicketStatus>();
			destinationTr = eventTicketStatus.RectTr.FindChildByName<RectTransform>("Image");
			sound = "Match3BonusGoldAppear";
			break;
		case ItemFlyType.Item:
			PlayStageMenu stageMenu = EntitySystem.Get<PlayStageMenu>();
			destinationTr = stageMenu.RectTr.FindChildByName<RectTransform>("Icon");
			sound = "PopupShow01";
			break;
		case ItemFlyType.Invalid:
		default:
			yield break;
		}


		if (0f < flyData.Delay) {
			yield return WaitFor.GameSeconds(flyData.Delay);
		}

		// The clone is parented to the canvas, then moved onto the source and rescaled so it
		// matches the source on screen.
		RectTransform copyTr = Object.Instantiate(flyData.Tr, flyData.CanvasTr).GetComponent<RectTransform>();

		copyTr.position = flyData.Tr.position;
		// Each axis multiplies the clone's local scale by source lossy scale over clone lossy
		// scale; with source lossy 2, clone lossy 0.5 and local 1, the new local scale is 4.
		copyTr.localScale = new Vector3(
			copyTr.localScale.x * flyData.Tr.lossyScale.x / copyTr.lossyScale.x,
			copyTr.localScale.y * flyData.Tr.lossyScale.y / copyTr.lossyScale.y,
			copyTr.localScale.z * flyData.Tr.lossyScale.z / copyTr.lossyScale.z);

		// The source is hidden only after one update has passed with the clone in place.
		yield return WaitFor.Update();

		if (flyData.KeepTrVisibleStatus == false) {
			flyData.Tr.SetActive(false);
		}

		Vector3 from = flyData.Tr.position;

		Vector3 from_scale = copyTr.localScale;
		// Phase one grows the clone over 0.4 s toward ScaleFactors[0]; SetAsLastSibling each frame
		// keeps it drawn above its siblings on the canvas.
		float scale_factor = ((flyData.ScaleFactors != null && 1 <= flyData.ScaleFactors.Length) ? flyData.ScaleFactors[0] : 1.1f);
		TimeTracker tracker = TimeTracker.Create(0.4f, ClockType.UnityFrameTime);
		while (tracker.IsIntervalOver == false) {
			yield return WaitFor.Update();
			float t = Easing.CubicOut(tracker.IntervalRate01);
			copyTr.localScale = Vector3.LerpUnclamped(from_scale, from_scale * scale_factor, t);
			copyTr.SetAsLastSibling();
		}
		if (flyData.FuncOnBegin != null) {
			flyData.FuncOnBegin();
		}

		from_scale = copyTr.localScale;
		// Phase two moves the clone over 0.5 s; the destination position is read every frame, so a
		// moving target is followed.
		scale_factor = ((flyData.ScaleFactors != null && 2 <= flyData.ScaleFactors.Length) ? flyData.ScaleFactors[1] : 1.2f);
		TimeTracker tracker2 = TimeTracker.Create(0.5f, ClockType.UnityFrameTime);
		while (tracker2.IsIntervalOver == false) {
			yield return WaitFor.Update();
			float t = Easing.SineOut(tracker2.IntervalRate01);
			Vector3 posApply = Vector3.LerpUnclamped(from, destinationTr.position, t);
			// PingPong with length 0.5 rises from 0 to 0.5 and back as the eased rate runs from 0
			// to 1, so the offset peaks at 0.125 on x and 0.25 on y mid-flight and returns to 0 on
			// arrival.
			float applyHeightRate = Mathf.PingPong(Easing.CubicOutIn(tracker2.IntervalRate01), 0.5f) * 0.25f;
			posApply.x += applyHeightRate;
			posApply.y += (applyHeightRate * 2f);
			copyTr.position = posApply;

			// Scale here follows the arc offset rather than elapsed time, so it grows and eases
			// back with the arc.
			float t2 = Easing.CircOut(applyHeightRate);
			copyTr.localScale = Vector3.LerpUnclamped(from_scale, from_scale * scale_factor, t2);
			copyTr.SetAsLastSibling();
		}
		// Arrival feedback plays once, after the move ends and before the shrink.
		SoundModule.PlaySound(sound);
		HapticModule.TriggerHaptic(HapticType.UI);

		from_scale = copyTr.localScale;
		// Phase three shrinks the clone over 0.2 s; the default factor 0 scales it down to
		// nothing.
		scale_factor = ((flyData.ScaleFactors != null && 3 <= flyData.ScaleFactors.Length) ? flyData.ScaleFactors[2] : 0.0f);
		TimeTracker tracker3 = TimeTracker.Create(0.2f, ClockType.UnityFrameTime);
		while (tracker3.IsIntervalOver == false) {
			yield return WaitFor.Update();
			float val = tracker3.IntervalRate01;
			float t = Easing.CubicOut(val);
			copyTr.localScale = Vector3.LerpUnclamped(from_scale, from_scale * scale_factor, t);
			copyTr.SetAsLastSibling();
		}

		copyTr.gameObject.Destroy();

		// The source comes back only if it was hidden and the caller did not ask to keep it
		// hidden.
		if (flyData.KeepTrVisibleStatus == false && flyData.SkipRestoreTrVisibleStatus == false) {
			flyData.Tr.SetActive(true);
		}

		if (flyData.FuncOnEnd != null) {
			flyData.FuncOnEnd();
		}
	}

	/// <summary>
	/// Returns the length of the first clip whose name matches exactly, or 0 when no clip has that
	/// name.
	/// </summary>
	public static float GetAnimationClipLength(Animator animator, string clipName) {
		List<AnimationClip> animClipList = animator.runtimeAnimatorController.animationClips.ToList();
		AnimationClip findClip = animClipList.Find(x => x.name == clipName);

		return findClip != null ? findClip.length : 0f;
	}
	#endregion
}

} // namespace MT
