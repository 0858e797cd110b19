/*
 * Declares the skin operations for the store GUI, in the same shape as the app calls. Each is
 * keyed by a uid string or a redemption code, results come back through a JSFunctionDescriptor
 * callback that install, uninstall and launch may leave out, and six events report skin changes.
 */
using ODKv2API;
using System;

namespace JalneRix
{
    public interface IStoreSkinsAPI
    {
        void getSkinStatus(String uid, JSFunctionDescriptor callback);
        void installSkin(String uid, JSFunctionDescriptor callback = null);
        void uninstallSkin(String uid, JSFunctionDescriptor callback = null);
        void getLocalSkins(JSFunctionDescriptor callback);
        void redeemSkinCode(String code, JSFunctionDescriptor callback);
        void launchSkin(String uid, JSFunctionDescriptor callback = null);

        event EventHandler onDefaultSkinLoaded;
        event EventHandler onSkinInstalled;
        event EventHandler onSkinUninstalled;
        event EventHandler onSkinInstallationProgressChanged;
        event EventHandler onSkinLaunched;
        event EventHandler onSkinClosed;
    }
}
