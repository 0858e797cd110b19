/*
 * Forwards promotion reactions and content-ready signals from the page to the store's promotions
 * API, which raises page events and notifies the dock.
 */
using IxneVia.BL.Interfaces.Web;
using IxneVia.BL.Interfaces.Service;

namespace JalneRix
{
  class IxneviaPromotions : ODKv2APILocalHelper, ODKv2API.IIxneviaPromotions
  {
    private StoreAPI m_StoreAPI;
    public IxneviaPromotions(IBrowserView i_BrowserView, StoreAPI i_StoreAPI)
      : base(i_BrowserView)
    {
      m_StoreAPI = i_StoreAPI;
    }

    protected override string Name { get { return "IxneviaPromotions"; } }

    #region IIxneviaPromotions implementation
    public void PromotionReaction(bool reaction)
    {
      // A false reaction closes the promotion and a true one reports acceptance; both paths raise
      // onClosePromotion on that API.
      if (!reaction)
      {
        (m_StoreAPI.promotions as StorePromotionsAPI).ClosePromotion();
      }
      else
      {
        (m_StoreAPI.promotions as StorePromotionsAPI).NotifyPromotionReactionTrue();
      }
    }

    public void NotifyContentReady()
    {
      (m_StoreAPI.promotions as StorePromotionsAPI).NotifyPromotionContentReady();
    }
    #endregion
  }
}
