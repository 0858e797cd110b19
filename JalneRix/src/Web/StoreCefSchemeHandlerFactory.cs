/*
 * Provides two CEF scheme handler factories. One builds a new StoreCefResourceHandler for every
 * request and the other a new IxneviaCefResourceHandler, whatever the scheme name.
 */
using Xilium.CefGlue;
using Ixnevia.Cef;

namespace JalneRix.Web
{
  internal sealed class StoreSchemeHandlerFactory : CefSchemeHandlerFactory
  {
    protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
    {
      return new StoreCefResourceHandler();
    }
  }

  internal sealed class IxneviaSchemeHandlerFactory : CefSchemeHandlerFactory
  {
    protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
    {
      return new IxneviaCefResourceHandler();
    }
  }
}
