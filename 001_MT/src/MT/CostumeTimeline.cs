/*
 * Loads the costume timeline list from a JSON text resource into Items and indexes it by costume
 * in ItemMap. Load clears both first, so calling it again rebuilds them. A missing file leaves
 * both empty but still marks the class initialized.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using Newtonsoft.Json;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 스토리 진행에 따라 열리는 의상 목록 (Town/CostumeTimeline.json)
    /// </summary>
    public static class CostumeTimeline
    {
        public const string DB_PATH = "Assets/MT/Resources/Town/CostumeTimeline.json";

        public static bool IsInitialized { get; private set; }
        public static List<TimelineItem> Items { get; private set; } = new List<TimelineItem>();
        public static Dictionary<CostumeItem, TimelineItem> ItemMap { get; private set; } = new Dictionary<CostumeItem, TimelineItem>();

        public static void Load()
        {
            Items.Clear();
            ItemMap.Clear();

            string json = ResourcesEx.LoadText(DB_PATH);
            if (json.IsNullOrEmpty())
                Debug.LogWarning("CostumeTimeline not found: " + DB_PATH);
            else
                Items = JsonConvert.DeserializeObject<List<TimelineItem>>(json) ?? new List<TimelineItem>();

            foreach (var item in Items)
            {
                // A duplicate costume keeps the first entry in ItemMap and only logs a warning;
                // Items still holds every entry.
                if (!ItemMap.TryAdd(item.Item, item))
                    Debug.LogWarning("CostumeTimeline: 중복된 의상 " + item.Item.GetUniqueKey());
            }

            IsInitialized = true;
        }
    }
}
