/*
 * Declares the shapes of a JavaScript-facing extension API. IIxneviaAPI groups sub-APIs as
 * get-only properties. Most sub-API methods pass results back through a JSFunctionDescriptor
 * callback rather than a return value, and the sub-APIs also raise EventHandler events. Attributes
 * carry metadata for whatever reads them: RequiredPermissions names the permission a property or
 * method needs, DefaultValue holds the version text, and InjectedName gives an enum an outward
 * name. The remaining types are get-only data shapes for game, window and init-error information,
 * and nothing here has behaviour of its own.
 */
using System;
using System.ComponentModel;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ODKv2;
using TalneLia;

namespace ODKv2API.TeamSpeak
{
    /// <summary>
    /// the data structure that represent the init error
    /// </summary>
    public class JSInitFunctionDescriptor
    {
        /// <summary>
        /// Both setters are private, so code outside the class can only read the error and the
        /// result; nothing in the class itself assigns them.
        /// </summary>
        public ErrorObject ErrorObject { get; private set; }
        public InitResult initResult { get; private set; }
    }
}

namespace ODKv2API
{
    /// <summary>
    /// Every member is get-only, so this interface offers no way to change game state, only to read
    /// it.
    /// </summary>
    public interface IGameInfo
    {
        bool isInFocus { get; }
        bool isRunning { get; }
        bool allowsVideoCapture { get; }
        string title { get; }
        int id { get; }
        int width { get; }
        int height { get; }
        string[] renderers { get; }
    }

    /// <summary>
    /// The boolean flags say which aspects changed, alongside the game info itself. Nothing in the
    /// contract stops several flags from being true together.
    /// </summary>
    public interface IGameInfoChangeData
    {
        IGameInfo gameInfo { get; }
        bool resolutionChanged { get; }
        bool focusChanged { get; }
        bool runningChanged { get; }
        bool gameChanged { get; }
    }

    /// <summary>
    /// Unlike the lowercase sub-APIs, these members use PascalCase, and none of them takes a
    /// callback or returns a value.
    /// </summary>
    public interface IIWolfAPI
    {
        void LoginToIxneviaChatService(string username, string password);
        void OpenFacebookConnect();
        void OpenIxneviaChatWindow();
        void RegisterToSteamConnectEvent();
        void CloseCurrentWindow();
        void UpdateiWolfProfile();
        void PasswordChanged(string newPassword);
        void ShowLoginBox();
        void ForcePreloader(bool toShow);
    }

    /// <summary>
    /// This is read-only; a window is changed through IIxneviaWindows by passing its id.
    /// </summary>
    public interface IODKv2Window
    {
        string id { get; }
        int width { get; }
        int height { get; }
        int top { get; }
        int left { get; }
        bool isVisible { get; }
    }

    /// <summary>
    /// Six sub-API properties carry a RequiredPermissions attribute. windows, settings and utils
    /// carry none at this level, though settings and utils tag some of their methods.
    /// </summary>
    public interface IIxneviaAPI
    {
        [RequiredPermissions(Permissions.Logging)]
        IIxneviaLog log { get; }

        [RequiredPermissions(Permissions.Streaming)]
        IIxneviaStreaming streaming { get; }

        IIxneviaWindows windows { get; }

        IIxneviaSettings settings { get; }

        [RequiredPermissions(Permissions.GameInfo)]
        IIxneviaGames games { get; }

        [RequiredPermissions(Permissions.Media)]
        IIxneviaMedia media { get; }

        [RequiredPermissions(Permissions.Extensions)]
        IIxneviaExtensions extensions { get; }

        [RequiredPermissions(Permissions.Profile)]
        IIxneviaProfile profile { get; }

        IIxneviaUtils utils { get; }

        /// <summary>
        /// DefaultValue only records the constant as metadata and does not initialise the property,
        /// so implementations still return the version themselves.
        /// </summary>
        [DefaultValue(VersionNumber.VERSION_NUMBER)]
        string version { get; }
    }

    public interface IIxneviaAudio
    {
        /// <summary>
        /// Every method here ends with a callback parameter, and none of them is optional; play
        /// takes an id string, while create takes a URL.
        /// </summary>
        void create(string i_Url, JSFunctionDescriptor i_Callback);
        void play(string i_Id, JSFunctionDescriptor i_Callback);
        void stop(JSFunctionDescriptor i_Callback);
        void pause(JSFunctionDescriptor i_Callback);
        void resume(JSFunctionDescriptor i_Callback);
        void setVolume(int i_Volume, JSFunctionDescriptor i_Callback);
        event EventHandler onPlayStateChanged;
    }

    public interface IIxneviaCommon
    {
        void FlashDetected();
    }

