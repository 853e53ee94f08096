using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using System.Diagnostics.Contracts;
using System;
using MT.Model;




#pragma warning disable 0649

namespace MT.Model
{
    // Do Not Edit - Auto-generated file
    public class TextRow
    {
        /// <summary>아이디 - </summary>
		public string Id;
        /// <summary>Korean - </summary>
		public string KO;
        /// <summary>English - </summary>
		public string English;
        /// <summary>EN - </summary>
		public string EN;
        /// <summary>ZH_CN - </summary>
		public string ZH_CN;
        /// <summary>ZH_TW - </summary>
		public string ZH_TW;
        /// <summary>Deutsch - </summary>
		public string DE;
        /// <summary>français - </summary>
		public string FR;
        /// <summary>Español - </summary>
		public string ES;
    }

    // Do Not Edit - Auto-generated file
    public class TextTable : TableLoader<TextRow>
    {
        const string FIRST_LINE = @"ID,KO,English,EN,ZH_CN,ZH_TW,DE,FR,ES";
        const string SECOND_LINE = @"TYPE,string,string,string,string,string,string,string,string";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new TextRow();
                row.Id = values[0];
                row.KO = values[ColumnIndices[1]].Trim();
                row.English = values[ColumnIndices[2]].Trim();
                row.EN = values[ColumnIndices[3]].Trim();
                row.ZH_CN = values[ColumnIndices[4]].Trim();
                row.ZH_TW = values[ColumnIndices[5]].Trim();
                row.DE = values[ColumnIndices[6]].Trim();
                row.FR = values[ColumnIndices[7]].Trim();
                row.ES = values[ColumnIndices[8]].Trim();
                Rows.Add(row);
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("TextTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
