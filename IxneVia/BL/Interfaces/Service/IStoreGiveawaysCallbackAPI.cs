/*
 * Giveaway answers from the dock to the store: getGiveawayInfo, claimGiveawayKey and executeAction
 * each get a success and an error callback keyed by callbackId, and onGiveawayAchieved is an
 * unrequested event.
 */
using IxneVia.BL.Interfaces.SharedClasses;

namespace IxneVia.BL.Interfaces.Service
{
    public interface IStoreGiveawaysCallbackAPI
    {
        void getGiveawayInfoSuccessCallback(long callbackId, string json);
        void getGiveawayInfoErrorCallback(long callbackId, string errorMsg);
        void claimGiveawayKeySuccessCallback(long callbackId, GiveawayKeyData keyData);
        void claimGiveawayKeyErrorCallback(long callbackId, string errorMsg);
        void executeActionSuccessCallback(long callbackId);
        void executeActionErrorCallback(long callbackId, string errorMsg);
        void onGiveawayAchieved();
    }
}
