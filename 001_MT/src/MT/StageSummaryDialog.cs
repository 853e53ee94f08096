/*
 * Shows a stage summary dialog with up to two objective slots, each with an icon and an optional
 * count badge. Show fills the objectives, the difficulty flag and the options on a new instance
 * and passes it to DialogModule. OnSetup then picks the prefab from the difficulty flag, finds the
 * slot widgets by child path and fills or hides each slot. The entry animation shows the dialog at
 * full scale and pauses for 0.4 seconds, and the exit animation folds it out and then hides it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;

namespace MT
{
    public class StageSummaryDialog : Dialog
    {
        /// <summary>
        /// Set only in OnSetup, so PrefabName returns null until setup begins.
        /// </summary>
        private string prefabName;

        public override string PrefabName
        {
            get { return prefabName; }
        }

        public ObjectiveInfo Objective1 { get; protected set; }
        public ObjectiveInfo Objective2 { get; protected set; }
        public bool IsDifficultStage { get; protected set; }

        protected UnityEngine.UI.Text TitleText;
        protected UnityEngine.UI.Text OkButtonText;

        protected RectTransform Item1Tr;
        protected RectTransform Objective1Tr;
        protected Image Objective1Image;
        protected RectTransform Objective1CountTr;
        protected UnityEngine.UI.Text Objective1CountText;

        protected RectTransform Item2Tr;
        protected RectTransform Objective2Tr;
        protected Image Objective2Image;
        protected RectTransform Objective2CountTr;
        protected UnityEngine.UI.Text Objective2CountText;


        #region Dialog

        protected override bool OnSetup(RectTransform parentTr)
        {
            // Chosen before base.OnSetup so that PrefabName already gives the hard or normal path
            // while the base setup runs.
            prefabName = IsDifficultStage ? "UI/HardStageSummaryDialog" : "UI/StageSummaryDialog";

            base.OnSetup(parentTr);

            // Tr is read only after base.OnSetup, and every lookup below depends on the prefab's
            // child layout.
            TitleText = this.Tr.FindChildByPath<UnityEngine.UI.Text>("TitleFrame/Text");
            OkButtonText = this.Tr.FindChildByPath<UnityEngine.UI.Text>("OkButton/Text");

            Item1Tr = this.Tr.FindChildByPath<RectTransform>("ObjectiveGroup/Item1");
            Objective1Tr = this.Item1Tr.FindChildByName<RectTransform>("Objective");
            Objective1Image = Objective1Tr.GetComponent<Image>();
            Objective1CountTr = this.Objective1Tr.FindChildByName<RectTransform>("CountFrame");
            Objective1CountText = this.Objective1CountTr.FindChildByName<UnityEngine.UI.Text>("CountText");

            Item2Tr = this.Tr.FindChildByPath<RectTransform>("ObjectiveGroup/Item2");
            Objective2Tr = this.Item2Tr.FindChildByName<RectTransform>("Objective");
            Objective2Image = Objective2Tr.GetComponent<Image>();
            Objective2CountTr = this.Objective2Tr.FindChildByName<RectTransform>("CountFrame");
            Objective2CountText = this.Objective2CountTr.FindChildByName<UnityEngine.UI.Text>("CountText");

            //Widgets
            if( this.Objective1.ObjectiveType != Common.ObjectiveType.None )
            {                
                this.Item1Tr.SetActive(true);

                this.Objective1Image.sprite = Objective.GetSprite( this.Objective1 );

                // The badge appears only for positive values; a value of 0 hides the frame, but
                // the text is still set to "0".
                this.Objective1CountTr.SetActive(this.Objective1.ObjectiveValue > 0);
                TextExForLocalize.SetText(this.Objective1CountText, Objective1.ObjectiveValue.ToString());
            }
            else
            {
                this.Item1Tr.SetActive(false);
            }
            // Same handling as the first slot, done independently, so either slot can be shown
            // alone.
            if (this.Objective2.ObjectiveType != Common.ObjectiveType.None)
            {
                this.Item2Tr.SetActive(true);
                
                this.Objective2Image.sprite = Objective.GetSprite(this.Objective2);

                this.Objective2CountTr.SetActive(this.Objective2.ObjectiveValue > 0);
                TextExForLocalize.SetText(this.Objective2CountText, Objective2.ObjectiveValue.ToString());
            }
            else
            {
                this.Item2Tr.SetActive(false);
            }

            return true;
        }
#endregion

        // static
        #region static

        public static StageSummaryDialog Show( ObjectiveInfo objective1, ObjectiveInfo objective2, bool isDifficultStage, DialogOptions options = DialogOptions.AutoClose | DialogOptions.NoBackground )
        {
            var dialog = new StageSummaryDialog
                                    {
                                        Objective1 = objective1,
                                        Objective2 = objective2,
                                        IsDifficultStage = isDifficultStage,
                                        Options = options,
                                    };
            DialogModule.Show(dialog);
            return dialog;
        }
        #endregion
        
        #region InAnimation/OutAnimation
        /// <summary>
        /// Scale is set straight to one, with no tween, and the 0.4 second wait only delays
        /// completion.
        /// </summary>
        protected override IEnumerator InAnimation()
        {
            this.Tr.SetActive(true);
            this.Tr.localScale = Vector3.one;
            yield return WaitFor.GameSeconds(0.4f);
        }

        protected override IEnumerator OutAnimation()
        {
            // Hiding happens after the fold-out finishes, so the object stays visible while it
            // animates.
            yield return DialogAnimation.FoldOut(this.Tr);
            this.Tr.SetActive(false);
        }
        #endregion
    }
}
