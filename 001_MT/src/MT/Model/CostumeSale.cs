/*
 * Defines the sale data for costumes and a static, in-memory table of it. CostumeSaleDB keeps rows
 * in a dictionary keyed by unique key and, alongside it, keyList with the same keys as a list so
 * rows can be read by index. AddOrUpdate and Remove change both collections together. Load reads a
 * JSON resource once, and Save writes the dictionary back to the project file but refuses before
 * Load. By default, Exist and GetAllUniqueKeys see only rows with IsOnSale set.
 */
using Melvezo;
using MT.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MT.Model
{
    [Serializable]
    public class CostumeSaleRow
    {
        //─────────────────────────────────────────

        public CostumeSaleRow(CostumeItemType parts, string characterId, string costumeId)
        {
            // A new row starts off sale with an empty condition and a zero price, so default
            // lookups ignore it until IsOnSale is set.
            IsOnSale = false;
            CostumeId = costumeId;
            CharacterId = characterId;
            Parts = parts;

            UserRecordData = new UserRecordData();
            Price = new CostumeSalePrice();
            Memo = string.Empty;
        }

        public bool IsOnSale;
        public string CostumeId;   // 몇번째 의상인가
        public string CharacterId; // 의상이 속해 있는 캐릭터
        public CostumeItemType Parts;
        public UserRecordData UserRecordData;
        public CostumeSalePrice Price;
        public string Memo;
    }

    [Serializable]
    public struct CostumeSalePrice
    {
        //─────────────────────────────────────────

        /// <summary> 정상 수치인가 </summary>
        public bool IsValid()
        {
            // Zero is allowed, so a price of 0 gold and 0 tickets is valid; only negative values
            // fail.
            return 0 <= Gold && 0 <= EventTicket;
        }

        /// <summary> 캐시금액 전체의 양을 리턴 </summary>
        public int GetAmount()
        {
            // Each event ticket is weighted by 80: 100 gold and 2 tickets give 260.
            return Gold + (EventTicket * 80);
        }

        public static CostumeSalePrice MaxValue()
        {
            return new CostumeSalePrice() {
                Gold = int.MaxValue,
                EventTicket = int.MaxValue,
            };
        }

        /// <summary>
        /// Adds gold and tickets field by field.
        /// </summary>
        public static CostumeSalePrice operator +(CostumeSalePrice a, CostumeSalePrice b) {
            return new CostumeSalePrice() {
                Gold = a.Gold + b.Gold,
                EventTicket = a.EventTicket + b.EventTicket,
            };
        }

        public int Gold;
        public int EventTicket;
    }

    /// <summary> 코스튬 판매 db </summary>
    public static class CostumeSaleDB
    {
        //─────────────────────────────────────────

        public const string DB_SAVE_PATH = "Assets/MT/Resources/Town/CostumeSaleDB.json";

        /// <summary>
        /// rows and keyList must hold the same keys; every mutator below updates both.
        /// </summary>
        static Dictionary<string, CostumeSaleRow> rows = new Dictionary<string, CostumeSaleRow>();

        // 코스튬 테이블 정렬용 리스트
        static List<string> keyList = new List<string>();

        public static bool IsInitialized {
            get; private set;
        }

        public static void Load()
        {
            // A second Load is ignored, so the table can't be reloaded while initialized.
            if (IsInitialized) {
                Debug.LogWarning("CostumeSaleDB already loaded.");
                return;
            }
            rows.Clear();
            keyList.Clear();

            string json = ResourcesEx.LoadText(DB_SAVE_PATH);
            // Missing or empty text leaves the table empty but still marks it initialized.
            if (false == json.IsNullOrEmpty()) {
                JsonUtilityEx.FromJson(rows, json);
                keyList.AddRange(rows.Keys.ToList());
            }

            IsInitialized = true;
        }

        public static void Save()
        {
            if (!IsInitialized) {
                Debug.LogError("CostumeSaleDB not loaded.");
                return;
            }
            string fullPath = UnityPath.ProjectToFullPath(DB_SAVE_PATH);
            JsonUtilityEx.SaveToJson(rows, fullPath, false);
        }

        /// <summary> 키로 row가 존재하는지 체크 </summary>
        /// <param name="includeNoSale"> 판매정보가 완성되지 않은 row도 검색할것인가 (예를 들어 쿠폰, 기타 리워드용은 판매 정보가 불완전함) </param>
        public static bool Exist(string uniqueKey, bool includeNoSale = false)
        {
            bool exist = rows.ContainsKey(uniqueKey);

            // With includeNoSale false, a key counts only if its row exists and is on sale; GetRow
            // throws KeyNotFoundException for an absent key, so callers check this first.
            return includeNoSale ? exist : exist && rows[uniqueKey].IsOnSale;
        }

        public static CostumeSaleRow GetRow(string uniqueKey)
        {
            return rows[uniqueKey];
        }

        /// <summary> 지정된 인덱스에 있는 row를 반환 </summary>
        public static CostumeSaleRow GetRowAt(int index)
        {
            // The index runs from 0 to GetRowCount() - 1 and follows keyList order.
            return rows[keyList[index]];
        }

        /// <summary> 지정된 인덱스에 있는 unique key를 반환 </summary>
        public static string GetKeyAt(int index)
        {
            return keyList[index];
        }

        /// <summary> 판매 중인 의상 키 전체 목록 리턴, includeNoSale == true 면 판매하지 않는 물품도 포함 </summary>
        public static List<string> GetAllUniqueKeys(bool includeNoSale = false)
        {
            // The filtered branch builds a new list of on-sale keys in keyList order.
            return includeNoSale ? keyList.Clone() : keyList.Where(key => rows[key].IsOnSale).ToList();
        }

        public static int GetRowCount()
        {
            return rows.Count;
        }

        public static void AddOrUpdate(string uniqueKey, CostumeSaleRow row)
        {
            // AddIfNotExist keeps keyList free of duplicates, so updating an existing key keeps
            // its position.
            rows.AddOrUpdate(uniqueKey, row);
            keyList.AddIfNotExist(uniqueKey);
        }

        public static void Remove(string uniqueKey)
        {
            rows.Remove(uniqueKey);
            keyList.Remove(uniqueKey);
        }
    }
}
