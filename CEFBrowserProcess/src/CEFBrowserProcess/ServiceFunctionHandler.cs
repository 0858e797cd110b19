/*
 * Lets JavaScript call the public methods of one .NET service object by name. Execute resolves the
 * method through reflection, caching its MethodInfo per name for the life of the handler. It then
 * checks that the JS argument count equals the parameter count, converts each V8 value, and
 * invokes the method on the service object. Problems are reported through the exception out
 * parameter. The method's own return value is discarded, so JS receives undefined in every case.
 */
using ODKv2API;
using System;
using System.Collections.Generic;
using Xilium.CefGlue;

namespace CEFBrowserProcess
{
    class ServiceFunctionHandler : CefV8Handler
    {
        private object m_ServiceObject;
        private Type m_ServiceObjectType;
        private Dictionary<string, System.Reflection.MethodInfo> m_ServiceMethods = new Dictionary<string, System.Reflection.MethodInfo>();
        
        public ServiceFunctionHandler(object i_ServiceObject)
        {
            m_ServiceObject = i_ServiceObject;
            // The type is read once here, so a null service object throws at construction rather
            // than on the first call.
            m_ServiceObjectType = m_ServiceObject.GetType();
        }

        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            returnValue = CefV8Value.CreateUndefined();
            exception = null;

            System.Reflection.MethodInfo currentMethodInfo;
            if (!m_ServiceMethods.TryGetValue(name, out currentMethodInfo))
            {
                // This is the first time the service function is called, cache the relevant method object
                currentMethodInfo = m_ServiceObjectType.GetMethod(name);
                m_ServiceMethods.Add(name, currentMethodInfo);
            }

            System.Reflection.ParameterInfo[] targetParameters = currentMethodInfo.GetParameters();
            // Optional parameters get no special treatment: a method declaring two parameters
            // demands exactly two JS arguments, even if one has a default.
            if(targetParameters.Length != arguments.Length)
            {
                // The number of parameters do not match! This is a problem...
                exception = "Mismatching number of parameters. " + targetParameters.Length + " parameters required. " + arguments.Length + " given.";
                return true;
            }

            object[] convertedArgs;
            if(convertArgs(targetParameters, arguments, name, out convertedArgs, out exception))
            {
                // The method runs only when every argument converted. Otherwise convertArgs has
                // already filled exception, and the call is skipped.
                currentMethodInfo.Invoke(m_ServiceObject, convertedArgs);
            }

            // the argument conversion and service execution are done in C# so return true to avoid CEF thinking it's a JS exception
            return true;
        }

        private bool convertArgs(System.Reflection.ParameterInfo[] targetParams, CefV8Value[] arguments, string name, out object[] o_ConvertedArgs, out string o_Exception)
        {
            o_Exception = null;
            o_ConvertedArgs = new object[arguments.Length];

            for (int i = 0; i < arguments.Length; i++)
            {
                var targetParamType = targetParams[i].ParameterType;
                object convertedArg = null; //default
                var curArg = arguments[i];

                // Function arguments are accepted only for Action<object> parameters. The JS
                // function is wrapped in a CefFunc holding the current V8 context and the called
                // name, and the delegate binds to that object's Execute method.
                if(curArg.IsFunction)
                {
                    if (!typeof(MulticastDelegate).IsAssignableFrom(targetParamType))
                    {
                        o_Exception = GenericCefFunctionHandler.ParamError(i, targetParamType);
                        return false;
                    }
                    else if (targetParamType != typeof (Action<object>))
                    {
                        o_Exception = "unsupported .NET callback format.";
                        return false;
                    }

                    var cefFunc = new CefFunc(CefV8Context.GetCurrentContext(), curArg, name);
                    convertedArg = Delegate.CreateDelegate(targetParamType, cefFunc, "Execute");
                
                }
                else
                {
                    convertedArg = convertArg(curArg);

                    // A null conversion skips the type check, so JS null, undefined or plain
                    // objects reach any parameter as null. A JS string passed for an int parameter
                    // fails with ParamError naming index i.
                    if (convertedArg != null && !targetParamType.IsAssignableFrom(convertedArg.GetType()))
                    {
                        o_Exception = GenericCefFunctionHandler.ParamError(i, targetParamType);                        
                        return false;
                    }
                }

                o_ConvertedArgs[i] = convertedArg;
            }

            return true;
        }

        private object convertArg(CefV8Value arg)
        {
            // The checks run in this order, so a value CEF reports as int is returned as a boxed
            // int before the double check is reached.
            if (arg.IsString)
            {
                return arg.GetStringValue();
            }
            else if (arg.IsInt)
            {
                return arg.GetIntValue();
            }
            else if (arg.IsDouble)
            {
                return arg.GetDoubleValue();
            }
            else if (arg.IsBool)
            {
                return arg.GetBoolValue();
            }
            else if (arg.IsArray)
            {
                return convertArray(arg);
            }

            return null;
        }

        private object convertArray(CefV8Value arg)
        {
            // Arrays convert element by element through convertArg, so [1, "a", [true]] becomes
            // object[] { 1, "a", object[] { true } }. Nested functions or objects become null, and
            // a matching parameter must accept object[].
            int numElements = arg.GetArrayLength();
            object[] retVal = new object[numElements];

            for (int i = 0; i < numElements; i++)
            {
                retVal[i] = convertArg(arg.GetValue(i));
            }

            return retVal;
        }
    }
}
