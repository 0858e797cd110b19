/*
 * Declares the game calls for the store GUI. Queries, scans and launches answer through a
 * JSFunctionDescriptor callback, a game is launched by its integer class id, and
 * scannedGamesDetected is a read-write flag.
 */
using ODKv2API;
using System;

namespace JalneRix
{
    public interface IStoreGamesAPI
    {
        void getMyGames(JSFunctionDescriptor callback);
        void scanForGames(JSFunctionDescriptor callback);
        void cancelScanForGames();
        void launchGame(int gameClassId, JSFunctionDescriptor callback);
        void getCurrentlyPlayedGame(JSFunctionDescriptor callback);
        void manuallyAddGame();
        bool scannedGamesDetected 
        { 
            get; set;
        }
        
        event EventHandler onGameAddedOrUpdated;
        event EventHandler onRunningGameDataUpdated;
    }
}
