/*
 * Shows the butterfly event ranking with one item per entry of the registered ranking, read at
 * setup, and marks the user's entry as the player item. When a ranking recalculation finishes,
 * each item whose order changed animates to its new place over MOVE_INTERVAL seconds. The player
 * item, whose Receiver is this dialog, reports Moved, and the list scrolls to keep it centred.
 * Items are cleaned up and dropped along with the dialog.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// 나비 수집 이벤트 랭킹 목록. 순위가 바뀌면 항목이 새 자리로 움직이고, 유저 항목을 따라 스크롤한다.
    /// </summary>
    public class ButterflyCollectingEventRankingDialog : Dialog
    {
        private const float MOVE_INTERVAL = 0.5f;

        public override string PrefabName => "UI/ButterflyCollectingEventRankingDialog";

        public RectTransform ListTr { get; private set; }

        private ScrollRect scrollRect;
        private List<ButterflyCollectingEventRankingItem> items = new List<ButterflyCollectingEventRankingItem>();

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            scrollRect = Tr.FindChildByPath<ScrollRect>("Scroll View");
            ListTr = Tr.FindChildByPath<RectTransform>("Scroll View/Viewport/Content");

            var ranking = EntitySystem.Get<ButterflyCollectingEventRanking>();
            if (ranking != null)
            {
                for (int i = 0; i < ranking.GetCount(); ++i)
                {
                    var info = ranking.GetAt(i);
                    var item = new ButterflyCollectingEventRankingItem();
                    item.IsPlayer = info.Id == ButterflyCollectingEventModule.USER_ID;
                    // Only the player item gets this dialog as Receiver, which the Moved handler
                    // checks.
                    item.Receiver = item.IsPlayer ? this : null;
                    item.Setup(this, info);
                    items.Add(item);
                }
            }

            // The content height assumes every item is as tall as the first; for example, 20 items
            // of 100 units give 2000.
            if (0 < items.Count)
                ListTr.sizeDelta = ListTr.sizeDelta.OverrideY(items.Count * items[0].Tr.rect.size.y);

            var player = items.Find(item => item.IsPlayer);
            if (player != null)
                ScrollTo(player);

            return true;
        }

        protected override void OnCleanup()
        {
            foreach (var item in items)
                item.Cleanup();
            items.Clear();

            base.OnCleanup();
        }

        [Handler]
        void Handler(Ranking.RecalculateFinished msg)
        {
            var ranking = msg.Ranking as ButterflyCollectingEventRanking;
            if (ranking == null)
                return;

            foreach (var item in items)
            {
                // Items whose entry is no longer in the ranking keep their place.
                if (!ranking.IsExist(item.Info.Id))
                    continue;

                var order = ranking.Get(item.Info.Id).Order;
                if (item.Order != order)
                    item.Animate(order, MOVE_INTERVAL);
            }
        }

        [Handler]
        void Handler(ButterflyCollectingEventRankingItem.Moved msg)
        {
            if (msg.Item.Receiver == this)
                ScrollTo(msg.Item);
        }

        [Handler("./CloseButton")]
        void Handler_CloseButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Cancel);
        }

        // 항목이 보이는 영역 가운데 오도록
        private void ScrollTo(ButterflyCollectingEventRankingItem item)
        {
            if (scrollRect == null || scrollRect.viewport == null)
                return;

            // The scrollable distance is content height minus viewport height; if the content
            // fits, nothing scrolls.
            var scrollable = ListTr.rect.height - scrollRect.viewport.rect.height;
            if (scrollable <= 0f)
                return;

            // Position is negated, so items lower down give larger offsets. For example, position
            // -900, item height 100 and viewport 600 give 900+50-300=650.
            var center = -item.Position + item.Tr.rect.height * 0.5f - scrollRect.viewport.rect.height * 0.5f;
            // With 1400 scrollable, 650/1400≈0.46 gives a normalized position of about 0.54, where
            // 1 is the top.
            scrollRect.verticalNormalizedPosition = 1f - Mathf.Clamp01(center / scrollable);
        }

        public static ButterflyCollectingEventRankingDialog Show(DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new ButterflyCollectingEventRankingDialog();
            dialog.Options = options;
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
