using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json;
using ODKv2API;
using Xilium.CefGlue;

namespace Ixnevia.Cef
{
    /// <summary>
    /// What a browser view gives the script APIs bound to it.
    /// </summary>
    public interface IODKv2APIHost
    {
        CefBrowser Browser { get; }
        object ParentWindow { get; }
        event Action<CefProcessMessage> ProcessMessageReceived;
    }

    /// <summary>
    /// Browser side of a script API object injected under the root name: the renderer's
    /// FunctionCallback calls for its path run its public method of that name; events, properties
    /// and callbacks go back to the renderer as process messages.
    /// </summary>
    public abstract class ODKv2APIHelper<T> where T : class
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        private readonly IODKv2APIHost m_Host;
        private readonly string m_RootName;

        protected ODKv2APIHelper(IBrowserView i_BrowserView, string i_RootName)
        {
            m_Host = (IODKv2APIHost)i_BrowserView;
            m_RootName = i_RootName;
            m_Host.ProcessMessageReceived += onProcessMessageReceived;
        }

        /// <summary>
        /// The object's path under the root ("apps" for JalneRix.apps); the root object has none.
        /// </summary>
        protected virtual string Name
        {
            get { return null; }
        }

        protected T ParentWindow
        {
            get { return (T)m_Host.ParentWindow; }
        }

        protected ILogger Logger
        {
            get { return s_Logger; }
        }

        private string Path
        {
            get { return String.IsNullOrEmpty(Name) ? m_RootName : m_RootName + "." + Name; }
        }

        /// <summary>
        /// Raises the page's event root.(override or Name).name with the argument; an empty
        /// override keeps this object's own path.
        /// </summary>
        public void InvokeEvent(string i_EventName, object i_Arg, string i_HierarchyOverride = null)
        {
            string parentPath = String.IsNullOrEmpty(i_HierarchyOverride) ? Path : m_RootName + "." + i_HierarchyOverride;

            CefProcessMessage message = CefProcessMessage.Create("InvokeEvent");
            message.Arguments.SetString(0, parentPath + "." + i_EventName);
            CefListValue args = CefListValue.Create();
            ODKv2APIMessages.SetValue(args, 0, i_Arg);
            message.Arguments.SetList(1, args);
            ODKv2APIMessages.Send(m_Host, message);
        }

        public void SetProperty(string i_PropertyName, object i_Value)
        {
            CefProcessMessage message = CefProcessMessage.Create("SetProperty");
            message.Arguments.SetString(0, Path + "." + i_PropertyName);
            ODKv2APIMessages.SetValue(message.Arguments, 1, i_Value);
            ODKv2APIMessages.Send(m_Host, message);
        }

