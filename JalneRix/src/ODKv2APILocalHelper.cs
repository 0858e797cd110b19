/*
 * Keeps a named-pipe connection from this browser-facing helper to the dock process and routes
 * JavaScript callbacks back to the page. A call made while not connected goes through
 * CheckConnectionState, which queues it and starts a 500 ms timer; each tick either launches the
 * dock process or starts a DockStoreApiClient and moves to Connecting. Only a k_StoreConnected
 * message from the server completes the handshake: the state becomes Connected, queued calls run,
 * then DockApi.Initialize is called. The connection state, client, callback table and call queue
 * are static, so every instance shares them, and the timer object doubles as the lock for
 * connection steps. On error or disconnect, each pending JS callback gets one error result and is
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using System.Windows;
using Newtonsoft.Json.Linq;
using Ixnevia.Cef;
using IxneVia.BL.Communication;
using IxneVia.BL.Interfaces.Service;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.CommonUtils.Logging;
using JalneRix;
using ODKv2API;

namespace JalneRix
{
    abstract class ODKv2APILocalHelper : ODKv2APIHelper<WindowStore>
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Maps ids handed out by AddCallback to JS callbacks; guarded by s_CallbackLockObject.
        /// Entries leave when a one-shot callback fires or when HandleDisconnection flushes them
        /// all.
        /// </summary>
        private static Dictionary<long, JSFunctionDescriptor> s_Callbacks = new Dictionary<long, JSFunctionDescriptor>();
        private static object s_CallbackLockObject = new object();

        internal static DockStoreApiClient s_DockStoreApiClient;
        internal static IDockStoreAPI s_DockApi;
        public IDockStoreAPI DockApi { get { return s_DockApi; } }

        /// <summary>
        /// 15 seconds; CheckConnectionState gives up once the state has stayed Connecting this
        /// long.
        /// </summary>
        private const int k_MaxConnectingStatePeriodMS = 15 * 1000;

        // this is a long because we want it to be 64bits so we won't have to lock it before accessing...
        private static long s_lastCallbackID;

        /// <summary>
        /// Created by the first instance's constructor and shared by all later ones; it is also the
        /// lock object for connect, complete and server-message handling.
        /// </summary>
        private static System.Timers.Timer s_ConnectionTimer;

        public delegate void Action<T1, T2, T3, T4, T5>(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5);

        public enum eConnectionState { Disconnected, Connecting, Connected };
        private static eConnectionState s_ConnectionState = eConnectionState.Disconnected;

        /// <summary>
        /// Milliseconds from Environment.TickCount; the int subtraction in CheckConnectionState
        /// still yields elapsed time across a wrap.
        /// </summary>
        private static int s_LastStateChangeTimestamp = Environment.TickCount;

        /// <summary>
        /// Set by the first welcome message on a connection so later copies are ignored;
        /// HandleDisconnection clears it unless the store is closing.
        /// </summary>
        private static bool s_GotInitialDockMessage = false;

        protected ODKv2APILocalHelper(IBrowserView i_BrowserView)
            : base(i_BrowserView, "JalneRix")
        {
            // make sure connection timer is only created once
            if (s_ConnectionTimer == null)
            {
                // The Elapsed handler is bound to the instance that created the timer, so every
                // tick, and the StoreAPI passed to the pipe client, use that first instance.
                s_ConnectionTimer = new System.Timers.Timer() { Interval = 500 };
                s_ConnectionTimer.Elapsed += s_ConnectionTimer_Tick;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread; once connected the timer
        /// stops itself, otherwise each tick retries.
        /// </summary>
        private void s_ConnectionTimer_Tick(object sender, EventArgs e)
        {
            // use the timer as a lock between different threads calling into the helper
            lock (s_ConnectionTimer)
            {
                if (ConnectionState == eConnectionState.Connected)
                {
                    s_ConnectionTimer.Stop();
                    return;
                }

                ConnectToDock();
            }
        }

        private void ConnectToDock()
        {
            try
            {
                // use the timer as a lock between different threads calling into the helper
                lock (s_ConnectionTimer)
                {
                    // When the dock is not running it is launched and this tick ends with the
                    // timer still enabled, so the next tick 500 ms later checks again.
                    if (!EnsureDockProcessIsUp())
                    {
                        s_Logger.LogInfo("Dock process is not up. Launching it and trying again...");

                        return;
                    }

                    // Stopped before the client starts so further ticks cannot create more clients
                    // while the handshake is pending.
                    s_ConnectionTimer.Stop();

                    // make sure connection is established only once.
                    if (s_DockStoreApiClient != null)
                    {
                        s_DockStoreApiClient.Stop();
                        s_DockStoreApiClient = null;
                    }

                    s_DockStoreApiClient = new DockStoreApiClient(this as StoreAPI);
                    s_DockApi = s_DockStoreApiClient.DockAPI;
                    s_DockStoreApiClient.Disconnected += PipesConnectionOnDisconnected;
                    s_DockStoreApiClient.Error += PipesConnectionOnError;
                    s_DockStoreApiClient.ServerMessage += PipeConnectionOnServerMessage;

                    s_DockStoreApiClient.Start();

                    // Only Connecting here; Connected waits for the welcome message handled in
                    // PipeConnectionOnServerMessage.
                    ConnectionState = eConnectionState.Connecting;
                    InvokeEvent("onDockConnectionStateChanged", new { data = "Connecting" }, "");
                }
            }
            catch (Exception e)
            {
                s_Logger.LogError("Error while attempting pipes connection to dock - " + e);
                // Restarting the timer makes the next tick retry the whole connection.
                s_ConnectionTimer.Start();
            }
        }

        private static bool EnsureDockProcessIsUp()
        {
            // Any process with this name counts as a running dock.
            Process[] instances = Process.GetProcessesByName("Ixnevia");

            if (instances.Length == 0)
            {
                // A failed launch sets Disconnected and shows the launch error; either way false
                // is returned so ConnectToDock waits for a later tick.
                bool dockLaunched = App.LaunchIxneviaDock(false);

                if (!dockLaunched)
                {
                    ConnectionState = ODKv2APILocalHelper.eConnectionState.Disconnected;
                    ((App)System.Windows.Application.Current).StoreWindow.BrowserView.StoreAPI.ShowErrorMessage("__MSG_DockLaunchError__", "Retry");
                }

                return false;
            }

            return true;
        }

        private void CompleteConnectionToDock()
        {
            try
            {
                // use the timer as a lock between different threads calling into the helper
                lock (s_ConnectionTimer)
                {
                    s_Logger.LogInfo("connection to dock established ({0}).", GetType().Name);
                    ConnectionState = eConnectionState.Connected;
                    InvokeEvent("onDockConnectionStateChanged", new { data = "Connected" }, "");

                    // Queued calls run before DockApi.Initialize, and while the timer lock is
                    // held.
                    InvokeWaitingDockMethods();

                    DockApi.Initialize();
                }
            }
            catch (Exception e)
            {
                s_Logger.LogError("Error while completing connection to dock - " + e);
            }
        }

        private static void InvokeWaitingDockMethods()
        {
            MethodCallDescriptor[] methods;
            // The queue is copied and cleared under its lock and the calls run outside it; one
            // failing call is logged and does not stop the rest.
            lock (s_WaitingMethods)
            {
                methods = s_WaitingMethods.ToArray();
                s_WaitingMethods.Clear();
            }

            s_Logger.LogInfo("invoking {0} waiting methods", methods.Length);

            foreach (MethodCallDescriptor method in methods)
            {
                try
                {
                    s_Logger.LogInfo("Invoking: " + method.Delegate.Method.Name);
                    method.Invoke();
                }
                catch (Exception e)
                {
                    s_Logger.LogError(string.Format("Error while invoke waiting method {0}. error: {1}", method.Delegate.Method.Name, e));
                }
            }
        }

        private void PipesConnectionOnError(Exception i_Exception)
        {
            // While the store is closing the error is not logged, but cleanup still runs.
            if (!WindowStore.IsStoreClosing)
            {
                s_Logger.LogCritical("Error in connection to dock.");
            }
            HandleDisconnection();
        }

        private void PipesConnectionOnDisconnected(NamedPipeConnection i_Connection)
        {
            if (!WindowStore.IsStoreClosing)
            {
                s_Logger.LogError("Disconnected from dock.");
            }
            else
            {
                s_Logger.LogInfo("Disconnected from dock.");
            }

            HandleDisconnection();
        }

        /// <summary>
        /// The client is stopped but kept; ConnectToDock stops and replaces it later. The timer is
        /// not restarted here, so reconnecting begins at the next CheckConnectionState call, which
        /// sees Disconnected.
        /// </summary>
        private void HandleDisconnection()
        {
            if (s_DockStoreApiClient != null)
            {
                s_DockStoreApiClient.Stop();
            }

            ConnectionState = eConnectionState.Disconnected;

            // When closing, only the state changes; the welcome flag and pending callbacks are
            // left as they are.
            if (WindowStore.IsStoreClosing)
            {
                return;
            }

            s_GotInitialDockMessage = false;

            InvokeEvent("onDockConnectionStateChanged", new { data = "Disconnected"}, "");

            JSFunctionDescriptor[] callbacks;
            lock (s_CallbackLockObject)
            {
                // Callbacks are copied and cleared under the lock and then invoked outside it, so
                // each one receives exactly one error.
                callbacks = new JSFunctionDescriptor[s_Callbacks.Count];
                s_Callbacks.Values.CopyTo(callbacks, 0);
                s_Callbacks.Clear();
            }

            //call all callbacks with an error, to cleanup on js side
            foreach (JSFunctionDescriptor callback in callbacks)
            {
                callback.Invoke(new { status = "error", error = "no connection to Talnelia." });
            }
        }

        private void PipeConnectionOnServerMessage(NamedPipeConnection i_Connection, object i_Message)
        {
            // use the timer as a lock between different threads calling into the helper
            lock (s_ConnectionTimer)
            {
                if (i_Message is string)
                {
                    // Any other message, or any non-string, is ignored here.
                    if ((i_Message as string) == Consts.k_StoreConnected)
                    {
                        if (!s_GotInitialDockMessage)
                        {
                            s_Logger.LogInfo("Received welcome message from dock.");
                            s_GotInitialDockMessage = true;
                            CompleteConnectionToDock();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The setter only acts on a real change, so setting Connecting again keeps the old
        /// timestamp and the 15 s limit counts from the first entry into Connecting.
        /// </summary>
        public static eConnectionState ConnectionState
        {
            get { return s_ConnectionState; }
            private set
            {
                if (s_ConnectionState != value)
                {
                    s_Logger.LogInfo("Connection state changed {0} ===> {1}", s_ConnectionState, value);
                    s_ConnectionState = value;
                    s_LastStateChangeTimestamp = Environment.TickCount;
                }
            }
        }

        public static int LastStateChangeTimestamp { get { return s_LastStateChangeTimestamp; } }

        protected bool CheckConnectionState(System.Action method)
        {
            return CheckConnectionState(method, null);
        }

        protected bool CheckConnectionState(System.Action<JSFunctionDescriptor> method, JSFunctionDescriptor callback)
        {
            // The callback is passed twice: once as the descriptor slot and once as the queued
            // method's only argument.
            return CheckConnectionState(method, callback, callback);
        }

        protected bool CheckConnectionState(System.Action<string, JSFunctionDescriptor> method, string str, JSFunctionDescriptor callback)
        {
            // Queued arguments are str then callback, matching the delegate's parameter order.
            return CheckConnectionState(method, callback, str, callback);
        }

        protected bool CheckConnectionState(System.Action<bool> method, bool param)
        {
            return CheckConnectionState(method, null, param);
        }

        /// <summary>
        /// Returns true only when connected, meaning the caller may proceed now. Otherwise the call
        /// is queued for later, except on timeout: Connecting entered at tick 1000 and checked at
        /// 17000 gives 16000 &gt;= 15000, so the state becomes Disconnected, the error is shown,
        /// and false is returned without queuing or starting the timer.
        /// </summary>
        protected bool CheckConnectionState(Delegate method, JSFunctionDescriptor callback, params object[] parameters)
        {
            s_Logger.LogVerbose("CheckConnectionState - current connection state: {0}", ConnectionState);
            if (ConnectionState != eConnectionState.Connected)
            {
                if (ConnectionState == eConnectionState.Connecting && (Environment.TickCount - LastStateChangeTimestamp) >= k_MaxConnectingStatePeriodMS)
                {
                    // if state hasn't changed for a long time during connecting,
                    // perhaps we don't have a working dock. Disconnect and show error message:
                    ConnectionState = ODKv2APILocalHelper.eConnectionState.Disconnected;
               
                    ((App)System.Windows.Application.Current).StoreWindow.BrowserView.StoreAPI.ShowErrorMessage("__MSG_DockLaunchError__", "Retry");

                    return false;
                }
                
                s_Logger.LogInfo("CheckConnectionState - not connected to dock. queuing method {0} for later invocation.", method.Method.Name);

                // Queued calls keep their argument array and run once CompleteConnectionToDock
                // calls InvokeWaitingDockMethods; the list is locked while adding and draining.
                lock (s_WaitingMethods)
                {
                    s_WaitingMethods.Add(new MethodCallDescriptor()
                    {
                        Delegate = method,
                        Params = parameters
                    });
                }
            }

            // Reached after queuing too; while Connecting the timer is left alone, since
            // ConnectToDock stopped it deliberately.
            if (ConnectionState == eConnectionState.Disconnected)
            {
                // start connection timer (if its not already started)
                if (!s_ConnectionTimer.Enabled)
                {
                    s_ConnectionTimer.Start();
                }
            }

            return ConnectionState == eConnectionState.Connected;
        }

        /// <summary>
        /// Returns true when already on the WPF thread, so the caller continues inline. Otherwise
        /// Dispatcher.Invoke runs the method on that thread and waits for it, and false tells the
        /// caller the work is already done.
        /// </summary>
        protected bool RunOnGUI(System.Action method)
        {
            // we need to run on the main WPF thread, because CEFBrowser does not allow other threads to call it
            if (!ParentWindow.Dispatcher.CheckAccess())
            {
                // schedule a call to the method on the WPF thread
                ParentWindow.Dispatcher.Invoke(method);

                // the call to the method can only be performed on the wpf thread, so there is a use only in code that runs on wpf thread
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same as the overload above, passing one argument through to the method.
        /// </summary>
        protected bool RunOnGUI<T>(System.Action<T> method, T i_Arg1)
        {
            // we need to run on the main WPF thread, because CEFBrowser does not allow other threads to call it
            if (!ParentWindow.Dispatcher.CheckAccess())
            {
                // schedule a call to the method on the WPF thread
                ParentWindow.Dispatcher.Invoke(method, i_Arg1);

                // the call to the method can only be performed on the wpf thread, so there is a use only in code that runs on wpf thread
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null callback gets id 0. Ids come from Interlocked.Increment and start at 1, so 0
        /// never names an entry: the first registration returns 1, and invoking 0 only logs "not
        /// found".
        /// </summary>
        protected long AddCallback(JSFunctionDescriptor i_Callback)
        {
            if (i_Callback == null)
            {
                return 0;
            }

            long id = Interlocked.Increment(ref s_lastCallbackID);

            lock (s_CallbackLockObject)
            {
                s_Callbacks[id] = i_Callback;
            }

            s_Logger.LogVerbose("registered callback id: " + id);
            return id;
        }

        public void InvokeCallback(long callbackId, params object[] args)
        {
            doInvokeCallback(callbackId, true, args);
        }

        public void InvokeRecurringCallback(long callbackId, params object[] args)
        {
            doInvokeCallback(callbackId, false, args);
        }

        /// <summary>
        /// One-shot callbacks are removed before they run; recurring ones stay until a disconnect
        /// flushes them. The callback runs while the lock is held, and an unknown id is only
        /// logged.
        /// </summary>
        private void doInvokeCallback(long callbackId, bool removeAfterInvoking, params object[] args)
        {
            JSFunctionDescriptor callback;

            lock (s_CallbackLockObject)
            {
                if (s_Callbacks.TryGetValue(callbackId, out callback))
                {
                    if (removeAfterInvoking)
                    {
                        s_Callbacks.Remove(callbackId);
                    }

                    callback.Invoke(args);
                    s_Logger.LogVerbose("invoked {0}callback id: {1}", removeAfterInvoking ? "and removed " : string.Empty, callbackId);
                }
                else
                {
                    s_Logger.LogVerbose("callback id not found: " + callbackId);
                }
            }
        }

        /// <summary>
        /// Calls waiting for a connection; the list is also its own lock object.
        /// </summary>
        private static List<MethodCallDescriptor> s_WaitingMethods = new List<MethodCallDescriptor>();

        /// <summary>
        /// Pairs a delegate with its arguments; DynamicInvoke matches Params to the delegate's
        /// parameters by position, and any exception it raises is caught in
        /// InvokeWaitingDockMethods.
        /// </summary>
        private class MethodCallDescriptor
        {
            public Delegate Delegate { get; set; }
            public Object[] Params { get; set; }

            internal void Invoke()
            {
                Delegate.DynamicInvoke(Params);
            }
        }
    }
}
