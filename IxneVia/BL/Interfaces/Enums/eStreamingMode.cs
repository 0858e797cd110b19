/*
 * A streaming-mode enum that declares no named values.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public enum eStreamingMode
    {
    }
}
