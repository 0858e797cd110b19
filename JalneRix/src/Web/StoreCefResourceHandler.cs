/*
 * Answers the store browser's custom-scheme requests. It fills the base handler's response data
 * and MIME type, then calls Continue on the callback. File URLs resolve under the store version
 * folder. App URLs return an installed app's icon, and game URLs return a cached dock icon or a
 * built-in default. Skin URLs return an icon, a preview image, a built-in default, or an FPS
 * preview drawn from two slices of one image. Each branch returns true only after setting the data
 * and continuing; otherwise it returns false and the request is cancelled.
 */
using Ixnevia.Cef;
using Xilium.CefGlue;
using System.Threading;
using System;
using System.Windows;
using System.IO;
using IxneVia.Client.CommonUtils.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using IxneVia.BL.Interfaces.Service;
using IxneVia.BL.Interfaces;
using System.Drawing;
using JalneRix.Properties;
using IxneVia.Client.CommonUtils;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using TalneLia;

namespace JalneRix.Web
{
  /// <summary>
  /// Serves the custom schemes: jalnerix maps to files under the store version folder, and
  /// jalnerix-resource serves app, game and skin images.
  /// </summary>
  class StoreCefResourceHandler : CefResourceHandlerBase
  {
    private static readonly ILogger s_Logger = LogHelper.GetLogger();
    [DllImport("user32.dll")]
    private static extern global::System.IntPtr LoadCursorFromFile(string fileName);
    protected override bool ProcessRequest(CefRequest request, CefCallback callback)
    {
      // Interlocked is used because the counter is a static field shared by every handler
      // instance.
      Interlocked.Increment(ref CefResourceHandlerBase.m_requestNo);
      m_Url = request.Url;
      var uri = new Uri(m_Url);
      if (uri.Scheme.Equals("jalnerix", StringComparison.OrdinalIgnoreCase))
      {
        // For image requests, handleFileResourceUrl may replace this MIME type using the file
        // extension.
        getMimeType(request);
        return handleFileResourceUrl(request, uri, callback);
      }
      else if (uri.Scheme.Equals("jalnerix-resource", StringComparison.OrdinalIgnoreCase))
      {
        if (uri.Host.Equals("app", StringComparison.OrdinalIgnoreCase))
        {
          return handleAppResourceUrl(uri, callback);
        }
        else if (uri.Host.Equals("game", StringComparison.OrdinalIgnoreCase))
        {
          return handleGameResourceUrl(uri, callback);
        }
        // start Skins logic
        else if (uri.Host.Equals("skin", StringComparison.OrdinalIgnoreCase))
        {
          return HandleSkinResourceUrl(uri, callback);
        }
      }
      // Unknown schemes or hosts cancel the request.
      return false;
    }

