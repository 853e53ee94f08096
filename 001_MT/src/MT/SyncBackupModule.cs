/*
 * Keeps five server-side copies of local save data in step with the local storage modules: story,
 * story character, story prop, costume and stash. Each storage area is mirrored into an in-memory
 * clone solid, and CopyFromStorage refreshes every clone on registration, on server swap and on
 * account clear. During the login backup task, the handler first asks the server for its
 * timestamps. It then syncs the solids one at a time in a fixed order: it downloads into storage
 * when the server is newer or marks the solid obsolete, and uploads when the client is newer.
 * After login, each storage SaveSucceeded message compares storage with its clones and uploads
 * only the solids whose content changed.
 */
using System;
using System.Collections.Generic;
using MT.Model;
using Melvezo;
using System.Collections;
using MT.Protocol;
using MT.Common;
using System.Linq;

namespace MT
{
    // 파일 rule은 SyncReportModule 참조
    public class SyncBackupModule : Module
    {
        // 로그인 직후 더미 업로드가 발생할 확률이 높다. 그래서 일정 기간 저장 지연 설정.
        private const float SYNC_MIN_INTERVAL = 5.0f;

        /// <summary>
        /// The injected storage modules supply the Timestamp that the clone solids copy. Their
        /// SaveSucceeded messages drive the automatic uploads handled further down.
        /// </summary>
        [Injection]
        StorageModule<StoryStorage> storyStorageModule;
        [Injection]
        StorageModule<CostumeStorage> costumeStorageModule;
        [Injection]
        StorageModule<StashStorage> stashStorageModule;

        /// <summary>
        /// Only IsOpened is read here, as a guard before the fire-and-forget uploads. The login
        /// sync sends its requests through WaitFor.Reply instead.
        /// </summary>
        [Injection]
        ServerModule serverModule;

        // 클론 솔리드
        StorySolid clientStory = new StorySolid();
        /// <summary>
        /// The character and prop clones are filled from the same StoryStorage as clientStory and
        /// share the story storage timestamp, but each is synced and uploaded on its own.
        /// </summary>
        StoryCharacterSolid clientStoryCharacter = new StoryCharacterSolid();
        StoryPropSolid clientStoryProp = new StoryPropSolid();
        CostumeSolid clientCostume = new CostumeSolid();
        StashSolid clientStash = new StashSolid();

        /// <summary>
        /// These hold the results of the Sync coroutines. An IEnumerator cannot return a value, so
        /// each SyncX method writes its flag on every exit path, and the login handler reads the
        /// flag right after yielding to that coroutine.
        /// </summary>
        bool syncStoryChoreRet = false;
        bool syncStoryCharacterChoreRet = false;
        bool syncStoryPropChoreRet = false;
        bool syncCostumeChoreRet = false;
        bool syncStashChoreRet = false;

        // construct
        public SyncBackupModule() { }

        // 모듈 등록
        public override void OnRegistered()
        {
            // The delay changes when these two modules save, and so when their SaveSucceeded
            // messages arrive and trigger uploads.
            storyStorageModule.SaveDelayInterval = SYNC_MIN_INTERVAL;
            costumeStorageModule.SaveDelayInterval = SYNC_MIN_INTERVAL;

            // Seeds every clone from storage, so the first SaveSucceeded compares against the
            // loaded data rather than against freshly constructed solids.
            CopyFromStorage();
        }

        // 모듈 해제
        public override void OnUnregistering()
        {
        }

        /// <summary>
        /// After a server swap the clones are reloaded from storage. Later change checks and the
        /// next login probe then start from local data and local timestamps.
        /// </summary>
        [Handler]
        void Handler(SyncReportModule.ServerSwapped msg)
        {
            CopyFromStorage();
        }

        /// <summary>
        /// Reloads the clones after the account is cleared, so their content and timestamps reflect
        /// the cleared storage.
        /// </summary>
        [Handler]
        void Handler(LogoutModule.AccountCleared msg)
        {
            CopyFromStorage();
        }

