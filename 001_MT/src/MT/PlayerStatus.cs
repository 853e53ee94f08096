/*
 * Drives the six status widgets on the player status canvas: coin, star, heart, event ticket,
 * event time and battery pack. Registration, each Update and unregistration call Setup, Update and
 * Cleanup on all six in the same order, and registration and unregistration also show and hide the
 * canvas root. Messages pick the visible widgets from StatusType flags, shift the coin and
 * event-ticket widgets sideways to fit the others, raise the canvas above the dialog canvas or put
 * it back, and enable or disable every widget button together. Public methods let other code reach
 * a widget's icon or animations by its type.
 */
using System;
using System.Collections;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT {
  public class PlayerStatus : Module {
    public class SetVisibleCall : MessageBase {
      public StatusType VisibleStatus; // 보이고 싶은 상태를 세팅
      public bool IsInstant; // 연출 없이 바로 보여줄 것인지 여부
      public bool FixCoinToRightPosition; // statusBar 스택에 쌓이지 않고, 우측 항상 고정될 것인지 여부
    }

    public class SetEnableCall : MessageBase {
      public bool Enable;
    }

    public class ChangerOrderLayer : MessageBase {
      public bool IsLayerOverDialog;
    }

    /// <summary>
    /// The canvas sorting order read at registration; ChangerOrderLayer restores it when the status
    /// bar no longer needs to sit above dialogs.
    /// </summary>
    int baseOrderLayer;

    [SceneObject("UIRoot/PlayerStatusCanvas")] RectTransform playerStatus;
    [SceneObject("UIRoot/PlayerStatusCanvas")] Canvas playerStatusCanvas;
    [SceneObject("UIRoot/DialogCanvas")] Canvas dialogCanvas;
    CoinStatus coinStatus = new CoinStatus();
    StarStatus starStatus = new StarStatus();
    HeartStatus heartStatus = new HeartStatus();
    EventTicketStatus eventTicketStatus = new EventTicketStatus();
    EventTimeStatus eventTimeStatus = new EventTimeStatus();
    BatteryPackStatus batteryPackStatus = new BatteryPackStatus();
    bool isStatusButtonsEnabled = true;
    public StatusType CurVisibleStatus { get; private set; }

    #region Modules
    public override void OnRegistered() {
      coinStatus.Setup();
      starStatus.Setup();
      heartStatus.Setup();
      eventTicketStatus.Setup();
      eventTimeStatus.Setup();
      batteryPackStatus.Setup();

      // Read before any ChangerOrderLayer can raise the order, so the restore target is the
      // canvas's own starting value.
      baseOrderLayer = playerStatusCanvas.sortingOrder;

      playerStatus.SetActive(true);
    }

    public override void Update() {
      coinStatus.Update();
      starStatus.Update();
      heartStatus.Update();
      eventTicketStatus.Update();
      eventTimeStatus.Update();
      batteryPackStatus.Update();
    }

    public override void OnUnregistering() {
      playerStatus.SetActive(false);

      coinStatus.Cleanup();
      starStatus.Cleanup();
      heartStatus.Cleanup();
      eventTicketStatus.Cleanup();
      eventTimeStatus.Cleanup();
      batteryPackStatus.Cleanup();
    }
    #endregion

    #region Handlers
    [Handler]
    void Handler(ChangerOrderLayer msg) {
      // One above the dialog canvas so the status bar draws on top; for example, a dialog order of
      // 20 gives 21. The value is computed only when the message arrives, so a later change to the
      // dialog order is not followed.
      if (msg.IsLayerOverDialog)
        playerStatusCanvas.sortingOrder = dialogCanvas.sortingOrder + 1;
      else
        playerStatusCanvas.sortingOrder = baseOrderLayer;
    }

    [Handler]
    void Handler(SetVisibleCall msg) {
      // The overridden value is what gets stored, so CurVisibleStatus can differ from what the
      // sender asked for.
      CurVisibleStatus = OverrideVisibleStatus(msg.VisibleStatus);

      var isCoinVisible = CurVisibleStatus.HasFlag(StatusType.Coin);
      var isStarVisible = CurVisibleStatus.HasFlag(StatusType.Star);
      var isHeartVisible = CurVisibleStatus.HasFlag(StatusType.Heart);
      var isEventTicketVisible = CurVisibleStatus.HasFlag(StatusType.EventTicket);
      var isEventTimeVisible = CurVisibleStatus.HasFlag(StatusType.EventTime);
      var isBatteryPackVisible = CurVisibleStatus.HasFlag(StatusType.BatteryPack);

      if (isCoinVisible) {
        // The coin sits at x 290 when a heart or battery pack is also shown or the sender fixed it
        // to the right, and at 50 otherwise.
        coinStatus.SetPositionX(isHeartVisible || isBatteryPackVisible || msg.FixCoinToRightPosition ? 290 : 50);
      }
      else if (msg.FixCoinToRightPosition) {
        // Even a hidden coin is moved to 290 when it is fixed to the right, so it keeps that
        // position until it is moved again.
        coinStatus.SetPositionX(290);
      }

      if (isEventTicketVisible) {
        // Handler(SetVisibleCall msg) 직후에 사용하면 Layout Rebuilding이 늦게 꼬여서 수동으로 세밀하게 조정해 줌
        var pos = 50;
        // The ticket's x depends on which of two groups are shown, heart-or-battery-pack and coin:
        // both gives 540, one gives 300, and neither keeps 50. For example, coin alone gives 300.
        // The star and event time widgets are never repositioned here.
        if ((isHeartVisible || isBatteryPackVisible) && isCoinVisible) {
          pos = 540;
        } else if (isHeartVisible || isBatteryPackVisible || isCoinVisible) {
          pos = 300;
        }

        eventTicketStatus.SetPositionX(pos);
      }

      // Every widget gets an explicit show or hide, so any widget whose flag is absent is hidden.
      coinStatus.SetVisible(isCoinVisible, msg.IsInstant);
      starStatus.SetVisible(isStarVisible, msg.IsInstant);
      heartStatus.SetVisible(isHeartVisible, msg.IsInstant);
      eventTicketStatus.SetVisible(isEventTicketVisible, msg.IsInstant);
      eventTimeStatus.SetVisible(isEventTimeVisible, msg.IsInstant);
      batteryPackStatus.SetVisible(isBatteryPackVisible, msg.IsInstant);

    }

    [Handler]
    void Handler(SetEnableCall msg) {
      SetEnableStatusButtons(msg.Enable);
    }
    #endregion

    #region DevCommands
    /// <summary>
    /// These dev requests wait for the server's reply. DevAddItemReq adds to the current amount,
    /// while DevSetItemReq sets it, here to zero. A failure is only logged.
    /// </summary>
    [DevCommand("MT Resource", "코인 3000개 획득")]
    IEnumerator Dev_GainCoin() {
      var req = new ServerDevModule.DevAddItemReq();
      req.Item = ServerItem.NewCoin(3000);

      yield return WaitFor.Reply(req);
      if (!req.Success)
        Debug.LogError("코인을 추가하는데 실패하였습니다.");
    }

    [DevCommand("MT Resource", "코인을 0개로")]
    IEnumerator Dev_ResetCoin() {
      var req = new ServerDevModule.DevSetItemReq();
      req.Item = ServerItem.NewCoin(0);

      yield return WaitFor.Reply(req);
      if (!req.Success)
        Debug.LogError("코인을 초기화하는데 실패하였습니다.");
    }

    [DevCommand("MT Resource", "별 10개 획득")]
    IEnumerator Dev_GainStar() {
      var req = new ServerDevModule.DevAddItemReq();
      req.Item = ServerItem.NewStar(10);

      yield return WaitFor.Reply(req);
      if (!req.Success)
        Debug.LogError("별을 추가하는데 실패하였습니다.");
    }
    [DevCommand("MT Resource", "별 0개로")]
    IEnumerator Dev_ResetStar() {
      var req = new ServerDevModule.DevSetItemReq();
      req.Item = ServerItem.NewStar(0);

      yield return WaitFor.Reply(req);
      if (!req.Success)
        Debug.LogError("별을 초기화하는데 실패하였습니다.");
    }

    [DevCommand("MT Resource", "이벤트 티켓 30개 획득")]
    IEnumerator Dev_GainEventTicket() {
      var req = new ServerDevModule.DevAddItemReq();
      req.Item = ServerItem.NewStackable(ServerItemType.EventTicket, 30);

      yield return WaitFor.Reply(req);
      if (!req.Success)
        Debug.LogError("이벤트 티켓을 추가하는데 실패하였습니다.");
    }

    [DevCommand("MT Resource", "이벤트 티켓 0개로")]
    IEnumerator Dev_ResetEventTicket() {
      var req = new ServerDevModule.DevSetItemReq();
      req.Item = ServerItem.NewStackable(ServerItemType.EventTicket, 0);

      yield return WaitFor.Reply(req);
      if (!req.Success)
        Debug.LogError("이벤트 티켓을 초기화하는데 실패하였습니다.");
    }

    [DevCommand("MT Resource", "하트 가득 충전")]
    void Dev_ChargeHeart() {
      // Heart and battery pack are charged through their own static classes with identical
      // arguments.
      Heart.Charge(5, 0, false, false);
    }

    [DevCommand("MT Resource", "하트 제거")]
    void Dev_ResetHeart() {
      Heart.Remove_Dev();
    }

    [DevCommand("MT Resource", "무제한 하트 2시간 추가")]
    void Dev_SetInfiniteHeart() {
      Heart.AddInifiniteTime(new TimeSpan(2, 0, 0));
    }

    [DevCommand("MT Resource", "무제한 하트 제거")]
    void Dev_UnsetInfiniteHeart() {
      Heart.RemoveInfiniteTime_Dev();
    }

    [DevCommand("MT Resource", "배터리팩 가득 충전")]
    void Dev_ChargeBatteryPack() {
      BatteryPack.Charge(5, 0, false, false);
    }

    [DevCommand("MT Resource", "배터리팩 제거")]
    void Dev_ResetBatteryPack() {
      BatteryPack.Remove_Dev();
    }
    #endregion

    #region StaticMethods
    public RectTransform GetIconTransform(StatusType statusType) {
      // GetStatus returns null for unmatched types, so this returns null and Pop and Push below do
      // nothing.
      var status = GetStatus(statusType);
      return status != null ? status.GetIconTransform() : null;
    }

    public void PopAnimation(StatusType statusType) {
      var status = GetStatus(statusType);
      if (status != null) status.Pop();
    }

    public void PushAnimation(StatusType statusType) {
      var status = GetStatus(statusType);
      if (status != null) status.Push();
    }

    public void SetStarTrackMode(bool isTrackMode, int customValue = 0) {
      starStatus.SetTrackMode(isTrackMode, customValue);
    }

    /// <summary>
    /// Reflects the last SetEnableCall, and is true before any call.
    /// </summary>
    public bool IsStatusButtonsEnabled() {
      return isStatusButtonsEnabled;
    }
    #endregion

    #region Methods
    StatusType OverrideVisibleStatus(StatusType visibleStatus) {
      var townModule = GameSystem.FindModule<TownModule>();
      var tutorialKind = TownTutorial.GetCurrentKind();
      // The first cutscene hides everything whatever was requested, and this check comes before
      // the Default substitution below.
      if (tutorialKind == TownTutorial.Kind.FirstCutscene) {
        return StatusType.None;
      }

      // Only Default is substituted: in one specific town region, or on a nonstop stage, it
      // becomes NonstopEventDefault. TownModule and StageData may both be absent, and each is
      // null-checked.
      if (visibleStatus == StatusType.Default) {
        if (townModule != null && townModule.GetCurrentRegionId() == "JustinStudio") {
          return StatusType.NonstopEventDefault;
        }
        var stageData = EntitySystem.Get<StageData>();
        if (stageData != null) {
          if (stageData.PlayInfo.IsNonstopStage()) {
            return StatusType.NonstopEventDefault;
          }
        }
      }
      return visibleStatus;
    }

    StatusEntity GetStatus(StatusType statusType) {
      // Types are matched by equality, so a value combining several flags matches none of these
      // and yields null.
      if (statusType == StatusType.Heart) return heartStatus;
      if (statusType == StatusType.Star) return starStatus;
      if (statusType == StatusType.Coin) return coinStatus;
      if (statusType == StatusType.EventTicket) return eventTicketStatus;
      if (statusType == StatusType.EventTime) return eventTimeStatus;
      if (statusType == StatusType.BatteryPack) return batteryPackStatus;
      return null;
    }

    void SetEnableStatusButtons(bool value) {
      // The field changes together with every widget's Button component, so IsStatusButtonsEnabled
      // stays in step with the buttons.
      isStatusButtonsEnabled = value;
      coinStatus.Button.enabled = value;
      starStatus.Button.enabled = value;
      heartStatus.Button.enabled = value;
      eventTicketStatus.Button.enabled = value;
      eventTimeStatus.Button.enabled = value;
      batteryPackStatus.Button.enabled = value;
    }
    #endregion
  }
}
