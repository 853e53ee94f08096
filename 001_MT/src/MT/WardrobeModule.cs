/*
 * Tracks which costumes the player has collected, which one each character wears in each slot, and
 * which costumes each character has been shown, all held in the static CostumeStorage and written
 * out through StorageModule.Save after each change. Collections and slot changes can be queued
 * during an episode and applied together by ExecuteReserves; until then, Get with withReserved
 * reads the queued slot changes first. GetState ranks a costume as Collected, Unlocked, Locked or
 * Hidden. It does this from the collection, the character's default outfit, story progress for
 * timeline entries, the character's sharing flag and the sale list. GetAllValidCostumes and the
 * unseen checks both build on GetState. UpdateCharacterParts pushes the current choices onto a
 * spine character, and ApplyCharacterParts writes that character's overrides back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using UnityEngine;

namespace MT
{
    using Common;
    using Model;

    public class WardrobeModule : Module
    {
        /// <summary>
        /// Both are filled by injection: syncModule reports each new collection from Collect, and
        /// stageProgressModule supplies the stage limit used to drop locked timeline costumes in
        /// GetAllValidCostumes.
        /// </summary>
        [Injection] SyncReportModule syncModule;
        [Injection] StageProgressModule stageProgressModule;

        /// <summary>
        /// These properties return the static storage collections themselves, so any edit made here
        /// changes the saved data and must be followed by
        /// StorageModule.Save&lt;CostumeStorage&gt;() to be written out; WearCostumes is keyed by
        /// character id and slot type together.
        /// </summary>
        public Dictionary<string, CostumeItemType, CostumeItem> WearCostumes => CostumeStorage.WearCostumes;
        public HashSet<CostumeItem> CollectCostumes => CostumeStorage.CollectCostumes;
        /// <summary>
        /// A queued slot change; its default value has a null CharacterId, which Get relies on to
        /// tell a real match from FirstOrDefault's empty result.
        /// </summary>
        public struct ChangeReserveItem
        {
            public CostumeItemType ItemType;
            public string CharacterId;
            public CostumeItem CostumeItem;
        }
        /// <summary>
        /// The queues live only in memory and are emptied by ExecuteReserves or when the module is
        /// unregistered, so queued entries not executed by then are dropped.
        /// </summary>
        List<CostumeItem> collectReserveList = new List<CostumeItem>();
        List<ChangeReserveItem> changeReserveList = new List<ChangeReserveItem>();

        public override void OnRegistered()
        {
            // GetState and GetAllValidCostumes read CostumeTimeline.ItemMap and Items, so the
            // timeline is loaded once here before any of them can run.
            if (CostumeTimeline.IsInitialized == false)
                CostumeTimeline.Load();
        }
        public override void OnUnregistering()
        {
            collectReserveList.Clear();
            changeReserveList.Clear();
        }

        public void Collect(CostumeItem costumeItem)
        {
            // GetState is called without a character, so an item owned by a character is reported
            // Collected mainly through its timeline branch; the HashSet Add below still stops a
            // repeat from syncing or saving twice.
            CostumeState costumeState = GetState(costumeItem);
            if (costumeState == CostumeState.Collected)
                return;

            if (CollectCostumes.Add(costumeItem))
            {
                // Reports the purchase by the item's unique key before the storage is saved.
                syncModule.BuyCostume(costumeItem.GetUniqueKey(), default);
                StorageModule.Save<CostumeStorage>();
                // Collected items are marked seen under their owner so they do not raise the
                // unseen flag checked by HasAnyUnseenCostume.
                TryAddSeenCostume(costumeItem.CharacterId, costumeItem);

                // The Collected message is sent only when the set really grew, never for a costume
                // already owned.
                new Collected().Dispatch();
            }
        }

        public class Collected : MessageBase
        {
        }

        /// <summary>
        /// 아이템의 보관함 노출 상태를 구함
        /// </summary>
        /// <param name="costumeItem">의상</param>
        /// <param name="characterId">특정 캐릭터 일 경우</param>
        /// <param name="withReserved">수집 및 장착 예약 포함 여부</param>
        /// <param name="withDefaultCostume">기본 복장 포함 여부</param>
        public CostumeState GetState(CostumeItem costumeItem, string characterId = null, bool withReserved = false, bool withDefaultCostume = true)
        {
            // Queued collections count only when withReserved is true, so callers previewing the
            // end of an episode see them as owned.
            bool isCollected = CollectCostumes.Contains(costumeItem) ||
                         withReserved && collectReserveList.Contains(costumeItem);

            // An item counts as default only for its own character; the owner check short-circuits
            // before GetDefault, which throws for an item type it has no case for, such as
            // Unknown, when the character's spine row exists.
            bool isDefault =
                withDefaultCostume &&
                costumeItem.CharacterId == characterId &&
                costumeItem.CostumeId == GetDefault(costumeItem.ItemType, characterId).CostumeId;

            // Collected or default items return Collected here only when they belong to the asked
            // character; another character's collected item falls through to the timeline, sharing
            // and sale checks.
            if (isCollected || isDefault)
                if (costumeItem.CharacterId == characterId)
                    return CostumeState.Collected;

            // A timeline entry decides the state by itself, ahead of the sharing rule and the sale
            // list.
            TimelineItem timelineItem = CostumeTimeline.ItemMap.GetOrDefault(costumeItem);
            if (timelineItem != null)
                return GetTimelineItemState(timelineItem, costumeItem, isCollected, characterId);

            // A character flagged CostumeShareable can use any collected costume of another
            // character, e.g. character A asking about B's collected coat with no timeline entry
            // gets Collected, while a non-shareable A falls through and gets Hidden unless the
            // coat is on sale.
            if (isCollected && characterId != null)
            {
                CharacterRow characterItem = GameDB.CharacterTable.IdMap[characterId];
                bool isCreateable = characterItem.Specialty.HasFlag(CharacterSpecialty.CostumeShareable);
                if (isCreateable)
                    return CostumeState.Collected;
            }

            // Costumes on the sale list are judged by GetSaleItemState, which hides them from
            // every character but their owner.
            if (CostumeSaleDB.Exist(costumeItem.GetUniqueKey(), false))
                return GetSaleItemState(costumeItem, characterId);

            return CostumeState.Hidden;
        }

        /// <summary>
        /// 이번 에피소드에서 의상을 획득할 수 있도록 예약
        /// </summary>
        public void ReserveCollect(CostumeItem costumeItem)
        {
            // Duplicates are allowed here; Collect ignores an item already in the collection.
            collectReserveList.Add(costumeItem);
        }

        /// <summary>
        /// 이번 에피소드가 끝나면 의상을 장착하도록 예약
        /// </summary>
        public void ReserveSet(CostumeItemType itemType, string characterId, CostumeItem costumeItem)
        {
            // Several entries for the same character and slot can pile up: Get returns the first
            // one, while ExecuteReserves applies them in order, so the last one ends up saved.
            changeReserveList.Add(new ChangeReserveItem {ItemType = itemType, CharacterId = characterId, CostumeItem = costumeItem});
        }

        /// <summary>
        /// 의상 획득 or 장착 예약을 실행
        /// </summary>
        public void ExecuteReserves()
        {
            // Collections run before slot changes; Set compares against the saved value only, so
            // the queues do not affect it while they are being drained.
            foreach (CostumeItem costumeItem in collectReserveList)
                Collect(costumeItem);

            foreach (ChangeReserveItem changeReserveItem in changeReserveList)
                Set(changeReserveItem.ItemType, changeReserveItem.CharacterId, changeReserveItem.CostumeItem);

            // The queues are cleared only after both loops finish.
            collectReserveList.Clear();
            changeReserveList.Clear();
        }

        /// <summary>
        /// 캐릭터의 스파인(Jacket, Pants, Cosmetic, BodyColor, HairColor, EyebrowColor, EyelashesColor, PupilColor, LipsColor)를 적용
        /// </summary>
        public void UpdateCharacterParts(string characterId, CompositeSpineCharacter spineCharacter)
        {
            // Every override is reset first so a slot with no stored choice does not keep a value
            // from an earlier call.
            spineCharacter.OverrideJacket = default;
            spineCharacter.OverridePants = default;
            spineCharacter.OverrideCosmetic = default;

            spineCharacter.OverrideBodyColor = null;
            spineCharacter.OverrideHairColor = null;
            spineCharacter.OverrideEyebrowColor = null;
            spineCharacter.OverrideEyelashesColor = null;
            spineCharacter.OverridePupilColor = null;
            spineCharacter.OverrideLipsColor = null;

            // Get is called with withReserved set, so queued changes appear on the character
            // before they are saved; an empty slot yields an item of type Unknown.
            spineCharacter.SetCostume(Get(CostumeItemType.Jacket, characterId, true));
            spineCharacter.SetCostume(Get(CostumeItemType.Pants, characterId, true));
            spineCharacter.SetCostume(Get(CostumeItemType.Cosmetic, characterId, true));

            spineCharacter.SetCostume(Get(CostumeItemType.BodyColor, characterId, true));
            spineCharacter.SetCostume(Get(CostumeItemType.HairColor, characterId, true));
            spineCharacter.SetCostume(Get(CostumeItemType.EyebrowColor, characterId, true));
            spineCharacter.SetCostume(Get(CostumeItemType.EyelashesColor, characterId, true));
            spineCharacter.SetCostume(Get(CostumeItemType.LipsColor, characterId, true));
            spineCharacter.SetCostume(Get(CostumeItemType.PupilColor, characterId, true));
            // Apply runs once, after all nine slots are set.
            spineCharacter.Apply();
        }

        public bool ApplyCharacterParts(string characterId, CompositeSpineCharacter spineCharacter)
        {
            // The results are combined with |= rather than ||, so every slot is written even after
            // an earlier slot already reported a change.
            bool isChanged = Set(CostumeItemType.Jacket, characterId, spineCharacter.OverrideJacket);
            isChanged |= Set(CostumeItemType.Pants, characterId, spineCharacter.OverridePants);
            isChanged |= Set(CostumeItemType.Cosmetic, characterId, spineCharacter.OverrideCosmetic);
            // Color overrides go through the string overload, where a null or empty name becomes a
            // default item that clears the slot.
            isChanged |= Set(CostumeItemType.BodyColor, characterId, spineCharacter.OverrideBodyColor.GetNameIfNotNull());
            isChanged |= Set(CostumeItemType.HairColor, characterId, spineCharacter.OverrideHairColor.GetNameIfNotNull());
            isChanged |= Set(CostumeItemType.EyebrowColor, characterId, spineCharacter.OverrideEyebrowColor.GetNameIfNotNull());
            isChanged |= Set(CostumeItemType.EyelashesColor, characterId, spineCharacter.OverrideEyelashesColor.GetNameIfNotNull());
            isChanged |= Set(CostumeItemType.LipsColor, characterId, spineCharacter.OverrideLipsColor.GetNameIfNotNull());
            isChanged |= Set(CostumeItemType.PupilColor, characterId, spineCharacter.OverridePupilColor.GetNameIfNotNull());

            return isChanged;
        }

        /// <summary>
        /// 캐릭터에게 착용중인 의상을 구함
        /// </summary>
        /// <param name="characterId"></param>
        /// <param name="withReserved">예약된 사항을 포함하여 구할거면 true/저장내용을 구할거면 false</param>
        /// <returns>의상 코드, 없을 경우 default</returns>
        public CostumeItem Get(CostumeItemType itemType, string characterId, bool withReserved = true)
        {
            if (withReserved)
            {
                // FirstOrDefault yields a default ChangeReserveItem when nothing matches, whose
                // CharacterId is null, so the next check accepts only a real match for a non-null
                // characterId.
                ChangeReserveItem changedTable = changeReserveList.FirstOrDefault(item => item.CharacterId == characterId && item.ItemType == itemType);
                if (changedTable.CharacterId == characterId)
                    return changedTable.CostumeItem;
            }

            // An empty slot returns an item of type Unknown with a null id instead of throwing,
            // and callers detect it by its ItemType.
            return WearCostumes.TryGetValue(characterId, itemType, out CostumeItem result) ? result : InvalidCostumeItem(characterId);
        }

        public CostumeItem GetOrDefault(CostumeItemType itemType, string characterId)
        {
            CostumeItem item = Get(itemType, characterId);
            // An empty slot comes back as type Unknown, so this check fails and the character's
            // default for the slot is used instead.
            if (item.ItemType == itemType)
                return item;

            return GetDefault(itemType, characterId);
        }

        /// <summary>
        /// 캐릭터의 의상을 변경
        /// </summary>
        /// <param name="characterId">캐릭터 ID</param>
        /// <param name="costumeItem">의상 정보</param>
        /// <returns>변경 여부</returns>
        public bool Set(CostumeItemType itemType, string characterId, CostumeItem costumeItem)
        {
            // Unknown is not a real slot and is never written.
            if (itemType == CostumeItemType.Unknown)
                return false;

            // The comparison is against the saved value, not a queued one, so a queued change does
            // not make a real change look redundant.
            CostumeItem prevCostumeItem = Get(itemType, characterId, false);
            if (prevCostumeItem == costumeItem)
                return false;

            // The old entry is always removed, and a new one is added only when the item has an
            // id, so passing a default or invalid item clears the slot.
            WearCostumes.Remove(characterId, itemType);
            if (costumeItem.CostumeId.IsNullOrEmpty() == false)
                WearCostumes.Add(characterId, itemType, costumeItem);

            // Saved on each real change; unchanged calls return false above without saving.
            StorageModule.Save<CostumeStorage>();

            return true;
        }

        public bool Set(CostumeItemType itemType, string characterId, string id)
        {
            // A null or empty id becomes the default item, which Set treats as clearing the slot.
            return Set(itemType, characterId, id.IsNullOrEmpty() ? default : new CostumeItem(itemType, characterId, id));
        }


        public CostumeItem GetDefault(CostumeItemType itemType, string characterId)
        {
            // A missing character or spine has already been logged by FindSpineByCharacterId, and
            // the result here is the invalid item.
            SpineRow spineRow = FindSpineByCharacterId(characterId);
            if (spineRow == null)
                return InvalidCostumeItem(characterId);

            // Jacket and pants come from the spine info and the cosmetic from the first cosmetic
            // entry; color slots have no default and any other type throws.
            string id = itemType switch
            {
                CostumeItemType.Jacket => spineRow.Info.Jacket,
                CostumeItemType.Pants => spineRow.Info.Pants,
                CostumeItemType.Cosmetic => spineRow.Cosmetics.Count == 0 ? null : spineRow.Cosmetics[0].Id,
                CostumeItemType.BodyColor => null,
                CostumeItemType.HairColor => null,
                CostumeItemType.EyebrowColor => null,
                CostumeItemType.EyelashesColor => null,
                CostumeItemType.LipsColor => null,
                CostumeItemType.PupilColor => null,
                _ => throw new ArgumentOutOfRangeException(nameof(itemType), itemType, null)
            };

            return id.IsNullOrEmpty() ? InvalidCostumeItem(characterId) : new CostumeItem(itemType, characterId, id);
        }

        public bool HasAnyUnseenCostume()
        {
            // Without a CharacterViewModule there is no character list to check, so the answer is
            // false.
            var characterViewModule = GameSystem.FindModule<CharacterViewModule>();
            if (characterViewModule == null)
                return false;

            List<Character> characters = characterViewModule.GetCharacters();
            foreach (Character character in characters)
            {
                // The module found above is passed along so each per-character check does not look
                // it up again.
                bool hasAnyUnseenCostume = HasAnyUnseenCostume(character.CharacterId, characterViewModule);
                if (hasAnyUnseenCostume)
                    return true;
            }

            return false;
        }

        public bool HasAnyUnseenCostume(string characterId, CharacterViewModule characterViewModule = null)
        {
            if (characterViewModule == null)
            {
                characterViewModule = GameSystem.FindModule<CharacterViewModule>();
                if (characterViewModule == null)
                    return false;
            }

            Character character = characterViewModule.FindCharacter(characterId);
            if (character == null)
                return false;

            var validCostumes = GetAllValidCostumes(character);
            foreach (KeyValuePair<CostumeItemType, List<CostumeItem>> pair in validCostumes)
            {
                foreach (CostumeItem costumeItem in pair.Value)
                {
                    // Only Collected and Unlocked costumes can count as unseen; Locked and Hidden
                    // ones are skipped.
                    CostumeState state = GetState(costumeItem, character.CharacterId);
                    if (state == CostumeState.Locked || state == CostumeState.Hidden)
                        continue;

                    if (HasSeenCostume(character.CharacterId, costumeItem))
                        continue;

                    return true;
                }
            }

            return false;
        }

        public Dictionary<CostumeItemType, List<CostumeItem>> GetAllValidCostumes(Character character)
        {
            // Only the jacket, pants and cosmetic slots are gathered; color slots never appear in
            // the result.
            Dictionary<CostumeItemType, List<CostumeItem>> result = new Dictionary<CostumeItemType, List<CostumeItem>>
            {
                {CostumeItemType.Jacket, new List<CostumeItem>()},
                {CostumeItemType.Pants, new List<CostumeItem>()},
                {CostumeItemType.Cosmetic, new List<CostumeItem>()},
            };

            CharacterRow characterRow = GameDB.CharacterTable.IdMap[character.CharacterId];
            bool isCostumeShareable = characterRow.Specialty.HasFlag(CharacterSpecialty.CostumeShareable);

            // A HashSet removes duplicates when the same costume comes from more than one of the
            // sources below.
            HashSet<CostumeItem> validCostumes = new HashSet<CostumeItem>();

            // 기본 콘텐츠의 의상 수집
            foreach (TimelineItem item in CostumeTimeline.Items)
                validCostumes.Add(item.Item);

            // 획득한 다른 캐릭터의 의상도 있을 수 있음
            validCostumes.AddRange(CollectCostumes);

            // 기본 의상을 추가
            validCostumes.Add(GetDefault(CostumeItemType.Jacket, character.CharacterId));
            // GetDefault may return the Unknown-type invalid item, which the loop below skips.
            validCostumes.Add(GetDefault(CostumeItemType.Pants, character.CharacterId));
            validCostumes.Add(GetDefault(CostumeItemType.Cosmetic, character.CharacterId));

            // 코스튬 판매 리스트 콘텐츠의 의상 수집
            List<string> allCostumeSaleUniqueKeys = CostumeSaleDB.GetAllUniqueKeys();
            // Sale entries are added only when CostumeSaleHelper.IsValid accepts their unique key.
            foreach (string uniqueKey in allCostumeSaleUniqueKeys)
            {
                if (CostumeSaleHelper.IsValid(uniqueKey) == false)
                    continue;

                validCostumes.Add(CostumeItem.FromUniqueKey(uniqueKey));
            }
            // 기본 의상 필터
            SpineRow characterSpine = SpineDB.GetRow(GameDB.CharacterTable.IdMap[character.CharacterId].Spine);
            foreach (CostumeItem item in validCostumes)
            {
                if (item.ItemType == CostumeItemType.Unknown)
                    continue;

                // Costumes owned by another character are kept only for characters flagged
                // CostumeShareable.
                bool isUsingOtherCharacterParts = item.CharacterId != character.CharacterId;
                if (isCostumeShareable == false && isUsingOtherCharacterParts)
                    continue;

                CostumeState state = GetState(item, character.CharacterId);
                if (state == CostumeState.Hidden)
                    continue;

                // A costume is kept only if its owner's spine has the same body type as this
                // character's spine.
                SpineRow itemSpine = SpineDB.GetRow(GameDB.CharacterTable[item.CharacterId].Spine);
                if (itemSpine.Info.BodyType != characterSpine.Info.BodyType)
                    continue;

                switch (item.ItemType)
                {
                    case CostumeItemType.Jacket:
                    case CostumeItemType.Pants:
                        CharacterPartsRow characterParts = GameDB.CharacterPartsTable[item.CostumeId];
                        // Parts marked Exclusive stay with their owner even when the character
                        // could otherwise share.
                        if (characterParts.Specialty.HasFlag(PartsSpecialty.Exclusive) && isUsingOtherCharacterParts)
                            continue;
                        break;
                    case CostumeItemType.Cosmetic:
                        CosmeticInfo equippedCosmetic = itemSpine.GetCosmeticInfo(item.CostumeId);

                        // A cosmetic is blocked by an exclusive hair or accessory part; a missing
                        // parts row does not block it.
                        CharacterPartsRow hairParts = GameDB.CharacterPartsTable[equippedCosmetic.Hair];
                        if (hairParts != null && hairParts.Specialty.HasFlag(PartsSpecialty.Exclusive) && isUsingOtherCharacterParts)
                            continue;

                        CharacterPartsRow accessoryParts = GameDB.CharacterPartsTable[equippedCosmetic.Accessory];
                        if (accessoryParts != null && accessoryParts.Specialty.HasFlag(PartsSpecialty.Exclusive) && isUsingOtherCharacterParts)
                            continue;
                        break;
                }

                // 부위 해금 에피소드 찾기
                TimelineItem timelineItem = CostumeTimeline.ItemMap.GetOrDefault(item);
                if (timelineItem != null)
                {
                    // The lock is judged for the item's owner; a locked entry stays listed only
                    // when its quest's cost sum is known and within the stage limit, e.g. a sum of
                    // 12 with MainStageNumberLimit 10 is dropped, and a sum of 8 is kept.
                    CostumeState itemState = GetState(item, item.CharacterId);
                    if (itemState == CostumeState.Locked)
                    {
                        int costPreference = StoryQuestDB.CalcCostSum(timelineItem.QuestId);
                        if (costPreference == -1 || stageProgressModule.MainStageNumberLimit < costPreference)
                            continue;
                    }
                }

                result[item.ItemType].Add(item);
            }

            return result;
        }

        /// <summary>
        /// 게임을 처음 실행했을 때 기본/수집으로 있는 의상에 대한 본 기록 처리
        /// </summary>
        public static void CorrectSeenCostumes()
        {
            // Collected costumes are recorded as seen under their owner, the same rule Collect
            // uses.
            foreach (CostumeItem collectCostume in CostumeStorage.CollectCostumes)
                TryAddSeenCostume(collectCostume.CharacterId, collectCostume);

            foreach (CharacterRow characterRow in GameDB.CharacterTable.Rows)
            {
                // Characters whose Spine is not in SpineDB are skipped.
                if (SpineDB.Exist(characterRow.Spine) == false) // 모션 스파인
                    continue;

                SpineRow spineRow = SpineDB.GetRow(characterRow.Spine);

                // 기본 의상들에 대해서도 본 기록을 추가
                if (spineRow.Info.Jacket.IsNullOrEmpty() == false)
                    TryAddSeenCostume(characterRow.Id, new CostumeItem(CostumeItemType.Jacket, characterRow.Id, spineRow.Info.Jacket));
                if (spineRow.Info.Pants.IsNullOrEmpty() == false)
                    TryAddSeenCostume(characterRow.Id, new CostumeItem(CostumeItemType.Pants, characterRow.Id, spineRow.Info.Pants));
                if (0 < spineRow.Cosmetics.Count && spineRow.Cosmetics[0].Id.IsNullOrEmpty() == false)
                    TryAddSeenCostume(characterRow.Id, new CostumeItem(CostumeItemType.Cosmetic, characterRow.Id, spineRow.Cosmetics[0].Id));
            }

            // TryAddSeenCostume already saves each new record; this save runs once more at the
            // end, even when nothing was added.
            StorageModule.Save<CostumeStorage>();
        }

        /// <summary>
        /// 의상을 본 적이 있는지 검사
        /// </summary>
        public static bool HasSeenCostume(string characterId, CostumeItem costumeItem)
        {
            // A character with no seen record has seen nothing yet.
            if (CostumeStorage.SeenCostumes.ContainsKey(characterId) == false)
                return false;

            return CostumeStorage.SeenCostumes[characterId].Contains(costumeItem);
        }

        public static void TryAddSeenCostume(string characterId, CostumeItem costumeItem)
        {
            // The per-character set is created on first use, and a save happens only when a new
            // record is added, so repeated calls do not write again.
            if (CostumeStorage.SeenCostumes.ContainsKey(characterId) == false)
                CostumeStorage.SeenCostumes.Add(characterId, new HashSet<CostumeItem>());

            if (CostumeStorage.SeenCostumes[characterId].Contains(costumeItem) == false)
            {
                CostumeStorage.SeenCostumes[characterId].Add(costumeItem);
                StorageModule.Save<CostumeStorage>();
            }
        }

        CostumeState GetTimelineItemState(TimelineItem timelineItem, CostumeItem costumeItem, bool isCollected, string characterId = null)
        {
            QuestRow questRow = GameDB.QuestTable[timelineItem.QuestId];
            // An owned costume asked about for another character stays locked until the story
            // passes its quest, e.g. quest chapter 2 episode 3: area 2 day 3 gives Locked, area 2
            // day 4 or area 3 gives Collected.
            if (isCollected && costumeItem.CharacterId != characterId)
            {
                if (StoryStorage.CurrentAreaNumber < questRow.ChapterNum ||
                    (StoryStorage.CurrentAreaNumber == questRow.ChapterNum && StoryStorage.CurrentDayNumber <= questRow.EpisodeNum)
                    )
                    return CostumeState.Locked;
                else
                    return CostumeState.Collected;
            }

            // A quest in a later chapter than the current area is locked for everyone.
            if (questRow.ChapterNum > StoryStorage.CurrentAreaNumber)
                return CostumeState.Locked;

            // Here the chapter is at or before the current area, so this passes when the chapter
            // is earlier or the episode is before the current day; OpenType.Collect then gives
            // Collected and every other open type gives Unlocked, whoever asks.
            if (questRow.ChapterNum < StoryStorage.CurrentAreaNumber ||
                questRow.EpisodeNum < StoryStorage.CurrentDayNumber)
                return timelineItem.OpenType == OpenType.Collect ? CostumeState.Collected : CostumeState.Unlocked;

            // Same chapter with a later episode stays locked.
            if (questRow.EpisodeNum > StoryStorage.CurrentDayNumber)
                return CostumeState.Locked;

            // From here the quest's chapter and episode match the current ones; an EpisodeClear
            // item counts as collected for its owner only.
            if (timelineItem.OpenCondition == OpenCondition.EpisodeClear)
                return timelineItem.Item.CharacterId == characterId ? CostumeState.Collected : CostumeState.Locked;

            if (timelineItem.Item.CharacterId != characterId)
                return CostumeState.Locked;

            // Progress unlocks once the quest is among the current quests, ChapterClear once it is
            // among the completed day quests, and any other condition throws.
            if (timelineItem.OpenCondition == OpenCondition.Progress)
            {
                if (StoryStorage.CurrentQuests.Contains(timelineItem.QuestId))
                    return CostumeState.Unlocked;
            }
            else if (timelineItem.OpenCondition == OpenCondition.ChapterClear)
            {
                if (StoryStorage.CompletedDayQuests.Contains(timelineItem.QuestId))
                    return CostumeState.Unlocked;
            }
            else
                throw new ArgumentOutOfRangeException();

            // The matching episode has not yet reached the needed quest state.
            return CostumeState.Locked;
        }

        CostumeState GetSaleItemState(CostumeItem costumeItem, string characterId = null)
        {
            // Sale costumes are shown only to their own character; every other character gets
            // Hidden, including the null character used by Collect.
            if (costumeItem.CharacterId != characterId)
                return CostumeState.Hidden;

            return CostumeSaleHelper.IsUnlocked(costumeItem.GetUniqueKey()) ? CostumeState.Unlocked : CostumeState.Locked;
        }

        SpineRow FindSpineByCharacterId(string characterId)
        {
            // Both failures are logged and return null rather than throwing; GetDefault turns that
            // into the invalid item.
            CharacterRow characterRow = GameDB.CharacterTable.Find(characterId);
            if (characterRow == null)
            {
                Debug.LogError($"존재하지 않는 캐릭터 {characterId}");
                return null;
            }

            SpineRow spineRow = SpineDB.GetRow(characterRow.Spine);
            if (spineRow == null)
            {
                Debug.LogError($"존재하지 않는 스파인 캐릭터 {characterRow.Spine}");
                return null;
            }

            return spineRow;
        }

        /// <summary>
        /// The marker for no costume: type Unknown with a null id; Set rejects it when the slot
        /// type is Unknown, and clears the slot when it is passed with a real slot type.
        /// </summary>
        CostumeItem InvalidCostumeItem(string characterId) => new CostumeItem(CostumeItemType.Unknown, characterId, null);
    }
}
