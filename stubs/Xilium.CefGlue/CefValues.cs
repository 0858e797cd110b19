// Stand-in for CefGlue's process messages and their values: a list holds strings, ints, doubles,
// bools, nulls, binaries and nested lists; setting past the end fills the gap with nulls.
using System.Collections.Generic;

namespace Xilium.CefGlue
{
    public enum CefValueType
    {
        Invalid,
        Null,
        Bool,
        Int,
        Double,
        String,
        Binary,
        List
    }

    public sealed partial class CefProcessMessage
    {
        private CefProcessMessage(string name)
        {
            Name = name;
            Arguments = CefListValue.Create();
        }

        public static CefProcessMessage Create(string name)
        {
            return new CefProcessMessage(name);
        }

        public string Name { get; private set; }

        public CefListValue Arguments { get; private set; }
    }

    public sealed partial class CefListValue
    {
        private readonly List<object> m_Values = new List<object>();

        public static CefListValue Create()
        {
            return new CefListValue();
        }

        public int Count { get { return m_Values.Count; } }

        public CefValueType GetValueType(int index)
        {
            if (index < 0 || index >= m_Values.Count) return CefValueType.Invalid;
            object value = m_Values[index];
            if (value == null) return CefValueType.Null;
            if (value is bool) return CefValueType.Bool;
            if (value is int) return CefValueType.Int;
            if (value is double) return CefValueType.Double;
            if (value is string) return CefValueType.String;
            if (value is CefBinaryValue) return CefValueType.Binary;
            return CefValueType.List;
        }

        public bool SetNull(int index) { return set(index, null); }
        public bool SetBool(int index, bool value) { return set(index, value); }
        public bool SetInt(int index, int value) { return set(index, value); }
        public bool SetDouble(int index, double value) { return set(index, value); }
        public bool SetString(int index, string value) { return set(index, value); }
        /// <summary>
        /// A binary or a list is kept by reference, so later changes to a list show through here;
        /// CEF copies a value that another object owns and otherwise takes it over, invalidating
        /// the passed reference.
        /// </summary>
        public bool SetBinary(int index, CefBinaryValue value) { return set(index, value); }
        public bool SetList(int index, CefListValue value) { return set(index, value); }

        public bool GetBool(int index) { return get<bool>(index); }
        public int GetInt(int index) { return get<int>(index); }
        public double GetDouble(int index) { return get<double>(index); }
        public string GetString(int index) { return get<string>(index); }
        public CefBinaryValue GetBinary(int index) { return get<CefBinaryValue>(index); }
        public CefListValue GetList(int index) { return get<CefListValue>(index); }

        private bool set(int index, object value)
        {
            if (index < 0)
            {
                return false;
            }
            while (m_Values.Count <= index)
            {
                m_Values.Add(null);
            }
            m_Values[index] = value;
            return true;
        }

        private T get<T>(int index)
        {
            return index >= 0 && index < m_Values.Count && m_Values[index] is T ? (T)m_Values[index] : default(T);
        }
    }

    public sealed partial class CefBinaryValue
    {
        private readonly byte[] m_Data;

        private CefBinaryValue(byte[] data)
        {
            m_Data = (byte[])data.Clone();
        }

        public static CefBinaryValue Create(byte[] data)
        {
            return new CefBinaryValue(data);
        }

        public byte[] ToArray()
        {
            return (byte[])m_Data.Clone();
        }
    }
}
