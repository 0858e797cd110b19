/*
 * Read-only text message record: server, sender and receiver ids with names, target and text.
 */
namespace ODKv2API.TeamSpeak
{
    public interface TextMessageDataObject
    {
        int serverId { get; }
        int fromClientId { get; }
        string fromClientName { get; }
        int toClientId { get; }
        string toClientName { get; }
        string target { get; }
        string message { get; }
    }
}
