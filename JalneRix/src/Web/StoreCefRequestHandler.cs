/*
 * Filters the store browser's requests and reacts when its renderer process ends. Requests that
 * are allowed go on to the base handler. Any other request is handed to HandleUrlOnDock and
 * cancelled. When the renderer ends with any status other than AbnormalTermination, the store
 * window is hidden, StoreAPI is told about the crash, and the window is closed.
 */
using Xilium.CefGlue;
using IxneVia.Client.CommonUtils.Logging;
using System;

namespace JalneRix.Web
{
  /// <summary>
  /// Top-level navigations outside the base URL host, devtools, promo and jalnerix are cancelled
  /// and sent to the dock.
  /// </summary>
  class StoreCefRequestHandler : CefRequestHandler
  {
    private static readonly ILogger s_Logger = LogHelper.GetLogger();
    private static Uri s_Uri = null;
    protected override bool OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request)
    {
      // The base URL is read once and kept in a static field, so later changes to BaseURL do not
      // affect this filter.
      if (s_Uri == null)
      {
        s_Uri = new Uri(WindowStoreViewModel.Instance.BaseURL);
      }
      // Only the scheme, host and port are kept, followed by a trailing slash, so any path on the
      // base host passes.
      var baseUrlString = s_Uri.Scheme + "://" + s_Uri.Authority + "/";
      // Requests of every type other than MainFrame pass unchanged; only top-level navigations are
      // checked.
      if (request.ResourceType != CefResourceType.MainFrame || request.Url.StartsWith(baseUrlString, StringComparison.OrdinalIgnoreCase) ||
                request.Url.StartsWith("chrome-devtools://") || request.Url.StartsWith("promo", StringComparison.OrdinalIgnoreCase) || request.Url.StartsWith("jalnerix", StringComparison.OrdinalIgnoreCase))
      {
        return base.OnBeforeResourceLoad(browser, frame, request);
      }

      IxneviaCefResourceHandler.HandleUrlOnDock(request.Url);
      return true;
    }

    protected override void OnRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status)
    {
      s_Logger.LogWarning("Renderer terminated. reason: " + status);

      if (status != CefTerminationStatus.AbnormalTermination)
      {
        // Invoke waits until the crash handling has run on the application's dispatcher thread,
        // where the window can be used.
        System.Windows.Application.Current.Dispatcher.Invoke(new Action(handleRenderProcessCrash));
      }
    }

    private void handleRenderProcessCrash()
    {
      App app = (App)System.Windows.Application.Current;
      app.StoreWindow.Hide();

      app.StoreWindow.BrowserView.StoreAPI.HandleRenderProcessCrash();

      app.StoreWindow.Close();
    }
  }
}
