/*
 * Account link provider: None is 0, followed by Google, Facebook, Guest and Apple.
 */
namespace MT.Protocol {
    public enum AccountLink {
        None,
        Google,
        Facebook,
        Guest,
        Apple,
    }
}
