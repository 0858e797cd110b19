/*
 * Friends answers and events from the dock to the store. The three ...Callback methods answer
 * getPendingFriendshipRequestsCount and getInterestingFriendsCount by callbackId, the pending
 * count with separate success and error forms; the on... methods push new requests, status
 * changes, friend activity and count changes.
 */
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.Service
{
    public interface IStoreFriendsCallbackAPI
    {
        void getPendingFriendshipRequestsCountSuccessCallback(long callbackId, int count);
        void getPendingFriendshipRequestsCountErrorCallback(long callbackId, string errorMsg);
        void getInterestingFriendsCountCallback(long callbackId, int count);
        void onNewFriendshipRequest(string userDisplayName, string userId);
        void onFriendStatusChanged(string userDisplayName, string userId, eOnlineStatus onlineStatus);
        void onFriendStartedSomethingInteresting(string action, string gameName, string userDisplayName, string userId);
        void onInterestingFriendsCountChanged(string action, int count);
        void onPendingFriendshipRequestsCountChanged(int count);
    }
}
