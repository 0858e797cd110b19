// Stand-in for what the CEF engine does when a page loads a child frame (no CefGlue type of its own):
// the frame joins its browser under a name and gets its own script context.
using System.Threading;

namespace Xilium.CefGlue
{
    public static partial class CefRenderHost
    {
        public static CefFrame CreateFrame(CefFrame parent, string name, string url)
        {
            CefFrame frame = new CefFrame(parent.Browser, Interlocked.Increment(ref s_LastFrameId), parent, name, url);
            parent.Browser.m_Frames.Add(frame);
            CreateContext(frame);
            return frame;
        }
    }
}
