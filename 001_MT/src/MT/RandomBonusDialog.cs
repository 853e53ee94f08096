/*
 * Shows which random bonus was granted, either as a bonus turn count or as one of four bomb icons,
 * together with a normal or a high-value opening effect. Show stores the bonus type and hands the
 * dialog to DialogModule.Show, and OnSetup derives every visible element from that single value.
 * The in-animation runs 4.5 seconds past the base animation, while the out-animation simply hides
 * the root with no tween.
 */
using Melvezo;
using Spine;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using AnimationState = Spine.AnimationState;

namespace MT
{
    public class RandomBonusDialog : Dialog
    {
        public override string PrefabName => "UI/RandomBonusDialog";

        public BonusType BonusType { get; protected set; }

        // bonus turn
        protected Transform BonusTurnTr;
        protected Text BonusTurnText;

        // bonus bomb
        protected Transform BonusBombTr;
        protected Transform HomingBombTr;
        protected Transform LineBombTr;
        protected Transform RoundBombTr;
        protected Transform CubeBombTr;

        // effect
        protected Transform NormalBonusFx;
        protected Transform HighValueBonusFx;

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            BonusTurnTr = Tr.FindChildByPath("RewardBox/Item/BonusTurn");
            BonusTurnText = BonusTurnTr.FindChildByPath<Text>("Text");

            BonusBombTr = Tr.FindChildByPath("RewardBox/Item/BonusBomb");
            HomingBombTr = BonusBombTr.FindChildByPath("Homing");
            LineBombTr = BonusBombTr.FindChildByPath("Line");
            RoundBombTr = BonusBombTr.FindChildByPath("Round");
            CubeBombTr = BonusBombTr.FindChildByPath("Cube");

            NormalBonusFx = Tr.FindChildByPath("OpenFx/FX_random_box_open_01");
            HighValueBonusFx = Tr.FindChildByPath("OpenFx/FX_randombox_L_explosion");

            // Turn3 and Turn5 use the turn box with the text "3" or "5". Every other type uses the
            // bomb box, where at most one child matches. A type other than Butterfly, Rocket, Bomb
            // or Cube therefore shows an empty bomb box.
            bool isTurnBonus = (BonusType == BonusType.Turn3 || BonusType == BonusType.Turn5);
            BonusTurnTr.SetActive(isTurnBonus);
            BonusBombTr.SetActive(!isTurnBonus);

            if (isTurnBonus)
            {
                BonusTurnText.SetText(BonusType == BonusType.Turn5 ? "5" : "3");
            }
            else
            {
                HomingBombTr.SetActive(BonusType == BonusType.Butterfly);
                LineBombTr.SetActive(BonusType == BonusType.Rocket);
                RoundBombTr.SetActive(BonusType == BonusType.Bomb);
                CubeBombTr.SetActive(BonusType == BonusType.Cube);
            }

            // Exactly one of the two effects is active, chosen by calling IsHighValueBonus on the
            // stored type.
            var isHighValueType = BonusType.IsHighValueBonus();
            NormalBonusFx.SetActive(!isHighValueType);
            HighValueBonusFx.SetActive(isHighValueType);

            return true;
        }

        [Handler("./OkButton")]
        void Handler_OkButton_Pointer(InputAssistant.PointerClicked msg)
        {
            // Clicks that arrive while IsOpened is false are dropped, so they neither play the
            // sound nor confirm.
            if (!this.IsOpened)
                return;

            SoundModule.PlaySound("ButtonClick", 1f, 0f);
            Confirm(DialogConfirmType.Ok);
        }

        public static RandomBonusDialog Show(BonusType bonusType, DialogOptions options =  DialogOptions.AutoClose | DialogOptions.NoBackground)
        {
            var dialog = new RandomBonusDialog()
            {
                BonusType = bonusType,
                Options = options,
            };
            DialogModule.Show(dialog);
            return dialog;
        }

        protected override IEnumerator InAnimation()
        {
            SoundModule.PlaySound("TurnBonus", 1f, 0.1f);
            yield return base.InAnimation();
            // After the base animation finishes, this wait keeps the in-animation coroutine
            // running for another 4.5 seconds.
            yield return WaitFor.Seconds(4.5f);
        }

        protected override IEnumerator OutAnimation()
        {
            // Hides the root at once and ends, so closing has no outgoing transition.
            Tr.SetActive(false);
            yield break;
        }
    }
}
