/*
 * Builds spine characters as UI graphics and releases them. Create sets up a Graphic skeleton
 * under a parent on the "UI" layer, and it loads spine data and worn parts only when the id is in
 * the character table. ProcessCharacterReplace finds placeholder objects in a hierarchy and builds
 * a character at each one's scale, position and sibling index. It then applies clipping and the
 * parsed animation, hides the placeholder and stores the character by id. CharacterReplace builds
 * a single character from a UICharacterInfo.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Model;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// UI(캔버스) 위에 스파인 캐릭터를 만들고 정리합니다.
    /// </summary>
    public class UICharacterManager : Module
    {
        private const string UI_LAYER = "UI";

        /// <summary>
        /// UI 캐릭터를 만듭니다. characterId가 null이면 스파인 정보 없이 만들며, applyWardrobe이면 착용 중인 의상을 입힙니다.
        /// </summary>
        public static CompositeSpineCharacter Create(string characterId, Vector3 scale, Vector3 position, bool flipX, int sortingOrder, Transform parent, bool applyWardrobe)
        {
            var character = new CompositeSpineCharacter();
            // The skeleton starts with no spine row, and ApplyRow below fills it in when the id is
            // known.
            character.Setup(null, SpineSkeletonType.Graphic);
            character.Tr.SetParent(parent, false);
            character.Tr.localScale = scale;
            character.Tr.localPosition = position;
            character.Layer = UI_LAYER;

            // An empty or unknown id still returns a positioned character object, with no spine
            // row applied to it.
            if (!characterId.IsNullOrEmpty() && GameDB.CharacterTable.IdMap.ContainsKey(characterId))
            {
                character.ApplyRow(SpineDB.GetRow(GameDB.CharacterTable[characterId].Spine));
                var wardrobeModule = GameSystem.FindModule<WardrobeModule>();
                // Worn parts are added only when the caller asks for them and the wardrobe module
                // is registered.
                if (applyWardrobe && wardrobeModule != null)
                    wardrobeModule.UpdateCharacterParts(characterId, character);
            }

            character.FlipX = flipX;
            character.SortingOrder = sortingOrder;
            return character;
        }

        public static void Cleanup(CompositeSpineCharacter character)
        {
            if (character != null)
                character.Cleanup();
        }

        /// <summary>
        /// 자리표시(RectTransform)에 UICharacterInfo의 캐릭터를 의상을 입혀 놓습니다.
        /// </summary>
        public static CompositeSpineCharacter CharacterReplace(RectTransform tr, UICharacterInfo info, Canvas canvas, int sortingOrder)
        {
            // A Left direction maps to flipX true, and the info's costumes are applied on top of
            // the wardrobe parts.
            var character = Create(info.CharacterId, Vector3.one, Vector3.zero, info.Direction == UICharacterDirection.Left, sortingOrder, tr, true);
            foreach (var costume in info.Costumes)
                character.SetCostume(costume);
            character.Apply();
            return character;
        }

        /// <summary>
        /// parent 아래의 "character|캐릭터ID" 자리표시들을 UI 캐릭터로 바꿉니다. replaceIds로 캐릭터를 바꿔 놓을 수 있습니다.
        /// 만든 캐릭터는 놓은 캐릭터 ID로 characters에 담깁니다.
        /// </summary>
        public static void ProcessCharacterReplace(Transform root, RectTransform parent, Canvas canvas, int sortingOrder, Dictionary<string, CompositeSpineCharacter> characters, Dictionary<string, string> replaceIds = null)
        {
            var placeholders = new List<Transform>();
            // The parent is searched when it is given, and root is used only when parent is null.
            CollectPlaceholders(parent != null ? parent : root, placeholders);

            foreach (var placeholder in placeholders)
            {
                var data = ReplaceCharacterParser.TryParse(placeholder);
                // replaceIds maps a placeholder's id to the id that is actually built, and that
                // built id is the dictionary key.
                var characterId = replaceIds != null && replaceIds.ContainsKey(data.CharacterId) ? replaceIds[data.CharacterId] : data.CharacterId;

                // Using the placeholder's parent, scale and position puts the character exactly
                // where the placeholder was.
                var character = Create(characterId, placeholder.localScale, placeholder.localPosition, data.FlipX, sortingOrder, placeholder.parent, true);
                // Copying the sibling index keeps the placeholder's draw order among its siblings.
                character.Tr.SetSiblingIndex(placeholder.GetSiblingIndex());
                if (!data.ClippingType.IsNullOrEmpty())
                    character.SetClippingAttachment(true, data.ClippingType);

                var clipName = data.AnimType != CharacterAnimation.AnimType.None ? CharacterAnimation.GetClipName(data.AnimType) : null;
                if (!clipName.IsNullOrEmpty() && character.GetSpineCharacter() != null)
                {
                    // A pause frame of 0 or above freezes the clip on that frame, and a negative
                    // one loops the clip.
                    if (0 <= data.AnimPauseFrame)
                        character.GetSpineCharacter().PauseAt(clipName, data.AnimPauseFrame);
                    else
                        character.Play(clipName, true);
                }

                // The placeholder is deactivated rather than destroyed.
                placeholder.gameObject.SetActive(false);

                // An earlier character under the same id is released and replaced, so two
                // placeholders that resolve to one id leave only the last one built.
                if (characters.ContainsKey(characterId))
                    Cleanup(characters[characterId]);
                characters[characterId] = character;
            }
        }

        private static void CollectPlaceholders(Transform tr, List<Transform> placeholders)
        {
            foreach (Transform child in tr)
            {
                // The search does not descend into a placeholder, so placeholders nested inside
                // another placeholder are not collected.
                if (ReplaceCharacterParser.TryParse(child) != null)
                    placeholders.Add(child);
                else
                    CollectPlaceholders(child, placeholders);
            }
        }
    }
}
