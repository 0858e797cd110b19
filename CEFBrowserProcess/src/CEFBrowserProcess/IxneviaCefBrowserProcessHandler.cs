/*
 * Adjusts the command line of each child process that CEF launches: it adds the shared parameters
 * plus ExtraParameters, and adds a plugin startup dialog switch when BreakOnPluginStartup is set.
 */
using Xilium.CefGlue;

namespace CEFBrowserProcess
{
    internal class IxneviaCefBrowserProcessHandler : CefBrowserProcessHandler
    {
        public bool BreakOnPluginStartup { get; set; }
        public string[] ExtraParameters { get; set; }

        protected override void OnBeforeChildProcessLaunch(CefCommandLine commandLine)
        {
            IxneviaCefApp.ApplyCefCommandLineParameters(commandLine, ExtraParameters, true);

            // The flag is read at each launch, so changing it affects only child processes
            // launched afterward.
            if (this.BreakOnPluginStartup)
                commandLine.AppendArgument("-plugin-startup-dialog");

            base.OnBeforeChildProcessLaunch(commandLine);
        }
    }
}
