/*
 * Shared behaviour for a stage item button bound to a RectTransform at Setup. It finds optional
 * child decorations, keeps count, infinity, lock, disabled, mask, arrow and focus flags, and
 * redraws the decorations from those flags. Each protected setter stores its flag and calls
 * UpdateView, so subclasses change state through them. A click shows a lock or disabled tutorial,
 * cancels an active selection, waits on a buy request or activates the button, and Activated or
 * Deactivaed announces the change. A Cancel message, a UseFinished that used the item, and cleanup
 * all deactivate it.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// 스테이지 아이템(지우개, 가위, 망치) 버튼의 공통 처리.
    /// 탭하면 잠김/비활성 안내, 구매, 또는 사용 대기 상태로 전환한다.
    /// </summary>
    public abstract class ItemButton : ResettableEntity<RectTransform>
    {
        /// <summary>
        /// Dispatched from Activate with this button filled in; the same instance is reused for
        /// every dispatch.
        /// </summary>
        public class Activated : MessageBase
        {
            public ItemButton ItemButton;
        }

        public class Deactivaed : MessageBase
        {
            public ItemButton ItemButton;
        }

        protected abstract string LockedTutorial { get; }
        protected abstract string DisabledTutorial { get; }
        protected virtual string CharacterId { get { return null; } }

        protected abstract bool IsCancelable();
        protected abstract bool IsUsable();

        /// <summary>
        /// Set by the subclass. When stock is empty and this is null, a click plays the sound and
        /// does nothing else.
        /// </summary>
        protected RequestBase BuyRequest;

        public bool IsActivated { get; private set; }

        public int Count
        {
            get { return count; }
            protected set { count = value; UpdateView(); }
        }

        public bool IsInfinity
        {
            get { return isInfinity; }
            protected set { isInfinity = value; UpdateView(); }
        }

        public bool IsLocked
        {
            get { return isLocked; }
            protected set { isLocked = value; UpdateView(); }
        }

        public bool IsDisabled
        {
            get { return isDisabled; }
            protected set { isDisabled = value; UpdateView(); }
        }

        public bool IsMasked
        {
            get { return isMasked; }
            protected set { isMasked = value; UpdateView(); }
        }

        public bool ShowArrow
        {
            get { return showArrow; }
            protected set { showArrow = value; UpdateView(); }
        }

        public bool IsFocusing
        {
            get { return isFocusing; }
            protected set { isFocusing = value; UpdateView(); }
        }

        int count;
        bool isInfinity;
        bool isLocked;
        bool isDisabled;
        bool isMasked;
        bool showArrow;
        bool isFocusing;

        RectTransform rootTr;
        Text countText;
        RectTransform countTr;
        RectTransform infinityTr;
        RectTransform plusTr;
        RectTransform lockTr;
        RectTransform disabledTr;
        RectTransform selectedTr;
        RectTransform arrowTr;
        RectTransform focusingTr;
        Image maskImage;

        Activated activatedMsg = new Activated();
        Deactivaed deactivatedMsg = new Deactivaed();

        protected override bool OnSetup(RectTransform rootTr)
        {
            // Without a root, setup fails and UpdateView does nothing.
            if (rootTr == null)
                return false;

            this.rootTr = rootTr;
            countTr = rootTr.FindChildByPath<RectTransform>("Count");
            countText = rootTr.FindChildByPath<Text>("Count/Text");
            infinityTr = rootTr.FindChildByPath<RectTransform>("Infinity");
            plusTr = rootTr.FindChildByPath<RectTransform>("Plus");
            lockTr = rootTr.FindChildByPath<RectTransform>("Lock");
            disabledTr = rootTr.FindChildByPath<RectTransform>("Disabled");
            selectedTr = rootTr.FindChildByPath<RectTransform>("Selected");
            arrowTr = rootTr.FindChildByPath<RectTransform>("Arrow");
            focusingTr = rootTr.FindChildByPath<RectTransform>("Focusing");
            maskImage = rootTr.FindChildByPath<Image>("Mask");

            IsActivated = false;
            // These two are reset through the fields, so no redraw happens here.
            showArrow = false;
            isFocusing = false;
            return true;
        }

        protected override void OnCleanup()
        {
            // This runs while rootTr is still set, so the selected decoration is cleared and
            // Deactivaed is sent before the root is dropped.
            if (IsActivated)
                Deactivate();
            rootTr = null;
            BuyRequest = null;
        }

        [Handler(ChoreScheme.Single)]
        IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // Every click reaches this handler, so only clicks on this button's own root get
            // through.
            if (rootTr == null || msg.GameObject != rootTr.gameObject)
                yield break;

            // A masked button or disabled stage input swallows the click before the sound plays.
            if (IsMasked || StageInputModule.IsEnabled == false)
                yield break;

            SoundModule.PlaySound("ButtonClick");

            // The branches are checked in order: locked wins over disabled, and both show their
            // tutorial even when stock remains. An active button only turns off if the subclass
            // allows cancelling.
            if (IsLocked)
            {
                yield return ShowTutorial(LockedTutorial);
            }
            else if (IsDisabled)
            {
                yield return ShowTutorial(DisabledTutorial);
            }
            else if (IsActivated)
            {
                if (IsCancelable())
                    Deactivate();
            }
            else if (Count <= 0 && !IsInfinity)
            {
                // Reached when there is no stock and no infinite supply; instead of activating,
                // the click waits for the buy request's reply.
                if (BuyRequest != null)
                    yield return WaitFor.Reply(BuyRequest);
            }
            else if (IsUsable())
            {
                // Activation still needs stock or infinity, plus the subclass's IsUsable check.
                Activate();
            }
        }

        [Handler]
        void Handler(ItemModule.Cancel msg)
        {
            if (IsActivated)
                Deactivate();
        }

        [Handler]
        void Handler(ItemModule.UseFinished msg)
        {
            // Only a use that actually happened turns the button off; a use that did not happen
            // leaves it selected.
            if (IsActivated && msg.Used)
                Deactivate();
        }

        [Handler]
        void Handler(Focusing.FocusingUpdate msg)
        {
            // Fades the mask with the focusing effect's alpha without changing the mask flag.
            if (maskImage != null)
                maskImage.color = maskImage.color.OverrideAlpha(msg.Alpha);
        }

        [Handler]
        void Handler(Focusing.FocusingEnd msg)
        {
            IsMasked = false;
        }

        void Activate()
        {
            IsActivated = true;
            // Focusing is cleared through the field and the next line redraws it; the focusing
            // decoration is hidden while active anyway.
            isFocusing = false;
            UpdateView();
            activatedMsg.ItemButton = this;
            activatedMsg.Dispatch();
        }

        void Deactivate()
        {
            IsActivated = false;
            UpdateView();
            deactivatedMsg.ItemButton = this;
            deactivatedMsg.Dispatch();
        }

        IEnumerator ShowTutorial(string text)
        {
            TutorialTextBox.TutorialCharacterId = CharacterId;
            // The tutorial box is placed at this button's position. The character id is set before
            // showing it and reset to null after the dialog closes.
            var dialog = TutorialTextBoxDialog.Show(text, new Vector2(700f, 250f), rootTr.position, false);
            yield return dialog.WaitForClose();
            TutorialTextBox.TutorialCharacterId = null;
        }

        void UpdateView()
        {
            if (rootTr == null)
                return;

            // Example: unlocked, enabled, finite and count 0 shows only the plus badge. With count
            // 3 it shows the count badge reading 3. When locked, count, infinity and plus are
            // hidden and only the lock shows.
            var usable = !isLocked && !isDisabled;
            SetActive(countTr, usable && !isInfinity && 0 < count);
            if (countText != null)
                countText.SetText(count.ToString());
            SetActive(infinityTr, usable && isInfinity);
            SetActive(plusTr, usable && !isInfinity && count <= 0);
            SetActive(lockTr, isLocked);
            SetActive(disabledTr, !isLocked && isDisabled);
            SetActive(selectedTr, IsActivated);
            SetActive(arrowTr, showArrow);
            SetActive(focusingTr, isFocusing && !IsActivated);
            SetActive(maskImage, isMasked);
        }

        // 버튼 프리팹마다 없는 장식이 있을 수 있다
        static void SetActive(Component comp, bool value)
        {
            if (comp != null)
                comp.SetActive(value);
        }
    }
}
