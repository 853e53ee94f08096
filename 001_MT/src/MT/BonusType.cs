/*
 * Bonus kinds, with None as the zero default before the listed bonuses.
 */
namespace MT {
    public enum BonusType {
        None,
        Turn3,
        Turn5,
        Rocket,
        Bomb,
        Butterfly,
        Cube,
    }
}
