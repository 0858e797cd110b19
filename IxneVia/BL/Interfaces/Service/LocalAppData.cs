using System;

namespace IxneVia.BL.Interfaces.Service
{
    /// <summary>
    /// An app or skin installed on this machine, as the dock reports it.
    /// </summary>
    [Serializable]
    public class LocalAppData
    {
        public string UID { get; set; }
        public AppType AppType { get; set; }
        public string PathOnDisk { get; set; }
        public string IconPathOnDisk { get; set; }
        public bool IsInDock { get; set; }
    }
}
