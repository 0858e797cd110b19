/*
 * A contract for driving a TeamSpeak client from script: setup, bookmarks, server connections,
 * channel and client queries, text messages, mute, device and away state, and poke, kick and ban.
 * Most calls take one parameter object, and a few take a bare server id or name. None returns a
 * value. Implementations hand results back through the JSFunctionDescriptor given as the last
 * argument.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ODKv2;
using System;
using ODKv2API;

namespace ODKv2API.TeamSpeak
{
    /// <summary>
    /// Every call reports its outcome through the trailing callback; state changes arrive through
    /// the events.
    /// </summary>
    public interface IxneviaTeamspeak
    {
        void init(InitParams param, JSFunctionDescriptor callback);
        void getBookmarkList(JSFunctionDescriptor callback);
        void connectToServer(ConnectParamObject param, JSFunctionDescriptor callback);
        void connectToServerByBookmark(ConnectByBookmarkParamObject param, JSFunctionDescriptor callback);
        void disconnectFromServer(DisconnectFromServerParams param, JSFunctionDescriptor callback);
        /// <summary>
        /// Takes a bare int server id rather than a parameter object, the same id type that the
        /// parameter objects use.
        /// </summary>
        void getServerInfo(int serverId, JSFunctionDescriptor callback);
        void getAllServersInfo(JSFunctionDescriptor callback);
        void getChannelInfo(ChannelInfoParams param, JSFunctionDescriptor callback);
        void getChannels(int serverId, JSFunctionDescriptor callback);
        void createChannel(CreateChannelParams param, JSFunctionDescriptor callback);
        void switchChannel(SwitchChannelParams param, JSFunctionDescriptor callback);
        void getClientInfo(ClientInfoParams param, JSFunctionDescriptor callback);
        /// <summary>
        /// Looks a channel up by its name on one server, and the matching id comes back through the
        /// callback.
        /// </summary>
        void getChannelIdByName(int serverId, string channelName, JSFunctionDescriptor callback);
        void getChannelClientList(ClientListInfoParams param, JSFunctionDescriptor callback);
        void sendTextMessage(SendTextParamsObject param, JSFunctionDescriptor callback);
        void muteClient(MuteClientParamsObject param, JSFunctionDescriptor callback);
        void updateClientDeviceState(ClientDeviceStateParamsObject param, JSFunctionDescriptor callback);
        void setAwayStatus(ClientSetAwayStatusParamsObject param, JSFunctionDescriptor callback);
        /// <summary>
        /// These three take loose arguments with uint ids, while the parameter objects above use
        /// int ids.
        /// </summary>
        void pokeClient(uint serverId, uint clientId, string message, JSFunctionDescriptor callback);
        /// <summary>
        /// fromChannel is passed through as given, so the implementation decides between removing
        /// the client from the channel or from the server.
        /// </summary>
        void kickClient(uint serverId, uint clientId, string message, bool fromChannel, JSFunctionDescriptor callback);
        /// <summary>
        /// The ban length is an unsigned count of seconds, so a negative length cannot be
        /// expressed.
        /// </summary>
        void banClient(uint serverId, uint clientId, string message, uint banTimeInSeconds, JSFunctionDescriptor callback);

        /// <summary>
        /// All events are plain EventHandler, so the signature does not fix the payload type, and
        /// subscribers must cast the EventArgs they receive.
        /// </summary>
        event EventHandler onDisconnectedFromClient;
        event EventHandler onServerStatusChange;
        event EventHandler onActiveServerChanged;
        event EventHandler onClientEvent;
        event EventHandler onClientUpdated;
        event EventHandler onChannelUpdated;
        event EventHandler onChannelCreated;
        event EventHandler onChannelDeleted;
        event EventHandler onTalkStatusChanged;
        event EventHandler onTextMessageReceived;
        /// <summary>
        /// Unlike the other events, this name starts with a capital letter, and subscribers must
        /// use it exactly as written.
        /// </summary>
        event EventHandler OnClientPokedEvent;
    }
}
