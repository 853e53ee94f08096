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
    public class CharacterRow
    {
        /// <summary>아이디 - </summary>
		public string Id;
        /// <summary>스파인 - </summary>
		public string Spine;
        /// <summary>특기 - </summary>
		public CharacterSpecialty Specialty;
        /// <summary>이름 - </summary>
		public string Name;
        /// <summary>이름_EN - </summary>
		public string Name_EN;
        /// <summary>이름_ZH_CN - </summary>
		public string Name_ZH_CN;
        /// <summary>이름_ZH_TW - </summary>
		public string Name_ZH_TW;
        /// <summary>이름_DE - </summary>
		public string Name_DE;
        /// <summary>이름_FR - </summary>
		public string Name_FR;
        /// <summary>이름_ES - </summary>
		public string Name_ES;
    }

    // Do Not Edit - Auto-generated file
    public class CharacterTable : TableLoader<CharacterRow>
    {
        const string FIRST_LINE = @"ID,Spine,Specialty,Name,Name_EN,Name_ZH_CN,Name_ZH_TW,Name_DE,Name_FR,Name_ES";
        const string SECOND_LINE = @"TYPE,string,Enum.MT.CharacterSpecialty,string,string,string,string,string,string,string";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new CharacterRow();
                row.Id = values[0];
                row.Spine = values[ColumnIndices[1]].Trim();
                row.Specialty = ReadEnum<CharacterSpecialty>(values[ColumnIndices[2]]);
                row.Name = values[ColumnIndices[3]].Trim();
                row.Name_EN = values[ColumnIndices[4]].Trim();
                row.Name_ZH_CN = values[ColumnIndices[5]].Trim();
                row.Name_ZH_TW = values[ColumnIndices[6]].Trim();
                row.Name_DE = values[ColumnIndices[7]].Trim();
                row.Name_FR = values[ColumnIndices[8]].Trim();
                row.Name_ES = values[ColumnIndices[9]].Trim();
                Rows.Add(row);
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("CharacterTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