        /// <summary>
        /// Runs the full login reconciliation. The probe reply supplies every timestamp and
        /// obsolete flag that the five Sync coroutines read, so it must come first. Each later sync
        /// is reached only if the flag of the sync before it is true, and any failure answers the
        /// request with false through Exit.ReplyResult.
        /// </summary>
        [RequestHandler]
        IEnumerator Handler(ServerModule.LoginTaskBackupReq req)
        {
            // 클라와 서버 간의 timestamp를 물어본다.
            ProbeSolidTimestampsReq probeReq = new ProbeSolidTimestampsReq();
            {
                // The probe sends the clone's current area and day together with the sizes of
                // several clone collections. The reply carries the per-solid server timestamps.
                probeReq.StoryCurrentAreaNumber = clientStory.CurrentAreaNumber;
                probeReq.StoryCurrentDayNumber = clientStory.CurrentDayNumber;
                probeReq.StoryCompletedDayQuestCount = clientStory.CompletedDayQuests.Count;
                probeReq.StoryCharacterUnlockInfoCount = clientStoryCharacter.CharacterUnlockInfos.Count;
                probeReq.StoryPropChangeHistoryCount = clientStoryProp.PropChangeHistory.Count;
                probeReq.CostumeWearCount = clientCostume.WearCostumes.Count;
                probeReq.CostumeCollectCount = clientCostume.CollectCostumes.Count;
                probeReq.SeenCostumeCount = clientCostume.SeenCostumes.Count;
            }
            // If the probe itself fails, no sync runs and the request is answered with false.
            yield return WaitFor.Reply(probeReq);
            if (!probeReq.Success)
                yield return Exit.ReplyResult(req, false);

            // 스토리 솔리드 싱크
            yield return SyncStory(probeReq);
            if (!syncStoryChoreRet)
                yield return Exit.ReplyResult(req, false);

            // 스토리 캐터렉터 솔리드 싱크
            yield return SyncStoryCharacter(probeReq);
            if (!syncStoryCharacterChoreRet)
                yield return Exit.ReplyResult(req, false);

            // 스토리 프롭 솔리드 싱크
            yield return SyncStoryProp(probeReq);
            if (!syncStoryPropChoreRet)
                yield return Exit.ReplyResult(req, false);

            // 의상 솔리드 싱크
            yield return SyncCostume(probeReq);
            if (!syncCostumeChoreRet)
                yield return Exit.ReplyResult(req, false);

            // 스태쉬 솔리드 싱크
            yield return SyncStash(probeReq);
            if (!syncStashChoreRet)
                yield return Exit.ReplyResult(req, false);

            // 싱크가 완료되었다.
            req.ReplyResult(true);
        }

        [Handler]
        void Handler(StorageModule<StoryStorage>.SaveSucceeded msg)
        {
            // StoryStorage holds the data of three solids, so one story save can upload none, some
            // or all of them. Each clone is refreshed before its upload, so the request carries
            // the new content and the next save compares against it.
            if (IsStoryChanged())
            {
                CopyStoryFromStorage();

                Upload(clientStory);
            }
            if (IsStoryCharacterChanged())
            {
                CopyStoryCharacterFromStorage();

                Upload(clientStoryCharacter);
            }
            if (IsStoryPropChanged())
            {
                CopyStoryPropFromStorage();

                Upload(clientStoryProp);
            }
        }

        [Handler]
        void Handler(StorageModule<CostumeStorage>.SaveSucceeded msg)
        {
            // Same pattern for costume data: compare the storage with the clone, refresh the clone
            // together with the costume storage timestamp, then upload.
            if (IsCostumeChanged())
            {
                CopyCostumeFromStorage();

                Upload(clientCostume);
            }
        }

        [Handler]
        void Handler(StorageModule<StashStorage>.SaveSucceeded msg)
        {
            // Same pattern for stash data, using the stash storage timestamp.
            if (IsStashChanged())
            {
                CopyStashFromStorage();

                Upload(clientStash);
            }
        }

