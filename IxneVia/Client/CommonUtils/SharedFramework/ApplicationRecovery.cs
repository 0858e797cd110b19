using System;
using System.Runtime.InteropServices;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    /// <summary>
    /// Windows application restart and recovery: restart after a crash or hang, and a last call
    /// (OnApplicationCrash) before the crashed process ends, which must end with ApplicationRecoveryFinished.
    /// </summary>
    public static class ApplicationRecovery
    {
        private const int k_RecoveryPingIntervalMS = 5000;

        private delegate int ApplicationRecoveryCallback(IntPtr parameter);

        private static readonly object s_SyncObject = new object();
        private static ApplicationRecoveryCallback s_RecoveryCallback;
        private static Action s_OnApplicationCrash;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterApplicationRestart(string commandLineArgs, int flags);

        [DllImport("kernel32.dll")]
        private static extern int RegisterApplicationRecoveryCallback(ApplicationRecoveryCallback callback, IntPtr parameter, int pingInterval, int flags);

        [DllImport("kernel32.dll", EntryPoint = "ApplicationRecoveryFinished")]
        private static extern void NativeApplicationRecoveryFinished(bool success);

        /// <summary>
        /// The first handler registers the process for recovery.
        /// </summary>
        public static event Action OnApplicationCrash
        {
            add
            {
                lock (s_SyncObject)
                {
                    s_OnApplicationCrash += value;
                    if (s_RecoveryCallback == null)
                    {
                        // Kept in a static field so the delegate outlives the native registration.
                        s_RecoveryCallback = onRecovery;
                        RegisterApplicationRecoveryCallback(s_RecoveryCallback, IntPtr.Zero, k_RecoveryPingIntervalMS, 0);
                    }
                }
            }
            remove
            {
                lock (s_SyncObject)
                {
                    s_OnApplicationCrash -= value;
                }
            }
        }

        public static void RegisterForRestart(string commandLineArgs)
        {
            RegisterApplicationRestart(commandLineArgs, 0);
        }

        public static void ApplicationRecoveryFinished(bool success)
        {
            NativeApplicationRecoveryFinished(success);
        }

        private static int onRecovery(IntPtr parameter)
        {
            Action handler = s_OnApplicationCrash;
            if (handler != null)
            {
                handler();
            }
            return 0;
        }
    }
}
