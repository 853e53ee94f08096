/*
 * Direction for a UI character: Left is 0 and Right is 1.
 */
namespace MT {
    public enum UICharacterDirection {
        Left,
        Right,
    }
}
