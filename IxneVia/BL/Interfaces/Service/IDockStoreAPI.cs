/*
 * Gathers every call the store makes on the dock into one interface: the friends, chat, apps,
 * games, giveaways and skins groups plus dock visibility, intro, URL, promotion, crash, shutdown
 * and ping calls. getDockVisibilityStatus, getWasDockEverIntroduced, showDockWithIntro and
 * getReadyPromotion each have a matching ...Callback method on IStoreCallbackAPI that carries the
 * same callbackId.
 */
namespace IxneVia.BL.Interfaces.Service
{
    /// <summary>
    /// The dock's side of the store's calls; login calls are reached through IDockLoginAPI.
    /// </summary>
    public interface IDockStoreAPI : IDockFriendsAPI, IDockChatAPI, IDockAppsAPI, IDockGamesAPI, IDockGiveawaysAPI, IDockSkinsAPI
    {
        void Initialize();
        void showDock();
        void hideDock();
        void getDockVisibilityStatus(long callbackId);
        void getWasDockEverIntroduced(long callbackId);
        void showDockWithIntro(int locationX, int locationY, long callbackId);
        void handleUrl(string url);
        void WindowVisibilityChanged(bool isVisible, bool isMinimized);
        void getReadyPromotion(long callbackId);
        void HandleRenderProcessCrash();
        void NotifyPromotionReaction(bool reaction);
        void NotifyPromotionContentReady();
        void NotifyStoreIsReady();
        void ShutDownIxnevia(bool alsoCloseStore);
        void Ping();
    }
}
