/*
 * Shows a text dialog whose prefab and a named inner parent are chosen by the caller, and replaces
 * characters placed under that parent with the UICharacterManager. Show stores the title, content,
 * button label and both names before DialogModule.Show, since OnSetup reads them. OnSetup finds
 * the buttons, sets the OK label and builds the characters one sort order above the dialog canvas.
 * OnCleanup releases the characters and destroys the dialog object before base cleanup runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Melvezo;

using MT.Common;
using MT.Model;

namespace MT
{
    // 캐릭터가 배치된 프리팹을 출력하는 다이얼로그
    public class CharacterReplacePrefabDialog : TextDialogBase
    {
        #region SceneObject
        [SceneObject("UIRoot/DialogCanvas")]
        Canvas dialogCanvas;
        
        protected RectTransform OkButtonTr;
        protected Text OkButtonText;

        protected RectTransform CloseButtonTr;
        #endregion

        /// <summary>
        /// Filled by ProcessCharacterReplace in SetupPrefab and released in CleanupPrefab.
        /// </summary>
        Dictionary<string, CompositeSpineCharacter> characters = new Dictionary<string, CompositeSpineCharacter>();

        string prefabName;
        string parentName;

        /// <summary>
        /// Returns the caller's prefab name, so the dialog module loads whatever prefab Show
        /// received.
        /// </summary>
        public override string PrefabName { get { return prefabName; } }

        public string OkButton { get; protected set; }

        #region Setup / Cleanup
        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            OkButtonTr = Tr.FindChildByPath<RectTransform>("OkButton");
            OkButtonTr = Tr.FindChildByPath<RectTransform>("OkButton");
            OkButtonText = Tr.FindChildByPath<Text>("OkButton/Text");
            CloseButtonTr = Tr.FindChildByPath<RectTransform>("CloseButton");
            
            OkButtonText.SetText(OkButton);

            SetupPrefab();

            return true;
        }

        protected override void OnCleanup()
        {
            CleanupPrefab();

            base.OnCleanup();
        }
        #endregion

        #region Event Handling
        [Handler("./OkButton")]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./CloseButton")]
        void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            // Cancels with the Close type.
            Cancel(DialogCancelType.Close);
        }
        #endregion

        #region Show Dialog
        public static CharacterReplacePrefabDialog Show(string content, string ok,  string prefabName_, string parentName_, DialogOptions options = DialogOptions.AutoClose)
        {
            // Same as the full overload with an empty title.
            return Show(string.Empty, content, ok, prefabName_, parentName_, options);
        }
         
        public static CharacterReplacePrefabDialog Show(string title, string content, string ok, string prefabName_, string parentName_, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new CharacterReplacePrefabDialog
            {
                Title = title,
                Content = content,
                Options = options,
                OkButton = ok,
                prefabName = prefabName_,
                parentName = parentName_,
            };

            DialogModule.Show(dialog);

            return dialog;
        }
        #endregion

        #region Prefab
        void SetupPrefab()
        {
            // One above the dialog canvas, so the replaced characters draw over it.
            int sortOrder = dialogCanvas.sortingOrder + 1;
            // parentName is a child path relative to the dialog root.
            RectTransform parent = Tr.FindChildByPath<RectTransform>(parentName); 
            UICharacterManager.ProcessCharacterReplace(Tr, parent, dialogCanvas, sortOrder, characters);
        }

        void CleanupPrefab()
        {
            var characterList = characters.Values.ToList();
            for (int i = characterList.Count - 1; i >= 0; i--)
            {
                UICharacterManager.Cleanup(characterList[i]);
            }

            // The dialog object is destroyed and Tr nulled here, before base.OnCleanup runs.
            GameObjectEx.Destroy(Tr.gameObject);
            Tr = null;
        }
        #endregion
    }
}
