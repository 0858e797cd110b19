/*
 * Calls the dock makes on the store. The ...Callback methods answer a store request, keyed by the
 * callbackId the store passed to the matching IDockStoreAPI call, for example
 * getDockVisibilityStatus. The rest carry commands or events from the dock, such as showing,
 * hiding or minimizing the store window, entering and leaving a game, connectivity and foreground
 * changes, store updates and shutdown.
 */
using IxneVia.BL.Interfaces.SharedClasses;

namespace IxneVia.BL.Interfaces.Service
{
    /// <summary>
    /// The store's side of the dock's calls (window, dock state, ping).
    /// </summary>
    public interface IStoreCallbackAPI
    {
        void showStore(bool inGame, string origin, string section, string category);
        void hideStore();
        void minimizeStore();
        void onInternetConnectionChanged(bool newState);
        void onDockForegroundChanged(bool isInForeground);
        void onStoreEnterGame(RunningGameData runningGameData);
        void onStoreLeaveGame();
        void getDockVisibilityStatusCallback(long callbackId, bool isVisible);
        void getWasDockEverIntroducedCallback(long callbackId, bool wasDockEverIntroduced);
        void showDockWithIntroCallback(long callbackId);
        void getReadyPromotionCallback(long callbackId, PromoMessageData result);
        void getResourceCallback(long callbackId, byte[] buffer, string mimeType);
        void onIxneviaShutdown();
        void onDockVisibilityChanged(bool dockVisibility);
        void onStoreUpdated(string newVersion);
        void pong();
    }
}
