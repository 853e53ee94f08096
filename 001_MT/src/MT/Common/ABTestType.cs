/*
 * Three A/B test groups, with A, B and C valued 0, 1 and 2.
 */
namespace MT.Common {
    public enum ABTestType {
        A,
        B,
        C
    }
}
