/*
 * Three destroy kinds: Match, Bomb and Self.
 */
namespace MT {
    public enum DestroyType {
        Match,
        Bomb,
        Self,
    }
}
