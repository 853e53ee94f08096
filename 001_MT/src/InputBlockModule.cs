/*
 * Blocks input through one registered instance and can show a dimmed background, an animated
 * waiting indicator, a message and a button while blocked. The static Block and Allow calls do
 * nothing until OnRegistered has published the instance. Otherwise they pass to BlockInternal or
 * AllowInternal, which drive SetBackground, SetIndicator or SetIndicatorInstantly, and SetMessage.
 * Those helpers reset and start paired Chore coroutines that fade, move or scale the elements,
 * mostly over about 0.1 seconds, and reset the opposite chore of each pair first. OnRegistered
 * records the authored alpha and positions as rest values, and OnUnregistering writes them back.
 * Blocked, Allowed and ButtonClicked messages announce the state changes and button presses.
 */
using Melvezo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InputBlockModule : Module
{
    /// <summary>
    /// Both canvasTr and canvasGroup are bound to the same canvas: canvasTr switches it active and
    /// inactive, and canvasGroup only changes its alpha through Visible.
    /// </summary>
    [SceneObject("UIRoot/InputBlockCanvas")] RectTransform canvasTr = null;

    [SceneObject("UIRoot/InputBlockCanvas")] CanvasGroup canvasGroup = null;

    /// <summary>
    /// Active while blocked: BlockInternal turns it on only on the first block, and AllowInternal
    /// turns it off.
    /// </summary>
    [SceneObject("UIRoot/InputBlockCanvas/RaycastTarget")] RectTransform raycastTarget = null;
    [SceneObject("UIRoot/InputBlockCanvas/Background")] Image background = null;
    [SceneObject("UIRoot/InputBlockCanvas/WaitingIcons")] RectTransform waitingIconsTr = null;
    [SceneObject("UIRoot/InputBlockCanvas/MessageText")] Text messageText = null;
    [SceneObject("UIRoot/InputBlockCanvas/Button")] RectTransform buttonTr = null;
    [SceneObject("UIRoot/InputBlockCanvas/Button/Text")] Text buttonText = null;

    /// <summary>
    /// Set at the end of OnRegistered and cleared on unregister only if it still points at this
    /// module; the static calls return early while it is null.
    /// </summary>
    static InputBlockModule instance = null;

    /// <summary>
    /// Authored background alpha, read in OnRegistered; the fade chores treat it as full opacity
    /// and scale their eased value by it.
    /// </summary>
    float backgroundAlpha;
    /// <summary>
    /// Authored rest positions, read in OnRegistered, used when the indicator and a message are
    /// shown together; otherwise both elements sit at Vector2.zero.
    /// </summary>
    Vector2 waitingIconsPosition;
    Vector2 messageTextPosition;
    /// <summary>
    /// Destinations for the align chores, either the rest positions above or Vector2.zero.
    /// </summary>
    Vector2 waitingIconsTargetPosition;
    Vector2 messageTextTargetPosition;
    /// <summary>
    /// Whether Message is non-empty. SetMessage updates it last, so SetIndicator, which runs before
    /// SetMessage in BlockInternal, still sees the previous message here.
    /// </summary>
    bool existMessage;
    bool visible;

    /// <summary>
    /// All chores are created in OnRegistered; each show chore is paired with a hide chore, and the
    /// helpers reset one before executing the other.
    /// </summary>
    [Managed] Chore showBackgroundChore;
    [Managed] Chore hideBackgroundChore;
    [Managed] Chore updateMessageChore;
    [Managed] Chore alignWaitingIconsChore;
    [Managed] Chore alignMessageTextChore;
    [Managed] Chore waitingAnimationChore;
    [Managed] Chore hideWaitingChore;

    /// <summary>
    /// Filled from the Image children in OnRegistered; WaitingAnimationChore builds one tracker per
    /// entry by index.
    /// </summary>
    List<Image> waitingIcons = new List<Image>();

    /// <summary>
    /// Message objects reused for every dispatch and always sent with a null argument.
    /// </summary>
    Blocked blockedMsg = new Blocked();
    Allowed allowedMsg = new Allowed();
    ButtonClicked buttonClickedMsg = new ButtonClicked();


    public bool IsBlocked { get; private set; }

    public string Message { get; private set; }

    /// <summary>
    /// Changes only the canvas group alpha and leaves the canvas active; the early return skips the
    /// write when the value is unchanged.
    /// </summary>
    public bool Visible
    {
        get { return visible; }
        set
        {
            if (visible == value)
                return;

            visible = value;
            canvasGroup.alpha = visible ? 1f : 0f;
        }
    }


    //======================================================================================
    public override void OnRegistered()
    {
        // The canvas is made active and visible before the rest values are read, then the child
        // elements are hidden until a Block call shows them.
        canvasTr.SetActive(true);
        Visible = true;

        backgroundAlpha = background.color.a;
        waitingIconsPosition = waitingIconsTr.anchoredPosition;
        messageTextPosition = messageText.rectTransform.anchoredPosition;

        raycastTarget.SetActive(false);
        background.SetActive(false);
        waitingIconsTr.SetActive(false);
        messageText.SetActive(false);

        //waitingIcons 목록의 콘텐츠 구축을 코드로 인스펙터 조작없이 할 수 있도록, 자식들을 하나씩 조회해서 Image 컴포는트가 있는 놈들만 추려다가 쓴다.
        for (var iter = 0; iter < waitingIconsTr.childCount; ++iter)
        {
            var child = waitingIconsTr.GetChild(iter);
            var image = child.GetComponent<Image>();
            // Unity's bool conversion skips children without an Image, so the icon count can be
            // smaller than childCount.
            if (image)
                waitingIcons.Add(image);
        }

        showBackgroundChore = Chore.Create(ShowBackgroundChore);
        hideBackgroundChore = Chore.Create(HideBackgroundChore);
        updateMessageChore = Chore.Create(UpdateMessageChore);
        alignWaitingIconsChore = Chore.Create(AlignWaitingIconsChore);
        alignMessageTextChore = Chore.Create(AlignMessageTextChore);
        waitingAnimationChore = Chore.Create(WaitingAnimationChore);
        hideWaitingChore = Chore.Create(HideWaitingChore);

        // Assigned last, so a static call cannot reach a module whose chores and icon list are not
        // yet built.
        instance = this;
    }

    //======================================================================================
    public override void OnUnregistering()
    {
        // Restores the recorded values so that a later OnRegistered reads authored values again,
        // not ones left mid-animation.
        background.color = background.color.OverrideAlpha(backgroundAlpha);
        waitingIconsTr.anchoredPosition = waitingIconsPosition;
        messageText.rectTransform.anchoredPosition = messageTextPosition;
        canvasTr.SetActive(false);

        Message = null;
        existMessage = false;

        if (instance == this)
            instance = null;

        // OnRegistered appends to this list without clearing it, so clearing here prevents
        // duplicate icons after a re-registration.
        waitingIcons.Clear();
    }

    [Handler("InputBlockCanvas/Button")]
    void Handler(InputAssistant.Clicked msg)
    {
        // The button click is passed on as a ButtonClicked message.
        buttonClickedMsg.Dispatch(null);
    }

    //======================================================================================
    public static void Block(string message = null, Style style = Style.None, bool applyInstantly = false)
    {
        Debug.Log("Block");
        // With no registered module the call is only logged. This overload passes no button, so
        // BlockInternal hides the button.
        if (instance == null)
            return;

        instance.BlockInternal(message, null, style, applyInstantly);
    }

    //======================================================================================
    public static void Block(string message, string button, Style style = Style.None, bool applyInstantly = false)
    {
        Debug.Log("Block");
        // A null or empty button label hides the button; otherwise the button is shown with that
        // text.
        if (instance == null)
            return;

        instance.BlockInternal(message, button, style, applyInstantly);
    }

    //======================================================================================
    public static void Allow(bool applyInstantly = false)
    {
        Debug.Log("Allow");
        // Ignored after logging when no module is registered.
        if (instance == null)
            return;

        instance.AllowInternal(applyInstantly);
    }


    #region Supporting Logic, Methods And Chores

    //======================================================================================
    IEnumerator ShowBackgroundChore()
    {
        // Resumes from the current alpha if a fade-out was interrupted. With backgroundAlpha 0.6
        // and an inactive background, from is 0 and length is 1, so the fade takes 0.1 s and t
        // runs from 0 to 1 before CubicOut easing.
        var from = background.IsActive() ? background.color.a : 0f;
        var length = 1f - Mathf.Clamp01(from / backgroundAlpha);
        var tracker = TimeTracker.Create(0.1f * length, ClockType.UnityFrameTime);
        background.SetActive(true);
        while (tracker.IsIntervalOver == false)
        {
            var t = from + (tracker.IntervalRate01 * length);
            t = Easing.CubicOut(t);

            background.color = background.color.OverrideAlpha(t * backgroundAlpha);
            yield return WaitFor.Update();
        }
        // Ends exactly on the authored alpha, wherever the eased curve stopped.
        background.color = background.color.OverrideAlpha(backgroundAlpha);
    }

    //======================================================================================
    IEnumerator HideBackgroundChore()
    {
        var from = background.IsActive() ? background.color.a : 0f;
        // The duration scales with how visible the background is. At full alpha length is 1 and
        // the fade takes 0.1 s, with t running from 1 down to 0.
        var length = Mathf.Clamp01(from / backgroundAlpha);
        var tracker = TimeTracker.Create(0.1f * length, ClockType.UnityFrameTime);
        while (tracker.IsIntervalOver == false)
        {
            var t = tracker.InverseIntervalRate01 * length;
            t = Easing.CubicIn(t);

            background.color = background.color.OverrideAlpha(t * backgroundAlpha);
            yield return WaitFor.Update();
        }
        background.color = background.color.OverrideAlpha(0f);
        // Deactivated only after reaching zero alpha; SetBackground uses IsActive to decide
        // whether a hide is needed.
        background.SetActive(false);
    }

    //======================================================================================
    IEnumerator UpdateMessageChore()
    {
        // Fades the old text out first; the loop stops early once existMessage turns false.
        if (existMessage)
        {
            var from = messageText.IsActive() ? messageText.color.a : 0f;
            // Text alpha is used directly as 0..1, unlike the background, so a fully opaque text
            // fades out in 0.1 s.
            var length = from;
            var tracker = TimeTracker.Create(0.1f * length, ClockType.UnityFrameTime);
            while (existMessage && tracker.IsIntervalOver == false)
            {
                var t = tracker.InverseIntervalRate01 * length;
                t = Easing.CubicIn(t);

                messageText.color = messageText.color.OverrideAlpha(t);
                yield return WaitFor.Update();
            }
        }

        // Message is read only after the fade-out, so the newest text is shown even if it changed
        // during that fade.
        if (Message.IsNullOrEmpty())
        {
            messageText.SetActive(false);
        }
        else
        {
            messageText.SetActive(true);
            messageText.SetText(Message);
            // The text is activated before this check, so from is its current alpha, and the
            // fade-in covers only the remaining 1 - from.
            var from = messageText.IsActive() ? messageText.color.a : 0f;
            var length = 1f - from;
            var tracker = TimeTracker.Create(0.1f * length, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                var t = from + (tracker.IntervalRate01 * length);
                t = Easing.CubicOut(t);

                messageText.color = messageText.color.OverrideAlpha(t);
                yield return WaitFor.Update();
            }
        }
    }

    //======================================================================================
    IEnumerator AlignWaitingIconsChore()
    {
        // Starts from the current position, so a restart caused by a reset continues from wherever
        // the previous move stopped.
        var from = waitingIconsTr.anchoredPosition;
        var tracker = TimeTracker.Create(0.1f, ClockType.UnityFrameTime);
        while (tracker.IsIntervalOver == false)
        {
            var t = tracker.IntervalRate01;

            waitingIconsTr.anchoredPosition = Vector2.LerpUnclamped(from, waitingIconsTargetPosition, t);
            yield return WaitFor.Update();
        }

        // Snaps to the exact target after the linear 0.1 s move.
        waitingIconsTr.anchoredPosition = waitingIconsTargetPosition;
    }

    //======================================================================================
    IEnumerator AlignMessageTextChore()
    {
        // Same scheme as AlignWaitingIconsChore, applied to the message text.
        var from = messageText.rectTransform.anchoredPosition;
        var tracker = TimeTracker.Create(0.1f, ClockType.UnityFrameTime);
        while (tracker.IsIntervalOver == false)
        {
            var t = tracker.IntervalRate01;

            messageText.rectTransform.anchoredPosition = Vector2.LerpUnclamped(from, messageTextTargetPosition, t);
            yield return WaitFor.Update();
        }

        messageText.rectTransform.anchoredPosition = messageTextTargetPosition;
    }

    //======================================================================================
    IEnumerator WaitingAnimationChore()
    {
        // Runs until the container is deactivated, either by HideWaitingChore or by
        // SetIndicatorInstantly(false), or until the chore is reset.
        waitingIconsTr.SetActive(true);

        var isShowing = true;
        var trackers = new TimeTracker[waitingIcons.Count];
        for (var iter = 0; iter < trackers.Length; ++iter)
        {
            // The first argument grows by 0.06 per icon, which staggers the icons; every icon
            // shares the 0.5 value.
            trackers[iter] = TimeTracker.Create(0.06f * iter,
                                                0.5f,
                                                ClockType.UnityFrameTime);
        }

        while (waitingIconsTr.GetActiveSelf())
        {
            yield return WaitFor.Update();

            for (var iter = 0; iter < trackers.Length; ++iter)
            {
                // BackOut overshoots past 1, so icons briefly grow beyond full size while showing,
                // and w dips below 0 while hiding.
                var p = Easing.BackOut(trackers[iter].IntervalRate01);
                var w = isShowing ? p : 1f - p;

                var icon = waitingIcons[iter];
                icon.transform.SetLocalScaleXY(Vector2.one * w);
                icon.color = icon.color.OverrideAlpha(w);
            }

            // The last icon carries the longest stagger, so when it finishes all icons have
            // finished; all trackers then restart and the phase switches between growing and
            // shrinking.
            if (trackers[trackers.Length - 1].IsIntervalOver)
            {
                for (var iter = 0; iter < trackers.Length; ++iter)
                    trackers[iter].Reset();

                isShowing = !isShowing;
            }
        }
    }

    //======================================================================================
    IEnumerator HideWaitingChore()
    {
        // All icons shrink together. BackIn first dips below 0, so inverseT briefly exceeds 1
        // before falling toward 0.
        var tracker = TimeTracker.Create(0.1f, ClockType.UnityFrameTime);
        while (tracker.IsIntervalOver == false)
        {
            var t = Easing.BackIn(tracker.IntervalRate01);
            var inverseT = 1f - t;
            foreach (var icon in waitingIcons)
            {
                icon.transform.SetLocalScaleXY(Vector2.one * inverseT);
                icon.color = icon.color.OverrideAlpha(inverseT);
            }

            yield return WaitFor.Update();
        }

        // Deactivating the container also ends the loop in WaitingAnimationChore.
        waitingIconsTr.SetActive(false);
    }

    #endregion //Supporting Logic, Methods And Chores


    #region Support Methods

    //======================================================================================
    void BlockInternal(string message, string button, Style style, bool applyInstanlty)
    {
        // Reactivated here because OnUnregistering deactivates the canvas.
        if (canvasTr.GetActiveSelf() == false)
            canvasTr.SetActive(true);

        // Repeated Block calls while already blocked only update the button, background, indicator
        // and message.
        if (IsBlocked == false)
            raycastTarget.SetActive(true);

        if (button.IsNullOrEmpty() == false)
        {
            buttonTr.SetActive(true);
            buttonText.SetText(button);
        }
        else
        {
            buttonTr.SetActive(false);
        }

        var backgroundStyle = style.HasFlag(Style.Background);
        SetBackground(backgroundStyle);

        var indicatorStyle = style.HasFlag(Style.Waiting);
        // When the waiting indicator and a message are both requested, they sit at their rest
        // positions; otherwise both are centred at zero.
        var hasMessage = message.IsNullOrEmpty() == false;

        if (applyInstanlty)
            SetIndicatorInstantly(indicatorStyle, hasMessage);
        else
            SetIndicator(indicatorStyle, hasMessage);

        // Runs after the indicator layout, so SetIndicator decides whether to animate the text
        // from the message shown before this call.
        SetMessage(message);

        // Set before the dispatch so listeners see IsBlocked as true.
        IsBlocked = true;
        blockedMsg.Dispatch(null);
    }

    //======================================================================================
    void AllowInternal(bool applyInstanlty)
    {
        // Returns early when not blocked, so each block period dispatches Allowed at most once.
        if (IsBlocked == false)
            return;

        raycastTarget.SetActive(false);
        buttonTr.SetActive(false);

        SetBackground(false);

        // With visible false, the layout in SetIndicator always centres both elements at zero,
        // whatever existMessage is.
        if (applyInstanlty)
            SetIndicatorInstantly(false, existMessage);
        else
            SetIndicator(false, existMessage);

        SetMessage(null);

        IsBlocked = false;
        allowedMsg.Dispatch(null);
    }

    //======================================================================================
    void SetBackground(bool visible)
    {
        // Starts a fade-in when the background is hidden or fading out, unless a fade-in is
        // already running. An Allow followed quickly by a Block resets the fade-out and fades in
        // from the current alpha.
        if (visible && ((background.IsActive() == false) || hideBackgroundChore.IsExecuting) && (showBackgroundChore.IsExecuting == false))
        {
            hideBackgroundChore.Reset();
            showBackgroundChore.Execute();
        }

        // Fades out only a background that is visible and not already fading out.
        if ((visible == false) && background.IsActive() && (hideBackgroundChore.IsExecuting == false))
        {
            showBackgroundChore.Reset();
            hideBackgroundChore.Execute();
        }
    }

    //======================================================================================
    void SetIndicator(bool visible, bool withMessage)
    {
        // Computed before any chore is started, so it describes the indicator as it was before
        // this call: active and not being hidden.
        var activeWaitingIndicator = waitingIconsTr.GetActiveSelf() && (hideWaitingChore.IsExecuting == false);
        if (visible && (activeWaitingIndicator == false) && (waitingAnimationChore.IsExecuting == false))
        {
            hideWaitingChore.Reset();
            waitingAnimationChore.Execute();
        }

        if ((visible == false) && activeWaitingIndicator && (hideWaitingChore.IsExecuting == false))
        {
            waitingAnimationChore.Reset();
            hideWaitingChore.Execute();
        }

        {
            // Pieces already on screen glide to the new position, while hidden pieces snap there
            // so they appear in place.
            var active = visible && withMessage;
            if (active)
            {
                if (activeWaitingIndicator)
                {
                    waitingIconsTargetPosition = waitingIconsPosition;
                    alignWaitingIconsChore.Reset();
                    alignWaitingIconsChore.Execute();
                }
                else
                {
                    waitingIconsTr.anchoredPosition = waitingIconsPosition;
                }

                if (existMessage)
                {
                    messageTextTargetPosition = messageTextPosition;
                    alignMessageTextChore.Reset();
                    alignMessageTextChore.Execute();
                }
                else
                {
                    messageText.rectTransform.anchoredPosition = messageTextPosition;
                }
            }

            if (active == false)
            {
                if (activeWaitingIndicator)
                {
                    waitingIconsTargetPosition = Vector2.zero;
                    alignWaitingIconsChore.Reset();
                    alignWaitingIconsChore.Execute();
                }
                else
                {
                    waitingIconsTr.anchoredPosition = Vector2.zero;
                }

                if (existMessage)
                {
                    messageTextTargetPosition = Vector2.zero;
                    alignMessageTextChore.Reset();
                    alignMessageTextChore.Execute();
                }
                else
                {
                    messageText.rectTransform.anchoredPosition = Vector2.zero;
                }
            }
        }
    }

    //======================================================================================
    void SetIndicatorInstantly(bool visible, bool withMessage)
    {
        // Cancels any hide in progress. The icons are set straight to full or zero, and a running
        // animation overwrites that from its next frame.
        hideWaitingChore.Reset();
        waitingIconsTr.SetActive(visible);
        if (visible && (waitingAnimationChore.IsExecuting == false))
            waitingAnimationChore.Execute();

        foreach (var icon in waitingIcons)
        {
            icon.transform.SetLocalScaleXY(visible ? Vector2.one : Vector2.zero);
            icon.color = icon.color.OverrideAlpha(visible ? 1f : 0f);
        }

        // Unlike SetIndicator, the layout here depends only on withMessage, and the positions are
        // set without animation.
        if (withMessage)
        {
            waitingIconsTr.anchoredPosition = waitingIconsPosition;
            messageText.rectTransform.anchoredPosition = messageTextPosition;
        }
        else
        {
            waitingIconsTr.anchoredPosition = Vector2.zero;
            messageText.rectTransform.anchoredPosition = Vector2.zero;
        }
    }

    //======================================================================================
    void SetMessage(string message)
    {
        // String inequality compares by value, so repeating the same message does not replay the
        // fade.
        var changed = Message != message;
        Message = message;

        if (changed)
        {
            updateMessageChore.Reset();
            updateMessageChore.Execute();
        }
        // Updated after the chore has been restarted.
        existMessage = message.IsNullOrEmpty() == false;
    }

    #endregion //Support Methods


    #region Message Types

    //======================================================================================
    public class Blocked : MessageBase
    {
    }

    //======================================================================================
    public class Allowed : MessageBase
    {
    }

    //======================================================================================
    public class ButtonClicked : MessageBase
    {
    }

    #endregion //Message Types


    //======================================================================================
    [Flags]
    public enum Style
    {
        /// <summary>
        /// Flags combine: Background | Waiting is 3 and requests both the dim background and the
        /// waiting indicator.
        /// </summary>
        None = 0,
        Background = 1 << 0,
        Waiting = 1 << 1,
    }
}
