/*
 * Games answers and events from the dock to the store. getMyGames and scanForGames answer by
 * callbackId, a scan able to send progress percentages as well as a complete or error call;
 * launchGame and getCurrentlyPlayedGame each have a single callback, and the rest report changes
 * to games and the running game.
 */
using IxneVia.BL.Interfaces.SharedClasses;

namespace IxneVia.BL.Interfaces.Service
{
    public interface IStoreGamesCallbackAPI
    {
        void getMyGamesSuccessCallback(long callbackId, InstalledGameData[] games);
        void getMyGamesErrorCallback(long callbackId, string errorMsg);
        void scanForGamesCompleteCallback(long callbackId);
        void scanForGamesErrorCallback(long callbackId, string errorMsg);
        void scanForGamesProgressCallback(long callbackId, double percentage);
        void launchGameCallback(long callbackId);
        void getCurrentlyPlayedGameCallback(long callbackId, InstalledGameData gameData);
        void onGameAddedOrUpdated();
        void onRunningGameDataUpdated(RunningGameData runningGameData);
        void setScannedGamesDetected(bool anyScannedGamesDetected);
    }
}
