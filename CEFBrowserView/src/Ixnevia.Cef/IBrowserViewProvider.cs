namespace Ixnevia.Cef
{
    /// <summary>
    /// A CEF client that hands its handlers the view it serves.
    /// </summary>
    public interface IBrowserViewProvider
    {
        ControlBrowserViewBase BrowserView { get; }
    }
}
