/*
 * Serves promo URLs from files on disk. The factory gives each request a new
 * IxneviaPromoResourceHandler. That handler maps host and path to a file under PromotionsFolder,
 * reads the whole file into m_responseData and continues the request at once.
 */
using System;
using System.IO;
using System.Threading;
using Ixnevia.Cef;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using Xilium.CefGlue;

namespace JalneRix.Web
{
  /// <summary>
  /// promo://host/path serves the file host\path of the promotions folder, as jalnerix:// does for
  /// the store version folder.
  /// </summary>
  internal sealed class IxneviaPromoSchemeHandlerFactory : CefSchemeHandlerFactory
  {
    protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
    {
      return new IxneviaPromoResourceHandler();
    }
  }

  class IxneviaPromoResourceHandler : CefResourceHandlerBase
  {
    private static readonly ILogger s_Logger = LogHelper.GetLogger();

    internal static string PromotionsFolder
    {
      get { return Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "Promotions"); }
    }

    protected override bool ProcessRequest(CefRequest request, CefCallback callback)
    {
      // The counter is static and shared by every handler, so it is raised atomically.
      Interlocked.Increment(ref CefResourceHandlerBase.m_requestNo);
      m_Url = request.Url;
      var uri = new Uri(m_Url);
      getMimeType(request);

      // The trailing separator keeps a sibling such as PromotionsOld from passing the StartsWith
      // check below.
      string root = Path.GetFullPath(PromotionsFolder) + Path.DirectorySeparatorChar;
      string path = Path.GetFullPath(Path.Combine(root, uri.Host + Path.DirectorySeparatorChar +
        uri.LocalPath.Substring(1).Replace('/', Path.DirectorySeparatorChar)));
      // A path that resolves outside the root, or that names no existing file, is logged and
      // refused with false.
      if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase) || !File.Exists(path))
      {
        s_Logger.LogError(String.Format("Promotion file not found for url: {0}", uri));
        return false;
      }

      m_responseData = File.ReadAllBytes(path);
      // The data is already in memory, so the request can continue immediately.
      callback.Continue();
      return true;
    }
  }
}
