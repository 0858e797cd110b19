/*
 * Implements one native method exposed to JavaScript. When page script calls it, the handler
 * checks permissions and the argument count, and checks each argument against the .NET parameter
 * types given to SetMethodParams. It then sends a FunctionCallback message to the browser process
 * holding the object name, the method name and an encoded argument list. Strings and structured
 * values are tagged with two-character prefixes: S_ string, F_ callback id, I_ image source, O_
 * JSON object and A_ JSON array. A function argument is not serialized; it gets a new Guid, and
 * the owner stores the function under that id. Errors come back as JavaScript exceptions instead
 * of being thrown.
 */
using ODKv2API;
using IxneVia.BL.Interfaces.ODKv2;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Xilium.CefGlue;

namespace CEFBrowserProcess
{
    class GenericCefFunctionHandler : CefV8Handler
    {
        /// <summary>
        /// Sent as the first message argument and quoted in permission error text.
        /// </summary>
        public string ObjectName { get; set; }

        CefFrame m_Frame;
        IxneviaCefRenderProcessHandler m_Owner;

        public void SetFrame(CefFrame i_Frame, IxneviaCefRenderProcessHandler i_Owner)
        {
            m_Frame = i_Frame;
            m_Owner = i_Owner;
        }

        ParameterInfo[] m_MethodParams;
        int m_RequiredParams = 0;
        int m_OptionalParams = 0;

        /// <summary>
        /// Counts required and optional parameters for the argument-count check; for example,
        /// (string a, int b = 0) gives 1 required and 1 optional. Passing null makes the handler
        /// act as a method with no parameters.
        /// </summary>
        public void SetMethodParams(ParameterInfo[] i_Params)
        {
            m_MethodParams = i_Params;
            m_RequiredParams = 0;
            m_OptionalParams = 0;

            if (m_MethodParams == null)
            {
                m_MethodParams = new ParameterInfo[0];
                return;
            }

            m_MethodParams = i_Params;
            foreach (var param in m_MethodParams)
            {
                if (param.IsOptional)
                {
                    m_OptionalParams++;
                }
                else
                {
                    m_RequiredParams++;
                }
            }
        }

        /// <summary>
        /// Permission bits the method needs; Permissions.None skips the check.
        /// </summary>
        Permissions m_Permissions;

        public void SetMethodPermissions(Permissions i_Permissions)
        {
            m_Permissions = i_Permissions;
        }

        /// <summary>
        /// Makes sure the console warning about a missing permission is written at most once per
        /// handler.
        /// </summary>
        bool m_WarningDisplayed = false;

        /// <summary>
        /// Script-facing names for some primitive types in messages; float is reported as double,
        /// the same as double itself.
        /// </summary>
        private static readonly Dictionary<Type, string> s_TypeNames;

        static GenericCefFunctionHandler()
        {
            s_TypeNames = new Dictionary<Type, string>();

            s_TypeNames.Add(typeof(int), "int");
            s_TypeNames.Add(typeof(double), "double");
            s_TypeNames.Add(typeof(float), "double");
            s_TypeNames.Add(typeof(bool), "boolean");
        }

        /// <summary>
        /// Always returns true, so CEF treats the call as handled; failures are reported through
        /// exception, which CEF raises in the page. Validation stops at the first bad argument, and
        /// nothing is sent unless every argument passes.
        /// </summary>
        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            returnValue = CefV8Value.CreateUndefined();
            exception = null;

