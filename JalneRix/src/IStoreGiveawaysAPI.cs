/*
 * Declares the giveaway calls keyed by a uid string, plus executeAction, which takes an action
 * type name and its data as JSON text.
 */
using ODKv2API;
using System;

namespace JalneRix
{
    public interface IStoreGiveawaysAPI
    {
        void getGiveawayInfo(String uid, JSFunctionDescriptor callback);
        void claimGiveawayKey(String uid, JSFunctionDescriptor callback);
        void executeAction(string actionTypeName, string actionDataJson, JSFunctionDescriptor callback = null);

        event EventHandler onGiveawayAchieved;
    }
}
