/// @file StoryStorage.cs
/// @date 2024.7.8

//-----------------------------------------------------------------------------
// Packages
#region System

using System.Collections.Generic;
#endregion

#region Unity

#endregion

#region Melvezo

using Melvezo;
using UnityEngine;
using Newtonsoft.Json;
using MT.Common;
#endregion
//
//-----------------------------------------------------------------------------
// Collection Model namespace..
namespace MT.Model
{ // namespace begin

    /// <summary>
    /// 스토리 진행 정보를 저장하는 로컬 저장소.
    /// </summary>
    public class StoryStorage : LocalJsonStorage
    { // class begin
        // Consts
        // Static Variables
        // Constructors & Destructor
        public StoryStorage() : base()
        { // constructor
            UseIndentedFormat = true;
        } // constructor

        // Event
        // Abstract & Virtual Methods

        /// <summary>
        /// 저장 파일 이름.
        /// (Assets/LocalStorage의 하위 경로)
        /// </summary>
        public override string SavePath
        {
            get { return "StoryStorage.json"; }
        }

        /// <summary>
        /// 저장 포멧의 버전.
        /// </summary>
        public override int SaveFormatVersion
        {
            get { return 1; }
        }

        /// <summary>
        /// iOS 앱의 경우, 저장 경로의 백업 여부를 결정한다.
        /// 저장 파일을 백업해 두고 앱을 재설치하는 시나리오에서 백업 여부를 정한다.
        /// </summary>
        public override bool IOSBackupFlag
        {
            get { return false; }
        }

        /// <summary>
        /// 새로 만들 파일의 기본 값을 설정한다.
        /// </summary>
        public override void MakeDefault()
        { // MakeDefault()
            // The stored fields are static, so this reset also changes what every other
            // StoryStorage instance and the static Check/Get helpers see. Lists are cleared rather
            // than replaced, so existing references to them see the reset.
            base.MakeDefault();

            // 내부 데이터를 설정한다.
            CurrentAreaNumber = 1;
            CurrentDayNumber = 1;
            CompletedDayQuests.Clear();
            CurrentQuests.Clear();
            ReceivedRewards.Clear();
            UnlockedEpisodes.Clear();
            // The reset state unlocks "JamieHouse" and its character "jamie". CheckRegionUnlocked
            // and CheckCharacterUnlocked look up exactly these ids.
            UnlockedEpisodes.Add("JamieHouse"); // 첫 번째 에피소드는 열어둔다.
            CharacterUnlockInfos.Clear();
            CharacterUnlockInfos.Add("JamieHouse", new List<string> { "jamie" }); // 첫 번째 에피소드에서 사용할 캐릭터.
            SeenCutscenes.Clear();
            PropChangeHistory.Clear();
            StoryClearInfo.Clear();
        } // MakeDefault()

