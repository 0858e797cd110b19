using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TalneLia;
using Xilium.CefGlue;

namespace CEFBrowserView
{
	public class BrowserView : Panel, INotifyPropertyChanged, IDisposable
	{
		//properties
		const int			TILE_SIZE					= 256;
		private bool 		_disposed;
		private bool		_created;
		Image				_popupImage;
		Int32Rect			_tileSourceRect	= new Int32Rect(0,0,TILE_SIZE,TILE_SIZE);
		int					_browserWidth;
		int					_browserHeight;
		bool				_browserSizeChanged;
		List<List<Image>>	_browserPageImages	= new List<List<Image>>();
		bool 				_fixAlphaPremul		= false; //this determines whether the browser should manually correct the alpha premultiplication

		public static readonly DependencyProperty UseTransparencyProperty	= DependencyProperty.Register("UseTransparency", typeof(bool), typeof(BrowserView), new UIPropertyMetadata(false));
		public static readonly DependencyProperty StartUrlProperty 			= DependencyProperty.Register("StartUrl", typeof(string), typeof(BrowserView));

		// CEF Browser Fields
		private CefWindowInfo _windowInfo;
		public CefWindowInfo WindowInfo
		{
			get { return _windowInfo; }
			set { _windowInfo = value; }
		}

		private CefBrowser _browser;
		public CefBrowser Browser
		{
			get { return _browser; }
		}

		CefBrowserHost _browserHost;
		public CefBrowserHost Host
		{
			get
			{
				return _browserHost;
			}
		}

		CefClient _cefClient;
		public CefClient Client
		{
			get { return _cefClient; }
		}

		CefBrowserSettings _browserSettings;
		public CefBrowserSettings BrowserSettings
		{
			get { return _browserSettings; }
		}

		public bool UseTransparency
		{
			get { return (bool)GetValue(UseTransparencyProperty); }
			set { SetValue(UseTransparencyProperty, value); }
		}

		public string StartUrl
		{
			get { return (string)GetValue(StartUrlProperty); }
			set { SetValue(StartUrlProperty, value); }
		}

		CefRequestContext   _requestContext;

		string _startUrl;
		public bool IsDisposed	{ get { return _disposed; } }

		public bool IsDevTools
		{
			get
			{
				return _isDevTools;
			}
			set
			{
				this._isDevTools = value;
			}
		}

		public void ExecuteJavaScript(string code, string url, int line)
		{
			if (this._browser != null)
			{
				this._browser.GetMainFrame().ExecuteJavaScript(code, url, line);
			}
		}

		public virtual void ExecuteJavascript(string javaScript, string frameName)
		{
			if (this._browser != null)
			{
				(frameName == null ? this._browser.GetMainFrame() : this._browser.GetFrame(frameName)).ExecuteJavaScript(javaScript, null, 0);
			}
		}
		
		private double _zoomLevel = 0d;
		bool	_isDevTools;
		private Dispatcher _mainUiDispatcher;

		//methods	
		public BrowserView()
		{
			HorizontalAlignment = HorizontalAlignment.Stretch;
			VerticalAlignment	= VerticalAlignment.Stretch;
			
			StartUrl			= "about:blank";
			
			_popupImage			= new Image();
			Children.Add(_popupImage);
			
			Panel.SetZIndex(_popupImage, 1);
			KeyboardNavigation.SetAcceptsReturn(this, true);

			// you can't use a window's dispatcher before it happens
			this._mainUiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
			Focusable = true;
			ClipToBounds = true;
		}

		private Window _window;
		public Window ParentWindow
		{
			get {return _window; }
		}

		public void SetParentWindow(Window parentWindow)
		{
			this._window = parentWindow;
		}

		/// <summary>
		/// Destructor for the object. Releases the browser.
		/// </summary>
		~BrowserView()
		{
			Dispose(false);	
		}
		
		/// <summary>
		/// Dispose method to clean object. This one implements the IDisposable interface and calls the virtual Dispose method
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
 
		/// <summary>
		/// Handles the disposal of assigned resources.
		/// </summary>
		/// <param name="disposing">need to release managed resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if(disposing == true)
			{
				disposeImages();
			}
			
