/*
 * Read-only parameters for moving a client into a server channel, with password.
 */
namespace ODKv2API.TeamSpeak
{
    public interface SwitchChannelParams
    {
        int serverId { get; }
        int channelId { get; }
        string password { get; }
        int clientId { get; }
    }
}
