/*
 * Read-only description of one server connection: own client identity, current channel, and host
 * with port.
 */
namespace ODKv2API.TeamSpeak
{
    public interface ServerObject
    {
        int serverId { get; }
        string nickName { get; }
        int myClientId { get; }
        string myClientName { get; }
        int channelId { get; }
        string channelName { get; }
        string host { get; }
        int port { get; }
    }
}
