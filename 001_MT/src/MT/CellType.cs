/*
 * Cell kinds; None is zero and distinct from Empty, so default cells read as None.
 */
namespace MT {
    public enum CellType {
        None,
        Empty,
        Filled,
        FilledLock,
        Color,
        Group,
        Random,
        Random_L,
        Bomb,
        Cherry,
        Coffee,
        DyeBottle,
        Bulb,
        Iron,
        Battery,
    }
}
