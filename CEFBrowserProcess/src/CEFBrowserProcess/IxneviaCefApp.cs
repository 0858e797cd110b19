/*
 * Supplies CEF with one render-process handler and one browser-process handler, both created with
 * the app, and adjusts each command line CEF hands to OnBeforeCommandLineProcessing. The
 * constructor copies the startup-break flag and the extra parameters onto the browser-process
 * handler. Those parameters are later applied to every processed command line, together with a
 * fixed set of switches that only the parent process gets. InitRenderProcessHandler has to run
 * before CEF starts, since it scans the process arguments to break into a debugger and to register
 * API types on the render handler. Three custom schemes are registered, all with the same flag
 * values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xilium.CefGlue;
using System.Linq;

namespace CEFBrowserProcess 
{
    public class IxneviaCefApp : CefApp
    {
        /// <summary>
        /// Both handlers are created once, and the same instances are returned every time CEF asks,
        /// so types registered by InitRenderProcessHandler stay visible to CEF.
        /// </summary>
        private IxneviaCefRenderProcessHandler m_RenderProcessHandler = new IxneviaCefRenderProcessHandler();
        private IxneviaCefBrowserProcessHandler m_BrowserProcessHandler = new IxneviaCefBrowserProcessHandler(); 

        public IxneviaCefApp(bool i_BreakOnPluginStartup = false, string[] i_ExtraParameters = null)
        {
            m_BrowserProcessHandler.BreakOnPluginStartup = i_BreakOnPluginStartup;
            // ExtraParameters may stay null; ApplyCefCommandLineParameters then adds only its
            // built-in parent switches.
            m_BrowserProcessHandler.ExtraParameters = i_ExtraParameters;
        }

        protected override CefRenderProcessHandler GetRenderProcessHandler()
        {
            return m_RenderProcessHandler;
        }

        protected override CefBrowserProcessHandler GetBrowserProcessHandler()
        {
            return m_BrowserProcessHandler;
        }

        public void InitRenderProcessHandler(string[] i_Args)
        {
            foreach(string currentArg in i_Args)
            {
                // This switch is matched ignoring case, while the -owapi= prefix below uses the
                // default StartsWith comparison, so its case must match.
                if(currentArg.Equals("-break-on-startup", StringComparison.OrdinalIgnoreCase))
                {
                    if(Debugger.IsAttached)
                    {
                        //if a debugger is already attached, signal a break
                        Debugger.Break();
                    }
                    else
                    {
                        //otherwise, make the OS launch debugger and let us debug this process
                        Debugger.Launch();
                    }
                }

                if(currentArg.StartsWith("-owapi="))
                {
                    // An argument such as "-owapi=Some.Type, SomeAssembly" yields "Some.Type,
                    // SomeAssembly" for Type.GetType. Each such argument registers one type, so
                    // several may be given.
                    var className = currentArg.Substring("-owapi=".Length);
                    // resolve the type that contains the ODK API implementation
                    var apiType = Type.GetType(className);
                    m_RenderProcessHandler.RegisterAPIForInjection(apiType);
                }
            }
        }

        protected override void OnRegisterCustomSchemes(CefSchemeRegistrar registrar)
        {
            registrar.AddCustomScheme("ixnevia", true, false, false);
            registrar.AddCustomScheme("ixnevia-extension", true, false, false);
            registrar.AddCustomScheme("folder", true, false, false);

        }

        protected override void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
            // An empty processType marks the parent browser process; any other value, e.g.
            // "renderer", skips the parent-only switches.
            ApplyCefCommandLineParameters(commandLine, m_BrowserProcessHandler.ExtraParameters, !String.IsNullOrEmpty(processType));
        }

        public static void ApplyCefCommandLineParameters(CefCommandLine commandLine, string[] i_ExtraParameters, bool i_IsChildProcess = false)
        {
            if (!i_IsChildProcess)  // these switches are applied only for the parent process
            {
                commandLine.AppendSwitch("disable-gpu-compositing");
                commandLine.AppendSwitch("off-screen-rendering-enabled");
                commandLine.AppendSwitch("off-screen-frame-rate", "60"); // 60FPS
                commandLine.AppendSwitch("enable-media-stream");
                commandLine.AppendSwitch("locales-dir-path", Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Locales"));
                commandLine.AppendSwitch("enable-npapi");
                commandLine.AppendSwitch("process-per-site");
            }

            if (i_ExtraParameters != null)
            {
                foreach (string param in i_ExtraParameters)
                {
                    if (param.StartsWith("--"))
                    {
                        // "--name=value" becomes a switch with a value, and "--name" alone becomes
                        // a bare switch. "--a=b=c" splits into three parts and is dropped by the
                        // count check.
                        string currentSwitchAndValue = param.Substring(2);
                        if (currentSwitchAndValue.Contains("="))
                        {
                            var splitted = currentSwitchAndValue.Split('=');
                            // HasSwitch makes earlier switches win. In the parent,
                            // "--off-screen-frame-rate=30" is ignored because the value 60 was
                            // already appended above.
                            if (splitted.Count() == 2 && !commandLine.HasSwitch(splitted[0]))
                            {
                                commandLine.AppendSwitch(splitted[0], splitted[1]);
                            }
                        }
                        else if (!commandLine.HasSwitch(currentSwitchAndValue))
                        {
                            commandLine.AppendSwitch(currentSwitchAndValue);
                        }
                    }
                    else if( param.StartsWith("-") && !commandLine.GetArguments().Contains(param))
                    {
                        commandLine.AppendArgument(param);
                    }
                }
            }
        }
    }
}
