/*
 * Builds the product's folder paths under the user's local application data; each getter
 * recomputes its path and creates nothing, so writers such as the loggers create their folders
 * themselves.
 */
using System;
using System.IO;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// Folders shared by every part of the product.
    /// </summary>
    public static class HelperCommonConfiguration
    {
        public static string IxneviaAppDataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixnevia"); }
        }

        public static string TempFolder
        {
            get { return Path.Combine(IxneviaAppDataFolder, "Temp"); }
        }

        public static string JalneRixVersionsFolder
        {
            get { return Path.Combine(IxneviaAppDataFolder, "Store"); }
        }
    }
}
