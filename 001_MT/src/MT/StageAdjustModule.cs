/*
 * Holds stage tuning rows received from a server sync reply and applies them to a loaded
 * StageFile. The reply handler replaces both row lists when the reply succeeds. AdjustStage finds
 * a row by stage number and overwrites the turn limit, the color count and the first two objective
 * values. FixStage finds a row by path and rebuilds the objective list from up to two row
 * objectives. Both leave the file untouched when no row matches.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Protocol;

namespace MT
{
    /// <summary>
    /// 스테이지 조정
    /// </summary>
    public class StageAdjustModule : Module
    {
        public List<StageAdjustRow> StageAdjustRows = new List<StageAdjustRow>();
        public List<StageFixRow> StageFixRows = new List<StageFixRow>();

        /// <summary>
        /// 등록
        /// </summary>
        public override void OnRegistered()
        {
        }

        /// <summary>
        /// 등록 해제
        /// </summary>
        public override void OnUnregistering()
        {
        }

        /// <summary>
        /// 스테이지 조정을 수행한다.
        /// StageAdjustModule이 필요하기 때문에 Table을 수정하면 안되고 별도로 분리한다.
        /// </summary>
        public void AdjustStage(int stageNumber, StageFile file)
        {
            var row = FindAdjustRow(stageNumber);
            if (row == null)
                return;

            // The row's Turn becomes the file's action limit, and its ColorCount the usable color
            // count.
            file.MaxActionCount = row.Turn;
            file.UsableColorCount = row.ColorCount;

            // Objective values are applied by position: index 0 gets Objective1Count and index 1
            // gets Objective2Count. A file with one objective gets only the first; extra
            // objectives keep their values.
            if (0 < file.Objectives.Count)
            {
                // The element is read out, changed and stored back, so the list holds the new
                // value even if ObjectiveInfo is a value type.
                var obj = file.Objectives[0];
                obj.ObjectiveValue = row.Objective1Count;
                file.Objectives[0] = obj;
            }

            if (1 < file.Objectives.Count)
            {
                var obj = file.Objectives[1];
                obj.ObjectiveValue = row.Objective2Count;
                file.Objectives[1] = obj;
            }
        }

        /// <summary>
        /// 스테이지 수정
        /// </summary>
        public void FixStage(string path, StageFile file)
        {
            var row = FindFixRow(path);
            if (row == null)
                return;

            // Existing objectives are dropped before the row is checked, so a row with both types
            // set to None leaves the file with no objectives.
            file.Objectives.Clear();
            
            ObjectiveInfo objective;
            objective = new ObjectiveInfo();
            if (row.Objective1Type != MT.Common.ObjectiveType.None)
            {
                objective.ObjectiveType = row.Objective1Type;
                objective.ObjectiveColor = row.Objective1Color;
                objective.ObjectiveValue = row.Objective1Value;
                file.Objectives.Add(objective);
            }
            
            // When only the second type is set, it becomes the sole entry at index 0.
            if (row.Objective2Type != MT.Common.ObjectiveType.None)
            {
                objective.ObjectiveType = row.Objective2Type;
                objective.ObjectiveColor = row.Objective2Color;
                objective.ObjectiveValue = row.Objective2Value;
                file.Objectives.Add(objective);
            }
        }

        /// <summary>
        /// 처리: 서버 응답
        /// </summary>
        [ReplyHandler]
        void Handler(SyncReqV2 req)
        {
            if (req.Success == false)
                return;

            // Both lists are replaced wholesale by the reply's lists, not merged. A failed reply
            // keeps the previous rows.
            StageAdjustRows = req.StageAdjustRows;
            StageFixRows = req.StageFixRows;
        }

        /// <summary>
        /// 조정 행을 찾는다
        /// </summary>
        private StageAdjustRow FindAdjustRow(int stageNumber)
        {
            // A linear scan returns the first match, so later rows with a duplicate stage number
            // are never used.
            foreach(var row in StageAdjustRows)
            {
                if (row.StageNumber == stageNumber)
                    return row;
            }

            return null;
        }

        /// <summary>
        /// 픽스 행을 찾는다.
        /// </summary>
        private StageFixRow FindFixRow(string filename)
        {
            foreach(var row in StageFixRows)
            {
                // A result of 0 from IgnoreCaseCompare counts as a match, and the first matching
                // row wins.
                if ( 0 == row.Id.IgnoreCaseCompare(filename) )
                    return row;
            }

            return null;
        }
    }
}
