/*
 * An NVIDIA rate-control enum that declares no named values.
 */
namespace IxneVia.BL.Interfaces.ODKv2
{
    public enum eStreamEncoderRateControl_NVIDIA
    {
    }
}
