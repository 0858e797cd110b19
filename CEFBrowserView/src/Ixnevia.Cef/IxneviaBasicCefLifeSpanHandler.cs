/*
 * Connects CEF's browser-creation callback to the view held by the client that was given at
 * construction.
 */
using Xilium.CefGlue;

namespace Ixnevia.Cef
{
    /// <summary>
    /// Hands each new browser to the client's view.
    /// </summary>
    public class IxneviaBasicCefLifeSpanHandler : CefLifeSpanHandler
    {
        private readonly IBrowserViewProvider m_Client;

        public IxneviaBasicCefLifeSpanHandler(IBrowserViewProvider i_Client)
        {
            m_Client = i_Client;
        }

        protected override void OnAfterCreated(CefBrowser browser)
        {
            // BrowserView is read at each callback rather than stored, so whichever view the
            // client holds then receives the browser.
            m_Client.BrowserView.HandleAfterCreated(browser);
        }
    }
}
