namespace IxneVia.BL.Interfaces.Service
{
    /// <summary>
    /// The store names the kinds APP, SKIN and ALL; the dock's answers name the same values
    /// AppWebSite, Skin and None.
    /// </summary>
    public enum AppType
    {
        None = 0,
        ALL = None,
        AppWebSite = 1,
        APP = AppWebSite,
        Skin = 2,
        SKIN = Skin
    }
}
