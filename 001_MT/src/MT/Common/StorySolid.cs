/*
 * Snapshot of story progress: current area and day numbers, completed day quests, current quests,
 * received rewards, unlocked episodes and seen cutscenes, plus a Timestamp.
 */
using System;
using System.Collections.Generic;

namespace MT.Common
{
    /// <summary>
    /// 스토리 진행 백업
    /// </summary>
    public class StorySolid
    {
        public int CurrentAreaNumber;
        public int CurrentDayNumber;
        public List<string> CompletedDayQuests = new List<string>();
        public List<string> CurrentQuests = new List<string>();
        public List<string> ReceivedRewards = new List<string>();
        public List<string> UnlockedEpisodes = new List<string>();
        public List<string> SeenCutscenes = new List<string>();
        public DateTime Timestamp;
    }
}
