using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public static class Utils
    {
        /// <summary>
        /// MD5 of the text's UTF-8 bytes as lowercase hex.
        /// </summary>
        public static string MD5HashUTF8(string text)
        {
            return CrashExceptionsHandler.ComputeMD5Hash(text);
        }
    }
}
