/*
 * Parses the cutscene CSV after LoadCSV checks it against the expected column-name and type header
 * lines. Data rows start at index 2. ColumnIndices maps each declared column to its position in
 * the file, while Id is always read from column 0.
 */
using UnityEngine;
using Melvezo;

#pragma warning disable 0649

namespace MT.Model
{
    public class TownCutsceneTable : TableLoader<TownCutsceneRow>
    {
        const string FIRST_LINE = @"ID,File,Condition,CharacterArrangement";
        const string SECOND_LINE = @"TYPE,string,List<string>,List<string>";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            // One buffer, sized to the file's column count, is reused for every line.
            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new TownCutsceneRow();
                row.Id = values[0];
                row.File = values[ColumnIndices[1]].Trim();
                row.Condition = ReadStringList(values[ColumnIndices[2]]);
                row.CharacterArrangement = ReadStringList(values[ColumnIndices[3]]);
                Rows.Add(row);
                // A duplicate Id is still added to Rows, but IdMap keeps only the first row with
                // that Id and a warning is logged.
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("TownCutsceneTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
