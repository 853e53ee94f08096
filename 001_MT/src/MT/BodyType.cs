/*
 * Body kinds; None is zero, the default for an unset value.
 */
namespace MT {
    public enum BodyType {
        None,
        Male,
        Female,
        Cat01,
        Dog01,
    }
}
