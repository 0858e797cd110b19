/*
 * Exposes skin operations to a browser view, partly by delegating to a StoreAppsAPI instance.
 * Status, uninstall and code redemption go straight to that instance, which does its own
 * connection check and callback registration. installSkin and setDefaultSkin run their own check
 * and call DockApi directly, with the install using AppType.SKIN. Listing and launching choose a
 * path by inspecting AppsManager data first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CEFBrowserView;
using IxneVia.BL.Communication;
using IxneVia.BL.Interfaces.Service;
using IxneVia.BL.Interfaces.Web;

namespace JalneRix
{
	internal class StoreSkinsAPI : ODKv2APILocalHelper, IStoreSkinsAPI
	{
        #region Ctor

        public StoreSkinsAPI(IBrowserView i_BrowserView, StoreAppsAPI i_AppsApi)
            : base(i_BrowserView)
        {
            _appsApi = i_AppsApi;
        }
		
		#endregion
		
        #region Members

		/// <summary>
		/// Shared StoreAppsAPI supplied by the constructor. The methods that delegate to it run
		/// under its checks rather than this class's.
		/// </summary>
		private readonly StoreAppsAPI _appsApi;

        protected override string Name
        {
            get { return "skins"; }
        }
		
		#endregion

        #region IStoreSkinsAPI Members

        public void getSkinStatus(string uid, ODKv2API.JSFunctionDescriptor callback)
        {
            _appsApi.getAppStatus(uid, callback);
        }

        public void installSkin(string uid, ODKv2API.JSFunctionDescriptor callback = null)
        {
            if (!CheckConnectionState(installSkin, uid, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.installApp(uid, AppType.SKIN, callbackID);
        }

        public void uninstallSkin(string uid, ODKv2API.JSFunctionDescriptor callback = null)
        {
            _appsApi.uninstallApp(uid, callback);
        }

        public void getLocalSkins(ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(getLocalSkins, callback))
                return;

            LocalAppData[] localSkinsData = AppsManager.Instance.GetLocalSkinsData();
            if (localSkinsData == null)
            {
                // With no cached skins, this falls back to the apps API. That API asks the dock
                // for AppType.SKIN entries, or answers from cached app data if AppsManager holds
                // some.
                _appsApi.getLocalAppsInternal(callback, AppType.SKIN);
                return;
            }

            List<LocalAppData> skins = localSkinsData.ToList();
            // If no skin is marked active, the default skin is marked active before the list is
            // returned. Each entry is cast to LocalSkinData, so an entry of another type throws
            // InvalidCastException. Example: three inactive skins, one of them the default, gives
            // that one IsActive true. An empty array passes All and returns an empty list.
            if (localSkinsData.All(i_Skin => !((LocalSkinData)i_Skin).IsActive))
            {
                skins.ForEach(i_Skin =>
                {
                    if (AppsManager.IsDefaultIxneviaSkinApp(i_Skin))
                    {
                        ((LocalSkinData)i_Skin).IsActive = true;
                    }
                });
            }

            LocalAppData[] returnSkins = skins.ToArray();

            callback.Invoke(new { status = "success", skins = returnSkins });
        }

        public void redeemSkinCode(string code, ODKv2API.JSFunctionDescriptor callback)
        {
            _appsApi.redeemAppCode(code, callback);
        }

        public void launchSkin(string uid, ODKv2API.JSFunctionDescriptor callback = null)
        {
            LocalAppData appData = AppsManager.Instance.GetAppData(uid);
            // The default skin is not launched as an app; it goes through setDefaultSkin. Every
            // other uid goes to the apps API's launchApp.
            if (AppsManager.IsDefaultIxneviaSkinApp(appData))
            {
                setDefaultSkin(callback);
            }
            else
            {
                _appsApi.launchApp(uid, callback);
            }
        }

        public void setDefaultSkin(ODKv2API.JSFunctionDescriptor callback = null)
        {
            if (!CheckConnectionState(setDefaultSkin, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.setDefaultSkin(callbackID);
        }

        public event EventHandler onDefaultSkinLoaded;
        public event EventHandler onSkinInstalled;
        public event EventHandler onSkinUninstalled;
        public event EventHandler onSkinInstallationProgressChanged;
        public event EventHandler onSkinLaunched;
        public event EventHandler onSkinClosed;

        #endregion
	}
}
