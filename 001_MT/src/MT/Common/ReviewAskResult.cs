/*
 * Answer to a review prompt, where Yes is 0 and No is 1.
 */
namespace MT.Common {
    public enum ReviewAskResult {
        Yes,
        No,
    }
}
