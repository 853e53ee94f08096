/*
 * Holds the game's data tables as shared static instances and loads each one from its CSV path.
 * Initialize runs once: it loads every table, runs ProcessTables, and then runs I18N.Prepare,
 * which reads TextTable, so text is prepared only after the tables are loaded. Reload loads the
 * tables again in place and then dispatches Reloaded. FindStage and IsDifficultStage look up and
 * classify stage rows.
 */
using Melvezo;
using UnityEngine;

namespace MT.Model
{
	public static class GameDB
	{
		public class Reloaded : MessageBase { }

		public static StageTable StageTable = new StageTable();
		public static TextTable TextTable = new TextTable();
		public static QuestTable QuestTable = new QuestTable();
		public static ClearRewardTable ClearRewardTable = new ClearRewardTable();
		public static TownCutsceneTable TownCutsceneTable = new TownCutsceneTable();
		public static CharacterTable CharacterTable = new CharacterTable();
		public static DifficultyTable DifficultyTable = new DifficultyTable();
		public static DifficultyDataTable DifficultyDataTable = new DifficultyDataTable();
		public static CharacterPartsTable CharacterPartsTable = new();
		public static TownInteractionTable TownInteractionTable = new();
		public static CharacterArrangementTable CharacterArrangementTable = new();
		public static PayItemIdTable PayItemIdTable = new PayItemIdTable();
		public static EventRewardTable EventRewardTable = new EventRewardTable();
		public static TutorialGimmickTable TutorialGimmickTable = new TutorialGimmickTable();
		public static ChapterTable ChapterTable = new ChapterTable();
		public static RegionTable RegionTable = new RegionTable();
		public static LevelTestABTable LevelTestABTable = new LevelTestABTable();
		public static bool IsInitialized;

		public static bool Initialize()
		{
			// Repeat calls return true without loading again. IsInitialized stays false after a
			// failed load, so a later call tries again.
			if (IsInitialized)
				return true;

			if (!LoadTables())
				return false;

			ProcessTables();
			I18N.Prepare();

			IsInitialized = true;
			return true;
		}

		public static bool Reload()
		{
			// Before the first successful load, Reload behaves like Initialize, which also
			// prepares text and does not dispatch Reloaded.
			if (!IsInitialized)
				return Initialize();

			if (!LoadTables())
				return false;

			ProcessTables();

			new Reloaded().Dispatch();
			return true;
		}
		
		/// <summary>
		/// 스테이지 찾는 함수
		/// </summary>
		/// <param name="stageNumber">스테이지 번호</param>
		/// <param name="group">필드</param>
		public static StageRow FindStage(int stageNumber, string group)
		{
			// An uninitialized GameDB is only logged; the search still runs over whatever rows
			// StageTable holds.
			if (!IsInitialized)
				Debug.LogError("GameDB not Initialized.");

			// The first row matching both stage number and group wins. For example, two rows with
			// number 3 in the same group return the earlier one.
			int idx = StageTable.Rows.FindIndex(x => (x.StageNumber == stageNumber && x.Group == group));

			if (idx == -1)
			{
				Debug.LogErrorFormat("Cannot find stage, stageNumber: {0} / group: {1}", stageNumber, group);
				return null;
			}

			return StageTable.Rows[idx];
		}

		/// <summary>
		/// A null row counts as not difficult, so a null result from FindStage can be passed
		/// straight in.
		/// </summary>
		public static bool IsDifficultStage(this StageRow row) => row != null && EnumEx.HasFlag(row.Specialty, StageSpecialty.DifficultLevel);

		private static bool LoadTables()
		{
			// The compound &= evaluates every LoadCSV call even after one fails. All tables are
			// therefore attempted, and the result is false if any of them failed.
			bool result = true;
			result &= StageTable.LoadCSV("CSV/Stage/Stage");
			result &= TextTable.LoadCSV("CSV/Text/Text");
			result &= QuestTable.LoadCSV("CSV/Quest/Quest");
			result &= ClearRewardTable.LoadCSV("CSV/ClearReward/ClearReward");
			result &= TownCutsceneTable.LoadCSV("CSV/TownCutscene/TownCutscene");
			result &= CharacterTable.LoadCSV("CSV/Character/Character");
			result &= DifficultyTable.LoadCSV("CSV/Difficulty/Difficulty");
			result &= DifficultyDataTable.LoadCSV("CSV/DifficultyData/DifficultyData");
			result &= CharacterPartsTable.LoadCSV("CSV/CharacterParts/CharacterParts");
			result &= TownInteractionTable.LoadCSV("CSV/TownInteraction/TownInteraction");
			result &= CharacterArrangementTable.LoadCSV("CSV/CharacterArrangement/CharacterArrangement");
			result &= PayItemIdTable.LoadCSV("CSV/PayItemId/PayItemId");
			result &= EventRewardTable.LoadCSV("CSV/EventReward/EventReward");
			result &= TutorialGimmickTable.LoadCSV("CSV/TutorialGimmick/TutorialGimmick");
			result &= ChapterTable.LoadCSV("CSV/Chapter/Chapter");
            result &= RegionTable.LoadCSV("CSV/Region/Region");
            result &= LevelTestABTable.LoadCSV("CSV/LevelTestAB/LevelTestAB");
            return result;
		}

		private static void ProcessTables()
		{
		}
	}
}
