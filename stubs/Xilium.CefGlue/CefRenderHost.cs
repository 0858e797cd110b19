// Stand-in for what the CEF engine itself does around a renderer (no CefGlue type of its own):
// it makes a browser with its main frame at a URL and a script context for that frame, tells the
// app's render handler, delivers the browser process's messages to that handler, and lets a caller
// read what the renderer sent back or ran as script.
using System.Collections.Generic;
using System.Threading;

namespace Xilium.CefGlue
{
    public static partial class CefRenderHost
    {
        private static int s_LastBrowserId;
        private static long s_LastFrameId;

        public static CefBrowser CreateBrowser(CefApp application, string url)
        {
            CefBrowser browser = new CefBrowser(Interlocked.Increment(ref s_LastBrowserId), application.GetRenderProcessHandler());
            CefFrame frame = new CefFrame(browser, Interlocked.Increment(ref s_LastFrameId), null, string.Empty, url);
            browser.m_Frames.Add(frame);
            CreateContext(frame);
            return browser;
        }

        /// <summary>
        /// A fresh script context for the frame (as after a page load); the render handler's
        /// OnContextCreated runs with it entered.
        /// </summary>
        public static CefV8Context CreateContext(CefFrame frame)
        {
            CefV8Context context = new CefV8Context(frame);
            frame.V8Context = context;
            CefRenderProcessHandler handler = frame.Browser.m_RenderHandler;
            if (handler != null && context.Enter())
            {
                try
                {
                    handler.OnContextCreated(frame.Browser, frame, context);
                }
                finally
                {
                    context.Exit();
                }
            }
            return context;
        }

        /// <summary>
        /// A message from the browser process; returns whether the render handler handled it.
        /// </summary>
        public static bool DeliverProcessMessage(CefBrowser browser, CefProcessMessage message)
        {
            return browser.SendProcessMessage(CefProcessId.Renderer, message);
        }

        public static IList<CefProcessMessage> GetSentMessages(CefBrowser browser)
        {
            return browser.m_SentToBrowserProcess;
        }

        public static IList<string> GetExecutedScripts(CefFrame frame)
        {
            return frame.m_ExecutedScripts;
        }
    }
}
