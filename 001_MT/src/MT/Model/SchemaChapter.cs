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
    public class ChapterRow
    {
        /// <summary>아이디 - </summary>
		public string Id;
        /// <summary>챕터 번호 - </summary>
		public int ChapterNum;
        /// <summary>챕터 제목 - </summary>
		public string Title;
        /// <summary>엔딩 프리팹 - </summary>
		public string EndingPrefab;
        /// <summary>시작 레지온 - </summary>
		public string StartRegionId;
    }

    // Do Not Edit - Auto-generated file
    public class ChapterTable : TableLoader<ChapterRow>
    {
        const string FIRST_LINE = @"ID,ChapterNum,Title,EndingPrefab,StartRegionId";
        const string SECOND_LINE = @"TYPE,int,string,string,string";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new ChapterRow();
                row.Id = values[0];
                row.ChapterNum = int.Parse(values[ColumnIndices[1]]);
                row.Title = values[ColumnIndices[2]].Trim();
                row.EndingPrefab = values[ColumnIndices[3]].Trim();
                row.StartRegionId = values[ColumnIndices[4]].Trim();
                Rows.Add(row);
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("ChapterTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
