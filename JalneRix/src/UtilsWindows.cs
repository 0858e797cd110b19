using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using IxneVia.Kernel32;

namespace JalneRix
{
  static partial class Utils
  {
    private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(IntPtr hWnd);

    /// <summary>
    /// The store holds the foreground, so it hands it to the named process's visible window whose
    /// title contains i_WindowTitle; the window is waited for up to 3 s, since the dock opens it
    /// after the pipe call.
    /// </summary>
    public static void BringBackgroundProcessWindowToFront(string i_ProcessName, string i_WindowTitle)
    {
      for (int attempt = 0; attempt < 10; ++attempt)
      {
        uint[] processIds = Process.GetProcessesByName(i_ProcessName).Select(p => (uint)p.Id).ToArray();
        IntPtr found = IntPtr.Zero;
        EnumWindows((hWnd, lParam) =>
        {
          uint processId;
          GetWindowThreadProcessId(hWnd, out processId);
          if (!processIds.Contains(processId) || !IsWindowVisible(hWnd))
            return true;

          StringBuilder title = new StringBuilder(256);
          GetWindowText(hWnd, title, title.Capacity);
          if (title.ToString().IndexOf(i_WindowTitle, StringComparison.OrdinalIgnoreCase) < 0)
            return true;

          found = hWnd;
          return false;
        }, IntPtr.Zero);

        if (found != IntPtr.Zero)
        {
          Kernel32Wrapper.ForceForegroundWindow(found);
          return;
        }
        Thread.Sleep(300);
      }
    }
  }
}
