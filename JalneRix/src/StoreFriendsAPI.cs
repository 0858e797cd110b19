/*
 * Exposes the store's friends functions to page script. Each method first passes itself and its
 * own arguments to CheckConnectionState, and it forwards the call to DockApi only when that check
 * passes. A method that answers later stores the script callback with AddCallback and gives
 * DockApi only the ID it gets back.
 */
using System;
using IxneVia.BL.Interfaces.Web;

namespace JalneRix
{
    /// <summary>
    /// Script-facing friends bridge; every call is gated on the client connection before it reaches
    /// the dock service.
    /// </summary>
    internal class StoreFriendsAPI : ODKv2APILocalHelper, IStoreFriendsAPI
    {
        public StoreFriendsAPI(IBrowserView i_BrowserView)
            : base(i_BrowserView)
        {
        }

        protected override string Name
        {
            get { return "friends"; }
        }

        #region IStoreFriendsAPI Members

        public void openBuddyList()
        {
            if (!CheckConnectionState(openBuddyList))
                return;

            DockApi.openBuddyList();
        }

        public void getPendingFriendshipRequestsCount(ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(getPendingFriendshipRequestsCount, callback))
                return;

            // The callback is stored only after the connection check passes, so a refused call
            // leaves no stored callback behind.
            var callbackID = AddCallback(callback);

            DockApi.getPendingFriendshipRequestsCount(callbackID);
        }

        public void getInterestingFriendsCount(string action, ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(getInterestingFriendsCount, action, callback))
                return;

            var callbackID = AddCallback(callback);

            // The action string reaches DockApi unchanged; only the callback is replaced by its
            // ID.
            DockApi.getInterestingFriendsCount(action, callbackID);
        }

        public event EventHandler onNewFriendshipRequest;
        public event EventHandler onFriendStartedSomethingInteresting;
        public event EventHandler onPendingFriendshipRequestsCountChanged;
        public event EventHandler onInterestingFriendsCountChanged;

        #endregion
    }
}
