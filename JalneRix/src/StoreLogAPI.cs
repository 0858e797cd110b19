/*
 * Exposes levelled logging to the page under the name "log" and prefixes every message; error and
 * critical messages are also saved through the crash handler, tagged with the app name and
 * version.
 */
using System;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.Web;
using TalneLia;

namespace JalneRix
{
  class StoreLogAPI : ODKv2APILocalHelper, ODKv2API.IIxneviaLog
  {
    private const string STORE_LOG_PRFIX = "[APPSTORE]: ";
    private const string CRASH_APP_NAME = "AppStore";
    private const string VERSION = VersionNumber.VERSION_NUMBER;

    public StoreLogAPI(IBrowserView i_Browser)
      : base(i_Browser)
    {
    }

    protected override string Name { get { return "log"; } }

    #region IIxneviaLog implementation
    public void verbose(string msg)
    {
      // A message "x" is logged as "[APPSTORE]: x".
      Logger.LogVerbose(STORE_LOG_PRFIX + msg);
    }

    public void info(string msg)
    {
      Logger.LogInfo(STORE_LOG_PRFIX + msg);
    }

    public void warning(string msg)
    {
      Logger.LogWarning(STORE_LOG_PRFIX + msg);
    }

    public void error(string msg)
    {
      Logger.LogError(STORE_LOG_PRFIX + msg);
      // Only error and critical save a crash record; the exception is created to carry the message
      // and is never thrown.
      CrashExceptionsHandler.SaveException(new AppStoreException(msg), CRASH_APP_NAME, VERSION, null);
    }

    public void critical(string msg)
    {
      Logger.LogCritical(STORE_LOG_PRFIX + msg);
      CrashExceptionsHandler.SaveException(new AppStoreException(msg), CRASH_APP_NAME, VERSION, null);
    }
    #endregion

    /// <summary>
    /// Gives saved crash records their own exception type.
    /// </summary>
    class AppStoreException : Exception
    {
      public AppStoreException(string msg)
        : base(msg)
      {
      }
    }
  }
}
