/*
 * Managed layouts of the Win32 MINMAXINFO and POINT structures, marshaled to and from the memory
 * WM_GETMINMAXINFO's lParam points to.
 */
using System.Runtime.InteropServices;

namespace IxneVia.Kernel32
{
    /// <summary>
    /// What WM_GETMINMAXINFO's lParam points to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MINMAXINFO
    {
        /// <summary>
        /// Sequential layout keeps this field order, which must match the native structure exactly.
        /// </summary>
        public POINT ptReserved;
        public POINT ptMaxSize;
        public POINT ptMaxPosition;
        public POINT ptMinTrackSize;
        public POINT ptMaxTrackSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }
}
