/*
 * Read-only talk status of one client: id, name, whisper flag and integer state.
 */
namespace ODKv2API.TeamSpeak
{
    public interface TalkStatusDataObject
    {
        int clientId { get; }
        string clientName { get; }
        bool isWhisper { get; }
        int state { get; }
    }
}
