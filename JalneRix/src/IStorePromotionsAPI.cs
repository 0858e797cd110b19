/*
 * Declares one callback-based promotion query and two promotion events for the store GUI.
 */
using ODKv2API;
using System;

namespace JalneRix
{
    public interface IStorePromotionsAPI
    {
        void getReadyPromotion(JSFunctionDescriptor callback);

        event EventHandler onClosePromotion;
        event EventHandler onPromotionContentReady;
    }
}
