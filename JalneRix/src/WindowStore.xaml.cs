/*
 * Hosts an embedded store browser view in a borderless WPF window and coordinates it with a dock
 * through the browser's StoreAPI. The window starts fully transparent and becomes opaque after the
 * browser's first load finishes, unless the launch is in-game, in which case BringBack makes it
 * opaque later. A Win32 hook installed at SourceInitialized shows or raises the window on a custom
 * message, asks the dock to reconnect on another, and fits maximized bounds to the current
 * monitor's work area. Closing is deferred: the first close is cancelled, the window is hidden and
 * a 30-second timer starts. BringBack or a new show can stop that timer; if it ticks, DoCloseStore
 * tears down the browser and CEF and then closes for real. The static IsStoreClosing flag is
 * shared by CloseStore, OnClosing and BringBack.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Ixnevia.Utils;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Kernel32;
using Application = System.Windows.Application;
using WindowState = System.Windows.WindowState;
using Rectangle = System.Drawing.Rectangle;

namespace JalneRix
{
    /// <summary>
    /// Interaction logic for WindowStore.xaml
    /// </summary>
    public partial class WindowStore : Window, IBrowserTab, IBrowserWindow
    {
        // Static
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Shared by every instance: CloseStore returns early while it is true, OnClosing sets it
        /// and BringBack clears it.
        /// </summary>
        public static bool IsStoreClosing = false;

        /// <summary>
        /// Custom window message handled in wndProc by showing, restoring and raising the window;
        /// the one below triggers a dock reconnect.
        /// </summary>
        private const int MsgDisplayWindowStore = 1034;
        private const int MsgTryToConnectToDock = 1094;

        // Members
        private System.Windows.Threading.DispatcherTimer m_CloseTimeout = null;
        private StoreControlBrowserView m_BrowserView = null;

        public WindowStore()
        {
            InitializeComponent();
            // The window stays transparent until FinishLoading or BringBack sets Opacity to 1.
            Opacity = 0;

            // These are the values OnDeactivated writes from RestoreBounds.
            var lastSize = Utils.StoreSettings.WindowSize;
            var lastLocation = Utils.StoreSettings.WindowLocation;

            try
            {
                // Saved bounds are used only if both sizes are positive and the location is
                // non-negative and inside the virtual screen on each axis; otherwise the default
                // size is centred.
                if ((lastSize.Width > 0) && (lastSize.Width < int.MaxValue) &&
                    (lastSize.Height > 0) && (lastSize.Height < int.MaxValue) &&
                    (lastLocation.X >= 0) && (lastLocation.X < int.MaxValue) &&
                    (lastLocation.X < SystemParameters.VirtualScreenWidth) &&
                    (lastLocation.Y >= 0) && (lastLocation.Y < int.MaxValue) &&
                    (lastLocation.Y < SystemParameters.VirtualScreenHeight))
                {
                    Top = lastLocation.Y;
                    Left = lastLocation.X;
                    Width = lastSize.Width;
                    Height = lastSize.Height;
                    WindowStartupLocation = WindowStartupLocation.Manual;
                }
                else
                {
                    selectInitialStoreSize();
                    
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            catch(Exception exc)
            {
                s_Logger.LogError("Error while trying to set stop size and location, reveting to default size and location: " + exc);

                selectInitialStoreSize();
            }

            updateWindowAppearanceSettings();

            DataContext = WindowStoreViewModel.Instance;

            m_BrowserView = new StoreControlBrowserView(withAPIs: true);

            // Example: with StartSection "a" and StartCategory "b", a template such as
            // ".../{section}/{category}" becomes ".../a/b". A category with no section falls
            // through to BaseURL.
            if (!String.IsNullOrEmpty(Globals.StartSection) && !String.IsNullOrEmpty(Globals.StartCategory))
            {
                String categoryUrl = WindowStoreViewModel.Instance.CategoryURLTemplate;
                categoryUrl = categoryUrl.Replace("{section}", Globals.StartSection);
                categoryUrl = categoryUrl.Replace("{category}", Globals.StartCategory);

                m_BrowserView.StartUrl = categoryUrl;
            }
            else if (!String.IsNullOrEmpty(Globals.StartSection))
            {
                String sectionUrl = WindowStoreViewModel.Instance.SectionURLTemplate;
                sectionUrl = sectionUrl.Replace("{section}", Globals.StartSection);
                m_BrowserView.StartUrl = sectionUrl;
            }
            else
            {
                m_BrowserView.StartUrl = WindowStoreViewModel.Instance.BaseURL;
            }

            MainContent.Content = m_BrowserView;

            IsVisibleChanged += WindowStore_IsVisibleChanged;

            // The handler unsubscribes itself, so the post-load setup runs only after the first
            // finished load.
            m_BrowserView.FinishLoading += new EventHandler<NewLoadingEventArgs>(m_BrowserView_FinishLoading);
            // The HwndSource needed for the message hook exists only from SourceInitialized on.
            SourceInitialized += new System.EventHandler(WindowStore_SourceInitialized);
        }

        /// <summary>
        /// Picks a content size from the primary screen width, then adds ContentContainer padding
        /// so the content area, not the outer frame, gets that size. Examples: 1920 wide gives
        /// 1459.2 by 820.8 (16:9), 1366 gives 1024 by 668, 1000 gives 964 by 668 and 800 gives 800
        /// by 668.
        /// </summary>
        private void selectInitialStoreSize()
        {
            Screen monitor = Screen.PrimaryScreen;
            System.Drawing.Rectangle monitorBounds = monitor.Bounds;

            double initialWidth;
            double initialHeight;

            if (monitorBounds.Width >= 1600)
            {
                initialWidth = monitorBounds.Width * 0.76;
                initialHeight = initialWidth / 1.7777777777777777;
            }
            else if (monitorBounds.Width >= 1280)
            {
                initialWidth = 1024;
                initialHeight = 668;
            }
            else if (monitorBounds.Width >= 964)
            {
                initialWidth = 964;
                initialHeight = 668;
            }
            else
            {
                initialWidth = monitorBounds.Width;
                initialHeight = 668;
            }

            // On screens under 688 pixels tall, the height becomes that monitor's working-area
            // height instead of 668; padding is still added afterwards.
            if(monitorBounds.Height < 688)
            {
                initialHeight = Screen.GetWorkingArea(monitorBounds).Height;
            }

            Width = initialWidth + this.ContentContainer.Padding.Left + this.ContentContainer.Padding.Right;
            Height = initialHeight + this.ContentContainer.Padding.Top + this.ContentContainer.Padding.Bottom;
        }

        private void WindowStore_SourceInitialized(object sender, System.EventArgs e)
        {
            var source = PresentationSource.FromVisual(sender as Window) as HwndSource;
            source.AddHook(wndProc);

            // Applying the saved state after the hook is installed means a saved Maximized state
            // already passes through WmGetMinMaxInfo.
            WindowState = Utils.StoreSettings.WindowState;
        }

        private void WindowStore_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            s_Logger.LogInfo("window visibility changed - is visible? {0} ; window state: {1} ; opacity: {2}", 
                                IsVisible, 
                                WindowState, 
                                Opacity);
            
            // Showing the window while a deferred close is pending cancels that close.
            if(IsVisible && (m_CloseTimeout != null))
            {
                stopClosingTimeout();
            }

            notifyDockAboutVisibilityChange();

        }

        private void notifyDockAboutVisibilityChange()
        {
            // Each link is checked, so the ping is skipped rather than throwing when the view
            // (nulled in DoCloseStore), its StoreAPI or its DockApi is absent.
            if ((m_BrowserView != null) &&
                (m_BrowserView.StoreAPI != null) &&
                (m_BrowserView.StoreAPI.DockApi != null))
            {
                // Ping the dock about the visibility change of the window
                m_BrowserView.StoreAPI.DockApi.WindowVisibilityChanged(IsVisible, WindowState == WindowState.Minimized);
            }
        }

        private void m_BrowserView_FinishLoading(object sender, NewLoadingEventArgs e)
        {
            // Delegate equality compares target and method, so this new delegate removes the
            // original subscription.
            m_BrowserView.FinishLoading -= new EventHandler<NewLoadingEventArgs>(m_BrowserView_FinishLoading);
            m_BrowserView.StoreAPI.opener = Globals.LaunchOrigin;
            m_BrowserView.StoreAPI.launchedWithServerTesting = Globals.LaunchedWithServerTesting;
            s_Logger.LogInfo("finished loading. is in game? {0} ; window state: {1} ; opacity: {2}", Globals.IsInGame, WindowState, Opacity);
           
            // For in-game launches the window stays transparent here.
            if(!Globals.IsInGame)
            {
                Opacity = 1;
            }

            IxneviaCommonUtils.CloseSplashScreen();

            // Focus browser
            FocusManager.SetFocusedElement(this, m_BrowserView);
        }

        protected override void OnStateChanged(System.EventArgs e)
        {
            s_Logger.LogInfo("OnStateChanged. new state: " + WindowState);
            // Only Normal or Maximized is remembered, so wndProc can restore from minimized to the
            // right state and OnDeactivated never saves Minimized.
            if (WindowState != WindowState.Minimized)
            {
                WindowRestoreState = WindowState;
            }
            updateWindowAppearanceSettings();
            notifyDockAboutVisibilityChange();
            base.OnStateChanged(e);
        }

        private void updateWindowAppearanceSettings()
        {
            // Maximized outside a game drops the padding and hides MainContainer. Any other case
            // clears the local override so the property falls back to its style or default value.
            if ((WindowState == WindowState.Maximized) &&
                (!Globals.IsInGame))          /* don't show the shadow/WSC shell when launch store with maximized flag from game */
            {
                this.ContentContainer.PaddingOverride = new Thickness(0);
                MainContainer.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.ContentContainer.SetValue(NinePatch.PaddingOverrideProperty,
                    DependencyProperty.UnsetValue);
                MainContainer.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Only WM_GETMINMAXINFO is marked handled; every other message, including the two custom
        /// ones, continues to default processing.
        /// </summary>
        private IntPtr wndProc(IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
        {
            if (msg == MsgDisplayWindowStore)
            {

                // A hidden window is shown, and a minimized one is restored to its last
                // non-minimized state. Either way it is then brought to the foreground.
                if (!IsVisible)
                {
                    Show();
                }
                else
                {
                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowRestoreState;
                    }
                }
                HwndSource source = PresentationSource.FromVisual(this) as HwndSource;

                Kernel32Wrapper.SetForegroundWindow(source.Handle);
                Kernel32Wrapper.BringWindowToTop(source.Handle);
            }

            if(msg == MsgTryToConnectToDock)
            {
                s_Logger.LogInfo("Asked to re-connect to dock");
                BrowserView.StoreAPI.showDock();
            }

            else if (msg == (int)WindowMessages.GetMinMaxInfo)
            {
                WmGetMinMaxInfo(hwnd, lParam);
                handled = true;
            }

            return IntPtr.Zero;
        }
        /// <summary>
        /// ptMaxPosition must be relative to the monitor's origin, so the work area is offset by
        /// the monitor's top-left corner. Example: a monitor at (1920,0), 1920 by 1080, with a
        /// 40-pixel bottom taskbar gives a work area of (1920,0,1920,1040), which becomes
        /// (0,0,1920,1040).
        /// </summary>
        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            Rectangle windowRectangle = new Rectangle((int)this.Left, (int)this.Top, (int)this.ActualWidth, (int)this.ActualHeight);
            Rectangle monitorRectangle = Screen.GetBounds(windowRectangle);
            Rectangle workingArea = Screen.GetWorkingArea(windowRectangle);

            Rectangle convertedWorkingArea = workingArea;
            convertedWorkingArea.Offset(-monitorRectangle.Left, -monitorRectangle.Top);

            mmi.ptMaxPosition.X = convertedWorkingArea.Left;
            mmi.ptMaxPosition.Y = convertedWorkingArea.Top;
            mmi.ptMaxSize.X = convertedWorkingArea.Width;
            mmi.ptMaxSize.Y = convertedWorkingArea.Height;

            //  minimize size
            mmi.ptMinTrackSize.X = (int)MinWidth;
            mmi.ptMinTrackSize.Y = (int)MinHeight;

            // Writes the edited structure back into the unmanaged buffer the system reads.
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            // RestoreBounds holds the normal-state bounds even while the window is maximized or
            // minimized, so the saved size and position are the restorable ones.
            Utils.StoreSettings.WindowSize = new System.Windows.Size(this.RestoreBounds.Width, this.RestoreBounds.Height);
            Utils.StoreSettings.WindowLocation = new System.Windows.Point(this.RestoreBounds.Left, this.RestoreBounds.Top);
            Utils.StoreSettings.WindowState = WindowRestoreState;
            Utils.SaveStoreSettings();
        }

        /// <summary>
        /// Closes immediately without the 30-second grace period; repeated calls do nothing while
        /// IsStoreClosing is true.
        /// </summary>
        internal void CloseStore()
        {
            if (IsStoreClosing)
            {
                return;
            }

            IsStoreClosing = true;

            DoCloseStore();
        }

        /// <summary>
        /// The timer assigned first is never started. Its only role is to make m_CloseTimeout
        /// non-null so the final Close() is not cancelled by OnClosing. When m_BrowserView is
        /// already null, nothing else happens.
        /// </summary>
        private void DoCloseStore()
        {
            // Open Timeout timer to keep browser closing perf.
            m_CloseTimeout = new DispatcherTimer();

            if (m_BrowserView != null)
            {
                // Hiding first lets the dock hear about the visibility change while its connection
                // is still open.
                HideBeforeClosing();

                MainContent.Content = null;

                // Close the connection in the dock
                m_BrowserView.StoreAPI.CloseDockConnection();
                m_BrowserView.Close();
                m_BrowserView = null;
                
                // After a 200 ms pause on a pool thread, CEF shutdown and Close run on the UI
                // thread at Send priority; Close then reaches OnClosing with a non-null timer and
                // completes.
                ThreadPool.QueueUserWorkItem((param) =>
                {
                    System.Threading.Thread.Sleep(200);
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        Xilium.CefGlue.CefRuntime.Shutdown();

                        Close();
                    }), System.Windows.Threading.DispatcherPriority.Send);
                });
            }
        }

        /// <summary>
        /// The visibility handler is removed before Hide, so the dock is notified only by the
        /// direct call below, and any exception from it is swallowed. Later visibility changes no
        /// longer reach WindowStore_IsVisibleChanged.
        /// </summary>
        private void HideBeforeClosing()
        {
            if (IsVisible)
            {
                this.IsVisibleChanged -= WindowStore_IsVisibleChanged;
                Hide();

                try
                {
                    notifyDockAboutVisibilityChange();
                }
                catch
                {
                }
            }
        }

        // Close Store Window
        protected override void OnClosing(CancelEventArgs e)
        {
            // First close: e.Cancel keeps the window alive but hidden while the 30-second timer
            // runs. Any later close, after DoCloseStore or while a timer is set, proceeds.
            IsStoreClosing = true;

            HideBeforeClosing();

            s_Logger.LogInfo("OnClosing");
            base.OnClosing(e);

            //we'll go over the store timeout only once - the consequequent calls will cause closing
            if (m_CloseTimeout == null)
            {
                s_Logger.LogInfo("OnClosing - starting closing timeout.");

                e.Cancel = true;
                InitCloseTimeout();
                m_CloseTimeout.Start();
            }   
        }

        private void InitCloseTimeout()
        {
            m_CloseTimeout = new DispatcherTimer();
            m_CloseTimeout.Interval = TimeSpan.FromSeconds(30);
            m_CloseTimeout.Tick += m_CloseTimeout_Tick;
        }

        /// <summary>
        /// Clears the closing flag, makes the window opaque, cancels any pending deferred close and
        /// shows the window if it is hidden. The origin is applied only when the window was hidden.
        /// Navigation is requested when either section or category is non-empty; the other may be
        /// passed as null.
        /// </summary>
        internal void BringBack(String origin, String section, String category)
        {
            IsStoreClosing = false;

            s_Logger.LogInfo("BringBack - origin: {0}, section: {1}, category: {2}", 
                                                            origin ?? "<null>", 
                                                            section ?? "<null>", 
                                                            category ?? "<null>");

            Opacity = 1;

            if (m_CloseTimeout != null)
            {
                stopClosingTimeout();
            }

            if (!IsVisible)
            {
                // A hidden maximized window is forced to activate when shown.
                if (WindowState == WindowState.Maximized && !ShowActivated)
                {
                    ShowActivated = true;
                }

                Show();

                if (!String.IsNullOrEmpty(origin))
                {
                    m_BrowserView.StoreAPI.opener = origin;
                }
            }

            if (!(string.IsNullOrEmpty(section) && string.IsNullOrEmpty(category)))
            {
                m_BrowserView.StoreAPI.InvokeEvent("onNavigateToSectionRequired", new { section = section, category = category }, "");
            }

            m_BrowserView.StoreAPI.InvokeEvent("onStoreShown", null, "");

            notifyDockAboutVisibilityChange();
        }

        /// <summary>
        /// The timer stays assigned after stopping; DoCloseStore then replaces it with an unstarted
        /// one, so the Close it triggers is not cancelled.
        /// </summary>
        private void m_CloseTimeout_Tick(object sender, EventArgs e)
        {
            s_Logger.LogInfo("window closing timeout elapsed.");

            if (m_CloseTimeout != null)
            {
                m_CloseTimeout.Stop();
            }
            
            DoCloseStore();
        }

        /// <summary>
        /// Callers must check m_CloseTimeout for null first. Setting it back to null makes the next
        /// close deferred again.
        /// </summary>
        private void stopClosingTimeout()
        {
            s_Logger.LogInfo("Stopping closing timeout");
            
            m_CloseTimeout.Stop();
            m_CloseTimeout.Tick -= m_CloseTimeout_Tick;
            m_CloseTimeout = null;
        }

        /// <summary>
        /// Each resize-border handler passes its edge or corner hit-test code to ResizeWindow and
        /// marks the click handled.
        /// </summary>
        private void ResizeRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(WindowNCHandles.HTRIGHT);
            e.Handled = true;
        }
        private void ResizeLeft_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(WindowNCHandles.HTLEFT);
            e.Handled = true;
        }
        private void ResizeTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(WindowNCHandles.HTTOP);
            e.Handled = true;
        }
        private void ResizeBottom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(WindowNCHandles.HTBOTTOM);
            e.Handled = true;
        }
        private void ResizeBottomLeft_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(WindowNCHandles.HTBOTTOMLEFT);
            e.Handled = true;
        }
        private void ResizeTopRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(WindowNCHandles.HTTOPRIGHT);
            e.Handled = true;
        }
        private void ResizeBottomRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(WindowNCHandles.HTBOTTOMRIGHT);
            e.Handled = true;
        }
        private void ResizeTopLeft_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow(WindowNCHandles.HTTOPLEFT);
            e.Handled = true;
        }

        /// <summary>
        /// Releasing capture and posting a non-client left-button-down with a hit-test code makes
        /// the system run its own resize loop, as if that border had been grabbed. PostMessage
        /// returns without waiting.
        /// </summary>
        internal void ResizeWindow(WindowNCHandles handle)
        {
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            Kernel32Wrapper.ReleaseCapture();
            Kernel32Wrapper.PostMessage(hWnd, (uint)WindowMessages.NonClientLButton, (IntPtr)handle, 0);
        }

        // IBrowserView methods
        #region IBrowserView

        public IBrowserView Browser
        {
            get
            {
                return m_BrowserView;
            }
        }

        public IBrowserWindow ParentWindow
        {
            get { return this; }
        }

        public void SetTabTitle(string i_Title)
        {
            // Empty implementation, we set the title in the resources
        }

        public void SetStatusMessage(string i_StatusMessage)
        {
            if (i_StatusMessage != null)
            {
                Uri parsedUri;
                // When parsing fails, TryCreate outputs null, so LastTargetUrl is cleared in that
                // case too.
                Uri.TryCreate(i_StatusMessage, UriKind.RelativeOrAbsolute, out parsedUri);
                m_BrowserView.LastTargetUrl = parsedUri;
            }
            else
            {
                m_BrowserView.LastTargetUrl = null;
            }
        }

        public string Url { get; set; }

        public System.Drawing.Bitmap Favicon { get; set; }

        public bool SaveLocalHistory 
        { 
            get;
            set;
        }

        public IBrowserTab ActiveBrowserTab
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// This window holds a single tab, so both AddTab overloads create nothing and return null.
        /// </summary>
        public IBrowserTab AddTab(string i_Url)
        {
            return null;
        }

        public IBrowserTab AddTab()
        {
            return null;
        }

        public void CloseTab(IBrowserTab tab)
        {
            //do nothing - not relevant for IBrowserView
        }

        #endregion IBrowserView

        internal StoreControlBrowserView BrowserView
        {
            get
            {
                return m_BrowserView;
            }
        }

        /// <summary>
        /// Defaults to Normal (the enum's zero value) until OnStateChanged records a non-minimized
        /// state.
        /// </summary>
        public WindowState WindowRestoreState { get; private set; }

        internal void GetWindowCenter(out int windowCenterX, out int windowCenterY)
        {
            var centerPoint = getWindowCenterPoint();

            windowCenterX = (int)centerPoint.X;
            windowCenterY = (int)centerPoint.Y;
        }

        /// <summary>
        /// Calls from another thread are marshalled synchronously to the UI thread, re-entering
        /// this method once there. Example: Left 100, Top 50 and an actual size of 800 by 600 give
        /// (500, 350); GetWindowCenter truncates to ints.
        /// </summary>
        private System.Windows.Point getWindowCenterPoint()
        {
            if (!Dispatcher.CheckAccess())
            {
                // if we are called from another thread, we want to return the result of the call the the dispatcher for this thread
                return (System.Windows.Point)Dispatcher.Invoke(new Func<System.Windows.Point>(getWindowCenterPoint));
            }


            System.Windows.Point windowCenter = new System.Windows.Point(this.Left + (this.ActualWidth / 2), this.Top + (this.ActualHeight / 2));

            return windowCenter;
        }

        public void FocusBrowser()
        {
            if(m_BrowserView != null)
            {
                m_BrowserView.Focus();
            }
        }
     
        #region IBrowserTab members

        /// <summary>
        /// Both explicit Close members go through Window.Close, so they get the same deferred-close
        /// handling in OnClosing.
        /// </summary>
        void IBrowserTab.Close()
        {
            Close();
        }

        System.Windows.Threading.Dispatcher IBrowserTab.Dispatcher
        {
            get
            {
                return Dispatcher;
            }
        }

        #endregion

        #region IBrowserWindow

        void IBrowserWindow.Close()
        {
            Close();
        }

        System.Windows.Threading.Dispatcher IBrowserWindow.Dispatcher
        {
            get
            {
                return Dispatcher;
            }
        }

        /// <summary>
        /// Explicit interface properties forward directly to the window's own Top and Left.
        /// </summary>
        double IBrowserWindow.Top
        {
            get
            {
                return Top;
            }
            set
            {
                Top = value;
            }
        }

        double IBrowserWindow.Left
        {
            get
            {
                return Left;
            }
            set
            {
                Left = value;
            }
        }

        #endregion
    }
}