            try
            {
                if (!verifyPermissions(name, ref exception))
                    return true;

                // With 1 required and 1 optional parameter, passing 3 arguments gives "The
                // function requires 1 mandatory parameters and 1 optional parameters: String a,
                // optional int b. 3 parameters passed."
                if (arguments.Length < m_RequiredParams || arguments.Length > m_RequiredParams + m_OptionalParams)
                {
                    exception = string.Format("The function requires {0} mandatory parameters and {1} optional parameters: {3}. {2} parameters passed.", m_RequiredParams, m_OptionalParams, arguments.Length, buildParamsStr());
                    return true;
                }

                CefProcessMessage msg = CefProcessMessage.Create("FunctionCallback");
                msg.Arguments.SetString(0, ObjectName);
                msg.Arguments.SetString(1, name);

                CefListValue list = CefListValue.Create();

                for (int i = 0; i < arguments.Length; i++)
                {
                    // The count check above keeps i below m_MethodParams.Length.
                    Type expectedType = m_MethodParams[i].ParameterType;

                    var arg = arguments[i];

                    // Each branch checks the JavaScript kind against the expected .NET type. An
                    // object parameter accepts strings, numbers, booleans and plain objects, but
                    // not functions or arrays.
                    if (arg.IsString)
                    {
                        // Enum parameters take their value as a string.
                        if (expectedType != typeof(string) && !expectedType.IsEnum && expectedType != typeof(object))
                        {
                            exception = ParamError(i, expectedType);
                            return true;
                        }

                        list.SetString(i, "S_" + arg.GetStringValue());
                    }
                    else if (arg.IsInt)
                    {
                        // An integer may fill an int, double or float parameter, but a
                        // non-integral number fills only double or float.
                        if (expectedType != typeof(int) && expectedType != typeof(double) && expectedType != typeof(float) && expectedType != typeof(object))
                        {
                            exception = ParamError(i, expectedType);
                            return true;
                        }

                        list.SetInt(i, arg.GetIntValue());
                    }
                    else if (arg.IsDouble)
                    {
                        if (expectedType != typeof(double) && expectedType != typeof(float) && expectedType != typeof(object))
                        {
                            exception = ParamError(i, expectedType);
                            return true;
                        }

                        list.SetDouble(i, arg.GetDoubleValue());
                    }
                    else if (arg.IsBool)
                    {
                        if (expectedType != typeof(bool) && expectedType != typeof(object))
                        {
                            exception = ParamError(i, expectedType);
                            return true;
                        }

                        list.SetBool(i, arg.GetBoolValue());
                    }
                    else if (arg.IsFunction)
                    {
                        if (expectedType != typeof(JSFunctionDescriptor))
                        {
                            exception = ParamError(i, expectedType);
                            return true;
                        }

                        // Only the F_ tag and the Guid text are sent. The owner keeps the CefFunc,
                        // with the current context, under the same Guid so it can be found by that
                        // id.
                        Guid guid = Guid.NewGuid();
                        list.SetString(i, "F_" + guid.ToString());

                        m_Owner.setFunctionCallback(m_Frame, guid, new CefFunc(CefV8Context.GetCurrentContext(), arg, name));
                    }
                    else if (arg.IsObject && !arg.IsArray)
                    {
                        // A DOM image element, recognised by nodeName IMG, is sent as I_ followed
                        // by its src text; the continue skips the JSON conversion and the type
                        // check for it.
                        if (arg.HasValue("nodeName"))
                        {
                            var prop = arg.GetValue("nodeName");

                            if (prop.IsString)
                            {
                                if (prop.GetStringValue() == "IMG")
                                {
                                    string src = arg.GetValue("src").GetStringValue();
                                    list.SetString(i, "I_" + src);
                                    continue;
                                }
                            }
                        }

                        StringBuilder sb = new StringBuilder(200);
                        convertCefObjectToJSON(arg, sb);

                        var str = sb.ToString();

                        // Deserializing into the expected type only validates the shape. The
                        // result is discarded, the JSON text itself is sent, and the Newtonsoft
                        // error message is added to the exception text.
                        if (expectedType != typeof(object))
                        {
                            try
                            {
                                JsonConvert.DeserializeObject(str, expectedType);
                            }
                            catch(Exception ex)
                            {
                                var typeName = GetTypeName(expectedType);

                                exception = string.Format("Parameter in position {0} does not match required structure of {1}:\n{2}", i + 1, typeName, ex.Message);
                                return true;
                            }
                        }

                        list.SetString(i, "O_" + str);
                    }
                    else if (arg.IsArray)
                    {
                        // Any JavaScript array is accepted for any .NET array type; its elements
                        // are not checked against the element type.
                        if (!expectedType.IsArray)
                        {
                            exception = ParamError(i, expectedType);
                            return true;
                        }

                        StringBuilder sb = new StringBuilder(200);
                        sb.Append("A_");
                        convertCefArrayToJSON(arg, sb);
                        list.SetString(i, sb.ToString());
                    }
                    else
                    {
                        // Undefined and any other kind not handled above are sent as null.
                        list.SetNull(i);
                    }
                }

                msg.Arguments.SetList(2, list);

                // Sent only after every argument is encoded; any exception thrown along the way is
                // caught below and its message becomes the JavaScript exception text.
                m_Frame.Browser.SendProcessMessage(CefProcessId.Browser, msg);
            }
            catch (Exception ex)
            {
                exception = ex.Message;
            }

            return true;
        }

