/*
 * Seven difficulty tiers backed by int, from Tier0 = 0 to Tier6 = 6.
 */
namespace MT {
    public enum Difficulty : int {
        Tier0,
        Tier1,
        Tier2,
        Tier3,
        Tier4,
        Tier5,
        Tier6,
    }
}
