/*
 * Exposes chat operations to a browser view: opening the chat window and querying the unread
 * message count, both gated by CheckConnectionState and forwarded to DockApi.
 */
using System;
using System.Threading;
using CEFBrowserView;
using IxneVia.BL.Communication;
using IxneVia.BL.Interfaces.Service;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace JalneRix
{
    internal class StoreChatAPI : ODKv2APILocalHelper, IStoreChatAPI
    {
        #region Ctor

        public StoreChatAPI(IBrowserView i_BrowserView)
            : base(i_BrowserView)
        {
        }

        #endregion

        #region Members

        protected override string Name
        {
            get { return "chat"; }
        }

        #endregion

        #region IStoreChatAPI Members

        public void openChatWindow()
        {
            if (!CheckConnectionState(openChatWindow))
                return;

            DockApi.openChatWindow();
            // The window is raised on a thread-pool thread, so openChatWindow returns right after
            // the dock call without waiting for it.
            ThreadPool.QueueUserWorkItem(bringBackgroundProcessWindowToFront);
        }

        /// <summary>
        /// Runs as a WaitCallback. The state argument is ignored, and QueueUserWorkItem without a
        /// state passes null anyway.
        /// </summary>
        private static void bringBackgroundProcessWindowToFront(object obj)
        {
            Utils.BringBackgroundProcessWindowToFront("Ixnevia", "Chat");
        }

        public void getUnreadMessagesCount(ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(getUnreadMessagesCount, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.getUnreadMessagesCount(callbackID);
        }

        public event EventHandler onUnreadMessagesCountChanged;
        public event EventHandler onNewMessageArrived;
        public event EventHandler onChatConnectionStateChanged;

        #endregion

    }
}
