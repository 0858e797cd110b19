/*
 * Returns the store's embedded PNG images as byte arrays, each property reading its resource
 * afresh on every access.
 */
using System.IO;

namespace JalneRix.Properties
{
    /// <summary>
    /// The store's built-in images, embedded in the assembly as JalneRix.Resources.&lt;name&gt;.png.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Property names are the resource names, e.g. DefaultGameIcon reads
        /// JalneRix.Resources.DefaultGameIcon.png.
        /// </summary>
        internal static byte[] DefaultGameIcon { get { return load("DefaultGameIcon"); } }
        internal static byte[] DefaultSkinIcon { get { return load("DefaultSkinIcon"); } }
        internal static byte[] DefaultDockPreview { get { return load("DefaultDockPreview"); } }
        internal static byte[] DefaultWindowsPreview { get { return load("DefaultWindowsPreview"); } }
        internal static byte[] DefaultGamesPreview { get { return load("DefaultGamesPreview"); } }
        internal static byte[] DefaultSoundsPreview { get { return load("DefaultSoundsPreview"); } }
        internal static byte[] DefaultCursorsPreview { get { return load("DefaultCursorsPreview"); } }
        internal static byte[] DefaultFpsPreview { get { return load("DefaultFpsPreview"); } }

        /// <summary>
        /// Each call copies the whole stream, so callers get a new array every time; a name with no
        /// such resource gives a null stream, and CopyTo then throws NullReferenceException.
        /// </summary>
        private static byte[] load(string i_Name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("JalneRix.Resources." + i_Name + ".png"))
            using (MemoryStream buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }
    }
}
