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
    public class RegionRow
    {
        /// <summary>아이디 - </summary>
		public string Id;
        /// <summary>아이콘 이름 - </summary>
		public string IconName;
        /// <summary>맵 - </summary>
		public List<string> Maps;
        /// <summary>월드맵_비주얼 - </summary>
		public bool WorldMapVisible;
        /// <summary>아이콘 오프셋 X - </summary>
		public float IconOffsetX;
        /// <summary>아이콘 오프셋 Y - </summary>
		public float IconOffsetY;
        /// <summary>터치_최소_X - </summary>
		public float TouchMinX;
        /// <summary>터치_최소_Y - </summary>
		public float TouchMinY;
        /// <summary>터치_최대_X - </summary>
		public float TouchMaxX;
        /// <summary>터치_최대_Y - </summary>
		public float TouchMaxY;
        /// <summary>배경음악 이름 - </summary>
		public string BgmName;
        /// <summary>보조_배경 이름 - </summary>
		public string StageBgName;
    }

    // Do Not Edit - Auto-generated file
    public class RegionTable : TableLoader<RegionRow>
    {
        const string FIRST_LINE = @"ID,IconName,Maps,WorldMapVisible,IconOffsetX,IconOffsetY,TouchMinX,TouchMinY,TouchMaxX,TouchMaxY,BgmName,StageBgName";
        const string SECOND_LINE = @"TYPE,string,List<string>,bool,float,float,float,float,float,float,string,string";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new RegionRow();
                row.Id = values[0];
                row.IconName = values[ColumnIndices[1]].Trim();
                row.Maps = ReadStringList(values[ColumnIndices[2]]);
                row.WorldMapVisible = values[ColumnIndices[3]].IsBoolTrueString();
                row.IconOffsetX = float.Parse(values[ColumnIndices[4]], System.Globalization.CultureInfo.InvariantCulture);
                row.IconOffsetY = float.Parse(values[ColumnIndices[5]], System.Globalization.CultureInfo.InvariantCulture);
                row.TouchMinX = float.Parse(values[ColumnIndices[6]], System.Globalization.CultureInfo.InvariantCulture);
                row.TouchMinY = float.Parse(values[ColumnIndices[7]], System.Globalization.CultureInfo.InvariantCulture);
                row.TouchMaxX = float.Parse(values[ColumnIndices[8]], System.Globalization.CultureInfo.InvariantCulture);
                row.TouchMaxY = float.Parse(values[ColumnIndices[9]], System.Globalization.CultureInfo.InvariantCulture);
                row.BgmName = values[ColumnIndices[10]].Trim();
                row.StageBgName = values[ColumnIndices[11]].Trim();
                Rows.Add(row);
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("RegionTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
