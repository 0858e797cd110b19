using System;
using CEFBrowserView;
using IxneVia.BL.Interfaces.Web;
using Xilium.CefGlue;

namespace Ixnevia.Cef
{
    /// <summary>
    /// A browser view whose client comes from CreateNewClient; the renderer's messages to its client
    /// are handed to the script APIs bound to the view.
    /// </summary>
    public abstract class ControlBrowserViewBase : BrowserView, IBrowserView, IODKv2APIHost
    {
        public event EventHandler<NewLoadingEventArgs> FinishLoading;

        public event Action<CefProcessMessage> ProcessMessageReceived;

        protected abstract CefClient CreateNewClient();

        public override void CreateClient()
        {
            SetCefClient(CreateNewClient());
        }

        /// <summary>
        /// The process-message entry for the view's client; false when no script API listens.
        /// </summary>
        public bool HandleProcessMessage(CefProcessMessage i_Message)
        {
            Action<CefProcessMessage> handlers = ProcessMessageReceived;
            if (handlers == null)
            {
                return false;
            }

            handlers(i_Message);
            return true;
        }

        internal void RaiseFinishLoading()
        {
            EventHandler<NewLoadingEventArgs> handlers = FinishLoading;
            if (handlers != null)
            {
                handlers(this, new NewLoadingEventArgs());
            }
        }

        object IODKv2APIHost.ParentWindow
        {
            get { return ParentWindow; }
        }

        /// <summary>
        /// Unbinds the script APIs and closes the browser if the view still holds it.
        /// </summary>
        public override void Close()
        {
            ProcessMessageReceived = null;

            if (Host != null)
            {
                Host.CloseBrowser(true);
            }

            base.Close();
        }
    }
}
