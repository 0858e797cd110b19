// Stand-in for CefGlue's browser host (the browser process's side of a browser): it creates a
// browser for a client, hands it to the client's life span handler and loads its URL; it paints
// blank frames of the size the render handler gives (there is no page engine) and keeps zoom.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Xilium.CefGlue
{
    public sealed partial class CefBrowserHost
    {
        private readonly CefBrowser m_Browser;
        internal readonly CefClient m_Client;
        internal bool m_Closed;
        private double m_ZoomLevel;

        private CefBrowserHost(CefBrowser browser, CefClient client)
        {
            m_Browser = browser;
            m_Client = client;
        }

        /// <summary>
        /// This stub builds the browser, calls OnAfterCreated and loads url before returning, and
        /// it ignores windowInfo, settings and requestContext. CEF instead creates the browser
        /// asynchronously on its UI thread and calls OnAfterCreated later.
        /// </summary>
        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url, CefRequestContext requestContext)
        {
            CefBrowser browser = new CefBrowser(CefRenderHost.NextBrowserId(), null);
            browser.m_Host = new CefBrowserHost(browser, client);
            browser.m_Frames.Add(new CefFrame(browser, CefRenderHost.NextFrameId(), null, string.Empty, null));

            CefLifeSpanHandler lifeSpanHandler = client.GetLifeSpanHandler();
            if (lifeSpanHandler != null)
            {
                lifeSpanHandler.OnAfterCreated(browser);
            }

            browser.GetMainFrame().LoadUrl(url);
        }

        /// <summary>
        /// The developer tools are one more browser, for the given client.
        /// </summary>
        public void ShowDevTools(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings browserSettings, CefPoint inspectElementAt)
        {
            // windowInfo, browserSettings and inspectElementAt go unused in this stub, whereas CEF
            // inspects the element at a non-empty inspectElementAt.
            CreateBrowser(windowInfo, client, browserSettings, "chrome-devtools://devtools/inspector.html", null);
        }

        public void CloseBrowser(bool forceClose)
        {
            // Only marks the host closed, whatever forceClose is, and calls no life span handler.
            // In CEF, closing runs through DoClose and ends with OnBeforeClose.
            m_Closed = true;
        }

        public void Dispose()
        {
        }

        public void WasResized()
        {
            paint();
        }

        public double GetZoomLevel()
        {
            return m_ZoomLevel;
        }

        public void SetZoomLevel(double level)
        {
            m_ZoomLevel = level;
            paint();
        }

        /// <summary>
        /// This and the Send methods below do nothing in this stub, whereas CEF passes focus, mouse
        /// and key input to the browser.
        /// </summary>
        public void SendFocusEvent(bool setFocus)
        {
        }

        public void SendCaptureLostEvent()
        {
        }

        public void SendMouseMoveEvent(CefMouseEvent mouseEvent, bool mouseLeave)
        {
        }

        public void SendMouseClickEvent(CefMouseEvent mouseEvent, CefMouseButtonType button, bool mouseUp, int clickCount)
        {
        }

        public void SendMouseWheelEvent(CefMouseEvent mouseEvent, int deltaX, int deltaY)
        {
        }

        public void SendKeyEvent(CefKeyEvent keyEvent)
        {
        }

        /// <summary>
        /// A white frame of the view's size, all of it dirty.
        /// </summary>
        private void paint()
        {
            CefRenderHandler renderHandler = m_Client.GetRenderHandler();
            CefRectangle rect = new CefRectangle();
            if (m_Closed || renderHandler == null || !renderHandler.GetViewRect(m_Browser, ref rect) || rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }

            byte[] pixels = Enumerable.Repeat((byte)0xFF, rect.Width * rect.Height * 4).ToArray();
            IntPtr buffer = Marshal.AllocHGlobal(pixels.Length);
            try
            {
                Marshal.Copy(pixels, 0, buffer, pixels.Length);
                renderHandler.OnPaint(m_Browser, CefPaintElementType.View, new[] { rect }, buffer, rect.Width, rect.Height);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }

    /// <summary>
    /// Browser-side navigation: the main frame's history, reload and the loading state.
    /// </summary>
    public sealed partial class CefBrowser
    {
        internal CefBrowserHost m_Host;
        private readonly List<string> m_History = new List<string>();
        private int m_HistoryIndex = -1;

        public CefBrowserHost GetHost()
        {
            return m_Host;
        }

        public bool CanGoBack { get { return m_HistoryIndex > 0; } }
        public bool CanGoForward { get { return m_HistoryIndex < m_History.Count - 1; } }

        public void GoBack()
        {
            if (CanGoBack)
            {
                GetMainFrame().load(m_History[--m_HistoryIndex], false);
            }
        }

        public void GoForward()
        {
            if (CanGoForward)
            {
                GetMainFrame().load(m_History[++m_HistoryIndex], false);
            }
        }

        public void Reload()
        {
            if (m_HistoryIndex >= 0)
            {
                GetMainFrame().load(m_History[m_HistoryIndex], false);
            }
        }

        /// <summary>
        /// Loads run to their end inside LoadUrl, so only a load still marked as running is ended.
        /// </summary>
        public void StopLoad()
        {
            if (IsLoading)
            {
                setLoading(false);
            }
        }

        public void Dispose()
        {
        }

        internal void addHistory(string url)
        {
            m_History.RemoveRange(m_HistoryIndex + 1, m_History.Count - m_HistoryIndex - 1);
            m_History.Add(url);
            m_HistoryIndex++;
        }

        internal void setLoading(bool isLoading)
        {
            IsLoading = isLoading;
            CefLoadHandler loadHandler = m_Host.m_Client.GetLoadHandler();
            if (loadHandler != null)
            {
                loadHandler.OnLoadingStateChange(this, isLoading, CanGoBack, CanGoForward);
            }
        }
    }

    public sealed partial class CefFrame
    {
        /// <summary>
        /// The request handler may cancel the load; a URL of a registered scheme is served by its
        /// handler factory, any other gets no response (status 0: the stand-in has no network).
        /// </summary>
        public void LoadUrl(string url)
        {
            load(url, IsMain);
        }

        internal void load(string url, bool addToHistory)
        {
            CefClient client = Browser.m_Host.m_Client;
            CefRequest request = new CefRequest(url, IsMain ? CefResourceType.MainFrame : CefResourceType.SubFrame);
            CefRequestHandler requestHandler = client.GetRequestHandler();
            if (Browser.m_Host.m_Closed || (requestHandler != null && requestHandler.OnBeforeResourceLoad(Browser, this, request)))
            {
                return;
            }

            if (addToHistory)
            {
                Browser.addHistory(url);
            }

            Url = url;
            Browser.setLoading(true);
            int status = CefRuntime.ServeRequest(Browser, this, request);
            CefLoadHandler loadHandler = client.GetLoadHandler();
            if (loadHandler != null)
            {
                loadHandler.OnLoadEnd(Browser, this, status);
            }
            Browser.setLoading(false);
        }
    }

    public static partial class CefRenderHost
    {
        internal static int NextBrowserId()
        {
            return Interlocked.Increment(ref s_LastBrowserId);
        }

        internal static long NextFrameId()
        {
            return Interlocked.Increment(ref s_LastFrameId);
        }
    }

    public sealed class CefWindowInfo
    {
        private CefWindowInfo()
        {
        }

        public static CefWindowInfo Create()
        {
            return new CefWindowInfo();
        }

        public IntPtr ParentHandle { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public bool TransparentPaintingEnabled { get; set; }

        public void SetAsWindowless(IntPtr parentHandle, bool transparent)
        {
            ParentHandle = parentHandle;
            WindowlessRenderingEnabled = true;
            TransparentPaintingEnabled = transparent;
        }
    }

    public sealed class CefBrowserSettings
    {
        public int WindowlessFrameRate { get; set; }
    }

    public sealed class CefRequestContext
    {
    }

    public struct CefPoint
    {
        public int X { get; set; }
        public int Y { get; set; }
    }

    public struct CefRectangle
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public enum CefPaintElementType
    {
        View,
        Popup
    }

    [Flags]
    public enum CefEventFlags
    {
        ShiftDown = 1 << 1,
        ControlDown = 1 << 2,
        AltDown = 1 << 3,
        LeftMouseButton = 1 << 4,
        MiddleMouseButton = 1 << 5,
        RightMouseButton = 1 << 6
    }

    public enum CefMouseButtonType
    {
        Left,
        Middle,
        Right
    }

    public struct CefMouseEvent
    {
        public int X { get; set; }
        public int Y { get; set; }
        public CefEventFlags Modifiers { get; set; }
    }

    /// <summary>
    /// This stub has no KeyDown, so KeyUp and Char are 1 and 2 here, whereas in CEF, where KeyDown
    /// follows RawKeyDown, they are 2 and 3.
    /// </summary>
    public enum CefKeyEventType
    {
        RawKeyDown,
        KeyUp,
        Char
    }

    public sealed class CefKeyEvent
    {
        public CefKeyEventType EventType { get; set; }
        public CefEventFlags Modifiers { get; set; }
        public int WindowsKeyCode { get; set; }
        public int NativeKeyCode { get; set; }
        public bool IsSystemKey { get; set; }
    }
}
