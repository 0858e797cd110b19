// Stand-in for CefGlue's client and the browser-side handlers the host calls: life span, load,
// request and off-screen render handlers (defaults as in CefGlue: nothing handled).
namespace Xilium.CefGlue
{
    public abstract partial class CefClient
    {
        protected internal virtual CefLifeSpanHandler GetLifeSpanHandler()
        {
            return null;
        }

        protected internal virtual CefLoadHandler GetLoadHandler()
        {
            return null;
        }

        protected internal virtual CefRenderHandler GetRenderHandler()
        {
            return null;
        }

        protected internal virtual CefRequestHandler GetRequestHandler()
        {
            return null;
        }

        protected internal virtual bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return false;
        }
    }

    public abstract partial class CefLifeSpanHandler
    {
        protected internal virtual void OnAfterCreated(CefBrowser browser)
        {
        }

        /// <summary>
        /// True cancels the popup.
        /// </summary>
        protected internal virtual bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref bool noJavascriptAccess)
        {
            return false;
        }
    }

    public abstract partial class CefLoadHandler
    {
        protected internal virtual void OnLoadingStateChange(CefBrowser browser, bool isLoading, bool canGoBack, bool canGoForward)
        {
        }

        protected internal virtual void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
        }
    }

    public abstract partial class CefRequestHandler
    {
        /// <summary>
        /// True cancels the load.
        /// </summary>
        protected internal virtual bool OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            return false;
        }

        protected internal virtual void OnRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status)
        {
        }
    }

    public abstract partial class CefRenderHandler
    {
        protected internal abstract bool GetViewRect(CefBrowser browser, ref CefRectangle rect);

        protected internal abstract bool GetScreenPoint(CefBrowser browser, int viewX, int viewY, ref int screenX, ref int screenY);

        protected internal abstract void OnPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, System.IntPtr buffer, int width, int height);

        protected internal abstract void OnPopupShow(CefBrowser browser, bool show);

        protected internal abstract void OnPopupSize(CefBrowser browser, CefRectangle rect);
    }

    /// <summary>
    /// This stub's popup features carry no members, while CefGlue's CefPopupFeatures exposes the
    /// popup's requested window position and size.
    /// </summary>
    public sealed class CefPopupFeatures
    {
    }

    public enum CefTerminationStatus
    {
        AbnormalTermination,
        ProcessWasKilled,
        ProcessCrashed
    }
}
