/*
 * Records its latest instance in s_Created, together with the window handle it was built with and
 * the arguments Store received, so tests can read what the page's calls did. Store calls done with
 * the text and count joined, then raises Changed with the item count; List answers with a list of
 * one entry.
 */
using System;
using System.Collections.Generic;

namespace CEFBrowserProcess.Tests
{
    /// <summary>
    /// A service class that GetServiceCallback loads from this assembly's file.
    /// </summary>
    public class ScriptService
    {
        public static ScriptService s_Created;

        public int Window;
        public object[] Received;

        public event Action<object> Changed;

        public ScriptService()
        {
            s_Created = this;
        }

        public ScriptService(int window) : this()
        {
            Window = window;
        }

        public void Store(string text, int count, double ratio, bool flag, object[] items, Action<object> done)
        {
            Received = new object[] { text, count, ratio, flag, items };
            done(text + count);
            Changed(items.Length);
        }

        public void Watch(EventHandler handler)
        {
        }

        public void List(Action<object> done)
        {
            done(new List<string> { "a" });
        }
    }
}
