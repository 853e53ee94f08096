/*
 * Shows one costume as a tile in a list. OnSetup parents the prefab, starts loading the thumbnail,
 * applies a CostumeState through SetState and fills the price tag in gold or event tickets from
 * CostumeSaleHelper. A click dispatches a Selected message carrying this view to whatever object
 * is in Receiver. When a WardrobeCanvasController.Selected message arrives, the tile highlights
 * itself only if it holds the matching item, and clears its new mark when the character also
 * matches. Selecting a tile that was already selected and is not yet collected runs
 * CostumeBuyChore. A successful purchase there collects the item and switches the tile to
 * Collected.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using DG.Tweening;
using System.Collections;
using MT.Common;
using MT.Model;

namespace MT
{
    public class CostumeItemView : ResettableEntity<RectTransform, CostumeItem, CostumeState>
    {
        //─────────────────────────────────────

        public class Selected : MessageBase
        {
            /// <summary>
            /// The tile that was clicked; each view keeps one Selected instance and refills this
            /// field before every dispatch.
            /// </summary>
            public CostumeItemView View;
        };

        //─────────────────────────────────────

        [Prefab("Town/CostumeItem", null, "CostumeItem")]
        RectTransform tr;

        /// <summary>
        /// These fields bind children of the same Town/CostumeItem prefab by ChildPath; the
        /// LockedTag children are only filled in while the state is Locked or Hidden.
        /// </summary>
        [Prefab("Town/CostumeItem", null, null, ChildPath = "Image")]
        Image image;

        [Prefab("Town/CostumeItem", null, null, ChildPath = "Selected")]
        RectTransform selectedTr;

        [Prefab("Town/CostumeItem", null, null, ChildPath = "PriceTag")]
        RectTransform priceTagTr;

        [Prefab("Town/CostumeItem", null, null, ChildPath = "LockedTag")]
        RectTransform lockedTagTr;

        [Prefab("Town/CostumeItem", null, null, ChildPath = "LockedTag/ProgressBar")]
        RectTransform progressTr;

        [Prefab("Town/CostumeItem", null, null, ChildPath = "LockedTag/ProgressBar/Gauge_0")]
        Image progressGauge;

        [Prefab("Town/CostumeItem", null, null, ChildPath = "LockedTag/ProgressBar/Text")]
        Text progressText;

        /// <summary>
        /// bgGold and bgEventTicket are alternative backgrounds, and OnSetup shows exactly one of
        /// them depending on whether the price has any gold.
        /// </summary>
        [Prefab("Town/CostumeItem", null, null, ChildPath = "PriceTag/bgGold")]
        RectTransform bgGold;

        [Prefab("Town/CostumeItem", null, null, ChildPath = "PriceTag/bgEventTicket")]
        RectTransform bgEventTicket;

        [Prefab("Town/CostumeItem", null, null, ChildPath = "PriceTag/Text")]
        Text priceText;

        /// <summary>
        /// Shown by SetState for Unlocked items and by the wardrobe Selected handler for a selected
        /// item that isn't collected.
        /// </summary>
        [Prefab("Town/CostumeItem", null, null, ChildPath = "BuyTag")]
        RectTransform buyTagTr;

        [Prefab("Town/CostumeItem", null, null, ChildPath = "NewMark")]
        RectTransform newMarkTr;

        [Injection]
        SyncReportModule syncModule;
        [Injection]
        WardrobeModule wardrobeModule;
        [Injection]
        AppStateModule appStateModule;
        [Injection]
        TailorClassEventModule tailorClassEventModule;

        //─────────────────────────────────────
        Selected selectedMsg = new Selected();

        /// <summary>
        /// When true at OnCleanup, the item is recorded as seen for TargetCharacter before the
        /// reference is dropped; OnSetup resets it to false.
        /// </summary>
        public bool ReserveCostumeSeen = false;

        public RectTransform Tr {
            get {
                return tr;
            }
        }

        /// <summary>
        /// Character whose seen-costume record drives the new mark; the wardrobe Selected handler
        /// compares it by reference with the message's character.
        /// </summary>
        public Character TargetCharacter;

        public RectTransform NewMarkTr {
            get {
                return newMarkTr;
            }
        }

        public CostumeItem Item {
            get;
            private set;
        }

        public bool IsCollected {
            get;
            private set;
        }

        /// <summary>
        /// Object that click messages are dispatched to; while it is null, clicks are ignored
        /// without sound or haptics.
        /// </summary>
        public object Receiver;

        /// <summary>
        /// Holds the result of the previous wardrobe Selected message, so a second selection of the
        /// same tile can be told apart from the first.
        /// </summary>
        public bool IsSelected {
            get;
            private set;
        }

        public CostumeSalePrice Price {
            get;
            private set;
        }

        [Managed]
        private Chore loadImageChore;

        //─────────────────────────────────────

        protected override bool OnSetup(RectTransform parent, CostumeItem costumeItem, CostumeState state)
        {
            // Item has to be set first because SetState and the thumbnail load both read it.
            Item = costumeItem;

            // Registers this view on tr's dispatcher node; OnCleanup unregisters it with the same
            // pair.
            DispatcherNodeComponent.Register(tr, this);
            tr.SetParent(parent, false);
            tr.SetActive(true);

            loadImageChore = Chore.Execute(LoadImageChore);
            SetState(state);

            IsSelected = false;
            selectedTr.SetActive(false);

            // Price 설정하기
            Price = CostumeSaleHelper.GetPrice(costumeItem.GetUniqueKey());

            // With Gold 0 and EventTicket 3, the ticket background shows with the text "3"; an
            // empty price (both zero) also lands here and shows 0 tickets.
            if (0 < Price.Gold) {
                bgGold.SetActive(true);
                bgEventTicket.SetActive(false);

                priceText.SetText(Price.Gold.ToString());
            }
            else {
                bgGold.SetActive(false);
                bgEventTicket.SetActive(true);

                priceText.SetText(Price.EventTicket.ToString());
            }

            // Cleared after SetState has already run; SetState hides the new mark while this is
            // null, so a caller that wants the mark sets the character and calls SetState again.
            TargetCharacter = null;
            ReserveCostumeSeen = false;

            return true;
        }

        protected override void OnCleanup()
        {
            // Commits a seen mark that was reserved while the tile was in use, before
            // TargetCharacter is cleared.
            if (ReserveCostumeSeen) {
                WardrobeModule.TryAddSeenCostume(TargetCharacter.CharacterId, Item);
                ReserveCostumeSeen = false;
            }
            TargetCharacter = null;

            DispatcherNodeComponent.Unregister(tr, this);
        }

        [Handler("./Collider")]
        void Handler(InputAssistant.PointerClicked msg)
        {
            if (Receiver == null) {
                return;
            }
            SoundModule.PlaySound("ItemTap");
            HapticModule.TriggerHaptic(HapticType.UI);
            selectedMsg.View = this;
            selectedMsg.DispatchTo(Receiver);
        }

        [Handler]
        void Handler(WardrobeCanvasController.Selected msg)
        {
            // Only tiles of the same item type react, so selecting one type leaves the highlight
            // on tiles of other types untouched.
            if (msg.Item.ItemType == Item.ItemType) {
                bool isSelected = Item == msg.Item;

                // 캐릭터 확인
                if (isSelected && TargetCharacter == msg.TargetCharacter) {
                    // 새것일 경우 처리
                    if (newMarkTr.GetActiveSelf()) {
                        // The first selection for the matching character records the costume as
                        // seen, hides the mark and asks the controller to refresh its counts.
                        WardrobeModule.TryAddSeenCostume(TargetCharacter.CharacterId, Item);

                        newMarkTr.SetActive(false);
                        new WardrobeCanvasController.UpdateCountCall().Dispatch();
                    }
                }

                selectedTr.SetActive(isSelected);
                buyTagTr.SetActive(isSelected && false == IsCollected);

                // IsSelected still holds the previous selection here, so the first tap only
                // selects and a second tap on the same uncollected tile opens the buy dialog; it
                // is updated afterwards for the next message.
                if (IsSelected && isSelected && false == IsCollected) {
                    Chore.Execute(CostumeBuyChore);
                }
                IsSelected = isSelected;
            }
        }

        [Handler]
        void Handler(ClothSelectionCanvasController.SelectionChanged msg)
        {
            // Only moves the highlight; IsSelected, the buy tag and the new mark stay as they are.
            selectedTr.SetActive(msg.Item == Item);
        }

        /// <summary>
        /// Price and buy tags show only for Unlocked, the locked tag for Locked and Hidden, and the
        /// new mark for any other state when TargetCharacter is set and hasn't seen the item.
        /// </summary>
        public void SetState(CostumeState state)
        {
            // 여러가지 상태인 clothItem에 대해서 마지막 인벤토리 상태로 돌릴 수
            // 있게 파라미터를 두었습니다
            this.IsCollected = (state == CostumeState.Collected);

            priceTagTr.SetActive(state == CostumeState.Unlocked);
            buyTagTr.SetActive(state == CostumeState.Unlocked);

            // newMark 처리
            newMarkTr.SetActive(
                state != CostumeState.Locked && state != CostumeState.Hidden &&
                TargetCharacter != null && false == WardrobeModule.HasSeenCostume(TargetCharacter.CharacterId, Item));

            lockedTagTr.SetActive(state == CostumeState.Locked || state == CostumeState.Hidden);
            if (lockedTagTr.GetActiveSelf()) {
                string uniqueKey = Item.GetUniqueKey();

                // The progress bar shows only when the costume has an on-sale row; a progress of
                // 0.456 fills the gauge to 0.456 and prints "46%".
                bool exist = CostumeSaleDB.Exist(uniqueKey, false);
                progressTr.SetActive(exist);

                if (exist) {
                    // 진행도 %표시
                    float progress = CostumeSaleHelper.GetUnlockProgress(uniqueKey);

                    progressGauge.fillAmount = progress;
                    progressText.SetText(string.Format("{0}%", Mathf.Round(progress * 100)));
                }
            }
        }

        /// <summary>
        /// 이미지 표시
        /// </summary>
        IEnumerator LoadImageChore()
        {
            // 가렸다가 보여줌
            image.color = image.color.OverrideAlpha(0);

            // In Town the thumbnail module supplies the sprite, in Stage the event reward sprite
            // is used, and in other states the sprite is left as it was but still fades in.
            if (appStateModule.CurrentState == AppStateModule.State.Town) {
                CostumeThumbnailModule.ThumbnailRequest req = new CostumeThumbnailModule.ThumbnailRequest() {
                    Item = Item
                };
                yield return WaitFor.Reply(req);

                image.sprite = req.Sprite;
            }
            else if (appStateModule.CurrentState == AppStateModule.State.Stage) {
                image.sprite = tailorClassEventModule.NextRewardSprite;
            }

            yield return TweenAnimation.Play(new TweenAnimation.Data() {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.CubicOut,
                Graphic = image,
                AlphaFrom = 0,
                AlphaTo = 1,
                Duration = 0.5f,
            });
        }

        /// <summary>
        /// 코스튬 구매 체크
        /// </summary>
        /// <returns></returns>
        IEnumerator CostumeBuyChore()
        {
            // The dialog closes by itself, and a touch outside cancels it, leaving IsConfirmed
            // false so nothing is bought.
            var costumeBuyDialog = CostumeBuyDialog.Show(Item, Price, DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
            yield return DialogEx.WaitForClose(costumeBuyDialog);

            if (costumeBuyDialog.IsConfirmed) {
                // 구매 시도
                if (syncModule.BuyCostume(Item.GetUniqueKey(), Price)) {
                    SoundModule.PlaySound("PayCoin");
                    // The item is collected before SetState(Collected), which hides the price and
                    // buy tags on this tile.
                    wardrobeModule.Collect(Item);
                    SetState(CostumeState.Collected);
                }
                else {
                    // 골드 부족
                    if (0 < Price.Gold) {
                        yield return DialogSequence.PurchaseCoin(true, I18N.GetText("dialog_noCoin"), DialogOptions.AutoCloseChildDialog, null, null, null);
                    }
                    // 이벤트 티켓 부족
                    else {
                        var eventTicketStatus = EntitySystem.Get<EventTicketStatus>();
                        yield return eventTicketStatus.ShowNoticeDialog();
                    }
                }
            }
        }
    }
}
