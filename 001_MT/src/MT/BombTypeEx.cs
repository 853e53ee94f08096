/*
 * Compares bomb types by enum value, treating the member right after Candy as equal to Candy.
 */
namespace MT
{
    public static class BombTypeEx
    {
        public static int Compare(this BombType x, BombType y)
        {
            // 하양 제거
            int cx = (int)x, cy = (int)y;
            if (cx > (int)BombType.Candy)
                cx--;
            if (cy > (int)BombType.Candy)
                cy--;
            if (cy == cx)
                return 0;
            // Returns 1 when y ranks above x and -1 when below.
            return cy > cx ? 1 : -1;
        }
    }
}
