/*
 * Bit flags for dialog behaviour, combined with |; AutoCloseChildDialog is AutoClose |
 * ChildDialog, which is 1 | 4 = 5.
 */
using System;
using UnityEngine;

namespace MT {
    [Flags]
    public enum DialogOptions {
        None = 0,
        AutoClose = 1 << 0,
        CancelWhenTouchOutside = 1 << 1,
        ChildDialog = 1 << 2,
        NoBackground = 1 << 3,
        ConfirmWhenEscpae = 1 << 4,

        AutoCloseChildDialog = AutoClose | ChildDialog,
    }
}
