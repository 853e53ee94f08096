/*
 * Spawnable tiles numbered 0 to 24: plain Color is 0, the six colours are 1 to 6, the groups are 7
 * to 12, the specials are 13 to 17, and levelled pieces follow; the colour order puts Blue before
 * Yellow, unlike TileColor.
 */
namespace MT {
    public enum SpawnTile {
        Color,
        ColorRed,
        ColorGreen,
        ColorBlue,
        ColorCyan,
        ColorYellow,
        ColorMagenta,

        Group1,
        Group2,
        Group3,
        Group4,
        Group5,
        Group6,

        Homing,
        Horizontal,
        Vertical,
        Round,
        Cube,

        Icecream,
        PuddingLv1,
        PuddingLv2,
        PuddingLv3,
        GemstoneLv1,
        GemstoneLv2,
        GemstoneLv3,
    }
}
