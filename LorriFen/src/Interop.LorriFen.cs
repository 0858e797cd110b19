/*
 * Bridges the COM connection-point events of an ITSWapper object into .NET delegates, and declares
 * the ITSWapper COM interface that the rest of the program calls. The event provider wraps an
 * object that must implement IConnectionPointContainer. The first handler added for any event
 * looks up the connection point and creates the shared sink list. Each add then creates a new sink
 * helper, advises it with the connection point and records its cookie. The COM source calls every
 * advised sink, and each sink forwards only to the one delegate the provider set on it. Removing
 * the last sink releases the connection point so the next add starts over, and all add and remove
 * calls lock on the provider instance.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace LorriFen
{
    /// <summary>
    /// COM-callable sink that the connection point calls back. With no class interface generated,
    /// COM reaches it only through _ITSWapperEvents, and the hidden flag keeps it out of
    /// type-library browsers. Each instance is created by one add_ call of the provider and serves
    /// that one subscription.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _ITSWapperEvents_SinkHelper : _ITSWapperEvents
    {
        /// <summary>
        /// Public so the provider can set them directly. The constructor nulls them all and each
        /// add_ sets exactly one, so at most one delegate per sink is non-null.
        /// </summary>
        public _ITSWapperEvents_OnConnectedToClientEventHandler m_OnConnectedToClientDelegate;
        public _ITSWapperEvents_OnServerDisconnectedEventHandler m_OnServerDisconnectedDelegate;
        public _ITSWapperEvents_OnServerConnectedEventHandler m_OnServerConnectedDelegate;
        public _ITSWapperEvents_OnClientMoveEventEventHandler m_OnClientMoveEventDelegate;
        public _ITSWapperEvents_OnTalkStatusChangeEventEventHandler m_OnTalkStatusChangeEventDelegate;
        public _ITSWapperEvents_OnClientUpdatedEventHandler m_OnClientUpdatedDelegate;
        public _ITSWapperEvents_OnChannelClientListEventHandler m_OnChannelClientListDelegate;
        public _ITSWapperEvents_OnRequestServerInfoEventHandler m_OnRequestServerInfoDelegate;
        public _ITSWapperEvents_OnTextMessageEventEventHandler m_OnTextMessageEventDelegate;
        public _ITSWapperEvents_OnTSConnectionLostEventHandler m_OnTSConnectionLostDelegate;
        public _ITSWapperEvents_OnClientPokeEventEventHandler m_OnClientPokeEventDelegate;
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise for this sink. remove_ methods pass it back
        /// to Unadvise, so it must not change while the sink sits in the provider's list; it is 0
        /// until Advise completes.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Every advised sink receives every event, so sinks created for another event hold a null
        /// delegate here and the null check turns the call into a no-op.
        /// </summary>
        public void OnConnectedToClient(bool connected, ulong currentServerId, string nickname)
        {
            if (m_OnConnectedToClientDelegate != null)
                m_OnConnectedToClientDelegate(connected, currentServerId, nickname);
        }

        public void OnServerDisconnected(ulong serverId)
        {
            if (m_OnServerDisconnectedDelegate != null)
                m_OnServerDisconnectedDelegate(serverId);
        }

        /// <summary>
        /// The TSServerInfo object arrives from the COM side and is handed to the delegate as
        /// received.
        /// </summary>
        public void OnServerConnected(TSServerInfo server)
        {
            if (m_OnServerConnectedDelegate != null)
                m_OnServerConnectedDelegate(server);
        }

        /// <summary>
        /// All six arguments pass through in the same order as the delegate signature; nothing here
        /// compares the old and new channel ids.
        /// </summary>
        public void OnClientMoveEvent(ulong serverId, ulong clientId, ulong oldChannelId, ulong newChannelId, string nickname, string moveMessage)
        {
            if (m_OnClientMoveEventDelegate != null)
                m_OnClientMoveEventDelegate(serverId, clientId, oldChannelId, newChannelId, nickname, moveMessage);
        }

        /// <summary>
        /// Both flags are forwarded as separate booleans, so a handler sees whisper state together
        /// with the talking change.
        /// </summary>
        public void OnTalkStatusChangeEvent(ulong serverId, ulong clientId, bool talking, bool whisper)
        {
            if (m_OnTalkStatusChangeEventDelegate != null)
                m_OnTalkStatusChangeEventDelegate(serverId, clientId, talking, whisper);
        }

        public void OnClientUpdated(TSClientInfo client)
        {
            if (m_OnClientUpdatedDelegate != null)
                m_OnClientUpdatedDelegate(client);
        }

        public void OnChannelClientList(ClientListResult list)
        {
            if (m_OnChannelClientListDelegate != null)
                m_OnChannelClientListDelegate(list);
        }

        public void OnRequestServerInfo(TSServerInfo server)
        {
            if (m_OnRequestServerInfoDelegate != null)
                m_OnRequestServerInfoDelegate(server);
        }

        /// <summary>
        /// targetMode is forwarded as the raw short the COM side sent; only the handler interprets
        /// its values.
        /// </summary>
        public void OnTextMessageEvent(ulong serverId, short targetMode, ulong toId, ulong fromId, string fromName, string message)
        {
            if (m_OnTextMessageEventDelegate != null)
                m_OnTextMessageEventDelegate(serverId, targetMode, toId, fromId, fromName, message);
        }

        /// <summary>
        /// Carries no arguments, so the handler receives no server id or other identifying data
        /// with this event.
        /// </summary>
        public void OnTSConnectionLost()
        {
            if (m_OnTSConnectionLostDelegate != null)
                m_OnTSConnectionLostDelegate();
        }

        public void OnClientPokeEvent(ulong serverId, ulong fromClientId, string fromName, string message)
        {
            if (m_OnClientPokeEventDelegate != null)
                m_OnClientPokeEventDelegate(serverId, fromClientId, fromName, message);
        }

        /// <summary>
        /// Internal, so only code in this assembly creates sinks; each starts with cookie 0 and no
        /// delegate until the provider advises it and sets one field.
        /// </summary>
        internal _ITSWapperEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnConnectedToClientDelegate = null;
            m_OnServerDisconnectedDelegate = null;
            m_OnServerConnectedDelegate = null;
            m_OnClientMoveEventDelegate = null;
            m_OnTalkStatusChangeEventDelegate = null;
            m_OnClientUpdatedDelegate = null;
            m_OnChannelClientListDelegate = null;
            m_OnRequestServerInfoDelegate = null;
            m_OnTextMessageEventDelegate = null;
            m_OnTSConnectionLostDelegate = null;
            m_OnClientPokeEventDelegate = null;
        }
    }
    internal sealed partial class _ITSWapperEvents_EventProvider : _ITSWapperEvents_Event, IDisposable
    {
        /// <summary>
        /// Source object given to the constructor; read only by Init to find the event connection
        /// point.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Sinks currently advised, in add order. Null before the first add and again after the
        /// last remove, which is what remove_ methods test to return early.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Connection point for the event interface. Null doubles as the "not initialized" flag
        /// that makes add_ methods call Init.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// The cast throws InvalidCastException at once if container is not a connection-point
        /// container, so a wrong object fails here rather than on the first subscription; no lookup
        /// happens yet.
        /// </summary>
        public _ITSWapperEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer)container;
        }

        /// <summary>
        /// Looks up the connection point for the event interface identified by the GUID built from
        /// the byte array, then starts an empty sink list. Called only from add_ methods under the
        /// lock while m_ConnectionPoint is null.
        /// </summary>
        void Init()
        {
            IConnectionPoint cp = null;
            Guid g = new Guid(new byte[] { 0x73, 0xC5, 0xDB, 0xEB, 0xB2, 0xE9, 0xEC, 0x41, 0x86, 0x7D, 0x17, 0x2A, 0xDE, 0xBC, 0x95, 0x54 });
            // The ComTypes declaration has no PreserveSig, so a failing HRESULT is thrown; both
            // fields are assigned only afterwards and so stay unchanged on failure.
            m_ConnectionPointContainer.FindConnectionPoint(ref g, out cp);
            m_ConnectionPoint = cp;
            m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// Every call, even with a handler already added, creates and advises a separate sink, so
        /// adding the same handler twice makes it run twice per event and needs two removes.
        /// </summary>
        public void add_OnConnectedToClient(_ITSWapperEvents_OnConnectedToClientEventHandler handler)
        {
            // Locking this instance serializes all add_ and remove_ methods, which read and
            // replace the same list and connection point; the finally block releases the lock even
            // when Init or Advise throws.
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null) Init();
                _ITSWapperEvents_SinkHelper sink = new _ITSWapperEvents_SinkHelper();
                int cookie = 0;
                // Advise runs before the sink is stored: if it throws, the sink never enters the
                // list and no cookie is kept, so only a completed Init remains as a side effect.
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;

                // The delegate is set after Advise returns; an event delivered in that gap would
                // find it null and be dropped.
                sink.m_OnConnectedToClientDelegate = handler;
                m_aEventSinkHelpers.Add(sink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Unsubscribes the first sink whose delegate equals handler. A handler that was never
        /// added, or null, matches nothing and leaves every field unchanged.
        /// </summary>
        public void remove_OnConnectedToClient(_ITSWapperEvents_OnConnectedToClientEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                // A null list means no sink is advised, either never added or all removed, so
                // there is nothing to unadvise.
                if (m_aEventSinkHelpers == null)
                    return;


                // count is read once; RemoveAt shifts later entries, but the loop breaks right
                // after the single removal, so the stale bound never meets a shifted list.
                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; ++i)
                {
                    _ITSWapperEvents_SinkHelper sink = (_ITSWapperEvents_SinkHelper)m_aEventSinkHelpers[i];
                    // Delegate.Equals compares target and method, so a delegate built again from
                    // the same instance method matches the one stored by add_.
                    if ((sink.m_OnConnectedToClientDelegate != null) && (sink.m_OnConnectedToClientDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        // The cookie recorded at add time tells the connection point which advise
                        // to cancel. The sink has already left the list, so if Unadvise throws the
                        // list no longer holds it.
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);

                        // count is the size before removal, so 1 means the list is now empty.
                        // Example: add A, add B, remove A (count 2) leaves one sink; remove B then
                        // sees count 1, releases the connection point and resets both fields so
                        // the next add_ runs Init again.
                        if (count == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }

                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same subscribe steps as add_OnConnectedToClient, storing the handler in the disconnect
        /// field of a new sink.
        /// </summary>
        public void add_OnServerDisconnected(_ITSWapperEvents_OnServerDisconnectedEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null) Init();
                _ITSWapperEvents_SinkHelper sink = new _ITSWapperEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;

                sink.m_OnServerDisconnectedDelegate = handler;
                m_aEventSinkHelpers.Add(sink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Matches only sinks whose disconnect delegate is set, so a sink advised for another event
        /// is never removed here even if it holds an equal delegate.
        /// </summary>
        public void remove_OnServerDisconnected(_ITSWapperEvents_OnServerDisconnectedEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers == null)
                    return;


                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; ++i)
                {
                    _ITSWapperEvents_SinkHelper sink = (_ITSWapperEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if ((sink.m_OnServerDisconnectedDelegate != null) && (sink.m_OnServerDisconnectedDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);

                        if (count == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }

                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// New sink per call, advised before its server-connected delegate is set; a repeated
        /// handler gets a second sink.
        /// </summary>
        public void add_OnServerConnected(_ITSWapperEvents_OnServerConnectedEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null) Init();
                _ITSWapperEvents_SinkHelper sink = new _ITSWapperEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;

                sink.m_OnServerConnectedDelegate = handler;
                m_aEventSinkHelpers.Add(sink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Teardown rule is shared with every remove_: removing the only remaining sink, whatever
        /// its event, releases the connection point.
        /// </summary>
        public void remove_OnServerConnected(_ITSWapperEvents_OnServerConnectedEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers == null)
                    return;


                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; ++i)
                {
                    _ITSWapperEvents_SinkHelper sink = (_ITSWapperEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if ((sink.m_OnServerConnectedDelegate != null) && (sink.m_OnServerConnectedDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);

                        if (count == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }

                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes a client-move handler through its own advised sink; Init runs first if no
        /// connection point is held.
        /// </summary>
        public void add_OnClientMoveEvent(_ITSWapperEvents_OnClientMoveEventEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null) Init();
                _ITSWapperEvents_SinkHelper sink = new _ITSWapperEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;

                sink.m_OnClientMoveEventDelegate = handler;
                m_aEventSinkHelpers.Add(sink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Searches in add order, so with a handler added twice the earlier sink is unadvised first
        /// and the later one keeps firing.
        /// </summary>
        public void remove_OnClientMoveEvent(_ITSWapperEvents_OnClientMoveEventEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers == null)
                    return;


                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; ++i)
                {
                    _ITSWapperEvents_SinkHelper sink = (_ITSWapperEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if ((sink.m_OnClientMoveEventDelegate != null) && (sink.m_OnClientMoveEventDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);

                        if (count == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }

                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Adds a talk-status handler with its own sink and cookie; the lock keeps the list append
        /// and Advise consistent with concurrent removes.
        /// </summary>
        public void add_OnTalkStatusChangeEvent(_ITSWapperEvents_OnTalkStatusChangeEventEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null) Init();
                _ITSWapperEvents_SinkHelper sink = new _ITSWapperEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;

                sink.m_OnTalkStatusChangeEventDelegate = handler;
                m_aEventSinkHelpers.Add(sink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Unadvises the first sink whose talk-status delegate equals handler; other events' sinks
        /// are skipped by the null test.
        /// </summary>
        public void remove_OnTalkStatusChangeEvent(_ITSWapperEvents_OnTalkStatusChangeEventEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers == null)
                    return;


                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; ++i)
                {
                    _ITSWapperEvents_SinkHelper sink = (_ITSWapperEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if ((sink.m_OnTalkStatusChangeEventDelegate != null) && (sink.m_OnTalkStatusChangeEventDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);

                        if (count == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }

                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Each client-updated subscription costs one Advise on the COM connection point, since
        /// sinks are never shared between handlers.
        /// </summary>
        public void add_OnClientUpdated(_ITSWapperEvents_OnClientUpdatedEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null) Init();
                _ITSWapperEvents_SinkHelper sink = new _ITSWapperEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;

                sink.m_OnClientUpdatedDelegate = handler;
                m_aEventSinkHelpers.Add(sink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Returns without effect when the list is null, so removing after full teardown is
        /// harmless.
        /// </summary>
        public void remove_OnClientUpdated(_ITSWapperEvents_OnClientUpdatedEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers == null)
                    return;


                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; ++i)
                {
                    _ITSWapperEvents_SinkHelper sink = (_ITSWapperEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if ((sink.m_OnClientUpdatedDelegate != null) && (sink.m_OnClientUpdatedDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);

                        if (count == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }

                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Adds a channel-client-list handler; if Advise throws, the lock is still released and the
        /// list is unchanged.
        /// </summary>
        public void add_OnChannelClientList(_ITSWapperEvents_OnChannelClientListEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null) Init();
                _ITSWapperEvents_SinkHelper sink = new _ITSWapperEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;

                sink.m_OnChannelClientListDelegate = handler;
                m_aEventSinkHelpers.Add(sink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// After removal the sink keeps its cookie, but nothing refers to it once it has left the
        /// list.
        /// </summary>
        public void remove_OnChannelClientList(_ITSWapperEvents_OnChannelClientListEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers == null)
                    return;


                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; ++i)
                {
                    _ITSWapperEvents_SinkHelper sink = (_ITSWapperEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if ((sink.m_OnChannelClientListDelegate != null) && (sink.m_OnChannelClientListDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);

                        if (count == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }

                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes a server-info handler with a fresh sink advised on the shared connection
        /// point.
        /// </summary>
        public void add_OnRequestServerInfo(_ITSWapperEvents_OnRequestServerInfoEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null) Init();
                _ITSWapperEvents_SinkHelper sink = new _ITSWapperEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;

                sink.m_OnRequestServerInfoDelegate = handler;
                m_aEventSinkHelpers.Add(sink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Teardown releases the connection point through Marshal.ReleaseComObject, so it is never
        /// used again after being nulled; the next add looks it up anew.
        /// </summary>
        public void remove_OnRequestServerInfo(_ITSWapperEvents_OnRequestServerInfoEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers == null)
                    return;


                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; ++i)
                {
                    _ITSWapperEvents_SinkHelper sink = (_ITSWapperEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if ((sink.m_OnRequestServerInfoDelegate != null) && (sink.m_OnRequestServerInfoDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);

                        if (count == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }

                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Text-message handler gets its own sink; raw arguments reach it unchanged through the
        /// sink's forwarding method.
        /// </summary>
        public void add_OnTextMessageEvent(_ITSWapperEvents_OnTextMessageEventEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null) Init();
                _ITSWapperEvents_SinkHelper sink = new _ITSWapperEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;

                sink.m_OnTextMessageEventDelegate = handler;
                m_aEventSinkHelpers.Add(sink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Equality is checked only against the text-message field of each sink, so equal handlers
        /// added to other events stay subscribed.
        /// </summary>
        public void remove_OnTextMessageEvent(_ITSWapperEvents_OnTextMessageEventEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers == null)
                    return;


                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; ++i)
                {
                    _ITSWapperEvents_SinkHelper sink = (_ITSWapperEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if ((sink.m_OnTextMessageEventDelegate != null) && (sink.m_OnTextMessageEventDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);

                        if (count == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }

                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Subscribes a connection-lost handler; Init creates the list on first use, so the Add
        /// below always has a list to append to.
        /// </summary>
        public void add_OnTSConnectionLost(_ITSWapperEvents_OnTSConnectionLostEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null) Init();
                _ITSWapperEvents_SinkHelper sink = new _ITSWapperEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;

                sink.m_OnTSConnectionLostDelegate = handler;
                m_aEventSinkHelpers.Add(sink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same search, unadvise and last-sink teardown as the other remove_ methods, applied to
        /// the connection-lost field.
        /// </summary>
        public void remove_OnTSConnectionLost(_ITSWapperEvents_OnTSConnectionLostEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers == null)
                    return;


                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; ++i)
                {
                    _ITSWapperEvents_SinkHelper sink = (_ITSWapperEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if ((sink.m_OnTSConnectionLostDelegate != null) && (sink.m_OnTSConnectionLostDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);

                        if (count == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }

                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Poke handler subscription, following the same lock, Init, Advise, then assign order as
        /// every add_.
        /// </summary>
        public void add_OnClientPokeEvent(_ITSWapperEvents_OnClientPokeEventEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null) Init();
                _ITSWapperEvents_SinkHelper sink = new _ITSWapperEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;

                sink.m_OnClientPokeEventDelegate = handler;
                m_aEventSinkHelpers.Add(sink);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removes the first matching poke sink; if none matches, the loop ends and the lock is
        /// released with no change.
        /// </summary>
        public void remove_OnClientPokeEvent(_ITSWapperEvents_OnClientPokeEventEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers == null)
                    return;


                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; ++i)
                {
                    _ITSWapperEvents_SinkHelper sink = (_ITSWapperEvents_SinkHelper)m_aEventSinkHelpers[i];
                    if ((sink.m_OnClientPokeEventDelegate != null) && (sink.m_OnClientPokeEventDelegate.Equals(handler)))
                    {
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);

                        if (count == 1)
                        {
                            Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }

                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Runs the Finalize that reflection resolves for the runtime type, then suppresses
        /// finalization so the runtime does not run it again. The lookup has no DeclaredOnly flag,
        /// so an inherited protected Finalize is found too.
        /// </summary>
        public void Dispose()
        {
            GetType().GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
            GC.SuppressFinalize(this);
        }

    }

    /// <summary>
    /// Managed view of the COM object's dual interface, bound by the GUID. Calls go through the
    /// vtable in declaration order, so member order and DispIds must match the COM definition.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("EBABE429-FE8E-4E35-97CF-9D3ED707696A")]
    public interface ITSWapper
    {
        /// <summary>
        /// Declared without PreserveSig, so a failing HRESULT from the server is thrown as an
        /// exception; the uint result is the server's own value, returned unchanged for the caller
        /// to interpret.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        uint InitializeTSConnection([In] uint processHandle, [In] bool inGame);

        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        uint RequestClientInfo([In] ulong serverId, [In] ulong ClientId);

        /// <summary>
        /// Strings are marshaled as BSTR, the COM string type, for this and the other text-message
        /// methods.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        uint SendServerTextMessage([In] ulong serverId, [In][MarshalAs(UnmanagedType.BStr)] string message);

        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        uint SendChannelTextMessage([In] ulong serverId, [In] ulong ChannelId, [In][MarshalAs(UnmanagedType.BStr)] string message);

        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        uint SendClientTextMessage([In] ulong serverId, [In] ulong ClientId, [In][MarshalAs(UnmanagedType.BStr)] string message);

        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        uint RequestChannelClientList([In] ulong serverId, [In] ulong ChannelId);

        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        uint RequestServerInfo([In] ulong serverId);

        /// <summary>
        /// The returned BSTR is converted to a managed string by the interop marshaler.
        /// </summary>
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetTSBinLocation();

        /// <summary>
        /// Returns nothing, so failure can only show up as an exception from the HRESULT.
        /// </summary>
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void CloseTSConnection();

        /// <summary>
        /// A bool return on a COM interface method is marshaled by default as VARIANT_BOOL.
        /// </summary>
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool IsClientRunning();

        /// <summary>
        /// inGame is passed as in InitializeTSConnection, marshaled by the same default bool rules.
        /// </summary>
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        uint RunClient([In] bool inGame);
    }
}
