/*
 * A server status change carrying server details plus error code and text.
 */
namespace ODKv2API.TeamSpeak
{
    public interface ServerStatusChangeObject
    {
        int serverId { get; }
        string status { get; }
        ServerObject server { get; }
        int errorCode { get; }
        string error { get; }
    }
}
