/*
 * Hands URLs from the browser to the store's StoreAPI instead of loading them. The resource
 * handler does this for each request it receives and then cancels the request. The life span
 * handler does it for each popup and returns true, which blocks the popup. Both reach the API
 * through the App's StoreWindow and its BrowserView.
 */
using Ixnevia.Cef;
using Xilium.CefGlue;


using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces;
using System.Windows;
using IxneVia.Client.CommonUtils;
using IxneVia.BL.Interfaces.Web;

namespace JalneRix.Web
{
  class IxneviaCefResourceHandler : CefResourceHandlerBase
  {
    protected override bool ProcessRequest(CefRequest request, CefCallback callback)
    {
      HandleUrlOnDock(request.Url);
      return false;
    }

    internal static void HandleUrlOnDock(string url)
    {
      var app = (App)Application.Current;
      WindowStore window = app.StoreWindow;
      StoreControlBrowserView browserView = window.BrowserView;
      browserView.StoreAPI.HandleURL(url);
    }
  }

  class StoreCefLifeSpanHandler : IxneviaBasicCefLifeSpanHandler
  {
    public StoreCefLifeSpanHandler(IBrowserViewProvider i_Client) : base(i_Client)
    {
    }

    protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref bool noJavascriptAccess)
    {
      IxneviaCefResourceHandler.HandleUrlOnDock(targetUrl);
      return true;
    }
  }
}
