/*
 * Shop entry kinds: Normal is 0, SpecialOffer is 1 and PiggyBank is 2.
 */
namespace MT {
    public enum ShopItemType {
        Normal,
        SpecialOffer,
        PiggyBank,
    }
}
