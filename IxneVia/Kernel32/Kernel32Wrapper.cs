/*
 * Wraps user32 and kernel32 calls used to show, raise and message windows. Most are plain imports;
 * PostMessage adapts the lParam type, and ForceForegroundWindow combines the private imports so a
 * window can take the foreground even while another thread holds it.
 */
using System;
using System.Runtime.InteropServices;

namespace IxneVia.Kernel32
{
    /// <summary>
    /// Windows window calls (user32/kernel32); Windows only.
    /// </summary>
    public static class Kernel32Wrapper
    {
        /// <summary>
        /// True when the window is minimized.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, SW nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll", EntryPoint = "PostMessageW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativePostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr processId);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, [MarshalAs(UnmanagedType.Bool)] bool fAttach);

        /// <summary>
        /// The uint lParam is widened into an IntPtr; the message is queued and the call returns
        /// without waiting for it to be handled.
        /// </summary>
        public static bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, uint lParam)
        {
            return NativePostMessage(hWnd, msg, wParam, new IntPtr(lParam));
        }

        /// <summary>
        /// Windows lets only the foreground thread pass the foreground on, so this thread joins its
        /// input for the time of the call.
        /// </summary>
        public static void ForceForegroundWindow(IntPtr hWnd)
        {
            // Passing IntPtr.Zero skips the process id, since only the owning thread's id is
            // needed.
            uint foregroundThread = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            uint thisThread = GetCurrentThreadId();
            if (foregroundThread != thisThread)
            {
                // Sharing input state with the foreground thread lets BringWindowToTop and
                // ShowWindow act as if this thread held the foreground.
                AttachThreadInput(thisThread, foregroundThread, true);
                BringWindowToTop(hWnd);
                ShowWindow(hWnd, SW.Show);
                // Detached again so the two threads' input does not stay joined after the call.
                AttachThreadInput(thisThread, foregroundThread, false);
            }
            else
            {
                BringWindowToTop(hWnd);
                ShowWindow(hWnd, SW.Show);
            }
            // Called on both paths after any detach; its result is not checked.
            SetForegroundWindow(hWnd);
        }
    }
}