    private bool handleFileResourceUrl(CefRequest request, Uri uri, CefCallback callback)
    {
      string path = null;
      // Take a URL with host pages and path /a/b.html. Dropping the leading slash gives a\b.html,
      // and the result is pages\a\b.html under the store version folder.
      string relativePath = uri.LocalPath.Substring(1).Replace('/', System.IO.Path.DirectorySeparatorChar);

      try
      {
        path = System.IO.Path.Combine(WindowStoreViewModel.Instance.StoreVersionPath, uri.Host + System.IO.Path.DirectorySeparatorChar + relativePath);
        // Rejects a path whose full form, after segments such as .. are resolved, does not lie
        // under the store version folder.
        if (!IsInsideFolder(WindowStoreViewModel.Instance.StoreVersionPath, path))
        {
          s_Logger.LogError(String.Format("Store file resource url points outside the store folder: {0}", uri));
          return false;
        }
      }
      catch(Exception e)
      {
        s_Logger.LogError(String.Format("Error while trying to handle store file resource url for url: {0}. {1}", uri, e));
        s_Logger.LogError("handleFileResourceUrl - IN EXCEPTION - path1: " + WindowStoreViewModel.Instance.StoreVersionPath);
        s_Logger.LogError("handleFileResourceUrl - IN EXCEPTION - path2 a: " + uri.Host);
        s_Logger.LogError("handleFileResourceUrl - IN EXCEPTION - path2 b: " + relativePath);

        IxneVia.Client.CommonUtils.Logging.CrashExceptionsHandler.SaveException(e, "StoreCef", VersionNumber.VERSION_NUMBER);
        return false;
      }
      if (File.Exists(path))
      {
        // Image requests take their type from the extension, so logo.png becomes image/png. A file
        // with no extension keeps the type set earlier.
        if (request.ResourceType == CefResourceType.Image)
        {
          string ext = System.IO.Path.GetExtension(path);
          if (!String.IsNullOrEmpty(ext))
          {
            ext = ext.Substring(1);
            m_mimeType = "image/" + ext;
          }
        }

        try
        {
          using (Stream stream = System.IO.File.OpenRead(path))
          {
            // The whole file is read into memory and becomes the response body.
            var bytes = new byte[stream.Length];
            stream.Read(bytes, 0, (int)stream.Length);

            m_responseData = bytes;
          }
        }
        catch (Exception ex)
        {
          s_Logger.LogError("Couldn't create file stream for file " + path + ": " + ex);
          IxneVia.Client.CommonUtils.Logging.CrashExceptionsHandler.SaveException(ex, "StoreCef", VersionNumber.VERSION_NUMBER);
          return false;
        }

        callback.Continue();
        return true;
      }
      else
      {
        // A missing page for a top-level navigation shows the store's page-not-found message with
        // a Restart option. A missing sub-resource is simply cancelled.
        if (request.ResourceType == CefResourceType.MainFrame)
        {
          var app = (App)Application.Current;
          app.StoreWindow.BrowserView.StoreAPI.ShowErrorMessage("__MSG_404_PageNotFound__", new[] { "Restart" });
          return false;
        }
      }
      return false;
    }


    private bool handleAppResourceUrl(Uri uri, CefCallback callback)
    {
      // A path of /uid/icon has the segments /, uid/ and icon, so at least three are needed. The
      // trailing slash is removed from the second segment to get the uid.
      if (uri.Segments.Length >= 3)
      {
        string appUid = uri.Segments[1].Remove(uri.Segments[1].Length - 1);
        // A uid that names no installed app gives no icon path, so the request fails.
        LocalAppData appData = AppsManager.Instance.GetAppData(appUid);

        String iconPathOnDisk = appData?.IconPathOnDisk;

        if (File.Exists(iconPathOnDisk))
        {
          using (Stream stream = File.OpenRead(iconPathOnDisk))
          {
            var bytes = new byte[stream.Length];
            stream.Read(bytes, 0, (int)stream.Length);

            // The response is always labelled image/png, whatever the icon file's actual format.
            m_mimeType = "image/png";
            m_responseData = bytes;
          }
          callback.Continue();
          return true;
        }
      }
      return false;
    }

