namespace IxneVia.BL.Interfaces.ODKv2
{
    /// <summary>
    /// A manifest's "externally_connectable": the URL patterns of pages allowed to reach the extension.
    /// </summary>
    public interface IExternallyConnectable
    {
        string[] Matches { get; }
    }
}
