/*
 * Backs a JavaScript event object for one named event. fillEventObject installs addListener and
 * removeListener functions on it; both route to this handler, which keeps the list of listener
 * functions. Native code fires the event through an InvokeCallbacks overload, which calls every
 * listener with converted arguments. The list is guarded by a lock, and each firing works on a
 * snapshot, so listeners can add or remove listeners while being called. InvokeCallbacksSync
 * queues the firing on the renderer thread instead of running it in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xilium.CefGlue;

namespace CEFBrowserProcess
{
    class EventCefFunctionHandler : CefV8Handler
    {
        internal const string k_AddEventListenerMethodName = "addListener";
        internal const string k_RemoveEventListenerMethodName = "removeListener";

        string m_EventName;
        public EventCefFunctionHandler(string i_EventName)
        {
            m_EventName = i_EventName;
        }
        
        /// <summary>
        /// Both functions share one handler, and Execute tells them apart by the name given to
        /// CreateFunction.
        /// </summary>
        internal static void fillEventObject(CefV8Value eventObj, EventCefFunctionHandler handler)
        {
            CefV8Value addListenerFunction = CefV8Value.CreateFunction(k_AddEventListenerMethodName, handler);
            CefV8Value removeListenerFunction = CefV8Value.CreateFunction(k_RemoveEventListenerMethodName, handler);

            eventObj.SetValue(k_AddEventListenerMethodName, addListenerFunction, CefV8PropertyAttribute.None);
            eventObj.SetValue(k_RemoveEventListenerMethodName, removeListenerFunction, CefV8PropertyAttribute.None);
        }
        
        private List<CefFunc> m_Callbacks = new List<CefFunc>();
        object m_CallbacksLockObject = new Object();
        
        /// <summary>
        /// The first argument is the listener and any others are ignored; a call with no arguments
        /// sets a JavaScript exception. Adding the same function twice registers it twice. Removal
        /// drops only the first entry that IsSame matches, so clearing both needs two
        /// removeListener calls. Removing an unknown function does nothing. Each listener is stored
        /// with the current context so it can later be called there.
        /// </summary>
        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            returnValue = CefV8Value.CreateUndefined();
            exception = null;

            if (arguments.Length == 0)
            {
                exception = "The function requires a listener function.";
                return true;
            }

            if (name == k_AddEventListenerMethodName)
            {
                lock (m_CallbacksLockObject)
                {
                    m_Callbacks.Add(new CefFunc(CefV8Context.GetCurrentContext(), arguments[0], m_EventName));
                }
            }
            else if (name == k_RemoveEventListenerMethodName)
            {
                lock (m_CallbacksLockObject)
                {
                    for (int i = 0; i < m_Callbacks.Count; i++)
                    {
                        CefFunc callback = m_Callbacks[i];

                        if (callback.Value.IsSame(arguments[0]))
                        {
                            m_Callbacks.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Copies the list under the lock and calls the listeners outside it. A listener that calls
        /// removeListener therefore changes the live list without disturbing this loop, and a
        /// listener removed during the loop still receives this event.
        /// </summary>
        internal void InvokeCallbacks(CefListValue i_ListValue)
        {
            CefFunc[] callbacks;

            lock (m_CallbacksLockObject)
            {
                callbacks = m_Callbacks.ToArray();
            }

            foreach (var callback in callbacks)
            {
                callback.Execute(i_ListValue);
            }
        }

        internal void InvokeCallbacks(object[] i_Args)
        {
            CefFunc[] callbacks;

            lock (m_CallbacksLockObject)
            {
                callbacks = m_Callbacks.ToArray();
            }

            foreach (var callback in callbacks)
            {
                callback.Execute(i_Args);
            }
        }

        internal void InvokeCallbacks(object i_Arg)
        {
            CefFunc[] callbacks;

            lock (m_CallbacksLockObject)
            {
                callbacks = m_Callbacks.ToArray();
            }

            foreach (var callback in callbacks)
            {
                callback.Execute(i_Arg);
            }
        }

        /// <summary>
        /// Returns at once; the posted task calls InvokeCallbacks(object) later on the renderer
        /// thread, where V8 contexts can be entered.
        /// </summary>
        internal void InvokeCallbacksSync(object i_Arg)
        {
            var task = new EventSyncTask(this, i_Arg);

            CefRuntime.PostTask(CefThreadId.Renderer, task);
        }

        private class EventSyncTask : CefTask
        {
            private object m_Arg;
            private EventCefFunctionHandler m_Handler;

            public EventSyncTask(EventCefFunctionHandler i_Handler, object i_Arg)
            {
                m_Handler = i_Handler;
                m_Arg = i_Arg;
            }

            protected override void Execute()
            {
                m_Handler.InvokeCallbacks(m_Arg);
            }
        }
		 
    }
}
