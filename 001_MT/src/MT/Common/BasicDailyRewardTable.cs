/*
 * One of three daily reward tables, A to C, valued 0 to 2; the trailing comma adds no member.
 */
namespace MT.Common {
    public enum BasicDailyRewardTable {
        A,
        B,
        C,
    }
}
