/*
 * Games calls to the dock; calls taking a callbackId answer later through the matching store games
 * callback.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IDockGamesAPI
    {
        void getCurrentlyPlayedGame(long callbackId);
        void manuallyAddGame();
        void getMyGames(long callbackId);
        void scanForGames(long callbackId);
        void cancelScanForGames();
        void launchGame(int gameClassID, long callbackId);
    }
}
