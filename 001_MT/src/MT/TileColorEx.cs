/*
 * Maps a TileColor to its gift-box SummonType by adding the color's numeric value to GiftBoxRed.
 */
namespace MT
{
    public static class TileColorEx
    {
        public static SummonType ToGiftBoxSummonType(this TileColor color)
        {
            return SummonType.GiftBoxRed + (int)color;
        }
    }
}
