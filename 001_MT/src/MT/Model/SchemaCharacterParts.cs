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
    public class CharacterPartsRow
    {
        /// <summary>아이디 - </summary>
		public string Id;
        /// <summary>파츠 이름 - </summary>
		public string Name;
        /// <summary>파츠 종류 - </summary>
		public PartKind PartKind;
        /// <summary>원본 스킨 - </summary>
		public string SourceSkin;
        /// <summary>체형 - </summary>
		public BodyType BodyType;
        /// <summary>무시할 애니 - </summary>
		public List<string> IgnoreAnims;
        /// <summary>특별효과 - </summary>
		public PartsSpecialty Specialty;
        /// <summary>바꿀 슬롯 - </summary>
		public List<string> Overrides;
    }

    // Do Not Edit - Auto-generated file
    public class CharacterPartsTable : TableLoader<CharacterPartsRow>
    {
        const string FIRST_LINE = @"ID,Name,PartKind,SourceSkin,BodyType,IgnoreAnims,Specialty,Overrides";
        const string SECOND_LINE = @"TYPE,string,Enum.MT.PartKind,string,Enum.MT.BodyType,List<string>,Enum.MT.PartsSpecialty,List<string>";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new CharacterPartsRow();
                row.Id = values[0];
                row.Name = values[ColumnIndices[1]].Trim();
                row.PartKind = ReadEnum<PartKind>(values[ColumnIndices[2]]);
                row.SourceSkin = values[ColumnIndices[3]].Trim();
                row.BodyType = ReadEnum<BodyType>(values[ColumnIndices[4]]);
                row.IgnoreAnims = ReadStringList(values[ColumnIndices[5]]);
                row.Specialty = ReadEnum<PartsSpecialty>(values[ColumnIndices[6]]);
                row.Overrides = ReadStringList(values[ColumnIndices[7]]);
                Rows.Add(row);
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("CharacterPartsTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
