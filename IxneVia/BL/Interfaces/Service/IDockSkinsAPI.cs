/*
 * Asks the dock to set the default skin, with a callbackId.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IDockSkinsAPI
    {
        void setDefaultSkin(long callbackId);
    }
}
