/*
 * In-stage tools; Unknown is -1, so default(ItemType) is Eraser (0).
 */
namespace MT {
    public enum ItemType {
        Unknown = -1,
        Eraser = 0,
        Scissors = 1,
        Hammer = 2,
    }
}
