/*
 * Display states a costume can have; the buy dialog shows its items as Unlocked.
 */
namespace MT {
    public enum CostumeState {
        Invalid,
        Hidden,
        Locked,
        Unlocked,
        Collected,
        Force,
    }
}
