/*
 * Booster kinds; LineBomb is zero, so it is the default value.
 */
namespace MT {
    public enum BoosterType {
        LineBomb,
        RoundBomb,
        CubeBomb,
        Eraser,
        Scissors,
    }
}
