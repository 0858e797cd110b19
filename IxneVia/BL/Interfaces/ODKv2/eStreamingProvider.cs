/*
 * A streaming-provider enum that declares no named values.
 */
namespace IxneVia.BL.Interfaces.ODKv2
{
    public enum eStreamingProvider
    {
    }
}
