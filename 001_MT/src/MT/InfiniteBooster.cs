/*
 * Keeps an end time for each of three timed unlimited boosters in BasicStorage, and reports
 * whether each one is active and how much time it has left. TranslateInfiniteItem maps the three
 * regular booster types to their unlimited counterparts. The add, check and remaining-time methods
 * accept only those counterparts and log a warning for anything else. All time comparisons use the
 * clock from TimeModule. Until TimeModule.Initialized has been handled, those methods do nothing
 * or return false or zero. AddInfiniteTime saves storage first and then dispatches
 * InfiniteBoosterAdded with slot number 0, 1 or 2.
 */
using System;
using System.Collections;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;

namespace MT {
  /// <summary>
  /// 30분간 부스터 성능을 무제한으로 사용하는 시스템
  /// ZEUS-121337
  /// </summary>
  public class InfiniteBooster : Module {
    /// <summary>
    /// Dispatched after time is added. BoosterIndex is 0 for rocket-and-butterfly, 1 for bomb and 2
    /// for cube, matching the cases in AddInfiniteTime.
    /// </summary>
    public class InfiniteBoosterAdded : MessageBase {
      public int BoosterIndex;
    }

    /// <summary>
    /// Static, so every instance and all the static methods share it. It becomes true when Handler
    /// receives TimeModule.Initialized, and the public time methods check it before they read
    /// stored end times or the clock.
    /// </summary>
    static bool isInitialzed = false;

    #region DevCommands

    [DevCommand("MT Resource", "무제한 부스터 30분 추가")]
    IEnumerator Dev_AddInfiniteBooster() {
      var dialog = InputDialog.Show("Add Infinite Booster(1~3)", "부스터 타입 입력(1~3)", "확인", "취소", options: DialogOptions.AutoClose);
      yield return dialog.WaitForClose();
      if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty()) yield break;

      // The dialog takes 1 to 3 but BoosterIndexToType takes 0 to 2, so an input of 2 becomes slot
      // 1; any other number ends the command.
      var index = dialog.Input.ToInt();
      if (index != 1
          && index != 2
          && index != 3) yield break;

      var type = SyncResources.BoosterIndexToType(index - 1);
      var infiniteType = TranslateInfiniteItem(type);
      // Adds 30 minutes and extends an active period rather than replacing it; if the time module
      // is not initialized yet, nothing happens.
      AddInfiniteTime(infiniteType, TimeSpan.FromMinutes(30));
    }

    [DevCommand("MT Resource", "무제한 부스터 제거")]
    IEnumerator Dev_RemoveInfiniteBooster() {
      var dialog = InputDialog.Show("Remove Infinite Booster(1~3)", "부스터 타입 입력(1~3)", "확인", "취소", options: DialogOptions.AutoClose);
      yield return dialog.WaitForClose();
      if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty()) yield break;

      var index = dialog.Input.ToInt();
      if (index != 1
          && index != 2
          && index != 3) yield break;

