/*
 * Runs the three in-stage boosters (eraser, scissors and hammer): it keeps their counts, turns a
 * tap on the board into a bomb spawn, reports use to the server and runs the buy flow. Activating
 * an ItemButton makes this module the StageInputModule receiver. A Tap is then checked against the
 * cell, and the matching Use method spawns one bomb, held in spawnedBomb until that bomb's
 * Bomb.Complete arrives, and dispatches UseFinished. When an item bomb bursts, one unit is
 * reported through syncModule.UseItem unless the stage makes that item infinite.
 * Inventory.ItemUpdated messages refresh the counts and dispatch StateUpdated.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;
using System;
using System.Collections;

namespace MT
{
    public class ItemModule : Module, IBombSpawnable
    {
        /// <summary>
        /// Carries no data, so listeners read EraserCount, ScissorsCount or HammerCount after it
        /// arrives.
        /// </summary>
        public class StateUpdated : MessageBase
        {
        }

        /// <summary>
        /// Sent after every tap that reaches a Use method; Used is false when no bomb was spawned
        /// at Cell.
        /// </summary>
        public class UseFinished : MessageBase
        {
            public bool Used;
            public PointI Cell;
        }

        /// <summary>
        /// Each buy request runs DoBuyItem and replies once it ends, whether or not anything was
        /// bought.
        /// </summary>
        public class EraserBuyRequest : RequestBase
        {
        }

        public class ScissorsBuyRequest : RequestBase
        {
        }

        public class HammerBuyRequest : RequestBase
        {
        }

        /// <summary>
        /// Answered from IsItemUsableCell, the same check a Tap uses.
        /// </summary>
        public class IsItemUsableQuery : QueryBase
        {
            public PointI Cell;

            [QueryReply]
            public bool IsItemUsable;
        }

        /// <summary>
        /// Dispatched when a tap hits an unusable cell, or when input is canceled while an item
        /// button is active.
        /// </summary>
        public class Cancel : MessageBase
        {
        }

        /// <summary>
        /// One instance of each is reused for every dispatch and its fields are overwritten, so a
        /// listener that keeps the message sees later values.
        /// </summary>
        private StateUpdated stateUpdatedMsg = new StateUpdated();
        private UseFinished useFinishedMsg = new UseFinished();

        [Injection]
        SyncReportModule syncModule;

        [Injection]
        Grid grid;

        /// <summary>
        /// Wire and muffler may be null; the Use methods treat a null one as "not present at the
        /// cell".
        /// </summary>
        [Injection(CanBeNull = true)]
        Wire wire;

        [Injection(CanBeNull = true)]
        Muffler muffler;

        [Injection]
        StageData stageData;

        /// <summary>
        /// Set by a Use method and cleared by the matching Bomb.Complete; while it is set, further
        /// taps are ignored.
        /// </summary>
        Bomb spawnedBomb;
        /// <summary>
        /// Null means no item is armed and taps are ignored.
        /// </summary>
        ItemButton activeItemButton;

        /// <summary>
        /// Seeded from SyncResources on registration, zeroed on unregistering, and otherwise
        /// changed only by Inventory.ItemUpdated.
        /// </summary>
        public int EraserCount
        {
            get;
            protected set;
        }

        public int ScissorsCount
        {
            get;
            protected set;
        }

        public int HammerCount
        {
            get;
            protected set;
        }

        public override void OnRegistered()
        {
            EraserCount = SyncResources.Eraser;
            ScissorsCount = SyncResources.Scissors;
            HammerCount = SyncResources.Hammer;
        }

        public override void OnUnregistering()
        {
            EraserCount = 0;
            ScissorsCount = 0;
            HammerCount = 0;
        }

        /// <summary>
        /// Routes stage input to this module; the Deactivaed handler below clears both the button
        /// and the receiver.
        /// </summary>
        [Handler]
        void Handler(ItemButton.Activated msg)
        {
            activeItemButton = msg.ItemButton;
            StageInputModule.Receiver = this;
        }

        [Handler]
        void Handler(ItemButton.Deactivaed msg)
        {
            activeItemButton = null;
            StageInputModule.Receiver = null;
        }

        /// <summary>
        /// Order matters: an unusable cell dispatches Cancel even while a bomb is still pending,
        /// and only then does a pending bomb block the use. A button of any other type throws.
        /// </summary>
        [Handler]
        void Handler(StageInputModule.Tap msg)
        {
            if ( activeItemButton == null )
                return;

            if ( IsItemUsableCell(msg.TargetCell) == false )
            {
                new Cancel().Dispatch();
                return;
            }

            if ( spawnedBomb != null )
                return;

            if ( activeItemButton is EraserButton )
                UseEraser(msg.TargetCell);
            else if ( activeItemButton is ScissorsButton )
                UseScissors(msg.TargetCell);
            else if ( activeItemButton is HammerButton )
                UseHammer(msg.TargetCell);
            else
                throw new ArgumentOutOfRangeException("미구현 아이템 사용 " + activeItemButton);
        }

        [Handler]
        void Handler(StageInputModule.Canceled msg)
        {
            if ( activeItemButton == null )
                return;

            new Cancel().Dispatch();
        }

        /// <summary>
        /// Use is reported on burst, not on tap, as a stack of one. Bombs of other types map to
        /// Unknown and are skipped, and infinite items are never reported.
        /// </summary>
        [Handler]
        void Executed(Bomb.Bursted msg)
        {
            var itemType = ToItemType(msg.Bomb);
            if (itemType == ItemType.Unknown)
                return;

            if (IsInfinity(itemType) )
                return;

            syncModule.UseItem(new System.Collections.Generic.List<ServerItem>() { ServerItem.NewStackable(ToServerItem(itemType), 1) });
        }

        /// <summary>
        /// The three checks are independent; an update for any other item type changes nothing and
        /// dispatches nothing.
        /// </summary>
        [Handler]
        void Handler(Inventory.ItemUpdated msg)
        {
            if (msg.Type == ServerItemType.Eraser)
            {
                EraserCount = msg.Value;
                stateUpdatedMsg.Dispatch();
            }

            if (msg.Type == ServerItemType.Scissors)
            {
                ScissorsCount = msg.Value;
                stateUpdatedMsg.Dispatch();
            }

            if (msg.Type == ServerItemType.Hammer)
            {
                HammerCount = msg.Value;
                stateUpdatedMsg.Dispatch();
            }
        }

        /// <summary>
        /// Only the bomb this module spawned clears the block; completion of any other bomb leaves
        /// it in place.
        /// </summary>
        [Handler]
        void Handler(Bomb.Complete msg)
        {
            if (msg.Bomb == spawnedBomb)
                spawnedBomb = null;
        }

        [Handler]
        bool Handler(IsItemUsableQuery qry)
        {
            qry.IsItemUsable = IsItemUsableCell(qry.Cell);
            return true;
        }

        [RequestHandler]
        IEnumerator Handler(EraserBuyRequest req)
        {
            yield return DoBuyItem(ItemType.Eraser);
            req.Reply();
        }

        [RequestHandler]
        IEnumerator Handler(ScissorsBuyRequest req)
        {
            yield return DoBuyItem(ItemType.Scissors);
            req.Reply();
        }

        [RequestHandler]
        IEnumerator Handler(HammerBuyRequest req)
        {
            yield return DoBuyItem(ItemType.Hammer);
            req.Reply();
        }

        /// <summary>
        /// Reads the stage's infinity specialty for the item; Unknown or any other value throws.
        /// </summary>
        public bool IsInfinity(ItemType itemType)
        {
            switch (itemType)
            {
                case ItemType.Eraser:
                    return stageData.PlayInfo.HasSpecialty(StageSpecialty.InfinityEraser);
                case ItemType.Scissors:
                    return stageData.PlayInfo.HasSpecialty(StageSpecialty.InfinityScissors);
                case ItemType.Hammer:
                    return stageData.PlayInfo.HasSpecialty(StageSpecialty.InfinityHammer);
            }

            throw new ArgumentOutOfRangeException("itemType", itemType, null);
        }

        /// <summary>
        /// Static so it needs only the play info. An item is unlocked when the stage makes it
        /// infinite or the current stage number has reached its unlock level: with unlock level 10,
        /// stage 10 gives true and stage 9 gives false. Unknown returns false rather than throwing.
        /// </summary>
        public static bool IsUnlocked(StagePlayInfo playInfo, ItemType itemType)
        {
            switch ( itemType )
            {
                case ItemType.Eraser:
                    return playInfo.HasSpecialty(StageSpecialty.InfinityEraser) || BoosterOptions.EraserUnlockLevel <= SyncResources.StageNumber;
                case ItemType.Scissors:
                    return playInfo.HasSpecialty(StageSpecialty.InfinityScissors) || BoosterOptions.ScissorsUnlockLevel <= SyncResources.StageNumber;
                case ItemType.Hammer:
                    return playInfo.HasSpecialty(StageSpecialty.InfinityHammer) || BoosterOptions.HammerUnlockLevel <= SyncResources.StageNumber;
            }

            return false;
        }

        /// <summary>
        /// Maps by the bomb's runtime type; any other bomb yields Unknown.
        /// </summary>
        ItemType ToItemType(Bomb bomb)
        {
            if (bomb is EraserBomb)
                return ItemType.Eraser;
            else if (bomb is ScissorsBomb)
                return ItemType.Scissors;
            else if (bomb is HammerBomb)
                return ItemType.Hammer;

            return ItemType.Unknown;
        }

        /// <summary>
        /// Like ToPurchaseKind and ToPrice below, this throws for any value other than the three
        /// items.
        /// </summary>
        ServerItemType ToServerItem(ItemType itemType)
        {
            switch ( itemType )
            {
                case ItemType.Eraser:
                    return ServerItemType.Eraser;
                case ItemType.Scissors:
                    return ServerItemType.Scissors;
                case ItemType.Hammer:
                    return ServerItemType.Hammer;
            }

            throw new ArgumentOutOfRangeException("itemType", itemType, null);
        }

        PurchaseKind ToPurchaseKind(ItemType itemType)
        {
            switch (itemType)
            {
                case ItemType.Eraser:
                    return PurchaseKind.Eraser;
                case ItemType.Scissors:
                    return PurchaseKind.Scissor;
                case ItemType.Hammer:
                    return PurchaseKind.Hammer;
            }

            throw new ArgumentOutOfRangeException("itemType", itemType, null);
        }

        int ToPrice(ItemType itemType)
        {
            switch (itemType)
            {
                case ItemType.Eraser:
                    return BoosterOptions.EraserPrice;
                case ItemType.Scissors:
                    return BoosterOptions.ScissorPrice;
                case ItemType.Hammer:
                    return BoosterOptions.HammerPrice;
            }

            throw new ArgumentOutOfRangeException("itemType", itemType, null);
        }

        /// <summary>
        /// An empty cell or a tile that is not invincible is usable. An invincible tile is usable
        /// only when it can drop or swap, so only invincible tiles that can do neither are
        /// rejected.
        /// </summary>
        bool IsItemUsableCell( PointI cell )
        {
            Tile tile = grid.GetTile(cell);

            if ( tile == null )
                return true;

            if ( tile.IsInvincibleTile() == false )
                return true;

            if ( tile.IsDroppable() == true )
                return true;

            if ( tile.IsSwapable() == true )
                return true;

            return false;
        }

        /// <summary>
        /// An IcecreamTile is never erased. An empty cell counts only when it holds a turned-off
        /// wire or a muffler, and any other tile spawns the bomb.
        /// </summary>
        void UseEraser(PointI targetCell)
        {
            bool eraserUsed = true;

            Tile targetTile = grid.GetTile(targetCell);
            if ( targetTile is IcecreamTile )
            {
                eraserUsed = false;
            }
            else if ( targetTile == null )
            {
                bool isTurnedOff = (wire != null) && wire.IsTurnedOffWire(targetCell);
                bool existMuffler = (muffler != null) && muffler.ExistMuffler(targetCell);

                if ( isTurnedOff == false && existMuffler == false )
                {
                    eraserUsed = false;
                }
            }

            if ( eraserUsed )
                spawnedBomb = Bomb<EraserBomb>.Spawn(this, targetCell);

            // Sent in every case, including when no bomb was spawned.
            useFinishedMsg.Used = eraserUsed;
            useFinishedMsg.Cell = targetCell;
            useFinishedMsg.Dispatch();
        }

        /// <summary>
        /// If stage input is already disabled, this returns at once and the request still replies.
        /// Otherwise input stays disabled for the whole loop. Declining the dialog ends it.
        /// Confirming with enough coin waits for the purchase: a failed purchase shows the dialog
        /// again and a successful one ends the loop. Confirming without enough coin runs the coin
        /// purchase sequence and then shows the item dialog again.
        /// </summary>
        private IEnumerator DoBuyItem(ItemType itemType)
        {
            if (StageInputModule.IsEnabled == false)
                yield break;

            StageInputModule.IsEnabled = false;

            int itemPrice = ToPrice(itemType);
            PurchaseKind purchaseKind = ToPurchaseKind(itemType);

            bool reconfirm = true;
            while (reconfirm)
            {
                var itemBuyDialog = ItemBuyDialog.Show(itemType, itemPrice, DialogOptions.AutoClose);
                yield return itemBuyDialog.WaitForClose();

                if (itemBuyDialog.IsConfirmed)
                {
                    // Coin is read at the moment of confirming: with a price of 100 and 80 coins,
                    // the coin purchase sequence runs and the loop repeats.
                    if (itemPrice <= SyncResources.Coin)
                    {
                        var coChore = PurchaseHelper.WaitForPurchaseReturn(purchaseKind);
                        yield return coChore;

                        if (!coChore.Value)
                        {
                            // 화폐개편 이후로 더이상 충전 다이얼로그가 필요 없다.
                            continue;
                        }

                        reconfirm = false;
                    }
                    else
                    {
                        var dlgSequence = DialogSequence.PurchaseCoin(
                            showCurrent: true,
                            description: I18N.GetText("dialog_noCoin"),
                            dialogOptions: DialogOptions.AutoClose);
                        yield return dlgSequence;
                    }
                }
                else
                {
                    reconfirm = false;
                }
            }

            // This is the only place input is re-enabled, after the loop ends by a decline or a
            // successful purchase.
            StageInputModule.IsEnabled = true;
        }

        /// <summary>
        /// Same rules as UseEraser, except that an IcecreamTile is not excluded.
        /// </summary>
        void UseScissors(PointI targetCell)
        {
            bool scissorsUsed = true;

            Tile targetTile = grid.GetTile(targetCell);
            if ( targetTile == null )
            {
                bool isTurnedOff = (wire != null) && wire.IsTurnedOffWire(targetCell);
                bool existMuffler = (muffler != null) && muffler.ExistMuffler(targetCell);

                if ( isTurnedOff == false && existMuffler == false )
                {
                    scissorsUsed = false;
                }
            }

            if ( scissorsUsed )
                spawnedBomb = Bomb<ScissorsBomb>.Spawn(this, targetCell);

            useFinishedMsg.Used = scissorsUsed;
            useFinishedMsg.Cell = targetCell;
            useFinishedMsg.Dispatch();
        }

        /// <summary>
        /// Same cell rules as UseScissors.
        /// </summary>
        void UseHammer(PointI targetCell)
        {
            bool hammerUsed = true;

            Tile targetTile = grid.GetTile(targetCell);
            if ( targetTile == null )
            {
                bool isTurnedOff = (wire != null) && wire.IsTurnedOffWire(targetCell);
                bool existMuffler = (muffler != null) && muffler.ExistMuffler(targetCell);

                if ( isTurnedOff == false && existMuffler == false )
                {
                    hammerUsed = false;
                }
            }

            if ( hammerUsed )
                spawnedBomb = Bomb<HammerBomb>.Spawn(this, targetCell);

            useFinishedMsg.Used = hammerUsed;
            useFinishedMsg.Cell = targetCell;
            useFinishedMsg.Dispatch();
        }
    }
}
