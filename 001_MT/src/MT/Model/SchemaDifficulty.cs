using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using System.Diagnostics.Contracts;
using MT.Model;




#pragma warning disable 0649

namespace MT.Model
{
    // Do Not Edit - Auto-generated file
    public class DifficultyRow
    {
        /// <summary>아이디 - DifficultyTable에서 사용하는 Id입니다.</summary>
		public string Id;
        /// <summary>From - </summary>
		public int From;
        /// <summary>To - </summary>
		public int To;
    }

    // Do Not Edit - Auto-generated file
    public class DifficultyTable : TableLoader<DifficultyRow>
    {
        const string FIRST_LINE = @"ID,From,To";
        const string SECOND_LINE = @"TYPE,int,int";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new DifficultyRow();
                row.Id = values[0];
                row.From = int.Parse(values[ColumnIndices[1]]);
                row.To = int.Parse(values[ColumnIndices[2]]);
                Rows.Add(row);
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("DifficultyTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
