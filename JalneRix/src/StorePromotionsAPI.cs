/*
 * Serves the page's "promotions" API. The internal notifications first raise a page event and then
 * inform the dock when CheckConnectionState allows it. getReadyPromotion instead registers the
 * page callback and passes its id to the dock.
 */
using System;
using IxneVia.BL.Interfaces.Service;
using IxneVia.BL.Interfaces.Web;

namespace JalneRix
{
  class StorePromotionsAPI : ODKv2APILocalHelper, IStorePromotionsAPI
  {
    public StorePromotionsAPI(IBrowserView i_BrowserView)
      : base(i_BrowserView)
    {
    }

    protected override string Name { get { return "promotions"; } }
    
    internal void NotifyPromotionReactionTrue()
    {
      // The page event fires before the connection check, so it is raised even when the dock is
      // not notified.
      InvokeEvent("onClosePromotion", null, "");
      if (CheckConnectionState(new Action(NotifyPromotionReactionTrue)))
      {
        DockApi.NotifyPromotionReaction(true);
      }
    }

    internal void NotifyPromotionContentReady()
    {
      InvokeEvent("onPromotionContentReady", null, "");
      if (CheckConnectionState(new Action(NotifyPromotionContentReady)))
      {
        DockApi.NotifyPromotionContentReady();
      }
    }

    public event EventHandler onClosePromotion;
    public event EventHandler onPromotionContentReady;
    #region IStorePromotionsAPI implementation
    public void getReadyPromotion(ODKv2API.JSFunctionDescriptor callback)
    {
      if (CheckConnectionState(new Action<ODKv2API.JSFunctionDescriptor>(getReadyPromotion), callback))
      {
        long callBackId = AddCallback(callback);
        DockApi.getReadyPromotion(callBackId);
      }
    }

    internal void ClosePromotion()
    {
      // Raises the same page event as an accepted promotion; only the false value sent to the dock
      // differs.
      InvokeEvent("onClosePromotion", null, "");
      if (CheckConnectionState(new Action(ClosePromotion)))
      {
        DockApi.NotifyPromotionReaction(false);
      }
    }

    #endregion
  }
}
