using System.Drawing;
using System.Windows.Threading;

namespace IxneVia.BL.Interfaces.Web
{
    /// <summary>
    /// A tab holding one browser view, inside a browser window.
    /// </summary>
    public interface IBrowserTab
    {
        IBrowserView Browser { get; }
        IBrowserWindow ParentWindow { get; }
        string Url { get; set; }
        Bitmap Favicon { get; set; }
        bool SaveLocalHistory { get; set; }
        Dispatcher Dispatcher { get; }

        void SetTabTitle(string i_Title);
        void SetStatusMessage(string i_StatusMessage);
        void FocusBrowser();
        void Close();
    }
}
