/*
 * Both values equal the integers of MenuType.Default and MenuType.NonstopEventDefault.
 */
namespace MT {
    public enum MenuDepth {
        Default = 232319,
        NonstopEvent = 13313,
    }
}
