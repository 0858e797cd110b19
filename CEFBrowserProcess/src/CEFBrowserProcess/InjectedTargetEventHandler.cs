/*
 * Carries an event for one frame to the renderer thread. handleInjectedTargetEvent posts a task
 * with the argument attached. Execute then runs on that thread, finds the frame's handlers in the
 * parent's map and the handler for the event path, and calls its listeners. If the frame or the
 * event is no longer registered, the event is dropped.
 */
using Xilium.CefGlue;

namespace CEFBrowserProcess
{
    class InjectedTargetEventHandler : CefTask
    {
        IxneviaCefRenderProcessHandler m_Parent;

        long m_FrameId;
        string m_EventPath;

        public InjectedTargetEventHandler(IxneviaCefRenderProcessHandler i_Parent, long i_FrameId, string i_EventPath)
        {
            m_Parent = i_Parent;
            m_FrameId = i_FrameId;
            m_EventPath = i_EventPath;
        }

        public void handleInjectedTargetEvent(object arg)
        {
            // Each call posts a fresh task instead of this instance, so concurrent events never
            // share one m_Arg.
            InjectedTargetEventHandler task = new InjectedTargetEventHandler(m_Parent, m_FrameId, m_EventPath);

            task.m_Arg = arg;

            CefRuntime.PostTask(CefThreadId.Renderer, task);
        }

        object m_Arg;
        protected override void Execute()
        {
            Handlers handlers;
            EventCefFunctionHandler evHandler;

            if (m_Parent.m_HandlersByFrameId.TryGetValue(m_FrameId, out handlers))
            {
                if (handlers.EventMethodHandlers.TryGetValue(m_EventPath, out evHandler))
                {
                    evHandler.InvokeCallbacks(m_Arg);
                }
            }
        }
    }
}
