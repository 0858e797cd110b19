/*
 * Dock app operations, mostly keyed by app uid. Each one takes a long callbackId instead of
 * returning a result.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IDockAppsAPI
    {
        void getAppStatus(string uid, long callbackId);
        void installApp(string uid, AppType appType, long callbackId);
        void uninstallApp(string uid, long callbackId);
        /// <summary>
        /// Unlike the other methods, the callbackId comes first here and the type filter comes
        /// last.
        /// </summary>
        void getLocalApps(long callbackId, AppType i_AppType);
        void redeemAppCode(string code, long callbackId);
        void launchApp(string uid, long callbackId);
        void addAppToDock(string uid, long callbackId);
        void removeAppFromDock(string uid, long callbackId);
    }
}