        /// <summary>
        /// 실제 저장될 데이터를 직렬화 한다.
        /// </summary>
        /// <param name="w">데이터를 쓰는 객체.</param>
        protected override void Serialize(JsonWriter w)
        {
            // Deserialize reads these names in this same order. A property added, removed or moved
            // here must change there too, and a change to the layout needs a new
            // SaveFormatVersion.
            w.StartObject()
                .Property(nameof(CurrentAreaNumber), CurrentAreaNumber) // 현재 에피소드
                .Property(nameof(CurrentDayNumber), CurrentDayNumber) // 현재 씬
                .Property(nameof(CompletedDayQuests), CompletedDayQuests)
                .Property(nameof(CurrentQuests), CurrentQuests)
                .Property(nameof(ReceivedRewards), ReceivedRewards)
                .Property(nameof(UnlockedEpisodes), UnlockedEpisodes)
                .StartArrayProperty(nameof(CharacterUnlockInfos));
            // Dictionaries are written as arrays of {"Key", "Value"} objects. nameof(v.Key) yields
            // "Key", which is the name Deserialize expects.
            foreach (var v in CharacterUnlockInfos)
            {
                w.StartObject()
                    .Property(nameof(v.Key), v.Key)
                    .Property(nameof(v.Value), v.Value)
                    .End();
            }
            w.End()
                .Property(nameof(SeenCutscenes), SeenCutscenes)
                .StartArrayProperty(nameof(PropChangeHistory));
            foreach (var v in PropChangeHistory)
            {
                w.StartObject()
                    .Property(nameof(v.Key), v.Key)
                    .StartArrayProperty(nameof(v.Value));
                foreach (var d in v.Value)
                {
                    w.StartObject()
                        .PropertyEnum(nameof(d.ViewType), d.ViewType)
                        .Property(nameof(d.PropName), d.PropName)
                        .Property(nameof(d.IsActive), d.IsActive)
                        .Property(nameof(d.Delay), d.Delay)
                        .End();
                }
                // Closes the prop data array, then this entry's object.
                w.End().End();
            }
            w.End()
                .StartArrayProperty(nameof(StoryClearInfo));
            foreach (var v in StoryClearInfo)
            {
                w.StartObject()
                    .Property(nameof(v.Key), v.Key)
                    .StartObjectProperty(nameof(v.Value))
                    .Property(nameof(StoryClearData.StoryId), v.Value.StoryId)
                    .Property(nameof(StoryClearData.ClearTime), v.Value.ClearTime.ToBinary())
                    .StartArrayProperty(nameof(StoryClearData.CharacterCostumes));
                foreach (var costumes in v.Value.CharacterCostumes)
                {
                    w.StartObject()
                        .Property(nameof(costumes.Key), costumes.Key)
                        .PropertyName(nameof(costumes.Value));
                    SerializeCostumeList(w, costumes.Value);
                    w.End();
                }
                // Closes, in order: the costume array, the Value object, and the entry object.
                w.End()
                    .End()
                .End();
            }
            // Closes the StoryClearInfo array, then the root object.
            w.End()
            .End();
        } // Serialize()

