/*
 * Declares the friend calls for the store GUI. The two count queries answer through a
 * JSFunctionDescriptor callback, the second after an action string, and four events report friend
 * changes.
 */
using ODKv2API;
using IxneVia.BL.Interfaces.ODKv2;
using System;

namespace JalneRix
{
    public interface IStoreFriendsAPI
    {
        void openBuddyList();
        void getPendingFriendshipRequestsCount(JSFunctionDescriptor callback);
        void getInterestingFriendsCount(string action, JSFunctionDescriptor callback);

        event EventHandler onNewFriendshipRequest;
        event EventHandler onFriendStartedSomethingInteresting;
        event EventHandler onPendingFriendshipRequestsCountChanged;
        event EventHandler onInterestingFriendsCountChanged;
    }
}