        /// <summary>
        /// A script object injected at the top level under this object's Name (not under the root)
        /// is served here too.
        /// </summary>
        private void onProcessMessageReceived(CefProcessMessage i_Message)
        {
            if (i_Message.Name != "FunctionCallback")
            {
                return;
            }

            string objectName = i_Message.Arguments.GetString(0);
            if (objectName != Path && objectName != Name)
            {
                return;
            }

            string methodName = i_Message.Arguments.GetString(1);
            CefListValue args = i_Message.Arguments.GetList(2);

            MethodInfo method = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(mi => mi.Name == methodName && mi.GetParameters().Length >= args.Count);
            if (method == null)
            {
                s_Logger.LogError("Script call to unknown method {0}.{1}", objectName, methodName);
                return;
            }

            try
            {
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    values[i] = i < args.Count ? convertArg(args, i, parameters[i].ParameterType) : parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
                }

                method.Invoke(this, values);
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Script call {0}.{1} failed: {2}", objectName, methodName, ex);
            }
        }

        /// <summary>
        /// Typed the way the renderer writes them: "S_" string (or enum name), "O_" object and "A_"
        /// array as JSON, "F_" the GUID of a page function, "I_" an image's source, plain numbers
        /// and bools; null for anything else.
        /// </summary>
        private object convertArg(CefListValue i_Args, int i_Index, Type i_Type)
        {
            switch (i_Args.GetValueType(i_Index))
            {
                case CefValueType.Bool:
                    return i_Args.GetBool(i_Index);
                case CefValueType.Int:
                    return i_Type == typeof(object) ? i_Args.GetInt(i_Index) : Convert.ChangeType(i_Args.GetInt(i_Index), i_Type);
                case CefValueType.Double:
                    return i_Type == typeof(object) ? i_Args.GetDouble(i_Index) : Convert.ChangeType(i_Args.GetDouble(i_Index), i_Type);
                case CefValueType.String:
                    string typedValue = i_Args.GetString(i_Index);
                    string value = typedValue.Substring(2);
                    switch (typedValue.Substring(0, 2))
                    {
                        case "F_":
                            return new BrowserJSFunctionDescriptor(new Guid(value), m_Host);
                        case "O_":
                        case "A_":
                            return JsonConvert.DeserializeObject(value, i_Type);
                        case "S_":
                            return i_Type.IsEnum ? Enum.Parse(i_Type, value) : value;
                        default:
                            return value;
                    }
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// A page function passed to a script call; Invoke runs it in the renderer with the arguments.
    /// </summary>
    internal sealed class BrowserJSFunctionDescriptor : JSFunctionDescriptor
    {
        private readonly IODKv2APIHost m_Host;

        public BrowserJSFunctionDescriptor(Guid i_Guid, IODKv2APIHost i_Host)
            : base(i_Guid)
        {
            m_Host = i_Host;
        }

        public override void Invoke(params object[] i_Args)
        {
            CefProcessMessage message = CefProcessMessage.Create("AsyncInvokeFunction");
            message.Arguments.SetBinary(0, CefBinaryValue.Create(ID.ToByteArray()));
            CefListValue args = CefListValue.Create();
            for (int i = 0; i < i_Args.Length; i++)
            {
                ODKv2APIMessages.SetValue(args, i, i_Args[i]);
            }
            message.Arguments.SetList(1, args);
            ODKv2APIMessages.Send(m_Host, message);
        }
    }

    internal static class ODKv2APIMessages
    {
        /// <summary>
        /// Before the view has its browser there is no page to send to, and the message is dropped.
        /// </summary>
        internal static void Send(IODKv2APIHost i_Host, CefProcessMessage i_Message)
        {
            CefBrowser browser = i_Host.Browser;
            if (browser != null)
            {
                browser.SendProcessMessage(CefProcessId.Renderer, i_Message);
            }
        }

        /// <summary>
        /// In the form the renderer reads back: strings and enum names as "S_", other numbers as
        /// doubles, arrays as lists of strings, objects as "O_" JSON.
        /// </summary>
        internal static void SetValue(CefListValue i_List, int i_Index, object i_Value)
        {
            if (i_Value == null)
            {
                i_List.SetNull(i_Index);
            }
            else if (i_Value is string || i_Value.GetType().IsEnum)
            {
                i_List.SetString(i_Index, "S_" + i_Value);
            }
            else if (i_Value is bool)
            {
                i_List.SetBool(i_Index, (bool)i_Value);
            }
            else if (i_Value is int)
            {
                i_List.SetInt(i_Index, (int)i_Value);
            }
            else if (i_Value.GetType().IsPrimitive)
            {
                i_List.SetDouble(i_Index, Convert.ToDouble(i_Value));
            }
            else if (i_Value is IEnumerable && !(i_Value is IDictionary) && !(i_Value is Newtonsoft.Json.Linq.JObject))
            {
                CefListValue items = CefListValue.Create();
                int i = 0;
                foreach (object item in (IEnumerable)i_Value)
                {
                    items.SetString(i++, Convert.ToString(item));
                }
                i_List.SetList(i_Index, items);
            }
            else
            {
                i_List.SetString(i_Index, "O_" + JsonConvert.SerializeObject(i_Value));
            }
        }
    }
}
