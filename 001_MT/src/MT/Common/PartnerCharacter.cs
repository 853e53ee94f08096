/*
 * Partner characters; None is -1, so Jamie is 0 and also the default value.
 */
namespace MT.Common {
    public enum PartnerCharacter {
        None = -1,
        Jamie,
        Jerome,
    }
}