        /// <summary>
        /// Serialize() 메서드에서 구한 내용을 역직렬화 한다.
        /// 저장 파일을 읽어들일 때 호출됨
        /// </summary>
        /// <param name="r"></param>
        protected override void Deserialize(JsonReader r)
        {
            // A file of any other format version is not read at all. It is replaced by defaults,
            // so raising SaveFormatVersion resets every player's saved progress.
            if (LoadedFormatVersion != SaveFormatVersion)
            { // if()
                MakeDefault();
                return;
            } // if()
            r.StartObject()
                .Property(nameof(CurrentAreaNumber), out CurrentAreaNumber) // 현재 에피소드
                .Property(nameof(CurrentDayNumber), out CurrentDayNumber) // 현재 씬
                .Property(nameof(CompletedDayQuests), CompletedDayQuests)
                .Property(nameof(CurrentQuests), CurrentQuests)
                .Property(nameof(ReceivedRewards), ReceivedRewards)
                .Property(nameof(UnlockedEpisodes), UnlockedEpisodes);
            // The three dictionary sections are read only when their name is present. When a
            // section is absent, the dictionary keeps its current contents, which are not cleared.
            // SeenCutscenes, between them, is always read.
            if (r.TryPropertyName(nameof(CharacterUnlockInfos)))
            {
                CharacterUnlockInfos.Clear();
                r.StartArray();
                while(r.TryEndArray() == false)
                {
                    var pair = CharacterUnlockInfos.Pair();
                    r.StartObject()
                        .Property(nameof(pair.Key), out pair.Key)
                        .Property(nameof(pair.Value), out pair.Value)
                        .EndObject();
                    CharacterUnlockInfos.AddOrUpdate(pair);
                }
            }
            r.Property(nameof(SeenCutscenes), SeenCutscenes);
            if (r.TryPropertyName(nameof(PropChangeHistory)))
            {
                PropChangeHistory.Clear();
                r.StartArray();
                while(r.TryEndArray() == false)
                {
                    r.StartObject();
                    // The locals are named Key and Value so that nameof yields "Key" and "Value",
                    // the names Serialize writes. Renaming them changes the JSON names this looks
                    // for.
                    string Key;
                    List<PropChangeData> Value = new List<PropChangeData>();
                    r.Property(nameof(Key), out Key)
                        .PropertyName(nameof(Value))
                        .StartArray();
                    while (r.TryEndArray() == false)
                    {
                        var data = new PropChangeData();
                        r.StartObject()
                            .PropertyEnum(nameof(data.ViewType), out data.ViewType)
                            .Property(nameof(data.PropName), out data.PropName)
                            .Property(nameof(data.IsActive), out data.IsActive)
                            .Property(nameof(data.Delay), out data.Delay)
                            .EndObject();
                        Value.Add(data);
                    }
                    PropChangeHistory.AddOrUpdate(Key, Value);
                    r.EndObject();
                }
            }
            if (r.TryPropertyName(nameof(StoryClearInfo)))
            {
                StoryClearInfo.Clear(); ;
                r.StartArray();
                while (r.TryEndArray() == false)
                {
                    r.StartObject();
                    // Same as above: these local names are the JSON property names.
                    string Key;
                    StoryClearData Value = new StoryClearData();
                    r.Property(nameof(Key), out Key)
                        .PropertyName(nameof(Value))
                        .StartObject()
                        .Property(nameof(Value.StoryId), out Value.StoryId)
                        .PropertyFromLong(nameof(Value.ClearTime), out Value.ClearTime)
                        .PropertyName(nameof(Value.CharacterCostumes))
                        .StartArray();
                    while (r.TryEndArray() == false)
                    {
                        r.StartObject();
                        string ckey;
                        // These literals must stay equal to nameof(costumes.Key) and
                        // nameof(costumes.Value) in Serialize.
                        r.Property("Key", out ckey)
                            .PropertyName("Value")
                            ;
                        List<CostumeItem> cvalue;
                        DeserializeCostumeList(r, out cvalue);
                        // Closes one costume entry object. The EndObject calls below close the
                        // Value object, then the StoryClearInfo entry.
                        r.EndObject();
                        Value.CharacterCostumes.Add(ckey, cvalue);
                    }
                    r.EndObject();
                    StoryClearInfo.AddOrUpdate(Key, Value);
                    r.EndObject();
                }
            }
            r.EndObject();
        } // Deserialize()

        /// <summary>
        /// 저장 파일을 유의미하게 만드는 기능이 추가된 경우 오버로드 한다.
        /// </summary>
        protected override void Validate()
        { // Validate()
        } // Validate()

        // Interface Methods
        // Public Methods
        /// <summary>
        /// 에피소드 현지화 전환에 따른 이전 에피소드 명칭인지 확인한다.
        /// </summary>
        /// <param name="regionId">에피소드 명칭</param>
        /// <returns></returns>
        public static bool IsLegacyId(string regionId)
        {
            return regionId == "Story01" ||
                regionId == "Story02" ||
                regionId == "Story03" ||
                regionId == "Story04" ||
                regionId == "Event01";
        }
        /// <summary>
        /// Maps a region id to its legacy id, for example "ComicBookStore" to "Story02". Any other
        /// input, including a legacy id itself, gives an empty string. This mapping must stay the
        /// exact inverse of GetCorrectedRegionId.
        /// </summary>
        public static string GetLegacyIdFromRegionId(string regionId)
        {
            switch (regionId)
            {
                case "JamieHouse": return "Story01";
                case "ComicBookStore": return "Story02";
                case "MarinaBeach": return "Story03";
                case "KaylaCircus": return "Story04";
                case "JustinStudio": return "Event01";
                default: return string.Empty;
            }
        }
        /// <summary>
        /// Maps a legacy id to its region id, for example "Story02" to "ComicBookStore". Unknown
        /// ids come back unchanged, so the result is never empty unless the input was.
        /// </summary>
        public static string GetCorrectedRegionId(string regionId)
        {
            switch (regionId)
            {
                case "Story01": return "JamieHouse";
                case "Story02": return "ComicBookStore";
                case "Story03": return "MarinaBeach";
                case "Story04": return "KaylaCircus";
                case "Event01": return "JustinStudio";
                default: return regionId;
            }
        }
        /// <summary>
        /// 해당 에피소드의 잠금 상태를 확인한다.
        /// </summary>
        /// <param name="regionId">확인하려는 에피소드 id</param>
        /// <returns></returns>
        public static bool CheckRegionUnlocked(string regionId)
        {
            // Ids rejected by IsNullOrEmpty are reported as locked.
            if (regionId.IsNullOrEmpty())
            {
                return false;
            }
            // Saved lists may hold either form of an id, so a region counts as unlocked if either
            // its own id or its legacy id is listed. Passing a legacy id matches only that exact
            // string.
            string legacy = GetLegacyIdFromRegionId(regionId);
            return UnlockedEpisodes.Exists(x => x == regionId || (!legacy.IsNullOrEmpty() && x == legacy));
        }

