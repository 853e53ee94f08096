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
    public class LevelTestABRow
    {
        /// <summary>아이디 - </summary>
		public string Id;
        /// <summary>시작 날짜 - UTC 기준</summary>
		public DateTime StartDate;
        /// <summary>종료 날짜 - UTC 기준</summary>
		public DateTime EndDate;
        /// <summary>기수 - 0 이면 empty</summary>
		public bool Odd;
        /// <summary>스테이지 넘버 - </summary>
		public int StageNumber;
        /// <summary>테스트 스테이지 - </summary>
		public string StageId;
        /// <summary>Funnel - </summary>
		public string Funnel;
    }

    // Do Not Edit - Auto-generated file
    public class LevelTestABTable : TableLoader<LevelTestABRow>
    {
        const string FIRST_LINE = @"ID,StartDate,EndDate,Odd,StageNumber,StageId,Funnel";
        const string SECOND_LINE = @"TYPE,DateTime(UTC),DateTime(UTC),bool,int,string,string";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new LevelTestABRow();
                row.Id = values[0];
                row.StartDate = ReadDateTimeUtc(values[ColumnIndices[1]]);
                row.EndDate = ReadDateTimeUtc(values[ColumnIndices[2]]);
                row.Odd = values[ColumnIndices[3]].IsBoolTrueString();
                row.StageNumber = int.Parse(values[ColumnIndices[4]]);
                row.StageId = values[ColumnIndices[5]].Trim();
                row.Funnel = values[ColumnIndices[6]].Trim();
                Rows.Add(row);
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("LevelTestABTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
