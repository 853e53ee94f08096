/*
 * Parses the interaction CSV: the two header lines give column names and types, and data rows
 * start at index 2. Each field is read from the position ColumnIndices gives for its declared
 * column. String fields are trimmed, lists are split by ReadStringList, the type goes through
 * ReadEnum, and AutoPlay uses a boolean string test.
 */
using UnityEngine;
using Melvezo;

#pragma warning disable 0649

namespace MT.Model
{
    public class TownInteractionTable : TableLoader<TownInteractionRow>
    {
        const string FIRST_LINE = @"ID,RegionId,Map,PropName,InteractionType,File,PlayCondition,AutoPlay";
        const string SECOND_LINE = @"TYPE,string,string,string,Enum.MT.InteractionType,List<string>,List<string>,bool";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            // The parse buffer is sized to the file's column count and refilled for each line.
            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new TownInteractionRow();
                row.Id = values[0];
                row.RegionId = values[ColumnIndices[1]].Trim();
                // Map is kept as trimmed text even when empty.
                row.Map = values[ColumnIndices[2]].Trim();
                row.PropName = values[ColumnIndices[3]].Trim();
                row.InteractionType = ReadEnum<InteractionType>(values[ColumnIndices[4]]);
                row.File = ReadStringList(values[ColumnIndices[5]]);
                row.PlayCondition = ReadStringList(values[ColumnIndices[6]]);
                // AutoPlay is true only for strings IsBoolTrueString accepts; anything else gives
                // false.
                row.AutoPlay = values[ColumnIndices[7]].IsBoolTrueString();
                Rows.Add(row);
                // Duplicates stay in Rows, but only the first row with an Id is reachable through
                // IdMap.
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("TownInteractionTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