    public interface IIxneviaCurrentExtension
    {
        void getExtraObject(string name, JSFunctionDescriptor callback);
        void getManifest(JSFunctionDescriptor callback);
    }

    public interface IIxneviaExtensions
    {
        /// <summary>
        /// parameter is an untyped object defaulting to null, so launch can be called with the uid
        /// alone.
        /// </summary>
        void launch(string uid, object parameter = null);
        void getService(string id, JSFunctionDescriptor callback);
        IIxneviaCurrentExtension current { get; }
    }

    /// <summary>
    /// The "new" members hide the base ones. A call through an IIxneviaExtensions reference binds
    /// to the base declaration, so an implementation should give both the same behaviour.
    /// </summary>
    public interface IIxneviaExtensions_Internal : IIxneviaExtensions
    {
        void getExtensions(JSFunctionDescriptor callback);
        void installExtension(JSFunctionDescriptor callback);
        void loadUnpackedExtension(JSFunctionDescriptor callback);
        void packExtension(JSFunctionDescriptor callback);
        void updateExtensions(JSFunctionDescriptor callback);
        /// <summary>
        /// uninstall and changeExtensionEnableState address an extension by uid, and showDevTools
        /// takes no callback at all.
        /// </summary>
        void uninstall(string uid, JSFunctionDescriptor callback);
        void changeExtensionEnableState(string uid, bool state, JSFunctionDescriptor callback);
        void showDevTools(string uid);
        new void launch(string uid, object parameter = null);
        new void getService(string id, JSFunctionDescriptor callback);
        new IIxneviaCurrentExtension current { get; }
        event EventHandler onAppInstalled;
        event EventHandler onAppUninstalled;
    }

    public interface IIxneviaGames
    {
        void getRunningGameInfo(JSFunctionDescriptor callback);
        event EventHandler onGameInfoUpdated;
        event EventHandler onGameLaunched;
        event EventHandler onMajorFrameRateChange;
    }

    /// <summary>
    /// Only GetGiveawayInfo, ClaimGiveawayKey and ExecuteAction accept a callback, and
    /// ExecuteAction's is optional. The other ten methods neither take a callback nor return
    /// anything.
    /// </summary>
    public interface IIxneviaGamesStore
    {
        void GetInstalledGames();
        void AddGameDockButton(int gameClassID);
        void LaunchGame(int gameClassID);
        void ChatWithBuddy(string buddyName);
        void SetGamesStoreState(string stateId);
        void GetDockedGameShortcuts();
        void OpenAddFriendsWindow();
        void OpenUrlInDefaultBrowser(string url);
        void OpenUrlInValnoNo(string url, bool suppressPromotions);
        void SetInternetConnectionTimedout();
        void GetGiveawayInfo(string uid, JSFunctionDescriptor callback);
        void ClaimGiveawayKey(string uid, JSFunctionDescriptor callback);
        /// <summary>
        /// actionData is typed object, so any payload shape passes the signature.
        /// </summary>
        void ExecuteAction(string actionTypeName, object actionData, JSFunctionDescriptor callback = null);
        event EventHandler OnGiveawayAchieved;
    }

    public interface IIxneviaLog
    {
        /// <summary>
        /// There is one method per severity, from verbose up to critical; each takes only the
        /// message and returns nothing.
        /// </summary>
        void verbose(string msg);
        void info(string msg);
        void warning(string msg);
        void error(string msg);
        void critical(string msg);
    }

    public interface IIxneviaMarketplace
    {
        void install();
        void uninstall();
        /// <summary>
        /// widgetState and IsTouchSupported are the only settable properties among these
        /// interfaces.
        /// </summary>
        string widgetState { get; set; }
        bool IsTouchSupported { get; set; }
    }

    public interface IIxneviaMedia
    {
        void takeScreenshot(JSFunctionDescriptor i_Callback = null);
        /// <summary>
        /// Both screenshot calls let the callback be omitted, and getScreenshotUrl also needs a
        /// MemoryScreenshotParams object.
        /// </summary>
        void getScreenshotUrl(MemoryScreenshotParams screenshotParams, JSFunctionDescriptor i_Callback = null);
        void shareImage(object image, string description, JSFunctionDescriptor callback = null);
        event EventHandler onScreenshotTaken;
        IIxneviaAudio audio { get; }
    }

    public interface IIxneviaProfile
    {
        void getCurrentUser(JSFunctionDescriptor callback);
        void openLoginDialog();
        event EventHandler onLoginStateChanged;
    }

    public interface IIxneviaPromotions
    {
        void PromotionReaction(bool reaction);
        void NotifyContentReady();
    }

