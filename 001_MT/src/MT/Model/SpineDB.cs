/*
 * Static lookup from spine id to SpineRow, loaded from one JSON object. Exist and GetRow check for
 * a null id first, because Dictionary throws on null keys.
 */
using System.Collections.Generic;
using Melvezo;
using Newtonsoft.Json;
using UnityEngine;

namespace MT.Model
{
    /// <summary> 스파인 캐릭터 db (스파인 ID -> 체형, 기본 파츠, 코스메틱) </summary>
    public static class SpineDB
    {
        public const string DB_PATH = "Assets/MT/Resources/Spine/SpineDB.json";

        static Dictionary<string, SpineRow> rows = new Dictionary<string, SpineRow>();

        public static void Load()
        {
            // Clearing first means a missing file leaves an empty DB rather than stale rows.
            rows.Clear();

            string json = ResourcesEx.LoadText(DB_PATH);
            if (json.IsNullOrEmpty())
            {
                Debug.LogWarning("SpineDB not found: " + DB_PATH);
                return;
            }

            // The whole map is replaced; a JSON null becomes an empty map.
            rows = JsonConvert.DeserializeObject<Dictionary<string, SpineRow>>(json) ?? new Dictionary<string, SpineRow>();
        }

        public static bool Exist(string spineId)
        {
            return spineId != null && rows.ContainsKey(spineId);
        }

        /// <summary> 없으면 null </summary>
        public static SpineRow GetRow(string spineId)
        {
            return spineId == null ? null : rows.GetOrDefault(spineId);
        }
    }
}
