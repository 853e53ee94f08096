/*
 * Item kinds with explicit numbers, so reordering members keeps each value; Eraser, Scissors and
 * Hammer are 6, 14 and 15 here but 0, 1 and 2 in ItemType.
 */
namespace MT.Common {
    public enum ServerItemType {
        Coin = 0,
        Heart = 1,
        InfiniteHeart = 2,
        BoosterRocketAndButterfly = 3,
        BoosterBomb = 4,
        BoosterCube = 5,
        Eraser = 6,
        NoMeaningYet = 7,
        EventTicket = 8,
        Star = 9,
        Costume = 10,
        CashCoin = 11,
        FreeCoin = 12,
        /// <summary>
        /// None is 13, not 0, so a default-initialized value is Coin.
        /// </summary>
        None = 13,
        Scissors = 14,
        Hammer = 15,
        InfiniteBoosterRocketAndButterfly = 16,
        InfiniteBoosterBomb = 17,
        InfiniteBoosterCube = 18
    }
}
