using System;

namespace IxneVia.BL.Interfaces.Web
{
    /// <summary>
    /// Raised by a browser view about a page load.
    /// </summary>
    public class NewLoadingEventArgs : EventArgs
    {
    }
}
