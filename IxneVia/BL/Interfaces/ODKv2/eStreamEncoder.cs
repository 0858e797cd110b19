/*
 * Encoder choices, numbered 0 to 3 in the order they are declared.
 */
namespace IxneVia.BL.Interfaces.ODKv2
{
    public enum eStreamEncoder
    {
        x264,
        intel,
        nv_nvenc,
        amd_vce
    }
}
