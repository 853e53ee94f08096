/*
 * Shows a tutorial speech box made of text, an optional animated Spine character sized to fit the
 * box, a bobbing cursor and a scale-in tween. Callers set the text first and then call SetRect or
 * SetRectWithoutCharacter. Those methods reset the scale, size or collapse the character area, and
 * then fit the text width to the space the character leaves. The character's animation is picked
 * from the text that is already set. SetCursorBlink and PlayTween start chores, and Clear (also
 * run from OnDestroy) releases them together with the character.
 */
using System;
using System.Collections;
using Melvezo;
using DG.Tweening;
using TOYSDK;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class TutorialTextBox : UnityComponent
    {
        /// <summary>
        /// These attributes bind the fields to objects by path. text and textTr point at the same
        /// object: one is used for its layout, the other for its Text component.
        /// </summary>
        [SceneObject("./")]
        private RectTransform tr;
        [SceneObject("./Cursor/CursorImage")]
        private RectTransform cursorImage;
        [SceneObject("./Touch")]
        private RectTransform touch;
        [SceneObject("./Character")]
        private RectTransform character;
        [SceneObject("./Character/Mask")]
        private Transform characterMask;
        [SceneObject("./Text")]
        private RectTransform textTr;
        [SceneObject("./Text")]
        private Text text;
        /// <summary>
        /// Turns the world positions of the mask and of the character's bone into screen positions
        /// during ResizeSpineCharacter.
        /// </summary>
        [SceneObject("UIRoot/Camera")]
        private Camera cameraUI;

        private Chore cursorChore;
        private Chore tweenChore;
        private CompositeSpineCharacter compositeSpineCharacter;

        /// <summary>
        /// One full cursor bob; the drop and the rise each take half of it, 0.65 seconds.
        /// </summary>
        private const float CURSOR_TWEEN_TIME = 1.3f;
        private const float TEXTBOX_SCALE_TWEEN_TIME = 0.5f;
        /// <summary>
        /// SetText multiplies this by the caller's rate and rounds the result, so a rate of 0.8
        /// gives a font size of 28.
        /// </summary>
        private const int FONT_SIZE_BASE = 35;
        private const float TUTORIAL_CHARACTER_RATIO = 1.0649351f;
        private const float CHARACTER_DEFAULT_OFFSET_X = 7f;

        private static readonly Vector3 CHARACTER_DEFAULT_SCALE = new Vector3(35f, 35f, 1f);
        private static readonly Vector3 CHARACTER_MASK_DEFAULT_SCALE = new Vector3(25f, 40f, 1f);
        /// <summary>
        /// Shared by every text box and read each time a character is created, so setting it only
        /// affects later SetRect calls. A null or empty value falls back to a built-in default id.
        /// </summary>
        private static string tutorialCharacterId = null;
        public static string TutorialCharacterId
        {
            get
            {
                return tutorialCharacterId.IsNullOrEmpty() ? "jamie" : tutorialCharacterId;
            }
            set
            {
                tutorialCharacterId = value;
            }
        }

        /// <summary>
        /// Releases the Spine character when the box is disabled and leaves the chores to Clear;
        /// the next SetRect creates a fresh character.
        /// </summary>
        private void OnDisable()
        {
            DestroySpineCharacter();
        }
        protected override void OnDestroy()
        {
            Clear();
        }
        public void Clear()
        {
            DestroySpineCharacter();
            Smart.Cleanup(ref cursorChore);
            Smart.Cleanup(ref tweenChore);
        }
        public void SetText(string text_, float fontSizeRate = 1)
        {
            text.SetText(text_);
            text.fontSize = Mathf.RoundToInt(FONT_SIZE_BASE * fontSizeRate);
        }
        /// <summary>
        /// The scale is reset first because ResizeSpineCharacter measures the mask in screen space,
        /// and that depends on this box's world scale. A box left at a zero or partial tween scale
        /// would measure wrong. SetCharacter must run before SetTextSize, which reads the
        /// character's right offset after the width is set.
        /// </summary>
        public void SetRect(float x, float y)
        {
            tr.sizeDelta = new Vector2(x, y);
            tr.localScale = Vector3.one;
            SetCharacter();
            SetTextSize();
        }

        /// <summary>
        /// Same sizing as SetRect, but the character area collapses to zero width and any Spine
        /// character is destroyed, so the text gets that width.
        /// </summary>
        public void SetRectWithoutCharacter(float x, float y)
        {
            tr.sizeDelta = new Vector2(x, y);
            tr.localScale = Vector3.one;
            HideCharacter();
            SetTextSize();
        }

        /// <summary>
        /// Turning the blink on restarts the bob loop from the rest position; turning it off only
        /// hides the cursor image.
        /// </summary>
        public void SetCursorBlink(bool flag)
        {
            if (flag == false)
            {
                cursorImage.SetActive(false);
                return;
            }

            Smart.Cleanup(ref cursorChore);
            cursorChore = Chore.Execute(CursorChore);
        }

        /// <summary>
        /// Scales the box from zero to full size; PlayTweenYield runs the same tween and lets a
        /// calling coroutine wait until it finishes.
        /// </summary>
        public void PlayTween()
        {
            tweenChore = Chore.Execute<TweenAnimation.Data>(TweenAnimation.Play, BuildTweenData());
        }

        public IEnumerator PlayTweenYield()
        {
            tweenChore = Chore.Execute<TweenAnimation.Data>(TweenAnimation.Play, BuildTweenData());
            yield return tweenChore;
        }

        public void SetTouchEnable(bool flag)
        {
            touch.SetActive(flag);
        }

        public void SetCharacterSortingOrder(int order)
        {
            if (compositeSpineCharacter == null)
                return;
            compositeSpineCharacter.SortingOrder = order;
        }

        /// <summary>
        /// The y value reproduces the current sizeDelta.y (offsetMax.y minus offsetMin.y), so only
        /// the width changes. Example: box height 200, offsetMin.y -20 and offsetMax.y 30 give a
        /// height of 250, a width of about 266.2, and sizeDelta.y stays 50.
        /// </summary>
        private void SetCharacter()
        {
            float height = tr.rect.height - character.offsetMin.y + character.offsetMax.y;
            float width = height * TUTORIAL_CHARACTER_RATIO;
            character.sizeDelta = new Vector2(width, height - tr.rect.height);
            CreateSpineCharacter();
            ResizeSpineCharacter();
        }

        /// <summary>
        /// Keeps the vertical size as SetCharacter does but sets the width to zero, so SetTextSize
        /// gives the text the room the character would take.
        /// </summary>
        private void HideCharacter()
        {
            float height = tr.rect.height - character.offsetMin.y + character.offsetMax.y;
            character.sizeDelta = new Vector2(0, height - tr.rect.height);
            DestroySpineCharacter();
        }

        /// <summary>
        /// Width is the box width minus the character's right offset and a fixed 40, plus the
        /// text's own right offset; the height is kept. Example: box 600, character offsetMax.x 170
        /// and text offsetMax.x -10 give 380.
        /// </summary>
        private void SetTextSize()
        {
            float width = tr.rect.width - character.offsetMax.x - 40f + textTr.offsetMax.x;
            textTr.sizeDelta = new Vector2(width, textTr.offsetMax.y - textTr.offsetMin.y);
        }

        /// <summary>
        /// Loops without end. The cursor drops 5 units with a quartic ease-in over half the period,
        /// then rises back with a quartic ease-out, until the chore is cleaned up; frame time
        /// drives both timers.
        /// </summary>
        private IEnumerator CursorChore()
        {
            cursorImage.SetActive(true);
            cursorImage.localPosition = Vector3.zero;

            while (true)
            {
                TimeTracker timeTracker = TimeTracker.Create(CURSOR_TWEEN_TIME * 0.5f, ClockType.UnityFrameTime);

                while (!timeTracker.IsIntervalOver)
                {
                    float t = Easing.QuartIn(timeTracker.IntervalRate01);
                    cursorImage.localPosition = Vector3.LerpUnclamped(Vector3.zero, Vector3.down * 5f, t);
                    yield return WaitFor.Update();
                }

                timeTracker = TimeTracker.Create(CURSOR_TWEEN_TIME * 0.5f, ClockType.UnityFrameTime);

                while (!timeTracker.IsIntervalOver)
                {
                    float t = Easing.QuartOut(timeTracker.IntervalRate01);
                    cursorImage.localPosition = Vector3.LerpUnclamped(Vector3.down * 5f, Vector3.zero, t);
                    yield return WaitFor.Update();
                }

            }
        }

        /// <summary>
        /// Animates this object's RectTransform scale from zero to one over 0.5 seconds with a
        /// back-out ease, which briefly passes full size before it settles.
        /// </summary>
        private TweenAnimation.Data BuildTweenData()
        {
            return new TweenAnimation.Data()
            {
                RectTr = GetComponent<RectTransform>()
                , AnimType = TweenAnimation.AnimationType.Scale
                , EasingFunc = Easing.BackOut
                , ScaleFrom = Vector3.zero
                , ScaleTo = Vector3.one
                , Duration = TEXTBOX_SCALE_TWEEN_TIME
            };
        }

        /// <summary>
        /// Destroying first means at most one character is held in compositeSpineCharacter. The
        /// animation is picked right away from the current text, so SetText has to be called before
        /// SetRect.
        /// </summary>
        private void CreateSpineCharacter()
        {
            DestroySpineCharacter();
            compositeSpineCharacter = UICharacterManager.Create(TutorialCharacterId, Vector3.one, Vector3.zero, false, 900, character, true);
            compositeSpineCharacter.SetClippingAttachment(true, "upper-pelvis-clipping");
            SetSpineAnimation();
        }

        private void DestroySpineCharacter()
        {
            if (compositeSpineCharacter == null)
                return;

            UICharacterManager.Cleanup(compositeSpineCharacter);
            compositeSpineCharacter = null;
        }

        /// <summary>
        /// Scales the mask so its on-screen size becomes twice the character area and places the
        /// mask at the area's top-left. It then scales the character in proportion and moves it so
        /// its pelvis bone sits at the mask's bottom centre. The mask scale is multiplied by target
        /// size over measured size, so repeated calls land on the same scale rather than
        /// compounding.
        /// </summary>
        private void ResizeSpineCharacter()
        {
            if (compositeSpineCharacter == null)
                return;

            Canvas canvas = this.GetComponentInParent<Canvas>();
            SpriteRenderer maskSpriteRenderer = characterMask.GetComponent<SpriteRenderer>();
            var maskScreenRect = cameraUI.WorldToScreenPoint(maskSpriteRenderer.bounds.max)
                                    - cameraUI.WorldToScreenPoint(maskSpriteRenderer.bounds.min);
            // Dividing by the canvas scale factor turns screen pixels into canvas units, the same
            // units as character.rect.
            maskScreenRect = maskScreenRect / canvas.scaleFactor;

            // Example: the mask measures 100 by 50 units and the character area is 150 by 200, so
            // resize is (3, 8) and a mask scale of (25, 40) becomes (75, 320).
            Vector2 resize = new Vector2(character.rect.size.x / maskScreenRect.x, character.rect.size.y / maskScreenRect.y) * 2;

            characterMask.localScale = new Vector3(characterMask.localScale.x * resize.x, characterMask.localScale.y * resize.y, characterMask.localScale.z);
            characterMask.localPosition = new Vector3(-1 * character.rect.size.x / 2, character.rect.size.y / 2, characterMask.localPosition.z);

            // With a mask x scale of 75, scaleRate is 75 / 2 / 25 = 1.5, which gives a character
            // scale of 52.5 and an x nudge of 10.5.
            float scaleRate = characterMask.localScale.x / 2 / CHARACTER_MASK_DEFAULT_SCALE.x;
            compositeSpineCharacter.Tr.localScale = new Vector3(CHARACTER_DEFAULT_SCALE.x * scaleRate, CHARACTER_DEFAULT_SCALE.y * scaleRate, CHARACTER_DEFAULT_SCALE.z);

            // The screen-space gap from the pelvis bone to the bottom centre of the rescaled mask,
            // converted to canvas units, is added to the character's local position.
            Vector3 worldPos = compositeSpineCharacter.GetBonePosition("pelvis");
            Vector3 screenPos = cameraUI.WorldToScreenPoint(worldPos);
            Vector3 maskPos = cameraUI.WorldToScreenPoint(new Vector2(maskSpriteRenderer.bounds.center.x, maskSpriteRenderer.bounds.min.y));
            Vector3 gap = (maskPos - screenPos) / canvas.scaleFactor;

            const float adjustTutorialGapX = 7.0f;
            float adjustTutorialGap = (adjustTutorialGapX) * scaleRate;

            compositeSpineCharacter.Tr.localPosition = new Vector3(compositeSpineCharacter.Tr.localPosition.x + gap.x + adjustTutorialGap, compositeSpineCharacter.Tr.localPosition.y + gap.y, compositeSpineCharacter.Tr.localPosition.z);
        }
        /// <summary>
        /// The first substring group is tested first, so text matching both groups plays the clap.
        /// The two reaction clips play once and then queue a looping standing clip; any other text
        /// loops standing directly.
        /// </summary>
        private void SetSpineAnimation()
        {
            if (text.text.Contains("와!") || text.text.Contains("환상") || text.text.Contains("굉장") || text.text.Contains("대단"))
            {
                compositeSpineCharacter.Play(CharacterAnimation.GetClipName(CharacterAnimation.AnimType.Clapping), false);
                compositeSpineCharacter.QueueAtTail(CharacterAnimation.GetClipName(CharacterAnimation.AnimType.Standing), true, 0);
            }
            else if (text.text.Contains("훌륭") || text.text.Contains("휼륭") || text.text.Contains("좋아") || text.text.Contains("멋져"))
            {
                compositeSpineCharacter.Play(CharacterAnimation.GetClipName(CharacterAnimation.AnimType.Joy1), false);
                compositeSpineCharacter.QueueAtTail(CharacterAnimation.GetClipName(CharacterAnimation.AnimType.Standing), true, 0);
            }
            else
            {
                compositeSpineCharacter.Play(CharacterAnimation.GetClipName(CharacterAnimation.AnimType.Standing), true);
            }
        }
    }
}
