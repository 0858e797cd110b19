/*
 * A load handler for the store client that passes the WPF application's dispatcher to its base.
 */
using Ixnevia.Cef;
using Xilium.CefGlue;
using System.Windows;

namespace JalneRix.Web
{
  class StoreCefLoadHandler : IxneviaCefLoadHandlerBase
  {
    public StoreCefLoadHandler(StoreCefClient i_Client)
      : base(i_Client, Application.Current.Dispatcher)
    {
    }
  }
}
