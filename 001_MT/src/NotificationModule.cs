/*
 * Queues text messages and shows them one at a time in a box that animates between a hidden and a
 * shown position. The static ShowMessage and CancelAll go through the registered instance and do
 * nothing when none is registered. ShowMessageChore pops each message, slides the box in, and
 * holds it until its interval passes or isCanceled is set. It then slides the box out and hides
 * the canvas once the queue is empty.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT;
using UnityEngine;
using UnityEngine.UI;

// ------------------------------
// 하단에 떴다가 사라지는 간단한 알람 표시
//
// Request) NotificationModule.ShowMessage("알림 표시!!!");
// ------------------------------
public class NotificationModule : Melvezo.Module
{
    private struct NotificationInfo
    {
        public string Message;
        public float Interval;
    }

	[Melvezo.SceneObject("UIRoot/NotificationCanvas")]
	RectTransform canvasTr;
	[Melvezo.SceneObject("UIRoot/NotificationCanvas/NotificationBox")]
	RectTransform notificationBox;
    [Melvezo.SceneObject("UIRoot/NotificationCanvas/RaycastTarget")]
    GameObject raycastTarget;
	[Melvezo.SceneObject("UIRoot/NotificationCanvas/MessageText")]
	Text messageText;

    private static NotificationModule instance;
    public bool DialogResult { get; protected set; }
    
	[Melvezo.Managed]
	Chore showMessageChore;
    readonly List<NotificationInfo> queue = new List<NotificationInfo>();

    /// <summary>
    /// Set by a click on the raycast target or by CancelAll to end the current hold early; cleared
    /// when each message starts.
    /// </summary>
    bool isCanceled = true;

    Vector2 notificationBoxPosition;
    Vector2 notificationBoxHidePosition;

    public override void OnRegistered()
    {
        canvasTr.SetActive(false);

        showMessageChore = Chore.Create(ShowMessageChore);
        notificationBoxPosition = notificationBox.anchoredPosition;
        // The hidden position keeps x at 0; for example, a shown y of 50 with a box height of 120
        // gives a hidden y of 70.
        notificationBoxHidePosition = new Vector2(0, -notificationBoxPosition.y + notificationBox.rect.size.y);
        instance = this;
    }

    public override void OnUnregistering()
    {
        notificationBox.anchoredPosition = notificationBoxPosition;
        canvasTr.SetActive(false);

        // Clears the static reference only if another module has not replaced it.
        if (instance == this)
            instance = null;
    }

    [Melvezo.Handler]
    void Handler(ScreenshotModule.CaptureStart msg)
    {
        notificationBox.SetActive(false);
    }

    [Melvezo.Handler]
    void Handler(ScreenshotModule.CaptureEnd msg)
    {
        notificationBox.SetActive(true);
    }

    [Melvezo.Handler("NotificationCanvas/RaycastTarget")]
	void Handler(InputAssistant.PointerClicked msg)
	{
        isCanceled = true;
    }
    
	private IEnumerator ShowMessageChore()
    {
        canvasTr.SetActive(true);
        
        while (queue.Count > 0)
        {
            var info = queue[0];
            queue.RemoveAt(0);
            messageText.SetText(info.Message);

            isCanceled = false;
            // Clicks during the slide-in reach nothing, so cancelling only works once the box is
            // in place.
            raycastTarget.SetActive(false);

            var tracker = TimeTracker.Create(0.2f, ClockType.UnityFrameTime);

			while (!tracker.IsIntervalOver)
			{
				var t = Easing.BackOut(tracker.IntervalRate01);
				notificationBox.anchoredPosition = Vector2.LerpUnclamped(notificationBoxHidePosition, notificationBoxPosition, t);
				yield return WaitFor.Update();
			}
			notificationBox.anchoredPosition = notificationBoxPosition;

            raycastTarget.SetActive(true);

			var waitStartTime = Time.time;
			// The hold is halved while more messages wait, e.g. 4 s becomes 2 s.
			while (!isCanceled && Time.time - waitStartTime < info.Interval / (queue.Count > 0 ? 2f : 1f))
			{
				yield return WaitFor.Update();
			}

            // Cancelling skips only the hold; the slide-out still plays.
            tracker = TimeTracker.Create(0.2f, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
			{
                var t = Easing.BackIn(tracker.IntervalRate01);
				notificationBox.anchoredPosition = Vector2.LerpUnclamped(notificationBoxPosition, notificationBoxHidePosition, t);
				yield return WaitFor.Update();
			}
			notificationBox.anchoredPosition = notificationBoxHidePosition;
        }

        canvasTr.SetActive(false);
	}

    /// <summary>
    /// 메시지 표시  
    /// </summary>
    /// <param name="message">표시할 메시지</param>
    /// <param name="interval">표시되는 주기</param>
	public static void ShowMessage(string message, float interval = 4.0f, bool clearQueue = false)
    {
        if (instance == null)
            return;
        instance.ShowMessageInternal(message, interval, clearQueue);
    }

    public static void CancelAll()
    {
        if (instance == null)
            return;
        instance.CancelAllInternal();
    }

    private void ShowMessageInternal(string message, float interval, bool clearQueue)
    {
        // Clearing also sets isCanceled, so a message already on screen ends its hold and the new
        // one follows right after.
        if (clearQueue)
            CancelAllInternal();

        queue.Add(new NotificationInfo
        {
            Message = message,
            Interval = interval
        });

        if (!showMessageChore.IsExecuting)
        {
            // Reset makes a finished chore start again from the top.
            showMessageChore.Reset();
            showMessageChore.Execute();
        }
    }

    private void CancelAllInternal()
    {
        queue.Clear();
        isCanceled = true;
    }
}
