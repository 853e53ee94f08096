/*
 * Six tile colours, from Red at 0 to Magenta at 5.
 */
namespace MT {
    public enum TileColor {
        Red,
        Green,
        Yellow,
        Blue,
        Cyan,
        Magenta,
    }
}
