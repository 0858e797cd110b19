/*
 * Connects the store process to the dock over a named pipe and turns the dock's messages into
 * calls on local code. Each incoming PipeMessageArgs is moved onto the WPF dispatcher and sent by
 * reflection to the public method of CallbackHandler with the same name, so those method names and
 * parameter lists define which messages are understood. CallbackHandler either adjusts the store
 * window and the shared Globals state, or passes results and events as anonymous objects to the
 * IStoreAPI handler given to the constructor, mostly through ODKv2APILocalHelper. Outgoing calls
 * go through DockAPI, a DockStoreApi wrapped by InvokingProxy together with this client. The
 * callback handler and the API object are static, so constructing a second client replaces them
 * for every instance.
 */
using IxneVia.BL.Communication;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Service;
using IxneVia.BL.Interfaces.SharedClasses;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Kernel32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Windows;
using ILogger = IxneVia.Client.CommonUtils.Logging.ILogger;

namespace JalneRix
{
    /// <summary>
    /// Subclass of NamedPipeClient that opens the pipe named by Consts.k_IxneviaPipeName through
    /// its base constructor and adds message dispatch plus the two static objects below.
    /// </summary>
    public class DockStoreApiClient : NamedPipeClient
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        /// <summary>
        /// Target of every incoming message. It is set in the constructor and read by
        /// OnReceiveMessage, and each new client overwrites it.
        /// </summary>
        private static CallbackHandler s_Callback;
        /// <summary>
        /// Shared outgoing API object handed out by DockAPI; being static, the wrapper built by the
        /// most recent constructor is the one every instance returns.
        /// </summary>
        private static DockStoreApi s_DockAPI;

