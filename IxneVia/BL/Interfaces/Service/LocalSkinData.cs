/*
 * A local app entry that is a skin, with whether it is active.
 */
using System;

namespace IxneVia.BL.Interfaces.Service
{
    [Serializable]
    public class LocalSkinData : LocalAppData
    {
        public bool IsActive { get; set; }
    }
}
