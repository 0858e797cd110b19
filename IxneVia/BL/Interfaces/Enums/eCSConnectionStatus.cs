namespace IxneVia.BL.Interfaces.Enums
{
    /// <summary>
    /// The state of the user's link to the chat service.
    /// </summary>
    public enum eCSConnectionStatus
    {
        Disconnected,
        Connecting,
        LoggedIn
    }
}
