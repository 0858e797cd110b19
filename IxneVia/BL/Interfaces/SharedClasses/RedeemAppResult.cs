/*
 * Outcome of redeeming an app code, passed to the store's redeem success or error callback.
 */
using System;

namespace IxneVia.BL.Interfaces.SharedClasses
{
    [Serializable]
    public class RedeemAppResult
    {
        public string Status { get; set; }
        public string AuthorizationKey { get; set; }
        public string AppID { get; set; }
        public string AppName { get; set; }
    }
}
