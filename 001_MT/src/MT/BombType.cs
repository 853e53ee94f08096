/*
 * Bomb kinds; None, value zero, means no bomb is attached.
 */
namespace MT {
    public enum BombType {
        None,
        Homing,
        Horizontal,
        Vertical,
        Round,
        Candy,
        Cube,
        Rocket_H,
        Rocket_V,
    }
}
