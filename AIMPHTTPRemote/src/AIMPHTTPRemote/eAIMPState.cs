namespace AIMPHTTPRemote
{
    // AIMP state (not used now)
    public enum eAIMPState
    {
        Unknown = 0,
        playing,
        paused
    }
}
