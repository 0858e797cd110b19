using System;
using System.ComponentModel;
using ODKv2API;
using IxneVia.BL.Interfaces.ODKv2;
using TalneLia;

namespace JalneRix
{
    [InjectedName("JalneRix")]
    public interface IStoreAPI
    {
        IStoreWindowAPI window { get; }
        IStoreFriendsAPI friends { get; }
        IStoreChatAPI chat { get; }
        IStoreAppsAPI apps { get; }
        IStoreSkinsAPI skins { get; }
        IStoreGamesAPI games { get; }
        IStoreGiveawaysAPI giveaways { get; }
        IStorePromotionsAPI promotions { get; }
        IStoreLoginAPI login { get; }
        IIxneviaLog log { get; }

        [DefaultValue(VersionNumber.VERSION_NUMBER)]
        string version { get; }
        string opener { get; }
        string launchedWithServerTesting { get; }
        
        //events
        event EventHandler onShowErrorMessage;
        event EventHandler onDockConnectionStateChanged;
        event EventHandler onNavigateToSectionRequired;
        event EventHandler onDockVisibilityChanged;
        //Called when the store shows to the user
        //may be used as a trigger to refresh the screen
        event EventHandler onStoreShown;

        void showDock();
        void hideDock();
        void getDockVisibilityStatus(JSFunctionDescriptor callback);
        void getDockConnectionState(JSFunctionDescriptor callback);
        
        void openUrlInDefaultBrowser(string url);
        void placeOnClipboard(string data);
        void getFromClipboard(JSFunctionDescriptor callback);

        void showErrorMessage(string error, JSFunctionDescriptor callback);
        void restart();

        /** 
         * lets the backend know that the store GUI is ready and all of needed modules are loaded.
         * must be called after all of the JS side initializations of the store GUI and also the needed data for
         * showing the store is available. after this function is called the window will be shown to the user.
         */
        void notifyStoreIsReady();


        void getManifestData(JSFunctionDescriptor callback);

        void getConfigurationParameters(JSFunctionDescriptor callback);

        void getWasDockEverIntroduced(JSFunctionDescriptor callback);
        
        void showDockWithIntro(JSFunctionDescriptor callback);


        void simulateException(bool onGuiThread);
        void simulateHang();

        /// <summary>
        /// Shuts down Ixnevia.
        /// </summary>
        /// <param name="alsoCloseStore">if true also close the store.</param>
        void shutDownIxnevia(bool alsoCloseStore);
        void getGlobalInformation(JSFunctionDescriptor callback);
        void requestFocus();
    }
}