        /// <summary>
        /// TryGetValue leaves brPermissions at its default when this browser has no entry. The
        /// check passes when the granted and required flags share any bit. When ENABLE_PERMISSIONS
        /// is false, the call still goes ahead and a console warning is written once.
        /// </summary>
        private bool verifyPermissions(string functionName, ref string exception)
        {
            if (m_Permissions != Permissions.None)
            {
                Permissions brPermissions;

                IxneviaCefRenderProcessHandler.s_BrowserToPermissions.TryGetValue(m_Frame.Browser.Identifier, out brPermissions);

                if ((brPermissions & m_Permissions) == Permissions.None)
                {
                    string errorMsg = string.Format("The function {0}.{1} requires the {2} permission.", ObjectName, functionName, m_Permissions);

                    if (IxneviaCefRenderProcessHandler.ENABLE_PERMISSIONS)
                    {
                        exception = errorMsg;
                        return false;
                    }

                    if (m_Frame != null && !m_WarningDisplayed)
                    {
                        m_Frame.ExecuteJavaScript(string.Format("console.warn(\"{0}\");", errorMsg), null, 0);
                        m_WarningDisplayed = true;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the signature text for the count error: (string a, int b = 0) gives "String a,
        /// optional int b". The trailing ", " is trimmed, and a method with no parameters yields an
        /// empty string.
        /// </summary>
        private string buildParamsStr()
        {
            StringBuilder sb = new StringBuilder(m_MethodParams.Length * 50);

            foreach (var param in m_MethodParams)
            {
                Type expectedType = param.ParameterType;

                if (param.IsOptional)
                {
                    sb.Append("optional ");
                }

                string typeName = GetTypeName(expectedType, false);

                sb.Append(typeName);
                sb.Append(" ");
                sb.Append(param.Name);
                sb.Append(", ");
            }

            if (sb.Length > 2)
            {
                sb.Length -= 2;
            }

            return sb.ToString();
        }

        public static string ParamError(int i, Type paramType)
        {
            string typeName = GetTypeName(paramType);

            return string.Format("Wrong parameter type in position {0}. Should be {1}.", i + 1, typeName);
        }

        /// <summary>
        /// freeText selects wording for messages ("an array of int", "a function") or
        /// signature-style text ("int[]", "Callback"). Arrays recurse on the element type, so
        /// int[][] becomes "an array of an array of int". Types outside the table that are not
        /// function-like fall back to the bare .NET name, so string becomes "String".
        /// </summary>
        public static string GetTypeName(Type t, bool freeText = true)
        {
            if (t.IsArray)
            {
                if (freeText)
                {
                    return "an array of " + GetTypeName(t.GetElementType());
                }

                return GetTypeName(t.GetElementType(), freeText) + "[]";
            }

            string typeName;

            if (!s_TypeNames.TryGetValue(t, out typeName))
            {
                if (t == typeof(JSFunctionDescriptor) || typeof(MulticastDelegate).IsAssignableFrom(t))
                {
                    if (freeText)
                    {
                        typeName = "a function";
                    }
                    else
                    {
                        typeName = "Callback";
                    }
                }
                else
                {
                    typeName = t.Name;
                }
            }

            return typeName;
        }

        /// <summary>
        /// Writes a V8 object's keys as a JSON object and skips function-valued members.
        /// JsonConvert.ToString returns the key already quoted and escaped, so its outer quotes are
        /// cut off because they are written here. The trailing comma is removed only when present,
        /// so an empty object, or one holding only functions, still yields {}.
        /// </summary>
        private static void convertCefObjectToJSON(CefV8Value arg, StringBuilder sb)
        {
            sb.Append('{');
            var keys = arg.GetKeys();
            foreach (var key in keys)
            {
                var val = arg.GetValue(key);

                //not supporting embedded functions
                if (val.IsFunction)
                    continue;

                sb.Append('\"');

                string escapedKey = JsonConvert.ToString(key);
                sb.Append(escapedKey, 1, escapedKey.Length - 2);

                sb.Append("\":");

                convertCefValueToJSON(val, sb);

                sb.Append(',');
            }

            if (sb[sb.Length - 1] == ',')
            {
                sb.Length = sb.Length - 1;
            }

            sb.Append('}');
        }

        /// <summary>
        /// Null, arrays and objects are written as JSON null, arrays and objects. Every other value
        /// is written as a JSON string: true becomes "True", 2.5 becomes "2.5" in invariant
        /// culture, and 3 becomes "3". Undefined, or any kind not listed here, becomes "". Dates
        /// use DateTime's default text.
        /// </summary>
        private static void convertCefValueToJSON(CefV8Value val, StringBuilder sb)
        {
            if (val.IsNull)
            {
                sb.Append("null");
                return;
            }

            if (val.IsArray)
            {
                convertCefArrayToJSON(val, sb);
                return;
            }

            if (val.IsObject)
            {
                convertCefObjectToJSON(val, sb);
                return;
            }

            sb.Append('\"');
            if (val.IsString)
            {
                string escaped = JsonConvert.ToString(val.GetStringValue() ?? string.Empty);
                sb.Append(escaped, 1, escaped.Length - 2);
            }
            else if (val.IsBool)
            {
                sb.Append(val.GetBoolValue());
            }
            else if (val.IsDouble)
            {
                sb.Append(val.GetDoubleValue().ToString(CultureInfo.InvariantCulture));
            }
            else if (val.IsInt)
            {
                sb.Append(val.GetIntValue());
            }
            else if (val.IsDate)
            {
                sb.Append(val.GetDateValue());
            }
            sb.Append('\"');
        }

        /// <summary>
        /// Converts each element with convertCefValueToJSON and drops the final comma only when
        /// there was at least one element, so [1, "a"] becomes ["1","a"].
        /// </summary>
        private static void convertCefArrayToJSON(CefV8Value val, StringBuilder sb)
        {
            sb.Append('[');

            int len = val.GetArrayLength();
            for (int i = 0; i < len; i++)
            {
                var el = val.GetValue(i);
                convertCefValueToJSON(el, sb);
                sb.Append(',');
            }

            if (len > 0)
            {
                sb.Length = sb.Length - 1;
            }

            sb.Append(']');
        }
    }
}
