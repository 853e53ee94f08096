/*
 * Overlay tile kinds; None is 0, followed by Pin, Ice, Cotton and Box.
 */
namespace MT {
    public enum OverlayTileType {
        None,
        Pin,
        Ice,
        Cotton,
        Box,
    }
}
