using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using System.Diagnostics.Contracts;
using MT.Model;




#pragma warning disable 0649

namespace MT.Model
{
    // Do Not Edit - Auto-generated file
    public class ClearRewardRow
    {
        /// <summary>아이디 - </summary>
		public string Id;
        /// <summary>챕터 넘버 - </summary>
		public int ChapterNum;
        /// <summary>에피소드 넘버 - </summary>
		public int EpisodeNum;
        /// <summary>코인 - </summary>
		public int Coin;
        /// <summary>아이템 - </summary>
		public List<string> Item;
    }

    // Do Not Edit - Auto-generated file
    public class ClearRewardTable : TableLoader<ClearRewardRow>
    {
        const string FIRST_LINE = @"ID,ChapterNum,EpisodeNum,Coin,Item";
        const string SECOND_LINE = @"TYPE,int,int,int,List<string>";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new ClearRewardRow();
                row.Id = values[0];
                row.ChapterNum = int.Parse(values[ColumnIndices[1]]);
                row.EpisodeNum = int.Parse(values[ColumnIndices[2]]);
                row.Coin = int.Parse(values[ColumnIndices[3]]);
                row.Item = ReadStringList(values[ColumnIndices[4]]);
                Rows.Add(row);
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("ClearRewardTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
