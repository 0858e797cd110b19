/*
 * Connects the store's web page to the dock and the desktop. The constructor builds one API object
 * per area on the same browser view, and the page reaches them through the read-only properties.
 * Dock-bound calls check the connection first and forward to DockApi, passing AddCallback's id so
 * the dock's answer can reach the page's callback; desktop calls such as clipboard, message boxes
 * and focus move to the GUI thread through RunOnGUI or the window's Dispatcher. The store calls
 * region holds the methods the rest of the store uses.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Xml;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.CommonUtils.Logging;
using ODKv2API;
using TalneLia;

namespace JalneRix
{
  /// <summary>
  /// The page's root script object (window.JalneRix): builds and hands out the store's API objects
  /// and carries the top-level calls.
  /// </summary>
  class StoreAPI : ODKv2APILocalHelper, IStoreAPI
  {
    /// <summary>
    /// Tagged StoreAPI, because it is created in this class's static constructor.
    /// </summary>
    private static readonly ILogger s_Logger = LogHelper.GetLogger();

    private readonly StoreWindowAPI m_Window;
    private readonly StoreFriendsAPI m_Friends;
    private readonly StoreChatAPI m_Chat;
    private readonly StoreAppsAPI m_Apps;
    private readonly StoreSkinsAPI m_Skins;
    private readonly StoreGamesAPI m_Games;
    private readonly StoreGiveawaysAPI m_Giveaways;
    private readonly StorePromotionsAPI m_Promotions;
    private readonly StoreLoginAPI m_Login;
    private readonly StoreLogAPI m_Log;
    /// <summary>
    /// Backing fields for the properties whose values are also published when set.
    /// </summary>
    private string m_Opener;
    private string m_LaunchedWithServerTesting;

    public StoreAPI(IBrowserView i_BrowserView)
      : base(i_BrowserView)
    {
      m_Window = new StoreWindowAPI(i_BrowserView);
      m_Friends = new StoreFriendsAPI(i_BrowserView);
      m_Chat = new StoreChatAPI(i_BrowserView);
      m_Apps = new StoreAppsAPI(i_BrowserView);
      // The skins API is given the apps API, so m_Apps must be built before it.
      m_Skins = new StoreSkinsAPI(i_BrowserView, m_Apps);
      m_Games = new StoreGamesAPI(i_BrowserView);
      m_Giveaways = new StoreGiveawaysAPI(i_BrowserView);
      m_Promotions = new StorePromotionsAPI(i_BrowserView);
      m_Login = new StoreLoginAPI(i_BrowserView);
      m_Log = new StoreLogAPI(i_BrowserView);
    }

    #region IStoreAPI properties

    public IStoreWindowAPI window { get { return m_Window; } }
    public IStoreFriendsAPI friends { get { return m_Friends; } }
    public IStoreChatAPI chat { get { return m_Chat; } }
    public IStoreAppsAPI apps { get { return m_Apps; } }
    public IStoreSkinsAPI skins { get { return m_Skins; } }
    public IStoreGamesAPI games { get { return m_Games; } }
    public IStoreGiveawaysAPI giveaways { get { return m_Giveaways; } }
    public IStorePromotionsAPI promotions { get { return m_Promotions; } }
    public IStoreLoginAPI login { get { return m_Login; } }
    public IIxneviaLog log { get { return m_Log; } }

    public string version { get { return VersionNumber.VERSION_NUMBER; } }

    public string opener
    {
      get { return m_Opener; }
      set
      {
        // The field answers reads from .NET code, while SetProperty publishes the same value under
        // the property's name.
        m_Opener = value;
        SetProperty("opener", value);
      }
    }

    public string launchedWithServerTesting
    {
      get { return m_LaunchedWithServerTesting; }
      set
      {
        m_LaunchedWithServerTesting = value;
        SetProperty("launchedWithServerTesting", value);
      }
    }

    #endregion

    public event EventHandler onShowErrorMessage;
    public event EventHandler onDockConnectionStateChanged;
    public event EventHandler onNavigateToSectionRequired;
    public event EventHandler onDockVisibilityChanged;
    public event EventHandler onStoreShown;

    #region IStoreAPI calls

    public void showDock()
    {
      // When CheckConnectionState returns false the call stops here; it is handed this method, and
      // in other calls also the callback or arguments, so DockApi is only reached once the check
      // passes.
      if (!CheckConnectionState(showDock))
        return;

      DockApi.showDock();
    }

    public void hideDock()
    {
      if (!CheckConnectionState(hideDock))
        return;

      DockApi.hideDock();
    }

    public void getDockVisibilityStatus(JSFunctionDescriptor callback)
    {
      if (!CheckConnectionState(getDockVisibilityStatus, callback))
        return;

      // AddCallback registers the page's callback and returns the callbackId that the dock's
      // getDockVisibilityStatusCallback answer is keyed by.
      DockApi.getDockVisibilityStatus(AddCallback(callback));
    }

    public void getDockConnectionState(JSFunctionDescriptor callback)
    {
      // Answers at once without a connection check, since it reports that very state; the value is
      // sent as its name.
      callback.Invoke(new { status = "success", data = ConnectionState.ToString() });
    }

    public void openUrlInDefaultBrowser(string url)
    {
      // Process.Start hands the URL to the shell, which opens it with the default handler.
      Process.Start(url);
    }

    public void placeOnClipboard(string data)
    {
      // The WPF clipboard needs the GUI (STA) thread, and this method only goes on when RunOnGUI
      // returns true.
      if (!RunOnGUI(placeOnClipboard, data))
        return;

      Clipboard.SetText(data);
    }

    public void getFromClipboard(JSFunctionDescriptor callback)
    {
      if (!RunOnGUI(getFromClipboard, callback))
        return;

      // Clipboard.GetText gives an empty string when the clipboard holds no text.
      callback.Invoke(new { status = "success", data = Clipboard.GetText() });
    }

    /// <summary>
    /// Shows the page's error in a message box; the callback runs once it is dismissed.
    /// </summary>
    public void showErrorMessage(string error, JSFunctionDescriptor callback)
    {
      // BeginInvoke returns at once; the modal box blocks only the queued work on the GUI thread,
      // and the callback runs after OK is pressed.
      ParentWindow.Dispatcher.BeginInvoke(new Action(() =>
      {
        MessageBox.Show(ParentWindow, error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        callback.Invoke(new { status = "success" });
      }));
    }

    public void restart()
    {
      ((App)Application.Current).Restart();
    }

    /// <summary>
    /// The store version that reached this point is kept as the last working one, then the dock
    /// learns that the store is ready.
    /// </summary>
    public void notifyStoreIsReady()
    {
      // Marked valid before the dock is told, so the version counts as working even when the dock
      // connection check stops the second step.
      WindowStoreViewModel.Instance.SetCurrentStoreVersionAsValid();
      notifyDockStoreIsReady();
    }

    private void notifyDockStoreIsReady()
    {
      // A separate method is handed to CheckConnectionState so only the dock step is passed on,
      // never the marking in notifyStoreIsReady.
      if (!CheckConnectionState(notifyDockStoreIsReady))
        return;

      DockApi.NotifyStoreIsReady();
    }

    public void getManifestData(JSFunctionDescriptor callback)
    {
      callback.Invoke(new { status = "success", data = WindowStoreViewModel.Instance.ManifestJsonFullText });
    }

    /// <summary>
    /// The parameters App fetched from the web API and cached in Settings.xml, as JSON text.
    /// </summary>
    public void getConfigurationParameters(JSFunctionDescriptor callback)
    {
      string json = Utils.StoreSettings.ConfigParametersJson;
      // Null and empty text are both reported as an error with no data.
      if (string.IsNullOrEmpty(json))
      {
        callback.Invoke(new { status = "error", error = "no configuration parameters" });
        return;
      }

      callback.Invoke(new { status = "success", data = json });
    }

    public void getWasDockEverIntroduced(JSFunctionDescriptor callback)
    {
      if (!CheckConnectionState(getWasDockEverIntroduced, callback))
        return;

      DockApi.getWasDockEverIntroduced(AddCallback(callback));
    }

    /// <summary>
    /// The dock's intro starts from the centre of the store window.
    /// </summary>
    public void showDockWithIntro(JSFunctionDescriptor callback)
    {
      if (!CheckConnectionState(showDockWithIntro, callback))
        return;

      int centerX;
      int centerY;
      // Computed on each call, so a moved window gives the intro a new start point.
      ParentWindow.GetWindowCenter(out centerX, out centerY);
      DockApi.showDockWithIntro(centerX, centerY, AddCallback(callback));
    }

    public void simulateException(bool onGuiThread)
    {
      s_Logger.LogWarning("simulating an exception, on gui thread: " + onGuiThread);
      // On the GUI path the throw happens later through the dispatcher and this call returns
      // normally; on the other path it is thrown on a new thread with no handler here.
      if (onGuiThread)
      {
        ParentWindow.Dispatcher.BeginInvoke(new Action(() => { throw new Exception("Simulated exception on the GUI thread"); }));
      }
      else
      {
        new Thread(() => { throw new Exception("Simulated exception on a worker thread"); }).Start();
      }
    }

    public void simulateHang()
    {
      s_Logger.LogWarning("simulating a hang of the GUI thread");
      // Sleeping forever on the GUI thread stops every later dispatcher item, window updates
      // included.
      ParentWindow.Dispatcher.BeginInvoke(new Action(() => Thread.Sleep(Timeout.Infinite)));
    }

    public void shutDownIxnevia(bool alsoCloseStore)
    {
      if (!CheckConnectionState(shutDownIxnevia, alsoCloseStore))
        return;

      DockApi.ShutDownIxnevia(alsoCloseStore);
    }

    public void getGlobalInformation(JSFunctionDescriptor callback)
    {
      // Reads the shared Globals at call time and sends one snapshot with status success.
      callback.Invoke(new
      {
        status = "success",
        isInGame = Globals.IsInGame,
        isInForeground = Globals.IsInForeground,
        isConnectedToTheInternet = Globals.IsConnectedToTheInternet,
        launchOrigin = Globals.LaunchOrigin,
        runningGameData = Globals.RunningGameData
      });
    }

    public void requestFocus()
    {
      if (!RunOnGUI(requestFocus))
        return;

      // Activates the window before giving keyboard focus to the browser inside it.
      ParentWindow.Activate();
      ParentWindow.FocusBrowser();
    }

    #endregion

    #region store calls

    /// <summary>
    /// Hands an error to the page (onShowErrorMessage) with the buttons it offers, for example
    /// "Restart" or "Retry".
    /// </summary>
    public void ShowErrorMessage(string i_Error, params string[] i_Buttons)
    {
      s_Logger.LogError("showing error message: " + i_Error);
      // The buttons array is sent as given; with no buttons, params yields an empty array rather
      // than null.
      InvokeEvent("onShowErrorMessage", new { error = i_Error, buttons = i_Buttons }, "");
    }

    public void HandleURL(string url)
    {
      // HandleURL is wrapped as an Action<string>, with a null callback and url as its argument.
      if (!CheckConnectionState(new Action<string>(HandleURL), null, url))
        return;

      DockApi.handleUrl(url);
    }

    public void HandleRenderProcessCrash()
    {
      if (!CheckConnectionState(HandleRenderProcessCrash))
        return;

      DockApi.HandleRenderProcessCrash();
    }

    /// <summary>
    /// Stops the pipe without raising its disconnection; called again while closing, so a second
    /// call finds nothing to stop.
    /// </summary>
    public void CloseDockConnection()
    {
      if (s_DockStoreApiClient != null)
      {
        s_DockStoreApiClient.Stop();
        s_DockStoreApiClient = null;
      }
    }

    /// <summary>
    /// Text of the first element of that name, or null.
    /// </summary>
    public static string GetXmlNodeValue(XmlDocument i_Document, string i_NodeName)
    {
      // GetElementsByTagName searches the whole document in order; InnerText joins all text under
      // the first match, so an empty element gives an empty string, not null.
      XmlNodeList nodes = i_Document.GetElementsByTagName(i_NodeName);
      return nodes.Count > 0 ? nodes[0].InnerText : null;
    }

    #endregion
  }
}
