using System;

namespace IxneVia.BL.Interfaces.ODKv2
{
    /// <summary>
    /// The permissions a page needs to use the tagged member or type.
    /// </summary>
    public class RequiredPermissionsAttribute : Attribute
    {
        public RequiredPermissionsAttribute(Permissions i_Permissions)
        {
            Permissions = i_Permissions;
        }

        public Permissions Permissions { get; private set; }
    }
}
