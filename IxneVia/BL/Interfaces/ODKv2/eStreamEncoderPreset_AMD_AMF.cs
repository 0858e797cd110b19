/*
 * An AMD AMF preset enum that declares no named values.
 */
namespace IxneVia.BL.Interfaces.ODKv2
{
    public enum eStreamEncoderPreset_AMD_AMF
    {
    }
}
