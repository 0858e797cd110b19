using ODKv2API;
using Xilium.CefGlue;
using System;
using System.Reflection;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.Client.CommonUtils;
using System.Diagnostics;

namespace CEFBrowserProcess
{
    /// <summary>
    /// The same executable serves as the CEF browser process and as every child process CEF spawns;
    /// which role it plays is settled by ExecuteProcess below.
    /// </summary>
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // The resolver is hooked before any CefGlue or API type is touched, so assemblies can
            // be resolved while loading the runtime and the handlers.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            // Each startup failure returns its own exit code: 1 for a missing native library, 2
            // for a CEF runtime error, 3 for anything else.
            try
            {
                // load libcef dynamically, all the bitness checks are the responsbility of the caller now
                CefRuntime.Load();
            }
            catch (DllNotFoundException ex)
            {
                logExceptionToDisk(ex);
                // load failure of CefRuntime may happend due to invalid application setup (missing dependency or compoent of the redist)
                return 1;
            }
            catch (CefRuntimeException ex)
            {
                logExceptionToDisk(ex);
                // load failure of CefRuntime may happend due to invalid application setup (missing dependency or compoent of the redist)
                return 2;
            }
            catch(Exception ex)
            {
                logExceptionToDisk(ex);
                return 3;
            }

            var mainArgs = new CefMainArgs(args);
            var app = new IxneviaCefApp(false);

            // This must run before ExecuteProcess, because a child process does all its work
            // inside that call.
            app.InitRenderProcessHandler(args);

            int result;
            try
            {
                // ExecuteProcess returns -1 only in the browser process; in a child it runs the
                // child to completion and returns the child's exit code.
                result = CefRuntime.ExecuteProcess(mainArgs, app);
                if (result != -1)
                {
                    // child process execution complete
                    return result;
                }
            }
            catch (Exception ex)
            {
                logExceptionToDisk(ex);
                // 999 marks a failure while a child process was running.
                return 999;
            }

            // These settings are reached only by the browser process, after the child-process
            // return above.
            var settings = new CefSettings
            {
                SingleProcess = false,
                CachePath = Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "BrowserCache"),
                MultiThreadedMessageLoop = false,
                LogSeverity = CefLogSeverity.Warning,
                UncaughtExceptionStackSize = 20,
            };

            try
            {
                CefRuntime.Initialize(mainArgs, settings, app, IntPtr.Zero);
            }
            catch (CefRuntimeException ex)
            {
                logExceptionToDisk(ex);
                // cef possibly don't match with wrapper
                return 4;
            }
            
            
            try
            {
                // Run the message loop. This will block until Quit is called.
                CefRuntime.RunMessageLoop();
                CefRuntime.Shutdown();
            }
            catch(Exception ex)
            {
                logExceptionToDisk(ex);
            }
            logExceptionToDisk(new Exception("Shouldn't have gotten this far"));
            return 0;
        }

        private static void logExceptionToDisk(Exception ex)
        {
            // One file per process id keeps concurrent CEF processes from overwriting each other.
            // Each call replaces the whole file, so only the last exception is kept, and the Log
            // folder must already exist.
            string fileName = Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "Log\\BrowserCrash_" + Process.GetCurrentProcess().Id + ".log");
            File.WriteAllText(fileName, ex.ToString());
        }

        /// <summary>
        /// Tries "&lt;simple name&gt;.exe" relative to the current directory, then the full
        /// requested name as a path. Returning null lets the load fail.
        /// </summary>
        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string requestedAssembly = args.Name;

            string[] splitted = requestedAssembly.Split(',');

            // try with exe extention
            FileInfo afi = new FileInfo(splitted[0] + ".exe");

            if (afi.Exists)
            {           
                return Assembly.LoadFrom(afi.FullName);
            }

            // try to resolve with staright 'as is'
            afi = new FileInfo(args.Name);
            if (afi.Exists)
            {
                return Assembly.LoadFrom(afi.FullName);
            }

            // Only a debugger already attached stops here; a lookup that fails, such as a satellite
            // resource assembly's, must not stall the process with a prompt.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            return null;
        }
    }
}
