/*
 * Declares the app operations the store GUI can call. Each is keyed by a uid string, or by a code
 * for redemption, and returns its result through a JSFunctionDescriptor callback rather than a
 * return value; the events report app changes.
 */
using ODKv2API;
using System;

namespace JalneRix
{
    public interface IStoreAppsAPI
    {
        void getAppStatus(String uid, JSFunctionDescriptor callback);
        /// <summary>
        /// The callback defaults to null here and on the other install, uninstall, launch and dock
        /// calls, so a caller may leave it out.
        /// </summary>
        void installApp(String uid, JSFunctionDescriptor callback = null);
        void uninstallApp(String uid, JSFunctionDescriptor callback = null);
        void getLocalApps(JSFunctionDescriptor callback);
        void redeemAppCode(String code, JSFunctionDescriptor callback);
        void launchApp(String uid, JSFunctionDescriptor callback = null);
        void addAppToDock(String uid, JSFunctionDescriptor callback = null);
        void removeAppFromDock(String uid, JSFunctionDescriptor callback = null);

        event EventHandler onAppInstalled;
        event EventHandler onAppUninstalled;
        event EventHandler onAppInstallationProgressChanged;
        event EventHandler onAppLaunched;
        event EventHandler onAppClosed;
        event EventHandler onAppRemovedFromDock;
        event EventHandler onAppAddedToDock;
    }
}
