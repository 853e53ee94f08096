/*
 * Keeps the names of Win32 console and window calls but makes none of them. Enabled is false, and
 * each method returns a fixed failure value, false or IntPtr.Zero, without calling the operating
 * system.
 */
using UnityEngine;
using System;

namespace Melvezo
{
    public class Win32
    {
        public static readonly bool Enabled = false;

        #region Operation
        /// <summary>
        /// These match the Win32 nCmdShow codes, but ShowWindow here ignores its arguments.
        /// </summary>
        public const int SW_HIDE = 0;
        public const int SW_SHOW = 5;

        public static bool AllocConsole()
        {
            return false;
        }

        public static bool FreeConsole()
        {
            return false;
        }

        public static IntPtr GetConsoleWindow()
        {
            return IntPtr.Zero;
        }

        public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
        {
            return false;
        }

        public static bool SetConsoleScreenBufferSize(IntPtr hConsoleOutput, uint dwSize)
        {
            return false;
        }
        #endregion
    }
}
