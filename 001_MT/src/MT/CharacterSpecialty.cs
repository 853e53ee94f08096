/*
 * Flag set of character specialties; values combine bitwise, and zero means None.
 */
using System;

namespace MT {
    [Flags]
    public enum CharacterSpecialty {
        None = 0,
        Customizable = 1 << 0,
        CostumeShareable = 1 << 1,
    }
}