        /// <summary>
        /// Runs for every message the base pipe client delivers. The checks run from cheapest to
        /// most specific: a null message, the string handshake, a type other than PipeMessageArgs
        /// and an empty method name are each logged or skipped without touching the dispatcher.
        /// </summary>
        protected override void OnReceiveMessage(NamedPipeConnection connection, object message)
        {
            // Base handling runs before any of the filtering below, so it sees every message,
            // including the handshake and malformed ones.
            base.OnReceiveMessage(connection, message);
            if (message == null)
            {
                s_Logger.LogCritical("Received null message from dock.");
                return;
            }

            // A string payload counts as the handshake and is dropped silently, while other
            // unexpected types are logged as critical.
            if (message is string)
            {
                // Skipping this message, since this is the handshake message.
                return;
            }

            var msg = message as PipeMessageArgs;
            if (msg == null)
            {
                s_Logger.LogCritical("Wrong message type received from dock: " + message.GetType().Name);
                return;
            }

            if (string.IsNullOrEmpty(msg.MethodName))
            {
                s_Logger.LogCritical("Received empty method name to invoke.");
                return;
            }

            // Dispatcher.Invoke is synchronous, so the handler always runs on the UI thread and
            // the pipe thread that delivered the message waits until it returns. Handlers that
            // touch the window depend on this.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    // A null args array is what MethodInfo.Invoke accepts for a parameterless
                    // method. If a message brings Args whose count or types do not match the
                    // target's parameters, Invoke throws into the catch below.
                    object[] args = null;
                    if (msg.Args != null)
                    {
                        args = msg.Args.ToArray();
                    }

                    // Lookup uses the exact, case-sensitive public method name on
                    // CallbackHandler's runtime type after trimming whitespace. An unknown name
                    // makes GetMethod return null, so the Invoke call throws. Exceptions thrown
                    // inside the handler come back wrapped by reflection. All of these end in the
                    // catch below. Example: MethodName " pong " resolves to CallbackHandler.pong
                    // and runs it with args null.
                    s_Callback.GetType().GetMethod(msg.MethodName.Trim()).Invoke(s_Callback, args);
                }
                catch (Exception err)
                {
                    // Failures are logged with the full exception text and saved under the "Pipes"
                    // tag. The message is then dropped, and later messages are still processed.
                    s_Logger.LogCritical("Could not invoke method received from dock: " + err);
                    CrashExceptionsHandler.SaveException(err, "Pipes");
                }
            }));
        }

        /// <summary>
        /// Builds the outgoing API and the callback dispatcher and stores both in static fields,
        /// replacing any earlier client's. i_CallbackHandler is the local target that
        /// CallbackHandler passes replies and events to.
        /// </summary>
        public DockStoreApiClient(IStoreAPI i_CallbackHandler)
            : base(Consts.k_IxneviaPipeName)
        {
            // Callers get the object returned by InvokingProxy.Wrap, which is given this client,
            // and never the raw DockStoreApi, whose method bodies are all empty.
            s_DockAPI = InvokingProxy.Wrap<DockStoreApi>(new DockStoreApi(), this);
            s_Callback = new CallbackHandler(i_CallbackHandler);
        }

        /// <summary>
        /// Returns the static wrapped API, so every instance returns the one set by the most recent
        /// constructor.
        /// </summary>
        public DockStoreApi DockAPI { get { return s_DockAPI; } }

        #region cllback_handler

        /// <summary>
        /// Receives the dock's messages by name through OnReceiveMessage. Every public method here
        /// can be reached from the pipe, so renaming one or changing its parameters changes which
        /// messages it accepts. Most methods wrap their arguments in an anonymous object, usually
        /// with status "success" or "error". They pass it to the matching section of the IStoreAPI
        /// handler, either as a callback reply keyed by callbackId or as a named event.
        /// </summary>
        private class CallbackHandler :
        IStoreCallbackAPI,
        IStoreFriendsCallbackAPI,
        IStoreChatCallbackAPI,
        IStoreAppsCallbackAPI,
        IStoreGamesCallbackAPI,
        IStoreGiveawaysCallbackAPI,
        IStoreLoginCallbackAPI,
        IStoreSkinsCallbackAPI
        {
            /// <summary>
            /// Local API whose sections (apps, login, games, friends, chat, giveaways), or the
            /// object itself, are cast to ODKv2APILocalHelper to deliver replies and events.
            /// </summary>
            private readonly IStoreAPI m_CallbackHandler;

            public CallbackHandler(IStoreAPI i_CallbackHandler)
            {
                m_CallbackHandler = i_CallbackHandler;
            }

            /// <summary>
            /// The store cannot be bigger/lower than the client window in-game.
            /// </summary>
            private void coerceWindowPlacementToShowInGame()
            {
                // Clamps the main window to the game size in Globals.RunningGameData and pulls it
                // back if it lies wholly above the game area, far to its left, or starts past its
                // bottom or right edge. When called off the UI thread, runOnGUI re-enters this
                // method on the UI thread and this call returns.
                if (!runOnGUI(this.coerceWindowPlacementToShowInGame))
                {
                    return;
                }

                // The size is clamped first, so the position checks below use the final size.
                // Example: a 1600x900 window over a 1280x720 game becomes 1280x720.
                var storeWindow = Application.Current.MainWindow;
                // restrict store width by Client width.
                storeWindow.Width = Math.Min(storeWindow.Width, Globals.RunningGameData.width);
                // restrict store height by Client height.
                storeWindow.Height = Math.Min(storeWindow.Height, Globals.RunningGameData.height);
                // Verify store is still displayed within the Window:
                if (storeWindow.Top + storeWindow.Height < 0)
                {
                    // Title bar is above the game window. Move the store window a bit down.
                    storeWindow.Top = 0;
                }
                else if (storeWindow.Top > Globals.RunningGameData.height)
                {
                    // Title bar is below the game window. Move the store window a bit up.
                    storeWindow.Top = Globals.RunningGameData.height - storeWindow.Height / 4;
                }

                // The horizontal rule mirrors the vertical one with a quarter-width margin.
                // Example: Width 800 and Left -700 give -700+800=100, which is less than 200, so
                // Left becomes 200. Left 1400 in a 1280-wide game becomes 1280-200=1080.
                // Vertically, Top 800 with Height 400 in a 720-high game becomes 720-100=620.
                if (storeWindow.Left + storeWindow.Width < storeWindow.Width / 4f)
                {
                    // Store is left to the game window.
                    storeWindow.Left = storeWindow.Width / 4f;
                }
                else if (storeWindow.Left > Globals.RunningGameData.width)
                {
                    // Store is right to the game window.
                    storeWindow.Left = Globals.RunningGameData.width - storeWindow.Width / 4f;
                }
            }

            /// <summary>
            /// Un-maximizes and shows the main window, but only while it is visible and not
            /// minimized; a hidden or minimized window is left untouched. It is called on entering
            /// and on leaving a game.
            /// </summary>
            private void SetWindowToNormalIfMaximized()
            {
                if (!runOnGUI(this.SetWindowToNormalIfMaximized))
                {
                    return;
                }

                var storeWindow = Application.Current.MainWindow;
                if (storeWindow.WindowState != WindowState.Minimized && storeWindow.IsVisible)
                {
                    if (storeWindow.WindowState == WindowState.Maximized)
                    {
                        // Windows might not appear in-game if are maximized, so we revert it to normal.
                        storeWindow.WindowState = WindowState.Normal;
                    }

                    // Show runs even when the window was already in normal state, so a visible
                    // window is re-shown on every game transition.
                    storeWindow.Show();
                }
            }

            /// <summary>
            /// Returns true when the caller is already on the UI thread and may continue. Otherwise
            /// it runs method synchronously through the dispatcher and returns false. In that
            /// second call access is granted and the work is done. Callers must return at once on
            /// false, or the work would also run off the UI thread.
            /// </summary>
            private static bool runOnGUI(Action method)
            {
                // Handling CEF threading issues.
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(method);
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Reply path for the apps section. Most handlers let a failure reach
            /// OnReceiveMessage's catch, but this one logs and saves any exception itself,
            /// including a failed cast of m_CallbackHandler.apps. Callers therefore carry on after
            /// it returns.
            /// </summary>
            private void InvokeCallbackInternal(long callbackId, params object[] args)
            {
                try
                {
                    ((ODKv2APILocalHelper)m_CallbackHandler.apps).InvokeCallback(callbackId, args);
                }
                catch (Exception e)
                {
                    s_Logger.LogError("Unable to invoke callback with id {0} and args {1}: {2}",
                        callbackId, args, e);
                    CrashExceptionsHandler.SaveException(e, "Pipes");
                }
            }

            /// <summary>
            /// Event counterpart of InvokeCallbackInternal for the apps section. heirarchyOverride
            /// is passed through unchanged: the skin handlers set "skins" and every other caller
            /// leaves it empty.
            /// </summary>
            private void InvokeEventInternal(string eventName, object arg, string heirarchyOverride = "")
            {
                try
                {
                    ((ODKv2APILocalHelper)m_CallbackHandler.apps).InvokeEvent(eventName, arg, heirarchyOverride);
                }
                catch (Exception e)
                {
                    s_Logger.LogError("Unable to invoke event with name {0} and arg {1}: {2}",
                        eventName, arg, e);
                    CrashExceptionsHandler.SaveException(e, "Pipes");
                }
            }

            #region DockStoreApi's

            #region IStoreAPI

            /// <summary>
            /// Opens or raises the store window. It uses Application.CheckAccess directly, not
            /// runOnGUI, because it has to forward four arguments. The re-invoked call runs the
            /// body and this one returns.
            /// </summary>
            public void showStore(bool inGame, string origin, string section, string category)
            {
                if (!Application.Current.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(new Action<bool, string, string, string>(this.showStore),
                       inGame, origin, section, category);
                    return;
                }

                // The in-game flag is recorded before the hotkey check, so even a dropped hotkey
                // request updates Globals.IsInGame.
                Globals.IsInGame = inGame;
                var app = (App)Application.Current;
                // A request from origin "hotkey_windows" that arrives while
                // WindowStore.IsStoreClosing is set is dropped, and no window is shown or brought
                // back.
                if (origin == "hotkey_windows" && WindowStore.IsStoreClosing)
                {
                    return;
                }

                // The main window's native handle is needed for the Kernel32Wrapper calls in both
                // branches below.
                var hwndSource = (PresentationSource.FromVisual(Application.Current.MainWindow)) as System.Windows.Interop.HwndSource;
                if (inGame)
                {
                    // In a game, an iconic window is first hidden, and then shown with a command
                    // chosen by whether StoreWindow is maximized.
                    if (Kernel32Wrapper.IsIconic(hwndSource.Handle))
                    {
                        // Window is minimized, re-creating it.
                        Kernel32Wrapper.ShowWindow(hwndSource.Handle, SW.Hide);
                    }

                    if (app.StoreWindow.WindowState == WindowState.Maximized)
                    {
                        // Just display the window and bring it to front:
                        Kernel32Wrapper.ShowWindow(hwndSource.Handle, SW.ShowNA);
                    }
                    else
                    {
                        // Just display the window and bring it to front:
                        Kernel32Wrapper.ShowWindow(hwndSource.Handle, SW.ShowNoActivate);
                    }
                }
                else
                {
                    // Outside a game, a minimized main window is given the state saved in
                    // StoreWindow.WindowRestoreState and then forced to the foreground.
                    if (app.MainWindow.WindowState == WindowState.Minimized)
                    {
                        app.MainWindow.WindowState = app.StoreWindow.WindowRestoreState;
                    }

                    // Both branches end with BringBack on the main window, which receives origin,
                    // section and category; the cast requires the main window to be a WindowStore.
                    Kernel32Wrapper.ForceForegroundWindow(hwndSource.Handle);
                }

                ((WindowStore)Application.Current.MainWindow).BringBack(origin, section, category);
            }

            /// <summary>
            /// hideStore and minimizeStore both only set the main window to Minimized; neither
            /// hides nor closes it.
            /// </summary>
            public void hideStore()
            {
                if (!runOnGUI(this.hideStore))
                {
                    return;
                }

                Application.Current.MainWindow.WindowState = WindowState.Minimized;
            }

            public void minimizeStore()
            {
                if (!runOnGUI(this.minimizeStore))
                {
                    return;
                }

                Application.Current.MainWindow.WindowState = WindowState.Minimized;
            }

            /// <summary>
            /// Only records the state in Globals.IsConnectedToTheInternet; nothing in this method
            /// reacts to the change.
            /// </summary>
            public void onInternetConnectionChanged(bool newState)
            {
                Globals.IsConnectedToTheInternet = newState;
            }

            public void onDockForegroundChanged(bool isInForeground)
            {
                Globals.IsInForeground = isInForeground;
            }

            /// <summary>
            /// Order matters. RunningGameData is stored first because
            /// coerceWindowPlacementToShowInGame reads its width and height. The window is
            /// un-maximized before it is clamped, so the normal size is what gets clamped. IsInGame
            /// is set only after the window has been placed.
            /// </summary>
            public void onStoreEnterGame(RunningGameData runningGameData)
            {
                Globals.RunningGameData = runningGameData;
                SetWindowToNormalIfMaximized();
                coerceWindowPlacementToShowInGame();
                Globals.IsInGame = true;
            }

            /// <summary>
            /// Leaving a game does not change RunningGameData or clamp the window; it only
            /// un-maximizes the window and clears IsInGame.
            /// </summary>
            public void onStoreLeaveGame()
            {
                SetWindowToNormalIfMaximized();
                Globals.IsInGame = false;
            }

            /// <summary>
            /// This reply and the next four cast m_CallbackHandler itself, not one of its sections,
            /// to ODKv2APILocalHelper. If the cast yields null, the call throws and
            /// OnReceiveMessage's catch logs it.
            /// </summary>
            public void getDockVisibilityStatusCallback(long callbackId, bool isVisible)
            {
                (m_CallbackHandler as ODKv2APILocalHelper).InvokeCallback(callbackId, new { status = "success", isVisible = isVisible });
            }

            public void getWasDockEverIntroducedCallback(long callbackId, bool wasDockEverIntroduced)
            {
                (m_CallbackHandler as ODKv2APILocalHelper).InvokeCallback(callbackId, wasDockEverIntroduced);
            }

            /// <summary>
            /// The reply carries nothing but the callback id.
            /// </summary>
            public void showDockWithIntroCallback(long callbackId)
            {
                (m_CallbackHandler as ODKv2APILocalHelper).InvokeCallback(callbackId);
            }

            public void getReadyPromotionCallback(long callbackId, PromoMessageData result)
            {
                (m_CallbackHandler as ODKv2APILocalHelper).InvokeCallback(callbackId, result);
            }

            /// <summary>
            /// buffer and mimeType are passed as two separate callback arguments and are not
            /// wrapped in one object.
            /// </summary>
            public void getResourceCallback(long callbackId, byte[] buffer, string mimeType)
            {
                (m_CallbackHandler as ODKv2APILocalHelper).InvokeCallback(callbackId, buffer, mimeType);
            }

            /// <summary>
            /// Closes the store through StoreWindow.CloseStore on the UI thread when the dock
            /// reports its shutdown.
            /// </summary>
            public void onIxneviaShutdown()
            {
                if (!runOnGUI(this.onIxneviaShutdown))
                {
                    return;
                }

                var app = ((App)Application.Current);
                app.StoreWindow.CloseStore();
            }

            /// <summary>
            /// The event payload is an object with a single dockVisibility property.
            /// </summary>
            public void onDockVisibilityChanged(bool dockVisibility)
            {
                (m_CallbackHandler as ODKv2APILocalHelper).InvokeEvent("onDockVisibilityChanged",
                    new { dockVisibility = dockVisibility });
            }

            /// <summary>
            /// It has to stay public under this name so the message still resolves; it accepts
            /// newVersion and does nothing with it.
            /// </summary>
            public void onStoreUpdated(string newVersion)
            {
            }

            /// <summary>
            /// Answers the dock's ping on the UI thread by calling App.OnDockPong. Any exception
            /// from it is discarded without logging, so a failed pong never reaches
            /// OnReceiveMessage's catch.
            /// </summary>
            public void pong()
            {
                if (!runOnGUI(this.pong))
                {
                    return;
                }

                try
                {
                    ((App)Application.Current).OnDockPong();
                }
                catch
                {
                }
            }

            #endregion IStoreAPI

            #region IStoreLoginCallbackAPI

            /// <summary>
            /// Login replies go to the login section. Successes carry status "success" plus the
            /// user fields, and errors carry status "error" with the message under error.
            /// </summary>
            public void getCurrentUserSuccessCallback(long callbackId, string username, string passwordHash, string token)
            {
                (m_CallbackHandler.login as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "success", username = username, passwordHash = passwordHash, token = token });
            }

            public void getCurrentUserErrorCallback(long callbackId, string errorMsg)
            {
                (m_CallbackHandler.login as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "error", error = errorMsg });
            }

            public void loginSuccessCallback(long callbackId, string username, string token)
            {
                (m_CallbackHandler.login as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "success", username = username, token = token });
            }

            /// <summary>
            /// Payload names differ from the parameter names: login becomes email, username becomes
            /// user, passwordHash becomes encryptedPasswordMd5 and didSignOut becomes
            /// userDidSignOut. Receivers read these names, so renaming a field changes the payload.
            /// </summary>
            public void getLastLoggedInUserIdCallback(long callbackId, string login, string username, string passwordHash, bool autoLogin, bool didSignOut)
            {
                (m_CallbackHandler.login as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "success", email = login, user = username, encryptedPasswordMd5 = passwordHash, autoLogin = autoLogin, userDidSignOut = didSignOut });
            }

            public void loginErrorCallback(long callbackId, string username, string errorMsg)
            {
                (m_CallbackHandler.login as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "error", error = errorMsg, username = username });
            }

            public void logoutSuccessCallback(long callbackId, string username)
            {
                (m_CallbackHandler.login as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "success", username = username });
            }

            public void logoutErrorCallback(long callbackId, string username, string errorMsg)
            {
                (m_CallbackHandler.login as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "error", error = errorMsg, username = username });
            }

            /// <summary>
            /// The token is included only when it is non-empty and the status is LoggedIn. Example:
            /// LoggedIn with token "t1" adds the token field. LoggedIn with an empty token, or any
            /// other status with a token, leaves the field out.
            /// </summary>
            public void onLoginStateChanged(string status, eCSConnectionStatus connectionStatus, string userId, string token)
            {
                object o = null;
                if (string.IsNullOrEmpty(token) || connectionStatus != eCSConnectionStatus.LoggedIn)
                {
                    o = new { status = status, connectionStatus = connectionStatus.ToString(), userId = userId };
                }
                else
                {
                    o = new { status = status, connectionStatus = connectionStatus.ToString(), userId = userId, token = token };
                }

                (m_CallbackHandler.login as ODKv2APILocalHelper).InvokeEvent("onLoginStateChanged", o);
            }

            /// <summary>
            /// Raised with a null argument, so listeners get only the event name.
            /// </summary>
            public void onUserProfileChanged()
            {
                (m_CallbackHandler.login as ODKv2APILocalHelper).InvokeEvent("onUserProfileChanged", null);
            }

            #endregion IStoreLoginCallbackAPI

            #region IStoreGiveawaysCallbackAPI


            /// <summary>
            /// Passes the dock's JSON on as a JObject with status set to "success", replacing any
            /// status property it already had. Input that does not parse to a JSON object, such as
            /// an array, fails the cast and throws into OnReceiveMessage's catch, and this reply is
            /// not sent.
            /// </summary>
            public void getGiveawayInfoSuccessCallback(long callbackId, string json)
            {
                var giveaway = (JObject) JsonConvert.DeserializeObject(json);
                giveaway["status"] = new JValue("success");

                (m_CallbackHandler.giveaways as ODKv2APILocalHelper).InvokeCallback(callbackId, giveaway);
            }

            public void getGiveawayInfoErrorCallback(long callbackId, string errorMsg)
            {
                (m_CallbackHandler.giveaways as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "error", error = errorMsg });
            }

            public void claimGiveawayKeySuccessCallback(long callbackId, GiveawayKeyData keyData)
            {
                (m_CallbackHandler.giveaways as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "success", keyData = keyData });
            }

            public void claimGiveawayKeyErrorCallback(long callbackId, string errorMsg)
            {
                (m_CallbackHandler.giveaways as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "error", error = errorMsg });
            }

            public void executeActionSuccessCallback(long callbackId)
            {
                (m_CallbackHandler.giveaways as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "success" });
            }

            public void executeActionErrorCallback(long callbackId, string errorMsg)
            {
                (m_CallbackHandler.giveaways as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "error", error = errorMsg });
            }

            public void onGiveawayAchieved()
            {
                (m_CallbackHandler.giveaways as ODKv2APILocalHelper).InvokeEvent("onGiveawayAchieved", null);
            }

            #endregion IStoreGiveawaysCallbackAPI

            #region IStoreGamesCallbackAPI

            /// <summary>
            /// Games replies and events go to the games section with the usual status wrapper.
            /// </summary>
            public void getMyGamesSuccessCallback(long callbackId, InstalledGameData[] games)
            {
                (m_CallbackHandler.games as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "success", games = games });
            }

            public void getMyGamesErrorCallback(long callbackId, string errorMsg)
            {
                (m_CallbackHandler.games as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "error", error = errorMsg });
            }

            public void scanForGamesCompleteCallback(long callbackId)
            {
                (m_CallbackHandler.games as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "success" });
            }

            public void scanForGamesErrorCallback(long callbackId, string errorMsg)
            {
                (m_CallbackHandler.games as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "error", error = errorMsg });
            }

            /// <summary>
            /// Progress goes through InvokeRecurringCallback, while scanForGamesCompleteCallback
            /// and scanForGamesErrorCallback reply with InvokeCallback.
            /// </summary>
            public void scanForGamesProgressCallback(long callbackId, double percentage)
            {
                (m_CallbackHandler.games as ODKv2APILocalHelper).InvokeRecurringCallback(callbackId,
                    new { status = "success", percentage = percentage });
            }

            public void launchGameCallback(long callbackId)
            {
                (m_CallbackHandler.games as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "success" });
            }

            public void getCurrentlyPlayedGameCallback(long callbackId, InstalledGameData gameData)
            {
                (m_CallbackHandler.games as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "success", gameData = gameData });
            }

            /// <summary>
            /// The event carries only status "success" and no data about the game.
            /// </summary>
            public void onGameAddedOrUpdated()
            {
                (m_CallbackHandler.games as ODKv2APILocalHelper).InvokeEvent("onGameAddedOrUpdated",
                    new { status = "success" });
            }

            /// <summary>
            /// Globals.RunningGameData is updated before the event is raised, so code reading
            /// Globals while handling it sees the new data. The window is not re-clamped here; only
            /// onStoreEnterGame does that.
            /// </summary>
            public void onRunningGameDataUpdated(RunningGameData runningGameData)
            {
                Globals.RunningGameData = runningGameData;
                (m_CallbackHandler.games as ODKv2APILocalHelper).InvokeEvent("onRunningGameDataUpdated",
                    new { status = "success", runningGameData = runningGameData });
            }

            /// <summary>
            /// Sets the games section's scannedGamesDetected flag directly; no reply or event is
            /// sent.
            /// </summary>
            public void setScannedGamesDetected(bool anyScannedGamesDetected)
            {
                m_CallbackHandler.games.scannedGamesDetected = anyScannedGamesDetected;
            }

            #endregion IStoreGamesCallbackAPI

            #region IStoreFriendsCallbackAPI

            /// <summary>
            /// Friends replies for the pending-request count log the callback id at verbose level
            /// before replying. The interesting-friends count reply below has no status field.
            /// </summary>
            public void getPendingFriendshipRequestsCountSuccessCallback(long callbackId, int count)
            {
                s_Logger.LogVerbose("getPendingFriendshipRequestsCountSuccessCallback - callback id: {0}", callbackId);
                (m_CallbackHandler.friends as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "success", count = count });
            }

            public void getPendingFriendshipRequestsCountErrorCallback(long callbackId, string errorMsg)
            {
                s_Logger.LogVerbose("getPendingFriendshipRequestsCountErrorCallback - callback id: {0}", callbackId);
                (m_CallbackHandler.friends as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "error", error = errorMsg });
            }

            public void getInterestingFriendsCountCallback(long callbackId, int count)
            {
                (m_CallbackHandler.friends as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { count = count });
            }

            public void onNewFriendshipRequest(string userDisplayName, string userId)
            {
                (m_CallbackHandler.friends as ODKv2APILocalHelper).InvokeEvent("onNewFriendshipRequest",
                    new { userDisplayName = userDisplayName, userId = userId });
            }

            /// <summary>
            /// Enum values are sent as their names through ToString, as are the connection status
            /// and install state fields elsewhere in this class.
            /// </summary>
            public void onFriendStatusChanged(string userDisplayName, string userId, eOnlineStatus onlineStatus)
            {
                (m_CallbackHandler.friends as ODKv2APILocalHelper).InvokeEvent("onFriendStatusChanged",
                    new { userDisplayName = userDisplayName, userId = userId, onlineStatus = onlineStatus.ToString() });
            }
            
            public void onFriendStartedSomethingInteresting(string action, string gameName, string userDisplayName, string userId)
            {
                (m_CallbackHandler.friends as ODKv2APILocalHelper).InvokeEvent("onFriendStartedSomethingInteresting",
                    new { action = action, gameName = gameName, userDisplayName = userDisplayName, userId = userId });
            }

            public void onInterestingFriendsCountChanged(string action, int count)
            {
                (m_CallbackHandler.friends as ODKv2APILocalHelper).InvokeEvent("onInterestingFriendsCountChanged",
                    new { action = action, count = count });
            }

            public void onPendingFriendshipRequestsCountChanged(int count)
            {
                (m_CallbackHandler.friends as ODKv2APILocalHelper).InvokeEvent("onPendingFriendshipRequestsCountChanged",
                    new { count = count });
            }

            #endregion IStoreFriendsCallbackAPI

            #region IStoreChatCallbackAPI

            /// <summary>
            /// Chat replies and events go to the chat section with the same status and error shape
            /// as the other sections.
            /// </summary>
            public void getUnreadMessagesCountSuccessCallback(long callbackId, int count)
            {
                (m_CallbackHandler.chat as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "success", count = count });
            }

            public void getUnreadMessagesCountErrorCallback(long callbackId, string errorMsg)
            {
                (m_CallbackHandler.chat as ODKv2APILocalHelper).InvokeCallback(callbackId,
                    new { status = "error", error = errorMsg });
            }

            public void onUnreadMessagesCountChanged(int count)
            {
                (m_CallbackHandler.chat as ODKv2APILocalHelper).InvokeEvent("onUnreadMessagesCountChanged",
                    new { count = count });
            }

            /// <summary>
            /// time is placed in the payload as a DateTime, next to the sender's display name, id
            /// and service name.
            /// </summary>
            public void onNewMessageArrived(string text, DateTime time, string userDisplayName, string userId, string serviceName)
            {
                (m_CallbackHandler.chat as ODKv2APILocalHelper).InvokeEvent("onNewMessageArrived",
                    new { text = text, time = time, userDisplayName = userDisplayName, userId = userId, serviceName = serviceName });
            }

            public void onChatConnectionStateChanged(eCSConnectionStatus connectionStatus)
            {
                (m_CallbackHandler.chat as ODKv2APILocalHelper).InvokeEvent("onChatConnectionStateChanged",
                    new { connectionStatus = connectionStatus.ToString() });
            }

            #endregion IStoreChatCallbackAPI

            #region IStoreAppsCallbackAPI

            /// <summary>
            /// All apps replies go through InvokeCallbackInternal, so their failures are logged
            /// there and not in OnReceiveMessage.
            /// </summary>
            public void getAppStatusCallback(long callbackId, eInstallState installState)
            {
                InvokeCallbackInternal(callbackId,
                    new { status = "success", installState = installState.ToString() });
            }

            public void onActionSuccessfulCallback(long callbackId)
            {
                InvokeCallbackInternal(callbackId,
                    new { status = "success" });
            }

            /// <summary>
            /// errorCode is sent as received, next to the error message.
            /// </summary>
            public void onActionFailureCallback(long callbackId, string errorMsg, string errorCode)
            {
                InvokeCallbackInternal(callbackId,
                    new { status = "error", error = errorMsg, errorCode = errorCode });
            }

            /// <summary>
            /// Copies AuthorizationKey, AppID and AppName into camel-cased fields. A null result
            /// throws while the payload is being built, before InvokeCallbackInternal runs, so the
            /// failure reaches OnReceiveMessage's catch.
            /// </summary>
            public void redeemAppCodeSuccessCallback(long callbackId, RedeemAppResult result)
            {
                InvokeCallbackInternal(callbackId,
                    new { status = "success", authorizationKey = result.AuthorizationKey,
                        appId = result.AppID, appName = result.AppName });
            }

            /// <summary>
            /// The error text is the name of result.Status.
            /// </summary>
            public void redeemAppCodeErrorCallback(long callbackId, RedeemAppResult result)
            {
                InvokeCallbackInternal(callbackId,
                    new { status = "error", error = result.Status.ToString() });
            }

            public void onAppInstallationProgressChanged(string uid, int progress)
            {
                InvokeEventInternal("onAppInstallationProgressChanged",
                    new { uid = uid, progress = progress });
            }

            /// <summary>
            /// Picks the event from the app type. Websites raise onAppLaunched. Skins first tell
            /// AppsManager that the active skin changed, then raise onSkinLaunched under the
            /// "skins" hierarchy. Any other type throws ArgumentOutOfRangeException, which
            /// OnReceiveMessage's catch logs, and no event is raised.
            /// </summary>
            public void onAppLaunched(LocalAppData appData)
            {
                var eventName = string.Empty;
                var heirarchyOverride = string.Empty;
                switch (appData.AppType)
                {
                    case AppType.AppWebSite:
                        eventName = "onAppLaunched";
                        break;
                    case AppType.Skin:
                        AppsManager.Instance.NotifySkinChanged(appData.UID);
                        eventName = "onSkinLaunched";
                        heirarchyOverride = "skins";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                if (!string.IsNullOrEmpty(eventName))
                {
                    InvokeEventInternal(eventName,
                        new { uid = appData.UID }, heirarchyOverride);
                }
            }

            /// <summary>
            /// Same mapping as onAppLaunched, using the closed events. Closing a skin does not
            /// notify AppsManager.
            /// </summary>
            public void onAppClosed(LocalAppData appData)
            {
                var eventName = string.Empty;
                var heirarchyOverride = string.Empty;
                switch (appData.AppType)
                {
                    case AppType.AppWebSite:
                        eventName = "onAppClosed";
                        break;
                    case AppType.Skin:
                        eventName = "onSkinClosed";
                        heirarchyOverride = "skins";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                if (!string.IsNullOrEmpty(eventName))
                {
                    InvokeEventInternal(eventName,
                        new { uid = appData.UID }, heirarchyOverride);
                }
            }

            /// <summary>
            /// Updates AppsManager, then replies to callbackId, then raises the event, each with
            /// the uid. A failing reply is logged inside InvokeCallbackInternal and the event is
            /// still raised.
            /// </summary>
            public void onAppRemovedFromDock(long callbackId, LocalAppData appData)
            {
                AppsManager.Instance.NotifyAppRemovedFromDock(appData.UID);
                InvokeCallbackInternal(callbackId,
                    new { uid = appData.UID });
                InvokeEventInternal("onAppRemovedFromDock",
                    new { uid = appData.UID });
            }

            /// <summary>
            /// Mirror of onAppRemovedFromDock for additions, with the same order of steps.
            /// </summary>
            public void onAppAddedToDock(long callbackId, LocalAppData appData)
            {
                AppsManager.Instance.NotifyAppAddedToDock(appData.UID);
                InvokeCallbackInternal(callbackId,
                    new { uid = appData.UID });
                InvokeEventInternal("onAppAddedToDock",
                    new { uid = appData.UID });
            }

            /// <summary>
            /// The list is always stored in AppsManager, even when no reply is wanted. A reply is
            /// sent only for a non-zero callbackId with AppWebSite or Skin, and it carries
            /// AppsManager's data for that type, not the raw localApps array. Example: callbackId 0
            /// with Skin only refreshes AppsManager; callbackId 5 with Skin replies with skins.
            /// </summary>
            public void getLocalAppsSuccessCallback(long callbackId, LocalAppData[] localApps, AppType i_AppType)
            {
                AppsManager.Instance.SetLocalApps(localApps);
                if (callbackId != 0 && i_AppType != AppType.None)
                {
                    if (i_AppType == AppType.AppWebSite)
                    {
                        InvokeCallbackInternal(callbackId,
                            new { status = "success", apps = AppsManager.Instance.GetLocalAppsData() });
                    }
                    else if (i_AppType == AppType.Skin)
                    {
                        InvokeCallbackInternal(callbackId,
                             new { status = "success", skins = AppsManager.Instance.GetLocalSkinsData() });
                    }
                }
            }

            /// <summary>
            /// AppsManager is notified after the type switch. An unknown type therefore throws
            /// before AppsManager hears of the install, and a known type reaches AppsManager before
            /// the event is raised.
            /// </summary>
            public void onAppInstalled(LocalAppData appData)
            {
                var eventName = string.Empty;
                var heirarchyOverride = string.Empty;
                switch (appData.AppType)
                {
                    case AppType.AppWebSite:
                        eventName = "onAppInstalled";
                        break;
                    case AppType.Skin:
                        eventName = "onSkinInstalled";
                        heirarchyOverride = "skins";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                AppsManager.Instance.NotifyAppInstalled(appData);

                if (!string.IsNullOrEmpty(eventName))
                {
                    InvokeEventInternal(eventName,
                        new { uid = appData.UID }, heirarchyOverride);
                }
            }

            /// <summary>
            /// Same order as onAppInstalled: the type switch, then AppsManager by uid, then the
            /// event.
            /// </summary>
            public void onAppUninstalled(LocalAppData appData)
            {
                var eventName = string.Empty;
                var heirarchyOverride = string.Empty;
                switch (appData.AppType)
                {
                    case AppType.AppWebSite:
                        eventName = "onAppUninstalled";
                        break;
                    case AppType.Skin:
                        eventName = "onSkinUninstalled";
                        heirarchyOverride = "skins";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                AppsManager.Instance.NotifyAppUninstalled(appData.UID);

                if (!string.IsNullOrEmpty(eventName))
                {
                    InvokeEventInternal(eventName,
                        new { uid = appData.UID }, heirarchyOverride);
                }
            }

            /// <summary>
            /// Marks the default skin's UID as current in AppsManager, then raises
            /// onDefaultSkinLoaded with no argument under "skins".
            /// </summary>
            public void onDefaultSkinLoaded()
            {
                AppsManager.Instance.NotifySkinChanged(OwDefaultSkinAppData.DefaultSkinApp.UID);
                InvokeEventInternal("onDefaultSkinLoaded", null, "skins");
            }

            #endregion IStoreAppsCallbackAPI
            #endregion DockStoreApi's
        }
        #endregion callback_handler

        #region api
        /// <summary>
        /// Outgoing side: one class implementing every dock API interface, with every method body
        /// empty. In this file it is only used wrapped by InvokingProxy.Wrap and exposed through
        /// DockAPI.
        /// </summary>
        public class DockStoreApi : MarshalByRefObject,
            IDockStoreAPI,
            IDockFriendsAPI,
            IDockChatAPI,
            IDockAppsAPI,
            IDockGamesAPI,
            IDockGiveawaysAPI,
            IDockLoginAPI,
            IDockSkinsAPI
        {
            public void Initialize()
            {
            }

            public void showDock()
            {
            }

            public void hideDock()
            {
            }

            /// <summary>
            /// Methods that take a callbackId have reply handlers in CallbackHandler that also take
            /// one; here that handler is getDockVisibilityStatusCallback.
            /// </summary>
            public void getDockVisibilityStatus(long callbackId)
            {
            }

            public void getWasDockEverIntroduced(long callbackId)
            {
            }

            public void showDockWithIntro(int locationX, int locationY, long callbackId)
            {
            }

            public void handleUrl(string url)
            {
            }

            public void getCurrentlyPlayedGame(long callbackId)
            {
            }

            public void manuallyAddGame()
            {
            }

            public void WindowVisibilityChanged(bool isVisible, bool isMinimized)
            {
            }

            public void getReadyPromotion(long callbackId)
            {
            }

            public void HandleRenderProcessCrash()
            {
            }

            public void NotifyPromotionReaction(bool reaction)
            {
            }

            public void NotifyPromotionContentReady()
            {
            }

            public void NotifyStoreIsReady()
            {
            }

            public void ShutDownIxnevia(bool alsoCloseStore)
            {
            }

            public void Ping()
            {
            }

            public void getAppStatus(string uid, long callbackId)
            {
            }

            public void installApp(string uid, AppType appType, long callbackId)
            {
            }

            public void uninstallApp(string uid, long callbackId)
            {
            }

            /// <summary>
            /// The matching getLocalAppsSuccessCallback replies only when callbackId is non-zero
            /// and the type is AppWebSite or Skin; otherwise it only stores the list.
            /// </summary>
            public void getLocalApps(long callbackId, AppType i_AppType)
            {
            }

            public void redeemAppCode(string code, long callbackId)
            {
            }

            public void launchApp(string uid, long callbackId)
            {
            }

            public void addAppToDock(string uid, long callbackId)
            {
            }

            public void removeAppFromDock(string uid, long callbackId)
            {
            }

            public void openChatWindow()
            {
            }

            public void getUnreadMessagesCount(long callbackId)
            {
            }

            public void openBuddyList()
            {
            }

            public void getPendingFriendshipRequestsCount(long callbackId)
            {
            }

            public void getInterestingFriendsCount(string action, long callbackId)
            {
            }

            public void getMyGames(long callbackId)
            {
            }

            /// <summary>
            /// A scan is answered through scanForGamesProgressCallback,
            /// scanForGamesCompleteCallback and scanForGamesErrorCallback in CallbackHandler.
            /// </summary>
            public void scanForGames(long callbackId)
            {
            }

            public void cancelScanForGames()
            {
            }

            public void launchGame(int gameClassID, long callbackId)
            {
            }

            public void getGiveawayInfo(string uid, long callbackId)
            {
            }

            public void claimGiveawayKey(string uid, long callbackId)
            {
            }

            /// <summary>
            /// callbackId defaults to 0 here, as in login, logout and notifyActiveLoginSession, so
            /// callers may leave it out.
            /// </summary>
            public void executeAction(string actionTypeName, string actionDataJson, long callbackId = 0)
            {
            }

            public void getCurrentUser(long callbackId)
            {
            }

            public void getLastLoggedInUserId(long callbackId)
            {
            }

            public void login(string usernameOrEmail, string password, long callbackId = 0)
            {
            }

            public void logout(long callbackId = 0)
            {
            }

            public void notifyActiveLoginSession(string login, string username, string encryptedPassword, string token, long callbackId = 0)
            {
            }

            public void openProfileEditor()
            {
            }

            public void setDefaultSkin(long callbackId)
            {
            }
        }
        #endregion api
    }
}
