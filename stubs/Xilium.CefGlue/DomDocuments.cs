// Stand-in for the DOM that the CEF engine builds from a loaded page (no CefGlue type of its own):
// a host makes elements (attributes as name/value pairs, then children) and gives a frame its document.
namespace Xilium.CefGlue
{
    public static partial class CefRenderHost
    {
        public static CefDomNode CreateElement(string tagName, string[] attributes, params CefDomNode[] children)
        {
            return new CefDomNode(tagName, attributes, children);
        }

        public static void LoadDocument(CefFrame frame, string baseUrl, CefDomNode head, CefDomNode body)
        {
            frame.m_Document = new CefDomDocument(baseUrl, head, body);
        }
    }

    public sealed partial class CefDomDocument
    {
        internal CefDomDocument(string baseUrl, CefDomNode head, CefDomNode body)
        {
            m_BaseUrl = baseUrl;
            m_Head = head;
            m_Body = body;
        }
    }

    public sealed partial class CefDomNode
    {
        internal CefDomNode(string tagName, string[] attributes, CefDomNode[] children)
        {
            m_NodeType = CefDomNodeType.Element;
            m_TagName = tagName.ToUpperInvariant();
            for (int i = 0; attributes != null && i + 1 < attributes.Length; i += 2)
            {
                m_Attributes[attributes[i]] = attributes[i + 1];
            }
            foreach (CefDomNode child in children)
            {
                child.m_Parent = this;
                m_Children.Add(child);
            }
        }
    }
}
