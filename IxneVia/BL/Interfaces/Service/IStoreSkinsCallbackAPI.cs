namespace IxneVia.BL.Interfaces.Service
{
    /// <summary>
    /// Skin events reach the store through IStoreAppsCallbackAPI with the app's type.
    /// </summary>
    public interface IStoreSkinsCallbackAPI
    {
    }
}
