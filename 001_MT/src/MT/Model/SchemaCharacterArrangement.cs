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
    public class CharacterArrangementRow
    {
        /// <summary>아이디 - </summary>
		public string Id;
        /// <summary>리젼 아이디 - </summary>
		public string RegionId;
        /// <summary>맵 - </summary>
		public string Map;
        /// <summary>캐릭터 - </summary>
		public string Character;
        /// <summary>포지션 X - </summary>
		public float PositionX;
        /// <summary>포지션 Y - </summary>
		public float PositionY;
        /// <summary>셀 중앙 사용 - </summary>
		public bool UseCellCenter;
        /// <summary>방향 - </summary>
		public string Direction;
    }

    // Do Not Edit - Auto-generated file
    public class CharacterArrangementTable : TableLoader<CharacterArrangementRow>
    {
        const string FIRST_LINE = @"ID,RegionId,Map,Character,PositionX,PositionY,UseCellCenter,Direction";
        const string SECOND_LINE = @"TYPE,string,string,string,float,float,bool,string";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new CharacterArrangementRow();
                row.Id = values[0];
                row.RegionId = values[ColumnIndices[1]].Trim();
                row.Map = values[ColumnIndices[2]].Trim();
                row.Character = values[ColumnIndices[3]].Trim();
                row.PositionX = float.Parse(values[ColumnIndices[4]], System.Globalization.CultureInfo.InvariantCulture);
                row.PositionY = float.Parse(values[ColumnIndices[5]], System.Globalization.CultureInfo.InvariantCulture);
                row.UseCellCenter = values[ColumnIndices[6]].IsBoolTrueString();
                row.Direction = values[ColumnIndices[7]].Trim();
                Rows.Add(row);
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("CharacterArrangementTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
