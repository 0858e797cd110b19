// Stand-in for CefGlue's renderer-side browser, frames and DOM. A browser and its main frame are made
// by CefRenderHost; the messages the renderer sends to the browser process are kept for it to read.
using System;
using System.Collections.Generic;

namespace Xilium.CefGlue
{
    public sealed partial class CefBrowser
    {
        internal readonly CefRenderProcessHandler m_RenderHandler;
        internal readonly List<CefFrame> m_Frames = new List<CefFrame>();
        internal readonly List<CefProcessMessage> m_SentToBrowserProcess = new List<CefProcessMessage>();

        internal CefBrowser(int identifier, CefRenderProcessHandler renderHandler)
        {
            Identifier = identifier;
            m_RenderHandler = renderHandler;
        }

        public int Identifier { get; private set; }
        public bool IsPopup { get; internal set; }
        public bool IsLoading { get; internal set; }
        public bool HasDocument { get { return GetMainFrame().m_Document != null; } }

        public CefFrame GetMainFrame()
        {
            return m_Frames.Find(frame => frame.IsMain);
        }

        /// <summary>
        /// The stand-in moves no focus, so the main frame keeps it.
        /// </summary>
        public CefFrame GetFocusedFrame()
        {
            return GetMainFrame();
        }

        public CefFrame GetFrame(long identifier)
        {
            return m_Frames.Find(frame => frame.Identifier == identifier);
        }

        public CefFrame GetFrame(string name)
        {
            return m_Frames.Find(frame => frame.Name == name);
        }

        /// <summary>
        /// To the browser process: kept for CefRenderHost.GetSentMessages. To the renderer: handed to
        /// the render handler, as the browser process would.
        /// </summary>
        public bool SendProcessMessage(CefProcessId target, CefProcessMessage message)
        {
            if (target == CefProcessId.Browser)
            {
                m_SentToBrowserProcess.Add(message);
                return true;
            }
            return m_RenderHandler != null && m_RenderHandler.OnProcessMessageReceived(this, CefProcessId.Browser, message);
        }
    }

    public sealed partial class CefFrame
    {
        internal readonly List<string> m_ExecutedScripts = new List<string>();
        internal CefDomDocument m_Document;

        internal CefFrame(CefBrowser browser, long identifier, CefFrame parent, string name, string url)
        {
            Browser = browser;
            Identifier = identifier;
            Parent = parent;
            Name = name;
            Url = url;
        }

        public CefBrowser Browser { get; private set; }
        public long Identifier { get; private set; }
        public CefFrame Parent { get; private set; }
        public string Name { get; private set; }
        public string Url { get; private set; }
        public CefV8Context V8Context { get; internal set; }
        public bool IsMain { get { return Parent == null; } }
        public bool IsValid { get { return Browser.GetFrame(Identifier) == this; } }
        public bool IsFocused { get { return Browser.GetFocusedFrame() == this; } }

        /// <summary>
        /// The stand-in has no script engine: the code is kept for CefRenderHost.GetExecutedScripts.
        /// </summary>
        public void ExecuteJavaScript(string code, string url, int line)
        {
            // The url and line arguments are dropped; CEF uses them to name the script in error
            // messages and stack traces.
            m_ExecutedScripts.Add(code);
        }

        public void VisitDom(CefDomVisitor visitor)
        {
            if (m_Document != null)
            {
                visitor.Visit(m_Document);
            }
        }
    }

    public enum CefDomNodeType
    {
        Unsupported,
        Element
    }

    public abstract partial class CefDomVisitor
    {
        protected internal abstract void Visit(CefDomDocument document);
    }

    public sealed partial class CefDomDocument
    {
        private string m_BaseUrl;
        private CefDomNode m_Head;
        private CefDomNode m_Body;

        public CefDomNode Head { get { return m_Head; } }
        public CefDomNode Body { get { return m_Body; } }

        public string GetCompleteUrl(string partialUrl)
        {
            return new Uri(new Uri(m_BaseUrl), partialUrl).ToString();
        }
    }

    public sealed partial class CefDomNode
    {
        private readonly Dictionary<string, string> m_Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<CefDomNode> m_Children = new List<CefDomNode>();
        private CefDomNode m_Parent;
        private CefDomNodeType m_NodeType;
        private string m_TagName;

        public CefDomNodeType NodeType { get { return m_NodeType; } }
        public string ElementTagName { get { return m_TagName; } }
        public bool HasChildren { get { return m_Children.Count > 0; } }
        public CefDomNode FirstChild { get { return HasChildren ? m_Children[0] : null; } }

        public CefDomNode NextSibling
        {
            get
            {
                int index = m_Parent == null ? -1 : m_Parent.m_Children.IndexOf(this);
                return index >= 0 && index + 1 < m_Parent.m_Children.Count ? m_Parent.m_Children[index + 1] : null;
            }
        }

        public bool HasAttribute(string name)
        {
            return m_Attributes.ContainsKey(name);
        }

        public string GetAttribute(string name)
        {
            string value;
            m_Attributes.TryGetValue(name, out value);
            return value;
        }
    }
}
