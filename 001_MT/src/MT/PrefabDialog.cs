/*
 * A general dialog that loads whatever prefab name it is given and maps the prefab's standard
 * buttons to results. OkButton confirms with Ok, OtherButton and ShareButton both confirm with
 * Other, CancelButton cancels with Cancel, and CloseButton cancels with Close. Callers wait on the
 * returned dialog to find out which result was chosen.
 */
using UnityEngine;
using Melvezo;


namespace MT
{
    public class PrefabDialog : Dialog
    {
        #region //data

        #endregion

        #region //get set

        /// <summary>
        /// Set only through Show, and returned by PrefabName when the prefab is loaded.
        /// </summary>
        private string prefabName;
        public override string PrefabName { get { return prefabName; } }

        #endregion

        #region //public override func

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            return true;
        }
        #endregion

        #region //event
        [Handler("./OkButton")]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        /// <summary>
        /// OkButton is handled for both Clicked and PointerClicked, and both give the same Ok
        /// result.
        /// </summary>
        [Handler("./OkButton")]
        void Handler_OkButton_Pointer(InputAssistant.PointerClicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./OtherButton")]
        void Handler_OtherButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Other);
        }

        /// <summary>
        /// Shares the Other result with OtherButton, so a caller cannot tell these two buttons
        /// apart.
        /// </summary>
        [Handler("./ShareButton")]
        void Handler_ShareButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Other);
        }

        [Handler("./CancelButton")]
        void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Cancel);
        }

        [Handler("./CloseButton")]
        void Handler_CloseButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Close);
        }
        #endregion

        #region //static func
        public static PrefabDialog Show(string prefabName, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new PrefabDialog() { Options = options, prefabName = prefabName };
            DialogModule.Show(dialog);
            return dialog;
        }

        /// <summary>
        /// Same as the other Show, but also sets PopupOpenSound. It returns the base Dialog type.
        /// </summary>
        public static Dialog Show(string prefabName, string popupOpenSound, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new PrefabDialog() { Options = options, prefabName = prefabName, PopupOpenSound = popupOpenSound };
            DialogModule.Show(dialog);
            return dialog;
        }
        #endregion
    }
}
