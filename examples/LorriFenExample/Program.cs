/*
 * Drives the wrapper through its ITSWapper interface and prints each event that the COM event
 * provider relays. It connects a server with one client, starts the client, adds a second client,
 * and then requests info, a channel list and a channel message. Afterwards it removes the text
 * handler and disposes the provider, showing which calls still print output.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using LorriFen;
using TSWapper;

namespace LorriFenExample
{
    class Program
    {
        static void Main(string[] args)
        {
            TSWapperClass wrapper = new TSWapperClass("teamspeak3-client");
            // The returned server id is the key that every later request and message call uses.
            ulong serverId = wrapper.ConnectServer("Example server", 1, "Alice");
            ITSWapper ts = wrapper;

            // The provider is internal: the runtime's COM layer creates it from the event interface's
            // ComEventInterface attribute over the COM object, so this does the same by reflection.
            Type providerType = typeof(_ITSWapperEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
            // The provider takes the wrapper as its only constructor argument, the same object it
            // relays events from.
            _ITSWapperEvents_Event events = (_ITSWapperEvents_Event)Activator.CreateInstance(providerType, new object[] { wrapper });

            // This delegate is kept in a variable so that the same instance can be removed later;
            // removing a new lambda with the same body would detach nothing.
            _ITSWapperEvents_OnTextMessageEventEventHandler onText = (sid, mode, toId, fromId, fromName, message) =>
                Console.WriteLine("OnTextMessageEvent: server {0} mode {1} to {2} from {3} {4}: {5}", sid, mode, toId, fromId, fromName, message);
            events.OnConnectedToClient += (connected, sid, nickname) =>
                Console.WriteLine("OnConnectedToClient: connected={0} server {1} nickname {2}", connected, sid, nickname ?? "-");
            events.OnClientMoveEvent += (sid, clientId, oldChannelId, newChannelId, nickname, moveMessage) =>
                Console.WriteLine("OnClientMoveEvent: server {0} client {1} {2} channel {3} -> {4}", sid, clientId, nickname, oldChannelId, newChannelId);
            events.OnRequestServerInfo += server => Console.WriteLine("OnRequestServerInfo: server {0} {1}", server.ServerId, server.Name);
            events.OnChannelClientList += list => Console.WriteLine("OnChannelClientList: server {0} channel {1}: {2}",
                list.ServerId, list.ChannelId, string.Join(", ", list.Clients.Select(c => c.ClientId + " " + c.Nickname)));
            events.OnTextMessageEvent += onText;
            events.OnTSConnectionLost += () => Console.WriteLine("OnTSConnectionLost");

            Console.WriteLine("IsClientRunning: {0}", ts.IsClientRunning());
            // This is called once before RunClient and once after it, so the two printed results
            // can be compared.
            Console.WriteLine("InitializeTSConnection -> {0}", ts.InitializeTSConnection(1, false));
            Console.WriteLine("RunClient -> {0}", ts.RunClient(false));
            Console.WriteLine("InitializeTSConnection -> {0}", ts.InitializeTSConnection(1, false));
            wrapper.AddClient(serverId, 1, "Bob");
            ts.RequestServerInfo(serverId);
            ts.RequestChannelClientList(serverId, 1);
            ts.SendChannelTextMessage(serverId, 1, "hello channel");

            // Once this handler is removed, the server message sent next prints no
            // OnTextMessageEvent line.
            events.OnTextMessageEvent -= onText;
            Console.WriteLine("OnTextMessageEvent handler removed; SendServerTextMessage -> {0}", ts.SendServerTextMessage(serverId, "unheard"));

            ((IDisposable)events).Dispose();
            Console.WriteLine("provider disposed; CloseTSConnection raises OnTSConnectionLost to no sink");
            ts.CloseTSConnection();
        }
    }
}
