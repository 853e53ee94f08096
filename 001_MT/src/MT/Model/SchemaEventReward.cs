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
    public class EventRewardRow
    {
        /// <summary>아이디 - </summary>
		public string Id;
        /// <summary>이벤트 아이디 - </summary>
		public string EventId;
        /// <summary>종류 - </summary>
		public int Kind;
        /// <summary>서버_아이템 - </summary>
		public List<string> ServerItem;
        /// <summary>코스튬 아이템 - </summary>
		public List<string> CostumeItem;
        /// <summary>메시지 텍스트 - </summary>
		public string NoticeText;
    }

    // Do Not Edit - Auto-generated file
    public class EventRewardTable : TableLoader<EventRewardRow>
    {
        const string FIRST_LINE = @"ID,EventId,Kind,ServerItem,CostumeItem,NoticeText";
        const string SECOND_LINE = @"TYPE,string,int,List<string>,List<string>,string";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new EventRewardRow();
                row.Id = values[0];
                row.EventId = values[ColumnIndices[1]].Trim();
                row.Kind = int.Parse(values[ColumnIndices[2]]);
                row.ServerItem = ReadStringList(values[ColumnIndices[3]]);
                row.CostumeItem = ReadStringList(values[ColumnIndices[4]]);
                row.NoticeText = values[ColumnIndices[5]].Trim();
                Rows.Add(row);
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("EventRewardTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
