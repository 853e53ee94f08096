/*
 * Spawn categories: None is 0, followed by Basic, Icecream and Special.
 */
namespace MT {
    public enum SpawnType {
        None,
        Basic,
        Icecream,
        Special,
    }
}