        /// <summary>
        /// Chooses the sync direction by timestamp. For example, with client T1 and server T2: if
        /// T1 &lt; T2, it downloads. If T1 == T2 and the solid is not obsolete, it does nothing. If
        /// T1 &gt; T2 and the solid is not obsolete, it uploads. The obsolete flag forces a
        /// download even when the client timestamp is equal or newer.
        /// </summary>
        IEnumerator SyncStory(ProbeSolidTimestampsReq probeReq)
        {
            DateTime serverTimestamp = probeReq.StoryTimestamp;
            {
                // 클라 timestamp가 오래됐다.
                if (clientStory.Timestamp < serverTimestamp ||
                    probeReq.StorySolidObsoleted)
                {
                    // 다운로드한다.
                    DownloadStorySolidReq downloadReq = new DownloadStorySolidReq();
                    // A failed download returns before the assignment, so both the clone and the
                    // storage keep their previous content.
                    yield return WaitFor.Reply(downloadReq);
                    if (!downloadReq.Success)
                    {
                        syncStoryChoreRet = false;
                        yield break;
                    }

                    // The clone object is replaced by the downloaded solid, and its Timestamp now
                    // comes from that solid. CopyStoryToStorage then pushes the content into
                    // StoryStorage.
                    clientStory = downloadReq.Solid;

                    // 저장소에 카피한다.
                    CopyStoryToStorage();

                    syncStoryChoreRet = true;
                    yield break;
                }

                // timestamp가 일치하면 패스..
                if (serverTimestamp == clientStory.Timestamp)
                {
                    syncStoryChoreRet = true;
                    yield break;
                }
                // 클라 timestap가 더 최신으로 판단된다.

                // 업로드한다.
                UploadStorySolidReq uploadReq = new UploadStorySolidReq();
                uploadReq.Solid = clientStory;
                yield return WaitFor.Reply(uploadReq);
                // On the upload path, the upload result alone decides the flag, and storage is not
                // modified.
                syncStoryChoreRet = uploadReq.Success;
            }
        }

        /// <summary>
        /// Same decision rule as SyncStory, using the story character timestamp and obsolete flag
        /// from the probe reply.
        /// </summary>
        IEnumerator SyncStoryCharacter(ProbeSolidTimestampsReq probeReq)
        {
            DateTime serverTimestamp = probeReq.StoryCharacterTimestamp;
            {
                // 클라 timestamp가 오래됐다.
                if (clientStoryCharacter.Timestamp < serverTimestamp ||
                    probeReq.StoryCharacterSolidObsoleted)
                {
                    // 다운로드한다.
                    DownloadStoryCharacterSolidReq downloadReq = new DownloadStoryCharacterSolidReq();
                    yield return WaitFor.Reply(downloadReq);
                    if (!downloadReq.Success)
                    {
                        syncStoryCharacterChoreRet = false;
                        yield break;
                    }

                    // The copy that follows rewrites only the CharacterUnlockInfos part of
                    // StoryStorage and leaves the other story data alone.
                    clientStoryCharacter = downloadReq.Solid;

                    // 저장소에 카피한다.
                    CopyStoryCharacterToStorage();

                    syncStoryCharacterChoreRet = true;
                    yield break;
                }

                // timestamp가 일치하면 패스..
                if (serverTimestamp == clientStoryCharacter.Timestamp)
                {
                    syncStoryCharacterChoreRet = true;
                    yield break;
                }
                // 클라 timestap가 더 최신으로 판단된다.

                // 업로드한다.
                UploadStoryCharacterSolidReq uploadReq = new UploadStoryCharacterSolidReq();
                uploadReq.Solid = clientStoryCharacter;
                yield return WaitFor.Reply(uploadReq);
                syncStoryCharacterChoreRet = uploadReq.Success;
            }
        }

