/*
 * Keeps town characters in a dictionary keyed by character ID and creates, finds, positions, fades
 * and removes them. SetCharacterVisibleCall sets a visibility flag, which is applied at once or
 * through a fade coroutine; characters created while hidden start at alpha 0. Positions come from
 * a saved arrangement for the region-map key, or else from the arrangement table.
 * SaveCharacterArrangementInfo writes the current position back. Static helpers move unlock and
 * arrangement data saved under old region IDs to corrected ones. Unregistering clears every
 * character and resets visibility.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using MT.Model;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 마을에 나온 캐릭터들을 만들고, 찾고, 배치하고, 보이거나 숨깁니다.
    /// </summary>
    public class CharacterViewModule : Module
    {
        #region Messages
        /// <summary>
        /// Delay is counted in game seconds and applies only when positive. A Duration of 0 or less
        /// means the default fade time, and Immediately skips the fade.
        /// </summary>
        public class SetCharacterVisibleCall : MessageBase
        {
            public bool Status;
            public float Delay;
            public float Duration;
            public bool Immediately;
        }

        public class SetCharactersStateCall : MessageBase
        {
            public Character.State State;
        }
        #endregion

        /// <summary> 주인공 캐릭터들. 자리를 다투면 다른 캐릭터에게 양보받습니다. </summary>
        public static readonly List<string> MAIN_CHARACTER_LIST = new List<string> { "jamie", "jerome" };

        private const float DEFAULT_FADE_DURATION = 0.3f;

        [SceneObject("2DRoot/CharacterView")]
        private GameObject characterView;

        [Injection]
        private TownModule townModule;

        /// <summary>
        /// This is the running fade coroutine; it is cleaned up before each new visibility call and
        /// on a map change, so a new fade replaces the old one.
        /// </summary>
        [Managed]
        private Chore visibleChore;

        private readonly Dictionary<string, Character> characters = new Dictionary<string, Character>();
        /// <summary>
        /// This holds the last requested visibility, not the current alpha; CreateCharacter uses it
        /// to hide new characters.
        /// </summary>
        private bool isVisible = true;

        public override void OnUnregistering()
        {
            ClearViewModule(true);
        }

        #region Handlers
        [Handler]
        private void Handler(SetCharacterVisibleCall call)
        {
            // Stopping the old fade first keeps it from overwriting the alpha set below.
            Smart.Cleanup(ref visibleChore);
            isVisible = call.Status;
            if (call.Immediately)
            {
                ApplyAlpha(call.Status ? 1f : 0f);
                return;
            }
            // For example, a Duration of 0 falls back to DEFAULT_FADE_DURATION, 0.3 seconds.
            visibleChore = Chore.Execute(FadeCharacters(call.Status, call.Delay, 0f < call.Duration ? call.Duration : DEFAULT_FADE_DURATION));
        }

        [Handler]
        private void Handler(SetCharactersStateCall call)
        {
            foreach (var character in characters.Values)
                character.ChangeState(call.State, false);
        }
        #endregion

        #region Public Methods
        public GameObject GetViewObject()
        {
            return characterView;
        }

        public Character CreateCharacter(string characterId, CompositeSpineCharacter composite)
        {
            if (characterId.IsNullOrEmpty() || composite == null)
                return null;

            // An existing character with the same ID is removed and cleaned up first, so each ID
            // maps to one character.
            Character old;
            if (characters.TryGetValue(characterId, out old))
            {
                characters.Remove(characterId);
                old.Cleanup();
            }

            var character = new Character();
            character.Initialize(characterId, composite);
            // If initialization fails, the old character is already gone and nothing replaces it.
            if (!character.IsInitialized)
                return null;

            characters.Add(characterId, character);
            character.UpdateCellPosition();
            // While hidden, a new character starts transparent and inactive to match the others.
            if (!isVisible)
                ApplyAlpha(character, 0f);
            return character;
        }

        public Character FindCharacter(string characterId)
        {
            if (characterId.IsNullOrEmpty())
                return null;
            return characters.GetOrDefault(characterId);
        }

        public Character FindCharacterByCellPosition(PointI cell)
        {
            // If several characters share the cell, the first match in dictionary order is
            // returned.
            return characters.Values.FirstOrDefault(x => x.CellPosition == cell);
        }

        public Character FindCharacterByCellMoveDestination(PointI cell)
        {
            return characters.Values.FirstOrDefault(x => x.CellMoveDestination == cell);
        }

        /// <summary>
        /// 월드 좌표를 터치 영역에 품은 캐릭터 중 가장 앞에 그려진 캐릭터
        /// </summary>
        public Character FindCharacterByContainedPoint(Vector3 worldPoint)
        {
            Character found = null;
            foreach (var character in characters.Values)
            {
                // Inactive characters are skipped, including ones hidden by zero alpha.
                if (!character.GetGameObject().activeSelf || !character.CheckRectContainsPoint(worldPoint))
                    continue;
                // Only a strictly larger sorting order wins, so on a tie the first one enumerated
                // stays.
                if (found == null || found.GetSortingOrder() < character.GetSortingOrder())
                    found = character;
            }
            return found;
        }

        public List<Character> GetCharacters()
        {
            // This returns a new list, so callers may change it without touching the dictionary.
            return characters.Values.ToList();
        }

        /// <summary>
        /// 현재 지역에서 캐릭터의 잠금을 풉니다.
        /// </summary>
        public void UnlockCharacter(string characterId)
        {
            var regionId = townModule != null ? townModule.GetCurrentRegionId() : null;
            // Nothing happens without a current region, or if the character is already unlocked
            // there.
            if (regionId.IsNullOrEmpty() || characterId.IsNullOrEmpty() || StoryStorage.CheckCharacterUnlocked(regionId, characterId))
                return;

            if (!StoryStorage.CharacterUnlockInfos.ContainsKey(regionId))
                StoryStorage.CharacterUnlockInfos.Add(regionId, new List<string>());
            StoryStorage.CharacterUnlockInfos[regionId].Add(characterId);
            // StoryStorage is saved at once after each new unlock.
            StorageModule.Save<StoryStorage>();
        }

        /// <summary>
        /// 캐릭터들을 모두 없앱니다. isMapChanged가 true이면 숨김 상태도 초기화합니다.
        /// </summary>
        public void ClearViewModule(bool isMapChanged)
        {
            foreach (var character in characters.Values)
                character.Cleanup();
            characters.Clear();

            // Only a map change clears the pending fade and shows characters again; otherwise the
            // hidden state carries over to characters created later.
            if (isMapChanged)
            {
                Smart.Cleanup(ref visibleChore);
                isVisible = true;
            }
        }

        /// <summary>
        /// 저장된 배치(컷신 이후 위치) 또는 배치 테이블대로 캐릭터를 놓습니다.
        /// </summary>
        public void ApplyCharacterArrangement(string regionId, string map)
        {
            var key = TownModule.GetRegionMapKey(regionId, map);
            // The region's first map is its main map; table rows with an empty Map apply only to
            // that map.
            var mainMap = GameDB.RegionTable.IdMap.ContainsKey(regionId) ? GameDB.RegionTable[regionId].Maps[0] : null;

            foreach (var character in characters.Values)
            {
                Character.ArrangementInfo info;
                // A saved arrangement for this region-map key takes precedence over the table.
                if (key == null || !BasicStorage.CharacterArrangementInfo.TryGetValue(key, character.CharacterId, out info))
                {
                    var row = GameDB.CharacterArrangementTable.Rows.Find(x => x.RegionId == regionId && x.Character == character.CharacterId
                        && (x.Map == map || (x.Map.IsNullOrEmpty() && map == mainMap)));
                    // Characters with neither a saved entry nor a table row keep their current
                    // position.
                    if (row == null)
                        continue;

                    info = new Character.ArrangementInfo
                    {
                        UseCellCenter = row.UseCellCenter,
                        Position = new PointF(row.PositionX, row.PositionY),
                        Direction = EnumEx.Parse<Character.MoveDirection>(row.Direction, true),
                    };
                }

                // With UseCellCenter the position is converted to a cell point; otherwise the
                // exact float position is used.
                if (info.UseCellCenter)
                    character.SetPosition(new PointI(info.Position));
                else
                    character.SetPosition(info.Position);
                character.SetDirection(info.Direction);
            }
        }

        /// <summary>
        /// 캐릭터의 현재 위치와 방향을 현재 지역, 맵의 배치로 저장합니다.
        /// </summary>
        public static void SaveCharacterArrangementInfo(string characterId)
        {
            var viewModule = GameSystem.FindModule<CharacterViewModule>();
            var character = viewModule != null ? viewModule.FindCharacter(characterId) : null;
            // Nothing is saved if the module, the character or the town module is missing, or if
            // the key is empty.
            if (character == null || viewModule.townModule == null)
                return;

            var key = TownModule.GetRegionMapKey(viewModule.townModule.GetCurrentRegionId(), viewModule.townModule.GetCurrentMap());
            if (key.IsNullOrEmpty())
                return;

            // Entries saved here always use the exact position, never the cell center.
            BasicStorage.UpdateCharacterArrangementInfo(key, characterId, new Character.ArrangementInfo
            {
                UseCellCenter = false,
                Position = character.Position,
                Direction = character.Direction,
            });
        }

        /// <summary>
        /// 예전 지역 ID로 저장된 캐릭터 잠금 정보를 지금의 지역 ID로 옮깁니다.
        /// </summary>
        public static void CorrectCharacterUnlockInfos()
        {
            // Keys are copied first because the loop changes the dictionary; StoryStorage is not
            // saved here.
            foreach (var legacyId in StoryStorage.CharacterUnlockInfos.Keys.ToList())
            {
                var regionId = StoryStorage.GetCorrectedRegionId(legacyId);
                // IDs that need no correction are left as they are.
                if (regionId == legacyId)
                    continue;

                var characterIds = StoryStorage.CharacterUnlockInfos[legacyId];
                StoryStorage.CharacterUnlockInfos.Remove(legacyId);
                if (!StoryStorage.CharacterUnlockInfos.ContainsKey(regionId))
                    StoryStorage.CharacterUnlockInfos.Add(regionId, new List<string>());
                // Merging skips duplicates, so a character unlocked under both IDs appears once.
                foreach (var characterId in characterIds)
                {
                    if (!StoryStorage.CharacterUnlockInfos[regionId].Contains(characterId))
                        StoryStorage.CharacterUnlockInfos[regionId].Add(characterId);
                }
            }
        }

        /// <summary>
        /// 예전 지역 ID로 저장된 캐릭터 배치 정보를 지금의 지역 ID로 옮깁니다.
        /// </summary>
        public static void CorrectCharacterArrangementHistory()
        {
            foreach (var legacyKey in BasicStorage.CharacterArrangementInfo.Raw.Keys.ToList())
            {
                // The whole region-map key is passed through the region ID correction.
                var key = StoryStorage.GetCorrectedRegionId(legacyKey);
                if (key == legacyKey)
                    continue;

                foreach (var pair in BasicStorage.CharacterArrangementInfo.Raw[legacyKey].ToList())
                {
                    // Entries already present under the corrected key win over the legacy ones.
                    if (!BasicStorage.CharacterArrangementInfo.Contains(key, pair.Key))
                        BasicStorage.CharacterArrangementInfo.Add(key, pair.Key, pair.Value);
                }
                BasicStorage.CharacterArrangementInfo.Raw.Remove(legacyKey);
            }
        }
        #endregion

        #region Internal Methods
        private IEnumerator FadeCharacters(bool visible, float delay, float duration)
        {
            // The delay is counted in game seconds, while the fade itself advances by
            // Time.deltaTime.
            if (0f < delay)
                yield return WaitFor.GameSeconds(delay);

            // Alpha changes linearly with elapsed time; for example, 0.15 of 0.3 seconds gives
            // 0.5. The final line then sets the exact end value.
            for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
            {
                var ratio = elapsed / duration;
                ApplyAlpha(visible ? ratio : 1f - ratio);
                yield return WaitFor.Update();
            }
            ApplyAlpha(visible ? 1f : 0f);
        }

        private void ApplyAlpha(float alpha)
        {
            foreach (var character in characters.Values)
                ApplyAlpha(character, alpha);
        }

        /// <summary>
        /// 캐릭터의 투명도를 바꿉니다. 완전히 투명하면 숨깁니다.
        /// </summary>
        private static void ApplyAlpha(Character character, float alpha)
        {
            var spineCharacter = character.GetSpineCharacter();
            if (spineCharacter != null)
                spineCharacter.Skeleton.A = alpha;
            // Alpha 0 deactivates the object, and any positive alpha activates it again.
            character.GetGameObject().SetActive(0f < alpha);
        }
        #endregion
    }
}
