// Stand-in for CefGlue's script (V8) values and contexts. Values are plain .NET objects: a number is
// an int when it is whole, each value has one kind (though, as in CEF, an array or a function also counts as an "object"), an
// object reads a property registered with an access control through its CefV8Accessor, and a function
// runs its CefV8Handler inside the context it was created in.
using System;
using System.Collections.Generic;

namespace Xilium.CefGlue
{
    [Flags]
    public enum CefV8PropertyAttribute
    {
        None = 0,
        ReadOnly = 1,
        DontDelete = 2
    }

    [Flags]
    public enum CefV8AccessControl
    {
        Default = 0,
        ProhibitsOverwriting = 1
    }

    public abstract partial class CefUserData
    {
    }

    public abstract partial class CefV8Handler
    {
        protected internal abstract bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception);
    }

    public abstract partial class CefV8Accessor
    {
        protected internal abstract bool Get(string name, CefV8Value obj, out CefV8Value returnValue, out string exception);

        protected internal abstract bool Set(string name, CefV8Value obj, CefV8Value value, out string exception);
    }

    public sealed partial class CefV8Value
    {
        private enum Kind { Undefined, Null, Bool, Number, String, Date, Array, Object, Function }

        private readonly Kind m_Kind;
        private readonly object m_Value;
        // A key mapped to null is read and written through the accessor.
        private readonly Dictionary<string, CefV8Value> m_Properties = new Dictionary<string, CefV8Value>();
        private readonly List<string> m_Keys = new List<string>();
        private readonly HashSet<string> m_ReadOnly = new HashSet<string>();
        private readonly List<CefV8Value> m_Items = new List<CefV8Value>();
        private CefV8Accessor m_Accessor;
        private CefV8Handler m_Handler;
        private CefV8Context m_Context;
        private CefUserData m_UserData;
        private CefV8Exception m_Exception;

        private CefV8Value(Kind kind, object value)
        {
            m_Kind = kind;
            m_Value = value;
        }

        public static CefV8Value CreateUndefined() { return new CefV8Value(Kind.Undefined, null); }
        public static CefV8Value CreateNull() { return new CefV8Value(Kind.Null, null); }
        public static CefV8Value CreateBool(bool value) { return new CefV8Value(Kind.Bool, value); }
        public static CefV8Value CreateInt(int value) { return new CefV8Value(Kind.Number, (double)value); }
        public static CefV8Value CreateDouble(double value) { return new CefV8Value(Kind.Number, value); }
        public static CefV8Value CreateString(string value) { return new CefV8Value(Kind.String, value); }
        public static CefV8Value CreateDate(DateTime value) { return new CefV8Value(Kind.Date, value); }

        public static CefV8Value CreateArray(int length)
        {
            CefV8Value array = new CefV8Value(Kind.Array, null);
            for (int i = 0; i < length; i++)
            {
                array.m_Items.Add(CreateUndefined());
            }
            return array;
        }

        public static CefV8Value CreateObject(CefV8Accessor accessor)
        {
            return new CefV8Value(Kind.Object, null) { m_Accessor = accessor };
        }

        public static CefV8Value CreateFunction(string name, CefV8Handler handler)
        {
            // CEF creates objects, arrays and functions only while a context is entered and gives
            // null otherwise; this stub creates them anywhere, and a function made with no current
            // context keeps a null context and later runs without entering one.
            return new CefV8Value(Kind.Function, name) { m_Handler = handler, m_Context = CefV8Context.GetCurrentContext() };
        }

        public bool IsUndefined { get { return m_Kind == Kind.Undefined; } }
        public bool IsNull { get { return m_Kind == Kind.Null; } }
        public bool IsBool { get { return m_Kind == Kind.Bool; } }
        public bool IsDouble { get { return m_Kind == Kind.Number; } }
        public bool IsString { get { return m_Kind == Kind.String; } }
        public bool IsDate { get { return m_Kind == Kind.Date; } }
        public bool IsArray { get { return m_Kind == Kind.Array; } }
        public bool IsObject { get { return m_Kind == Kind.Object || m_Kind == Kind.Array || m_Kind == Kind.Function; } }
        public bool IsFunction { get { return m_Kind == Kind.Function; } }

        public bool IsInt
        {
            get { return IsDouble && (double)m_Value % 1 == 0 && (double)m_Value >= int.MinValue && (double)m_Value <= int.MaxValue; }
        }

        public bool GetBoolValue() { return IsBool && (bool)m_Value; }
        public int GetIntValue() { return IsDouble ? (int)(double)m_Value : 0; }
        public double GetDoubleValue() { return IsDouble ? (double)m_Value : 0; }
        public string GetStringValue() { return IsString ? (string)m_Value : null; }
        public DateTime GetDateValue() { return IsDate ? (DateTime)m_Value : default(DateTime); }

        public bool IsSame(CefV8Value that)
        {
            return ReferenceEquals(this, that);
        }

        public bool HasValue(string key)
        {
            return m_Properties.ContainsKey(key);
        }

        public string[] GetKeys()
        {
            return m_Keys.ToArray();
        }

        public CefV8Value GetValue(string key)
        {
            CefV8Value value;
            if (!m_Properties.TryGetValue(key, out value))
            {
                return CreateUndefined();
            }
            if (value == null)
            {
                string exception;
                bool handled = m_Accessor.Get(key, this, out value, out exception);
                m_Exception = exception == null ? null : new CefV8Exception(exception);
                if (!handled || exception != null)
                {
                    value = null;
                }
            }
            return value ?? CreateUndefined();
        }

        public bool SetValue(string key, CefV8Value value, CefV8PropertyAttribute attribute = CefV8PropertyAttribute.None)
        {
            if (m_ReadOnly.Contains(key))
            {
                return false;
            }
            if (m_Properties.ContainsKey(key) && m_Properties[key] == null)
            {
                string exception;
                return m_Accessor.Set(key, this, value, out exception) && exception == null;
            }
            return define(key, value, attribute);
        }

        public bool SetValue(string key, CefV8AccessControl settings, CefV8PropertyAttribute attribute)
        {
            // The settings argument is ignored, so ProhibitsOverwriting has no effect here; CEF
            // passes it on to V8 together with the accessor.
            return m_Accessor != null && !m_ReadOnly.Contains(key) && define(key, null, attribute);
        }

        private bool define(string key, CefV8Value value, CefV8PropertyAttribute attribute)
        {
            if (!m_Properties.ContainsKey(key))
            {
                m_Keys.Add(key);
            }
            m_Properties[key] = value;
            if ((attribute & CefV8PropertyAttribute.ReadOnly) != 0)
            {
                m_ReadOnly.Add(key);
            }
            return true;
        }

        public int GetArrayLength()
        {
            return m_Items.Count;
        }

        public CefV8Value GetValue(int index)
        {
            return index >= 0 && index < m_Items.Count ? m_Items[index] : CreateUndefined();
        }

        public bool SetValue(int index, CefV8Value value)
        {
            if (index < 0)
            {
                return false;
            }
            while (m_Items.Count <= index)
            {
                m_Items.Add(CreateUndefined());
            }
            m_Items[index] = value;
            return true;
        }

        public bool SetUserData(CefUserData userData)
        {
            m_UserData = userData;
            return true;
        }

        public CefUserData GetUserData()
        {
            return m_UserData;
        }

        /// <summary>
        /// Returns null when the handler set an exception; HasException and GetException then tell it.
        /// </summary>
        public CefV8Value ExecuteFunction(CefV8Value obj, CefV8Value[] arguments)
        {
            m_Exception = null;
            if (!IsFunction)
            {
                return null;
            }

            // CEF runs the function in the context that is current at the call, and fails when
            // there is none; this stub instead enters the context the function was created in, and
            // only while that context is still valid.
            bool entered = m_Context != null && m_Context.Enter();
            try
            {
                CefV8Value returnValue;
                string exception;
                if (!m_Handler.Execute((string)m_Value, obj, arguments, out returnValue, out exception))
                {
                    return CreateUndefined();
                }
                if (exception != null)
                {
                    m_Exception = new CefV8Exception(exception);
                    return null;
                }
                return returnValue ?? CreateUndefined();
            }
            finally
            {
                if (entered)
                {
                    m_Context.Exit();
                }
            }
        }

        public bool HasException { get { return m_Exception != null; } }

        public CefV8Exception GetException()
        {
            return m_Exception;
        }
    }

    /// <summary>
    /// A frame's script context. The context last entered on a thread is its current one.
    /// </summary>
    public sealed partial class CefV8Context
    {
        [ThreadStatic]
        private static Stack<CefV8Context> s_Entered;

        private readonly CefFrame m_Frame;
        private readonly CefV8Value m_Global = CefV8Value.CreateObject(null);

        internal CefV8Context(CefFrame frame)
        {
            m_Frame = frame;
        }

        /// <summary>
        /// Valid while its frame holds it.
        /// </summary>
        public bool IsValid { get { return m_Frame.V8Context == this; } }

        public static CefV8Context GetCurrentContext()
        {
            return s_Entered != null && s_Entered.Count > 0 ? s_Entered.Peek() : null;
        }

        public CefV8Value GetGlobal() { return m_Global; }
        public CefBrowser GetBrowser() { return m_Frame.Browser; }
        public CefFrame GetFrame() { return m_Frame; }

        public bool Enter()
        {
            if (!IsValid)
            {
                return false;
            }
            (s_Entered ?? (s_Entered = new Stack<CefV8Context>())).Push(this);
            return true;
        }

        public bool Exit()
        {
            if (GetCurrentContext() != this)
            {
                return false;
            }
            s_Entered.Pop();
            return true;
        }
    }

    /// <summary>
    /// A script exception. Without script sources there are no positions: only the message is set.
    /// </summary>
    public sealed partial class CefV8Exception
    {
        internal CefV8Exception(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
        public int LineNumber { get; }
        public int StartPosition { get; }
        public int EndPosition { get; }
        public int StartColumn { get; }
        public int EndColumn { get; }
        public string SourceLine { get; }
        public string ScriptResourceName { get; }
    }

    public sealed partial class CefV8StackTrace
    {
        private readonly List<CefV8StackFrame> m_Frames = new List<CefV8StackFrame>();

        /// <summary>
        /// No frames are ever added, so FrameCount is always 0 and GetFrame throws for any index;
        /// CEF fills a trace from the running script.
        /// </summary>
        public int FrameCount { get { return m_Frames.Count; } }

        public CefV8StackFrame GetFrame(int index)
        {
            return m_Frames[index];
        }
    }

    public sealed partial class CefV8StackFrame
    {
        public bool IsValid { get; }
        public string ScriptName { get; }
        public string ScriptNameOrSourceUrl { get; }
        public string FunctionName { get; }
        public int LineNumber { get; }
        public int Column { get; }
        public bool IsEval { get; }
        public bool IsConstructor { get; }
    }
}
