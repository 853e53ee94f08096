/*
 * Runs two timed shop offer slots, "special" and "limited", picked from a server-sent list of
 * SpecialOfferRow entries and kept in BasicStorage so they survive restarts. Each shop list update
 * clones the rows and parses each row's client args into SpecialOfferArgsDic. It then moves a
 * stored special offer with nonzero priority into the limited slot. Open requests first try to
 * pick and store a new offer, then show its dialog if it is on sale and the 22-hour auto-popup
 * gate is open. Purchase or expiry messages clear the stored id and send an End message. Every
 * clock read goes through Now/UtcNow, which add a stored dev time offset that the dev commands can
 * change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Persistent state lives in BasicStorage. SpecialOffers and SpecialOfferArgsDic are only an
    /// in-memory copy of the latest shop list and are rebuilt together on each update.
    /// </summary>
    public class SpecialOfferModule : Module
    {
        /// <summary>
        /// Sent by UpdateSpecialOffer, ForceUpdateSpecialOffer and ForceOpenSpecialOffer, always
        /// after the chosen id is written to storage, and carries that id.
        /// </summary>
        public class SpecialOfferBegin : MessageBase
        {
            public string OfferId;
        }
        /// <summary>
        /// Sent whenever the special slot is ended, by FinishSpecialOffer and by the dev reset and
        /// finish commands.
        /// </summary>
        public class SpecialOfferEnd : MessageBase
        {
        }

        /// <summary>
        /// Limited-slot counterpart of SpecialOfferBegin, sent after ApplyLimitedOfferToStorage
        /// with the chosen id.
        /// </summary>
        public class LimitedOfferBegin : MessageBase
        {
            public string OfferId;
        }
        public class LimitedOfferEnd : MessageBase
        {
        }

        /// <summary>
        /// Handled the same way as SpecialOfferExpired: both call FinishSpecialOffer, so a sale and
        /// a timeout end the slot identically.
        /// </summary>
        public class SpecialOfferPurchased : MessageBase
        {
        }
        public class SpecialOfferExpired : MessageBase
        {
        }

        public class LimitedOfferPurchased : MessageBase
        {
        }
        public class LimitedOfferExpired : MessageBase
        {
        }

        /// <summary>
        /// Success turns true only when the dialog is actually shown. UpdateOnly set to true
        /// refreshes the stored offer without showing anything. The request is replied to on every
        /// path.
        /// </summary>
        public class OpenSpecialOfferReq : SuccessRequestBase
        {
            public bool UpdateOnly;
        }

        public class OpenLimitedOfferReq : SuccessRequestBase
        {
            public bool UpdateOnly;
        }

        /// <summary>
        /// Shows the current special offer on demand. It skips the 22-hour auto-popup gate but
        /// still needs the offer to be on sale.
        /// </summary>
        public class OpenSpecialOffer : MessageBase
        {
        }

        public class OpenLimitedOffer : MessageBase
        {
        }

        /// <summary>
        /// Parsed view of a row's ArgsForClient string. A missing priority key gives 0. A nonzero
        /// Priority makes a row a limited-offer candidate, where lower numbers win. It also routes
        /// the row to the limited slot in CopySpecialOfferToLimitedOffer and ForceOpenSpecialOffer.
        /// </summary>
        public class SpecialOfferArgs
        {
            public int Priority;
            public string Type;
            public bool FirstDeal;
            public bool Before40;
            public SpecialOfferArgs(string args)
            {
                KeyValueLine kv = new KeyValueLine(args);
                Priority = kv.GetInt("priority", 0);
                Type = kv.GetString("type", string.Empty);
                FirstDeal = kv.GetBool("firstDeal");
                Before40 = kv.GetBool("before40");
            }
        }

        /// <summary>
        /// Null until the first ShopItemListUpdated arrives; the lookups guard against this and
        /// return null. Row order matters, because FindSpecialOfferItem and ForceOpenSpecialOffer
        /// take the first matching row.
        /// </summary>
        public List<SpecialOfferRow> SpecialOffers;
        /// <summary>
        /// Keyed by row Id and filled with Add, so two rows sharing an Id in one update would make
        /// Add throw.
        /// </summary>
        public Dictionary<string, SpecialOfferArgs> SpecialOfferArgsDic = new Dictionary<string, SpecialOfferArgs>();

        // 스페셜 오퍼 노출이 종료되는 시간
        public DateTime SpecialOfferEndTime { get { return BasicStorage.LastSpecialOfferTime.Add(BasicStorage.LastSpecialOfferDuration); } }
        // 종료되지 않은 스페셜 오퍼가 존재하는지 여부
        public bool IsSpecialOfferOnSale { get { return Now() < SpecialOfferEndTime && GetSpecialOfferItem() != null; } }

        /// <summary>
        /// Start time plus the remaining duration captured when the offer was applied. For example,
        /// applied at 12:00 with 5 hours left, it ends at 17:00.
        /// </summary>
        public DateTime LimitedOfferEndTime { get { return BasicStorage.LastLimitedOfferTime.Add(BasicStorage.LastLimitedOfferDuration); } }
        /// <summary>
        /// Both conditions must hold: the end time is still ahead, and the stored id still matches
        /// a row. An id missing from a newer shop list therefore stops the sale before its end
        /// time.
        /// </summary>
        public bool IsLimitedOfferOnSale { get { return Now() < LimitedOfferEndTime && GetLimitedOfferItem() != null; } }


        public override void OnRegistered()
        {
        }

        public override void OnUnregistering()
        {
        }

        [Handler]
        private void Handler(MT.SyncReportModule.ShopItemListUpdated msg)
        {
			if (SpecialOffers != null)
			{
				SpecialOffers.Clear();
				SpecialOffers = null;
			}
            // Keeps a clone rather than the message's own list. The args dictionary is rebuilt
            // from that clone, so both stay keyed to the same rows.
            SpecialOffers = msg.SpecialOffers.Clone();
            SpecialOfferArgsDic.Clear();
            foreach (var so in SpecialOffers)
            {
                var a = new SpecialOfferArgs(so.ArgsForClient);
                SpecialOfferArgsDic.Add(so.Id, a);
            }
            // Must run after the dictionary is rebuilt, because it reads the fresh args to decide
            // whether the stored special id belongs in the limited slot.
            CopySpecialOfferToLimitedOffer();
        }

        [Handler]
        private void Handler(TimeModule.Initialized msg)
        {
            #region FIX_SERVER_OFFER_FAIL
            // Drops a stored id that no longer appears in the shop list, so the slot can be
            // refilled. If SpecialOffers is still null at this point, FindSpecialOfferById returns
            // null and the id is cleared as well.
            if (!BasicStorage.LastSpecialOfferId.IsNullOrEmpty())
            {
                SpecialOfferRow providedItem = FindSpecialOfferById(BasicStorage.LastSpecialOfferId);
                if (providedItem == null)
                {
                    BasicStorage.LastSpecialOfferId = string.Empty;
                    StorageModule.Save<BasicStorage>();
                }
            }
            if (!BasicStorage.LastLimitedOfferId.IsNullOrEmpty())
            {
                SpecialOfferRow providedItem = FindSpecialOfferById(BasicStorage.LastLimitedOfferId);
                if (providedItem == null)
                {
                    BasicStorage.LastLimitedOfferId = string.Empty;
                    StorageModule.Save<BasicStorage>();
                }
            }
            #endregion
        }

        [RequestHandler(ChoreScheme.Single)]
        private IEnumerator Handler(OpenSpecialOfferReq req)
        {
            // Always tries to select first. FindSpecialOfferItem yields no id while an offer is
            // already on sale, so a running offer stays in place.
            UpdateSpecialOffer();

            if (IsSpecialOfferOnSale && !req.UpdateOnly)
            {
                // Auto-popup gate. With the last popup at 08:00, the dialog can open again
                // automatically only after 06:00 the next day. The time is saved before showing,
                // so a dialog that is closed early still counts as shown.
                if (BasicStorage.LastAutoPopSpecialOfferDate.AddHours(22) < Now())
                {
                    req.Success = true;
                    BasicStorage.LastAutoPopSpecialOfferDate = Now();
                    StorageModule.Save<BasicStorage>();
                    // The reply below is sent only after this dialog coroutine finishes.
                    yield return OpenSpecialOfferDialog();
                }
            }
            req.Reply();
        }

        [RequestHandler(ChoreScheme.Single)]
        private IEnumerator Handler(OpenLimitedOfferReq req)
        {
            UpdateLimitedOffer();

            if (IsLimitedOfferOnSale && !req.UpdateOnly)
            {
                if (BasicStorage.LastAutoPopLimitedOfferDate.AddHours(22) < Now())
                {
                    req.Success = true;
                    BasicStorage.LastAutoPopLimitedOfferDate = Now();
                    StorageModule.Save<BasicStorage>();
                    yield return OpenLimitedOfferDialog();
                }
            }
            req.Reply();
        }

        [Handler]
        private void Handler(OpenSpecialOffer msg)
        {
            // Runs the dialog as its own chore so this handler returns at once.
            Chore.Execute(OpenSpecialOfferDialog);
        }

        [Handler]
        private void Handler(OpenLimitedOffer msg)
        {
            Chore.Execute(OpenLimitedOfferDialog);
        }

        [Handler]
        private void Handler(SpecialOfferPurchased msg)
        {
            FinishSpecialOffer();
        }

        [Handler]
        private void Handler(SpecialOfferExpired msg)
        {
            FinishSpecialOffer();
        }

        [Handler]
        private void Handler(LimitedOfferPurchased msg)
        {
            FinishLimitedOffer();
        }

        [Handler]
        private void Handler(LimitedOfferExpired msg)
        {
            FinishLimitedOffer();
        }

        /// <summary>
        /// Clearing the id is what ends the offer, because the on-sale check needs a row matching
        /// the stored id. The stored start time and duration are left as they are.
        /// </summary>
        public void FinishSpecialOffer()
        {
            BasicStorage.LastSpecialOfferId = string.Empty;
            StorageModule.Save<BasicStorage>();
            new SpecialOfferEnd().Dispatch();
        }
        
        public void FinishLimitedOffer()
        {
            BasicStorage.LastLimitedOfferId = string.Empty;
            StorageModule.Save<BasicStorage>();
            new LimitedOfferEnd().Dispatch();
        }

        /// <summary>
        /// True when a stored offer's auto-popup gate is open, or when a new offer could be
        /// selected right now. The stored-id checks do not look at the end time. The Find calls
        /// only fill out parameters, so asking changes no storage. The limited slot is checked
        /// before the special one.
        /// </summary>
        public bool IsAnyOfferReady()
        {
            if (!GetCurrentSpecialOfferId().IsNullOrEmpty() &&
                BasicStorage.LastAutoPopSpecialOfferDate.AddHours(22) < Now()
               )
                return true;
            if (!GetCurrentLimitedOfferId().IsNullOrEmpty() &&
                BasicStorage.LastAutoPopLimitedOfferDate.AddHours(22) < Now()
               )
                return true;

            string offerId;
            TimeSpan duration;
            FindLimitedOfferItem(out offerId, out duration);
            if (offerId != null)
            {
                return true;
            }
            FindSpecialOfferItem(out offerId, out duration);
            if (offerId != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Linear search that returns the first row with an equal Id, or null when the list is not
        /// loaded.
        /// </summary>
        public SpecialOfferRow FindSpecialOfferById(string id)
        {
			if (SpecialOffers == null)
			{
				return null;
			}
            foreach (var so in SpecialOffers)
            {
                if (so.Id == id)
                {
                    return so;
                }
            }
            return null;
        }

        public SpecialOfferArgs FindSpecialOfferArgsById(string id)
        {
			if (SpecialOfferArgsDic == null)
			{
				return null;
			}
            if (SpecialOfferArgsDic.ContainsKey(id))
            {
                return SpecialOfferArgsDic[id];
            }
            return null;
        }

        // 오퍼 Id로 오퍼가 없거나 스페셜 상품이 모두 구매되었는지 확인.
        public bool IsPurchaseFinishedOffer(string id)
        {
            // A missing row counts as finished, so the selectors skip it. Each of the three
            // product slots passes when it is empty or already bought. For example, ProductId1
            // bought, ProductId2 empty and ProductId3 unbought gives false. A row with all three
            // empty counts as finished.
            SpecialOfferRow variant = FindSpecialOfferById(id);
            if (variant == null)
            {
                return true;
            }
            var res = variant.ProductId1.IsNullOrEmpty() || SyncResources.InAppPayInfo.BoughtIds.Contains(variant.ProductId1);
            res &= variant.ProductId2.IsNullOrEmpty() || SyncResources.InAppPayInfo.BoughtIds.Contains(variant.ProductId2);
            res &= variant.ProductId3.IsNullOrEmpty() || SyncResources.InAppPayInfo.BoughtIds.Contains(variant.ProductId3);
            return res;
        }

        /// <summary>
        /// Returns empty only once the end time has passed. At exactly the end time it formats a
        /// zero span.
        /// </summary>
        public string GetSpecialOfferRemainTimeText()
        {
            if (SpecialOfferEndTime < Now())
            {
                return string.Empty;
            }
            var remain = SpecialOfferEndTime - Now();

            return I18N.GetLocalizedTimeSpanShort(remain);
        }

        public string GetLimitedOfferRemainTimeText()
        {
            if (LimitedOfferEndTime < Now())
            {
                return string.Empty;
            }
            var remain = LimitedOfferEndTime - Now();

            return I18N.GetLocalizedTimeSpanShort(remain);
        }

        /// <summary>
        /// Read straight from storage, so it may name an offer that has already expired or left the
        /// shop list.
        /// </summary>
        public string GetCurrentSpecialOfferId()
        {
            return BasicStorage.LastSpecialOfferId;
        }

        public string GetCurrentLimitedOfferId()
        {
            return BasicStorage.LastLimitedOfferId;
        }

        /// <summary>
        /// Null when no id is stored, or when the args for that id are not loaded, for example
        /// before the first shop list arrives.
        /// </summary>
        public SpecialOfferArgs GetCurrentSpecialOfferArgs()
        {
            string id = BasicStorage.LastSpecialOfferId;
            if (id.IsNullOrEmpty())
            {
                return null;
            }
            if (!SpecialOfferArgsDic.ContainsKey(id)) { return null; }
            return SpecialOfferArgsDic[id];
        }
        public SpecialOfferArgs GetCurrentLimitedOfferArgs()
        {
            string id = BasicStorage.LastLimitedOfferId;
            if (id.IsNullOrEmpty())
            {
                return null;
            }
            if (!SpecialOfferArgsDic.ContainsKey(id)) { return null; }
            return SpecialOfferArgsDic[id];
        }

        /// <summary>
        /// Turns the pay item's comma-separated costume keys into one UICharacterInfo per distinct
        /// CharacterId, in order of first appearance, and shows them. Returns null when the pay
        /// item is unknown or lists no costumes.
        /// </summary>
        public Dialog ShowCostumeView(string pid)
        {
            var billingModule = GameSystem.FindModule<BillingModule>();
            PayItemRow target = billingModule.FindPayItemById(pid);
            if (target == null)
            {
                return null;
            }
            BillingModule.PayItemArgs targetArgs = billingModule.FindPayItemArgsById(pid);

            // RemoveEmptyEntries drops blank pieces such as the middle of "a,,b". Each remaining
            // piece is trimmed before parsing.
            string[] costumeStrings = target.Costumes.Split(Separator.COMMA_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            if (costumeStrings.Length == 0)
            {
                return null;
            }
            List<UICharacterInfo> infos = new List<UICharacterInfo>();
            foreach (string costumeString in costumeStrings)
            {
                string trimed = costumeString.Trim();
                CostumeItem costume = CostumeItem.FromUniqueKey(trimed);
                bool findCharacter = false;
                // Groups costumes by character. Keys for characters A, B, A give two infos: A with
                // two costumes and B with one.
                for (int i = 0; i < infos.Count; ++i)
                {
                    UICharacterInfo charInfo = infos[i];
                    if (charInfo.CharacterId == costume.CharacterId)
                    {
                        findCharacter = true;
                        charInfo.Costumes.Add(costume);
                    }
                }
                if (!findCharacter)
                {
                    UICharacterInfo newInfo = new UICharacterInfo();
                    newInfo.CharacterId = costume.CharacterId;
                    newInfo.Costumes.Add(costume);
                    infos.Add(newInfo);
                }
            }

            // A lone character is paired with a clone built from the pay item's ViewClone args.
            // The clone goes in front, so it takes the right-facing position below. targetArgs
            // must exist for any pay item that lists costumes.
            if (infos.Count == 1 && !targetArgs.ViewClone.IsNullOrEmpty())
            {
                UICharacterInfo clonedChar = infos[0].MakeClone(targetArgs.ViewClone);
                infos.Insert(0, clonedChar);
            }

            // Two figures face each other. Three or more keep whatever direction UICharacterInfo
            // starts with.
            if (infos.Count == 2)
            {
                infos[0].Direction = UICharacterDirection.Right;
                infos[1].Direction = UICharacterDirection.Left;
            }
            else if (infos.Count == 1)
            {
                infos[0].Direction = UICharacterDirection.Left;
            }

            return CostumeViewDialog.Show(targetArgs.DescTextKey, infos, DialogOptions.AutoCloseChildDialog);
        }

        /// <summary>
        /// Its active flag is one of the idle checks the waiting chores make before opening an
        /// offer dialog.
        /// </summary>
        [SceneObject("UIRoot/CustomDialogCanvas")]
        private RectTransform customDialogCanvasRt;

        [Injection]
        private AppStateModule appStateModule;
        [Injection]
        private DialogModule dialogModule;
        /// <summary>
        /// Holds the most recent waiting or dialog chore started by the dev commands or the waiting
        /// chores; each new start overwrites it.
        /// </summary>
        [Managed]        private Chore dialogOpenChore;
        /// <summary>
        /// Re-checks the sale when it actually runs, since the chore may start well after it was
        /// requested. If the offer lapsed in between, nothing is shown.
        /// </summary>
        private IEnumerator OpenSpecialOfferDialog()
        {
            if (!IsSpecialOfferOnSale)
            {
                yield break;
            }
            SpecialOfferRow offer = GetSpecialOfferItem();
            if (offer != null)
            {
                yield return DialogSequence.SpecialOffer(offer, DialogOptions.AutoCloseChildDialog);
            }
        }

        private IEnumerator OpenLimitedOfferDialog()
        {
            if (!IsLimitedOfferOnSale)
            {
                yield break;
            }
            SpecialOfferRow offer = GetLimitedOfferItem();
            if (offer != null)
            {
                yield return DialogSequence.SpecialOffer(offer, DialogOptions.AutoCloseChildDialog);
            }
        }

        // 노출시도 후 성공여부 리턴
        private bool UpdateSpecialOffer()
        {
            string offerId;
            TimeSpan duration;
            // FindSpecialOfferItem returns a null id when an offer is already on sale or no row
            // qualifies. In that case storage is untouched and no Begin is sent.
            FindSpecialOfferItem(out offerId, out duration);
            if (offerId == null)
            {
                return false;
            }
            if (IsSpecialOfferOnSale)
            {
                // 기존 오퍼 있으면 기존 오퍼 파기.
                FinishSpecialOffer();
            }
            // Storage is written before Begin is dispatched, so listeners that read
            // GetCurrentSpecialOfferId see the new id.
            ApplySpecialOfferToStorage(offerId, duration);
            new SpecialOfferBegin { OfferId = offerId }.Dispatch();
            return true;
        }
        private bool UpdateLimitedOffer()
        {
            string offerId;
            TimeSpan duration;
            // Same flow as UpdateSpecialOffer, using the limited selector and storage fields.
            FindLimitedOfferItem(out offerId, out duration);
            if (offerId == null)
            {
                return false;
            }
            if (IsLimitedOfferOnSale)
            {
                // 기존 오퍼 있으면 기존 오퍼 파기.
                FinishLimitedOffer();
            }
            ApplyLimitedOfferToStorage(offerId, duration);
            new LimitedOfferBegin { OfferId = offerId }.Dispatch();
            return true;
        }

        /// <summary>
        /// Returns the row whose Id equals the stored special id, or null when the list is not
        /// loaded or no row matches.
        /// </summary>
        private SpecialOfferRow GetSpecialOfferItem()
        {
            if (SpecialOffers == null)
            {
                return null;
            }
            foreach (var so in SpecialOffers)
            {
                if (so.Id == BasicStorage.LastSpecialOfferId)
                {
                    return so;
                }
            }
            return null;
        }

        private SpecialOfferRow GetLimitedOfferItem()
        {
            if (SpecialOffers == null)
            {
                return null;
            }
            foreach (var so in SpecialOffers)
            {
                if (so.Id == BasicStorage.LastLimitedOfferId)
                {
                    return so;
                }
            }
            return null;
        }


        /// <summary>
        /// Chooses the active, not fully bought row with the smallest nonzero Priority. For
        /// example, with priorities 5, 2 and 3 all active, 2 wins; if the 2 row is fully bought, 3
        /// wins. duration is the time left until the row's End. Nothing is chosen below stage 10.
        /// </summary>
        private void FindLimitedOfferItem(out string offerId, out TimeSpan duration)
        {
            offerId = null;
            duration = TimeSpan.Zero;

            // While a limited offer is on sale nothing is selected, so a running offer is never
            // replaced by this search.
            if (IsLimitedOfferOnSale)
            {
                return;
            }

            // 아직 한정 오퍼를 볼 레벨은 아님.
            if (SyncResources.StageNumber < 10)
            {
                return;
            }

            // 퍼블리셔가 서버의 시간 기준으로 Begin, End 를 정해서 보냈음.
            DateTime now = UtcNow();
            // Starting at int.MaxValue lets the first eligible row win. A later row must have a
            // strictly smaller priority, so on a tie the row enumerated first stays.
            int lastPriority = int.MaxValue;
            foreach (var a in SpecialOfferArgsDic)
            {
                if (a.Value.Priority == 0)
                {
                    continue;
                }
                var so = FindSpecialOfferById(a.Key);
                // Rows that cannot beat the current best are skipped before the window and
                // purchase checks.
                if (a.Value.Priority >= lastPriority)
                {
                    continue;
                }
                // Begin is inclusive and End exclusive, both compared against UTC plus the dev
                // offset. For example, a 10:00 to 16:00 window at 13:30 gives a duration of 2
                // hours 30 minutes.
                if (so.Begin <= now && now < so.End)
                {
                    if (IsPurchaseFinishedOffer(a.Key))
                    {
                        continue;
                    }
                    lastPriority = a.Value.Priority;
                    offerId = a.Key;
                    duration = so.End - now;
                }
            }
        }

        /// <summary>
        /// Unlike the limited search, this ignores Priority and stage and takes the first row in
        /// list order that is active and not fully bought. A nonzero-priority row can therefore
        /// land here; CopySpecialOfferToLimitedOffer moves it to the limited slot on the next shop
        /// list update.
        /// </summary>
        private void FindSpecialOfferItem(out string offerId, out TimeSpan duration)
        {
            offerId = null;
            duration = TimeSpan.Zero;

            if (IsSpecialOfferOnSale)
            {
                // 이미 노출중인 오퍼가 있음.
                return;
            }

            // 기획자가 지정해준대로 스페셜 오퍼를 본다.
            DateTime now = UtcNow();
            foreach (var pd in SpecialOffers)
            {
                if (pd.Begin <= now && now < pd.End)
                {
                    if (IsPurchaseFinishedOffer(pd.Id))
                    {
                        // 이미 구매된 오퍼일 경우만 제외.
                        continue;
                    }
                    offerId = pd.Id;
                    duration = pd.End - now;
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same selection as UpdateSpecialOffer, but instead of opening the dialog right
        /// away it starts a chore that waits for the town to be idle.
        /// </summary>
        [DevCommand("INAPP & TOY", "스페셜상품 받기시도")]
        private void ForceUpdateSpecialOffer()
        {
            string offerId;
            TimeSpan duration;
            FindSpecialOfferItem(out offerId, out duration);
            if (offerId == null)
            {
                return;
            }
            ApplySpecialOfferToStorage(offerId, duration);
            new SpecialOfferBegin { OfferId = offerId }.Dispatch();
            dialogOpenChore = Chore.Execute(DialogOpenSpecialOfferWaitingChore);
        }
        [DevCommand("INAPP & TOY", "한정상품 받기시도")]
        private void ForceUpdateLimitedOffer()
        {
            string offerId;
            TimeSpan duration;
            FindLimitedOfferItem(out offerId, out duration);
            if (offerId == null)
            {
                return;
            }
            ApplyLimitedOfferToStorage(offerId, duration);
            new LimitedOfferBegin { OfferId = offerId }.Dispatch();
            dialogOpenChore = Chore.Execute(DialogOpenLimitedOfferWaitingChore);
        }

        [DevCommand("INAPP & TOY", "지정 스페셜상품")]
        private IEnumerator ForceOpenSpecialOffer()
        {
            // Typing part of an id picks the first row in list order whose Id contains the text.
            // Blank input or a cancelled dialog does nothing.
            var dialog = InputDialog.Show("지정 스페셜상품", "스페셜 오퍼 ID의 일부를 입력해주세요", "확인", "취소", DialogOptions.AutoClose);
            yield return DialogEx.WaitForClose(dialog);
            if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty())
            {
                yield break;
            }

            string offerId = null;
            foreach (var so in SpecialOffers)
            {
                if (so.Id.Contains(dialog.Input))
                {
                    offerId = so.Id;
                    break;
                }
            }
            if (offerId.IsNullOrEmpty())
            {
                yield break;
            }
            // Gives 6 hours below stage 100 and 3 hours otherwise. Unlike normal selection, the
            // row's Begin/End window and purchase state are not checked.
            TimeSpan duration = TimeSpan.FromHours(SyncResources.StageNumber < 100 ? 6 : 3);


            var args = FindSpecialOfferArgsById(offerId);
            // The args entry exists for any row from the current list, because both collections
            // are built together. A nonzero priority routes the offer to the limited slot.
            if (args.Priority != 0)
            {
                ApplyLimitedOfferToStorage(offerId, duration);
                new LimitedOfferBegin { OfferId = offerId }.Dispatch();
                dialogOpenChore = Chore.Execute(DialogOpenLimitedOfferWaitingChore);
            }else
            {
                ApplySpecialOfferToStorage(offerId, duration);
                new SpecialOfferBegin { OfferId = offerId }.Dispatch();
                dialogOpenChore = Chore.Execute(DialogOpenSpecialOfferWaitingChore);
            }
        }
        [DevCommand("INAPP & TOY", "스페셜상품 노출 초기화")]
        private void ForceRemoveSpecialOffer()
        {
            // Moves every timestamp a week back and zeroes the duration, so the end time is past
            // and the popup gate is open for the next selection.
            BasicStorage.LastSpecialOfferDuration = TimeSpan.Zero;
            BasicStorage.NextSpecialOfferTime = Now().AddDays(-7);
            BasicStorage.LastSpecialOfferTime = Now().AddDays(-7);
            BasicStorage.LastAutoPopSpecialOfferDate = Now().AddDays(-7);
            BasicStorage.LastSpecialOfferId = null;
            StorageModule.Save<BasicStorage>();
            new SpecialOfferEnd().Dispatch();
        }

        [DevCommand("INAPP & TOY", "한정상품 노출 초기화")]
        private void ForceRemoveLimitedOffer()
        {
            BasicStorage.LastLimitedOfferDuration = TimeSpan.Zero;
            BasicStorage.NextLimitedOfferTime = Now().AddDays(-7);
            BasicStorage.LastLimitedOfferTime = Now().AddDays(-7);
            BasicStorage.LastAutoPopLimitedOfferDate = Now().AddDays(-7);
            BasicStorage.LastLimitedOfferId = null;
            StorageModule.Save<BasicStorage>();
            new LimitedOfferEnd().Dispatch();
        }

        [DevCommand("INAPP & TOY", "스페셜상품 종료")]
        private void ForceFinishSpecialOffer()
        {
            // With a zero duration the end time equals the stored start time, which is already
            // past, so the sale ends while the id stays. Nothing is saved here.
            BasicStorage.LastSpecialOfferDuration = TimeSpan.Zero;
            new SpecialOfferEnd().Dispatch();
        }

        [DevCommand("INAPP & TOY", "한정상품 종료")]
        private void ForceFinishLimitedOffer()
        {
            // 혹시 모를 방어코드.
            BasicStorage.LastSpecialOfferDuration = TimeSpan.Zero;
            new LimitedOfferEnd().Dispatch();
        }

        [DevCommand("INAPP & TOY", "결제상품 타임머신 시간확인")]
        private void OfferTimemachineNowForTest()
        {
            // Shows the offset in whole minutes; only positive values get a "+". For example, 30
            // shows "+30", -90 shows "-90" and 0 shows "0".
            string delta = BasicStorage.TimeAdjustForDev.TotalMinutes > 0
                    ? @"+" + ((int)BasicStorage.TimeAdjustForDev.TotalMinutes)
                    : ((int)BasicStorage.TimeAdjustForDev.TotalMinutes).ToString();

            BasicDialog.Show(delta + "분"
                                     , Now().ToString()
                                     , I18N.GetText("btn_ok")
                                     , options: DialogOptions.AutoClose);
        }

        [DevCommand("INAPP & TOY", "결제상품 타임머신")]
        private IEnumerator OfferTimemachineChangeForTest()
        {
            InputDialog dialog = InputDialog.Show("결제상품 시간 변경", "+- 분단위", "확인", "취소", options: DialogOptions.AutoClose);

            yield return DialogEx.WaitForClose(dialog);

            if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty())
            {
                yield break;
            }
            // Input must be an integer number of minutes. It is added to the current offset, so
            // +30 followed by an input of -45 gives -15. SaveNow writes it at once.
            if (!dialog.Input.IsIntFormat())
            {
                yield break;
            }

            BasicStorage.TimeAdjustForDev = BasicStorage.TimeAdjustForDev.Add(new TimeSpan(0, dialog.Input.ToInt(0), 0));
            StorageModule.SaveNow<BasicStorage>();
            string delta = BasicStorage.TimeAdjustForDev.TotalMinutes > 0
                    ? @"+" + ((int)BasicStorage.TimeAdjustForDev.TotalMinutes)
                    : ((int)BasicStorage.TimeAdjustForDev.TotalMinutes).ToString();

            BasicDialog.Show(delta + "분"
                                     , Now().ToString()
                                     , I18N.GetText("btn_ok")
                                     , options: DialogOptions.AutoClose);
        }

        [DevCommand("INAPP & TOY", "결제상품 타임머신 초기화")]
        private void OfferTimemachineResetForTest()
        {
            // Zeroing the offset makes Now and UtcNow follow TimeModule again.
            BasicStorage.TimeAdjustForDev = TimeSpan.Zero;
            StorageModule.SaveNow<BasicStorage>();

            BasicDialog.Show("+0 분"
                                     , Now().ToString()
                                     , I18N.GetText("btn_ok")
                                     , options: DialogOptions.AutoClose);
        }

        private DateTime UtcNow()
        {
            // Row windows are checked against this UTC time, while stored start and end times use
            // Now below. Both carry the same offset, so shifting it moves every offer check
            // together.
            return TimeModule.UtcNow() + BasicStorage.TimeAdjustForDev;
        }
        private DateTime Now()
        {
            return TimeModule.Now() + BasicStorage.TimeAdjustForDev;
        }

        private void ApplySpecialOfferToStorage(string offerId, TimeSpan duration)
        {
            // The end time becomes now plus the remaining time until the row's UTC End, so the
            // local countdown lasts as long as the row's window has left.
            DateTime now = Now();
            BasicStorage.LastSpecialOfferDuration = duration;
            BasicStorage.LastSpecialOfferTime = now;
            // Setting the popup date a day back opens the 22-hour gate at once. With now at 12:00,
            // the date becomes 12:00 yesterday, and 22 hours later is 10:00 today, which is
            // already past.
            BasicStorage.LastAutoPopSpecialOfferDate = now.AddDays(-1);
            BasicStorage.LastSpecialOfferId = offerId;

            //클라 측에도 다음 오퍼가 나오는 시간을 지정한다. 물론 서버에서 다른 Id로 덮어씌우겠지만, 자동 출현 후 결제를 못하고 도망갔을 때 사용.
            BasicStorage.NextSpecialOfferTime = now.AddDays(3);
            StorageModule.Save<BasicStorage>();
        }
        private void ApplyLimitedOfferToStorage(string offerId, TimeSpan duration)
        {
            // Limited-slot counterpart of ApplySpecialOfferToStorage, with the same one-day-back
            // popup date so the gate is open at once.
            DateTime now = Now();
            BasicStorage.LastLimitedOfferDuration = duration;
            BasicStorage.LastLimitedOfferTime = now;
            BasicStorage.LastAutoPopLimitedOfferDate = now.AddDays(-1);
            BasicStorage.LastLimitedOfferId = offerId;

            //클라 측에도 다음 오퍼가 나오는 시간을 지정한다. 물론 서버에서 다른 Id로 덮어씌우겠지만, 자동 출현 후 결제를 못하고 도망갔을 때 사용.
            BasicStorage.NextLimitedOfferTime = now.AddDays(3);
            StorageModule.Save<BasicStorage>();
        }

        /// <summary>
        /// When the stored special offer has nonzero priority, this copies its id, times and popup
        /// date into the limited slot, replacing any limited offer stored there. It then clears the
        /// special slot.
        /// </summary>
        private void CopySpecialOfferToLimitedOffer()
        {
            if (!BasicStorage.LastSpecialOfferId.IsNullOrEmpty())
            {
                var args = FindSpecialOfferArgsById(BasicStorage.LastSpecialOfferId);
                if (args != null)
                {
                    if (args.Priority != 0)
                    {
                        BasicStorage.LastLimitedOfferDuration = BasicStorage.LastSpecialOfferDuration;
                        BasicStorage.LastLimitedOfferTime = BasicStorage.LastSpecialOfferTime;
                        BasicStorage.LastAutoPopLimitedOfferDate = BasicStorage.LastAutoPopSpecialOfferDate;
                        BasicStorage.LastLimitedOfferId = BasicStorage.LastSpecialOfferId;

                        BasicStorage.NextLimitedOfferTime = BasicStorage.NextSpecialOfferTime;

                        BasicStorage.LastSpecialOfferDuration = TimeSpan.Zero;    //혹시 모를 방어코드.

                        // These special timestamps are parked a year back using DateTime.Now
                        // directly, without the dev offset, so the special slot reads as long
                        // expired.
                        BasicStorage.NextSpecialOfferTime = DateTime.Now.AddYears(-1);
                        BasicStorage.LastSpecialOfferTime = DateTime.Now.AddYears(-1);
                        BasicStorage.LastAutoPopSpecialOfferDate = DateTime.Now.AddYears(-1);
                        BasicStorage.LastSpecialOfferId = null;
                        StorageModule.Save<BasicStorage>();
                    }
                }
            }
        }

        
        /// <summary>
        /// Checks once per one-second game wait and loops with no limit until every idle condition
        /// below holds at once; a missing town module counts as not ready. It then hands off to
        /// OpenSpecialOfferDialog, which re-checks the sale and may show nothing.
        /// </summary>
        private IEnumerator DialogOpenSpecialOfferWaitingChore()
        {
            while (true)
            {
                yield return WaitFor.GameSeconds(1f);
                var tutorialModule = GameSystem.FindModule<TownTutorial>();
                var cutsceneModule = GameSystem.FindModule<TownCutscene>();
                var popupSeqModule = GameSystem.FindModule<TownPopupSequenceModule>();
                if (appStateModule.CurrentState == AppStateModule.State.Town && //타운에 있고
                    tutorialModule != null && tutorialModule.CurrentKind == TownTutorial.Kind.None && //튜토리얼 끝나 있고
                    popupSeqModule != null && popupSeqModule.Current == TownPopupSequenceModule.Sequence.End && //팝업 시퀀스가 끝나있고
                    cutsceneModule != null && !cutsceneModule.IsOnPlaying() && //컷신도 진행 중이 아니고
                    dialogModule.GetQueueLength() == 0 &&   // 다른 창이 없는 상황에서
                    !customDialogCanvasRt.GetActiveSelf())   // 다른 창이 없는 상황에서
                {
                    // 스페셜 오퍼 창을 출력한다.
                    dialogOpenChore = Chore.Execute(OpenSpecialOfferDialog);
                    break;
                }
            }

        }

        /// <summary>
        /// Same idle gate as DialogOpenSpecialOfferWaitingChore, ending in OpenLimitedOfferDialog,
        /// which re-checks the limited sale before showing.
        /// </summary>
        private IEnumerator DialogOpenLimitedOfferWaitingChore()
        {
            while (true)
            {
                yield return WaitFor.GameSeconds(1f);
                var tutorialModule = GameSystem.FindModule<TownTutorial>();
                var cutsceneModule = GameSystem.FindModule<TownCutscene>();
                var popupSeqModule = GameSystem.FindModule<TownPopupSequenceModule>();
                if (appStateModule.CurrentState == AppStateModule.State.Town && //타운에 있고
                    tutorialModule != null && tutorialModule.CurrentKind == TownTutorial.Kind.None && //튜토리얼 끝나 있고
                    popupSeqModule != null && popupSeqModule.Current == TownPopupSequenceModule.Sequence.End && //팝업 시퀀스가 끝나있고
                    cutsceneModule != null && !cutsceneModule.IsOnPlaying() && //컷신도 진행 중이 아니고
                    dialogModule.GetQueueLength() == 0 &&   // 다른 창이 없는 상황에서
                    !customDialogCanvasRt.GetActiveSelf())   // 다른 창이 없는 상황에서
                {
                    // 한정 오퍼 창을 출력한다.
                    dialogOpenChore = Chore.Execute(OpenLimitedOfferDialog);
                    break;
                }
            }
        }

    }
}
