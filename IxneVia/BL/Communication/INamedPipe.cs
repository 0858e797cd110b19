namespace IxneVia.BL.Communication
{
    /// <summary>
    /// What a proxy sends its calls through.
    /// </summary>
    public interface INamedPipe
    {
        void PushMessage(object message);
    }
}
