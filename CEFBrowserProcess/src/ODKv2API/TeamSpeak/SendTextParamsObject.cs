/*
 * Read-only parameters for sending text to a target on a server.
 */
namespace ODKv2API.TeamSpeak
{
    public interface SendTextParamsObject
    {
        int serverId { get; }
        string type { get; }
        string message { get; }
        int targetId { get; }
    }
}
