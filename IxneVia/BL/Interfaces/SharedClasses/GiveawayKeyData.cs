using System;

namespace IxneVia.BL.Interfaces.SharedClasses
{
    /// <summary>
    /// Passed from the dock to the page as it is.
    /// </summary>
    [Serializable]
    public class GiveawayKeyData
    {
    }
}
