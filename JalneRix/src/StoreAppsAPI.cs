/*
 * Exposes app-store operations to a browser view by forwarding each request to DockApi. Every
 * public entry point except getLocalAppsInternal first hands itself and its arguments to
 * CheckConnectionState and stops when that returns false. Requests that expect an answer register
 * the JavaScript callback with AddCallback and send the returned ID along with the dock request.
 * Local app listings are answered from AppsManager when it already holds data, and are otherwise
 * fetched from the dock. StoreSkinsAPI reuses this class for several skin operations.
 */
using System;
using CEFBrowserView;
using IxneVia.BL.Communication;
using IxneVia.BL.Interfaces.Service;
using IxneVia.BL.Interfaces.Web;

namespace JalneRix
{
	internal class StoreAppsAPI : ODKv2APILocalHelper, IStoreAppsAPI
	{
        #region Ctor

		public StoreAppsAPI(IBrowserView i_BrowserView)
            : base(i_BrowserView)
        {
            // Issues a dock request for all local apps as soon as the object is built, provided
            // the connection check passes.
            GetAllLocalApps();
        }
		
		#endregion
        
        #region Members

        protected override string Name
        {
            get { return "apps"; }
        }
		
		#endregion

        #region IStoreAppsAPI Members

        public void getAppStatus(string uid, ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(getAppStatus, uid, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.getAppStatus(uid, callbackID);
        }

        public void installApp(string uid, ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(installApp, uid, callback))
                return;

            var callbackID = AddCallback(callback);

            // The install is tagged AppType.APP; StoreSkinsAPI.installSkin sends the same dock
            // call with AppType.SKIN instead.
            DockApi.installApp(uid, AppType.APP, callbackID);
        }

        public void uninstallApp(string uid, ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(uninstallApp, uid, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.uninstallApp(uid, callbackID);
        }

        public void GetAllLocalApps()
        {
            if (!CheckConnectionState(GetAllLocalApps))
                return;

            // Sends a fixed ID of 0 and AppType.ALL instead of a registered callback, so no
            // JavaScript callback is tied to this request.
            DockApi.getLocalApps(0, AppType.ALL);
        }

        public void getLocalApps(ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(getLocalApps, callback))
                return;

            // Only app-type entries are requested here. The connection check has already run,
            // because getLocalAppsInternal does not run it itself.
            getLocalAppsInternal(callback, AppType.APP);
        }

        public void getLocalAppsInternal(ODKv2API.JSFunctionDescriptor callback, AppType appType)
        {
            // When AppsManager has no local data yet, the callback is registered and the dock is
            // asked for the list. Otherwise the callback is invoked at once with the stored array
            // under status "success", with no dock round trip.
            LocalAppData[] localAppsData = AppsManager.Instance.GetLocalAppsData();
            if (localAppsData == null)
            {
                var callbackID = AddCallback(callback);
                DockApi.getLocalApps(callbackID, appType);
                return;
            }

            callback.Invoke(new { status = "success", apps = localAppsData });
        }

        public void redeemAppCode(string code, ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(redeemAppCode, code, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.redeemAppCode(code, callbackID);
        }

        public void launchApp(string code, ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(launchApp, code, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.launchApp(code, callbackID);
        }

        public void addAppToDock(string uid, ODKv2API.JSFunctionDescriptor callback = null)
        {
            if (!CheckConnectionState(addAppToDock, uid, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.addAppToDock(uid, callbackID);
        }

        public void removeAppFromDock(string uid, ODKv2API.JSFunctionDescriptor callback = null)
        {
            if (!CheckConnectionState(removeAppFromDock, uid, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.removeAppFromDock(uid, callbackID);
        }

        public event EventHandler onAppInstalled;
	    public event EventHandler onAppUninstalled;
        public event EventHandler onAppInstallationProgressChanged;
        public event EventHandler onAppLaunched;
        public event EventHandler onAppClosed;
        public event EventHandler onAppRemovedFromDock;
        public event EventHandler onAppAddedToDock;

        #endregion
	}
}