    private bool handleGameResourceUrl(Uri uri, CefCallback callback)
    {
      if (uri.Segments.Length >= 3)
      {
        string gameId = uri.Segments[1].Remove(uri.Segments[1].Length - 1);

        string iconsFolder = Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "DockIconsCache");
        // The 64-pixel PNG is tried first, then a BMP. For id 42 these files are
        // DockIcon_42_64_Over.png and DockIcon_42_Over.bmp.
        string path = Path.Combine(iconsFolder, "DockIcon_" + gameId + "_64_Over.png");

        if (!File.Exists(path))
        {
          path = Path.Combine(iconsFolder, "DockIcon_" + gameId + "_Over.bmp");
        }

        // The folder check rejects an id whose .. segments would lead outside the icon cache.
        if (IsInsideFolder(iconsFolder, path) && File.Exists(path))
        {
          using (Stream stream = File.OpenRead(path))
          {
            var bytes = new byte[stream.Length];
            stream.Read(bytes, 0, (int)stream.Length);

            m_mimeType = "image/png";
            m_responseData = bytes;
          }
          callback.Continue();
          return true;
        }
        else
        {
          // When neither file qualifies, the built-in default icon is sent. A game request with at
          // least three segments therefore always succeeds.
          m_mimeType = "image/png";
          m_responseData = Resources.DefaultGameIcon;
          callback.Continue();
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// With exactly three segments, the request is for the skin's icon. With more, the fourth
    /// segment names the preview kind, as in /uid/preview/dock; the third segment is never checked.
    /// </summary>
    private bool HandleSkinResourceUrl(Uri i_Uri, CefCallback i_Callback)
    {
      if (i_Uri.Segments.Length < 3)
      {
        return false;
      }

      var loaded = false;
      m_responseData = null;
      // Each branch below sets its own data, and every one is sent as PNG.
      m_mimeType = "image/png";
    
      string appUid = i_Uri.Segments[1].Remove(i_Uri.Segments[1].Length - 1);

      LocalAppData appData = AppsManager.Instance.GetAppData(appUid);
      
      string appPathOnDisk = "";
      string appIconPathOnDisk = "";
      if (null != appData)
      {
        // Missing app data or paths become empty strings. The lookups below then use relative
        // paths, and when those files are not found, the built-in defaults are used.
        appPathOnDisk = appData.PathOnDisk ?? "";
        appIconPathOnDisk = appData.IconPathOnDisk ?? "";
      }

      if ((i_Uri.Segments.Length == 3) && !AppsManager.IsDefaultIxneviaSkinApp(appData))
      {
        loaded = LoadFileToBuffer(appIconPathOnDisk);
      }

      else if ((i_Uri.Segments.Length == 3) && AppsManager.IsDefaultIxneviaSkinApp(appData))
      {
        m_responseData = Resources.DefaultSkinIcon;
        loaded = true;
      }
     
      else
      {
        // This segment keeps its trailing slash when more segments follow, so /uid/x/dock/ yields
        // dock/, which matches no kind and fails.
        string skinsUrl = i_Uri.Segments[3];

        //Decide which kind of preview it should request.
        if (String.Equals(skinsUrl, "dock", StringComparison.OrdinalIgnoreCase) || String.Equals(skinsUrl, "windows", StringComparison.OrdinalIgnoreCase))
        {
          // First, we try to load the preview from the folder of the app        
          loaded = LoadFileToBuffer(Path.Combine(appPathOnDisk, "previews\\" + skinsUrl + "preview.png"));

          // In case it couldn't load, we'll load an internal default preview image.
          if (!loaded)
          {
            // For dock the app file is previews\dockpreview.png. A missing dock file falls back to
            // the dock default, and any other missing file falls back to the windows default.
            if (String.Equals(skinsUrl, "dock", StringComparison.OrdinalIgnoreCase))
            {
              m_responseData = Resources.DefaultDockPreview;
            }
            else
            {
              m_responseData = Resources.DefaultWindowsPreview;
            }
            loaded = true;
          }
        }
        else if (String.Equals(skinsUrl, "games", StringComparison.OrdinalIgnoreCase))
        {
          // Games and sounds previews always use the built-in images; nothing is read from the app
          // folder.
          m_responseData = Resources.DefaultGamesPreview;
          loaded = true;
        }
        else if (String.Equals(skinsUrl, "sounds", StringComparison.OrdinalIgnoreCase))
        {
          m_responseData = Resources.DefaultSoundsPreview;
          loaded = true;
        }
        else if (String.Equals(skinsUrl, "fps", StringComparison.OrdinalIgnoreCase))
        {
          // Reads FPS.png from the app's Images folder, not from the previews folder.
          loaded = GenerateFpsPreview(Path.Combine(appPathOnDisk, "Images"), appUid);
        }
        else if (String.Equals(skinsUrl, "cursors", StringComparison.OrdinalIgnoreCase))
        {
          loaded = LoadFileToBuffer(Path.Combine(appPathOnDisk, "previews\\cursorspreview.png"));
         
          if (!loaded)
          {
            m_responseData = Resources.DefaultCursorsPreview;
            loaded = true;
          }
        }
      }

      // An unknown kind or a missing icon file leaves loaded false, which is logged and cancels
      // the request.
      if (loaded)
      {
        i_Callback.Continue();        
      }
      else
      {
        s_Logger.LogError(String.Format("Resource/App not found for Uri {0}.", i_Uri));
      }
      return loaded;
    }

    /// <summary>
    /// Both paths are made absolute, which resolves . and .. segments. The root gets a trailing
    /// separator so that a base of C:\Store does not accept the sibling C:\Store2. An empty base
    /// resolves to the current directory.
    /// </summary>
    private static bool IsInsideFolder(string i_BaseFolder, string i_Path)
    {
      string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(i_BaseFolder) ? "." : i_BaseFolder);
      if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
      {
        root += System.IO.Path.DirectorySeparatorChar;
      }
      return System.IO.Path.GetFullPath(i_Path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns false without setting m_responseData when the path is empty or missing. A read error
    /// also returns false.
    /// </summary>
    private bool LoadFileToBuffer(string i_AppIconPathOnDisk)
    {
      if (string.IsNullOrEmpty(i_AppIconPathOnDisk) || !System.IO.File.Exists(i_AppIconPathOnDisk))
      {
        return false;
      }

      try
      {
        using (Stream stream = System.IO.File.OpenRead(i_AppIconPathOnDisk))
        {
          var bytes = new byte[stream.Length];
          stream.Read(bytes, 0, (int)stream.Length);

          m_responseData = bytes;         
        }
      }
      catch
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// In this function we create a dynamic preview image from two parts of the app's FPS image.
    /// </summary>
    private bool GenerateFpsPreview(string i_AppPathOnDisk, string i_Uid)
    {
      // Any failure, such as an image that cannot be decoded, is logged at info level and returns
      // false.
      try
      {      
        Bitmap appIconBitmap = null;
        if (System.IO.File.Exists(System.IO.Path.Combine(i_AppPathOnDisk, "FPS.png")))
        {
          appIconBitmap = Image.FromFile(System.IO.Path.Combine(i_AppPathOnDisk, "FPS.png")) as Bitmap;
        }

        // A missing FPS.png, or one that does not load as a Bitmap, falls back to the built-in
        // default image.
        if (appIconBitmap == null)
        {
          appIconBitmap = (Bitmap) Image.FromStream(new MemoryStream(Resources.DefaultFpsPreview));
        }

        // Create a new image that we'll paste the icon into.
        using (appIconBitmap)
        using (var previewImage = new Bitmap(256, 128))
        using (Graphics gr = Graphics.FromImage(previewImage))
        {
          gr.SmoothingMode = SmoothingMode.HighQuality;
          gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
          gr.PixelOffsetMode = PixelOffsetMode.HighQuality;
          // The 256 by 128 preview holds two source slices of 120 by 128, each stretched to 128 by
          // 128. Source x 252 to 372 is drawn at x 4 to 132, and source x 0 to 120 at x 124 to
          // 252. The slices overlap by 8 pixels, and the second is drawn on top.
          Rectangle appIconPos = new Rectangle(4, 0, 128, 128);
          gr.DrawImage(appIconBitmap, appIconPos, 252, 0, 120, 128, GraphicsUnit.Pixel);
          Rectangle appIconPos2 = new Rectangle(124, 0, 128, 128);
          gr.DrawImage(appIconBitmap, appIconPos2, 0, 0, 120, 128, GraphicsUnit.Pixel);

          using (MemoryStream imageStream = new MemoryStream())
          {
            previewImage.Save(imageStream, ImageFormat.Png);
            m_responseData = imageStream.ToArray();            
            // Returning from inside the using blocks still disposes the stream, the graphics, the
            // preview and the source bitmap.
            return true;
          }
        }        
      }      
      catch (Exception ex)
      {
        s_Logger.LogInfo("Error while trying to generate FPS image for skin " + i_Uid + ": " + ex.Message);
      }

      return false;
    }
  }
}
