/*
 * Shows a two-page evaluation dialog whose button flow depends on IsTypeA, which Show sets before
 * the dialog is set up. On page 0, OK confirms. In type A, Cancel moves to page 1 instead of
 * closing, and an OK on page 1 cancels. Outside type A, the close button is shown and both Cancel
 * and Close cancel. The two characters are shown with fixed costumes during the in-animation and
 * hidden during the out-animation.
 */
namespace MT
{
    using System.Collections;
    using Melvezo;
    using MT.Common;
    using MT.Model;
    using UnityEngine;
    using UnityEngine.UI;

    public class EvaluationDialog : Dialog
    {
        public override string PrefabName => "UI/EvaluationDialog";

        /// <summary>
        /// Read by OnSetup and by the handlers, so it has to be set before DialogModule.Show;
        /// Show's object initializer does this.
        /// </summary>
        public bool IsTypeA;

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            this.dialog0 = Tr.FindChildByPath<RectTransform>("Dialog_0");
            this.dialog1 = Tr.FindChildByPath<RectTransform>("Dialog_1");
            this.closeButton = Tr.FindChildByPath<RectTransform>("CloseButton");

            dialog0.SetActive(true);
            dialog1.SetActive(false);
            // The close button is shown only outside type A.
            closeButton.SetActive(!IsTypeA);

            uiCharacterEffect = new UICharacterEffect();
            uiCharacterEffect.Setup();

            // The dialog itself draws at dialog canvas order + 2, and ShowCharacter places the
            // characters at + 1, so the characters sit between the dialog canvas and this dialog.
            Tr.GetComponent<Canvas>().sortingOrder = canvas.sortingOrder + 2;

            return true;
        }

        protected override void OnCleanup()
        {
            if (uiCharacterEffect != null)
                uiCharacterEffect.Cleanup();

            base.OnCleanup();
        }

        [Handler("./OkButton")]
        private void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            // Page 0 being active means the user is still on the first question; any other state
            // is page 1, where OK closes as a cancel.
            if (dialog0.GetActiveSelf())
            {
                Confirm(DialogConfirmType.Ok);
            }
            else
            {
                Cancel(DialogCancelType.Cancel);
            }
        }

        [Handler("./CancelButton")]
        private void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            // In type A, Cancel only switches to page 1, so pressing it again while on page 1
            // leaves the dialog open.
            if (IsTypeA)
            {
                dialog0.SetActive(false);
                dialog1.SetActive(true);
            }
            else
            {
                Cancel(DialogCancelType.Cancel);
            }
        }

        [Handler("./CloseButton")]
        private void Handler_CloseButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            // In type A, Close switches pages only from page 0; from page 1, or outside type A, it
            // cancels.
            if (IsTypeA && dialog0.GetActiveSelf())
            {
                dialog0.SetActive(false);
                dialog1.SetActive(true);
            }
            else
            {
                Cancel(DialogCancelType.Cancel);
            }
        }

        public static EvaluationDialog Show(bool isTypeA, DialogOptions options = DialogOptions.AutoClose)
        {
            var dlg = new EvaluationDialog
            {
                IsTypeA = isTypeA,
                Options = options
            };

            DialogModule.Show(dlg);
            return dlg;
        }

        protected override IEnumerator InAnimation()
        {
            // The character chore is started without waiting, so it runs alongside the base
            // in-animation.
            characterChore = Chore.Execute(ShowCharacter);
            yield return base.InAnimation();
        }

        protected override IEnumerator OutAnimation()
        {
            characterChore = Chore.Execute(HideCharacter);
            yield return base.OutAnimation();
        }

        [SceneObject("UIRoot/DialogCanvas")]
        private Canvas canvas;

        private const float CHARACTER_ANIMATION_DELAY = 0.2f;

        private RectTransform dialog0;
        private RectTransform dialog1;
        private RectTransform closeButton;

        [Managed]
        private Chore characterChore;
        private UICharacterEffect uiCharacterEffect;

        //// Private

        private IEnumerator ShowCharacter()
        {
            if (this.uiCharacterEffect != null)
            {
                yield return WaitFor.GameSeconds(CHARACTER_ANIMATION_DELAY);

                var ratio = (float)Screen.width / Screen.height;
                // The x offset scales with aspect ratio. At 1.6 it is 130. At 1920×1080 (ratio ≈
                // 1.778) it is 130 + 0.178 × 200 ≈ 165.6. The right character uses the mirrored
                // value.
                var position = 130f + (ratio - 1.6f) * 200f;
                var message = new UICharacterEffect.Show
                {
                    SortingOrder = canvas.sortingOrder + 1,
                    LeftCharacterPosition = new Vector3(position, -270f),
                    RightCharacterPosition = new Vector3(-position, -270f),
                };
                // Each side gets three fixed costume items, looked up by unique key.
                message.LeftCostumes.Add(CostumeItem.FromUniqueKey("Cosmetic/jamie/CasualA"));
                message.LeftCostumes.Add(CostumeItem.FromUniqueKey("Jacket/jamie/147"));
                message.LeftCostumes.Add(CostumeItem.FromUniqueKey("Pants/jamie/148"));
                message.RightCostumes.Add(CostumeItem.FromUniqueKey("Cosmetic/jerome/Default"));
                message.RightCostumes.Add(CostumeItem.FromUniqueKey("Jacket/jerome/164"));
                message.RightCostumes.Add(CostumeItem.FromUniqueKey("Pants/jerome/165"));
                message.Dispatch();

                yield return WaitFor.Message<UICharacterEffect.Shown>();

                // The one-shot animations play first, then both characters fall back to looping
                // Standing.
                new UICharacterEffect.Animation
                {
                    LeftCharacter = CharacterAnimation.AnimType.Change,
                    RightCharacter = CharacterAnimation.AnimType.Change5,
                    LeftAnimationLoop = CharacterAnimation.AnimType.Standing,
                    RightAnimationLoop = CharacterAnimation.AnimType.Standing
                }.Dispatch();
            }
        }

        private IEnumerator HideCharacter()
        {
            if (this.uiCharacterEffect == null)
                yield break;

            // Hide is dispatched without waiting for Hidden, so the base out-animation is not held
            // up.
            new UICharacterEffect.Hide().Dispatch();
        }
    }
}
