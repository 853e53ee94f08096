/*
 * Account status: Active is 0, Suspended is 1 and Deleted is 2.
 */
namespace MT.Protocol {
    public enum AccountState {
        Active,
        Suspended,
        Deleted
    }
}
