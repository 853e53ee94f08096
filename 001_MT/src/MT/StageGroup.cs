/*
 * Stage group texts; each equals the name of a StageKind member, so calling ToString() on that
 * member yields the same text.
 */
namespace MT {
    public static class StageGroup {
        public const string MAIN = "Main";
        public const string REPEAT_PREFIX = "Repeat";
        public const string NONSTOP_A_PREFIX = "NonstopA";
        public const string NONSTOP_B_PREFIX = "NonstopB";
        public const string NONSTOP_C_PREFIX = "NonstopC";
    }
}
