/*
 * Each public command re-enters itself through RunOnGUI, passing its own method and any argument,
 * and acts on ParentWindow only when that call returns true; otherwise it returns at once and does
 * nothing more. Commands that take an argument hand it on, so the re-entered call sees the same
 * edge or callback. Window state changes flow the other way: once the view has loaded, they are
 * pushed to the page by name.
 */
using System;
using System.Windows;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Kernel32;

namespace JalneRix
{
    /// <summary>
    /// Script-facing window bridge: the store page has no frame of its own, so it moves, sizes and
    /// shows the store window through these calls, all run on the window's thread.
    /// </summary>
    internal class StoreWindowAPI : ODKv2APILocalHelper, IStoreWindowAPI
    {
        /// <summary>
        /// The view is cast to FrameworkElement, so any IBrowserView that is not a WPF element
        /// throws InvalidCastException here, before the Loaded hook exists.
        /// </summary>
        public StoreWindowAPI(IBrowserView i_BrowserView)
            : base(i_BrowserView)
        {
            ((FrameworkElement)i_BrowserView).Loaded += browserView_Loaded;
        }

        /// <summary>
        /// The window that holds the view is known once the view is loaded; from then on its state
        /// changes reach the page.
        /// </summary>
        private void browserView_Loaded(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).Loaded -= browserView_Loaded;
            // The page receives the state's enum name, for example "Maximized" after maximize()
            // runs, under the event name onWindowStateChanged.
            Window.GetWindow((DependencyObject)sender).StateChanged += (window, args) =>
                InvokeEvent("onWindowStateChanged", new { state = ((Window)window).WindowState.ToString() }, "");
        }

        protected override string Name
        {
            get { return "window"; }
        }

        #region IStoreWindowAPI Members

        public void minimize()
        {
            // This guard pattern repeats in every command below; leaving it out would let
            // ParentWindow be touched from whichever thread the script call arrived on.
            if (!RunOnGUI(minimize))
                return;

            ParentWindow.WindowState = WindowState.Minimized;
        }

        public void maximize()
        {
            if (!RunOnGUI(maximize))
                return;

            ParentWindow.WindowState = WindowState.Maximized;
        }

        public void restore()
        {
            if (!RunOnGUI(restore))
                return;

            ParentWindow.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Goes through WindowStore.OnClosing: the window hides and closes for real after 30 s.
        /// </summary>
        public void close()
        {
            if (!RunOnGUI(close))
                return;

            ParentWindow.Close();
        }

        public void dragMove()
        {
            if (!RunOnGUI(dragMove))
                return;

            ParentWindow.DragMove();
        }

        public void dragResize(eWindowDragEdge i_Edge)
        {
            if (!RunOnGUI(dragResize, i_Edge))
                return;

            // The page's edge becomes a non-client hit-test code; for example, TopLeft maps to
            // HTTOPLEFT, which is 13.
            ParentWindow.ResizeWindow(toHandle(i_Edge));
        }

        public void hide()
        {
            if (!RunOnGUI(hide))
                return;

            ParentWindow.Hide();
        }

        public void show()
        {
            if (!RunOnGUI(show))
                return;

            ParentWindow.Show();
        }

        public void getWindowRestoreState(ODKv2API.JSFunctionDescriptor callback)
        {
            if (!RunOnGUI(getWindowRestoreState, callback))
                return;

            // The callback always gets status "success" together with the name of the window's
            // restore state, never an error object.
            callback.Invoke(new { status = "success", state = ParentWindow.WindowRestoreState.ToString() });
        }

        public event EventHandler onWindowStateChanged;

        #endregion

        private static WindowNCHandles toHandle(eWindowDragEdge i_Edge)
        {
            switch (i_Edge)
            {
                case eWindowDragEdge.Left: return WindowNCHandles.HTLEFT;
                case eWindowDragEdge.Right: return WindowNCHandles.HTRIGHT;
                case eWindowDragEdge.Top: return WindowNCHandles.HTTOP;
                case eWindowDragEdge.TopLeft: return WindowNCHandles.HTTOPLEFT;
                case eWindowDragEdge.TopRight: return WindowNCHandles.HTTOPRIGHT;
                case eWindowDragEdge.Bottom: return WindowNCHandles.HTBOTTOM;
                case eWindowDragEdge.BottomLeft: return WindowNCHandles.HTBOTTOMLEFT;
                // BottomRight and any value not listed above both land here, so an unexpected edge
                // resizes from the bottom-right corner.
                default: return WindowNCHandles.HTBOTTOMRIGHT;
            }
        }
    }
}
