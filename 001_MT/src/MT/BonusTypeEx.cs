/*
 * Marks the Turn5 and Cube bonus types as high value; every other bonus type returns false.
 */
namespace MT
{
    public static class BonusTypeEx
    {
        public static bool IsHighValueBonus(this BonusType bonusType)
        {
            return bonusType == BonusType.Turn5 || bonusType == BonusType.Cube;
        }
    }
}
