using IxneVia.BL.Interfaces.ODKv2;
using Xilium.CefGlue;

namespace Ixnevia.Cef
{
    public static class CefUtils
    {
        /// <summary>
        /// Lets pages matching the patterns reach URLs of the target's scheme, any host: for target
        /// "jalnerix://" and match "https://*.site.example/*", origin https://site.example may
        /// request jalnerix URLs (a wildcard in the pattern's host is dropped).
        /// </summary>
        public static void AddExternallyConnectables(string i_TargetUrl, IExternallyConnectable i_Connectable)
        {
            if (i_Connectable == null || i_Connectable.Matches == null)
            {
                return;
            }

            string targetProtocol = i_TargetUrl.Substring(0, i_TargetUrl.IndexOf("://"));

            foreach (string match in i_Connectable.Matches)
            {
                int hostStart = match.IndexOf("://") + 3;
                int hostEnd = match.IndexOf('/', hostStart);
                string host = hostEnd < 0 ? match.Substring(hostStart) : match.Substring(hostStart, hostEnd - hostStart);

                CefRuntime.AddCrossOriginWhitelistEntry(match.Substring(0, hostStart) + host.Replace("*.", ""), targetProtocol, string.Empty, true);
            }
        }
    }
}
