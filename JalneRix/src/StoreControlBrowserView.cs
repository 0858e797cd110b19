/*
 * Hosts the store page in a CEF browser control and can open a second browser view that shows
 * developer tools for it. The main view builds a StoreAPI and an IxneviaPromotions object around
 * itself and supplies a StoreCefClient as its CEF client. It swallows Tab, arrow, Home and End
 * keys, and opens the tools on Ctrl+Shift+I. At most one tools window exists at a time; it is
 * disposed when it closes or when this view closes.
 */
using System;
using Ixnevia.Cef;
using Xilium.CefGlue;
using IxneVia.BL.Interfaces;
using System.Windows.Input;
using System.Windows;
using System.Windows.Interop;

namespace JalneRix
{
  class StoreControlBrowserView : ControlBrowserViewBase
  {
    private StoreAPI m_StoreAPI;
    private IxneviaPromotions m_PromotionsAPI;
    private Window m_DevToolsWindow;
    private static readonly IxneVia.Client.CommonUtils.Logging.ILogger s_Logger = IxneVia.Client.CommonUtils.Logging.LogHelper.GetLogger();

    /// <summary>
    /// withAPIs is false only for the developer tools view, which then has a null StoreAPI; Close
    /// checks for that.
    /// </summary>
    public StoreControlBrowserView(bool withAPIs = true)
    {
      if (withAPIs)
      {
        m_StoreAPI = new StoreAPI(this);
        // The promotions object receives the StoreAPI built on the line before, so these two lines
        // must stay in this order.
        m_PromotionsAPI = new IxneviaPromotions(this, m_StoreAPI);
      }
    }

    public StoreAPI StoreAPI
    {
      get { return m_StoreAPI; }
    }

    protected override CefClient CreateNewClient()
    {
      return new JalneRix.Web.StoreCefClient(this);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      //Prevent Tab and Scroll key events
      if (e.Key == Key.Tab || e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left 
        || e.Key == Key.Right || e.Key == Key.Home|| e.Key == Key.End) 
      {
        e.Handled = true;
      }
      base.OnKeyDown(e);
    }

    internal Uri LastTargetUrl { get; set; }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      // Matches when both Control and Shift are held, whether or not Alt or Windows is also down.
      if (e.Key == Key.I && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))
      {
        OpenDevToolsWindow();
        e.Handled = true;
      }
      base.OnPreviewKeyDown(e);
    }

    public void OpenDevToolsWindow()
    {
      // A window that already exists is only shown again, so repeating the shortcut never builds a
      // second one.
      if (m_DevToolsWindow != null)
      {
        m_DevToolsWindow.Show();
        return;
      }

      Window devToolsWindow = new Window();
      StoreControlBrowserView browserView = new StoreControlBrowserView(false);
      browserView.IsDevTools = true;
      devToolsWindow.Content = browserView;
      browserView.CreateClient();
      var settings = CefWindowInfo.Create();
      settings.SetAsWindowless(new WindowInteropHelper(devToolsWindow).Handle, false);
      browserView.WindowInfo = settings;


      Host.ShowDevTools(settings, browserView.Client, new CefBrowserSettings(), new CefPoint());
      devToolsWindow.Title = "Store Developer Tools";
      devToolsWindow.Owner = ParentWindow;
      devToolsWindow.Show();
      m_DevToolsWindow = devToolsWindow;
      // The Closed handler disposes the tools view and clears this field, so the next request
      // builds a fresh window.
      m_DevToolsWindow.Closed += m_DevToolsWindow_Closed;
    }

    void m_DevToolsWindow_Closed(object sender, EventArgs e)
    {
      m_DevToolsWindow.Closed -= m_DevToolsWindow_Closed;
      StoreControlBrowserView browserView = (StoreControlBrowserView)m_DevToolsWindow.Content;
      browserView.Dispose();
      m_DevToolsWindow = null;
    }

    public override void Close()
    {
      // The tools window is closed before this view disposes itself and closes its base.
      if (m_DevToolsWindow != null)
      {
        m_DevToolsWindow.Close();
        m_DevToolsWindow = null;
      }

      if (StoreAPI != null)
      {
        StoreAPI.CloseDockConnection();
      }

      Dispose();
      base.Close();
    }
  }
}
