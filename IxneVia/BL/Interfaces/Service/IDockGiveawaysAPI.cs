/*
 * Giveaway calls to the dock; executeAction's callbackId defaults to 0 when the caller leaves it
 * out.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IDockGiveawaysAPI
    {
        void getGiveawayInfo(string uid, long callbackId);
        void claimGiveawayKey(string uid, long callbackId);
        void executeAction(string actionTypeName, string actionDataJson, long callbackId = 0);
    }
}
