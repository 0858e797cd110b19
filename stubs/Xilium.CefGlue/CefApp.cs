// Stand-in for CefGlue's application and process handlers, command line and scheme registrar:
// the overridable calls that the runtime (CefRuntime, CefRenderHost) makes.
using System.Collections.Generic;

namespace Xilium.CefGlue
{
    public abstract partial class CefApp
    {
        protected internal virtual void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
        }

        protected internal virtual void OnRegisterCustomSchemes(CefSchemeRegistrar registrar)
        {
        }

        protected internal virtual CefBrowserProcessHandler GetBrowserProcessHandler()
        {
            return null;
        }

        protected internal virtual CefRenderProcessHandler GetRenderProcessHandler()
        {
            return null;
        }
    }

    public abstract partial class CefBrowserProcessHandler
    {
        protected internal virtual void OnBeforeChildProcessLaunch(CefCommandLine commandLine)
        {
        }
    }

    public abstract partial class CefRenderProcessHandler
    {
        protected internal virtual void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
        }

        protected internal virtual void OnContextReleased(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
        }

        protected internal virtual void OnFocusedNodeChanged(CefBrowser browser, CefFrame frame, CefDomNode node)
        {
        }

        protected internal virtual bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return false;
        }
    }

    /// <summary>
    /// "--name" and "--name=value" are switches; anything else is an argument.
    /// </summary>
    public sealed partial class CefCommandLine
    {
        private readonly Dictionary<string, string> m_Switches = new Dictionary<string, string>();
        private readonly List<string> m_Arguments = new List<string>();

        /// <summary>
        /// CEF takes argv[0] as the program and also reads "-name" as a switch; this stub keeps
        /// argv[0] as an ordinary argument and starts a switch only at "--".
        /// </summary>
        internal CefCommandLine(string[] argv)
        {
            foreach (string arg in argv ?? new string[0])
            {
                if (arg.StartsWith("--"))
                {
                    string[] nameAndValue = arg.Substring(2).Split(new[] { '=' }, 2);
                    AppendSwitch(nameAndValue[0], nameAndValue.Length > 1 ? nameAndValue[1] : string.Empty);
                }
                else
                {
                    AppendArgument(arg);
                }
            }
        }

        public static CefCommandLine Create()
        {
            return new CefCommandLine(null);
        }

        public bool HasSwitch(string name)
        {
            return m_Switches.ContainsKey(name);
        }

        public string GetSwitchValue(string name)
        {
            string value;
            m_Switches.TryGetValue(name, out value);
            return value;
        }

        public void AppendSwitch(string name)
        {
            AppendSwitch(name, string.Empty);
        }

        public void AppendSwitch(string name, string value)
        {
            m_Switches[name] = value;
        }

        public void AppendArgument(string value)
        {
            m_Arguments.Add(value);
        }

        public string[] GetArguments()
        {
            return m_Arguments.ToArray();
        }
    }

    public sealed partial class CefSchemeRegistrar
    {
        internal CefSchemeRegistrar()
        {
        }

        /// <summary>
        /// The arguments are ignored and the result is always true, even for a scheme added twice;
        /// CEF returns false when it cannot register the scheme.
        /// </summary>
        public bool AddCustomScheme(string schemeName, bool isStandard, bool isLocal, bool isDisplayIsolated)
        {
            return true;
        }
    }
}
