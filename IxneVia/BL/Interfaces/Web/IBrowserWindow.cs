/*
 * A browser window holding tabs; Dispatcher gives its GUI thread, and Top and Left its screen
 * position.
 */
using System.Windows.Threading;

namespace IxneVia.BL.Interfaces.Web
{
    public interface IBrowserWindow
    {
        IBrowserTab ActiveBrowserTab { get; }
        Dispatcher Dispatcher { get; }
        double Top { get; set; }
        double Left { get; set; }

        IBrowserTab AddTab();
        IBrowserTab AddTab(string i_Url);
        void CloseTab(IBrowserTab tab);
        void Close();
    }
}
