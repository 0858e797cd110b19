/*
 * Exposes giveaway operations to a browser view: reading a giveaway's info, claiming its key and
 * running a named action with JSON data. Each call is gated by CheckConnectionState and forwarded
 * to DockApi with the ID returned by AddCallback.
 */
using System;
using CEFBrowserView;
using IxneVia.BL.Communication;
using IxneVia.BL.Interfaces.Service;
using IxneVia.BL.Interfaces.Web;

namespace JalneRix
{
	internal class StoreGiveawaysAPI : ODKv2APILocalHelper, IStoreGiveawaysAPI
	{
        #region Ctor

        public StoreGiveawaysAPI(IBrowserView i_BrowserView)
            : base(i_BrowserView)
        {
        }
		
		#endregion
		
        #region Members

        protected override string Name
        {
            get { return "giveaways"; }
        }
		
		#endregion
        
        #region IStoreGiveawaysAPI Members

        public void getGiveawayInfo(string uid, ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(getGiveawayInfo, uid, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.getGiveawayInfo(uid, callbackID);
        }

        public void claimGiveawayKey(string uid, ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(claimGiveawayKey, uid, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.claimGiveawayKey(uid, callbackID);
        }

        public void executeAction(string actionTypeName, string actionDataJson, ODKv2API.JSFunctionDescriptor callback = null)
        {
            // Like launchGame, this wraps the method in an explicit Action delegate and passes
            // callback before the arguments. Here callback may be null because it is optional.
            if (!CheckConnectionState(new Action<string, string, ODKv2API.JSFunctionDescriptor>(executeAction), callback, actionTypeName, actionDataJson, callback))
                return;

            var callbackID = AddCallback(callback);

            // The action type name and the JSON text are passed through unchanged; nothing here
            // parses or validates them.
            DockApi.executeAction(actionTypeName, actionDataJson, callbackID);
        }

        #endregion

        #region IStoreGiveawaysAPI Events Members

        public event EventHandler onGiveawayAchieved;

        #endregion

	}
}
