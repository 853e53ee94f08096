/*
 * Shows one cutscene speech bubble for a character on the town canvas. PlaySpeech picks one of
 * four pooled bubble prefabs, sizes it to the text and name tag, and places it beside the
 * character's mouth. It then plays a show tween and waits for a foreground click or, in auto-play,
 * a deadline timer before hiding the bubble. Placement works in canvas units (screen pixels
 * divided by the canvas scale factor), measured from the screen center. SetBubbleContent computes
 * bubbleOffset once per speech, and UpdateBubble reapplies it against the character's current root
 * point so the bubble follows the character.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Melvezo;

namespace MT
{
    public class CharacterCutsceneSpeech : EntityBase
    {
        /// <summary>
        /// Dispatched with a null argument once a speech's wait ends, before the bubble's hide
        /// tween plays.
        /// </summary>
        public class CutsceneSpeechEnded : MessageBase { }
        /// <summary>
        /// Dispatched by BubbleDeadLineTimer; PlaySpeech's message wait resumes on it just as on a
        /// foreground click.
        /// </summary>
        public class BubbleDeadLineOver : MessageBase { }

        /// <summary>
        /// Pivot the placement math assumes; UpdateBubblePivot shifts the position by the
        /// difference between this and the pivot it sets.
        /// </summary>
        static readonly Vector2 DEFAULT_BUBBLE_ORIGINAL_PIVOT = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Scale the default show tween starts from and the shared hide tween ends at; shout
        /// bubbles instead start from zero.
        /// </summary>
        static readonly Vector3 DEFAULT_BUBBLE_MIN_SCALE      = new Vector3(0.15f, 0.15f, 1f);

        /// <summary>
        /// Raised cursor position, 10 units above its rest point at zero; the blink moves between
        /// the two.
        /// </summary>
        static readonly Vector2 CURSOR_START_POSITION = new Vector2(0, 10f);

        /// <summary>
        /// Chooses which tip sprite is shown: L when the character's root is left of screen center
        /// and the bubble sits to its right, R otherwise. The name is appended to "Tip" to find the
        /// child.
        /// </summary>
        public enum TipType
        {
            L,
            R,
        }

        [SceneObject("UIRoot/TownCanvas")]                                         private Canvas       townCanvas   = null;
        [PrefabPool("Cutscene/TownCutscene/CutsceneTalkBubble",    "UIRoot/TownPanel/BubbleGroup")] private RectTransform talkBubble     = null;
        [PrefabPool("Cutscene/TownCutscene/CutsceneThinkBubble",   "UIRoot/TownPanel/BubbleGroup")] private RectTransform thinkBubble    = null;
        [PrefabPool("Cutscene/TownCutscene/CutsceneShoutBubble",   "UIRoot/TownPanel/BubbleGroup")] private RectTransform shoutBubble    = null;
        [PrefabPool("Cutscene/TownCutscene/CutsceneWhisperBubble", "UIRoot/TownPanel/BubbleGroup")] private RectTransform whisperBubble  = null;
        [SceneObject("2DRoot/Camera")]                                             private Camera       camera2D     = null;

        [Injection] private CharacterViewModule characterViewModule = null;

        /// <summary>
        /// Maps each bubble type to its pooled prefab; filled once in Initialize and emptied in
        /// OnCleanup, since Dictionary.Add throws on a repeated key.
        /// </summary>
        private Dictionary<CharacterSpeech.BubbleType, RectTransform> bubbles = new Dictionary<CharacterSpeech.BubbleType, RectTransform>();

        /// <summary>
        /// Size limits in canvas units for ResizeBubble, which grows from the minimum in steps of
        /// 50 wide and 25 high.
        /// </summary>
        const float BUBBLE_MIN_WIDTH  = 250f;
        const float BUBBLE_MIN_HEIGHT = 150f;
        const float BUBBLE_MAX_WIDTH  = 600f;
        const float BUBBLE_MAX_HEIGHT = 450f;
        const float BUBBLE_WIDTH_INCREMENT_FACTOR  = 50f;
        const float BUBBLE_HEIGHT_INCREMENT_FACTOR = 25f;
        const float BUBBLE_MARGIN_X   = 25f;
        const float BUBBLE_MARGIN_Y   = 35f;
        const float BUBBLE_TIP_MARGIN_Y = 38f;
        /// <summary>
        /// Alive time for text of up to 20 characters; each further started group of 10 characters
        /// adds 0.4 seconds.
        /// </summary>
        const float BUBBLE_DEFAULT_ALIVE_DURATION = 2.25f;
        const float BUBBLE_ALIVE_DURATION_INCREMENT_FACTOR = 0.4f;
        const int   BUBBLE_DEFAULT_TEXT_LENGTH = 20;
        const int   BUBBLE_TEXT_LENGTH_UNIT    = 10;

        const float SHOUT_BUBBLE_SHAKE_AMOUT = 12f;
        const float SHOUT_BUBBLE_SHOW_DURATION = 0.5f;

        const float DEFAULT_BUBBLE_ALPHA_DURATION = 0.17f;
        const float DEFAULT_BUBBLE_SCALE_DURATION = 0.25f;

        const float NAME_TAG_MIN_WIDTH             = 120f;
        const float NAME_TAG_WIDTH_INCREMENT_FACTOR = 10f;

        const float CURSOR_BLINK_DURATION = 1.3f;

        Character    character      = null;
        RectTransform activeBubble  = null;
        /// <summary>
        /// Offset in canvas units from the character's root to the bubble anchor, set per speech by
        /// CalcBubbleOffset and lowered by CorrectBubbleOffset.
        /// </summary>
        Vector2      bubbleOffset   = Vector2.zero;

        /// <summary>
        /// Deadline timer for the current speech; replaced each time a bubble finishes showing.
        /// </summary>
        [Managed] Chore bubbleTimer = null;

        public void Initialize(Character character_)
        {
            BeginInitialize();
            character = character_;
            // All bubbles start hidden; SwitchBubbleType later shows only one.
            talkBubble.SetActive(false);
            thinkBubble.SetActive(false);
            shoutBubble.SetActive(false);
            whisperBubble.SetActive(false);

            bubbles.Add(CharacterSpeech.BubbleType.Talk, talkBubble);
            bubbles.Add(CharacterSpeech.BubbleType.Think, thinkBubble);
            bubbles.Add(CharacterSpeech.BubbleType.Shout, shoutBubble);
            bubbles.Add(CharacterSpeech.BubbleType.Whisper, whisperBubble);
            EndInitialize();
        }

        protected override void OnCleanup()
        {
            bubbles.Clear();
            character = null;
        }

        /// <summary>
        /// SwitchBubbleType must run first because every later step reads activeBubble. Completes
        /// only after the message wait resolves, then hides the bubble and clears activeBubble so
        /// UpdateBubble and SetBubbleActive become no-ops.
        /// </summary>
        public IEnumerator PlaySpeech(CharacterSpeech.BubbleType bubbleType, string content)
        {
            SwitchBubbleType(bubbleType);
            activeBubble.SetActive(true);
            // Draws this bubble above its siblings in the bubble group.
            activeBubble.SetAsLastSibling();
            SetBubbleContent(content);

            yield return PlayShowBubble(bubbleType);

            // The timer starts only after the show tween, so the alive duration counts from when
            // the bubble is fully shown. The previous timer in bubbleTimer is cleaned up before
            // being replaced.
            Smart.Cleanup(ref bubbleTimer);
            var duration = CalcBubbleAliveDuration(content);
            bubbleTimer = Chore.Execute(BubbleDeadLineTimer(duration));

            Chore cursorChore = Chore.Execute(PlayCursorBlink);
            // Resumes on whichever comes first, a foreground click or the deadline message.
            var messages = WaitFor.Messages();
            messages.Kind<TownCutscene.ForegroundClicked>(null, HandlerPriority.Default);
            messages.Kind<BubbleDeadLineOver>(null, HandlerPriority.Default);
            yield return messages;

            new CutsceneSpeechEnded().Dispatch(null);
            // The blink loops forever, so it has to be cancelled here.
            cursorChore.Cancel();
            yield return PlayHideBubble();
            activeBubble.SetActive(false);
            activeBubble = null;
        }

        public void UpdateBubble()
        {
            // Skips when no speech is running or the bubble was hidden through SetBubbleActive, so
            // a hidden bubble is not repositioned.
            if (activeBubble == null || !activeBubble.gameObject.activeSelf)
                return;
            UpdateBubbleImpl();
        }

        public void SetBubbleActive(bool isActive)
        {
            if (activeBubble == null)
                return;
            activeBubble.SetActive(isActive);
        }

        /// <summary>
        /// Drops the cursor from its raised position to zero over 0.65 seconds with QuartIn, then
        /// raises it over 0.65 seconds with QuartOut, repeating until PlaySpeech cancels the chore.
        /// </summary>
        IEnumerator PlayCursorBlink()
        {
            var cursor = activeBubble.Find("Cursor/CursorImage").RectTransform();
            cursor.SetActive(true);
            while (true)
            {
                yield return TweenAnimation.Play(new TweenAnimation.Data
                                                 {
                                                     AnimType           = TweenAnimation.AnimationType.AnchoredPosition,
                                                     EasingFunc         = Easing.QuartIn,
                                                     RectTr             = cursor,
                                                     AnchoredPositionFrom = CURSOR_START_POSITION,
                                                     AnchoredPositionTo = Vector2.zero,
                                                     Duration           = CURSOR_BLINK_DURATION / 2f,
                                                 });
                yield return TweenAnimation.Play(new TweenAnimation.Data
                                                 {
                                                     AnimType             = TweenAnimation.AnimationType.AnchoredPosition,
                                                     EasingFunc           = Easing.QuartOut,
                                                     RectTr               = cursor,
                                                     AnchoredPositionFrom = Vector2.zero,
                                                     AnchoredPositionTo   = CURSOR_START_POSITION,
                                                     Duration             = CURSOR_BLINK_DURATION / 2f,
                                                 });
            }
        }

        /// <summary>
        /// Shout bubbles get their own pop-and-shake entry; every other type uses the default
        /// scale-and-fade.
        /// </summary>
        private IEnumerator PlayShowBubble(CharacterSpeech.BubbleType bubbleType)
        {
            if (bubbleType == CharacterSpeech.BubbleType.Shout)
            {
                yield return PlayShowShoutBubble();
                yield break;
            }
            else
            {
                yield return PlayShowDefaultBubble();
            }
        }

        /// <summary>
        /// Sets all three canvas groups fully opaque because this entry has no fades, while a
        /// previous hide leaves the name tag and text at alpha 0. It then plays a scale from zero
        /// and a 12-unit position shake, each lasting 0.5 seconds.
        /// </summary>
        IEnumerator PlayShowShoutBubble()
        {
            SoundModule.PlaySound("TalkBubbleShow", 1.0f);
            activeBubble.GetComponent<CanvasGroup>().alpha = 1;
            activeBubble.FindChildByName<CanvasGroup>("NameTag").alpha = 1;
            activeBubble.FindChildByName<CanvasGroup>("Text").alpha = 1;
            var tweens = new List<TweenAnimation.Data>
            {
                new TweenAnimation.Data
                {
                    AnimType   = TweenAnimation.AnimationType.Scale,
                    EasingFunc = Easing.BackOut,
                    RectTr     = activeBubble,
                    ScaleFrom  = Vector3.zero,
                    ScaleTo    = Vector3.one,
                    Duration   = SHOUT_BUBBLE_SHOW_DURATION,
                },

                new TweenAnimation.Data
                {
                    AnimType          = TweenAnimation.AnimationType.ShakePosition,
                    EasingFunc        = Easing.BackInOut,
                    RectTr            = activeBubble,

                    DynamicPosition   = true,
                    ShakePositionAmount = SHOUT_BUBBLE_SHAKE_AMOUT,
                    Duration          = SHOUT_BUBBLE_SHOW_DURATION,
                },
            };

            yield return TweenAnimation.Play(tweens);
        }

        /// <summary>
        /// Zeroes the name tag and text alphas before the tween so they fade in from 0 over 0.17
        /// seconds while the bubble scales from 0.15 to full size over 0.25 seconds.
        /// </summary>
        IEnumerator PlayShowDefaultBubble()
        {
            SoundModule.PlaySound("TalkBubbleShow", 1.0f);
            var nameTagCanvas = activeBubble.FindChildByName<CanvasGroup>("NameTag");
            var textCanvas = activeBubble.FindChildByName<CanvasGroup>("Text");
            nameTagCanvas.alpha = 0f;
            textCanvas.alpha = 0f;
            var tweens = new List<TweenAnimation.Data>
            {
                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.Scale,
                    EasingFunc = Easing.BackOut,
                    RectTr = activeBubble,

                    ScaleFrom = DEFAULT_BUBBLE_MIN_SCALE,
                    ScaleTo = Vector3.one,
                    Duration = DEFAULT_BUBBLE_SCALE_DURATION,
                },

                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.SineIn,

                    CanvasGroup = nameTagCanvas,
                    AlphaFrom = 0f,
                    AlphaTo = 1f,
                    Duration = DEFAULT_BUBBLE_ALPHA_DURATION,
                },

                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.SineIn,

                    CanvasGroup = textCanvas,
                    AlphaFrom = 0f,
                    AlphaTo = 1f,
                    Duration = DEFAULT_BUBBLE_ALPHA_DURATION,
                },
            };

            yield return TweenAnimation.Play(tweens);
        }

        /// <summary>
        /// Used for every bubble type: fades the name tag and text out over 0.17 seconds and
        /// shrinks the bubble to 0.15 scale over 0.25 seconds. The zero alphas it leaves are reset
        /// by the next show.
        /// </summary>
        IEnumerator PlayHideBubble()
        {
            SoundModule.PlaySound("TalkBubbleHide", 1.0f, 0.2f);
            var tweens = new List<TweenAnimation.Data>
            {
                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.SineOut,

                    CanvasGroup = activeBubble.FindChildByName<CanvasGroup>("NameTag"),
                    AlphaFrom = 1f,
                    AlphaTo = 0f,
                    Duration = DEFAULT_BUBBLE_ALPHA_DURATION,
                },

                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.SineOut,

                    CanvasGroup = activeBubble.FindChildByName<CanvasGroup>("Text"),
                    AlphaFrom = 1f,
                    AlphaTo = 0f,
                    Duration = DEFAULT_BUBBLE_ALPHA_DURATION,
                },

                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.Scale,
                    EasingFunc = Easing.BackIn,
                    RectTr = activeBubble,

                    ScaleFrom = Vector3.one,
                    ScaleTo = DEFAULT_BUBBLE_MIN_SCALE,
                    Duration = DEFAULT_BUBBLE_SCALE_DURATION,
                },
            };

            yield return TweenAnimation.Play(tweens);
        }

        /// <summary>
        /// Activates the matching bubble with its cursor hidden and deactivates the rest; the
        /// cursor stays hidden until PlayCursorBlink starts after the show tween.
        /// </summary>
        void SwitchBubbleType(CharacterSpeech.BubbleType type)
        {
            foreach (var pair in bubbles)
                if (pair.Key == type)
                {
                    pair.Value.SetActive(true);
                    pair.Value.Find("Cursor/CursorImage").SetActive(false);
                    activeBubble = pair.Value;
                }
                else
                    pair.Value.SetActive(false);
        }

        /// <summary>
        /// The text is set first so ResizeBubble measures the new content, and the resulting size
        /// feeds the tip offset. The name tag is sized last because its width limit is the final
        /// bubble width.
        /// </summary>
        void SetBubbleContent(string content)
        {
            var bubbleText = activeBubble.GetComponentInChildren<Text>();
            bubbleText.SetText(content);

            var tipOffset = ResizeBubble(activeBubble, bubbleText.GetComponent<RectTransform>());
            CalcBubbleOffset(tipOffset);

            var nameTagWidget = activeBubble.Find("NameTag").GetComponent<RectTransform>();
            var nameTagText = nameTagWidget.GetComponentInChildren<Text>();
            nameTagText.SetText(character.GetCharacterName());
            ResizeNameTag(activeBubble, nameTagWidget, nameTagText.GetComponent<RectTransform>());
        }

        /// <summary>
        /// Restarts from 250 by 150 on each call and widens in steps of 50 until the text's
        /// preferred width fits its rect or the width reaches 600. It then grows the height in
        /// steps of 25, up to 450. Width is settled before height so wrapped text is measured at
        /// its final width. Example: a final height of 200 gives a tip y of (200 - 150) / 2 + 38 =
        /// 63, applied to every tip child, and returns (0, -63).
        /// </summary>
        Vector2 ResizeBubble(RectTransform bubble, RectTransform bubbleText)
        {
            bubble.sizeDelta = new Vector2(BUBBLE_MIN_WIDTH, BUBBLE_MIN_HEIGHT);

            while (bubble.sizeDelta.x < BUBBLE_MAX_WIDTH)
            {
                var wholeWidth = bubbleText.rect.size.x;
                var textWidth  = LayoutUtility.GetPreferredWidth(bubbleText);
                if (textWidth <= wholeWidth)
                    break;

                bubble.sizeDelta = new Vector2(bubble.sizeDelta.x + BUBBLE_WIDTH_INCREMENT_FACTOR, bubble.sizeDelta.y);
            }

            while (bubble.sizeDelta.y < BUBBLE_MAX_HEIGHT)
            {
                var wholeHeight = bubbleText.rect.size.y;
                var textHeight = LayoutUtility.GetPreferredHeight(bubbleText);
                if (textHeight <= wholeHeight)
                    break;

                bubble.sizeDelta = new Vector2(bubble.sizeDelta.x, bubble.sizeDelta.y + BUBBLE_HEIGHT_INCREMENT_FACTOR);
            }

            float tipMarginY = (bubble.sizeDelta.y - BUBBLE_MIN_HEIGHT) / 2f + BUBBLE_TIP_MARGIN_Y;
            var tip = bubble.Find("Tip");
            foreach (Transform tipSprite in tip)
            {
                var rectTip = tipSprite.GetComponent<RectTransform>();

                var pos = rectTip.anchoredPosition;
                pos.y = tipMarginY;

                rectTip.anchoredPosition = pos;
            }

            return new Vector2(0f, -tipMarginY);
        }

        /// <summary>
        /// Starts at 120 and widens by 10 until the name fits its text rect or the tag is no
        /// narrower than the bubble.
        /// </summary>
        void ResizeNameTag(RectTransform bubble, RectTransform nameTag, RectTransform nameTagText)
        {
            nameTag.sizeDelta = new Vector2(NAME_TAG_MIN_WIDTH, nameTag.sizeDelta.y);

            while (nameTag.sizeDelta.x < bubble.rect.size.x)
            {
                var wholeWidth = nameTagText.rect.size.x;
                var textWidth  = LayoutUtility.GetPreferredWidth(nameTagText);
                if (textWidth <= wholeWidth)
                    break;

                nameTag.sizeDelta = new Vector2(nameTag.sizeDelta.x + NAME_TAG_WIDTH_INCREMENT_FACTOR, nameTag.sizeDelta.y);
            }
        }

        /// <summary>
        /// Mouth minus root gives where speech starts relative to the root point, converted to
        /// canvas units and shifted by the tip offset. Example: scale factor 2, mouth 200 pixels
        /// above root and tip offset (0, -63) give (0, 100 - 63) = (0, 37). The bubble is placed by
        /// UpdateBubbleImpl before CorrectBubbleOffset reads its rect.
        /// </summary>
        void CalcBubbleOffset(Vector2 tipOffset)
        {
            var mouthPoint = character.CalcScreenPoint("mouth");
            var rootPoint  = character.CalcScreenPoint("root");

            var diffPoint  = mouthPoint - rootPoint;
            bubbleOffset = new Vector2(diffPoint.x / townCanvas.scaleFactor + tipOffset.x,
                                       diffPoint.y / townCanvas.scaleFactor + tipOffset.y);

            UpdateBubbleImpl();
            CorrectBubbleOffset();          // 머리 캐릭터 부딪히지 않도록 yOffset을 조정
        }

        /// <summary>
        /// Recomputes placement from the character's current root point; diff is the root relative
        /// to screen center in canvas units. The bubble goes to the right of a character on the
        /// left half of the screen and to the left otherwise, offset by half its width plus a
        /// zoom-scaled margin and lowered by a margin. Pivot and tip follow the chosen side, and
        /// the screen clamp runs last so it sees the final rect.
        /// </summary>
        void UpdateBubbleImpl()
        {
            // Guards calls after OnCleanup has cleared the character.
            if (character == null)
                return;

            var    rootPoint = character.CalcScreenPoint("root");
            Vector2 screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Vector2 diff = new Vector2((rootPoint.x - screenCenter.x) / townCanvas.scaleFactor,
                                       (rootPoint.y - screenCenter.y) / townCanvas.scaleFactor);
            TipType type;
            if (rootPoint.x < screenCenter.x)
            {
                activeBubble.anchoredPosition = new Vector2(bubbleOffset.x + diff.x + CalcBubbleMargin(BUBBLE_MARGIN_X) + activeBubble.rect.width / 2,
                                                            bubbleOffset.y + diff.y - CalcBubbleMargin(BUBBLE_MARGIN_Y));
                type = TipType.L;
            }
            else
            {
                activeBubble.anchoredPosition = new Vector2(bubbleOffset.x + diff.x - CalcBubbleMargin(BUBBLE_MARGIN_X) - activeBubble.rect.width / 2,
                                                            bubbleOffset.y + diff.y - CalcBubbleMargin(BUBBLE_MARGIN_Y));
                type = TipType.R;
            }

            UpdateBubblePivot(type);
            UpdateBubbleTip(activeBubble, type);

            CorrectBubblePosition();
        }

        /// <summary>
        /// Moves the pivot to the top corner on the speaker's side, so scale tweens grow from
        /// there, and shifts the position so the rect covers the same area a centered pivot would.
        /// Example: a 250 by 150 bubble with pivot (0, 1) is shifted by (-125, +75), putting its
        /// top-left corner where the centered rect's corner was.
        /// </summary>
        void UpdateBubblePivot(TipType type)
        {
            if (activeBubble == null)
                return;

            Vector2 newPivot = new Vector2(type == TipType.L ? 0f : 1f, 1f);

            activeBubble.pivot = newPivot;
            Vector2 pivotDiff = DEFAULT_BUBBLE_ORIGINAL_PIVOT - newPivot;
            Vector2 startPosDiff = new Vector2(pivotDiff.x * activeBubble.rect.size.x,
                                               pivotDiff.y * activeBubble.rect.size.y);

            activeBubble.anchoredPosition -= startPosDiff;
        }

        void UpdateBubbleTip(RectTransform bubble, TipType type)
        {
            string activeTipName;
            switch (type)
            {
                case TipType.L:
                case TipType.R:
                    // Produces "TipL" or "TipR" from the enum name.
                    activeTipName = "Tip" + type;
                    break;

                default:
                    Debug.LogError("유효하지 않은 말풍선 꼬리 타입입니다. type: " + type);
                    return;
            }

            // Only children carrying the chosen name stay active; every other tip child is hidden.
            var tip = bubble.Find("Tip");
            if (tip == null)
                return;

            foreach (Transform tipSprite in tip)
                tipSprite.SetActive(tipSprite.name == activeTipName);
        }

        /// <summary>
        /// Pushes the bubble back inside the screen in canvas units. On each axis the low edge is
        /// checked first, so a bubble larger than the screen is aligned to the left or bottom edge.
        /// Example: a rect whose min x is -30 moves right by 30.
        /// </summary>
        void CorrectBubblePosition()
        {
            var rect = CalcActiveBubbleRect();
            var screenSize = new Vector2(Screen.width, Screen.height) / townCanvas.scaleFactor;
            var offset = Vector2.zero;
            if (rect.min.x < 0f)
                offset.x += Mathf.Abs(rect.min.x);
            else if (screenSize.x < rect.max.x)
                offset.x -= Mathf.Abs(rect.max.x - screenSize.x);

            if (rect.min.y < 0f)
                offset.y += Mathf.Abs(rect.min.y);
            else if (screenSize.y < rect.max.y)
                offset.y -= Mathf.Abs(rect.max.y - screenSize.y);

            activeBubble.anchoredPosition += offset;
        }

        /// <summary>
        /// Collects the neck, head and front-hair points of the other human-type characters as
        /// obstacles. If any fall inside the bubble, it lowers the bubble 10 units at a time while
        /// its top minus a 37-unit name-tag band is still above the speaker's bounds minimum. It
        /// keeps the step with the fewest covered points, stops at zero, and leaves the offset
        /// unchanged when no step improves.
        /// </summary>
        void CorrectBubbleOffset()
        {
            var obstacles = new List<Vector2>();
            var characters = characterViewModule.GetCharacters();
            foreach( var ch in characters )
            {
                if (ch == character)    continue; // 나 자신이다
                if (ch.IsHumanType() == false)  continue; // 캐릭터 타입에 따른 예외 처리

                obstacles.Add(ch.CalcScreenPoint("neck") / townCanvas.scaleFactor);
                obstacles.Add(ch.CalcScreenPoint("head") / townCanvas.scaleFactor);
                obstacles.Add(ch.CalcScreenPoint("hairbang-front") / townCanvas.scaleFactor);
            }

            var bubbleRect = CalcActiveBubbleRect();
            var count = CalcCountOfPointsInRect(bubbleRect, obstacles);
            if (count == 0)     // 장애물이 없음 -> 조절할 필요 없음
                return;

            var nameTagHeight = 37f;
            // Screen y of the speaker's bounds minimum in canvas units; the lowering loop stops
            // once the bubble's band reaches it.
            float charTopPixelY = camera2D.WorldToScreenPoint(character.GetBounds().min).y / townCanvas.scaleFactor;
            var bubbleBottomY = ( bubbleRect.max.y - nameTagHeight );

            var desiredYOffset = 0f;
            var minCount = count;
            var offsetY = 0f;
            // Runs no steps if the band already sits at or below this line.
            while (charTopPixelY < (bubbleBottomY + offsetY))
            {
                offsetY -= NAME_TAG_WIDTH_INCREMENT_FACTOR;
                var origin = new Vector2(bubbleRect.position.x, bubbleRect.position.y + offsetY);
                var bubbleRect2 = new Rect(origin, bubbleRect.size);
                var count2 = CalcCountOfPointsInRect(bubbleRect2, obstacles);
                if (count2 < minCount)
                {
                    minCount = count2;
                    desiredYOffset = offsetY;
                    if (count2 == 0) 
                        break;
                }
            }
            // Stored in bubbleOffset so later per-frame updates keep the lowered position.
            bubbleOffset.y += desiredYOffset;
            UpdateBubbleImpl();
        }

        /// <summary>
        /// Treats anchoredPosition as measured from the screen center and adds the rect's
        /// pivot-relative origin, giving the bubble's screen rect in canvas units.
        /// </summary>
        Rect CalcActiveBubbleRect()
        {
            var screenSize = new Vector2(Screen.width, Screen.height) / townCanvas.scaleFactor;
            var position = screenSize / 2f + activeBubble.anchoredPosition;
            return new Rect(activeBubble.rect.position + position, activeBubble.rect.size);
        }

        int CalcCountOfPointsInRect(Rect rect, List<Vector2> points)
        {
            int count = 0;
            foreach (var point in points)
                if (rect.Contains(point))
                    ++count;
            return count;
        }

        /// <summary>
        /// Scales a margin inversely with the 2D camera's orthographic size: size 5 gives 25 × 2 /
        /// 5 = 10, so margins shrink as the camera zooms out.
        /// </summary>
        float CalcBubbleMargin(float margin)
        {
            float weight = 2 / camera2D.orthographicSize;
            return margin * weight;
        }

        /// <summary>
        /// Example: a 35-character text leaves 15 past the first 20, ceil(15 / 10) = 2 units, so
        /// 2.25 + 2 × 0.4 = 3.05 seconds. Texts of 20 or fewer characters stay at 2.25.
        /// </summary>
        float CalcBubbleAliveDuration(string content)
        {
            float duration = BUBBLE_DEFAULT_ALIVE_DURATION;
            if (content.Length <= BUBBLE_DEFAULT_TEXT_LENGTH)
                return duration;

            var remainLength = content.Length - BUBBLE_DEFAULT_TEXT_LENGTH;
            var unitCount = Mathf.Ceil((float)remainLength / NAME_TAG_WIDTH_INCREMENT_FACTOR);
            duration += unitCount * BUBBLE_ALIVE_DURATION_INCREMENT_FACTOR;
            return duration;
        }

        /// <summary>
        /// Checks once per frame and fires only when the duration has elapsed and the cutscene is
        /// on auto-play. With auto-play off it keeps waiting, so only a foreground click ends the
        /// speech; turning auto-play on later ends it at once.
        /// </summary>
        IEnumerator BubbleDeadLineTimer(float duration)
        {
            var townCutscene = GameSystem.FindModule<TownCutscene>();
            var timeTracker = TimeTracker.Create(duration, ClockType.UnityFrameTime);
            while (true)
            {
                if (timeTracker.IsIntervalOver &&
                    townCutscene.IsOnAutoPlay())
                {
                    new BubbleDeadLineOver().Dispatch(null);
                    yield break;
                }
                yield return WaitFor.Update();
            }
        }
    }
}
