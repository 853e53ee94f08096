/*
 * Shows a chapter-start banner with the chapter number and bracketed chapter name, closing itself
 * after 4.5 seconds. The in and out animations only play a jingle (in) and toggle the root object
 * and IsOpened, without calling the base animations.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Melvezo;

using UnityEngine.Events;
using MT.Common;
using MT.Model;


namespace MT
{
    public class ChapterStartDialog : Dialog
    {
        /// <summary>
        /// Passed as the AutoClose time in Show.
        /// </summary>
        private const float DIALOG_SURVIVAL_DURATION = 4.5f;

        public override string PrefabName { get { return "UI/ChapterStartDialog"; } }

        public string ChapterName { get; protected set; }
        public int ChapterNum { get; protected set; }

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);
            SetupDialog();
            return true;
        }

        public static ChapterStartDialog Show(string chapterName, int chapterNum, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new ChapterStartDialog
            {
                ChapterName = chapterName,
                ChapterNum = chapterNum,
                Options = options,
                AutoClose = DIALOG_SURVIVAL_DURATION,
            };

            DialogModule.Show(dialog);

            return dialog;
        }

        protected override IEnumerator InAnimation()
        {
            SoundModule.PlaySound("DayStart_jingle");

            Tr.SetActive(true);
            IsOpened = true;

            yield return null;
        }

        protected override IEnumerator OutAnimation()
        {
            Tr.SetActive(false);
            IsOpened = false;

            yield return null;
        }

        void SetupDialog()
        {
            // The number goes into the "Num" child of whichever localized title variant the
            // selector reports. If none is selected, the number is skipped but the name is still
            // set. Example: name "Forest" gives "[Forest]".
            var selectorGo = Tr.FindChildByPath<UILocalizeSelector>("chapter_start/TitleText").GetSelectedGameObject();

            if (selectorGo != null)
            {
                var text = selectorGo.FindChildByName<Text>("Num");
                text.SetText(ChapterNum.ToString());
            }

            var chapterNameText = Tr.FindChildByPath<Text>("chapter_start/ChapterTitle");
            chapterNameText.SetText(string.Format("[{0}]", ChapterName));
        }
    }
}
