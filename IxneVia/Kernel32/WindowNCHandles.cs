namespace IxneVia.Kernel32
{
    /// <summary>
    /// Non-client hit-test codes of a window's resize borders.
    /// </summary>
    public enum WindowNCHandles
    {
        HTLEFT = 10,
        HTRIGHT = 11,
        HTTOP = 12,
        HTTOPLEFT = 13,
        HTTOPRIGHT = 14,
        HTBOTTOM = 15,
        HTBOTTOMLEFT = 16,
        HTBOTTOMRIGHT = 17
    }
}
