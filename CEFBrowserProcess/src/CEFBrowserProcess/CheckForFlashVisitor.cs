/*
 * Scans a page's DOM for an object or embed element whose type attribute is the shockwave-flash
 * MIME type below. On the first match it sends a FoundFlashResult message to the browser process.
 * The walk is depth-first from the body and stops at the first hit. Nothing is sent when there is
 * no match or when any step throws, so the browser side only ever receives positive results.
 */
using System;
using Xilium.CefGlue;

namespace CEFBrowserProcess
{
    public class CheckForFlashVisitor : CefDomVisitor
    {
        CefBrowser m_Browser;
        public CheckForFlashVisitor(CefBrowser browser)
        {
            m_Browser = browser;
        }

        /// <summary>
        /// Returns early when the body is missing or has no children. Every exception is swallowed,
        /// so a failure simply means no message is sent.
        /// </summary>
        protected override void Visit(CefDomDocument document)
        {
            try
            {
                if (document.Body == null)
                    return;

                if (!document.Body.HasChildren)
                    return;

                CefDomNode node = document.Body;

                if (FindFlashElementRecursive(node))
                {
                    CefProcessMessage msg = CefProcessMessage.Create("FoundFlashResult");
                    m_Browser.SendProcessMessage(CefProcessId.Browser, msg);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Tests the node itself first, then each child through FirstChild and NextSibling, and
        /// returns true as soon as any branch matches. Tag and type comparisons ignore case, so an
        /// EMBED tag with an upper-case type also matches.
        /// </summary>
        bool FindFlashElementRecursive(CefDomNode node)
        {
            if (node == null)
                return false;

            if (node.NodeType == CefDomNodeType.Element)
            {
                if (node.ElementTagName.Equals("object", StringComparison.OrdinalIgnoreCase) ||
                    node.ElementTagName.Equals("embed", StringComparison.OrdinalIgnoreCase))
                {
                    if (node.HasAttribute("type"))
                    {
                        string types = node.GetAttribute("type");

                        if (types.Equals("application/x-shockwave-flash", StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                }
            }

            if (node.HasChildren)
            {
                for (CefDomNode child = node.FirstChild; child != null; child = child.NextSibling)
                {
                    if (FindFlashElementRecursive(child))
                        return true;
                }
            }

            return false;
        }
    }

}
