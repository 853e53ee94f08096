using System.Collections.Generic;
using MT.Common;

namespace MT
{
    /// <summary>
    /// UI에 보여줄 캐릭터 하나와 입힐 의상, 바라볼 방향
    /// </summary>
    public class UICharacterInfo
    {
        public string CharacterId;
        public List<CostumeItem> Costumes = new List<CostumeItem>();
        public UICharacterDirection Direction = UICharacterDirection.Left;

        /// <summary>
        /// 다른 캐릭터가 같은 의상을 입은 복제본을 만듭니다.
        /// </summary>
        public UICharacterInfo MakeClone(string characterId)
        {
            var clone = new UICharacterInfo { CharacterId = characterId, Direction = Direction };
            foreach (var costume in Costumes)
                clone.Costumes.Add(new CostumeItem(costume.ItemType, characterId, costume.CostumeId));
            return clone;
        }
    }
}
