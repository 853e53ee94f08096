/*
 * Enumerates three ad reward kinds: Heart, BatteryPack and Coin.
 */
namespace MT {
    public enum AdRewardKind {
        Heart,
        BatteryPack,
        Coin,
    }
}