        /// <summary>
        /// 해당 에피소드의 해당 캐릭터 잠금 상태를 확인한다.
        /// </summary>
        /// <param name="regionId">확인하려는 에피소드 id</param>
        /// <param name="characterId">확인하려는 캐릭터 id</param>
        /// <returns></returns>
        public static bool CheckCharacterUnlocked(string regionId, string characterId)
        {
            if (regionId.IsNullOrEmpty() || characterId.IsNullOrEmpty())
            {
                return false;
            }
            // The region's own id is checked first. The legacy id is checked only when the region
            // id has no match.
            if (CharacterUnlockInfos.ContainsKey(regionId) &&
                CharacterUnlockInfos[regionId].Exists(x => x == characterId))
            {
                return true;
            }
            string legacy = GetLegacyIdFromRegionId(regionId);
            if (legacy.IsNullOrEmpty())
            {
                return false;
            }
            return CharacterUnlockInfos.ContainsKey(legacy) &&
                CharacterUnlockInfos[legacy].Exists(x => x == characterId);
        }
        /// <summary>
        /// 모든 에피소드에서 해당 캐릭터 잠금 상태를 확인한다.
        /// </summary>
        /// <param name="characterId">확인하려는 캐릭터 id</param>
        /// <returns></returns>
        public static bool CheckCharacterUnlocked(string characterId)
        {
            if (characterId.IsNullOrEmpty())
            {
                return false;
            }
            // Ignores the episode: true if any episode lists this character.
            foreach (var v in CharacterUnlockInfos)
            {
                if (v.Value.Exists(x => x == characterId))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 해당 에피소드 id의 소품 변화 여부를 확인한다.
        /// </summary>
        /// <param name="key">확인하려는 에피소드 id</param>
        /// <returns></returns>
        public static bool HasPropChangeHistory(string key)
        {
            if (key.IsNullOrEmpty())
            {
                return false;
            }
            // Checks the id as given, then its legacy id. A history stored under either form
            // counts.
            if (PropChangeHistory.ContainsKey(key))
            { // if() 에피소드 id가 존재한다.
                return true;
            }
            string legacy = GetLegacyIdFromRegionId(key);
            if (legacy.IsNullOrEmpty())
            {
                return false;
            }
            return PropChangeHistory.ContainsKey(legacy);
        }
        /// <summary>
        /// 해당 에피소드 id의 소품 변화 데이터를 획득한다.
        /// </summary>
        /// <param name="key">확인하려는 에피소드 id</param>
        public static List<PropChangeData> GetPropChangeHistory(string key)
        {
            // Always returns a new list, never null. An empty key gives an empty list.
            List<PropChangeData> datas = new List<PropChangeData>();
            if (key.IsNullOrEmpty())
            {
                return datas;
            }
            // The legacy entries are added first. When both ids have a history, the result holds
            // the legacy entries followed by the current ones, for example 2 legacy and 3 current
            // give 5 in that order.
            string legacy = GetLegacyIdFromRegionId(key);
            if (!legacy.IsNullOrEmpty() && PropChangeHistory.ContainsKey(legacy))
            { // if() 에피소드 id가 존재한다.
                datas.AddRange(PropChangeHistory[legacy]);
            }
            if (PropChangeHistory.ContainsKey(key))
            { // if() 에피소드 id가 존재한다.
                datas.AddRange(PropChangeHistory[key]);
            }
            return datas;
        }
        // Protected Methods
        // Private Methods
        void SerializeCostumeList(JsonWriter w, List<CostumeItem> items)
        {
            w.StartArray();
            foreach (var item in items)
            {
                w.StartObject()
                    .PropertyEnum(nameof(CostumeItem.ItemType), item.ItemType)
                    .Property(nameof(CostumeItem.CharacterId), item.CharacterId)
                    .Property(nameof(CostumeItem.CostumeId), item.CostumeId)
                    .End();
            }
            w.End();
        }
        /// <summary>
        /// Reads the array written by SerializeCostumeList, with the same property order. An empty
        /// array gives an empty list, never null.
        /// </summary>
        void DeserializeCostumeList(JsonReader r, out List<CostumeItem> items)
        {
            items = new List<CostumeItem>();
            r.StartArray();
            while(r.TryEndArray() == false)
            {
                CostumeItem item = new CostumeItem();
                r.StartObject()
                    .PropertyEnum(nameof(CostumeItem.ItemType), out item.ItemType)
                    .Property(nameof(CostumeItem.CharacterId), out item.CharacterId)
                    .Property(nameof(CostumeItem.CostumeId), out item.CostumeId)
                    .EndObject();
                items.Add(item);
            }
        }
        // Properties
        /// <summary>
        /// 현재 진행하는 에피소드 번호.
        /// </summary>
        public static int CurrentAreaNumber;

        /// <summary>
        /// 현재 진행하는 씬 번호.
        /// </summary>
        public static int CurrentDayNumber;

        /// <summary>
        /// 이번 ScenarioDay에서 완료한 퀘스트를 지정한다.
        /// </summary>
        public static List<string> CompletedDayQuests = new List<string>();

        /// <summary>
        /// 이번 ScenarioDay에서 완료해야 하는 퀘스트를 지정한다.
        /// </summary>
        public static List<string> CurrentQuests = new List<string>();

        /// <summary>
        /// 앞에서 보상을 획득한 경우 "$ScenarioId_$ScenarioDayId_$TownAreaId"를 넣는다.
        /// </summary>
        public static List<string> ReceivedRewards = new List<string>();

        /// <summary>
        /// unlock 된 에피소드 id 목록
        /// </summary>
        public static List<string> UnlockedEpisodes = new List<string>();

        /// <summary>
        /// 시나리오 책에서 잠금해제가 필요한 캐릭터 목록
        /// key=ScenarioId, value=character list
        /// </summary>
        public static Dictionary<string, List<string>> CharacterUnlockInfos = new Dictionary<string, List<string>>();

        /// <summary>
        /// 본 컷신 리스트.
        /// </summary>
        public static List<string> SeenCutscenes = new List<string>();

        /// <summary>
        /// 소품 변화 히스토리
        /// key=ScenarioId, value=(ViewType, PropName, IsActive, Delay)
        /// </summary>
        public static Dictionary<string, List<PropChangeData>> PropChangeHistory = new Dictionary<string, List<PropChangeData>>();
        /// <summary>
        /// 스토리 클리어 정보
        /// key=ScenarioId
        /// </summary>
        public static Dictionary<string, StoryClearData> StoryClearInfo = new Dictionary<string, StoryClearData>();
    } // class end

} // namespace end
