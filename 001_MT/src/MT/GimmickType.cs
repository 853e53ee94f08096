/*
 * Gimmick kinds over int; None is 0, followed by Dye, Wire and Muffler.
 */
namespace MT {
    public enum GimmickType: int {
        None,
        Dye,
        Wire,
        Muffler,
    }
}
