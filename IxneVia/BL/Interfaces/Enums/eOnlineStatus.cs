/*
 * Four presence states, from Offline (0) to Busy (3).
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public enum eOnlineStatus
    {
        Offline,
        Online,
        Away,
        Busy
    }
}
