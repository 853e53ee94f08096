/*
 * Forwards analytics events and purchases to the MeldeDor SDK through the message system. The
 * static TrackingEvent and TrackingPurchase methods wrap their arguments in a message and dispatch
 * it, and this module's handlers make the SDK calls, so nothing is sent unless the module is
 * registered to handle them. The SDK user id is set from ToyModule's Npsn when the module
 * registers and again after each successful login. Once-a-day events are filtered using a
 * per-event date stored in PlayerPrefs.
 */
using Melvezo;
using UnityEngine;

namespace MT {
  public class MeldeDorModule : Module {
    const string PREFS_KEY_PREFIX = "MT.MeldeDorModule:Event:";

    [Injection] ToyModule toyModule;

    #region Modules & Handlers
    public override void OnRegistered() {
      SetUserId();
    }

    public class TrackingEventCall : MessageBase {
      public string EventName;
      public bool IsOnceADay;
    }
    [Handler] void Handler(ToyModule.LoginFinished msg) {
      if (msg.Success && toyModule.IsLogined) SetUserId();
    }
    [Handler]
    void Handler(TrackingEventCall msg) {
      if (msg.IsOnceADay && IsTrackedAlreadyToday(msg.EventName)) {
        Debug.Log("MeldeDorModule: Tracking Skipped (IsOnceADay) - " + msg.EventName);
        return;
      }

      com.nexon.mpub.MeldeDor.instance.trackingEvent(msg.EventName);
      // The date is recorded for every tracked event, not only once-a-day ones. So a flagged call
      // is also skipped if an unflagged call with the same name was tracked earlier that day.
      UpdateLastEventTrackDate(msg.EventName);
    }

    public class TrackingPurchaseCall : MessageBase {
      public string ItemId;
      public double ItemPrice;
      public string Currency;
    }
    [Handler]
    void Handler(TrackingPurchaseCall msg) {
      Debug.Log("MeldeDorModule: Tracking - PURCHASE");
      com.nexon.mpub.MeldeDor.instance.trackingPurchase(msg.ItemId, msg.ItemPrice, msg.Currency);
    }
    #endregion

    #region StaticMethods
    public static void TrackingEvent(string eventName, bool isOnceADay = false) {
      var msg = new TrackingEventCall {
        EventName = eventName,
        IsOnceADay = isOnceADay,
      };
      var isProcessed = msg.Dispatch(); // 핸들러가 없으면 false
      if (!isProcessed) Debug.Log("MeldeDorModule: Tracking not processed. - " + eventName);
    }

    public static void TrackingPurchase(string itemId, double itemPrice, string curency) {
      var msg = new TrackingPurchaseCall {
        ItemId = itemId,
        ItemPrice = itemPrice,
        Currency = curency,
      };
      var isProcessed = msg.Dispatch(); // 핸들러가 없으면 false
      if (!isProcessed) Debug.Log("MeldeDorModule: Tracking not processed. - PURCHASE");
    }

    void SetUserId() {
      if (toyModule.IsLogined) {
        com.nexon.mpub.MeldeDor.instance.setUserId(toyModule.Npsn);
        TrackingEvent("01_NPSN LOGIN");
      }
    }
    #endregion

    #region Log Local
    // 하루 한 번만 트래킹할 수 있는 이벤트인지 체크
    bool IsTrackedAlreadyToday(string eventName) {
      var now = GetEventTrackDateNow();
      var last = GetLastEventTrackDate(eventName);
      // With no history the last date is MinValue, so the first call is tracked; a stored date
      // later than today also counts as already tracked.
      if (now.Date <= last.Date) return true; // 오늘 이미 트래킹 함
      return false; // 트래킹 필요
    }
    // 마지막 트래킹 날짜를 리턴함
    System.DateTime GetLastEventTrackDate(string eventName) {
      var prefsKey = GetPrefsKey(eventName);
      var binaryString = PlayerPrefs.GetString(prefsKey);
      if (binaryString.IsNullOrEmpty()) return System.DateTime.MinValue; // 트래킹 이력 없음

      // The value is stored as the decimal string of DateTime.ToBinary, which FromBinary turns
      // back into the same instant and kind.
      var binary = System.Convert.ToInt64(binaryString);
      return System.DateTime.FromBinary(binary);
    }
    // 트래킹 한 날짜를 업데이트함
    void UpdateLastEventTrackDate(string eventName) {
      var prefsKey = GetPrefsKey(eventName);
      PlayerPrefs.SetString(prefsKey, System.Convert.ToString(GetEventTrackDateNow().ToBinary()));
    }
    // 이벤트 날짜 판단하는 기준, 현재 시각에 9시간을 더한 시간을 리턴
    System.DateTime GetEventTrackDateNow() {
      // Adding nine hours moves the day boundary to 15:00 UTC: 14:59 UTC counts as 23:59 of that
      // day, and 15:00 UTC counts as 00:00 of the next day.
      return System.DateTime.UtcNow + new System.TimeSpan(9, 0, 0);
    }
    string GetPrefsKey(string eventName) {
      return PREFS_KEY_PREFIX + eventName;
    }
    #endregion
  }
}
