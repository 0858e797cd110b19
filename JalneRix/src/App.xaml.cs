/*
 * Starts the store's WPF application. Startup hooks the crash and unhandled-exception handlers,
 * reads command-line flags into Globals, may launch the dock process, fetches remote config
 * parameters, sets up CEF with custom URL schemes and shows the main window. The dock process is
 * kept in one static field that the launch, kill, clear and watchdog methods share.
 * LaunchIxneviaDock starts a background watchdog thread that pings the dock through the main
 * window's DockApi and kills the dock after unanswered pings. OnDockPong resets the watchdog state
 * under the same lock the watchdog loop takes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TalneLia;
using Ixnevia.Cef;
using IxneVia.BL.Communication;
using IxneVia.BL.Interfaces;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using JalneRix.Dependencies;
using JalneRix.Web;
using Xilium.CefGlue;
using CefInit = CEFBrowserView.CefInit;

namespace JalneRix
{
	public partial class App : Application
	{
		/// <summary>
		/// Guards m_WaitForPong, m_LastPing and m_TimeoutCounter between the watchdog thread and
		/// OnDockPong.
		/// </summary>
		private object m_SyncObject = new object();

		private Thread m_DockWatchDogThread;
		/// <summary>
		/// True from the moment a ping is sent until OnDockPong or a timeout clears it, so only one
		/// ping is outstanding at a time.
		/// </summary>
		private bool m_WaitForPong;
		/// <summary>
		/// When true, the first timed-out ping kills the dock without waiting for MaxTimeoutsCount;
		/// it is cleared after the first timeout either way.
		/// </summary>
		private bool m_RestartOnFirstPingFails;
		/// <summary>
		/// Counts consecutive ping timeouts; only OnDockPong sets it back to zero, and
		/// StartWatchDog leaves it unchanged.
		/// </summary>
		private int m_TimeoutCounter;

		public App()
			: base()
		{
		}

		protected override void OnStartup(StartupEventArgs i_StartupEvents)
		{
			base.OnStartup(i_StartupEvents);

			ApplicationRecovery.OnApplicationCrash += ApplicationRecovery_OnApplicationCrash;
			Application.Current.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			Application.Current.Exit += onShutDown;

			// Must run first, because the dock check below, the config request and the CEF
			// switches all read Globals set by the flags.
			initCommandLineArgs(i_StartupEvents.Args);
			// The dock is launched before m_MainWindow exists; the watchdog it starts first sleeps
			// for DockWatchDogDelayMiliSec before touching the window.
			if (Globals.LaunchOrigin != "dock" && Globals.ShowDock && !Globals.IsInGame)
			{
				LaunchIxneviaDock(false);
			}
			initConfigParameters();
			initCEF();
			initMainWindow();
		}

		/// <summary>
		/// Time the last ping was sent or the last pong arrived; MinValue means no ping has been
		/// sent since the watchdog started.
		/// </summary>
		private DateTime m_LastPing = DateTime.MinValue;
		/// <summary>
		/// Replaces any running watchdog thread with a new one and resets the ping state; the
		/// -DISABLEWATCHDOG flag turns this into a no-op.
		/// </summary>
		private void StartWatchDog()
		{
			if (Globals.DisableWatchDog)
				return;

			if (m_DockWatchDogThread != null)
			{
				m_DockWatchDogThread.Abort();
				m_DockWatchDogThread = null;
			}
			m_WaitForPong = false;
			m_LastPing = DateTime.MinValue;
			// IxneviaProcessTotalRunningTimeMinutes returns 0 when no dock process is held or its
			// start time can't be read.
			m_RestartOnFirstPingFails = IxneviaProcessTotalRunningTimeMinutes() > Globals.IxneviaRunningTimeForTestingFirstPingInMinutes;
			m_DockWatchDogThread = new Thread(WatchDogThreadTask);
			// A background thread does not keep the process alive once the application exits.
			m_DockWatchDogThread.IsBackground = true;
			m_DockWatchDogThread.Start();
		}

		private void WatchDogThreadTask()
		{
			// Returns at once unless the state, ignoring the Background bit, is exactly Running,
			// for example when an abort is already pending.
			if ((Thread.CurrentThread.ThreadState & ~System.Threading.ThreadState.Background) != System.Threading.ThreadState.Running)
				return;

			Thread.Sleep(Globals.DockWatchDogDelayMiliSec);
			bool bExit = false;
			while (!bExit)
			{
				try
				{
					lock (m_SyncObject)
					{
						// no ixnevia dock or store closing
						if (!IsIxneviaDockRunning() || WindowStore.IsStoreClosing)
							break;

						// no actions when in game or in foreground
						if (!Globals.IsInGame && !Globals.IsInForeground &&
							m_MainWindow.BrowserView.StoreAPI != null && m_MainWindow.BrowserView.StoreAPI.DockApi != null)
						{
							// Sends a ping only when none is outstanding; otherwise it checks
							// whether the outstanding one has timed out.
							if (!m_WaitForPong)
							{
								m_WaitForPong = true;
								m_MainWindow.BrowserView.StoreAPI.DockApi.Ping();
								m_LastPing = DateTime.Now;
							}
							else if (m_LastPing != DateTime.MinValue)
							{
								// With the 5-second sleep below, a timeout of, say, 30 seconds is
								// noticed on the first pass after 30 seconds have passed. With
								// MaxTimeoutsCount 3 and no pongs, the third consecutive timeout
								// kills the dock.
								if ((DateTime.Now - m_LastPing).TotalSeconds > Globals.DockWatchDogTimeoutSec)
								{
									m_TimeoutCounter++;
									if (m_RestartOnFirstPingFails || m_TimeoutCounter >= Globals.MaxTimeoutsCount)
									{
										s_Logger.LogError(string.Format("Connection error: Kill Ixnevia dock process. first ping [{0}], counter {1}",
											m_RestartOnFirstPingFails, m_TimeoutCounter));
										KillIxneViaDockProcess();
										// The loop ends after a kill; a new watchdog runs only
										// when LaunchIxneviaDock calls StartWatchDog again.
										bExit = true;
									}
									else
									{
										s_Logger.LogWarning(string.Format("Connection error:  ping time out [{0}]", m_TimeoutCounter));
									}
									// Clearing m_WaitForPong makes the next pass send a fresh
									// ping, which starts a new timeout period.
									m_RestartOnFirstPingFails = false;
									m_WaitForPong = false;
								}
							}
						}
					}
				}
				catch(Exception err)
				{
					// Errors are logged and the loop keeps running.
					s_Logger.HandleCatch(err, "Ixnevia watch dog error");
				}

				try
				{
					// Sleeps only while the thread is still running and the loop is not ending;
					// any exception from the sleep is ignored.
					if ((Thread.CurrentThread.ThreadState & ~System.Threading.ThreadState.Background) == System.Threading.ThreadState.Running && !bExit)
					{
						Thread.Sleep(5000);
					}
				}
				catch
				{}
			}
		}

		/// <summary>
		/// Stops the watchdog thread when the application raises Exit.
		/// </summary>
		private void onShutDown(object sender, ExitEventArgs e)
		{
			try
			{
				if (m_DockWatchDogThread != null)
				{
					m_DockWatchDogThread.Abort();
					m_DockWatchDogThread = null;
				}
			}
			catch (Exception err)
			{
				s_Logger.HandleCatch(err, "Ixnevia watch dog dispose error");
			}
		}

		/// <summary>
		/// Marks the outstanding ping as answered, restarts the timeout clock and clears the
		/// consecutive-timeout count.
		/// </summary>
		public void OnDockPong()
		{
			lock (m_SyncObject)
			{
				m_LastPing = DateTime.Now;
				m_WaitForPong = false;
				m_TimeoutCounter = 0;
			}
		}

		/// <summary>
		/// Pairs an HttpWebRequest with an AutoResetEvent that starts unsignaled.
		/// </summary>
		private class RequestState
		{
			public RequestState(HttpWebRequest request)
			{
				Request = request;
				AllDone = new AutoResetEvent(false); // Use it for synchronization
			}
			public HttpWebRequest Request { get; private set; }

			public AutoResetEvent AllDone { get; private set; }
		}

		/// <summary>
		/// bring dynamic parameters from web API
		/// </summary>
		private static void initConfigParameters()
		{
			// The cached settings are loaded first, because whether the fetch blocks depends on
			// whether JSON is already cached.
			StoreSettings settings = SafeLoadSettings();

			// The fetch blocks startup when a testing server was requested or nothing is cached.
			// Otherwise it runs on the thread pool, and the cached JSON stays in place until the
			// new JSON replaces it.
			bool sync = !string.IsNullOrEmpty(Globals.LaunchedWithServerTesting) ||
						string.IsNullOrEmpty(settings.ConfigParametersJson);

			string domain = "https://api.appstore.example/users/StoreParams";
			if (!string.IsNullOrEmpty(Globals.LaunchedWithServerTesting))
			{
				// The value given after -servertesting becomes the Testing query parameter.
				domain += "?Testing=" + Globals.LaunchedWithServerTesting;
			}
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(domain);
			request.Method = "GET";
			request.UserAgent = UserAgents.JalneRixUserAgent;

			if (!sync)
			{
				ThreadPool.QueueUserWorkItem(handleGetConfigParamsResponse, request);
			}
			else
			{
				handleGetConfigParamsResponse(request);
			}
		}

		/// <summary>
		/// Tries to read Utils.StoreSettings up to three times, changing TMP and TEMP between
		/// tries, because the failure log ties the error to the temp path. When the last try
		/// throws, it uses a blank StoreSettings.
		/// </summary>
		private static StoreSettings SafeLoadSettings()
		{
			StoreSettings s = null;
			try
			{
				s = Utils.StoreSettings;
			}
			catch (Exception ex)
			{
				s_Logger.LogError("Couldn't open settings file with temp path: ", Path.GetTempPath());
				s_Logger.HandleCatch(ex);

				try
				{
					// The first retry points TMP and TEMP at the user's local temp folder,
					// expanded from USERPROFILE.
					Environment.SetEnvironmentVariable("TMP", Environment.ExpandEnvironmentVariables("%USERPROFILE%\\AppData\\Local\\Temp"));
					Environment.SetEnvironmentVariable("TEMP", Environment.ExpandEnvironmentVariables("%USERPROFILE%\\AppData\\Local\\Temp"));
				}
				catch (Exception ex2)
				{
					s_Logger.LogCritical("Failed to change environment variables: ", ex2);
					s_Logger.LogCritical("Trying to run with blank settings.");
					s = new StoreSettings();
				}
			}

			if (s == null)
			{
				try
				{
					s = Utils.StoreSettings;
					s_Logger.LogInfo("Successfully loaded settings");
				}
				catch (Exception ex)
				{
					s_Logger.LogError("Couldn't open settings file with temp path: ", Path.GetTempPath());
					s_Logger.HandleCatch(ex);
					// The second retry uses HelperCommonConfiguration.TempFolder instead.
					Environment.SetEnvironmentVariable("TMP", HelperCommonConfiguration.TempFolder);
					Environment.SetEnvironmentVariable("TEMP", HelperCommonConfiguration.TempFolder);
				}
			}

			if (s == null)
			{
				try
				{
					s = Utils.StoreSettings;
					s_Logger.LogInfo("Successfully loaded settings");
				}
				catch (Exception ex)
				{
					s_Logger.LogCritical("Couldn't open settings file with temp path: ", Path.GetTempPath());
					s_Logger.HandleCatch(ex);
					s_Logger.LogCritical("Trying to run with blank settings.");
					// Only the final failure is saved as a crash report.
					CrashExceptionsHandler.SaveException(ex, "Store", VersionNumber.VERSION_NUMBER);
					s = new StoreSettings();
				}
			}

			return s;
		}

		/// <summary>
		/// Makes up to five attempts, numbered 0 to 4. The first success stores the raw JSON in the
		/// settings and saves them; after the failure at attempt 4 it logs that it is giving up and
		/// returns without throwing.
		/// </summary>
		private static void handleGetConfigParamsResponse(object obj)
		{
			int attempt = 0;
			while (attempt < 5)
			{
				try
				{
					HttpWebRequest request = (HttpWebRequest)obj;
					// Timeout is in milliseconds, so each attempt waits at most 10 seconds.
					request.Timeout = 10000;
					WebResponse response = request.GetResponse();
					Stream stream = response.GetResponseStream();

					using (StreamReader reader = new StreamReader(stream))
					{
						string json = reader.ReadToEnd();
						Utils.StoreSettings.ConfigParametersJson = json;
						Utils.SaveStoreSettings();
						break;
					}
				}
				catch (Exception ex)
				{
					s_Logger.LogWarning(string.Format("fail retrieve store config param on attempt number {0}: {1}",
						attempt + 1, ex));
					// A request object can be sent only once, so the next attempt gets a new one.
					HttpWebRequest failed = (HttpWebRequest)obj;
					// The new request copies the URI, method and user agent; the next pass sets
					// the timeout again.
					HttpWebRequest retry = (HttpWebRequest)WebRequest.Create(failed.RequestUri);
					retry.Method = failed.Method;
					retry.UserAgent = failed.UserAgent;
					obj = retry;
					if (attempt == 4)
					{
						s_Logger.LogError("Giving up on store config params, continuing without...");
					}
				}
				++attempt;
			}
		}
		/// <summary>
		/// ExceptionObject need not be an Exception; other values are ignored.
		/// </summary>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception ex = e.ExceptionObject as Exception;
			if (ex != null)
			{
				handleUnhandledException(ex);
			}
		}

		/// <summary>
		/// Flags match case-insensitively, and unknown arguments are skipped. A value flag sets
		/// pendingFlag, so the next argument is taken as its value. For example, "-origin dock
		/// -silent" sets LaunchOrigin to "dock" and IsSilent to true. A value flag in last position
		/// gets no value.
		/// </summary>
		private static void initCommandLineArgs(string[] i_Args)
		{
			string args = string.Join(" ", i_Args);
			s_Logger.LogInfo("initializing command line arguments: " + args);

			string storeLaunchArguments = string.Empty;
			string pendingFlag = null;
			int autoRestoreRestarts = 0;
			StringComparer comparer = StringComparer.OrdinalIgnoreCase;

			for (int intArg = 0; intArg < i_Args.Length; ++intArg)
			{
				string arg = i_Args[intArg];
				if (null != pendingFlag)
				{
					// pendingFlag always holds one of the uppercase constants assigned below, so
					// ordinal == is enough here.
					if (pendingFlag == "-ORIGIN")
						Globals.LaunchOrigin = arg;
					else if (pendingFlag == "-ARR")
						int.TryParse(arg, out autoRestoreRestarts);
					else if (pendingFlag == "-SECTION")
						Globals.StartSection = arg;
					else if (pendingFlag == "-CATEGORY")
						Globals.StartCategory = arg;
					else if (pendingFlag == "-SERVERTESTING")
					{
						Globals.LaunchedWithServerTesting = arg;
						// The testing value is also forwarded in the dock's launch arguments.
						storeLaunchArguments += " -servertesting " + arg + " ";
					}
					pendingFlag = null;
					continue;
				}

				if (comparer.Equals(arg, "-SILENT"))
				{
					Globals.IsSilent = true;
					continue;
				}

				if (comparer.Equals(arg, "-INGAME"))
				{
					Globals.IsInGame = true;
					continue;
				}

				// -TP is passed on to the dock unchanged.
				if (comparer.Equals(arg, "-TP"))
				{
					storeLaunchArguments += " -TP ";
					continue;
				}
				if (comparer.Equals(arg, "-ARR"))
				{
					pendingFlag = "-ARR";
					continue;
				}
				if (comparer.Equals(arg, "-ORIGIN"))
				{
					pendingFlag = "-ORIGIN";
					continue;
				}
				if (comparer.Equals(arg, "-SECTION"))
				{
					pendingFlag = "-SECTION";
					continue;
				}
				if (comparer.Equals(arg, "-CATEGORY"))
				{
					pendingFlag = "-CATEGORY";
					continue;
				}
				if (comparer.Equals(arg, "-NO-DOCK"))
				{
					Globals.ShowDock = false;
					continue;
				}
				// Forwarded to the dock under the name -crash-on-startup.
				if (comparer.Equals(arg, "-CRASH-DOCK-ON-STARTUP"))
				{
					storeLaunchArguments += " -crash-on-startup ";
					continue;
				}
				if (comparer.Equals(arg, "-SERVERTESTING"))
				{
					pendingFlag = "-SERVERTESTING";
					continue;
				}
				if (comparer.Equals(arg, "-DISABLEWATCHDOG"))
				{
					Globals.DisableWatchDog = true;
					continue;
				}
				if (comparer.Equals(arg, "-BREAK-RENDERER-ON-STARTUP"))
				{
					Globals.BreakRendererOnStartup = true;
					continue;
				}
			}

			// show first launch, Auto Restore is 0 (used for ARR)
			if (autoRestoreRestarts == 0 /* no arr launch */)
			{
				// With no -ARR, or -ARR 0, " -ARR 1" is added to the restart command line. Any
				// count below 3 registers for restart; a count of 3 or more skips registration.
				args += " -ARR 1";
			}
			if (autoRestoreRestarts < 3)
			{
				s_Logger.LogInfo("Registering for restart with commandline: " + args);
				ApplicationRecovery.RegisterForRestart(args);
			}

			// StoreArgs keeps the raw arguments without the added -ARR, and Restart reuses them.
			Globals.StoreArgs = string.Join(" ", i_Args);
			Globals.ClientArguments = storeLaunchArguments;
		}

		/// <summary>
		/// Guards s_DockProcess in the launch, kill and clear paths.
		/// </summary>
		private static object s_syncObject = new object();

		/// <summary>
		/// The dock process that was started or adopted; null means none is known.
		/// </summary>
		private static Process s_DockProcess = null;

		/// <summary>
		/// Forgets the dock process, so IsIxneviaDockRunning returns false and the next launch that
		/// isn't forced skips the exit-code check.
		/// </summary>
		internal static void ClearDockError()
		{
			lock (s_syncObject)
			{
				if (s_DockProcess != null)
				{
					s_Logger.LogInfo("Clearing last dock process data.");
					s_DockProcess = null;
				}
			}
		}

		/// <summary>
		/// Minutes since the held dock process started; the result is 0 on any error.
		/// </summary>
		internal static double IxneviaProcessTotalRunningTimeMinutes()
		{
			try
			{
				if (s_DockProcess == null)
				{
					return 0;
				}
				var startTime = s_DockProcess.StartTime;
				TimeSpan totalRunTime = DateTime.Now - startTime;
				return totalRunTime.TotalMinutes;
			}
			catch (Exception err)
			{
				s_Logger.HandleCatch(err, "Ixnevia total running time error");
				return 0;
			}
		}

		/// <summary>
		/// Checks only the held reference, not whether the process has exited.
		/// </summary>
		internal static bool IsIxneviaDockRunning()
		{
			return s_DockProcess != null;
		}

		/// <summary>
		/// Kills the held process and clears the reference even if Kill throws. It then kills every
		/// process with the dock's executable name, ignoring errors.
		/// </summary>
		internal static void KillIxneViaDockProcess()
		{
			if (s_DockProcess != null)
			{
				try
				{
					s_Logger.LogWarning("Kill Ixnevia process.");
					s_DockProcess.Kill();
					lock (s_syncObject)
					{
						s_DockProcess = null;
					}
				}
				catch (Exception ex)
				{
					s_DockProcess = null;
					s_Logger.LogError("Kill Ixnevia dock process error: " + ex);
				}
				finally
				{
					// try to kill all dock processes - it's possible main process won't kill the render processes
					try
					{
						// Process names carry no extension, so the file name is stripped before
						// the lookup.
						string ow = Path.GetFileNameWithoutExtension(Globals.k_IxneviaAppFilename);
						foreach (var p in Process.GetProcessesByName(ow))
						{
							p.Kill();
						}
					}
					catch
					{
					}
				}
			}
		}

		public void Restart()
		{
			try
			{
				if (!Current.Dispatcher.CheckAccess())
				{
					Current.Dispatcher.Invoke(new Action(this.Restart));
					return;
				}

				if (StoreWindow != null)
				{
					StoreWindow.CloseStore();
				}
				string currentDirectoryPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
				DirectoryInfo currentDir = new DirectoryInfo(currentDirectoryPath);
				string dockPath = Path.Combine(currentDir.Parent.FullName, Globals.k_IxneviaAppFilename);
				FileVersionInfo dockVersion = FileVersionInfo.GetVersionInfo(dockPath);
				string versionDirectoryPath = Path.Combine(currentDir.Parent.FullName, dockVersion.ProductVersion);
				Process p = Process.Start(
					Path.Combine(versionDirectoryPath, "JalneRix.exe"),
					Globals.StoreArgs + " -restart");
				// Waits up to 10 seconds for the new process to become idle; this process is not
				// closed here.
				p.WaitForInputIdle(10000);
			}
			catch (Exception e)
			{
				s_Logger.LogError("Could not restart JalneRix: " + e);
				CrashExceptionsHandler.SaveException(e, "Store", VersionNumber.VERSION_NUMBER);
			}
		}

		/// <summary>
		/// Launches the Ixnevia dock/ide, relinquishing control back to the main app.
		/// </summary>
		/// <returns>True if successful</returns>
		internal static bool LaunchIxneviaDock(bool forceLaunch)
		{
			try
			{
				lock (s_syncObject)
				{
					// A held process that has exited with a negative code blocks a relaunch that
					// isn't forced. If reading HasExited or ExitCode throws, the reference is
					// dropped and the launch continues.
					if (!forceLaunch && s_DockProcess != null)
					{
						try
						{
							if (s_DockProcess.HasExited && s_DockProcess.ExitCode < 0)
							{
								s_Logger.LogWarning("The ixnevia client exited abnormally. Not attempting restart.");
								return false;
							}
						}
						catch
						{
							s_Logger.LogWarning("Seems like we ran JalneRix.exe before Ixnevia.exe had the chance to shutdown from a previous session");
							s_DockProcess = null;
						}
					}

					if (forceLaunch)
					{
						s_Logger.LogInfo("forcing launch of ixnevia client");
					}
					else
					{
						s_Logger.LogInfo("launching ixnevia client");
					}

					string currentPath = AppDomain.CurrentDomain.BaseDirectory;
					DirectoryInfo dir = new DirectoryInfo(currentPath);
					// Looks in the base directory first, then in its parent.
					string pathToLauncher = Path.Combine(currentPath, Globals.k_IxneviaAppFilename);
					// the folder could have been updated
					if (!File.Exists(pathToLauncher))
					{
						pathToLauncher = Path.Combine(dir.Parent.FullName, Globals.k_IxneviaAppFilename);
					}

					if (File.Exists(pathToLauncher))
					{
						var launcherVersion = FileVersionInfo.GetVersionInfo(pathToLauncher);
						// The versions must match exactly; on a mismatch the store restarts and
						// false is returned.
						if (launcherVersion.ProductVersion == VersionNumber.VERSION_NUMBER)
						{
							Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Globals.k_IxneviaAppFilename));
							bool bAlreadyRunning = processes != null && processes.Length > 0;
							if (bAlreadyRunning)
							{
								// Adopts the first running process with the dock's name instead of
								// starting another one. A forced launch kills it first and waits
								// up to 2 seconds for it to exit.
								s_DockProcess = processes[0];

								if (forceLaunch)
								{
									s_Logger.LogInfo("trying to kill old ixnevia client");
									s_DockProcess.Kill();
									s_DockProcess.WaitForExit(2000);
								}
							}

							if (forceLaunch || !bAlreadyRunning)
							{
								s_Logger.LogInfo("executing ixnevia client");
								s_DockProcess = Process.Start(pathToLauncher, Globals.ClientArguments);
							}

							((App)Current).StartWatchDog();

							// Both the adopt path and the start path reach StartWatchDog, which
							// replaces any earlier watchdog thread.
							return true;
						}

						// Workaround - restart and try again
						s_Logger.LogError("Product versions don't match. The JalneRix will now restart");
						((App)Current).Restart();
					}

					// Returned when no dock executable is found or the versions differ.
					return false;
				}
			}
			catch (Exception e)
			{
				((App)Current).m_MainWindow?.BrowserView.StoreAPI.ShowErrorMessage("Error while trying to load dock: " + e, new string[] {"Restart"});
			}

			// After an exception the error is shown through StoreAPI when a main window exists,
			// and false is still returned.
			return false;
		}

		/// <summary>
		/// Inits CEF.
		/// </summary>
		private static void initCEF()
		{
			s_Logger.LogInfo("initializing CEF");

			// Switches passed to the CEF initialization, including the assembly-qualified name of
			// IStoreAPI.
			var customQueryParameters = new List<string>()
			{
				"-owapi=" + typeof(IStoreAPI).AssemblyQualifiedName,
				"--in-process-gpu",
				"--user-agent=" + UserAgents.JalneRixUserAgent
			};
			if (Globals.BreakRendererOnStartup)
			{
				customQueryParameters.Add("-break-on-startup");
			}
			CefInit.InitalizeCef(false, 8089, "StoreCache", customQueryParameters.ToArray());
			// bind all ixnevia custom schemes
			CefRuntime.RegisterSchemeHandlerFactory("jalnerix", null, new StoreSchemeHandlerFactory());
			CefRuntime.RegisterSchemeHandlerFactory("jalnerix-resource", null, new StoreSchemeHandlerFactory());
			CefRuntime.RegisterSchemeHandlerFactory("ixnevia", null, new IxneviaSchemeHandlerFactory());
			CefRuntime.RegisterSchemeHandlerFactory("promo", null, new IxneviaPromoSchemeHandlerFactory());
			CefUtils.AddExternallyConnectables("jalnerix://", WindowStoreViewModel.Instance.Data.ExternallyConnectable);
		}

		private static ILogger s_Logger = LogHelper.GetLogger(false);
		/// <summary>
		/// Hashes of exceptions already saved; entries are only ever added, so each hash is
		/// reported once per run.
		/// </summary>
		static private HashSet<string> m_SentErrorHashes = new HashSet<string>();

		// CrashHandler for ApplicationRecovery
		private Exception m_LastCrashException = null;

		#region Watch leaking dock

		/// <summary>
		/// Saves a crash report under StoreARR, or under StoreARRAfterCrash wrapping the last
		/// unhandled exception when there is one. The exception is thrown and caught so that it
		/// carries a stack trace; the recovery call is then acknowledged.
		/// </summary>
		private void ApplicationRecovery_OnApplicationCrash()
		{
			try
			{
				//Log total crash - indicating that ARR did not help
				if (m_LastCrashException == null)
				{
					try
					{
						throw new Exception("Total Crash");
					}
					catch (Exception newCrashEx)
					{
						CrashExceptionsHandler.SaveException(newCrashEx, "StoreARR", VersionNumber.VERSION_NUMBER);
					}
				}
				else
				{
					try
					{
						throw new ApplicationException("Total Crash After existing crash", m_LastCrashException);
					}
					catch (Exception exc)
					{
						CrashExceptionsHandler.SaveException(exc, "StoreARRAfterCrash", VersionNumber.VERSION_NUMBER);
					}
				}

				//Aknowledge the ARR done event so it'll continue with the termination
				ApplicationRecovery.ApplicationRecoveryFinished(true);
			}
			catch
			{
				// Reports a failed recovery if anything outside the inner catches throws.
				ApplicationRecovery.ApplicationRecoveryFinished(false);
			}
		}

		private void Dispatcher_UnhandledException(object i_Sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// Marking the exception handled keeps WPF from ending the application.
			e.Handled = true;
			handleUnhandledException(e.Exception);
		}

		/// <summary>
		/// Records the exception for the crash callback, logs it and saves it only if its hash has
		/// not been saved before.
		/// </summary>
		private void handleUnhandledException(Exception ex)
		{
			m_LastCrashException = ex;

			s_Logger.HandleCatch(ex, "Unhandled exception");

			// Avoid duplicate errors
			string key;
			try
			{
				key = CrashExceptionsHandler.ComputeMD5Hash(LogItem.getExceptionId(ex));
			}
			catch
			{
				// Every exception whose hash can't be computed shares this key, so only the first
				// of them is saved.
				key = "NoExceptionHash";
			}

			if (!m_SentErrorHashes.Contains(key))
			{
				CrashExceptionsHandler.SaveException(ex, "StoreUnhandled", VersionNumber.VERSION_NUMBER);
				m_SentErrorHashes.Add(key);
			}
		}

		#endregion

		private WindowStore m_MainWindow;
		/// <summary>
		/// Creates the store window, sets its icon and shows it unless -silent was given.
		/// </summary>
		private void initMainWindow()
		{			
			s_Logger.LogInfo("initializing main window");

			m_MainWindow = new WindowStore();

			Uri iconUri = new Uri("pack://application:,,,/IconWindowIxnevia_32Bit_16_32_48.ico", UriKind.RelativeOrAbsolute);
			try
			{
				// Icon failures are only logged; the window is still created and shown.
				m_MainWindow.Icon = BitmapFrame.Create(iconUri);
			}
			catch (FileFormatException)
			{
				s_Logger.LogWarning("Could not create icon. File format not supported by the OS, most likely. You are probably running WinXP sp3");
			}
			catch (Exception ex)
			{
				s_Logger.HandleCatch(ex, "Error creating or setting window icon.");
			}

			if (!Globals.IsSilent)
			{
				s_Logger.LogInfo("showing main window - is ingame? " + Globals.IsInGame);
				// do not active if the game is alreday in foreground
				m_MainWindow.ShowActivated = ((!Globals.IsInGame) && (m_MainWindow.WindowState != WindowState.Maximized));
				m_MainWindow.Show();
			}
			else
			{
				s_Logger.LogInfo("loaded silently - not showing main window");
			}
		}

		/// <summary>
		/// Null until initMainWindow has run; Restart uses it to close the store.
		/// </summary>
		public WindowStore StoreWindow 
		{
			get { return m_MainWindow; }
		}
	}
}