        /// <summary>
        /// Same decision rule as SyncStory, using the story prop timestamp and obsolete flag.
        /// </summary>
        IEnumerator SyncStoryProp(ProbeSolidTimestampsReq probeReq)
        {
            DateTime serverTimestamp = probeReq.StoryPropTimestamp;
            {
                // 클라 timestamp가 오래됐다.
                if (clientStoryProp.Timestamp < serverTimestamp ||
                    probeReq.StoryPropSolidObsoleted)
                {
                    // 다운로드한다.
                    DownloadStoryPropSolidReq downloadReq = new DownloadStoryPropSolidReq();
                    yield return WaitFor.Reply(downloadReq);
                    if (!downloadReq.Success)
                    {
                        syncStoryPropChoreRet = false;
                        yield break;
                    }

                    clientStoryProp = downloadReq.Solid;

                    // 저장소에 카피한다.
                    CopyStoryPropToStorage();

                    syncStoryPropChoreRet = true;
                    yield break;
                }

                // timestamp가 일치하면 패스..
                if (serverTimestamp == clientStoryProp.Timestamp)
                {
                    syncStoryPropChoreRet = true;
                    yield break;
                }
                // 클라 timestap가 더 최신으로 판단된다.

                // 업로드한다.
                UploadStoryPropSolidReq uploadReq = new UploadStoryPropSolidReq();
                uploadReq.Solid = clientStoryProp;
                yield return WaitFor.Reply(uploadReq);
                syncStoryPropChoreRet = uploadReq.Success;
            }
        }

        /// <summary>
        /// Same decision rule as SyncStory, using the costume timestamp and obsolete flag.
        /// </summary>
        IEnumerator SyncCostume(ProbeSolidTimestampsReq probeReq)
        {
            DateTime serverTimestamp = probeReq.CostumeTimestamp;
            {
                // 클라 timestamp가 오래됐다.
                if (clientCostume.Timestamp < serverTimestamp ||
                    probeReq.CostumeSolidObsoleted)
                {
                    // 다운로드한다.
                    DownloadCostumeSolidReq downloadReq = new DownloadCostumeSolidReq();
                    yield return WaitFor.Reply(downloadReq);
                    if (!downloadReq.Success)
                    {
                        syncCostumeChoreRet = false;
                        yield break;
                    }

                    clientCostume = downloadReq.Solid;

                    // 저장소에 카피한다.
                    CopyCostumeToStorage();

                    syncCostumeChoreRet = true;
                    yield break;
                }

                // timestamp가 일치하면 패스..
                if (serverTimestamp == clientCostume.Timestamp)
                {
                    syncCostumeChoreRet = true;
                    yield break;
                }
                // 클라 timestap가 더 최신으로 판단된다.

                // 업로드한다.
                UploadCostumeSolidReq uploadReq = new UploadCostumeSolidReq();
                uploadReq.Solid = clientCostume;
                yield return WaitFor.Reply(uploadReq);
                syncCostumeChoreRet = uploadReq.Success;
            }
        }

        /// <summary>
        /// Here the direction depends on the timestamp comparison alone; no obsolete flag is read.
        /// For example, client T1 &lt; server T2 downloads, equal timestamps do nothing, and T1
        /// &gt; T2 uploads.
        /// </summary>
        IEnumerator SyncStash(ProbeSolidTimestampsReq probeReq)
        {
            DateTime serverTimestamp = probeReq.StashTimestamp;
            {
                // 클라 timestamp가 오래됐다.
                if (clientStash.Timestamp < serverTimestamp)
                {
                    // 다운로드한다.
                    DownloadStashSolidReq downloadReq = new DownloadStashSolidReq();
                    yield return WaitFor.Reply(downloadReq);
                    if (!downloadReq.Success)
                    {
                        syncStashChoreRet = false;
                        yield break;
                    }

                    clientStash = downloadReq.Solid;

                    // 저장소에 카피한다.
                    CopyStashToStorage();

                    syncStashChoreRet = true;
                    yield break;
                }

                // timestamp가 일치하면 패스..
                if (serverTimestamp == clientStash.Timestamp)
                {
                    syncStashChoreRet = true;
                    yield break;
                }
                // 클라 timestap가 더 최신으로 판단된다.

                // 업로드한다.
                UploadStashSolidReq uploadReq = new UploadStashSolidReq();
                uploadReq.Solid = clientStash;
                yield return WaitFor.Reply(uploadReq);
                syncStashChoreRet = uploadReq.Success;
            }
        }

        #region Utility

        /// <summary>
        /// All three story-side clones take their timestamp from this single story storage module.
        /// </summary>
        DateTime GetStoryStorageTimestamp()
        {
            return storyStorageModule.Timestamp;
        }

        DateTime GetCostumeStorageTimestamp()
        {
            return costumeStorageModule.Timestamp;
        }

        DateTime GetStashStorageTimestamp()
        {
            return stashStorageModule.Timestamp;
        }

