using System;

namespace IxneVia.BL.Interfaces.ODKv2
{
    /// <summary>
    /// The name under which a type is injected into a page's script context, in place of its .NET name.
    /// </summary>
    public class InjectedNameAttribute : Attribute
    {
        public InjectedNameAttribute(string i_Name)
        {
            Name = i_Name;
        }

        public string Name { get; private set; }
    }
}