			if (_browserHost != null)
			{
				try
				{
					// Close errors are ignored so the host and browser are still released.
					_browserHost.CloseBrowser(false);
				}
				catch (Exception)
				{}

				_browserHost.Dispose();
				_browserHost = null;
			}
			
			if (_browser != null)
			{
				_browser.Dispose();
				_browser = null;
			}
	
			_disposed = true;	
		}

		/// <summary>
		/// This method dissociates and releases browser's imgaes so they can be garbge collected
		/// </summary>
		private void disposeImages()
		{
			if (_browserPageImages != null)
			{
				foreach(List<Image> i_List in _browserPageImages)
				{
					if (i_List != null)
					{
						foreach(Image i_Img in i_List)
						{
							i_Img.Source = null;
						}
					}
					
					i_List.Clear();
				}
				
				_browserPageImages.Clear();	
				// After this, arrange would fail on the null list, so the view cannot be laid out
				// again once disposed.
				_browserPageImages = null;
			}
			
			Children.Clear();
		}

		#region internal structure
		//prevents the layout engine from increasing width and height in stretch
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			Size ret = base.ArrangeOverride(arrangeBounds);
			
			//collect browser page images according to new arrangement using existing items
			int i = 0;
			// One row list per 256-pixel band; a 700-pixel-high view needs rows at 0, 256 and 512,
			// so three rows.
			for (int y = 0; y < ret.Height; y += TILE_SIZE, ++i)
			{
				List<Image> i_BrowserPageLine;
				
				if (_browserPageImages.Count <= i)
				{
					i_BrowserPageLine = new List<Image>(32);
					_browserPageImages.Add(i_BrowserPageLine);
				}
				else
				{
					i_BrowserPageLine = _browserPageImages[i];
				}
				
				int j = 0;
				for (int x = 0; x < ret.Width; x += TILE_SIZE, ++j)
				{
					Image i_Img;
					
					if (i_BrowserPageLine.Count <= j)
					{
						i_Img = new Image();
						if (UseTransparency)
						{
							i_Img.Source = new WriteableBitmap(TILE_SIZE, TILE_SIZE, 96, 96, PixelFormats.Bgra32, null);
						}
						else
						{
							i_Img.Source = new WriteableBitmap(TILE_SIZE, TILE_SIZE, 96, 96, PixelFormats.Bgr32, null);
						}
						Children.Add(i_Img);
						i_BrowserPageLine.Add(i_Img);
					}
					else
					{
						i_Img = i_BrowserPageLine[j];
					}

					i_Img.Arrange(new Rect(x, y, TILE_SIZE, TILE_SIZE));
					
					// The tile's page-space rectangle is kept in Tag and read back by the renderer
					// to find its source region and dirty overlap.
					i_Img.Tag = new Int32Rect(x, y, TILE_SIZE, TILE_SIZE);
				}
				
				//adjust size according to new arrangement
				while (i_BrowserPageLine.Count > j)
				{
					Image i_Img = i_BrowserPageLine[i_BrowserPageLine.Count - 1];
					Children.Remove(i_Img);
					i_BrowserPageLine.RemoveAt(i_BrowserPageLine.Count - 1);
				}
			}
			
			//adjust size according to new arrangement
			while (_browserPageImages.Count > i)
			{
				List<Image> i_BrowserPageLine = _browserPageImages[_browserPageImages.Count - 1];
				
				foreach(Image i_Img in i_BrowserPageLine)
				{
					Children.Remove(i_Img);
				}
				
				i_BrowserPageLine.Clear();
				_browserPageImages.RemoveAt(_browserPageImages.Count - 1);
			}
			
			//browser creation or resize handling.
			if (!_created)
			{
				//browser doesn't exist and need to be created.
				_browserWidth = (int)ret.Width;
				_browserHeight = (int)ret.Height;
				_browserSizeChanged = true;

				Initialize();
				
				CreateBrowser();
			}
			else if (_browserWidth != (int)ret.Width || _browserHeight != (int)ret.Height)
			{
				//size changed and browser needs to resize
				_browserWidth = (int)ret.Width;
				_browserHeight = (int)ret.Height;
				_browserSizeChanged = true;

				// The host is null until the engine reports creation, so a resize before then is
				// only recorded in the fields.
				if (this._browserHost != null)
				{
					_browserHost.WasResized();
				}
				//Renderer will be changed on next onPaint regarding new dimentions.
			}
			
