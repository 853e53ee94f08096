/*
 * Records cleared tutorials as id strings in basic storage and saves after each change. Gimmick
 * tutorials share the same set under a GIMMICK_ prefix. The main-stage checks instead work from
 * progress: a stage or gimmick counts as cleared when its main stage number is below the player's
 * current stage number.
 */
using UnityEngine;

using Melvezo;
using MT.Model;
using MT.Common;

namespace MT
{
    public class Tutorial
    {
		///////////////////////////////////////////////////////////////////////////
		// Public Methods

        public static void AddTutorialCleared( string tutorialId )
        {
            // A duplicate id is neither added nor saved again.
            if ( false == BasicStorage.Tutorial.Contains( tutorialId ) )
            {
                BasicStorage.Tutorial.Add( tutorialId );
                StorageModule.Save<BasicStorage>();
            }
        }
        public static bool IsTutorialCleared( string tutorialId )
        {
            return BasicStorage.Tutorial.Contains( tutorialId );
        }

        public static bool IsMainStageCleared(string tutorialId)
        {
            if( GameDB.StageTable.IdMap.ContainsKey( tutorialId) && GameDB.StageTable[tutorialId].Group == "Main")
            {
                // "Stage12" becomes 12. A name that does not parse gives int.MaxValue, which is
                // never below the current stage, so the result is false.
                int stageNumber = tutorialId.Replace("Stage", string.Empty).ToInt(int.MaxValue);
                if (stageNumber < SyncResources.StageNumber)
                    return true;
            }
            return false;
        }

        public static void AddTutorialGimmickCleared(string gimmick)
        {
            if (gimmick.IsNullOrEmpty())
                return;

            AddTutorialCleared("GIMMICK_" + gimmick);
        }

        public static bool IsTutorialGimmickCleared(string gimmick)
        {
            if (gimmick.IsNullOrEmpty())
                return false;

            return IsTutorialCleared("GIMMICK_" + gimmick);
        }

        public static bool IsMainStageTutorialGimmickCleared(string gimmick)
        {
            if (gimmick.IsNullOrEmpty())
                return false;

            foreach ( var tutorialGimmickRow in GameDB.TutorialGimmickTable.Rows )
            {
                // Rows at or past the current stage are skipped, so a gimmick matches only through
                // a row whose stage is already passed.
                if (tutorialGimmickRow.MainStageNumber >= SyncResources.StageNumber)
                    continue;

                if (tutorialGimmickRow.TutorialGimmick == gimmick)
                    return true;
            }
            return false;
        }

        public static void ResetTutorialCleared()
        {
            // Clears every recorded id, gimmick entries included, and saves.
            BasicStorage.Tutorial.Clear();
            StorageModule.Save<BasicStorage>();
        }

	}
}