        #endregion

        #region StoryStorage

        // clientStory 솔리드에서 값을 복사한다.
        void CopyStoryToStorage()
        {
            // Copies the two scalars and five collections into StoryStorage. Character and prop
            // data in the same storage are handled by their own copy methods.
            StorySolid s = clientStory;

            StoryStorage.CurrentAreaNumber = s.CurrentAreaNumber;
            StoryStorage.CurrentDayNumber = s.CurrentDayNumber;

            StoryStorage.CompletedDayQuests.CopyFrom(s.CompletedDayQuests);
            StoryStorage.CurrentQuests.CopyFrom(s.CurrentQuests);
            StoryStorage.ReceivedRewards.CopyFrom(s.ReceivedRewards);
            StoryStorage.SeenCutscenes.CopyFrom(s.SeenCutscenes);
            StoryStorage.UnlockedEpisodes.CopyFrom(s.UnlockedEpisodes);
        }

        // clientStoryCharacter 솔리드에서 값을 복사한다.
        void CopyStoryCharacterToStorage()
        {
            StoryCharacterSolid s = clientStoryCharacter;

            // Clears first, so that keys absent from the solid are also removed from storage
            // instead of surviving from older data.
            StoryStorage.CharacterUnlockInfos.Clear();
            foreach (KeyValuePair<string, List<string>> kv in s.CharacterUnlockInfos)
                StoryStorage.CharacterUnlockInfos[kv.Key] = kv.Value.Clone();
        }

        // clientStoryProp 솔리드에서 값을 복사한다.
        void CopyStoryPropToStorage()
        {
            StoryPropSolid s = clientStoryProp;

            StoryStorage.PropChangeHistory.Clear();
            foreach (KeyValuePair<string, List<PropChangeData>> kv in s.PropChangeHistory)
            {
                // A new list sized to the source count receives a Clone of every entry, so storage
                // never holds the solid's own list object.
                List<PropChangeData> l = new List<PropChangeData>(kv.Value.Count);
                foreach (PropChangeData data in kv.Value)
                    l.Add(data.Clone());

                StoryStorage.PropChangeHistory[kv.Key] = l;
            }
        }

        // clientCostume 솔리드에서 값을 복사한다.
        void CopyCostumeToStorage()
        {
            CostumeSolid s = clientCostume;

            // Works on Raw, the underlying dictionary of the WearCostumes wrapper, and clears it
            // first so that stale keys are dropped.
            CostumeStorage.WearCostumes.Raw.Clear();
            foreach (KeyValuePair<string, Dictionary<CostumeItemType, CostumeItem>> kv in s.WearCostumes)
                CostumeStorage.WearCostumes.Raw[kv.Key] = kv.Value.Clone();

            CostumeStorage.CollectCostumes.CopyFrom(s.CollectCostumes);

            CostumeStorage.SeenCostumes.Clear();
            foreach (KeyValuePair<string, HashSet<CostumeItem>> kv in s.SeenCostumes)
                CostumeStorage.SeenCostumes[kv.Key] = kv.Value.Clone();
        }

        // clientStash 솔리드에서 값을 복사한다.
        void CopyStashToStorage()
        {
            StashSolid s = clientStash;

            // The three stash key collections are copied one by one with CopyFrom.
            StashStorage.IntKeys.CopyFrom(s.IntKeys);
            StashStorage.LongKeys.CopyFrom(s.LongKeys);
            StashStorage.StringKeys.CopyFrom(s.StringKeys);
        }

        // 저장소에서 클라 솔리드들에 데이터를 복사한다.
        void CopyFromStorage()
        {
            // Refreshes all five clones. The order does not matter, because each call reads a
            // separate part of storage and writes a separate clone.
            CopyStoryFromStorage();
            CopyStoryCharacterFromStorage();
            CopyStoryPropFromStorage();
            CopyCostumeFromStorage();
            CopyStashFromStorage();
        }

