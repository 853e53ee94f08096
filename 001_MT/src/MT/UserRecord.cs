/*
 * Provides player statistics by record type. Six counter types are stored as integers in stash
 * storage under USER_RECORD_ plus the type name, and Increase adds to them. The cleared episode,
 * cleared level and Facebook link are computed on each Get from story progress, stage number and
 * SNS state. UserRecordData carries the result; episode names take the form chapter_episode and
 * convert to a running episode index through the story quest table.
 */
using Melvezo;
using MT.Model;
using WELVIVIK;
using System;
using UnityEngine;

namespace MT
{
    [Serializable]
    public struct UserRecordData
    {
        public UserRecordType Type;
        public int IntArg;
        public string StringArg;

        public void Clear()
        {
            IntArg = 0;
            // For ClearEpisode, "0_0" means no episode cleared.
            StringArg = Type == UserRecordType.ClearEpisode ? "0_0" : null;
        }

        public string EpisodeName
        {
            get => StringArg;
            set
            {
                // Every assigned name is parsed and rewritten, so anything that does not give two
                // nonzero numbers is stored as 0_0.
                ParseEpisodeName(value, out var chapterNum, out var episodeNum);
                StringArg = GetEpisodeName(chapterNum, episodeNum);
            }
        }

        public static string GetEpisodeName(int chapterNum, int episodeNum)
        {
            return $"{chapterNum}_{episodeNum}";
        }

        public static string GetPrevEpisodeName(int chapterNum, int episodeNum)
        {
            // Chapter 1 episode 1 has no episode before it, so 0_0 is returned.
            if (chapterNum == 1 && episodeNum == 1)
                return GetEpisodeName(0, 0);

            if (1 < episodeNum)
            {
                episodeNum--;
            }
            else
            {
                chapterNum--;
                // Going back a chapter lands on that chapter's last episode. Data is zero-based:
                // from 2_1 this reads Data[0].Count, giving 1_10 if chapter 1 has ten episodes.
                episodeNum = StoryQuestDB.Data[chapterNum - 1].Count;
            }

            return GetEpisodeName(chapterNum, episodeNum);
        }

        public static void ParseEpisodeName(string episodeName, out int chapterNum, out int episodeNum)
        {
            chapterNum = 0;
            episodeNum = 0;

            var splits = episodeName.Split('_');
            if (splits.Length != 2)
                return;

            int _chapterNum = splits[0].ToInt();
            int _episodeNum = splits[1].ToInt();

            // A zero in either part leaves both outputs at 0, which callers treat as no episode.
            if (_chapterNum == 0 || _episodeNum == 0)
                return;

            chapterNum = _chapterNum;
            episodeNum = _episodeNum;
        }

        public static int ConvertEpisodeNameToInt(string episodeName)
        {
            ParseEpisodeName(episodeName, out var chapterNum, out var episodeNum);
            if (chapterNum == 0 || episodeNum == 0)
                return 0;

            int result = 0;
            // Adds the episode counts of all earlier chapters, then the episode number. With
            // chapters of 10 and 8 episodes, 3_2 gives 10 + 8 + 2 = 20.
            for (int i = 0; i < chapterNum - 1; i++)
            {
                result += StoryQuestDB.Data[i].Count;
            }

            result += episodeNum;

            return result;
        }
    }

    public class UserRecord
    {
        public static void Increase(UserRecordType type, int amount = 1)
        {
            // Zero or negative amounts are ignored, so counters never go down.
            if (amount <= 0)
                return;
            if (CheckUseStorage(type) == false)
            {
                Debug.LogWarning($"UserRecord.Increase, Storage에 저장하지 않는 타입의 레코드입니다. type={type}");
                return;
            }
            IncreaseStorageData(type, amount);
        }

        public static UserRecordData Get(UserRecordType type)
        {
            UserRecordData result = new UserRecordData { Type = type };
            if (CheckUseStorage(type))
            {
                result.IntArg = GetStorageData(type);
            }
            else if (type == UserRecordType.ClearEpisode)
            {
                // The current area and day are the episode in progress, so the cleared one is the
                // episode before it.
                int chapterNum = StoryStorage.CurrentAreaNumber;
                int episodeNum = StoryStorage.CurrentDayNumber;
                result.EpisodeName = UserRecordData.GetPrevEpisodeName(chapterNum, episodeNum);
            }
            else if (type == UserRecordType.ClearLevel)
            {
                // The stage number is the next stage to play, so one less is the last cleared
                // stage.
                result.IntArg = SyncResources.StageNumber - 1;
            }
            else if (type == UserRecordType.ConnectFacebook)
            {
                var toyModule = GameSystem.FindModule<ToyModule>();
                if (toyModule != null)
                {
                    // 1 when linked, 0 otherwise; it also stays 0 when ToyModule is not
                    // registered.
                    result.IntArg = toyModule.IsSnsConnected(NPSnsType.NPSnsFacebook) ? 1 : 0;
                }
            }
            else
            {
                Debug.LogWarning($"UserRecord.Get, 유효하지 않은 타입의 레코드입니다. type={type}");
            }
            return result;
        }

        public static void Dev_ClearStorageData()
        {
            // Only stored types have keys to remove; the stash is then saved at once.
            foreach (var t in Enum.GetValues(typeof(UserRecordType)) as UserRecordType[])
            {
                if (CheckUseStorage(t) == false)
                    continue;

                StashStorage.RemoveInt("USER_RECORD_" + t);
            }
            StorageModule.SaveNow<StashStorage>();
        }

        public static void Dev_Set(UserRecordType type, int value)
        {
            if (value < 0)
                return;
            if (CheckUseStorage(type) == false)
            {
                Debug.LogWarning($"UserRecord.Dev_Set, Storage에 저장하지 않는 타입의 레코드입니다. type={type}");
                return;
            }
            // Sets an absolute value rather than adding to it.
            StashStorage.SetInt("USER_RECORD_" + type, value);
        }

        private static int GetStorageData(UserRecordType type)
        {
            return StashStorage.GetInt("USER_RECORD_" + type, 0);
        }

        private static void IncreaseStorageData(UserRecordType type, int amount)
        {
            int value = GetStorageData(type);
            StashStorage.SetInt("USER_RECORD_" + type, value + amount);
        }

        /// <summary>
        /// These six types are backed by storage; Get computes the remaining ones.
        /// </summary>
        private static bool CheckUseStorage(UserRecordType type)
        {
            switch (type)
            {
                case UserRecordType.GetAttendanceReward:
                case UserRecordType.UseCoin:
                case UserRecordType.UseButterfly:
                case UserRecordType.SendHeart:
                case UserRecordType.ShareSnapshot:
                case UserRecordType.WatchAdvertisement:
                    return true;
            }
            return false;
        }
    }
}
