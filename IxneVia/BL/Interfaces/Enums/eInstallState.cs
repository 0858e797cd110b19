/*
 * Three install states, numbered 0, 1 and 2 in declared order.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public enum eInstallState
    {
        NotInstalled,
        Installing,
        Installed
    }
}
