/*
 * Friends calls to the dock; counts come back later under the given callbackId.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IDockFriendsAPI
    {
        void openBuddyList();
        void getPendingFriendshipRequestsCount(long callbackId);
        void getInterestingFriendsCount(string action, long callbackId);
    }
}
