using IxneVia.BL.Interfaces.SharedClasses;

namespace JalneRix
{
    /// <summary>
    /// Process-wide state of the store: command-line flags, dock watchdog settings and what the dock
    /// reports.
    /// </summary>
    static class Globals
    {
        public const string k_IxneviaAppFilename = "Ixnevia.exe";

        // command line
        public static bool IsSilent;
        public static bool IsInGame;
        public static bool ShowDock = true;
        public static bool DisableWatchDog;
        public static bool BreakRendererOnStartup;
        public static string LaunchOrigin;
        public static string StartSection;
        public static string StartCategory;
        public static string LaunchedWithServerTesting;
        public static string StoreArgs;
        public static string ClientArguments;

        // dock watchdog
        public static int DockWatchDogDelayMiliSec = 6000;
        public static int DockWatchDogTimeoutSec = 10;
        public static int MaxTimeoutsCount = 3;
        public static double IxneviaRunningTimeForTestingFirstPingInMinutes = 5;

        // reported by the dock
        public static bool IsInForeground;
        public static bool IsConnectedToTheInternet = true;
        public static RunningGameData RunningGameData;
    }
}
