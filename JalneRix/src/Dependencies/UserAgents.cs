using TalneLia;

namespace JalneRix.Dependencies
{
    /// <summary>
    /// The user agent of the store's web requests and of its browser.
    /// </summary>
    static class UserAgents
    {
        public const string JalneRixUserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) JalneRix/" + VersionNumber.VERSION_NUMBER;
    }
}
