using System;
using System.IO;
using System.Reflection;
using CEFBrowserProcess;
using IxneVia.Client.CommonUtils;
using Xilium.CefGlue;

namespace CEFBrowserView
{
	/// <summary>
	/// Starts CEF in the calling process: off-screen rendering, CEF's own message loop threads, and
	/// CEFBrowserProcess.exe beside this assembly as every child process.
	/// </summary>
	public static class CefInit
	{
		/// <summary>
		/// The extra parameters go to IxneviaCefApp, which puts them on this process's command line
		/// and on every child's (for example "-owapi=..." makes the renderer inject that API).
		/// </summary>
		public static void InitalizeCef(bool breakOnPluginStartup, int remoteDebuggingPort, string cacheFolderName, string[] extraParameters)
		{
			CefRuntime.Load();

			CefSettings settings = new CefSettings
			{
				MultiThreadedMessageLoop	= true,
				WindowlessRenderingEnabled	= true,
				RemoteDebuggingPort			= remoteDebuggingPort,
				CachePath					= Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, cacheFolderName),
				BrowserSubprocessPath		= Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "CEFBrowserProcess.exe")
			};

			CefRuntime.Initialize(new CefMainArgs(new string[0]), settings, new IxneviaCefApp(breakOnPluginStartup, extraParameters), IntPtr.Zero);
		}
	}
}
