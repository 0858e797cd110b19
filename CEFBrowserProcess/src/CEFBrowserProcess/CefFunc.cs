/*
 * Wraps a JavaScript function captured in a V8 context, plus the name it was registered under, so
 * native code can call it later with arguments converted to V8 values. Three conversion paths feed
 * the Execute overloads: tagged entries of a CefListValue taken from process messages, .NET
 * objects walked by reflection, and JSON text parsed by Newtonsoft into JObject and JArray trees.
 * ConvertAndSetValue is the central dispatcher, and the create helpers call back into it for each
 * member or element, so nested structures convert depth-first. Every Execute enters the stored
 * context before it builds or calls values and exits afterwards, because V8 values can only be
 * created and called inside an entered context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xilium.CefGlue;
using System.Reflection;

namespace CEFBrowserProcess
{
    public class CefFunc 
    {
        /// <summary>
        /// Keeps the context the function was captured in; later calls enter this same context, not
        /// whichever one is current.
        /// </summary>
        public CefFunc(CefV8Context context, CefV8Value value, string ownerName)
        {
            Context = context;
            Value = value;
            OwnerName = ownerName;
        }

        public CefV8Context Context { get; private set; }
        public CefV8Value Value { get; private set; }
        public string OwnerName { get; private set; }
        
        /// <summary>
        /// Converts each list entry with GetAndConvertCefArg and calls the function with a null
        /// receiver. The try/finally makes Context.Exit run even if a conversion or the call
        /// throws, which keeps Enter and Exit balanced. If Enter fails, nothing runs and no error
        /// is reported.
        /// </summary>
        public void Execute(CefListValue list)
        {
            if (Context.Enter())
            {
                try
                {
                    var args = new CefV8Value[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        args[i] = GetAndConvertCefArg(list, i);
                    }

                    Value.ExecuteFunction(null, args);
                }
                finally
                {
                    Context.Exit();
                }
            }
        }

        /// <summary>
        /// Passes one .NET value as the single argument; a null arg still becomes one JavaScript
        /// null argument, not an empty argument list.
        /// </summary>
        public void Execute(object arg)
        {
            if (Context.Enter())
            {
                var param = ConvertAndSetValue(arg, null);

                Value.ExecuteFunction(null, new[] {param});
                Context.Exit();
            }            
        }

        /// <summary>
        /// Each array element becomes a separate positional argument, so an empty array calls the
        /// function with no arguments.
        /// </summary>
        public void Execute(Object[] argsArray)
        {
            if (Context.Enter())
            {
                var args = new CefV8Value[argsArray.Length];
                for (int j = 0; j < argsArray.Length; j++)
			    {
                    args[j] = ConvertAndSetValue(argsArray[j], null);                    
			    }

                Value.ExecuteFunction(null, args);
                Context.Exit();
            }  
        }

        /// <summary>
        /// Maps one entry of a process-message list to a V8 value by its CEF type. String entries
        /// carry a two-character tag: "S_abc" becomes the string "abc", and "O_{\"a\":1}" becomes
        /// an object whose a is 1. A nested list becomes an array in which only string items keep
        /// their value and every other item becomes null. Unhandled entry types, such as binaries
        /// or dictionaries, become null.
        /// </summary>
        public static CefV8Value GetAndConvertCefArg(CefListValue list, int i)
        {
            CefV8Value param = null;

            switch (list.GetValueType(i))
            {
                case CefValueType.String:
                    string strVal = list.GetString(i);

                    // The tag is stripped before the prefix is tested, so typedVal already holds
                    // the payload for whichever branch applies.
                    string typedVal = strVal.Substring(2);

                    if (strVal.StartsWith("S_"))
                    {
                        param = CefV8Value.CreateString(typedVal);
                    }
                    else if (strVal.StartsWith("O_"))
                    {
                        param = CreateObjectFromJson(typedVal);
                    }
                    break;

                case CefValueType.Int:
                    param = CefV8Value.CreateInt(list.GetInt(i));
                    break;
                case CefValueType.Double:
                    param = CefV8Value.CreateDouble(list.GetDouble(i));
                    break;
                case CefValueType.Bool:
                    param = CefV8Value.CreateBool(list.GetBool(i));
                    break;

                case CefValueType.Null:
                    param = CefV8Value.CreateNull();
                    break;
                case CefValueType.List:
                    {
                        CefListValue list2 = list.GetList(i);
                        param = CefV8Value.CreateArray(list2.Count);
                        for (int j = 0; j < list2.Count; j++)
                        {
                            CefValueType valueType = list2.GetValueType(j);
                            if (valueType == CefValueType.String)
                            {
                                param.SetValue(j, CefV8Value.CreateString(list2.GetString(j)));
                            }
                            else
                            {
                                param.SetValue(j, CefV8Value.CreateNull());
                            }
                        }
                        break;
                    }
                default:
                    param = CefV8Value.CreateNull();
                    break;
            }
            return param;
        }

        /// <summary>
        /// Accessor attached to every object built here. Both members return false and set no
        /// exception, so they report the access as not handled.
        /// </summary>
        class GenericJsonAccessor : CefV8Accessor
        {
            protected override bool Get(string name, CefV8Value obj, out CefV8Value returnValue, out string exception)
            {
                exception = null;
                returnValue = CefV8Value.CreateUndefined();
                return false;
            }

            protected override bool Set(string name, CefV8Value obj, CefV8Value value, out string exception)
            {
                exception = null;
                return false;
            }
        }

        /// <summary>
        /// Parses the text with Newtonsoft and builds the object recursively. The cast requires the
        /// top-level JSON value to be an object; a top-level array or scalar throws
        /// InvalidCastException.
        /// </summary>
        public static CefV8Value CreateObjectFromJson(string strVal)
        {
            var accessor = new GenericJsonAccessor();

            JObject jsObj = (JObject)JsonConvert.DeserializeObject(strVal);

            return createCefObjectFromJavascriptObject(jsObj, accessor);
        }

        /// <summary>
        /// Copies each JSON property onto a new V8 object under the same key. Values go through
        /// ConvertAndSetValue, so nested objects and arrays recurse.
        /// </summary>
        private static CefV8Value createCefObjectFromJavascriptObject(JObject jsObj, CefV8Accessor accessor)
        {
            CefV8Value cefObj = CefV8Value.CreateObject(accessor);

            foreach (KeyValuePair<string, JToken> item in jsObj)
            {
                CefV8Value v8Val = ConvertAndSetValue(item.Value, accessor);
                
                cefObj.SetValue(item.Key, v8Val, CefV8PropertyAttribute.None);
            }
            return cefObj;
        }

        private static CefV8Value createCefObjectFromJavascriptArray(JArray array, CefV8Accessor accessor)
        {
            CefV8Value cefArr = CefV8Value.CreateArray(array.Count);

            for (int i = 0; i < array.Count; i++)
            {
                var itemVal = array[i];

                CefV8Value v8Val = ConvertAndSetValue(itemVal, accessor);

                cefArr.SetValue(i, v8Val);
            }
            return cefArr;
        }
        
        /// <summary>
        /// Reads elements by a single index over the first dimension, so a .NET int[] {1, 2}
        /// becomes the JavaScript array [1, 2], with each element converted recursively.
        /// </summary>
        private static CefV8Value createCefObjectFromArray(Array array, CefV8Accessor accessor)
        {
            int count = array.GetLength(0);

            CefV8Value cefArr = CefV8Value.CreateArray(count);

            for (int i = 0; i < count; i++)
            {
                var itemVal = array.GetValue(i);

                CefV8Value v8Val = ConvertAndSetValue(itemVal, accessor);

                cefArr.SetValue(i, v8Val);
            }
            return cefArr;
        }

        /// <summary>
        /// The order of the tests matters. Primitives and null are handled before value.GetType()
        /// is called, because GetType would throw on null. A JValue is unwrapped to its raw .NET
        /// value and dispatched again, so the JSON number 5 arrives as a long and becomes a double.
        /// JObject must be caught before the reflection fallback, or it would be walked as an
        /// ordinary .NET object. Enums are sent by name, so a value Red becomes the string "Red".
        /// </summary>
        internal static CefV8Value ConvertAndSetValue(object value, CefV8Accessor accessor)
        {
            CefV8Value v8Param;

            if (value is string)
                v8Param = CefV8Value.CreateString((string)value);
            else if (value is int)
                v8Param = CefV8Value.CreateInt((int)value);
            else if (value is long)
                v8Param = CefV8Value.CreateDouble((long)value);
            else if (value is double)
                v8Param = CefV8Value.CreateDouble((double)value);
            else if (value is bool)
                v8Param = CefV8Value.CreateBool((bool)value);
            else if (value is DateTime)
                v8Param = CefV8Value.CreateDate((DateTime)value);
            else if (value == null)
                v8Param = CefV8Value.CreateNull();
            else if (value.GetType().IsEnum)
                v8Param = CefV8Value.CreateString(value.ToString());
            else if (value is JValue)
                v8Param = ConvertAndSetValue(((JValue)value).Value, accessor);
            else if (value is JArray)
                v8Param = createCefObjectFromJavascriptArray((JArray)value, accessor);
            else if (value is Array)
                v8Param = createCefObjectFromArray((Array)value, accessor);
            else if (value is JObject)
                v8Param = createCefObjectFromJavascriptObject((JObject)value, accessor);
            else
                v8Param = createCefObjectFromDotNetObject(value, accessor);

            return v8Param;
        }

        /// <summary>
        /// Builds a plain object from the public instance properties and then the public instance
        /// fields; private members are not copied. Each value goes through ConvertAndSetValue, so
        /// nested .NET objects become nested JavaScript objects.
        /// </summary>
        private static CefV8Value createCefObjectFromDotNetObject(object value, CefV8Accessor accessor)
        {
            Type type = value.GetType();

            CefV8Value cefObj = CefV8Value.CreateObject(accessor);

            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);

            foreach (PropertyInfo prop in properties)
            {
                // An indexer (a collection's Item) has no value to read without an index.
                if (prop.GetIndexParameters().Length > 0)
                    continue;

                object propVal = prop.GetValue(value, null);
                CefV8Value v8Val = ConvertAndSetValue(propVal, accessor);
                cefObj.SetValue(prop.Name, v8Val, CefV8PropertyAttribute.None);
            }

            foreach (FieldInfo field in fields)
            {
                object filedVal = field.GetValue(value);
                CefV8Value v8Val = ConvertAndSetValue(filedVal, accessor);
                cefObj.SetValue(field.Name, v8Val, CefV8PropertyAttribute.None);
            }

            return cefObj;
        }

        /// <summary>
        /// Passes V8 values that were built earlier straight through, with no conversion.
        /// </summary>
        public void Execute(params CefV8Value[] args)
        {
            if (Context.Enter())
            {
                Value.ExecuteFunction(null, args);
                Context.Exit();
            }
        }
    }
}
