/*
 * Character part slots with fixed numbers 0 to 11; None is -1, so default(PartKind) is Head.
 */
namespace MT {
    public enum PartKind {
        None = -1,

        Head = 0,
        Body = 1,
        Hair = 2,
        Accessory = 3,

        Eyebrow = 4,
        Eye = 5,
        Eyelashes = 6,
        Pupil = 7,
        Nose = 8,
        Mouth = 9,

        Jacket = 10,
        Pants = 11,
    }
}
