/*
 * Win32 message ids: WM_GETMINMAXINFO and WM_NCLBUTTONDOWN.
 */
namespace IxneVia.Kernel32
{
    public enum WindowMessages
    {
        GetMinMaxInfo = 0x0024,
        NonClientLButton = 0x00A1
    }
}