    /// <summary>
    /// Only the hotkey methods declare a permission; getCurrentIxneviaLanguage is open to every
    /// app.
    /// </summary>
    public interface IIxneviaSettings
    {
        [RequiredPermissions(Permissions.Hotkeys)]
        void getHotKey(string featureId, JSFunctionDescriptor callback);

        [RequiredPermissions(Permissions.Hotkeys)]
        void registerHotKey(string actionId, JSFunctionDescriptor callback);

        void getCurrentIxneviaLanguage(JSFunctionDescriptor callback);
    }

    public interface IIxneviaStreaming
    {
        /// <summary>
        /// stop, changeVolume, setBRBImage and updateStreamingDesktopOptions address a stream by
        /// its int streamId, while the streaming-mode methods take a string windowId instead.
        /// </summary>
        void start(StreamSettings settings, JSFunctionDescriptor callback);
        void stop(int streamId, JSFunctionDescriptor callback = null);
        void changeVolume(int streamId, StreamAudioOptions audioOptions, JSFunctionDescriptor callback);
        void setWatermarkSettings(WatermarkSettings settings, JSFunctionDescriptor callback = null);
        void getWatermarkSettings(JSFunctionDescriptor callback);
        void getWindowStreamingMode(string windowId, JSFunctionDescriptor callback);
        void setWindowStreamingMode(string windowId, eStreamingMode streamingMode, JSFunctionDescriptor callback = null);
        void setBRBImage(int streamId, object image, string backgroundColor, JSFunctionDescriptor callback = null);
        /// <summary>
        /// The cursor choice uses eStreamMouseCursor, declared at the end of this namespace.
        /// </summary>
        void updateStreamingDesktopOptions(int streamId, StreamDesktopCaptureOptions newOptions, eStreamMouseCursor mouseCursorStreamingMethod, JSFunctionDescriptor callback = null);
        void getStreamEncoders(JSFunctionDescriptor callback);
        void getAudioDevices(JSFunctionDescriptor callback);
        event EventHandler onStreamingSourceImageChanged;
        event EventHandler onStopStreaming;
        event EventHandler onStreamingError;
    }

    public interface IIxneviaUtils
    {
        /// <summary>
        /// Each method carries its own permission: two share Clipboard, while getMonitorsList needs
        /// DesktopStreaming and sendKeyStroke needs SendKeys.
        /// </summary>
        [RequiredPermissions(Permissions.Clipboard)]
        void placeOnClipboard(string data);

        [RequiredPermissions(Permissions.Clipboard)]
        void getFromClipboard(JSFunctionDescriptor callback);

        [RequiredPermissions(Permissions.DesktopStreaming)]
        void getMonitorsList(JSFunctionDescriptor callback);

        [RequiredPermissions(Permissions.SendKeys)]
        void sendKeyStroke(string keyString);
    }

    public interface IIxneviaWindows
    {
        /// <summary>
        /// Apart from getCurrentWindow and obtainDeclaredWindow, which report through their
        /// callback, each call names its target window by a string id. The three drag calls take no
        /// callback at all.
        /// </summary>
        void getCurrentWindow(JSFunctionDescriptor callback);
        void obtainDeclaredWindow(string windowName, JSFunctionDescriptor callback);
        void dragMove(string windowId);
        void dragResize(string windowId, eWindowDragEdge edge);
        void endDrag(string windowId);
        void changeSize(string windowId, int width, int height, JSFunctionDescriptor callback = null);
        void changePosition(string windowId, int left, int top, JSFunctionDescriptor callback = null);
        void close(string windowId, JSFunctionDescriptor callback = null);
        void minimize(string windowId, JSFunctionDescriptor callback = null);
        void maximize(string windowId, JSFunctionDescriptor callback = null);
        void restore(string windowId, JSFunctionDescriptor callback = null);
        void getWindowState(string i_WindowId, JSFunctionDescriptor i_Callback = null);
        event EventHandler onMainWindowRestored;
        event EventHandler onStateChanged;
    }

    public interface UsingEvents
    {
        /// <summary>
        /// This is a single registration point: the listener is passed as a JSFunctionDescriptor,
        /// and no matching remove method is declared.
        /// </summary>
        void addListener(JSFunctionDescriptor callback);
    }

    /// <summary>
    /// The attribute supplies "StreamMouseCursor" as the outward name, without the e prefix.
    /// </summary>
    [InjectedName("StreamMouseCursor")]
    public enum eStreamMouseCursor
    {
        /// <summary>
        /// The values are explicit; both is 0 and is therefore the default of an unset
        /// eStreamMouseCursor.
        /// </summary>
        both = 0,
        gameOnly = 1,
        desktopOnly = 2,
    }
}
