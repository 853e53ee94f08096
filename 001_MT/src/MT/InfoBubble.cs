/*
 * Pops a text bubble up at a position and retracts it, animating the bubble's scale and the text's
 * alpha through TweenAnimation. Show and Hide each pass the held chore to Smart.Cleanup, then
 * start a new chore running the matching coroutine. They set IsVisible at once, so it reflects the
 * last request rather than whether the animation has finished. The bubble transform, its text and
 * the text's canvas group come from the "UI/InfoBubble" prefab through PrefabPool attributes, and
 * setup leaves the bubble inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Melvezo;

namespace MT
{
public class InfoBubble : ResettableEntity
{
    [PrefabPool("UI/InfoBubble", "UICharacterCanvas", null)]
    RectTransform bubbleTr;
    [PrefabPool("UI/InfoBubble", null, null, ChildPath = "Text")]
    Text text;
    [PrefabPool("UI/InfoBubble", null, null, ChildPath = "Text")]
    CanvasGroup textCanvasGroup;

    /// <summary>
    /// 구슬 생성에 띄우는 팝업의 크기 변화, 알파 변화 시간.
    /// </summary>
    public static readonly Vector3 BUBBLE_MIN_SCALE = new Vector3(0.1f, 0.1f, 1.0f);
    public const float BUBBLE_ALPHA_DURATION = 0.17f;
    public const float BUBBLE_SCALE_DURATION = 0.2f;

    Chore chore;

    /// <summary>
    /// False before any Show or Hide has stored a chore; otherwise the stored chore's own flag
    /// decides.
    /// </summary>
    public bool IsExecuting => chore != null && chore.IsExecuting;
    public bool IsVisible { get; protected set; }

    protected override bool OnSetup()
    {
        // The bubble starts inactive and is switched on only inside ShowBubbleChore.
        bubbleTr.SetActive(false);
        IsVisible = false;

        return true;
    }

    protected override void OnCleanup()
    {
        Smart.Cleanup(ref chore);
    }

    public void Show(Vector3 position, string value)
    {
        // The position is set before the chore starts, so the bubble appears at the new spot
        // rather than moving there.
        bubbleTr.position = position;
        text.SetText(value);
        Smart.Cleanup(ref chore);
        chore = Chore.Execute(ShowBubbleChore);
        IsVisible = true;
    }

    public void Hide()
    {
        Smart.Cleanup(ref chore);
        chore = Chore.Execute(HideBubbleChore);
        IsVisible = false;
    }

    IEnumerator ShowBubbleChore()
    {
        // Alpha is zeroed before activation, so the text cannot show at the opacity a previous
        // hide or show left before the fade-in begins.
        textCanvasGroup.alpha = 0.0f;
        bubbleTr.SetActive(true);
        yield return TweenAnimation.Play(new List<TweenAnimation.Data>()
        {
            new TweenAnimation.Data()
            {
                // BackOut easing overshoots past full size before settling at Vector3.one,
                // starting from BUBBLE_MIN_SCALE, which keeps z at 1.
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.BackOut,
                RectTr = bubbleTr,
                ScaleFrom = BUBBLE_MIN_SCALE,
                ScaleTo = Vector3.one,
                Duration = BUBBLE_SCALE_DURATION,
            },
            new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.SineIn,
                CanvasGroup = textCanvasGroup,
                AlphaFrom = 0.0f,
                AlphaTo = 1.0f,
                Duration = BUBBLE_ALPHA_DURATION,
                FuncOnStart = () => bubbleTr.SetActive(true),
            },
        });
    }

    /// <summary>
    /// Mirrors ShowBubbleChore with reversed ranges and In easings. The scale entry's FuncOnEnd
    /// deactivates the bubble, returning it to the state OnSetup leaves.
    /// </summary>
    IEnumerator HideBubbleChore()
    {
        yield return TweenAnimation.Play(new List<TweenAnimation.Data>()
        {
            new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.SineOut,
                CanvasGroup = textCanvasGroup,
                AlphaFrom = 1.0f,
                AlphaTo = 0.0f,
                Duration = BUBBLE_ALPHA_DURATION,
            },
            new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.BackIn,
                RectTr = bubbleTr,
                ScaleFrom = Vector3.one,
                ScaleTo = BUBBLE_MIN_SCALE,
                Duration = BUBBLE_SCALE_DURATION,
                FuncOnEnd = () => bubbleTr.SetActive(false),
            },
        });
    }
}
}
