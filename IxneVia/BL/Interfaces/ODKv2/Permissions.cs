/*
 * Bit flags combined with |. For example, Logging | Media is 9, and None (0) grants nothing.
 */
using System;

namespace IxneVia.BL.Interfaces.ODKv2
{
    [Flags]
    public enum Permissions
    {
        None = 0,
        Logging = 1,
        Streaming = 2,
        GameInfo = 4,
        Media = 8,
        Extensions = 16,
        Profile = 32,
        Hotkeys = 64,
        Clipboard = 128,
        DesktopStreaming = 256,
        SendKeys = 512,
        StreamPeripherals = 1024
    }
}
