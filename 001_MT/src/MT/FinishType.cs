/*
 * How a stage ended: Success is 0, Fail is 1 and Giveup is 2.
 */
namespace MT {
    public enum FinishType {
        Success,
        Fail,
        Giveup,
    }
}
