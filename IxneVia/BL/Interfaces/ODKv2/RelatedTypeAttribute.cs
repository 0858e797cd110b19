using System;

namespace IxneVia.BL.Interfaces.ODKv2
{
    /// <summary>
    /// Names a further type whose enums are injected along with the tagged member.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class RelatedTypeAttribute : Attribute
    {
        public RelatedTypeAttribute(Type i_RelatedType)
        {
            RelatedType = i_RelatedType;
        }

        public Type RelatedType { get; private set; }
    }
}
