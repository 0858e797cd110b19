/*
 * Connects the .NET events of _ITSWapperEvents_Event to the COM object's event source. Each
 * explicit event forwards its add and remove to the add_ and remove_ methods named for that event.
 * The finalizer undoes the connection: it unadvises every sink helper by its cookie, empties the
 * helper list and releases the connection point.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace LorriFen
{
    internal sealed partial class _ITSWapperEvents_EventProvider
    {
        /// <summary>
        /// Because these events are declared explicitly, they can be reached only through an
        /// _ITSWapperEvents_Event reference.
        /// </summary>
        event _ITSWapperEvents_OnConnectedToClientEventHandler _ITSWapperEvents_Event.OnConnectedToClient
        {
            add { add_OnConnectedToClient(value); }
            remove { remove_OnConnectedToClient(value); }
        }

        event _ITSWapperEvents_OnServerDisconnectedEventHandler _ITSWapperEvents_Event.OnServerDisconnected
        {
            add { add_OnServerDisconnected(value); }
            remove { remove_OnServerDisconnected(value); }
        }

        event _ITSWapperEvents_OnServerConnectedEventHandler _ITSWapperEvents_Event.OnServerConnected
        {
            add { add_OnServerConnected(value); }
            remove { remove_OnServerConnected(value); }
        }

        event _ITSWapperEvents_OnClientMoveEventEventHandler _ITSWapperEvents_Event.OnClientMoveEvent
        {
            add { add_OnClientMoveEvent(value); }
            remove { remove_OnClientMoveEvent(value); }
        }

        event _ITSWapperEvents_OnTalkStatusChangeEventEventHandler _ITSWapperEvents_Event.OnTalkStatusChangeEvent
        {
            add { add_OnTalkStatusChangeEvent(value); }
            remove { remove_OnTalkStatusChangeEvent(value); }
        }

        event _ITSWapperEvents_OnClientUpdatedEventHandler _ITSWapperEvents_Event.OnClientUpdated
        {
            add { add_OnClientUpdated(value); }
            remove { remove_OnClientUpdated(value); }
        }

        event _ITSWapperEvents_OnChannelClientListEventHandler _ITSWapperEvents_Event.OnChannelClientList
        {
            add { add_OnChannelClientList(value); }
            remove { remove_OnChannelClientList(value); }
        }

        event _ITSWapperEvents_OnRequestServerInfoEventHandler _ITSWapperEvents_Event.OnRequestServerInfo
        {
            add { add_OnRequestServerInfo(value); }
            remove { remove_OnRequestServerInfo(value); }
        }

        event _ITSWapperEvents_OnTextMessageEventEventHandler _ITSWapperEvents_Event.OnTextMessageEvent
        {
            add { add_OnTextMessageEvent(value); }
            remove { remove_OnTextMessageEvent(value); }
        }

        event _ITSWapperEvents_OnTSConnectionLostEventHandler _ITSWapperEvents_Event.OnTSConnectionLost
        {
            add { add_OnTSConnectionLost(value); }
            remove { remove_OnTSConnectionLost(value); }
        }

        event _ITSWapperEvents_OnClientPokeEventEventHandler _ITSWapperEvents_Event.OnClientPokeEvent
        {
            add { add_OnClientPokeEvent(value); }
            remove { remove_OnClientPokeEvent(value); }
        }

        ~_ITSWapperEvents_EventProvider()
        {
            // The finalizer locks the provider itself, so the teardown cannot interleave with
            // other code that holds the same monitor.
            Monitor.Enter(this);
            // An exception that leaves a finalizer ends the process, so any failure below is
            // swallowed. If one Unadvise throws, the remaining sinks stay advised and neither
            // Clear nor the release runs.
            try
            {
                if (m_ConnectionPoint != null)
                {
                    // Each sink helper keeps the cookie that Advise handed out for it, and
                    // Unadvise needs that cookie to drop the sink.
                    foreach (_ITSWapperEvents_SinkHelper sink in m_aEventSinkHelpers)
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                    m_aEventSinkHelpers.Clear();
                    // Releases this runtime callable wrapper's hold on the connection point once
                    // every sink has been unadvised.
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // This runs after the catch as well, so the monitor is never left held.
                Monitor.Exit(this);
            }
        }
    }
}
