/*
 * Costume item kinds; Unknown is 0, so an unset value reads as Unknown rather than Jacket.
 */
namespace MT.Common {
    public enum CostumeItemType {
        Unknown = 0,
        Jacket,    // 재킷
        Pants,     // 바지
        Cosmetic,  // 장식물(머리, 액세서리)
        BodyColor,
        HairColor,
        EyebrowColor,
        EyelashesColor,
        LipsColor,
        PupilColor
    }
}
