using System;
using System.Windows.Threading;
using Xilium.CefGlue;

namespace Ixnevia.Cef
{
    /// <summary>
    /// Keeps the view's IsLoading current and raises its FinishLoading on the given dispatcher when
    /// the main frame has loaded.
    /// </summary>
    public class IxneviaCefLoadHandlerBase : CefLoadHandler
    {
        private readonly IBrowserViewProvider m_Client;
        private readonly Dispatcher m_Dispatcher;

        public IxneviaCefLoadHandlerBase(IBrowserViewProvider i_Client, Dispatcher i_Dispatcher)
        {
            m_Client = i_Client;
            m_Dispatcher = i_Dispatcher;
        }

        protected override void OnLoadingStateChange(CefBrowser browser, bool isLoading, bool canGoBack, bool canGoForward)
        {
            m_Client.BrowserView.NotifyLoadingStateChanged();
        }

        protected override void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
            if (frame.IsMain)
            {
                m_Dispatcher.BeginInvoke(new Action(m_Client.BrowserView.RaiseFinishLoading));
            }
        }
    }
}