      var type = SyncResources.BoosterIndexToType(index - 1);
      var infiniteType = TranslateInfiniteItem(type);
      Dev_RemoveInfiniteTime(infiniteType);
    }
    #endregion

    [Handler]
    void Handler(TimeModule.Initialized msg) {
      isInitialzed = true;
    }

    // 원본 → 무제한 타입으로 변경시킨다
    public static ServerItemType TranslateInfiniteItem(int index) {
      // Turns a 0-based booster slot into its regular item type, then into the unlimited type.
      var type = SyncResources.BoosterIndexToType(index);
      return TranslateInfiniteItem(type);
    }
    /// <summary>
    /// Maps each regular booster to its unlimited counterpart. Any other type, including one that
    /// is already unlimited, is logged and returned unchanged.
    /// </summary>
    public static ServerItemType TranslateInfiniteItem(ServerItemType type) {
      switch (type) {
        case ServerItemType.BoosterRocketAndButterfly: return ServerItemType.InfiniteBoosterRocketAndButterfly;
        case ServerItemType.BoosterBomb: return ServerItemType.InfiniteBoosterBomb;
        case ServerItemType.BoosterCube: return ServerItemType.InfiniteBoosterCube;
        default:
          Debug.LogWarning("InfiniteBooster.TranslateInfiniteItem, 유효하지 않은 타입입니다. type=" + type);
          return type;
      }
    }

    // 무제한 부스터 시간 추가함
    // 이미 활성화 중인 부스터가 있으면 그 이후에 추가 됨
    public static void AddInfiniteTime(ServerItemType type, TimeSpan duration) {
      if (!isInitialzed) return;

      int index;
      switch (type) {
        case ServerItemType.InfiniteBoosterRocketAndButterfly:
          // The new end is counted from the current end while the booster is still active, and
          // from now otherwise. For example, at 10:00 with an end of 10:20, adding 30 minutes
          // gives 10:50; with an end of 9:40 it gives 10:30.
          BasicStorage.InfiniteBoosterRocketAndButterflyEndTime = (IsInfiniteTime(type) ? BasicStorage.InfiniteBoosterRocketAndButterflyEndTime : UtcNow()) + duration;
          index = 0;
          break;
        case ServerItemType.InfiniteBoosterBomb:
          BasicStorage.InfiniteBoosterBombEndTime = (IsInfiniteTime(type) ? BasicStorage.InfiniteBoosterBombEndTime : UtcNow()) + duration;
          index = 1;
          break;
        case ServerItemType.InfiniteBoosterCube:
          BasicStorage.InfiniteBoosterCubeEndTime = (IsInfiniteTime(type) ? BasicStorage.InfiniteBoosterCubeEndTime : UtcNow()) + duration;
          index = 2;
          break;
        default:
          Debug.LogWarning("InfiniteBooster.AddInfiniteBoosterTime, 유효하지 않은 타입입니다. type=" + type);
          return;
      }

      // Storage is saved before the message goes out, so handlers see the new end time already
      // stored.
      StorageModule.SaveNow<BasicStorage>();
      new InfiniteBoosterAdded { BoosterIndex = index }.Dispatch();
    }

    // 무제한 부스터 사용 중이면 true
    public static bool IsInfiniteTime(ServerItemType type) {
      if (!isInitialzed) return false;

      DateTime endTime;
      switch (type) {
        case ServerItemType.InfiniteBoosterRocketAndButterfly:
          endTime = BasicStorage.InfiniteBoosterRocketAndButterflyEndTime;
          break;
        case ServerItemType.InfiniteBoosterBomb:
          endTime = BasicStorage.InfiniteBoosterBombEndTime;
          break;
        case ServerItemType.InfiniteBoosterCube:
          endTime = BasicStorage.InfiniteBoosterCubeEndTime;
          break;
        default:
          Debug.LogWarning("InfiniteBooster.IsInfiniteBoosterTime, 유효하지 않은 타입입니다. type=" + type);
          return false;
      }
      // The comparison is inclusive, so the booster still counts as active at the exact end
      // instant.
      return UtcNow() <= endTime;
    }
    // 무제한 부스터 남은 시간
    public static int GetInfiniteRemainTime(ServerItemType type, long customEndTimeTick = 0L) {
      if (!isInitialzed) return 0;

      DateTime endTime;
      switch (type) {
        case ServerItemType.InfiniteBoosterRocketAndButterfly:
          // A nonzero customEndTimeTick, read as DateTime ticks, replaces the stored end time; 0
          // means use the stored value.
          endTime = customEndTimeTick == 0L ? BasicStorage.InfiniteBoosterRocketAndButterflyEndTime : new DateTime(customEndTimeTick);
          break;
        case ServerItemType.InfiniteBoosterBomb:
          endTime = customEndTimeTick == 0L ? BasicStorage.InfiniteBoosterBombEndTime : new DateTime(customEndTimeTick);
          break;
        case ServerItemType.InfiniteBoosterCube:
          endTime = customEndTimeTick == 0L ? BasicStorage.InfiniteBoosterCubeEndTime : new DateTime(customEndTimeTick);
          break;
        default:
          Debug.LogWarning("InfiniteBooster.GetInfiniteRemaintTime, 유효하지 않은 타입입니다. type=" + type);
          return 0;
      }

      // The int cast truncates toward zero and Math.Max floors the result at 0. For example, 90.7
      // seconds left gives 90, and an end 5 seconds in the past gives 0.
      var remainSec = (int)(endTime - UtcNow()).TotalSeconds;
      return Math.Max(remainSec, 0);
    }
    public static string GetInfiniteRemainTimeString(ServerItemType type, long customEndTimeTick = 0L) {
      // Whole seconds left, formatted by I18N for the status display; an unknown type or the
      // uninitialized state gives a zero span.
      var remainTime = TimeSpan.FromSeconds(GetInfiniteRemainTime(type, customEndTimeTick));
      return I18N.GetLocalizedTimeSpanForStatus(remainTime);
    }

    static DateTime UtcNow() {
      // All stored end times here are compared against TimeModule.UniversalTime.
      var timeModule = GameSystem.FindModule<TimeModule>();
      return timeModule.UniversalTime;
    }

    #region DevMethods
    // 남은 시간을 제거해서, UseInfiniteBooster를 통과하지 못하게 함
    static void Dev_RemoveInfiniteTime(ServerItemType type) {
      switch (type) {
        case ServerItemType.InfiniteBoosterRocketAndButterfly:
          // DateTime.MinValue is always in the past, so IsInfiniteTime returns false and the next
          // AddInfiniteTime counts from now.
          BasicStorage.InfiniteBoosterRocketAndButterflyEndTime = DateTime.MinValue;
          break;
        case ServerItemType.InfiniteBoosterBomb:
          BasicStorage.InfiniteBoosterBombEndTime = DateTime.MinValue;
          break;
        case ServerItemType.InfiniteBoosterCube:
          BasicStorage.InfiniteBoosterCubeEndTime = DateTime.MinValue;
          break;
        default:
          return;
      }

      StorageModule.SaveNow<BasicStorage>();
    }
    #endregion
  }
}