			return ret;
		}
		#endregion
		
		/// <summary>
		/// initialize the browser variables and overrides
		/// </summary>
		public void Initialize(CefClient i_CefClient = null)
		{
			if (i_CefClient != null)
			{
				SetCefClient(i_CefClient);
			}
			else
			{
				this.CreateClient();
			}
		}

		/// <summary>
		/// Called when a popup window was created
		/// </summary>
		/// <param name="windowInfo">The constructed window information that was passed back from cef</param>
		/// <param name="parentHWnd">The parent window we need to attach to</param>
		/// <param name="url">The popup URL that was requested</param>
		public void SetAsPopup(CefWindowInfo windowInfo, IntPtr parentHWnd, string url)
		{
			//don't create a popup if we're created
			if (_created)
			{
				return;
			}

			windowInfo.SetAsWindowless(parentHWnd, UseTransparency);
			_startUrl	= url;
			_created	= true;
		}

		/// <summary>
		/// Creates the underlying Chromium browser and prepares the view. 
		/// Do not call a second time if browser already created
		/// </summary>
		public void CreateBrowser()
		{
			// Dev tools views get their browser from the engine through HandleAfterCreated, so
			// they must not start their own.
			if(_created || _isDevTools)
				return;

			_windowInfo = CefWindowInfo.Create();
			
			if (_window == null)
			{
				_window = FindParentOfType<Window>(this);
			}

			// Without a parent window the engine is created with default window info rather than
			// as windowless.
			if (_window != null)
			{
				IntPtr hWnd	= new WindowInteropHelper(_window).Handle;
				_windowInfo.SetAsWindowless(hWnd, UseTransparency);
			}

			_windowInfo.TransparentPaintingEnabled = UseTransparency;

			_browserSettings = new CefBrowserSettings();
			_browserSettings.WindowlessFrameRate = 60;
			_startUrl = StartUrl;

			CefBrowserHost.CreateBrowser(_windowInfo, _cefClient, _browserSettings, (!String.IsNullOrEmpty(_startUrl)) ? _startUrl : "about:blank", _requestContext);
			
			// _startUrl keeps the URL the browser was created with, so HandleAfterCreated does not load it again
			_created	= true;
		}

		public virtual void CreateClient()
		{
			// Override me to create a new client handler.
		}
	 
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			try
			{
				if (this._browserHost != null)
				{
					this._browserHost.SendFocusEvent(true);
				}
			}
			catch(Exception)
			{}
		

			base.OnGotKeyboardFocus(e);
		}

		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			try
			{
				if (this._browserHost != null)
				{
					this._browserHost.SendFocusEvent(false);
				}
			}
			catch (Exception)
			{
			}

			base.OnLostKeyboardFocus(e);
		}

		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			// This prevents double-click from inadvertently selecting / dragging on the web page

			try
			{
				if (this._browserHost != null)
				{
					this._browserHost.SendCaptureLostEvent();
				}
			}
			catch (Exception)
			{
			}

			base.OnLostMouseCapture(e);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			try
			{
				if (this._browserHost != null)
				{
					// Sends a leave move at 0,0 so the page clears hover state.
					CefMouseEvent mouseEvent = new CefMouseEvent { X = 0, Y = 0 };
					mouseEvent.Modifiers = GetMouseModifiers();
					this._browserHost.SendMouseMoveEvent(mouseEvent, true);
				}
			}
			catch(Exception)
			{}

			base.OnMouseLeave(e);
		}
		
		Point m_LastMousePos;
		// Called when the mouse position in the view changes?
		protected override void OnMouseMove(MouseEventArgs arg)
		{
			try
			{
				if (this._browserHost != null)
				{
					var pos = arg.GetPosition(this);

					//This is kind of a workaround because the _browserHost.SendMouseMoveEvent is very optimized and doesn't send a 
					//MouseMove event if it has sent one just before, regardless that our mouse did move a little bit
					//so the event fires when mouse is out and back in the same position...
					//Because of this behavior some javascript, when change content on mouse over, are not fired properly 
					//while mouse move just a little bit but not enough to generate changes
					//As this behavior will affect many sites where sync scripts do alot of actions when mouse is over an element
					//I cover this here before any event generated. I believe it doesn't affect performance as it will just not do enything on normal behaviors
					
					if (m_LastMousePos.Equals(pos))
					{
						base.OnMouseMove(arg);
						return;
					}
					else
					{
						m_LastMousePos = pos;
					}
		
					
					CefMouseEvent mouseEvent = new CefMouseEvent { X = (int)pos.X, Y = (int)pos.Y };
					mouseEvent.Modifiers = GetMouseModifiers();
					this._browserHost.SendMouseMoveEvent(mouseEvent, false);
				}
			}
			catch(Exception)
			{}

			base.OnMouseMove(arg);
		}

		// Called when the view is clicked with the left mouse button.
		protected override void OnMouseDown(MouseButtonEventArgs arg)
		{
			try
			{
				if (this._browserHost != null)
				{
					// Capture keeps the matching button-up coming to this view even if the pointer
					// leaves it.
					this.CaptureMouse();
					Keyboard.Focus(this);

					var pos = arg.GetPosition(this);

					CefMouseEvent mouseEvent = new CefMouseEvent { X = (int)pos.X, Y = (int)pos.Y };
					mouseEvent.Modifiers = GetMouseModifiers();

					if (arg.ChangedButton == MouseButton.Left)
					{
						this._browserHost.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Left, false, arg.ClickCount);
					}
					else if (arg.ChangedButton == MouseButton.Middle)
					{
						this._browserHost.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Middle, false, arg.ClickCount);
					}
					else if (arg.ChangedButton == MouseButton.Right)
					{
						this._browserHost.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Right, false, arg.ClickCount);
					}
				}
			}
			catch(Exception)
			{}

			base.OnMouseDown(arg);
		}

		// Called when the view is clicked with the left mouse button.
		protected override void OnMouseUp(MouseButtonEventArgs arg)
		{
			try
			{
				if (this._browserHost != null)
				{
					var pos = arg.GetPosition(this);

					CefMouseEvent mouseEvent = new CefMouseEvent { X = (int)pos.X, Y = (int)pos.Y };
					mouseEvent.Modifiers = GetMouseModifiers();

					if (arg.ChangedButton == MouseButton.Left)
					{
						this._browserHost.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Left, true, arg.ClickCount);
					}
					else if (arg.ChangedButton == MouseButton.Middle)
					{
						this._browserHost.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Middle, true, arg.ClickCount);
					}
					else if (arg.ChangedButton == MouseButton.Right)
					{
						this._browserHost.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Right, true, arg.ClickCount);
					}

					this.ReleaseMouseCapture();
				}
			}
			catch(Exception)
			{}

			base.OnMouseUp(arg);
		}

		protected override void OnMouseWheel(MouseWheelEventArgs arg)
		{
			try
			{
				if (this._browserHost != null)
				{
					var pos = arg.GetPosition(this);

					CefMouseEvent mouseEvent = new CefMouseEvent { X = (int)pos.X, Y = (int)pos.Y };

					this._browserHost.SendMouseWheelEvent(mouseEvent, 0, arg.Delta);
				}
			}
			catch(Exception)
			{}
			
			// Marked handled so containers do not scroll as well as the page.
			arg.Handled = true;
			base.OnMouseWheel(arg);
		}

		protected override void OnPreviewTextInput(TextCompositionEventArgs arg)
		{
			if (this._browserHost != null)
			{
				string text = arg.Text;
				for (int i = 0; i < text.Length; i++)
				{
					char currentChar = text[i];

					// CEF wants key down event follows by a char event and finally a key up event
					CefKeyEvent keyEvent = new CefKeyEvent
					{
						EventType = CefKeyEventType.Char,
						WindowsKeyCode = currentChar
					};
					keyEvent.Modifiers = GetKeyboardModifiers();

					this._browserHost.SendKeyEvent(keyEvent);
				}
			}

			// Text is always consumed here, even with no host, so characters never reach other
			// controls.
			arg.Handled = true;

			base.OnPreviewTextInput(arg);
		}

		protected override void OnPreviewKeyDown(KeyEventArgs arg)
		{
			try
			{
				if (this._browserHost != null)
				{
					// CEF wants key down event follows by a char event and finally a key up event
					CefKeyEvent keyEvent = new CefKeyEvent
					{
						EventType = CefKeyEventType.RawKeyDown,
						WindowsKeyCode = KeyInterop.VirtualKeyFromKey((arg.Key == Key.System ? arg.SystemKey : arg.Key)),
						NativeKeyCode = 0,
						IsSystemKey = (arg.Key == Key.System)
					};
					keyEvent.Modifiers = GetKeyboardModifiers();

					this._browserHost.SendKeyEvent(keyEvent);
				}
			}
			catch(Exception)
			{}

			// Left unhandled so the matching text input event still arrives and sends the char
			// event.
			arg.Handled = false;

			base.OnPreviewKeyDown(arg);
		}

		protected override void OnPreviewKeyUp(KeyEventArgs arg)
		{
			try
			{
				if (this._browserHost != null)
				{
					// CEF wants key down event follows by a char event and finally a key up event
					CefKeyEvent keyEvent = new CefKeyEvent
					{
						EventType = CefKeyEventType.KeyUp,
						WindowsKeyCode = KeyInterop.VirtualKeyFromKey((arg.Key == Key.System ? arg.SystemKey : arg.Key)),
						NativeKeyCode = 0,
						IsSystemKey = (arg.Key == Key.System)
					};
					keyEvent.Modifiers = GetKeyboardModifiers();

					this._browserHost.SendKeyEvent(keyEvent);
				}
			}
			catch(Exception)
			{}

			arg.Handled = false;

			base.OnPreviewKeyUp(arg);
		}

		private void AttachEventHandlers(BrowserView browser)
		{
		}

		//COMMUNICATION
		// Called after the underlying CEF browser instance is created
		public virtual void HandleAfterCreated(CefBrowser browser)
		{
			int width = 0;
			int height = 0;
			bool hasAlreadyBeenInitialized = false;

			// The engine calls this off the UI thread; work touching the control's state is
			// marshalled and waited for.
			this._mainUiDispatcher.Invoke(DispatcherPriority.Normal,
			(Action)(() =>
			{
				// A second creation notification for a view that already holds a browser is
				// ignored.
				if (this._browser != null)
				{
					hasAlreadyBeenInitialized = true;
					return;
				}

				this._browser = browser;
				this.HandleBrowserSet();
				this._browserHost = this._browser.GetHost();

				this._browserHost.SendFocusEvent(this.IsFocused);

				width = this._browserWidth;
				height = this._browserHeight;

				if (this.IsDevTools)
				{
					this._created = true;
					return;
				}

				// If navigating via a URI, StartUrl will be null
				if (this._startUrl == null)
				{
					this.NavigateTo(this.StartUrl);
				}
			}));

			// Needed to allow for popups
			if (hasAlreadyBeenInitialized)
			{
				return;
			}

			// Only nudge the engine when a real size is known, so it asks for the view rect again.
			if (width > 0 && height > 0)
			{
				this._browserHost.WasResized();
			}
		}

		protected virtual void HandleBrowserSet()
		{
			// override to create client.
		}

		// The view displayed by the browser instance.	
		// Return true if a rectangle representing the view available (has size etc)
		public bool GetViewRect(ref CefRectangle rect)
		{
			bool ret = false;
			CefRectangle r = new CefRectangle();

			try
			{
				r.X = r.Y = 0;
				r.Width = _browserWidth;
				r.Height = _browserHeight;
				ret = true;
			}
			catch(Exception)
			{
				ret = false;
			}

			if (ret)
			{
				rect = r;
			}

			return ret;
		}

		// Returns the container-relative position of the view.
		internal void GetScreenPoint(int viewX, int viewY, ref int screenX, ref int screenY) // Should also use screen positioning
		{
			System.Windows.Point ptScreen = new System.Windows.Point();

			// For some reason if we call PointToScreen inside a CEF Callback it freezes the UI thread
			// So the call is run on the main thread
			// to prevent this from happening
			
			this._mainUiDispatcher.Invoke(
							DispatcherPriority.Normal, 
							(Action)(() => {
								try
								{									
									System.Windows.Point ptView = new System.Windows.Point(viewX, viewY);
									ptScreen = this.PointToScreen(ptView);
								}
								catch(Exception)
								{}
							}));


			screenX = (int)ptScreen.X;
			screenY = (int)ptScreen.Y;
		}

		public void HandleViewPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height)
		{
			// Checked once here to skip the dispatcher hop, and again inside it because the size
			// can change while the call waits for the UI thread.
			if (this._browserSizeChanged)
			{
				//don't draw old browser buffer to new control renderer during resizes
				if (width != this._browserWidth || height != this._browserHeight)
				{
					return;
				}
			}

			// Caching the engine's zoom level keeps ZoomIn and ZoomOut stepping from the level the
			// page last painted at.
			this._zoomLevel = browser.GetHost().GetZoomLevel();
			
			//call on UI thread!
			//OnPaint must happen synchronously in a processed message queue
			this._mainUiDispatcher.Invoke(DispatcherPriority.Render, (Action)(() => {
				
				if (this._browserSizeChanged)
				{
					//don't draw old browser buffer to new control renderer during resizes
					if (width != this._browserWidth || height != this._browserHeight)
					{
						return;
					}
				}

				try
				{
					this.DoRenderBrowser(width, height, dirtyRects, buffer);
				}
				catch(Exception)
				{}

			}));
		}

		public void HandlePopupPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height)
		{
			//call on UI thread!
			//OnPaint must happen synchronously in a processed message queue
			this._mainUiDispatcher.Invoke(DispatcherPriority.Render, (Action)(() => {

				try
				{
					this.DoRenderBrowser(this._popupImage, width, height, buffer);
				}
				catch(Exception)
				{}

			}));
		}

		public void SetPopupSize(CefRectangle popupRectangle)
		{
			//call on UI thread!
			//OnPaint must happen synchronously in a processed message queue
			this._mainUiDispatcher.Invoke(DispatcherPriority.Render, (Action)(() =>
			{
				try
				{
					if (UseTransparency)
					{
						_popupImage.Source = new WriteableBitmap(popupRectangle.Width, popupRectangle.Height, 96, 96, PixelFormats.Bgra32, null);
					}
					else
					{
						_popupImage.Source = new WriteableBitmap(popupRectangle.Width, popupRectangle.Height, 96, 96, PixelFormats.Bgr32, null);
					}

					_popupImage.Tag = new Int32Rect(0, 0, popupRectangle.Width, popupRectangle.Height);
					_popupImage.Height = popupRectangle.Height;
					_popupImage.Width = popupRectangle.Width;

					this._popupImage.Arrange(new Rect(popupRectangle.X, popupRectangle.Y, popupRectangle.Width, popupRectangle.Height));
				}
				catch(Exception)
				{}

			}));
		}

		public void SetPopupVisibility(bool show)
		{
			//call on UI thread!
			//OnPaint must happen synchronously in a processed message queue
			this._mainUiDispatcher.Invoke(DispatcherPriority.Render, (Action)(() => {
	
				try
				{
					if (show)
					{
						this._popupImage.Visibility = System.Windows.Visibility.Visible;
					}
					else
					{
						this._popupImage.Visibility = System.Windows.Visibility.Hidden;
					}
				}
				catch(Exception)
				{}
				
			}));
		}

		private void DoRenderBrowser(int browserWidth, int browserHeight, CefRectangle[] dirtyRects, IntPtr sourceBuffer)
		{
			if (this._browserPageImages == null)
			{
				return;
			}

			HashSet<Image> dirtyBrowserImages	= new HashSet<Image>();

			//mark browser that need to be updated
			//browser images are a list of lists. each list represents a single horizontal line. that way scanning should be fastest
			foreach (List<Image> uiBrowserPageLine in _browserPageImages)
			{
				foreach (Image uiBrowserPage in uiBrowserPageLine)
				{
					Int32Rect uiBrowserPageRect = (Int32Rect)uiBrowserPage.Tag;

					foreach (CefRectangle dirtyRect in dirtyRects)
					{
						// A tile is dirty when the rectangles touch; the comparisons are
						// inclusive, so rectangles that only share an edge also redraw the tile.
						int dirtyXFix = dirtyRect.X - uiBrowserPageRect.X;
						int dirtyYFix = dirtyRect.Y - uiBrowserPageRect.Y;
						if (dirtyXFix <= uiBrowserPageRect.Width
						&& dirtyYFix <= uiBrowserPageRect.Height
						&& dirtyXFix >= -dirtyRect.Width
						&& dirtyYFix >= -dirtyRect.Height)
						{
							dirtyBrowserImages.Add(uiBrowserPage);
							// One overlapping rect is enough; the set also stops a tile being
							// redrawn twice.
							break;
						}
					}
				}
			}
			
			//update the browser images effected
			foreach(Image uiBrowserPage in dirtyBrowserImages)
			{
				DoRenderBrowser(uiBrowserPage, browserWidth, browserHeight, sourceBuffer);
			}
		}

		//render browser on UI thread - only access dependency properties from UI thread due to inter-thread locks
		private unsafe void DoRenderBrowser(Image img, int browserWidth, int browserHeight, IntPtr sourceBuffer)
		{
			Int32Rect uiBrowserPageRect = (Int32Rect)img.Tag;
			int browserPageWidth = TILE_SIZE;
			int browserPageHeight = TILE_SIZE;

			// Negative when the tile runs past the page edge; for a 600-pixel page the third
			// column starts at 512, giving 600 - 768 = -168 and a 88-pixel-wide copy.
			int Xshrinkage = browserWidth - (uiBrowserPageRect.X + uiBrowserPageRect.Width);
			if (Xshrinkage < 0)
			{
				//this is the last column, we need to cut off the remainder
				browserPageWidth += Xshrinkage;
				uiBrowserPageRect.Width += Xshrinkage;
			}
			int Yshrinkage = browserHeight - (uiBrowserPageRect.Y + uiBrowserPageRect.Height);
			if (Yshrinkage < 0)
			{
				//this is the last line, we need to cut off the remainder
				browserPageHeight += Yshrinkage;
				uiBrowserPageRect.Height += Yshrinkage;
			}

			int imgStride = browserWidth << 2;
			int imgByteSize = imgStride * browserHeight;
			
			// Checked after the stride maths but before any pixel access, so a zero-sized frame
			// writes nothing.
			if (browserWidth == 0 || browserHeight == 0)
			{
				return;
			}

			WriteableBitmap wb = (WriteableBitmap) img.Source;

			//This section fixes premultiplication of alpha right at the source before presentation and anything else. this way we don't have to do it on every fetch.
			if (!_fixAlphaPremul || !UseTransparency)	//don't waste cycles!
			{
				wb.Lock();
				// Copies straight from the full frame buffer; the stride is the full browser width
				// times four bytes, so a 1000-pixel-wide page gives 4000, and the source rect
				// picks this tile out of it.
				wb.WritePixels(uiBrowserPageRect, sourceBuffer, imgByteSize, imgStride, 0, 0);
				wb.Unlock();
				return;
			}
			
			wb.Lock();
			int xStart = uiBrowserPageRect.X;
			int yStart = uiBrowserPageRect.Y;
			// From here the width and height become exclusive end coordinates in page space rather
			// than sizes.
			browserPageWidth += xStart;
			browserPageHeight += yStart;

			byte* pAlphaSrc = (byte*) sourceBuffer.ToPointer();
			byte* pAlphaDst = (byte*) wb.BackBuffer.ToPointer();
			int pSrcIdx = (yStart * imgStride) + (xStart << 2);//get offsets in bytes and go directly to position 
			int pDestIdx = 0;
			for (int y = yStart; y < browserPageHeight; ++y)
			{
				// Row starts are saved before the inner loop advances the indices, so each row
				// begins one full stride on in source and destination regardless of tile width.
				int pSrcLineIdx = pSrcIdx + imgStride;
				int pDestLineIdx = pDestIdx + wb.BackBufferStride;
				for(int x = xStart; x < browserPageWidth; ++x)
				{
					// Alpha 0 gives a divide by zero in double, yielding infinity, so the byte
					// cast of the colour channels is unspecified for fully transparent pixels.
					double multVal = (double)byte.MaxValue/(pAlphaSrc[pSrcIdx + 3]);
					
					pAlphaDst[pDestIdx++] = (byte)(pAlphaSrc[pSrcIdx++] * multVal);//B
					pAlphaDst[pDestIdx++] = (byte)(pAlphaSrc[pSrcIdx++] * multVal);//G
					pAlphaDst[pDestIdx++] = (byte)(pAlphaSrc[pSrcIdx++] * multVal);//R
					pAlphaDst[pDestIdx++] = pAlphaSrc[pSrcIdx++];//A
				}
				//make sure we're good to go for the next images if any exist
				pSrcIdx = pSrcLineIdx;
				pDestIdx = pDestLineIdx;
			}
			
			// Marks the whole tile dirty even when an edge tile was clipped smaller; the rect
			// never exceeds the 256 by 256 bitmap.
			wb.AddDirtyRect(_tileSourceRect);
			wb.Unlock();
		}
		
		//helper method to find a parent of type T so that we can find the window
		public static T FindParentOfType<T>(DependencyObject obj) where T : DependencyObject
		{
			DependencyObject parent = VisualTreeHelper.GetParent(obj);

			if (parent == null)
				return null;

			T parentWithType = parent as T;
			if (parentWithType != null)
			{
				return parentWithType;
			}

			return FindParentOfType<T>(parent);
		}

		private static CefEventFlags GetMouseModifiers()
		{
			CefEventFlags modifiers = (CefEventFlags)0;

			if (Mouse.LeftButton == MouseButtonState.Pressed) modifiers |= CefEventFlags.LeftMouseButton;
			if (Mouse.MiddleButton == MouseButtonState.Pressed) modifiers |= CefEventFlags.MiddleMouseButton;
			if (Mouse.RightButton == MouseButtonState.Pressed) modifiers |= CefEventFlags.RightMouseButton;

			modifiers |= GetKeyboardModifiers();

			return modifiers;
		}


		private static CefEventFlags GetKeyboardModifiers()
		{
			CefEventFlags modifiers = (CefEventFlags)0;

			if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt) modifiers |= CefEventFlags.AltDown;
			if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) modifiers |= CefEventFlags.ControlDown;
			if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) modifiers |= CefEventFlags.ShiftDown;

			return modifiers;
		}

		public void BrowseToUrl(string url)
		{
			this.NavigateTo(url);
		}

		public void NavigateTo(string url)
		{
			if (String.IsNullOrEmpty(url))
			{
				return;
			}
			// Only leading spaces are trimmed; before the browser exists the URL is stored as
			// StartUrl for later.
			url = url.TrimStart();

			if (this._browser != null)
			{
				this._browser.GetMainFrame().LoadUrl(url);
			}
			else
			{
				this.StartUrl = url;
			}
		}

		public bool CanGoBack()	// May be callable from any thread
		{
			return this._browser != null && this._browser.CanGoBack;
		}

		public void GoBack() // May be callable from any thread
		{
			if (this._browser != null)
			{
				this._browser.GoBack();
			}
		}

		public bool CanGoForward()
		{
			return this._browser != null && this._browser.CanGoForward;
		}

		public void GoForward()
		{
			if (this._browser != null)
			{
				this._browser.GoForward();
			}
		}

		public void ZoomIn()
		{
			if (this._browser != null)
			{
				// Steps the cached level by one unit; ZoomOut and ResetZoom use the same cache.
				this._zoomLevel++;
				this._browserHost.SetZoomLevel(this._zoomLevel);
			}
		}

		public void ZoomOut()
		{
			if (this._browser != null)
			{
				this._zoomLevel--;
				this._browserHost.SetZoomLevel(this._zoomLevel);
			}
		}

		public void ResetZoom()
		{
			if (this._browser != null)
			{
				this._zoomLevel = 0d;
				this._browserHost.SetZoomLevel(this._zoomLevel);
			}
		}

		public void Reload()
		{
			if (this._browser != null) this._browser.Reload();
		}

		public void StopLoad()
		{
			if (this._browser != null) this._browser.StopLoad();
		}

		public void SetRequestContext(CefRequestContext context)
		{
			this._requestContext = context;
		}

		public void SetCefClient(CefClient client)
		{
			this._cefClient = client;
		}

		public virtual void Close()
		{}

		public bool IsLoading
		{
			get
			{
				if (this._browser == null)
				{
					return false;
				}

				return this._browser.IsLoading;
			}
		}

		public virtual void NotifyLoadingStateChanged()
		{
			this.FirePropertyChanged("IsLoading");
		}

		protected void FirePropertyChanged(string propName)
		{
			if (this.PropertyChanged != null)
			{
				if (this.CheckAccess())
				{
					this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
				}
				else
				{
					// Raised synchronously on the control's dispatcher when called from another
					// thread.
					this.Dispatcher.Invoke(this.PropertyChanged, this, new PropertyChangedEventArgs(propName));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
