/*
 * Runs full-screen transitions by putting a per-type material on one full-screen image and
 * animating its parameters each frame. Static entry points find the registered module; the Do
 * methods cancel any running transition, store the type, direction and effect settings in shared
 * fields, and start DirectionControlChore. That chore sends Started, runs one half (or two halves
 * with Switched between them for OutIn), then sends Ended and returns to idle. Each half first
 * clears the notice text and illustration board, and an effect that ends in the In state hides the
 * canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using Melvezo;
using MT;
using MT.Model;

public class TransitionModule : Module
{
    /// <summary>
    /// Started, Ended and Switched each reuse a single instance that Notify restamps, so a handler
    /// that keeps a reference sees it change on the next transition.
    /// </summary>
    public class TransitionMessageBase : MessageBase
    {
        public TransitionType Transition;
        public TransitionDirection Direction;
        public TransitionState State;
    }
    public class Started : TransitionMessageBase { }
    public class Ended : TransitionMessageBase { }
    public class Switched : TransitionMessageBase { }
    public class ForegroundClicked : MessageBase { }

    public TransitionType Type { get; private set; }
    public TransitionDirection Direction { get; private set; }
    public TransitionState State { get; private set; }
    /// <summary>
    /// Type returns to None when a transition ends or is cancelled, so this is false whenever no
    /// transition is running.
    /// </summary>
    public bool IsInTransit { get { return Type != TransitionType.None; } }

    /// <summary>
    /// The module starts idle, in the revealed state.
    /// </summary>
    public override void OnRegistered()
    {
        Type = TransitionType.None;
        Direction = TransitionDirection.In;
        State = TransitionState.In;
    }
    public override void OnUnregistering()
    {
    }

    [SceneObject("UIRoot/TransitionCanvas")]
    private RectTransform canvasTr;
    [SceneObject("UIRoot/TransitionCanvas/FullScreenImage")]
    private Image fsImage;
    [SceneObject("UIRoot/TransitionCanvas/NoticeText")]
    private RectTransform noticeTextTr;
    [SceneObject("UIRoot/TransitionCanvas/NoticeText")]
    private Text noticeText;
    [SceneObject("UIRoot/TransitionCanvas/IllustrationBoard")]
    private RectTransform illustrationBoardTr;
    [SceneObject("UIRoot/TransitionCanvas/IllustrationBoard/IllustrationNotice")]
    private RectTransform illustrationNoticeTr;

    [AssetInstance("FX/Transition/Mat_FocusCurtain")]
    private Material focusMat;
    [AssetInstance("FX/Transition/Mat_PointCurtain")]
    private Material pointMat;
    [AssetInstance("FX/Transition/Mat_PatternSwipe")]
    private Material patternSwipeMat;
    [AssetInstance("FX/Transition/Mat_Fade")]
    private Material fadeMat;

    private Chore transitChore;

    private Vector3 focusPos;
    private Color fadeColor;

    /// <summary>
    /// Corners of a -1 to 1 space; CalculateMaxRadius measures focus positions against them.
    /// </summary>
    private Vector2[] corners = new Vector2[] {
        new Vector2(-1, 1),
        new Vector2(-1, -1),
        new Vector2(1, 1),
        new Vector2(1, -1),
    };

    private Started startedMsg = new Started();
    private Switched switchedMsg = new Switched();
    private Ended endedMsg = new Ended();

    /// <summary>
    /// Clicks on the transition canvas foreground are re-sent as a ForegroundClicked message.
    /// </summary>
    [Handler("TransitionCanvas/Foreground")]
    private void Handler(Melvezo.InputAssistant.PointerClicked msg)
    {
        new ForegroundClicked().Dispatch();
    }

    /// <summary>
    /// Every static entry point looks the module up on each call and returns false (null for
    /// GetIllustrationBoard) when no module is registered.
    /// </summary>
    public static bool Focus(TransitionDirection direction, float time, Vector2 pos)
    {
        var tr = GameSystem.FindModule<TransitionModule>();
        if (tr == null)
            return false;

        tr.DoFocus(direction, pos, time);
        return true;
    }

    /// <summary>
    /// Focus settings read by FocusChore. Focus resets them to alpha 1, radius 0 and a unit
    /// multiplier; TutorialFocus takes them from its arguments.
    /// </summary>
    private float screenAlpha;
    private float minRadius;
    private Vector2 focusSizeMultiply;
    /// <summary>
    /// Like Focus, except the radius stops shrinking at minRadius instead of zero, and minAlpha and
    /// multiply are passed to the material.
    /// </summary>
    public static bool TutorialFocus(TransitionDirection direction, float time, Vector2 pos, float minAlpha, float minRadius, Vector2 multiply)
    {
        var tr = GameSystem.FindModule<TransitionModule>();
        if (tr == null)
            return false;

        tr.DoTutorialFocus(direction, pos, time, minAlpha, minRadius, multiply);
        return true;
    }

    public static bool Point(TransitionDirection direction, float time, Vector2 pos)
    {
        var tr = GameSystem.FindModule<TransitionModule>();
        if (tr == null)
            return false;

        tr.DoPoint(direction, pos, time);
        return true;
    }

    public static bool Fade(TransitionDirection direction, float time, Color color)
    {
        var tr = GameSystem.FindModule<TransitionModule>();
        if (tr == null)
            return false;

        tr.DoFade(direction, color, time);
        return true;
    }

    public static bool PatternSwipe(TransitionDirection direction, float time)
    {
        var tr = GameSystem.FindModule<TransitionModule>();
        if (tr == null)
            return false;

        tr.DoPatternSwipe(direction, time);
        return true;
    }

    public static bool Stop()
    {
        var tr = GameSystem.FindModule<TransitionModule>();
        if (tr == null)
            return false;

        tr.Cancel();
        return true;
    }

    /// <summary>
    /// A notice shown before a transition starts is cleared when that transition's first half
    /// begins.
    /// </summary>
    public static bool ShowNotice(string content)
    {
        var tr = GameSystem.FindModule<TransitionModule>();
        if (tr == null)
            return false;

        tr.SetNoticeText(content, true);
        return true;
    }

    public static bool HideNotice()
    {
        var tr = GameSystem.FindModule<TransitionModule>();
        if (tr == null)
            return false;

        tr.SetNoticeText(string.Empty, false);
        return true;
    }

    public static RectTransform GetIllustrationBoard()
    {
        var tr = GameSystem.FindModule<TransitionModule>();
        if (tr == null)
            return null;

        return tr.illustrationBoardTr;
    }

    /// <summary>
    /// Moving the notice to the last sibling draws it above the other board children; the board
    /// itself is not activated here.
    /// </summary>
    public static bool ShowIllustrationNotice()
    {
        var tr = GameSystem.FindModule<TransitionModule>();
        if (tr == null)
            return false;

        tr.illustrationNoticeTr.SetAsLastSibling();
        tr.illustrationNoticeTr.SetActive(true);
        return true;
    }

    public static bool HideIllustrationNotice()
    {
        var tr = GameSystem.FindModule<TransitionModule>();
        if (tr == null)
            return false;

        tr.illustrationNoticeTr.SetActive(false);
        return true;
    }

    /// <summary>
    /// Shortcuts: focus transitions are centred at the origin and fades use black.
    /// </summary>
    public static bool FocusOut(float time)
    {
        return Focus(TransitionDirection.Out, time, Vector2.zero);
    }

    public static bool FocusIn(float time)
    {
        return Focus(TransitionDirection.In, time, Vector2.zero);
    }

    public static bool FadeOut(float time)
    {
        return Fade(TransitionDirection.Out, time, Color.black);
    }

    public static bool FadeIn(float time)
    {
        return Fade(TransitionDirection.In, time, Color.black);
    }

    /// <summary>
    /// Direction sets the effect's t range: In runs t from 1 to 0, Out from 0 to 1, and OutIn gives
    /// each half of the duration, so 1 second becomes 0.5 out then 0.5 in. State becomes On only
    /// after Started is sent, so Started carries the previous state.
    /// </summary>
    private IEnumerator DirectionControlChore(float duration)
    {
        Notify(startedMsg);
        State = TransitionState.On;

        switch (Direction)
        {
            case TransitionDirection.In:
                yield return SelectTransition(duration, true);
                break;
            case TransitionDirection.Out:
                yield return SelectTransition(duration, false);
                break;
            case TransitionDirection.OutIn:
                yield return SelectTransition(duration * 0.5f, false);
                Notify(switchedMsg);
                yield return SelectTransition(duration * 0.5f, true);
                break;
        }

        // An Ended handler may start a new transition, which replaces transitChore. Comparing
        // against the saved chore stops that new transition's chore and type from being reset.
        var chore = transitChore;
        Notify(endedMsg);
        if (transitChore == chore)
        {
            transitChore = null;
            Type = TransitionType.None;
        }
    }

    /// <summary>
    /// The eased t lerps the radius from the farthest-corner distance down to minRadius for Out,
    /// and back up for In. Outer and inner radii come from the option rates, and their squares plus
    /// the reciprocal of their difference are sent every frame.
    /// </summary>
    private IEnumerator FocusChore(float duration, bool oneToZero = false)
    {
        var screenRatio = canvasTr.rect.size.y / canvasTr.rect.size.x;
        focusMat.SetFloat("_ScreenRatio", screenRatio);
        focusMat.SetVector("_Focus", focusPos);
        var maxRadius = CalculateMaxRadius(focusPos);
        focusMat.SetFloat("_ScreenAlpha", screenAlpha);
        // The w component combines the reciprocal of the y multiplier with screenRatio.
        Vector4 sizeMultiply = new Vector4(
            focusSizeMultiply.x,
            focusSizeMultiply.y,
            1 / focusSizeMultiply.x,
            1 / focusSizeMultiply.y * screenRatio);
        focusMat.SetVector("_SizeMultiply", sizeMultiply);
        ChooseMaterial(focusMat);

        // The loop ends only when t equals the end value exactly; Clamp01 pins the raw ratio at 1
        // once the duration has elapsed.
        float beginT = oneToZero ? 1 : 0;
        float endT = 1 - beginT;
        float t = beginT;
        float startTime = TimeEx.Time;
        while (t != endT)
        {
            t = Mathf.Clamp01((TimeEx.Time - startTime) / duration);
            t = Easing.CubicInOut(t);
            if (oneToZero)
                t = 1 - t;
            var r = Mathf.Lerp(maxRadius, minRadius, t);
            var outerR = r * TransitionOptions.FocusOuterRate;
            var innerR = r * TransitionOptions.FocusInnerRate;
            Vector4 radiusSqr = new Vector2(outerR * outerR, innerR * innerR);
            radiusSqr.z = 1 / (radiusSqr.x - radiusSqr.y);
            focusMat.SetVector("_RadiusSqr", radiusSqr);
            yield return WaitFor.Update();
        }

        // Ending at t = 1 means fully covered (Out); otherwise the screen is revealed and the
        // canvas is hidden.
        State = t == 1 ? TransitionState.Out : TransitionState.In;
        if (State == TransitionState.In)
        {
            canvasTr.SetActive(false);
        }
    }

    /// <summary>
    /// Same timing as FocusChore but without easing: the squared radius goes from the
    /// farthest-corner distance squared to zero for Out.
    /// </summary>
    private IEnumerator PointChore(float duration, bool oneToZero = false)
    {
        var screenRatio = canvasTr.rect.size.y / canvasTr.rect.size.x;
        pointMat.SetFloat("_ScreenRatio", screenRatio);
        pointMat.SetVector("_Focus", focusPos);
        var maxRadius = CalculateMaxRadius(focusPos);
        ChooseMaterial(pointMat);

        float beginT = oneToZero ? 1 : 0;
        float endT = 1 - beginT;
        float t = beginT;
        float startTime = TimeEx.Time;
        while (t != endT)
        {
            t = Mathf.Clamp01((TimeEx.Time - startTime) / duration);
            if (oneToZero)
                t = 1 - t;
            var r = Mathf.Lerp(maxRadius, 0, t);
            pointMat.SetFloat("_RadiusSqr", r * r);
            yield return WaitFor.Update();
        }

        State = t == 1 ? TransitionState.Out : TransitionState.In;
        if (State == TransitionState.In)
        {
            canvasTr.SetActive(false);
        }
    }

    /// <summary>
    /// The alpha of the chosen colour follows t linearly, so Out ends fully opaque and In ends
    /// transparent with the canvas hidden.
    /// </summary>
    private IEnumerator FadeChore(float duration, bool oneToZero = false)
    {
        ChooseMaterial(fadeMat);

        float beginT = oneToZero ? 1 : 0;
        float endT = 1 - beginT;
        float t = beginT;
        float startTime = TimeEx.Time;
        while (t != endT)
        {
            t = Mathf.Clamp01((TimeEx.Time - startTime) / duration);
            if (oneToZero)
                t = 1 - t;
            Color color = fadeColor;
            color.a = t;
            fadeMat.SetColor("_Color", color);
            yield return WaitFor.Update();
        }

        State = t == 1 ? TransitionState.Out : TransitionState.In;
        if (State == TransitionState.In)
        {
            canvasTr.SetActive(false);
        }
    }

    /// <summary>
    /// The grid is 8 cells high and as many wide as keeps cells roughly square, so a 1920 by 1080
    /// canvas gives round(14.2) = 14 columns. coeff.x is (1 - period) / (columns + rows - 2), or 1
    /// when that sum is 2; with 14 + 8 and a period of 0.5 it is 0.025. coeff.y is 1.05 / period =
    /// 2.1.
    /// </summary>
    private IEnumerator PatternSwipeChore(float duration, bool isInward = false)
    {
        Vector3 patternFill = new Vector3(
            Mathf.RoundToInt(8 * canvasTr.rect.size.x / canvasTr.rect.size.y),
            8
        );
        patternSwipeMat.SetVector("_PatternFill", patternFill);
        float period = patternSwipeMat.GetFloat("_Period");
        Vector4 coeff = Vector4.one;
        coeff.x = patternFill.x + patternFill.y == 2 ?
            1 : 1f / (patternFill.x + patternFill.y - 2) * (1 - period);
        coeff.y = 1f / period * 1.05f;
        var inoutArg = isInward ?
            new Vector4(1, -1, 0, 1) : new Vector4(0, 1, 1, -1);
        patternSwipeMat.SetVector("_InOutArg", inoutArg);
        patternSwipeMat.SetVector("_Coeff", coeff);
        patternSwipeMat.SetFloat("_ScreenRatio", canvasTr.rect.size.y / canvasTr.rect.size.x);
        ChooseMaterial(patternSwipeMat);

        // Progress always runs from 0 to 1; the direction is carried by _InOutArg, and the end
        // state comes from isInward rather than from t.
        float t = 0;
        float startTime = TimeEx.Time;
        while (t != 1)
        {
            t = Mathf.Clamp01((TimeEx.Time - startTime) / duration);
            patternSwipeMat.SetFloat("_Progress", t);
            yield return WaitFor.Update();
        }
        State = isInward ? TransitionState.In : TransitionState.Out;
        if (State == TransitionState.In)
        {
            canvasTr.SetActive(false);
        }
    }

    /// <summary>
    /// Each Do method cancels first, so starting a transition stops the running one without an
    /// Ended message. Type is set before the chore starts so that Started reports it.
    /// </summary>
    private void DoFocus(TransitionDirection direction, Vector2 pos, float time)
    {
        Cancel();

        Type = TransitionType.Focus;
        Direction = direction;

        focusPos = pos;
        screenAlpha = 1;
        minRadius = 0;
        focusSizeMultiply = Vector2.one;

        transitChore = Chore.Execute<float>(DirectionControlChore, time);
    }

    private void DoTutorialFocus(TransitionDirection direction, Vector2 pos, float time, float minAlpha_, float minRadius_, Vector2 multiply)
    {
        Cancel();

        Type = TransitionType.Focus;
        Direction = direction;

        focusPos = pos;
        screenAlpha = minAlpha_;
        minRadius = minRadius_;
        focusSizeMultiply = multiply;

        transitChore = Chore.Execute<float>(DirectionControlChore, time);
    }

    /// <summary>
    /// Point and PatternSwipe leave the focus settings and fade colour as they were; only the
    /// fields their effect reads are set.
    /// </summary>
    private void DoPoint(TransitionDirection direction, Vector2 pos, float time)
    {
        Cancel();

        Type = TransitionType.Point;
        Direction = direction;

        focusPos = pos;

        transitChore = Chore.Execute<float>(DirectionControlChore, time);
    }

    private void DoFade(TransitionDirection direction, Color color, float time)
    {
        Cancel();

        Type = TransitionType.Fade;
        Direction = direction;

        fadeColor = color;

        transitChore = Chore.Execute<float>(DirectionControlChore, time);
    }

    private void DoPatternSwipe(TransitionDirection direction, float time)
    {
        Cancel();

        Type = TransitionType.PatternSwipe;
        Direction = direction;

        transitChore = Chore.Execute<float>(DirectionControlChore, time);
    }

    /// <summary>
    /// Stops the chore, returns to idle and hides the canvas; State is left unchanged and no
    /// message is sent.
    /// </summary>
    private void Cancel()
    {
        if (transitChore != null)
        {
            transitChore.Cancel();
            transitChore = null;
        }
        Type = TransitionType.None;

        canvasTr.SetActive(false);
    }

    /// <summary>
    /// Stamps the current type, direction and state into the reused message before dispatching it.
    /// </summary>
    private void Notify(TransitionMessageBase msg)
    {
        msg.Transition = Type;
        msg.Direction = Direction;
        msg.State = State;
        msg.Dispatch();
    }

    /// <summary>
    /// Has no yield, so it runs as soon as it is called, clearing extra content at the start of
    /// each half before the effect begins. Any other type, including None, throws.
    /// </summary>
    private IEnumerator SelectTransition(float duration, bool oneToZero)
    {
        ClearAdditionalContents();

        switch (Type)
        {
            case TransitionType.Fade:
                return FadeChore(duration, oneToZero);
            case TransitionType.Focus:
                return FocusChore(duration, oneToZero);
            case TransitionType.Point:
                return PointChore(duration, oneToZero);
            case TransitionType.PatternSwipe:
                return PatternSwipeChore(duration, oneToZero);
        }
        throw new System.Exception("Unreachable");
    }

    /// <summary>
    /// Every effect calls this before its first frame, so the canvas is visible from the start of
    /// each half.
    /// </summary>
    private void ChooseMaterial(Material mat)
    {
        fsImage.material = mat;
        canvasTr.SetActive(true);
    }

    /// <summary>
    /// Distance from pos to the farthest corner, so the radius starts beyond every corner: (0, 0)
    /// gives about 1.414, and (0.5, 0) gives sqrt(1.5² + 1) ≈ 1.803.
    /// </summary>
    private float CalculateMaxRadius(Vector2 pos)
    {
        var maxR = float.MinValue;

        for (int i = 0; i < corners.Length; ++i)
        {
            var delta = (corners[i] - pos);
            var r = delta.sqrMagnitude;
            if (maxR < r)
                maxR = r;
        }

        return Mathf.Sqrt(maxR);
    }

    private void SetNoticeText(string content, bool visibleStatus)
    {
        noticeText.SetText(content);
        noticeTextTr.SetActive(visibleStatus);
    }

    /// <summary>
    /// On an active board, every child except the illustration notice is destroyed, and the notice
    /// is only hidden along with the board; an inactive board's children are left in place.
    /// </summary>
    private void ClearAdditionalContents()
    {
        if (noticeTextTr.GetActiveSelf())
        {
            SetNoticeText(string.Empty, false);
        }
        if (illustrationBoardTr.GetActiveSelf())
        {
            for (int i = illustrationBoardTr.childCount - 1; 0 <= i; --i)
            {
                var child = illustrationBoardTr.GetChild(i);
                if (child == illustrationNoticeTr)
                    continue;
                GameObject.Destroy(child.gameObject);
            }
            illustrationNoticeTr.SetActive(false);
            illustrationBoardTr.SetActive(false);
        }
    }
};
