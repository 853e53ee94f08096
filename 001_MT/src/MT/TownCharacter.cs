/*
 * Town layout entry for a character. CreateObject builds a CompositeSpineCharacter under the given
 * parent from Name and FlipX, and the ExtractData overloads read the name, transform and flip back
 * from the scene. When the character or its spine row is missing, CreateObject logs a warning and
 * still returns an unskinned character placed by ApplyTransform.
 */
using MT.Model;
using UnityEngine;

namespace MT
{
    public class TownCharacter : TownObject
    {
        public bool FlipX = false;
        /// <summary>
        /// TownEditorManager forces this scale on every character child on each edit-mode update.
        /// </summary>
        public static readonly Vector3 DEFAULT_LOCAL_SCALE = new Vector3(0.15f, 0.15f, 0.15f);

        public override object CreateObject(GameObject parent)
        {
            var spineCharacter = new CompositeSpineCharacter();
            spineCharacter.Setup(null, SpineSkeletonType.Animation);
            spineCharacter.FlipX = FlipX;
            if (GameDB.CharacterTable.Contains(Name))
            {
                var key = GameDB.CharacterTable[Name].Spine;
                if (SpineDB.Exist(key))
                {
                    var spineRow = SpineDB.GetRow(key);
                    SpineRowEx.ApplyRow(spineCharacter, spineRow);
                }
                else
                {
                    Debug.LogWarning($"SpineCharacterDB 존재하지 않는 캐릭터입니다. 캐릭터를 먼저 만들어야 합니다. name: {Name}");
                }
            }
            else
            {
                Debug.LogWarning($"Character DB에 존재하지 않는 캐릭터입니다. 캐릭터를 먼저 만들어야 합니다. name: {Name}");
            }

            spineCharacter.Tr.name = Name;
            spineCharacter.Tr.SetParent(parent.transform);
            ApplyTransform(spineCharacter.Tr.gameObject);
            return spineCharacter;
        }

        public override void ExtractData(GameObject gameObject)
        {
            Name = gameObject.name;
            ExtractTransform(gameObject);
        }

        public void ExtractData(CompositeSpineCharacter spineCharacter)
        {
            // Only the flip lives on the wrapper; the name and transform come from its GameObject.
            FlipX = spineCharacter.FlipX;
            ExtractData(spineCharacter.Tr.gameObject);
        }
    }
}
