// Stand-in for the TeamSpeak wrapper COM object (TSWapper, a native plug-in of the TeamSpeak client) that
// LorriFen calls through ITSWapper and that raises _ITSWapperEvents through its connection point.
// It works on an in-memory model of one TeamSpeak client: whether it runs, its servers and their clients.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using LorriFen;

namespace TSWapper
{
    public class TSWapperClass : ITSWapper, IConnectionPointContainer
    {
        public const uint Ok = 0, NotConnected = 1, NotFound = 2;
        public const short TargetClient = 1, TargetChannel = 2, TargetServer = 3;
        internal const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        class Client
        {
            public ulong Id;
            public ulong ChannelId;
            public string Nickname;
        }

        class Server
        {
            public string Name;
            public ulong OwnClientId;
            public Dictionary<ulong, Client> Clients = new Dictionary<ulong, Client>();
        }

        private readonly Dictionary<ulong, Server> m_servers = new Dictionary<ulong, Server>();
        private readonly EventsConnectionPoint m_connectionPoint;
        private readonly string m_binLocation;
        private ulong m_nextServerId = 1, m_nextClientId = 1, m_currentServerId;
        private bool m_running, m_connected;

        public TSWapperClass(string binLocation)
        {
            m_binLocation = binLocation;
            m_connectionPoint = new EventsConnectionPoint();
        }

        // The TeamSpeak client's own doings: it connects to a server, other clients join.
        public ulong ConnectServer(string name, ulong channelId, string nickname)
        {
            ulong id = m_nextServerId++;
            Server server = new Server { Name = name, OwnClientId = m_nextClientId++ };
            server.Clients[server.OwnClientId] = new Client { Id = server.OwnClientId, ChannelId = channelId, Nickname = nickname };
            m_servers[id] = server;
            m_currentServerId = id;
            if (m_connected)
                Raise(s => s.OnServerConnected(ServerInfo(id)));
            return id;
        }

        public ulong AddClient(ulong serverId, ulong channelId, string nickname)
        {
            Client client = new Client { Id = m_nextClientId++, ChannelId = channelId, Nickname = nickname };
            m_servers[serverId].Clients[client.Id] = client;
            if (m_connected)
                Raise(s => s.OnClientMoveEvent(serverId, client.Id, 0, channelId, nickname, ""));
            return client.Id;
        }

        public uint InitializeTSConnection(uint processHandle, bool inGame)
        {
            if (!m_running)
            {
                Raise(s => s.OnConnectedToClient(false, 0, null));
                return NotConnected;
            }
            m_connected = true;
            Server server;
            string nickname = m_servers.TryGetValue(m_currentServerId, out server) ? server.Clients[server.OwnClientId].Nickname : null;
            Raise(s => s.OnConnectedToClient(true, m_currentServerId, nickname));
            return Ok;
        }

        public uint RequestClientInfo(ulong serverId, ulong ClientId)
        {
            Server server;
            uint error = Lookup(serverId, out server);
            if (error == Ok && !server.Clients.ContainsKey(ClientId))
                error = NotFound;
            if (error == Ok)
                Raise(s => s.OnClientUpdated(ClientInfo(serverId, server.Clients[ClientId])));
            return error;
        }

        public uint SendServerTextMessage(ulong serverId, string message)
        {
            return SendText(serverId, TargetServer, 0, message);
        }

        public uint SendChannelTextMessage(ulong serverId, ulong ChannelId, string message)
        {
            return SendText(serverId, TargetChannel, ChannelId, message);
        }

        public uint SendClientTextMessage(ulong serverId, ulong ClientId, string message)
        {
            Server server;
            if (Lookup(serverId, out server) == Ok && !server.Clients.ContainsKey(ClientId))
                return NotFound;
            return SendText(serverId, TargetClient, ClientId, message);
        }

