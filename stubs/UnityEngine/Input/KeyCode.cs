// Stand-in for UnityEngine.KeyCode: the keys the code names (printable keys carry their ASCII codes).
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        Comma = 44,
        Period = 46,
        Slash = 47,
        F = 102,
        P = 112,
        T = 116,
        X = 120,
        Y = 121,
        Z = 122,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftControl = 306,
        Break = 318,
    }
}
