/*
 * Stage objective kinds; None is 0, so an unset value reads as None, and the rest run from Color
 * (1) to Balloon (18).
 */
namespace MT.Common {
    public enum ObjectiveType {
        None,
        Color,
        Group,
        Cherry,
        Box,
        Dye,
        Icecream,
        Pudding,
        FlowerPot,
        Gemstone,
        Button,
        Coffee,
        BombBalloon,
        Bulb,
        Ice,
        Pin,
        Bomb,
        Muffler,
        Balloon,
    }
}
