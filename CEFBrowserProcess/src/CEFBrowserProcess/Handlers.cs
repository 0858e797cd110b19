/*
 * Groups the per-frame state used by the render process handler: callback functions stored by
 * Guid, the method handlers, and the event handlers keyed by event path. SetFrame points every
 * method handler at a frame and its owner, and Clear empties all three collections.
 */
using System;
using System.Collections.Generic;
using Xilium.CefGlue;

namespace CEFBrowserProcess
{
    class Handlers
    {
        private CefFrame m_Frame;
        private IxneviaCefRenderProcessHandler m_Parent;

        public Dictionary<Guid, CefFunc> FunctionCallbacks = new Dictionary<Guid, CefFunc>();
        public List<GenericCefFunctionHandler> MethodHandlers = new List<GenericCefFunctionHandler>();
        public Dictionary<string, EventCefFunctionHandler> EventMethodHandlers = new Dictionary<string, EventCefFunctionHandler>();

        public Handlers(CefFrame i_Frame, IxneviaCefRenderProcessHandler i_Parent)
        {
            m_Frame = i_Frame;
            m_Parent = i_Parent;

            // MethodHandlers is still empty at this point, so this call changes nothing; handlers
            // added later need their own SetFrame.
            SetFrame(i_Frame, i_Parent);
        }

        public void SetFrame(CefFrame i_Frame, IxneviaCefRenderProcessHandler i_Parent)
        {
            foreach (var handler in this.MethodHandlers)
            {
                handler.SetFrame(i_Frame, i_Parent);
            }
        }

        public void Clear()
        {
            FunctionCallbacks.Clear();
            MethodHandlers.Clear();
            EventMethodHandlers.Clear();
        }
    }
}
