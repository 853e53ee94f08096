/*
 * Identifies a costume by part type, character ID and costume ID, converts it to and from a
 * slash-separated unique key, and compares all three fields. Jackets and pants get a share key
 * without the character ID, so the same costume matches across characters. Other types share by
 * unique key.
 */
using System;

namespace MT.Common
{
    /// <summary>
    /// 캐릭터의 의상 하나. 고유 키는 "부위/캐릭터ID/의상ID" (예: "Jacket/jamie/379")
    /// </summary>
    public struct CostumeItem : IEquatable<CostumeItem>
    {
        public CostumeItemType ItemType;
        public string CharacterId;
        public string CostumeId;

        public CostumeItem(CostumeItemType itemType, string characterId, string costumeId = null)
        {
            ItemType = itemType;
            CharacterId = characterId;
            CostumeId = costumeId;
        }

        /// <summary>
        /// 고유 키로부터 의상을 만든다. 형식이 맞지 않으면 ItemType 이 Unknown 이다.
        /// </summary>
        public static CostumeItem FromUniqueKey(string uniqueKey)
        {
            // Null, empty and malformed keys all return default, with every field zero or null.
            if (string.IsNullOrEmpty(uniqueKey))
                return default;

            string[] keys = uniqueKey.Split('/');
            // Exactly three parts are needed, so "Jacket/jamie/379" splits into type, character
            // and costume; an ID containing a slash fails.
            if (keys.Length != 3)
                return default;

            CostumeItemType itemType;
            // IsDefined also rejects numeric strings that parse to no named value, such as "99".
            if (!Enum.TryParse(keys[0], out itemType) || !Enum.IsDefined(typeof(CostumeItemType), itemType))
                return default;

            return new CostumeItem(itemType, keys[1], keys[2]);
        }

        public string GetUniqueKey()
        {
            // Null character or costume IDs produce empty segments in the key.
            return ItemType + "/" + CharacterId + "/" + CostumeId;
        }

        /// <summary>
        /// 캐릭터와 관계없이 같은 모습인 의상(재킷, 바지)끼리 공유하는 키
        /// </summary>
        public string GetShareKey()
        {
            if (ItemType == CostumeItemType.Jacket || ItemType == CostumeItemType.Pants)
                return ItemType + "/" + CostumeId;

            return GetUniqueKey();
        }

        /// <summary>
        /// 유효한 의상이면 의상 ID, 아니면 null
        /// </summary>
        public string GetValidCostumeId()
        {
            return ItemType == CostumeItemType.Unknown ? null : CostumeId;
        }

        public bool Equals(CostumeItem other)
        {
            return ItemType == other.ItemType && CharacterId == other.CharacterId && CostumeId == other.CostumeId;
        }

        public override bool Equals(object obj)
        {
            return obj is CostumeItem && Equals((CostumeItem)obj);
        }

        public override int GetHashCode()
        {
            // The hash combines the same three fields that Equals compares.
            return HashCode.Combine(ItemType, CharacterId, CostumeId);
        }

        public static bool operator ==(CostumeItem lhs, CostumeItem rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(CostumeItem lhs, CostumeItem rhs)
        {
            return !lhs.Equals(rhs);
        }
    }
}
