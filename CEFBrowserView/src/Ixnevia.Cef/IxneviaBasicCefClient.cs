/*
 * Joins the Xilium.CefGlue browser callbacks to one ControlBrowserViewBase. CEF asks the client
 * for its handlers, and each handler forwards its work to the view. The render handler is built in
 * the constructor, while the load and life-span handlers are created on their first request and
 * then reused. Process messages skip the handlers and go straight to the view, and the view's
 * answer is passed back to CEF.
 */
using System;
using Xilium.CefGlue;

namespace Ixnevia.Cef
{
    /// <summary>
    /// Paints into the view and tells it about loads and its browser; subclasses replace the
    /// handlers they need. Messages from the renderer go to the view's script APIs.
    /// </summary>
    public class IxneviaBasicCefClient : CefClient, IBrowserViewProvider
    {
        /// <summary>
        /// The view that every handler reports to; it is fixed for the life of the client.
        /// </summary>
        private readonly ControlBrowserViewBase m_BrowserView;
        /// <summary>
        /// Created once in the constructor, so every render request gets the same handler bound to
        /// the same view.
        /// </summary>
        private readonly IxneviaCefRenderHandler m_RenderHandler;
        /// <summary>
        /// Null until CEF first asks for a load handler. It is not readonly so that creation can be
        /// deferred.
        /// </summary>
        private IxneviaCefLoadHandlerBase m_LoadHandler;
        private IxneviaBasicCefLifeSpanHandler m_LifeSpanHandler;

        public IxneviaBasicCefClient(ControlBrowserViewBase i_BrowserView)
        {
            m_BrowserView = i_BrowserView;
            // The render handler talks to the view directly and does not go through this client.
            m_RenderHandler = new IxneviaCefRenderHandler(i_BrowserView);
        }

        public ControlBrowserViewBase BrowserView
        {
            get { return m_BrowserView; }
        }

        protected override CefRenderHandler GetRenderHandler()
        {
            return m_RenderHandler;
        }

        protected override CefLoadHandler GetLoadHandler()
        {
            // The handler is created on the first call only, so later calls return the same
            // instance. It is given the view's Dispatcher.
            if (m_LoadHandler == null)
            {
                m_LoadHandler = new IxneviaCefLoadHandlerBase(this, m_BrowserView.Dispatcher);
            }

            return m_LoadHandler;
        }

        protected override CefLifeSpanHandler GetLifeSpanHandler()
        {
            if (m_LifeSpanHandler == null)
            {
                // Receives this client rather than the view, so it can reach the view through the
                // BrowserView property.
                m_LifeSpanHandler = new IxneviaBasicCefLifeSpanHandler(this);
            }

            return m_LifeSpanHandler;
        }

        protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            // The bool from the view becomes CEF's "handled" flag for the message.
            return m_BrowserView.HandleProcessMessage(message);
        }
    }

    /// <summary>
    /// Off-screen output: the view gives the size and screen position and draws the frames.
    /// </summary>
    internal sealed class IxneviaCefRenderHandler : CefRenderHandler
    {
        private readonly ControlBrowserViewBase m_BrowserView;

        public IxneviaCefRenderHandler(ControlBrowserViewBase i_BrowserView)
        {
            m_BrowserView = i_BrowserView;
        }

        protected override bool GetViewRect(CefBrowser browser, ref CefRectangle rect)
        {
            // The view fills in the size and decides whether the rectangle is valid. Its return
            // value goes back to CEF unchanged.
            return m_BrowserView.GetViewRect(ref rect);
        }

        protected override bool GetScreenPoint(CefBrowser browser, int viewX, int viewY, ref int screenX, ref int screenY)
        {
            m_BrowserView.GetScreenPoint(viewX, viewY, ref screenX, ref screenY);
            // Always reports success, so CEF uses whatever coordinates the view wrote, even if it
            // left them unchanged.
            return true;
        }

        protected override void OnPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height)
        {
            // Only View frames go to the main paint path. Every other element type is treated as a
            // popup.
            if (type == CefPaintElementType.View)
            {
                m_BrowserView.HandleViewPaint(browser, type, dirtyRects, buffer, width, height);
            }
            else
            {
                m_BrowserView.HandlePopupPaint(browser, type, dirtyRects, buffer, width, height);
            }
        }

        protected override void OnPopupShow(CefBrowser browser, bool show)
        {
            // Showing and hiding the popup only toggles its visibility in the view, and its size
            // arrives separately through OnPopupSize.
            m_BrowserView.SetPopupVisibility(show);
        }

        protected override void OnPopupSize(CefBrowser browser, CefRectangle rect)
        {
            m_BrowserView.SetPopupSize(rect);
        }
    }
}
