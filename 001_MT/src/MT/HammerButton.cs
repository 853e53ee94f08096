/*
 * Configures the item button for the hammer booster and keeps it in step with stage and tutorial
 * messages. OnSetup fills count, infinity, lock and disabled states from ItemModule and the stage
 * play info, and sets a hammer buy request. Usability and cancelability are asked of the stage
 * tutorial through two query objects kept for reuse. Handlers refresh the count, mask the button
 * during focusing, and toggle the tutorial arrow and focus highlight.
 */
using UnityEngine;
using Melvezo;
namespace MT
{
    public class HammerButton : ItemButton
	{
        [Injection]
        private StageData stageData = null;
        [Injection]
        private ItemModule itemModule = null;
        protected override string LockedTutorial
        {
            // Jamie as partner selects one locked text key; any other partner gets the other key.
            get { return Model.I18N.GetText(stageData.PlayInfo.Partner == Common.PartnerCharacter.Jamie ? "tutorial_booster6Locked" :"tutorial_jerome_booster6Locked"); }
        }
        protected override string DisabledTutorial
        {
            get { return Model.I18N.GetText("tutorial_booster7Locked"); }
        }
        protected override string CharacterId
        {
            get { return "jerome"; }
        }
        private StageTutorial.HammerUsableQuery hammerUsableQry = new StageTutorial.HammerUsableQuery();
        private StageTutorial.HammerCancelableQuery hammerCancelableQry = new StageTutorial.HammerCancelableQuery();

        protected override bool OnSetup(RectTransform rootTr)
        {
            // If the base setup fails, this returns false and leaves the hammer fields unset.
            if (!base.OnSetup(rootTr))
                return false;
            Count = itemModule.HammerCount;
            IsInfinity = itemModule.IsInfinity( ItemType.Hammer);
            IsLocked = !ItemModule.IsUnlocked(stageData.PlayInfo,ItemType.Hammer);
            // Disabled whenever the partner is not Jerome, and also whenever the item is locked.
            IsDisabled = stageData.PlayInfo.Partner != Common.PartnerCharacter.Jerome || IsLocked;
            IsMasked = false;
            BuyRequest = new ItemModule.HammerBuyRequest();
            return true;
        }

        protected override bool IsCancelable()
        {
            // True only when both the Query call and the cancelable flag are true.
            return hammerCancelableQry.Query(null) && hammerCancelableQry.IsCancelable;
        }

        protected override bool IsUsable()
		{
            return hammerUsableQry.Query(null) && hammerUsableQry.IsUsable;
		}

        [Handler]
        private void Handler(Focusing.FocusingBegin msg)
        {
            // Masking is only turned on here; no handler in this class clears it.
            if (msg.IsHideHammerButton && IsMasked == false)
                IsMasked = true;
        }

        [Handler]
        private void Handler(ItemModule.StateUpdated msg)
        {
            Count = itemModule.HammerCount;
        }

        [Handler]
        private void Handler(StageTutorial.DrawArrowBegin msg)
        {
            if (msg.HammerButton)
                ShowArrow = true;
        }

        [Handler]
        private void Handler(StageTutorial.DrawArrowEnd msg)
        {
            if(ShowArrow)
                ShowArrow = false;
        }

        [Handler]
        private void Handler(FocusingCall msg)
        {
            // Focus is applied only to an unlocked, unmasked button.
            if (!IsLocked && !IsMasked)
                IsFocusing = true;
        }

        public class FocusingCall : Melvezo.MessageBase { }
    }
}
