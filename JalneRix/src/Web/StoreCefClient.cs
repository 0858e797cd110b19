/*
 * Supplies the store browser's load, request and life span handlers. Each getter builds its
 * handler on the first call and returns that same instance afterwards, so one client shares one
 * handler of each kind across all its requests. The load handler and the life span handler are
 * given this client.
 */
using Ixnevia.Cef;
using Xilium.CefGlue;
using IxneVia.BL.Interfaces.Web;

namespace JalneRix.Web
{
  class StoreCefClient : IxneviaBasicCefClient
  {
    StoreControlBrowserView m_Container;
    StoreCefLoadHandler m_LoadHandler;
    StoreCefRequestHandler m_RequestHandler;
    StoreCefLifeSpanHandler m_LifeSpanHandler;

    public StoreCefClient(StoreControlBrowserView i_BrowserView)
      : base(i_BrowserView)
    {
      m_Container = i_BrowserView;
    }

    protected override CefLoadHandler GetLoadHandler()
    {
      if (m_LoadHandler == null)
      {
        m_LoadHandler = new StoreCefLoadHandler(this);
      }

      return m_LoadHandler;
    }

    protected override CefRequestHandler GetRequestHandler()
    {
      if (m_RequestHandler == null)
      {
        m_RequestHandler = new StoreCefRequestHandler();
      }

      return m_RequestHandler;
    }

    protected override CefLifeSpanHandler GetLifeSpanHandler()
    {
      if (m_LifeSpanHandler == null)
      {
        m_LifeSpanHandler = new StoreCefLifeSpanHandler(this);
      }
      return m_LifeSpanHandler;
    }
  }
}