        // Story 데이터를 저장소로부터 복사한다.
        void CopyStoryFromStorage()
        {
            StorySolid s = clientStory;

            // The Timestamp comes from the storage module rather than from the data. After a
            // reload, the next login probe compares the server's timestamp against this storage
            // timestamp.
            s.Timestamp = GetStoryStorageTimestamp();
            s.CurrentAreaNumber = StoryStorage.CurrentAreaNumber;
            s.CurrentDayNumber = StoryStorage.CurrentDayNumber;

            s.CompletedDayQuests.CopyFrom(StoryStorage.CompletedDayQuests);
            s.CurrentQuests.CopyFrom(StoryStorage.CurrentQuests);
            s.ReceivedRewards.CopyFrom(StoryStorage.ReceivedRewards);
            s.SeenCutscenes.CopyFrom(StoryStorage.SeenCutscenes);
            s.UnlockedEpisodes.CopyFrom(StoryStorage.UnlockedEpisodes);
        }

        // StoryCharacter 데이터를 저장소로부터 복사한다.
        void CopyStoryCharacterFromStorage()
        {
            StoryCharacterSolid s = clientStoryCharacter;

            // Uses the story storage timestamp, the same one as clientStory, because both read
            // StoryStorage.
            s.Timestamp = GetStoryStorageTimestamp();
            s.CharacterUnlockInfos.Clear();
            foreach (KeyValuePair<string, List<string>> kv in StoryStorage.CharacterUnlockInfos)
                s.CharacterUnlockInfos[kv.Key] = kv.Value.Clone();
        }

        // StoryProp 데이터를 저장소로부터 복사한다.
        void CopyStoryPropFromStorage()
        {
            StoryPropSolid s = clientStoryProp;

            s.Timestamp = GetStoryStorageTimestamp();
            s.PropChangeHistory.Clear();
            foreach (KeyValuePair<string, List<PropChangeData>> kv in StoryStorage.PropChangeHistory)
            {
                List<PropChangeData> l = new List<PropChangeData>(kv.Value.Count);
                foreach (PropChangeData data in kv.Value)
                    l.Add(data.Clone());

                s.PropChangeHistory[kv.Key] = l;
            }
        }

        // Costume 데이터를 저장소로부터 복사한다.
        void CopyCostumeFromStorage()
        {
            CostumeSolid s = clientCostume;

            // The costume clone follows the costume storage module's timestamp, independent of the
            // story data.
            s.Timestamp = GetCostumeStorageTimestamp();

            s.WearCostumes.Clear();
            foreach (KeyValuePair<string, Dictionary<CostumeItemType, CostumeItem>> kv in CostumeStorage.WearCostumes.Raw)
                s.WearCostumes[kv.Key] = kv.Value.Clone();

            s.CollectCostumes.CopyFrom(CostumeStorage.CollectCostumes);

            s.SeenCostumes.Clear();
            foreach (KeyValuePair<string, HashSet<CostumeItem>> kv in CostumeStorage.SeenCostumes)
                s.SeenCostumes[kv.Key] = kv.Value.Clone();
        }

        // Stash 데이터를 저장소로부터 복사한다.
        void CopyStashFromStorage()
        {
            StashSolid s = clientStash;

            // The stash clone follows the stash storage module's timestamp.
            s.Timestamp = GetStashStorageTimestamp();
            s.IntKeys.CopyFrom(StashStorage.IntKeys);
            s.LongKeys.CopyFrom(StashStorage.LongKeys);
            s.StringKeys.CopyFrom(StashStorage.StringKeys);
        }

        // clientStory에 변경 사항이 생겼는지 검사
        bool IsStoryChanged()
        {
            StorySolid s1 = clientStory;

            // Reports a change if either scalar or any of the five collections differs. The ||
            // chain stops at the first difference found.
            return StoryStorage.CurrentAreaNumber != s1.CurrentAreaNumber ||
                   StoryStorage.CurrentDayNumber != s1.CurrentDayNumber ||
                   !StoryStorage.CompletedDayQuests.ContentEquals(s1.CompletedDayQuests) ||
                   !StoryStorage.CurrentQuests.ContentEquals(s1.CurrentQuests) ||
                   !StoryStorage.ReceivedRewards.ContentEquals(s1.ReceivedRewards) ||
                   !StoryStorage.SeenCutscenes.ContentEquals(s1.SeenCutscenes) ||
                   !StoryStorage.UnlockedEpisodes.ContentEquals(s1.UnlockedEpisodes);
        }

