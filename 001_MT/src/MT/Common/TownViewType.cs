/*
 * Town view layers Floor, Prop, UnderProp and Character, valued 0 to 3.
 */
namespace MT.Common {
    public enum TownViewType {
        Floor,
        Prop,
        UnderProp,
        Character,
    }
}
