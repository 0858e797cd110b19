/*
 * Exposes game-library operations to a browser view. Each method passes itself and its arguments
 * to CheckConnectionState and returns early when that fails. Otherwise it forwards to DockApi,
 * registering the JavaScript callback first when the method takes one. The scannedGamesDetected
 * property keeps a local copy of its value and pushes every assignment to the base class through
 * SetProperty.
 */
using System;
using CEFBrowserView;
using IxneVia.BL.Communication;
using IxneVia.BL.Interfaces.Service;
using IxneVia.BL.Interfaces.Web;

namespace JalneRix
{
	internal class StoreGamesAPI : ODKv2APILocalHelper, IStoreGamesAPI
	{
        #region Ctor

        public StoreGamesAPI(IBrowserView i_BrowserView)
            : base(i_BrowserView)
        {
        }
		
		#endregion
		
        #region Members

        /// <summary>
        /// Backing field for scannedGamesDetected; the getter reads only this field.
        /// </summary>
        private bool m_scannedGamesDetected;

        protected override string Name
        {
            get { return "games"; }
        }
		
		#endregion
        
        #region IStoreGamesAPI Members

        public void getMyGames(ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(getMyGames, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.getMyGames(callbackID);
        }

        public void scanForGames(ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(scanForGames, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.scanForGames(callbackID);
        }

        public void cancelScanForGames()
        {
            if (!CheckConnectionState(cancelScanForGames))
                return;

            // No callback is registered for cancelling, so the dock call carries no ID.
            DockApi.cancelScanForGames();
        }

        public void launchGame(int gameClassID, ODKv2API.JSFunctionDescriptor callback)
        {
            // Uses an explicit Action<int, JSFunctionDescriptor> delegate and passes callback
            // ahead of the argument list, which is a different CheckConnectionState overload from
            // the one the other methods here use.
            if (!CheckConnectionState(new Action<int, ODKv2API.JSFunctionDescriptor>(launchGame), callback, gameClassID, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.launchGame(gameClassID, callbackID);
        }

        public void getCurrentlyPlayedGame(ODKv2API.JSFunctionDescriptor callback)
        {
            if (!CheckConnectionState(getCurrentlyPlayedGame, callback))
                return;

            var callbackID = AddCallback(callback);

            DockApi.getCurrentlyPlayedGame(callbackID);
        }

        public void manuallyAddGame()
        {
            if (!CheckConnectionState(manuallyAddGame))
                return;

            DockApi.manuallyAddGame();
        }

        public bool scannedGamesDetected
	    {
	        get { return m_scannedGamesDetected; }
	        set
	        {
	            m_scannedGamesDetected = value;
                // SetProperty runs on every assignment, including one that repeats the current
                // value.
                SetProperty("scannedGamesDetected", value);
	        }
	    }

        public event EventHandler onGameAddedOrUpdated;
        public event EventHandler onRunningGameDataUpdated;

	    #endregion
	}
}
