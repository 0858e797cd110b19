namespace IxneVia.BL.Interfaces.Web
{
    /// <summary>
    /// A browser control that script APIs are bound to.
    /// </summary>
    public interface IBrowserView
    {
    }
}
