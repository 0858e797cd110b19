/*
 * Runs in the CEF render process and exposes .NET API interfaces to page JavaScript by reflecting
 * over their properties, methods and events and building matching V8 objects. When a V8 context is
 * created, the frame is recorded in a per-browser frame set, a per-frame Handlers entry is
 * ensured, and interfaces are injected according to the page URL's scheme and host, plus any types
 * registered for injection. Objects are built by getOrCreateObject, whose GenericCefObjectAccessor
 * instances hold child values and the permissions each one needs, checked against the browser's
 * permission flags. Process messages from the browser process then set properties, add methods,
 * run script, fire events and invoke callbacks, found through the frame's Handlers by path or
 * Guid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using ODKv2API;

using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.CommonUtils.Logging;

using Xilium.CefGlue;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TalneLia;

namespace CEFBrowserProcess
{
    /// <summary>
    /// Render-process handler that builds the injected JavaScript API for each frame context and
    /// answers process messages. Static maps are keyed by browser identifier and shared by all
    /// instances; the per-frame Handlers map belongs to this instance.
    /// </summary>
    internal class IxneviaCefRenderProcessHandler : CefRenderProcessHandler
    {
        /// <summary>
        /// Read by GenericCefObjectAccessor.Get. While false, a missing permission only produces a
        /// one-time console warning per object instead of a JavaScript exception.
        /// </summary>
        internal static readonly bool ENABLE_PERMISSIONS = false;

        /// <summary>
        /// Identifiers of the frames of each browser that currently have a live V8 context; filled
        /// in OnContextCreated, emptied in OnContextReleased, and used to fan out events and
        /// callbacks to every frame.
        /// </summary>
        internal static Dictionary<int, HashSet<long>> s_BrowserIdsToFrameIdLists = new Dictionary<int, HashSet<long>>();
        internal static Dictionary<int, List<string>> s_BrowserIdsToExtraDLLs = new Dictionary<int, List<string>>();
        /// <summary>
        /// Permission flags per browser, set by the "Permissions" message. A browser with no entry
        /// reads as the default value, which the permission checks treat as having no permissions.
        /// </summary>
        internal static Dictionary<int, Permissions> s_BrowserToPermissions = new Dictionary<int, Permissions>();

        /// <summary>
        /// Per-frame registry of method handlers, event handlers and Guid-keyed callbacks. Entries
        /// are created in OnContextCreated and kept after the context is released, so a reloaded
        /// frame reuses its entry.
        /// </summary>
        internal Dictionary<long, Handlers> m_HandlersByFrameId = new Dictionary<long, Handlers>();

        private HashSet<object> m_extraDllTargets = new HashSet<object>();

        /// <summary>
        /// Interfaces added through RegisterAPIForInjection; each is injected into every new
        /// context after the scheme-based APIs.
        /// </summary>
        private List<Type> m_TypesForInjection = new List<Type>();


        /// <summary>
        /// Attached to every V8 object made by getOrCreateObject so that C# can reach the object's
        /// accessor and read its stored children directly.
        /// </summary>
        private class ObjectAccessorUserData : CefUserData
        {
            public GenericCefObjectAccessor Accessor
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Backs the injected objects: child values live in m_Values rather than on the V8 object,
        /// and m_Permissions records the flags each child needs. Script writes through Set are
        /// accepted and discarded, so members cannot be replaced from JavaScript.
        /// </summary>
        private class GenericCefObjectAccessor : CefV8Accessor
        {
            private Dictionary<string, CefV8Value> m_Values = new Dictionary<string, CefV8Value>();
            private Dictionary<string, Permissions> m_Permissions = new Dictionary<string, Permissions>();

            /// <summary>
            /// Called by V8 when script reads a property. An unknown name returns true with an
            /// exception message, which makes the read throw in JavaScript.
            /// </summary>
            protected override bool Get(string name, CefV8Value obj, out CefV8Value returnValue, out string exception)
            {
                if (!m_Values.TryGetValue(name, out returnValue))
                {
                    exception = String.Format("Property '{0}' not found.", name);
                    return true;
                }

                Permissions requiredPermissions;
                if (m_Permissions.TryGetValue(name, out requiredPermissions))
                {
                    // A child needs a permission only if its flags are not None, and it is granted
                    // when any of its flags is also in BrowserPermissions. For example, flags A|B
                    // against browser flags B passes, while flags A against None fails.
                    if (requiredPermissions != Permissions.None && (requiredPermissions & BrowserPermissions) == Permissions.None)
                    {
                        string message = String.Format("The property '{0}.{1}' requires the {2} permission.",
                            Path, name, requiredPermissions);

                        // Because ENABLE_PERMISSIONS is a readonly false, the else branch is the
                        // one taken: the value is still returned and the denial only warns.
                        if (IxneviaCefRenderProcessHandler.ENABLE_PERMISSIONS)
                        {
                            exception = message;
                            returnValue = null;
                            return true;
                        }
                        else
                        {
                            // The warning goes out at most once per accessor, through the frame
                            // captured when the object was built; later denied reads on the same
                            // object stay silent.
                            if (Frame != null && !m_WarningDisplayed)
                            {
                                Frame.ExecuteJavaScript("console.warn(\"" + message + "\");", null, 0);
                                m_WarningDisplayed = true;
                            }
                        }
                    }
                }

                exception = null;
                return true;
            }

            private bool m_WarningDisplayed = false;

            /// <summary>
            /// Ignores every write from script while reporting success, so assignments fail
            /// silently instead of throwing.
            /// </summary>
            protected override bool Set(string name, CefV8Value obj, CefV8Value value, out string exception)
            {
                exception = null;
                return true;
            }

            protected virtual void OnUncaughtException(CefBrowser browser, CefFrame frame, CefV8Context context, CefV8Exception exception, CefV8StackTrace stackTrace)
            {
                try
                {
                    StringBuilder report = new StringBuilder("{");

                    report.Append("\"Browser\": { \"HasDocument\": \"").Append(browser.HasDocument).Append("\",");
                    report.Append("\"Identifier\": \"").Append(browser.Identifier).Append("\",");
                    report.Append("\"IsLoading\": \"").Append(browser.IsLoading).Append("\",");
                    report.Append("\"IsPopup\": \"").Append(browser.IsPopup).Append("\",");
                    report.Append("\"FocusedFrameUrl\": \"").Append(browser.GetFocusedFrame().Url).Append("\" },");

                    report.Append("\"Frame\": { \"Identifier\": \"").Append(frame.Identifier).Append("\",");
                    report.Append("\"IsFocused\": \"").Append(frame.IsFocused).Append("\",");
                    report.Append("\"IsMain\": \"").Append(frame.IsMain).Append("\",");
                    report.Append("\"IsValid\": \"").Append(frame.IsValid).Append("\",");
                    report.Append("\"Name\": \"").Append(frame.Name).Append("\",");
                    if (frame.Parent != null)
                    {
                        report.Append("\"ParentName\": \"").Append(frame.Parent.Name).Append("\",");
                    }
                    report.Append("\"Url\": \"").Append(frame.Url).Append("\" },");

                    report.Append("\"Context\": { \"IsValid\": \"").Append(context.IsValid).Append("\" },");

                    report.Append("\"Exception\": { \"EndColumn\": \"").Append(exception.EndColumn).Append("\" },");
                    report.Append("\"EndPosition\": \"").Append(exception.EndPosition).Append("\" },");
                    report.Append("\"LineNumber\": \"").Append(exception.LineNumber).Append("\" },");
                    report.Append("\"Message\": \"").Append(exception.Message).Append("\" },");
                    report.Append("\"ScriptResourceName\": \"").Append(exception.ScriptResourceName).Append("\" },");
                    report.Append("\"SourceLine\": \"").Append(exception.SourceLine).Append("\" },");
                    report.Append("\"StartColumn\": \"").Append(exception.StartColumn).Append("\" },");
                    report.Append("\"StartPosition\": \"").Append(exception.StartPosition).Append("\" } },");

                    report.Append("\"StackTrace\": { ");
                    for (int frameIndex = 0; frameIndex < stackTrace.FrameCount; frameIndex++)
                    {
                        CefV8StackFrame stackFrame = stackTrace.GetFrame(frameIndex);

                        report.Append("\"Frame ").Append(frameIndex + 1).Append("\": { ");
                        report.Append("\"Column\": \"").Append(stackFrame.Column).Append("\",");
                        report.Append("\"FunctionName\": \"").Append(stackFrame.FunctionName).Append("\",");
                        report.Append("\"IsConstructor\": \"").Append(stackFrame.IsConstructor).Append("\",");
                        report.Append("\"IsEval\": \"").Append(stackFrame.IsEval).Append("\",");
                        report.Append("\"IsValid\": \"").Append(stackFrame.IsValid).Append("\",");
                        report.Append("\"LineNumber\": \"").Append(stackFrame.LineNumber).Append("\",");
                        report.Append("\"ScriptName\": \"").Append(stackFrame.ScriptName).Append("\",");
                        report.Append("\"ScriptNameOrSourceUrl\": \"").Append(stackFrame.ScriptNameOrSourceUrl).Append("\" }");

                        if (frameIndex < stackTrace.FrameCount - 1)
                        {
                            report.Append(",");
                        }
                    }
                    report.Append(" } }");

                    CrashExceptionsHandler.SaveException(new Exception(report.ToString()), "CefRender", VersionNumber.VERSION_NUMBER, null, null, null, "", null);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Dotted path of the object this accessor backs, used in permission messages and as
            /// the object's ToString.
            /// </summary>
            public string Path
            {
                get;
                set;
            }

            /// <summary>
            /// Snapshot of the browser's permissions taken when the object was created; a later
            /// "Permissions" message does not change it for existing objects.
            /// </summary>
            public Permissions BrowserPermissions
            {
                get;
                set;
            }

            /// <summary>
            /// Frame used to print permission warnings to the console; may be null, in which case
            /// no warning is printed.
            /// </summary>
            public CefFrame Frame
            {
                get;
                set;
            }

            /// <summary>
            /// Called from C# (not by V8) to store a child object and its required permissions; a
            /// second call with the same name replaces both.
            /// </summary>
            public void Set(string name, CefV8Value value, Permissions permissions)
            {
                m_Values[name] = value;
                m_Permissions[name] = permissions;
            }

            /// <summary>
            /// Direct lookup without permission checks or exceptions; returns null when the name is
            /// unknown.
            /// </summary>
            public CefV8Value Get(string name)
            {
                CefV8Value value;
                m_Values.TryGetValue(name, out value);
                return value;
            }

            public override string ToString()
            {
                return Path;
            }
        }

        public IxneviaCefRenderProcessHandler()
        {

        }

        /// <summary>
        /// Order matters here: the frame is registered and its Handlers ensured before any
        /// injection, because setCustomMethod and addEvent only record their handlers when the
        /// frame already has a Handlers entry; without it events and callbacks sent later could not
        /// be routed to this frame.
        /// </summary>
        protected override void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            CefV8Value global = context.GetGlobal();

            // If the page has a chrome object, its app property is replaced with an empty
            // read-only accessor object, so reads of unknown members throw.
            CefV8Value chrome = global.GetValue("chrome");
            if (chrome != null && !chrome.IsUndefined)
            {

                GenericCefObjectAccessor accessor = new GenericCefObjectAccessor();
                chrome.SetValue("app", CefV8Value.CreateObject(accessor), CefV8PropertyAttribute.ReadOnly);
            }

            HashSet<long> frameIdsList = getBrowserFrames(browser);
            frameIdsList.Add(frame.Identifier);
            ensureFrameHandlers(frame);

            {
                string url = frame.Url;

                if (!String.IsNullOrEmpty(url))
                {
                    // Trusted pages are chosen by scheme: the two ixnevia schemes match
                    // case-insensitively, and https pages qualify only for the hosts accepted by
                    // isAllowedWebUri.
                    Uri uri = new Uri(frame.Url);

                    if (uri.Scheme.Equals("ixnevia", StringComparison.InvariantCultureIgnoreCase) ||
                        uri.Scheme.Equals("ixnevia-extension", StringComparison.InvariantCultureIgnoreCase) ||
                        isAllowedWebUri(uri))
                    {
                        // The five APIs are injected in sequence; an exception from one stops the
                        // rest of this group and is discarded, and injection continues below.
                        try
                        {

                            InjectAPI(context, "ixnevia", typeof(IIxneviaAPI));
                            InjectAPI(context, "IxneviaExtensions", typeof(IIxneviaExtensions_Internal));
                            InjectAPI(context, "IxneviaGamesStore", typeof(IIxneviaGamesStore));
                            InjectAPI(context, "_IxneviaMarketplace", typeof(IIxneviaMarketplace));
                            InjectAPI(context, "iWolf", typeof(IIWolfAPI));
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    // This scheme comparison is case-sensitive, unlike the checks above, and
                    // applies independently of them.
                    if (uri.Scheme == "promo")
                    {
                        InjectAPI(context, "IxneviaPromotions", typeof(IIxneviaPromotions));
                    }
                }
            }

            try
            {
                // Each registered type is injected under the name from its first InjectedName
                // attribute, or under its plain type name when it has none.
                foreach (Type apiType in m_TypesForInjection)
                {
                    IxneVia.BL.Interfaces.ODKv2.InjectedNameAttribute[] customAttributes =
                        (IxneVia.BL.Interfaces.ODKv2.InjectedNameAttribute[])apiType.GetCustomAttributes(typeof(IxneVia.BL.Interfaces.ODKv2.InjectedNameAttribute), false);
                    string injectedName = apiType.Name;
                    if (customAttributes != null && customAttributes.Length > 0)
                    {
                        injectedName = customAttributes[0].Name;
                    }

                    InjectAPI(context, injectedName, apiType);
                }
            }
            catch (Exception ex)
            {

            }
            // Injected for every context that reaches this point, whatever the URL.
            InjectAPI(context, "ixneviacommon", typeof(IIxneviaCommon));
        }

        /// <summary>
        /// Accepts only https URLs whose host equals one of a fixed set of names or ends with a dot
        /// followed by the first of them, so a subdomain of that first host matches while a name
        /// that merely ends with its text does not.
        /// </summary>
        private bool isAllowedWebUri(Uri uri)
        {
            if (uri.Scheme != "https")
            {
                return false;
            }
            return uri.Host == "vendor.example" || uri.Host.EndsWith(".vendor.example") || uri.Host == "games.partner.example" || uri.Host == "games.partner-dev.example";
        }

        /// <summary>
        /// Returns the live frame set for the browser, creating and storing an empty one on first
        /// use, so callers always get a set they can modify.
        /// </summary>
        private static HashSet<long> getBrowserFrames(CefBrowser browser)
        {
            HashSet<long> frameIdsList = null;
            if (!s_BrowserIdsToFrameIdLists.TryGetValue(browser.Identifier, out frameIdsList))
            {
                frameIdsList = new HashSet<long>();
                s_BrowserIdsToFrameIdLists.Add(browser.Identifier, frameIdsList);
            }
            return frameIdsList;
        }

        /// <summary>
        /// Creates the object at path (all intermediate objects included), then fills it with the
        /// type's properties, methods and events. With an empty path the members are placed
        /// directly on the global object.
        /// </summary>
        private void InjectAPI(CefV8Context context, string path, Type type, object target = null)
        {
            //Ensure object exists
            if (!String.IsNullOrEmpty(path))
            {
                getOrCreateObject(path, context);
            }

            injectProperties(context, path, type);

            injectMethods(context, path, type);

            injectEvents(context, path, type, target);
        }

        private void injectProperties(CefV8Context context, string path, Type type)
        {
            // Only properties declared on this type itself are taken; inherited interface members
            // are not included.
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            foreach (PropertyInfo pi in properties)
            {
                // Permissions from RequiredPermissions on the property; used only when the
                // property becomes a nested object.
                Permissions permissions = getMemberPermissions(pi);

                string propertyAbsolutePath;
                if (!String.IsNullOrEmpty(path))
                {
                    propertyAbsolutePath = path + "." + pi.Name;
                }
                else
                {
                    propertyAbsolutePath = pi.Name;
                }

                if (!pi.PropertyType.IsEnum)
                {
                    // Primitive and string properties become plain values on the parent object:
                    // getWorkObject walks to the object holding the last segment, e.g.
                    // "ixnevia.Version" leaves global pointing at ixnevia and Version is then set
                    // there, starting from the DefaultValue attribute if present or undefined
                    // otherwise.
                    if (pi.PropertyType.IsPrimitive || pi.PropertyType == typeof(string))
                    {
                        CefV8Value global = context.GetGlobal();

                        GenericCefObjectAccessor primitiveObjectAccessor;
                        getWorkObject(propertyAbsolutePath, ref global, out primitiveObjectAccessor);

                        DefaultValueAttribute defaultValueAttribute = (DefaultValueAttribute)Attribute.GetCustomAttribute(pi, typeof(DefaultValueAttribute));
                        if (defaultValueAttribute != null)
                        {
                            object defaultValue = defaultValueAttribute.Value;
                            CefV8Value defValue = CefFunc.ConvertAndSetValue(defaultValue, null);
                            global.SetValue(pi.Name, defValue, CefV8PropertyAttribute.None);
                        }
                        else
                        {
                            global.SetValue(pi.Name, CefV8Value.CreateUndefined(), CefV8PropertyAttribute.None);
                        }
                    }
                    else if (pi.PropertyType.IsArray)
                    {
                        // Array properties start as an empty JavaScript array on their parent.
                        CefV8Value global = context.GetGlobal();

                        GenericCefObjectAccessor primitiveObjectAccessor;
                        getWorkObject(propertyAbsolutePath, ref global, out primitiveObjectAccessor);

                        global.SetValue(pi.Name, CefV8Value.CreateArray(0), CefV8PropertyAttribute.None);
                    }
                    else
                    {
                        // Any other non-enum type becomes a nested accessor object carrying the
                        // property's permissions, and its own members are injected recursively
                        // under the longer path.
                        getOrCreateObject(propertyAbsolutePath, context, permissions);
                        InjectAPI(context, propertyAbsolutePath, pi.PropertyType);
                    }
                }

                // Runs for every property, enum-typed ones included, so enums named by RelatedType
                // attributes get injected even though enum properties themselves get no value.
                ensureRelatedTypesInjected(path, context, pi);
            }
        }

        private static bool checkPermissions(CefV8Context context, MemberInfo mi)
        {
            RequiredPermissionsAttribute requiredPermissionsAttribute = (RequiredPermissionsAttribute)Attribute.GetCustomAttribute(mi, typeof(RequiredPermissionsAttribute));
            if (requiredPermissionsAttribute != null)
            {
                int browserId = context.GetBrowser().Identifier;
                Permissions permissions;
                s_BrowserToPermissions.TryGetValue(browserId, out permissions);

                return (requiredPermissionsAttribute.Permissions & permissions) != Permissions.None;
            }

            return true;
        }

        private void injectMethods(CefV8Context context, string path, Type type)
        {
            // Every public instance method declared on the type becomes a function on the object
            // at path, each bound to this context's frame.
            MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            CefFrame frame = context.GetFrame();

            //Methods
            foreach (MethodInfo mi in methods)
            {
                string methodPath;
                if (!String.IsNullOrEmpty(path))
                {
                    methodPath = path + "." + mi.Name;
                }
                else
                {
                    methodPath = mi.Name;
                }

                setCustomMethod(frame, methodPath, context, mi);
            }
        }

        /// <summary>
        /// Unlike properties and methods, events are collected with GetEvents, so public events
        /// inherited by the type are included too.
        /// </summary>
        private void injectEvents(CefV8Context context, string path, Type type, object target = null)
        {
            EventInfo[] events = type.GetEvents();
            foreach (EventInfo ei in events)
            {
                Permissions permissions = getMemberPermissions(ei);

                string eventAbsolutePath;
                if (!String.IsNullOrEmpty(path))
                {
                    eventAbsolutePath = path + "." + ei.Name;
                }
                else
                {
                    eventAbsolutePath = ei.Name;
                }

                // Each event becomes a read-only, non-deletable object at its absolute path,
                // holding the same permissions as the event member.
                addEvent(eventAbsolutePath, context, permissions);

                // When a .NET target is supplied, its event is forwarded to the JavaScript event
                // object of this frame and path through an InjectedTargetEventHandler.
                if (target != null)
                {
                    InjectedTargetEventHandler eventHandler = new InjectedTargetEventHandler(this, context.GetFrame().Identifier, eventAbsolutePath);
                    ei.AddEventHandler(target, new Action<object[]>(eventHandler.handleInjectedTargetEvent));
                }
            }
        }

        /// <summary>
        /// Builds the event object and attaches the frame's EventCefFunctionHandler for that path,
        /// reusing an existing handler for the same path so that InvokeEvent can find it later by
        /// path.
        /// </summary>
        private void addEvent(string eventPath, CefV8Context context, Permissions permissions)
        {
            CefV8Value eventObject = getOrCreateObject(eventPath, context, permissions, CefV8PropertyAttribute.ReadOnly | CefV8PropertyAttribute.DontDelete);

            EventCefFunctionHandler eventFunctionHandler;

            Handlers handlers;
            CefFrame frame = context.GetFrame();
            // Frames without a Handlers entry get the bare object but no handler, so events sent
            // to them are not delivered.
            if (m_HandlersByFrameId.TryGetValue(frame.Identifier, out handlers))
            {
                if (!handlers.EventMethodHandlers.TryGetValue(eventPath, out eventFunctionHandler))
                {
                    eventFunctionHandler = new EventCefFunctionHandler(eventPath);
                    handlers.EventMethodHandlers.Add(eventPath, eventFunctionHandler);
                }

                EventCefFunctionHandler.fillEventObject(eventObject, eventFunctionHandler);
            }
        }

        /// <summary>
        /// Clears the frame's handlers but keeps its Handlers entry for reuse, and removes the
        /// frame from the browser's live set so events and callbacks are no longer sent to it.
        /// </summary>
        protected override void OnContextReleased(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            Handlers handlers;
            if (m_HandlersByFrameId.TryGetValue(frame.Identifier, out handlers))
            {
                handlers.Clear();
            }

            HashSet<long> frameIdsList = getBrowserFrames(browser);

            frameIdsList.Remove(frame.Identifier);
        }

        /// <summary>
        /// A new frame gets a fresh Handlers; a known frame identifier keeps its existing Handlers,
        /// which is pointed at the new frame object.
        /// </summary>
        private void ensureFrameHandlers(CefFrame frame)
        {
            Handlers handlers;
            if (!m_HandlersByFrameId.TryGetValue(frame.Identifier, out handlers))
            {
                m_HandlersByFrameId.Add(frame.Identifier, new Handlers(frame, this));
            }
            else
            {
                handlers.SetFrame(frame, this);
            }
        }


        /// <summary>
        /// Messages recognised by HandleMessage are consumed here; all others go to the base
        /// handler.
        /// </summary>
        protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            if (HandleMessage(browser, message) == true)
            {
                return true;
            }

            return base.OnProcessMessageReceived(browser, sourceProcess, message);
        }

        /// <summary>
        /// Dispatches by message name; returns true for every listed name, whatever the handler
        /// then does, and false for unknown names.
        /// </summary>
        private bool HandleMessage(CefBrowser browser, CefProcessMessage message)
        {
            switch (message.Name)
            {
                case "SetProperty":
                    this.setProperty(browser, message);
                    return true;

                case "CreateObject":
                    createObject(browser, message);
                    return true;

                case "SetCustomMethod":
                    setCustomMethod(browser.GetMainFrame(), message);
                    return true;

                case "ExecuteJavascript":
                    ExecuteJavascript(browser, message);
                    return true;

                case "AsyncInvokeFunction":
                    AsyncInvokeFunction(browser, message);
                    return true;

                case "InvokeEvent":
                    InvokeEvent(browser, message);
                    return true;

                case "LookForFavicon":
                    LookForFavicon(browser);
                    return true;
                case "CheckForFlash":
                    CheckForFlashExistance(browser, message);
                    return true;

                case "Permissions":
                    SetPermissions(browser, message);
                    return true;
                case "GetServiceCallback":
                    GetServiceAndCallBack(browser, message);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Argument 0 is an int cast to the Permissions flags; the value replaces any earlier one
        /// and only affects objects built afterwards, since accessors copy it at creation.
        /// </summary>
        private void SetPermissions(CefBrowser browser, CefProcessMessage message)
        {
            Permissions permissions = (Permissions)message.Arguments.GetInt(0);
            s_BrowserToPermissions[browser.Identifier] = permissions;
        }

        /// <summary>
        /// JSON shape of a service description: "class" is the type name, "file" the assembly path
        /// and "hwnd" an optional native window handle.
        /// </summary>
        private class ServiceObjectData
        {
            [JsonProperty("class")]
            public string Type { get; set; }
            [JsonProperty("file")]
            public string AssemblyFile { get; set; }
            [JsonProperty("hwnd")]
            public int NativeWindowHandle { get; set; }
        }

        /// <summary>
        /// Argument 0 must be 16 bytes forming the callback Guid; argument 1 is a list whose first
        /// string is the object name and second the JSON description, each with its first two
        /// characters dropped before use.
        /// </summary>
        private void GetServiceAndCallBack(CefBrowser browser, CefProcessMessage message)
        {
            byte[] bytes = message.Arguments.GetBinary(0).ToArray();
            Guid guid = new Guid(bytes);

            CefFunc cppFunc;

            CefListValue argsList = message.Arguments.GetList(1);
            string objectName = argsList.GetString(0).Substring(2);

            string serviceObjectJSON = argsList.GetString(1).Substring(2);

            ServiceObjectData serviceObjectData = JsonConvert.DeserializeObject<ServiceObjectData>(serviceObjectJSON);


            HashSet<long> frameIdsList = getBrowserFrames(browser);

            CefV8Value callbackObject = null;

            // The service object and its result wrapper are always built in the main frame's
            // context; if that context cannot be entered, callbackObject stays null and callbacks
            // receive null.
            CefFrame frame = browser.GetMainFrame();
            CefV8Context context = frame.V8Context;
            if (context.Enter())
            {
                try
                {
                    GenericCefObjectAccessor accessor = new GenericCefObjectAccessor();
                    callbackObject = CefV8Value.CreateObject(accessor);

                    // The wrapper passed to callbacks carries status "success" and the service
                    // object under the requested name, both read-only.
                    callbackObject.SetValue("status", CefV8Value.CreateString("success"), CefV8PropertyAttribute.ReadOnly);

                    CefV8Value newObject = createNewServiceObject(serviceObjectData, accessor);

                    callbackObject.SetValue(objectName, newObject, CefV8PropertyAttribute.ReadOnly);
                }
                finally
                {
                    context.Exit();
                }
            }

            // Every live frame of the browser is checked, and each frame that registered a
            // callback under this Guid through setFunctionCallback receives the same wrapper
            // object.
            foreach (long frameId in frameIdsList)
            {
                Handlers handlers;
                if (m_HandlersByFrameId.TryGetValue(frameId, out handlers))
                {
                    if (handlers.FunctionCallbacks.TryGetValue(guid, out cppFunc))
                    {
                        cppFunc.Execute(new CefV8Value[] { callbackObject });
                    }
                }
            }
        }

        /// <summary>
        /// Loads the assembly from the given file, creates the named type and wraps the instance in
        /// a V8 object whose functions and events call into it.
        /// </summary>
        private CefV8Value createNewServiceObject(ServiceObjectData serviceObjectData, GenericCefObjectAccessor accessor)
        {
            CefV8Value ret = CefV8Value.CreateObject(accessor);
            Assembly assembly = Assembly.LoadFrom(serviceObjectData.AssemblyFile);
            Type type = assembly.GetType(serviceObjectData.Type);
            object obj = null;
            // With a positive hwnd the constructor taking the handle is tried first; if it throws,
            // the parameterless constructor is used instead, which must then exist.
            if (serviceObjectData.NativeWindowHandle > 0)
            {
                try
                {
                    obj = Activator.CreateInstance(type, serviceObjectData.NativeWindowHandle);
                }
                catch (Exception ex)
                {
                    ;
                }
            }
            if (obj == null)
            {
                obj = Activator.CreateInstance(type);
            }

            // One ServiceFunctionHandler serves every function of this object; each function is
            // created with its method name.
            ServiceFunctionHandler functionHandler = new ServiceFunctionHandler(obj);

            //Methods
            MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            foreach (MethodInfo mi in methods)
            {
                // Accessors and other special-name methods are left out, as are methods marked
                // Browsable(false); all others become read-only, non-deletable functions.
                if (mi.IsSpecialName)
                {
                    //Hide all property getters/setters
                    continue;

                }

                BrowsableAttribute[] browsableAtts = (BrowsableAttribute[])mi.GetCustomAttributes(typeof(BrowsableAttribute), true);

                if (browsableAtts.Length == 1 && !browsableAtts[0].Browsable)
                {
                    continue;
                }

                ret.SetValue(mi.Name, CefV8Value.CreateFunction(mi.Name, functionHandler), CefV8PropertyAttribute.ReadOnly | CefV8PropertyAttribute.DontDelete);
            }

            EventInfo[] events = type.GetEvents(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            foreach (EventInfo ei in events)
            {
                // Each .NET event gets its own EventCefFunctionHandler and event object, and the
                // event is hooked to InvokeCallbacksSync; AddEventHandler throws unless the
                // event's delegate type is Action<object>.
                EventCefFunctionHandler eventHandler = new EventCefFunctionHandler(ei.Name);

                CefV8Value eventObject = CefV8Value.CreateObject(accessor);

                EventCefFunctionHandler.fillEventObject(eventObject, eventHandler);

                ret.SetValue(ei.Name, eventObject, CefV8PropertyAttribute.ReadOnly | CefV8PropertyAttribute.DontDelete);

                ei.AddEventHandler(obj, new Action<object>(eventHandler.InvokeCallbacksSync));
            }

            return ret;
        }

        private void InjectExtraDlls(CefBrowser browser, CefProcessMessage message)
        {
            Dictionary<string, ServiceObjectData> injectedServicesDataByName = new Dictionary<string, ServiceObjectData>();
            HashSet<long> frameIdsList = getBrowserFrames(browser);
            foreach (KeyValuePair<string, ServiceObjectData> kvp in injectedServicesDataByName)
            {
                GenericCefObjectAccessor accessor = new GenericCefObjectAccessor();

                CefV8Value newObject = createNewServiceObject(kvp.Value, accessor);

                foreach (long frameId in frameIdsList)
                {
                    CefFrame frame = browser.GetFrame(frameId);
                    CefV8Context context = frame.V8Context;
                    if (context.Enter())
                    {
                        CefV8Value global = context.GetGlobal();
                        global.SetValue(kvp.Key, newObject, CefV8PropertyAttribute.ReadOnly);
                        context.Exit();
                    }

                }
            }
        }

        /// <summary>
        /// Expects exactly one int argument holding the frame identifier; any other arguments, or
        /// an unknown frame, make the message a no-op.
        /// </summary>
        private void CheckForFlashExistance(CefBrowser browser, CefProcessMessage message)
        {
            if (message.Arguments.Count == 1 && message.Arguments.GetValueType(0) == CefValueType.Int)
            {
                long frameId = message.Arguments.GetInt(0);
                CefFrame frame = browser.GetFrame(frameId);

                if (frame != null)
                {
                    CheckForFlashVisitor flashVisitor = new CheckForFlashVisitor(browser);
                    frame.VisitDom(flashVisitor);
                }
            }


        }

        /// <summary>
        /// Walks the main frame's DOM with a FaviconVisitor bound to this browser.
        /// </summary>
        private void LookForFavicon(CefBrowser browser)
        {
            CefFrame mainFrame = browser.GetMainFrame();
            FaviconVisitor faviconVisitor = new FaviconVisitor(browser);
            mainFrame.VisitDom(faviconVisitor);
        }

        /// <summary>
        /// Argument 0 is the event path. The frame set is copied first so that frames added or
        /// removed while event callbacks run cannot break the enumeration.
        /// </summary>
        private void InvokeEvent(CefBrowser browser, CefProcessMessage message)
        {
            string path = message.Arguments.GetString(0);
            HashSet<long> frameIdsList = new HashSet<long>(getBrowserFrames(browser));

            foreach (long frameId in frameIdsList)
            {
                InvokeEvent(message, path, frameId);
            }
        }

        private void InvokeEvent(CefFrame frame, CefProcessMessage message)
        {
            string path = message.Arguments.GetString(0);
            long frameId = frame.Identifier;

            InvokeEvent(message, path, frameId);

        }

        /// <summary>
        /// The event reaches only frames that have both a Handlers entry and a handler registered
        /// at exactly this path; argument 1 is passed as the callback argument list.
        /// </summary>
        private void InvokeEvent(CefProcessMessage message, string path, long frameId)
        {
            EventCefFunctionHandler eventHandler;

            Handlers handlers;
            if (m_HandlersByFrameId.TryGetValue(frameId, out handlers))
            {
                if (handlers.EventMethodHandlers.TryGetValue(path, out eventHandler))
                {

                    eventHandler.InvokeCallbacks(message.Arguments.GetList(1));
                }
            }
        }


        /// <summary>
        /// Frame identifiers are copied to an array before the loop for the same reason as in
        /// InvokeEvent: the live set may change while callbacks run.
        /// </summary>
        private void AsyncInvokeFunction(CefBrowser browser, CefProcessMessage message)
        {
            HashSet<long> frameIdsList = getBrowserFrames(browser);

            long[] frameIds = frameIdsList.ToArray();
            for (int i = 0; i < frameIds.Length; ++i)
            {
                AsyncInvokeFunction(frameIds[i], message);
            }
        }

        /// <summary>
        /// Argument 0 holds the 16-byte Guid of a callback stored by setFunctionCallback; argument
        /// 1 is the argument list it is executed with. Frames without that Guid are skipped.
        /// </summary>
        private void AsyncInvokeFunction(long frameId, CefProcessMessage message)
        {
            byte[] bytes = message.Arguments.GetBinary(0).ToArray();
            Guid guid = new Guid(bytes);

            CefFunc cppFunc;

            Handlers handlers;
            if (m_HandlersByFrameId.TryGetValue(frameId, out handlers))
            {
                if (handlers.FunctionCallbacks.TryGetValue(guid, out cppFunc))
                {
                    cppFunc.Execute(message.Arguments.GetList(1));
                }
            }
        }

        /// <summary>
        /// Adds a method named by argument 0 in the given frame's context; with no MethodInfo the
        /// handler gets no permissions or parameter information.
        /// </summary>
        private void setCustomMethod(CefFrame frame, CefProcessMessage message)
        {
            CefV8Context context = frame.V8Context;

            if (context.Enter())
            {
                string path = message.Arguments.GetString(0);

                setCustomMethod(frame, path, context, null);

                context.Exit();
            }
        }

        /// <summary>
        /// Splits the path at its last dot: "ixnevia.games.launch" gives parent "ixnevia.games",
        /// created if missing, and method "launch".
        /// </summary>
        internal void setCustomMethod(CefFrame frame, string path, CefV8Context context, MethodInfo mi)
        {
            string[] pathElements = path.Split(new char[] { '.' });
            string methodParentObjectPath = String.Join(".", pathElements, 0, pathElements.Length - 1);
            string methodName = pathElements[pathElements.Length - 1];

            CefV8Value methodParentObject = getOrCreateObject(methodParentObjectPath, context);

            GenericCefFunctionHandler functionHandler = new GenericCefFunctionHandler()
            {
                ObjectName = methodParentObjectPath,
            };

            if (mi != null)
            {
                // Permissions and parameter list are known only for methods reflected from an
                // interface.
                functionHandler.SetMethodPermissions(getMemberPermissions(mi));
                functionHandler.SetMethodParams(mi.GetParameters());
            }

            functionHandler.SetFrame(frame, this);

            Handlers handlers;
            // The handler is appended to the frame's MethodHandlers list, so adding the same path
            // twice keeps both handlers there while the property holds the newer function.
            if (m_HandlersByFrameId.TryGetValue(frame.Identifier, out handlers))
            {
                handlers.MethodHandlers.Add(functionHandler);
            }

            // Unlike injected objects and events, the function is set with default attributes, so
            // it stays writable and deletable on its parent.
            methodParentObject.SetValue(methodName, CefV8Value.CreateFunction(methodName, functionHandler));

            ensureCustomMethodParameters(methodParentObjectPath, context, mi);
        }

        /// <summary>
        /// Returns the flags of the member's RequiredPermissions attribute, or None when it has
        /// none.
        /// </summary>
        private static Permissions getMemberPermissions(MemberInfo mi)
        {
            RequiredPermissionsAttribute requiredPermissionsAttribute = (RequiredPermissionsAttribute)Attribute.GetCustomAttribute(mi, typeof(RequiredPermissionsAttribute));
            Permissions permissions = IxneVia.BL.Interfaces.ODKv2.Permissions.None;
            if (requiredPermissionsAttribute != null)
            {
                permissions = requiredPermissionsAttribute.Permissions;
            }

            return permissions;
        }

        /// <summary>
        /// Makes sure enums and related types used by the method's parameters appear under the
        /// method's parent object; does nothing for methods added by message.
        /// </summary>
        private void ensureCustomMethodParameters(string path, CefV8Context context, MethodInfo mi)
        {
            if (mi == null)
            {
                return;
            }

            ParameterInfo[] parameters = mi.GetParameters();

            foreach (ParameterInfo pi in parameters)
            {
                ensureEnumsInjected(path, context, pi.ParameterType);
                ensureRelatedTypesInjected(path, context, pi);
            }
        }

        /// <summary>
        /// Walks a type and publishes every enum it reaches under parentPath.enums. Strings and
        /// primitives are ignored, arrays recurse into their element type, and other types are
        /// followed only if they share the namespace of IIxneviaAPI.
        /// </summary>
        private void ensureEnumsInjected(string parentPath, CefV8Context context, Type type)
        {
            string typeName = getTypeName(type);

            string absolutePath = parentPath + "." + typeName;

            if (type.IsEnum)
            {
                createEnumObject(parentPath, context, type);
            }
            else if (!type.IsPrimitive)
            {
                if (type == typeof(string))
                {
                    return;
                }
                else if (type.IsArray)
                {
                    ensureEnumsInjected(absolutePath, context, type.GetElementType());
                }
                else
                {
                    if (type.Namespace != typeof(IIxneviaAPI).Namespace)
                    {
                        //We only auto-inject complex types that belong to our ODK API
                        return;
                    }

                    // A placeholder object at parentPath.TypeName marks a complex type as already
                    // walked; when it exists the type is skipped.
                    CefV8Value enumObject = getInternalObject(absolutePath, context);

                    if (enumObject == null)
                    {
                        // Marks the type as visited, so a type that refers to itself is walked once.
                        getOrCreateObject(absolutePath, context);
                        PropertyInfo[] innerProperties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                        foreach (PropertyInfo innerPi in innerProperties)
                        {
                            // Inner property types are handled with parentPath, not absolutePath,
                            // so their enums land on the same parent's enums object as the outer
                            // type's.
                            ensureEnumsInjected(parentPath, context, innerPi.PropertyType);
                            ensureRelatedTypesInjected(parentPath, context, innerPi);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the InjectedName attribute only when exactly one is declared directly on the type;
        /// otherwise the CLR type name.
        /// </summary>
        private static string getTypeName(Type type)
        {
            string typeName = type.Name;
            InjectedNameAttribute[] customAttributes = (InjectedNameAttribute[])type.GetCustomAttributes(typeof(InjectedNameAttribute), false);
            if (customAttributes.Length == 1)
            {
                typeName = customAttributes[0].Name;
            }

            return typeName;
        }

        /// <summary>
        /// Publishes a browsable enum as path.enums.TypeName, whose members are read-only strings
        /// equal to their own names; an enum Status with values Ok and Failed under "ixnevia" gives
        /// ixnevia.enums.Status.Ok === "Ok".
        /// </summary>
        private void createEnumObject(string path, CefV8Context context, Type type)
        {
            if (!type.IsEnum)
            {
                return;
            }

            BrowsableAttribute browsableAttribute = (BrowsableAttribute)Attribute.GetCustomAttribute(type, typeof(BrowsableAttribute), false);
            if (browsableAttribute == null || browsableAttribute.Browsable)
            {
                string typeName = getTypeName(type);

                string enumPath = path + ".enums." + typeName;

                // Returning here also skips the RelatedType pass at the end, which already ran the
                // first time this enum was published.
                if (getInternalObject(enumPath, context) != null)
                {
                    //We've already injected this enum. We're done.
                    return;
                }

                //Create the .enums object
                CefV8Value enumObject = getOrCreateObject(enumPath, context);

                // Public static members of an enum type are its values; each one marked
                // Browsable(false) is left out.
                MemberInfo[] enumMembers = type.GetMembers(BindingFlags.Public | BindingFlags.Static);
                foreach (MemberInfo mi in enumMembers)
                {
                    browsableAttribute = (BrowsableAttribute)Attribute.GetCustomAttribute(mi, typeof(BrowsableAttribute), false);

                    if (browsableAttribute == null || browsableAttribute.Browsable)
                    {
                        enumObject.SetValue(mi.Name, CefV8Value.CreateString(mi.Name), CefV8PropertyAttribute.ReadOnly);
                    }
                }
            }

            // Runs even for an enum marked Browsable(false), so its related types are still
            // published.
            ensureRelatedTypesInjected(path, context, type);
        }

        /// <summary>
        /// Publishes every type named by RelatedType attributes on a type, property or parameter,
        /// including inherited attributes, under the given path.
        /// </summary>
        private void ensureRelatedTypesInjected(string path, CefV8Context context, ICustomAttributeProvider attributeProvider)
        {
            RelatedTypeAttribute[] relatedTypes = (RelatedTypeAttribute[])attributeProvider.GetCustomAttributes(typeof(RelatedTypeAttribute), true);
            if (relatedTypes != null)
            {
                foreach (RelatedTypeAttribute relatedTypeAttribute in relatedTypes)
                {
                    if (relatedTypeAttribute.RelatedType != null)
                    {
                        ensureEnumsInjected(path, context, relatedTypeAttribute.RelatedType);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a value in the main frame only: argument 0 is the dotted path and argument 1 the
        /// value converted by CefFunc.GetAndConvertCefArg. The value is set writable on the object
        /// holding the last segment; any exception is discarded.
        /// </summary>
        private void setProperty(CefBrowser browser, CefProcessMessage message)
        {
            try
            {
                CefV8Context context = browser.GetMainFrame().V8Context;

                if (context.Enter())
                {
                    try
                    {
                        string path = message.Arguments.GetString(0);

                        CefV8Value propertyValue = CefFunc.GetAndConvertCefArg(message.Arguments, 1);

                        CefV8Value parentObject = context.GetGlobal();

                        GenericCefObjectAccessor accessor;
                        string workVariableName = getWorkObject(path, ref parentObject, out accessor);

                        parentObject.SetValue(workVariableName, propertyValue, CefV8PropertyAttribute.None);
                    }
                    finally
                    {
                        context.Exit();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private static void setProperty(string path, string propertyValue, CefV8Context context, bool makeReadonly = false)
        {
            CefV8Value parentObject = context.GetGlobal();

            GenericCefObjectAccessor accessor;
            string workVariableName = getWorkObject(path, ref parentObject, out accessor);

            parentObject.SetValue(workVariableName, CefV8Value.CreateString(propertyValue), makeReadonly ? CefV8PropertyAttribute.ReadOnly : CefV8PropertyAttribute.None);
        }

        /// <summary>
        /// Creates the object at the path in argument 0, with any missing intermediate objects, in
        /// the main frame's context only.
        /// </summary>
        private void createObject(CefBrowser browser, CefProcessMessage message)
        {
            CefV8Context context = browser.GetMainFrame().V8Context;

            if (context.Enter())
            {
                string path = message.Arguments.GetString(0);

                getOrCreateObject(path, context);

                context.Exit();
            }
        }

        /// <summary>
        /// Reads a child of an object made by getOrCreateObject straight from its accessor's store,
        /// which avoids the permission warning and the not-found exception of the V8 Get; other
        /// objects are read through V8.
        /// </summary>
        private static CefV8Value getInternalValue(CefV8Value obj, string name)
        {
            CefV8Value retVal;
            ObjectAccessorUserData currentObjectUserData = (ObjectAccessorUserData)obj.GetUserData();

            if (currentObjectUserData != null)
            {
                retVal = currentObjectUserData.Accessor.Get(name);
            }
            else
            {
                retVal = obj.GetValue(name);
            }

            return retVal;
        }

        /// <summary>
        /// Walks a dotted path from the global object and creates each missing segment as a new
        /// accessor object, then returns the last one. With "a.b.c" where only a exists, b and c
        /// are both created and both stored with the given permissions, not only c.
        /// </summary>
        internal static CefV8Value getOrCreateObject(string objectPath, CefV8Context context, Permissions permissions = Permissions.None, CefV8PropertyAttribute attributes = CefV8PropertyAttribute.None)
        {
            CefV8Value global = context.GetGlobal();

            string[] objectPathSegments = objectPath.Split(new char[] { '.' });

            CefV8Value parentObj = global;

            Permissions browserPermissions;
            // The browser's current permissions are read once and copied into every accessor made
            // in this call.
            s_BrowserToPermissions.TryGetValue(context.GetBrowser().Identifier, out browserPermissions);
            for (int nPath = 0; nPath < objectPathSegments.Length; nPath++)
            {
                string segment = objectPathSegments[nPath];
                CefV8Value childObject = getInternalValue(parentObj, segment);
                if (childObject == null || childObject.IsUndefined)
                {
                    GenericCefObjectAccessor accessor = new GenericCefObjectAccessor()
                    {
                        Path = String.Join(".", objectPathSegments, 0, nPath + 1),
                        BrowserPermissions = browserPermissions,
                        Frame = context.GetFrame()
                    };
                    childObject = CefV8Value.CreateObject(accessor);
                    childObject.SetUserData(new ObjectAccessorUserData() { Accessor = accessor });
                    // Top-level objects become read-only properties of global; deeper ones are
                    // declared on the parent as accessor-backed properties and stored in the
                    // parent's accessor, so their reads go through GenericCefObjectAccessor.Get
                    // and its permission check.
                    if (parentObj.IsSame(global))
                    {
                        global.SetValue(segment, childObject, CefV8PropertyAttribute.ReadOnly);
                    }
                    else
                    {
                        parentObj.SetValue(segment, CefV8AccessControl.Default, CefV8PropertyAttribute.ReadOnly);
                        ObjectAccessorUserData parentUserData = (ObjectAccessorUserData)parentObj.GetUserData();
                        if (parentUserData != null)
                        {
                            parentUserData.Accessor.Set(segment, childObject, permissions);
                        }
                    }
                }
                parentObj = childObject;
            }

            return parentObj;
        }

        /// <summary>
        /// Lookup-only counterpart of getOrCreateObject: returns the object at the path, or null as
        /// soon as any segment is missing or undefined.
        /// </summary>
        internal static CefV8Value getInternalObject(string objectPath, CefV8Context context)
        {
            CefV8Value global = context.GetGlobal();

            string[] objectPathSegments = objectPath.Split(new char[] { '.' });
            CefV8Value parentObj = global;

            for (int nPath = 0; nPath < objectPathSegments.Length; nPath++)
            {
                string segment = objectPathSegments[nPath];
                CefV8Value childObject = getInternalValue(parentObj, segment);
                if (childObject == null || childObject.IsUndefined)
                {
                    return null;
                }
                parentObj = childObject;
            }

            return parentObj;
        }

        /// <summary>
        /// Take a path string and make it represent a JS object on which could be operated from the working object
        /// </summary>
        /// <param name="objectPath">The object path to start from</param>
        /// <param name="r_Parent">Initially passed as as a pointer to the V8 target object. When this function exits, 
        /// r_Parent will hold the context object on which function operations can take place</param>
        /// <returns>Returns the work variable name (what string variable to use on the r_Parent object. May be the same as objectPath</returns>
        private static string getWorkObject(string objectPath, ref CefV8Value r_Parent, out GenericCefObjectAccessor o_Accessor, bool create = false)
        {
            o_Accessor = null;

            if (string.IsNullOrEmpty(objectPath))
            {
                return null;
            }

            // Only the segments before the last are walked: "a.b.c" moves r_Parent to a.b and
            // returns "c". Without create, a missing segment returns null and leaves r_Parent
            // unchanged.
            CefV8Value parentObj = r_Parent;

            string[] objectPathSegments = objectPath.Split(new char[] { '.' });
            string propertyName = objectPathSegments[objectPathSegments.Length - 1];

            for (int nPath = 0; nPath < objectPathSegments.Length - 1; nPath++)
            {
                string segment = objectPathSegments[nPath];
                CefV8Value childObject = parentObj.GetValue(segment);
                if (childObject.IsUndefined)
                {
                    if (!create)
                    {
                        return null; //The object must already be defined and the path is invalid
                    }
                    else
                    {
                        childObject = CefV8Value.CreateObject(o_Accessor = new GenericCefObjectAccessor() { Path = objectPath });

                        parentObj.SetValue(segment, CefV8AccessControl.ProhibitsOverwriting, CefV8PropertyAttribute.None);
                    }
                }
                parentObj = childObject;
            }

            r_Parent = parentObj;
            return propertyName;
        }

        /// <summary>
        /// Argument 0 is the script and argument 1 the target frame name; a null name targets the
        /// main frame.
        /// </summary>
        private void ExecuteJavascript(CefBrowser browser, CefProcessMessage message)
        {
            string javascriptBlock = message.Arguments.GetString(0);
            string frameName = message.Arguments.GetString(1);

            CefFrame frame;
            if (frameName == null)
            {
                frame = browser.GetMainFrame();
            }
            else
            {
                frame = browser.GetFrame(frameName);
            }
            frame.ExecuteJavaScript(javascriptBlock, null, 0);
        }

        protected override void OnFocusedNodeChanged(CefBrowser browser, CefFrame frame, CefDomNode node)
        {
            base.OnFocusedNodeChanged(browser, frame, node);
        }

        /// <summary>
        /// Stores a callback under its Guid for the frame, replacing any earlier one with the same
        /// Guid; it is later run by AsyncInvokeFunction or GetServiceAndCallBack. Frames without a
        /// Handlers entry ignore the call.
        /// </summary>
        internal void setFunctionCallback(CefFrame frame, Guid guid, CefFunc cefFunc)
        {
            Handlers handlers;
            if (m_HandlersByFrameId.TryGetValue(frame.Identifier, out handlers))
            {
                handlers.FunctionCallbacks[guid] = cefFunc;
            }
        }

        /// <summary>
        /// Types must be registered before a context is created to appear in it; they are injected
        /// in registration order, and a type registered twice is injected twice.
        /// </summary>
        internal void RegisterAPIForInjection(Type type)
        {
            m_TypesForInjection.Add(type);
        }
    }
}
