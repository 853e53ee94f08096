/*
 * Summonable kinds; Homing to Cube are 0 to 4, in the same order as SpawnTile's 13 to 17, and each
 * GiftBox value minus 12 gives its TileColor.
 */
namespace MT {
    public enum SummonType {
        Homing,
        Horizontal,
        Vertical,
        Round,
        Cube,
        Pin,
        Ice,
        Balloon,
        BombBalloon,
        Pudding,
        Coffee,
        Gemstone,
        GiftBoxRed,
        GiftBoxGreen,
        GiftBoxYellow,
        GiftBoxBlue,
        GiftBoxCyan,
        GiftBoxMagenta,
    }
}
