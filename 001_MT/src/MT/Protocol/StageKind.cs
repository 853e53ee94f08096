/*
 * Stage kinds with fixed numbers 0 to 5; apart from Etc, their names match StageGroup's text.
 */
namespace MT.Protocol {
    public enum StageKind {
        Main = 0,
        Repeat = 1,
        NonstopA = 2,
        NonstopB = 3,
        NonstopC = 4,
        Etc = 5,
    }
}