        public uint RequestChannelClientList(ulong serverId, ulong ChannelId)
        {
            Server server;
            uint error = Lookup(serverId, out server);
            if (error != Ok)
                return error;
            ClientListResult list = new ClientListResult { ServerId = serverId, ChannelId = ChannelId };
            list.Clients = server.Clients.Values.Where(c => c.ChannelId == ChannelId).Select(c => ClientInfo(serverId, c)).ToArray();
            Raise(s => s.OnChannelClientList(list));
            return Ok;
        }

        public uint RequestServerInfo(ulong serverId)
        {
            Server server;
            uint error = Lookup(serverId, out server);
            if (error == Ok)
                Raise(s => s.OnRequestServerInfo(ServerInfo(serverId)));
            return error;
        }

        public string GetTSBinLocation()
        {
            return m_binLocation;
        }

        public void CloseTSConnection()
        {
            if (!m_connected)
                return;
            m_connected = false;
            Raise(s => s.OnTSConnectionLost());
        }

        public bool IsClientRunning()
        {
            return m_running;
        }

        public uint RunClient(bool inGame)
        {
            m_running = true;
            return Ok;
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(_ITSWapperEvents).GUID)
                throw new COMException("No connection point for this interface.", CONNECT_E_NOCONNECTION);
            ppCP = m_connectionPoint;
        }

        /// <summary>
        /// Throws NotImplementedException in this stub, whereas COM's EnumConnectionPoints returns
        /// an enumerator over the container's connection points.
        /// </summary>
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        private uint SendText(ulong serverId, short targetMode, ulong toId, string message)
        {
            Server server;
            uint error = Lookup(serverId, out server);
            if (error != Ok)
                return error;
            Client own = server.Clients[server.OwnClientId];
            Raise(s => s.OnTextMessageEvent(serverId, targetMode, toId, own.Id, own.Nickname, message));
            return Ok;
        }

        private uint Lookup(ulong serverId, out Server server)
        {
            server = null;
            if (!m_connected)
                return NotConnected;
            return m_servers.TryGetValue(serverId, out server) ? Ok : NotFound;
        }

        private TSServerInfo ServerInfo(ulong serverId)
        {
            return new TSServerInfo { ServerId = serverId, Name = m_servers[serverId].Name };
        }

        private static TSClientInfo ClientInfo(ulong serverId, Client client)
        {
            return new TSClientInfo { ServerId = serverId, ClientId = client.Id, Nickname = client.Nickname };
        }

        private void Raise(Action<_ITSWapperEvents> call)
        {
            foreach (_ITSWapperEvents sink in m_connectionPoint.Sinks())
                call(sink);
        }
    }

    class EventsConnectionPoint : IConnectionPoint
    {
        private readonly SortedDictionary<int, _ITSWapperEvents> m_sinks = new SortedDictionary<int, _ITSWapperEvents>();
        private int m_nextCookie = 1;

        public _ITSWapperEvents[] Sinks()
        {
            return m_sinks.Values.ToArray();
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            // A sink that does not implement _ITSWapperEvents fails this cast with
            // InvalidCastException in this stub, whereas a COM connection point answers with
            // CONNECT_E_CANNOTCONNECT.
            _ITSWapperEvents sink = (_ITSWapperEvents)pUnkSink;
            pdwCookie = m_nextCookie++;
            m_sinks.Add(pdwCookie, sink);
        }

        public void Unadvise(int dwCookie)
        {
            if (!m_sinks.Remove(dwCookie))
                throw new COMException("No connection for this cookie.", TSWapperClass.CONNECT_E_NOCONNECTION);
        }

        /// <summary>
        /// Throws in this stub, whereas COM's GetConnectionInterface returns the IID of the
        /// outgoing interface.
        /// </summary>
        public void GetConnectionInterface(out Guid pIID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws in this stub, whereas COM's GetConnectionPointContainer returns the owning
        /// container.
        /// </summary>
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws in this stub, whereas COM's EnumConnections returns an enumerator over the
        /// current connections.
        /// </summary>
        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotImplementedException();
        }
    }
}
