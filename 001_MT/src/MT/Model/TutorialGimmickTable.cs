/*
 * Parses the tutorial gimmick CSV with the same header checks and column mapping as the other
 * tables. MainStageNumber is parsed as an int and the gimmick name is trimmed.
 */
using UnityEngine;
using Melvezo;

#pragma warning disable 0649

namespace MT.Model
{
    public class TutorialGimmickTable : TableLoader<TutorialGimmickRow>
    {
        const string FIRST_LINE = @"ID,MainStageNumber,TutorialGimmick";
        const string SECOND_LINE = @"TYPE,int,string";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new TutorialGimmickRow();
                row.Id = values[0];
                // int.Parse throws on an empty or non-numeric cell, which stops the load with rows
                // up to that line already in Rows.
                row.MainStageNumber = int.Parse(values[ColumnIndices[1]]);
                row.TutorialGimmick = values[ColumnIndices[2]].Trim();
                Rows.Add(row);
                // Only the first row with a given Id goes into IdMap; later ones are logged.
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("TutorialGimmickTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
