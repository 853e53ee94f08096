using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using System.Diagnostics.Contracts;
using System;
using System.Globalization;
using MT.Model;




#pragma warning disable 0649

namespace MT.Model
{
    // Do Not Edit - Auto-generated file
    public class DifficultyDataRow
    {
        /// <summary>아이디 - </summary>
		public string Id;
        /// <summary>Difficulty - </summary>
		public string Difficulty;
        /// <summary>ColorCount - </summary>
		public int ColorCount;
        /// <summary>BombLimit - </summary>
		public int BombLimit;
        /// <summary>Color1 - </summary>
		public float Color1;
        /// <summary>Color2 - </summary>
		public float Color2;
        /// <summary>Color3 - </summary>
		public float Color3;
        /// <summary>Color4 - </summary>
		public float Color4;
        /// <summary>Color5 - </summary>
		public float Color5;
        /// <summary>Color6 - </summary>
		public float Color6;
    }

    // Do Not Edit - Auto-generated file
    public class DifficultyDataTable : TableLoader<DifficultyDataRow>
    {
        const string FIRST_LINE = @"ID,Difficulty,ColorCount,BombLimit,Color1,Color2,Color3,Color4,Color5,Color6";
        const string SECOND_LINE = @"TYPE,string,int,int,float,float,float,float,float,float";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new DifficultyDataRow();
                row.Id = values[0];
                row.Difficulty = values[ColumnIndices[1]].Trim();
                row.ColorCount = int.Parse(values[ColumnIndices[2]]);
                row.BombLimit = int.Parse(values[ColumnIndices[3]]);
                row.Color1 = float.Parse(values[ColumnIndices[4]], CultureInfo.InvariantCulture);
                row.Color2 = float.Parse(values[ColumnIndices[5]], CultureInfo.InvariantCulture);
                row.Color3 = float.Parse(values[ColumnIndices[6]], CultureInfo.InvariantCulture);
                row.Color4 = float.Parse(values[ColumnIndices[7]], CultureInfo.InvariantCulture);
                row.Color5 = float.Parse(values[ColumnIndices[8]], CultureInfo.InvariantCulture);
                row.Color6 = float.Parse(values[ColumnIndices[9]], CultureInfo.InvariantCulture);
                Rows.Add(row);
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("DifficultyDataTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
