/*
 * Declares read-only data shapes for the TeamSpeak part of the API: parameter objects that callers
 * pass in, result objects handed back, and objects describing events. Every member is a getter, so
 * implementers choose how values get filled. Enum types such as TabBehavior and ErrorCodes come
 * from the imported IxneVia namespaces. Warning 1591 is disabled because most members carry no XML
 * documentation.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ODKv2;
using System.ComponentModel;
#pragma warning disable 1591 // disable warnings of undocumented members

namespace ODKv2API.TeamSpeak
{
    /// <summary>
    /// Bookmarks form a tree through parentId; isFolder marks nodes that group other bookmarks.
    /// </summary>
    public interface BookmarkObject
    {
        string id { get; }
        string parentId { get; }
        string uuid { get; }
        string name { get; }
        bool isFolder { get; }
    }

    /// <summary>
    /// Links a channel name to its numeric server and channel ids.
    /// </summary>
    public interface ChannelByNameObject
    {
        int serverId { get; }
        int channelId { get; }
        string channelName { get; }
    }

    public interface ChannelDeletedObject
    {
        int serverId { get; }
        int channleId { get; }
    }

    public interface ChannelInfoParams
    {
        int serverId { get; }
        int channelId { get; }
    }

    /// <summary>
    /// parentId here is an int, while BookmarkObject.parentId is a string, so the two kinds of id
    /// cannot be compared directly. orderAfterChannelId is also an int.
    /// </summary>
    public interface ChannelObject
    {
        int channelId { get; }
        string channelName { get; }
        bool hasPassword { get; }
        bool isDefault { get; }
        string topic { get; }
        int maxClients { get; }
        int orderAfterChannelId { get; }
        int clients { get; }
        int parentId { get; }
        int serverId { get; }
        bool isSubscribed { get; }
    }

    /// <summary>
    /// Both device flags are given together for one server, so one object sets microphone and
    /// speaker state at once.
    /// </summary>
    public interface ClientDeviceStateParamsObject
    {
        int serverId { get; }
        bool muteMicrophone { get; }
        bool muteSpeakers { get; }
    }

    /// <summary>
    /// type is a plain string rather than an enum, and one object shape carries every field
    /// whatever its type.
    /// </summary>
    public interface ClientEventData
    {
        string type { get; }
        int clientId { get; }
        string clientName { get; }
        bool isOwnClient { get; }
        int serverId { get; }
        int channelId { get; }
        int newChannelId { get; }
        string message { get; }
        int executerClientId { get; }
        string executerClientName { get; }
    }

    public interface ClientInfoParams
    {
        int serverId { get; }
        int clientid { get; }
    }

    public interface ClientListInfoParams
    {
        int serverId { get; }
        int channelId { get; }
    }

    /// <summary>
    /// The mute and device flags are separate booleans, and the interface does not tie them to each
    /// other. A consumer reads each one on its own.
    /// </summary>
    public interface ClientObject
    {
        int clientId { get; }
        int serverId { get; }
        string nickname { get; }
        string displayName { get; }
        bool isAway { get; }
        bool isInputMuted { get; }
        bool isOutputMuted { get; }
        bool isRecording { get; }
        bool isMuted { get; }
        bool isTalking { get; }
        bool isOutputonlyMuted { get; }
        bool hasInputputDevice { get; }
        bool hasInputDevice { get; }
        bool hasOutputDevice { get; }
        string awayMessage { get; }
        bool isOwnClient { get; }
    }

    /// <summary>
    /// awayMessage travels with isAway in the same object for the given server.
    /// </summary>
    public interface ClientSetAwayStatusParamsObject
    {
        int serverId { get; }
        bool isAway { get; }
        string awayMessage { get; }
    }

    /// <summary>
    /// tab is a plain string here, while ConnectParamObject uses the TabBehavior enum.
    /// </summary>
    public interface ConnectByBookmarkParamObject
    {
        string tab { get; }
        string uuid { get; }
    }

    public interface ConnectParamObject
    {
        /// <summary>
        /// This defaults to currentTab when the caller leaves tab out.
        /// </summary>
        [DefaultValue(TabBehavior.currentTab)]
        TabBehavior tab { get; }
        string label { get; }
        string address { get; }
        string nickName { get; }
        string password { get; }
        string channel { get; }
        string channelPassword { get; }
        string captureProfile { get; }
        string playbackProfile { get; }
        string hotkeyProfile { get; }
        string soundProfile { get; }
        string userIdentity { get; }
        string oneTimeKey { get; }
        string phoneticName { get; }
    }

    /// <summary>
    /// The id comes back as serverConnectionId, while the parameter objects name it serverId.
    /// </summary>
    public interface ConnectToServerResultParams
    {
        int serverConnectionId { get; }
    }

    public interface CreateChannelParams
    {
        int serverId { get; }
        string name { get; }
        string topic { get; }
        int parentId { get; }
    }

    /// <summary>
    /// Only the new channel's id is returned; other channel details have to be fetched separately.
    /// </summary>
    public interface CreateChannelResult
    {
        int channelId { get; }
    }

    public interface DisconnectFromServerParams
    {
        int serverId { get; }
    }

    /// <summary>
    /// success tells whether the call worked; errorCode and error describe the failure.
    /// </summary>
    public interface ErrorObject
    {
        bool success { get; }
        ErrorCodes errorCode { get; }
        string error { get; }
    }

    public interface InitParams
    {
        string name { get; }
    }

    /// <summary>
    /// JSInitFunctionDescriptor in ODKv2.cs pairs this result with an ErrorObject. That lets a
    /// caller check success before reading activeServerId.
    /// </summary>
    public interface InitResult
    {
        int activeServerId { get; }
    }

    /// <summary>
    /// mute is an explicit bool, so one call shape covers both muting and unmuting a client on a
    /// server.
    /// </summary>
    public interface MuteClientParamsObject
    {
        int serverId { get; }
        int clientId { get; }
        bool mute { get; }
    }

    /// <summary>
    /// The poker fields describe the client that sent the poke, not the one receiving it.
    /// </summary>
    public interface PokeMessageDataObject
    {
        int serverId { get; }
        int pokerClientID { get; }
        string pokerName { get; }
        int pokerUniqueId { get; }
        string message { get; }
    }
}
