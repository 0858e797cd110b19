/*
 * Declares the .NET side of a COM object's events. _ITSWapperEvents is the dispatch interface the
 * object calls back on. Each method has a delegate with the same signature. _ITSWapperEvents_Event
 * turns each method into a .NET event of that delegate type, handled by
 * _ITSWapperEvents_EventProvider. The structs carry the data of some events.
 */
using System;
using System.Runtime.InteropServices;

namespace LorriFen
{
    /// <summary>
    /// The GUID is the interface ID the source object's connection point is found by, so it must
    /// equal the one the object publishes. As a dispatch interface, its methods are called through
    /// IDispatch by the DispId numbers below.
    /// </summary>
    [ComImport]
    [Guid("EBDBC573-E9B2-41EC-867D-172ADEBC9554")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _ITSWapperEvents
    {
        /// <summary>
        /// The DispIds decide which method a call lands on, not the order or the names of the
        /// methods, so renumbering one sends that event to a different method.
        /// </summary>
        [DispId(1)] void OnConnectedToClient(bool connected, ulong currentServerId, string nickname);
        [DispId(2)] void OnServerDisconnected(ulong serverId);
        [DispId(3)] void OnServerConnected(TSServerInfo server);
        [DispId(4)] void OnClientMoveEvent(ulong serverId, ulong clientId, ulong oldChannelId, ulong newChannelId, string nickname, string moveMessage);
        [DispId(5)] void OnTalkStatusChangeEvent(ulong serverId, ulong clientId, bool talking, bool whisper);
        [DispId(6)] void OnClientUpdated(TSClientInfo client);
        [DispId(7)] void OnChannelClientList(ClientListResult list);
        [DispId(8)] void OnRequestServerInfo(TSServerInfo server);
        [DispId(9)] void OnTextMessageEvent(ulong serverId, short targetMode, ulong toId, ulong fromId, string fromName, string message);
        [DispId(10)] void OnTSConnectionLost();
        [DispId(11)] void OnClientPokeEvent(ulong serverId, ulong fromClientId, string fromName, string message);
    }

    /// <summary>
    /// Each delegate copies the parameter list of the interface method of the same name, so a
    /// handler receives exactly the arguments the COM object passes.
    /// </summary>
    public delegate void _ITSWapperEvents_OnConnectedToClientEventHandler(bool connected, ulong currentServerId, string nickname);
    public delegate void _ITSWapperEvents_OnServerDisconnectedEventHandler(ulong serverId);
    public delegate void _ITSWapperEvents_OnServerConnectedEventHandler(TSServerInfo server);
    public delegate void _ITSWapperEvents_OnClientMoveEventEventHandler(ulong serverId, ulong clientId, ulong oldChannelId, ulong newChannelId, string nickname, string moveMessage);
    public delegate void _ITSWapperEvents_OnTalkStatusChangeEventEventHandler(ulong serverId, ulong clientId, bool talking, bool whisper);
    public delegate void _ITSWapperEvents_OnClientUpdatedEventHandler(TSClientInfo client);
    public delegate void _ITSWapperEvents_OnChannelClientListEventHandler(ClientListResult list);
    public delegate void _ITSWapperEvents_OnRequestServerInfoEventHandler(TSServerInfo server);
    public delegate void _ITSWapperEvents_OnTextMessageEventEventHandler(ulong serverId, short targetMode, ulong toId, ulong fromId, string fromName, string message);
    public delegate void _ITSWapperEvents_OnTSConnectionLostEventHandler();
    public delegate void _ITSWapperEvents_OnClientPokeEventEventHandler(ulong serverId, ulong fromClientId, string fromName, string message);

    /// <summary>
    /// The runtime creates the provider named here over the COM object when a handler is added.
    /// </summary>
    [ComEventInterface(typeof(_ITSWapperEvents), typeof(_ITSWapperEvents_EventProvider))]
    [ComVisible(false)]
    public interface _ITSWapperEvents_Event
    {
        /// <summary>
        /// An event here, its delegate and the source method share one name; keep all three in step
        /// when adding or changing an event.
        /// </summary>
        event _ITSWapperEvents_OnConnectedToClientEventHandler OnConnectedToClient;
        event _ITSWapperEvents_OnServerDisconnectedEventHandler OnServerDisconnected;
        event _ITSWapperEvents_OnServerConnectedEventHandler OnServerConnected;
        event _ITSWapperEvents_OnClientMoveEventEventHandler OnClientMoveEvent;
        event _ITSWapperEvents_OnTalkStatusChangeEventEventHandler OnTalkStatusChangeEvent;
        event _ITSWapperEvents_OnClientUpdatedEventHandler OnClientUpdated;
        event _ITSWapperEvents_OnChannelClientListEventHandler OnChannelClientList;
        event _ITSWapperEvents_OnRequestServerInfoEventHandler OnRequestServerInfo;
        event _ITSWapperEvents_OnTextMessageEventEventHandler OnTextMessageEvent;
        event _ITSWapperEvents_OnTSConnectionLostEventHandler OnTSConnectionLost;
        event _ITSWapperEvents_OnClientPokeEventEventHandler OnClientPokeEvent;
    }

    /// <summary>
    /// These are structs, so each handler receives its own copy, and a field changed inside one
    /// handler is not seen by other handlers or by the sender.
    /// </summary>
    public struct TSServerInfo
    {
        public ulong ServerId;
        public string Name;
    }

    public struct TSClientInfo
    {
        public ulong ServerId;
        public ulong ClientId;
        public string Nickname;
    }

    public struct ClientListResult
    {
        public ulong ServerId;
        public ulong ChannelId;
        /// <summary>
        /// The array is a reference, so unlike the other fields its elements are shared by every
        /// copy of the struct.
        /// </summary>
        public TSClientInfo[] Clients;
    }
}
