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
    public class PayItemIdRow
    {
        /// <summary>MT 아이템 Id - </summary>
		public string Id;
        /// <summary>스토어 Product Id - </summary>
		public string ProductId;
    }

    // Do Not Edit - Auto-generated file
    public class PayItemIdTable : TableLoader<PayItemIdRow>
    {
        const string FIRST_LINE = @"ID,ProductId";
        const string SECOND_LINE = @"TYPE,string";

        public bool LoadCSV(string resourcesPath)
        {
            Rows.Clear(); IdMap.Clear();
            string[] lines = LoadCSV(resourcesPath, FIRST_LINE, SECOND_LINE); if (lines == null) return false;

            var values = new string[OriginalColumnCount];
            for (int lineIndex = 2; lineIndex < lines.Length; ++lineIndex)
            {
                TableLoader.ParseLine(lines[lineIndex], values);
                var row = new PayItemIdRow();
                row.Id = values[0];
                row.ProductId = values[ColumnIndices[1]].Trim();
                Rows.Add(row);
                if (!IdMap.TryAdd(row.Id, row)) Debug.LogWarning("PayItemIdTable.LoadCSV(): Id Conflict: " + row.Id);
            }

            return true;
        }
    }
} // namespace MT.Model
