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
    public class StageRow
    {
        /// <summary>아이디 - 여기에서 쓰는 Id입니다.</summary>
		public string Id;
        /// <summary>스테이지 넘버 - </summary>
		public int StageNumber;
        /// <summary>파일 - Assets/Stage/Data 폴더내 파일명. (.csv 제외)</summary>
		public string File;
        /// <summary>그룹 - 예: Demo, Old, Real 등. 원하는 그룹 이름으로 진행하세요.</summary>
		public string Group;
        /// <summary>튜토리얼_기믹 - 튜토리얼 기믹이 아니면 미입력</summary>
		public string TutorialGimmick;
        /// <summary>특별효과 - </summary>
		public StageSpecialty Specialty;
    }

    // Do Not Edit - Auto-generated file
    public class StageTable : TableLoader<StageRow>
    {
        const string FIRST_LINE = @"ID,StageNumber,File,Group,TutorialGimmick,Specialty";
        const string SECOND_LINE = @"TYPE,int,string,string,string,Enum.MT.StageSpecialty";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new StageRow();
                row.Id = values[0];
                row.StageNumber = int.Parse(values[ColumnIndices[1]]);
                row.File = values[ColumnIndices[2]].Trim();
                row.Group = values[ColumnIndices[3]].Trim();
                row.TutorialGimmick = values[ColumnIndices[4]].Trim();
                row.Specialty = ReadEnum<StageSpecialty>(values[ColumnIndices[5]]);
                Rows.Add(row);
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("StageTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
