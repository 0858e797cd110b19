using System.Threading;

namespace IxneVia.Client.CommonUtils
{
    public static class IxneviaCommonUtils
    {
        /// <summary>
        /// The process showing the splash screen waits on this event and closes the splash when it is set.
        /// </summary>
        private const string k_CloseSplashScreenEventName = "Ixnevia_CloseSplashScreen";

        /// <summary>
        /// Does nothing when no splash screen is shown.
        /// </summary>
        public static void CloseSplashScreen()
        {
            EventWaitHandle closeSplashScreen;
            if (EventWaitHandle.TryOpenExisting(k_CloseSplashScreenEventName, out closeSplashScreen))
            {
                using (closeSplashScreen)
                {
                    closeSplashScreen.Set();
                }
            }
        }
    }
}
