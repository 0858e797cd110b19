/*
 * App answers and events from the dock to the store. Methods taking a callbackId answer one
 * earlier store request, mostly as success and failure or error pairs, and the local apps arrive
 * with the AppType they were asked for. The on... methods without an id report install progress,
 * launches, closes, installs and uninstalls that are not tied to any request.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.SharedClasses;

namespace IxneVia.BL.Interfaces.Service
{
    public interface IStoreAppsCallbackAPI
    {
        void getAppStatusCallback(long callbackId, eInstallState installState);
        void onActionSuccessfulCallback(long callbackId);
        void onActionFailureCallback(long callbackId, string errorMsg, string errorCode);
        void redeemAppCodeSuccessCallback(long callbackId, RedeemAppResult result);
        void redeemAppCodeErrorCallback(long callbackId, RedeemAppResult result);
        void onAppInstallationProgressChanged(string uid, int progress);
        void onAppLaunched(LocalAppData appData);
        void onAppClosed(LocalAppData appData);
        void onAppRemovedFromDock(long callbackId, LocalAppData appData);
        void onAppAddedToDock(long callbackId, LocalAppData appData);
        void getLocalAppsSuccessCallback(long callbackId, LocalAppData[] localApps, AppType i_AppType);
        void onAppInstalled(LocalAppData appData);
        void onAppUninstalled(LocalAppData appData);
        void onDefaultSkinLoaded();
    }
}