        // clientStoryCharacter에 변경 사항이 생겼는지 검사
        bool IsStoryCharacterChanged()
        {
            StoryCharacterSolid s1 = clientStoryCharacter;

            // Compares dictionaries key by key, with ListExtMethod.ContentEquals as the comparer
            // for each key's list.
            return !StoryStorage.CharacterUnlockInfos.ContentEquals(s1.CharacterUnlockInfos,
                ListExtMethod.ContentEquals);
        }

        // clientStoryProp에 변경 사항이 생겼는지 검사
        bool IsStoryPropChanged()
        {
            StoryPropSolid s1 = clientStoryProp;

            // Uses a nested comparison: for each key, the lists are compared with ContentEquals,
            // using PropChangeData.Equals on each element pair.
            return !StoryStorage.PropChangeHistory.ContentEquals(s1.PropChangeHistory,
                (l, r) => { return l.ContentEquals(r, (l1, r1) => { return l1.Equals(r1); }); });
        }

        // clientCostume에 변경 사항이 생겼는지 검사
        bool IsCostumeChanged()
        {
            CostumeSolid s1 = clientCostume;

            // Reports a change if any of the three costume collections differs. WearCostumes is
            // read through Raw so that it matches the dictionary held by the solid.
            return !CostumeStorage.WearCostumes.Raw.ContentEquals(s1.WearCostumes,
                (l, r) => { return l.ContentEquals(r, (l1, r1) => { return l1.Equals(r1); }); }) ||
                !CostumeStorage.CollectCostumes.ContentEquals(s1.CollectCostumes) ||
                !CostumeStorage.SeenCostumes.ContentEquals(s1.SeenCostumes,
                (l, r) => { return l.ContentEquals(r, (l1, r1) => { return l1.Equals(r1); }); });
        }

        // clientStash에 변경 사항이 생겼는지 검사
        bool IsStashChanged()
        {
            StashSolid s1 = clientStash;

            // Reports a change if any of the three keyed stash collections differs.
            return !StashStorage.IntKeys.ContentEquals(s1.IntKeys) ||
                !StashStorage.LongKeys.ContentEquals(s1.LongKeys) ||
                !StashStorage.StringKeys.ContentEquals(s1.StringKeys);
        }

        // StorySolid를 업로드한다.
        void Upload(StorySolid solid)
        {
            // When the server is closed the upload is skipped, but the caller has already
            // refreshed the clone, so this save will not be detected as a change again. The next
            // login sync settles it by timestamp.
            if (!serverModule.IsOpened)
                return;

            // The request's result is not checked here, so a failed upload is not repeated by this
            // module until another change or the next login sync.
            new UploadStorySolidReq()
            {
                Solid = solid
            }
            .Request();
        }

        // StoryCharacterSolid를 업로드한다.
        void Upload(StoryCharacterSolid solid)
        {
            // Same closed-server guard as the other Upload overloads.
            if (!serverModule.IsOpened)
                return;

            new UploadStoryCharacterSolidReq()
            {
                Solid = solid
            }
            .Request();
        }

        /// <summary>
        /// Uploads a story prop solid, with the same guard and fire-and-forget request as the other
        /// overloads.
        /// </summary>
        void Upload(StoryPropSolid solid)
        {
            if (!serverModule.IsOpened)
                return;

            new UploadStoryPropSolidReq()
            {
                Solid = solid
            }
            .Request();
        }

        /// <summary>
        /// Uploads a costume solid, with the same guard and fire-and-forget request.
        /// </summary>
        void Upload(CostumeSolid solid)
        {
            if (!serverModule.IsOpened)
                return;

            new UploadCostumeSolidReq()
            {
                Solid = solid
            }
            .Request();
        }
        #endregion

        /// <summary>
        /// Uploads a stash solid, with the same guard and fire-and-forget request as the overloads
        /// above.
        /// </summary>
        void Upload(StashSolid solid)
        {
            if (!serverModule.IsOpened)
                return;

            new UploadStashSolidReq()
            {
                Solid = solid
            }
            .Request();
        }
    }
}
