/*
 * Offers the player a gold-priced continue and shows the cost, the progress of two objectives and
 * up to three bonus boosters. The static Show method fills the display properties from its
 * arguments and hands the dialog to DialogModule. OnSetup, which runs afterwards, picks the prefab
 * by stage difficulty, looks up the child components and fills them from those properties. On a
 * cancel click the dialog may first show an info bubble with a localized message and stay open,
 * closing only on a later click. OutAnimation hides that bubble before the base exit animation
 * plays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Melvezo;

namespace MT
{
    // Shown after the player fails stage.
    public class StageContinueDialog : Dialog
    {
        /// <summary>
        /// These injected dependencies are read only by the cancel handler, to decide whether to
        /// show the info bubble before closing.
        /// </summary>
        [Injection]
        private NonstopEventDataManager nonstopEventDataManager;
        [Injection]
        private ButterflyCollectingEventModule butterflyCollectingEventModule;
        [Injection]
        private StageData stageData;

        /// <summary>
        /// Stays null until OnSetup picks a prefab path, so PrefabName has no value before setup.
        /// </summary>
        private string prefabName;
        public override string PrefabName
        {
            get { return prefabName; }
        }
		
        // Display Attributes
        public int ContinueGold { get; protected set; }
        /// <summary>
        /// Show fills the Objective1 properties from summary.Results[0] and the Objective2
        /// properties from Results[1]; OnSetup reads them.
        /// </summary>
        public ObjectiveInfo Objective1 { get; protected set; }
        public bool Objective1Completed { get; protected set; }
        public int Objective1Count { get; protected set; }
        public ObjectiveInfo Objective2 { get; protected set; }
        public bool Objective2Completed { get; protected set; }
        public int Objective2Count { get; protected set; }
        /// <summary>
        /// Can be null or hold any number of entries; only the first three get a slot in the UI.
        /// </summary>
        public BoosterType[] BonusBoosters { get; protected set; }
        public StagePlayInfo PlayInfo { get; protected set; }

        // Components References
        protected Text GoldValueText;
        protected RectTransform Objective1Tr;
        protected Image Objective1Image;
        protected RectTransform Objective1CompletedMark;
        protected RectTransform Objective1CountBg;
        protected Text Objective1CountText;
        protected RectTransform Objective2Tr;
        protected Image Objective2Image;
        protected RectTransform Objective2CompletedMark;
        protected RectTransform Objective2CountBg;
        protected Text Objective2CountText;
        protected RectTransform BonusPlusTr;
        protected RectTransform BonusBooster1Tr;
        protected Image BonusBooster1Image;
        protected RectTransform BonusBooster2Tr;
        protected Image BonusBooster2Image;
        protected RectTransform BonusBooster3Tr;
        protected Image BonusBooster3Image;

        // additional components
        InfoBubble infoBubble = new InfoBubble();

        protected override bool OnSetup(RectTransform parentTr)
        {
            // PlayInfo must already be assigned here; Show does this in the object initializer
            // before the dialog reaches DialogModule.
            if (PlayInfo.IsDifficultStage()) {
                prefabName = "UI/HardStageContinueDialog";
            } else {
                prefabName = "UI/StageContinueDialog";
            }
            // The prefab name is chosen before base.OnSetup so PrefabName already holds the path
            // while the base setup runs; Tr is read only after this call.
            base.OnSetup(parentTr);

            // These lookup paths must exist in both the normal and the hard prefab, since either
            // one can be loaded.
            GoldValueText = Tr.FindChildByPath<Text>("OkButton/GoldValueText");

            // Objective 1
            Objective1Tr = Tr.FindChildByPath<RectTransform>("ObjectiveGroup/Objective1");
            Objective1Image = Objective1Tr.GetComponent<Image>();
            Objective1CompletedMark = Objective1Tr.FindChildByName<RectTransform>("CompletedMark");
            Objective1CountBg = Objective1Tr.FindChildByName<RectTransform>("Count");
            Objective1CountText = Objective1CountBg.FindChildByName<Text>("Text");

            // Objective 2
            Objective2Tr = Tr.FindChildByPath<RectTransform>("ObjectiveGroup/Objective2");
            Objective2Image = Objective2Tr.GetComponent<Image>();
            Objective2CompletedMark = Objective2Tr.FindChildByName<RectTransform>("CompletedMark");
            Objective2CountBg = Objective2Tr.FindChildByName<RectTransform>("Count");
            Objective2CountText = Objective2CountBg.FindChildByName<Text>("Text");

            BonusPlusTr = Tr.FindChildByPath<RectTransform>("BonusGroup/BonusPlus");
            BonusBooster1Tr = Tr.FindChildByPath<RectTransform>("BonusGroup/BonusBoosterGroup/BonusBooster1");
            BonusBooster1Image = BonusBooster1Tr.FindChildByName<Image>("BoosterImage");

            BonusBooster2Tr = Tr.FindChildByPath<RectTransform>("BonusGroup/BonusBoosterGroup/BonusBooster2");
            BonusBooster2Image = BonusBooster2Tr.FindChildByName<Image>("BoosterImage");

            BonusBooster3Tr = Tr.FindChildByPath<RectTransform>("BonusGroup/BonusBoosterGroup/BonusBooster3");
            BonusBooster3Image = BonusBooster3Tr.FindChildByName<Image>("BoosterImage");

            // Setup UI
            GoldValueText.SetText(ContinueGold.ToString());

            // objective
            if (Objective1.ObjectiveType != Common.ObjectiveType.None)
            {
                // A completed objective shows its mark and hides its count. An unfinished one with
                // RemainCount 5 hides the mark and shows "5".
                Objective1Tr.SetActive(true);
                Objective1Image.sprite = Objective.GetSprite(Objective1);
                Objective1CompletedMark.SetActive(Objective1Completed);
                Objective1CountBg.SetActive(!Objective1Completed);
                if (Objective1Completed == false)
                {
                    Objective1CountText.SetText(Objective1Count.ToString());
                }
            }
            else
            {
                Objective1Tr.SetActive(false);
            }

            // Same handling as objective 1; an objective of type None hides its whole slot.
            if (Objective2.ObjectiveType != Common.ObjectiveType.None)
            {
                Objective2Tr.SetActive(true);
                Objective2Image.sprite = Objective.GetSprite(Objective2);
                Objective2CompletedMark.SetActive(Objective2Completed);
                Objective2CountBg.SetActive(!Objective2Completed);
                if (Objective2Completed == false)
                {
                    Objective2CountText.SetText(Objective2Count.ToString());
                }
            }
            else
            {
                Objective2Tr.SetActive(false);
            }

            // The plus sign appears only when at least one bonus booster exists, matching whether
            // the first booster slot is shown.
            BonusPlusTr.SetActive(BonusBoosters != null && BonusBoosters.Length > 0);
            if (BonusBoosters != null && BonusBoosters.Length > 0)
            {
                BonusBooster1Tr.SetActive(true);
                BonusBooster1Image.sprite = GetBoosterSprite(BonusBoosters[0]);
            }
            else
            {
                BonusBooster1Tr.SetActive(false);
            }

            // Each slot is shown only if the array reaches its index. With two boosters, slots 1
            // and 2 show and slot 3 is hidden; entries past the third are ignored.
            if (BonusBoosters != null && BonusBoosters.Length > 1)
            {
                BonusBooster2Tr.SetActive(true);
                BonusBooster2Image.sprite = GetBoosterSprite(BonusBoosters[1]);
            }
            else
            {
                BonusBooster2Tr.SetActive(false);
            }

            if (BonusBoosters != null && BonusBoosters.Length > 2)
            {
                BonusBooster3Tr.SetActive(true);
                BonusBooster3Image.sprite = GetBoosterSprite(BonusBoosters[2]);
            }
            else
            {
                BonusBooster3Tr.SetActive(false);
            }

            // The bubble is set up once the UI is filled, so the cancel handler can show it.
            infoBubble.Setup();

            return true;
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();

            // Releases the bubble after the base cleanup, pairing with the Setup call in OnSetup.
            infoBubble.Cleanup();
        }

        /// <summary>
        /// Confirms with Ok; whatever happens next is left to the code that receives the dialog
        /// result.
        /// </summary>
        [Handler("./OkButton")]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./CloseButton", ChoreScheme.SingleManaged)]
        IEnumerator Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            // The nonstop warning applies only on a nonstop stage, while that event's status is on
            // and its current progress level is above zero.
            var alertNonstopEvent = PlayInfo.IsNonstopStage() && nonstopEventDataManager.EventStatus && 0 < nonstopEventDataManager.CurrentProgress.Level;
            // The butterfly warning applies only on a main stage, while the collecting event is
            // active and at least one butterfly was used on this stage.
            var alertButterflyCollectingEvent = PlayInfo.Kind == Protocol.StageKind.Main && butterflyCollectingEventModule.IsEventActivated() && 0 < stageData.UsedButterflyCountOnStage;
            if (alertNonstopEvent || alertButterflyCollectingEvent)
            {
                // When the bubble is already visible, this block is skipped and the click falls
                // through to Cancel. So the first click only warns and the next click closes.
                if (infoBubble.IsVisible == false)
                {
                    var characterEffect = EntitySystem.Get<UICharacterEffect>();
                    // The bubble is placed at a fixed offset from the head bone of the left
                    // character in the UI character effect.
                    var bubblePos = characterEffect.GetLeftChracterBonePosition("head") + new Vector3(0.16f, 0.38f);
                    // When both warnings apply, one combined message is shown; otherwise the
                    // message for the single warning that holds is used.
                    if (alertNonstopEvent && alertButterflyCollectingEvent)
                    {
                        infoBubble.Show(bubblePos, Model.I18N.GetText("desc_butterflyLosing_3"));
                    }
                    else if (alertButterflyCollectingEvent)
                    {
                        infoBubble.Show(bubblePos, Model.I18N.GetText("desc_butterflyLosing_1"));
                    }
                    else
                    {
                        infoBubble.Show(bubblePos, Model.I18N.GetText("studioStageFail_2"));
                    }

                    // After the short wait the handler returns without cancelling, so the dialog
                    // stays open.
                    yield return WaitFor.Seconds(0.2f);
                    yield break;
                }
            }
            
            Cancel(DialogCancelType.Cancel);
            yield break;
        }
        
        /// <summary>
        /// A visible bubble is hidden and given 0.2 seconds before the base exit animation plays.
        /// </summary>
        protected override IEnumerator OutAnimation()
        {
            if (infoBubble.IsVisible)
            {
                infoBubble.Hide();
                yield return WaitFor.Seconds(0.2f);
            }
            
            yield return base.OutAnimation();
        }

        /// <summary>
        /// summary.Results must have at least two entries, because indices 0 and 1 are read without
        /// a check. Options defaults to AutoClose.
        /// </summary>
        public static StageContinueDialog Show(
            int continueGold, ObjectiveSummary summary,
            BoosterType[] bonusBoosters,
            StagePlayInfo playInfo,
            DialogOptions options = DialogOptions.AutoClose
        )
        {
            var dialog = new StageContinueDialog
            {
                ContinueGold = continueGold,
                Objective1 = summary.Results[0].Info,
                Objective1Completed = summary.Results[0].IsCompleted,
                Objective1Count = summary.Results[0].RemainCount,
                Objective2 = summary.Results[1].Info,
                Objective2Completed = summary.Results[1].IsCompleted,
                Objective2Count = summary.Results[1].RemainCount,
                BonusBoosters = bonusBoosters,
                PlayInfo = playInfo,
                Options = options
            };

            // Setup happens after this hand-off, so every property must be assigned before this
            // call.
            DialogModule.Show(dialog);

            return dialog;
        }

        /// <summary>
        /// Maps a booster type to a sprite, loading it from Resources on each call.
        /// </summary>
        private Sprite GetBoosterSprite(BoosterType boosterType)
        {
            switch (boosterType)
            {
                case BoosterType.LineBomb:
                    return Resources.Load<Sprite>("Tile/Bomb_Horizontal");
                case BoosterType.RoundBomb:
                    return Resources.Load<Sprite>("Tile/Bomb_Round");
                case BoosterType.CubeBomb:
                    return Resources.Load<Sprite>("Tile/Bomb_Cube");
                case BoosterType.Eraser:
                    return Resources.Load<Sprite>("UI/eraser");
                case BoosterType.Scissors:
                    return Resources.Load<Sprite>("UI/scissors");
            }

            // A type with no case returns null, which leaves that booster slot's Image with no
            // sprite.
            return null;
        }
    }
}
