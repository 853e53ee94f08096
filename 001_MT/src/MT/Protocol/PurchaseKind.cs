/*
 * Purchasable kinds numbered 0 to 12; MoreTurnLv1 to MoreTurnLv5 are 7 to 11, so level n is 6 + n.
 */
namespace MT.Protocol {
    public enum PurchaseKind {
        HeartFull,
        BoosterRocketAndButterfly,
        BoosterBomb,
        BoosterCube,
        Eraser,
        Scissor,
        Hammer,
        MoreTurnLv1,
        MoreTurnLv2,
        MoreTurnLv3,
        MoreTurnLv4,
        MoreTurnLv5,
        BatteryFull
    }
}
