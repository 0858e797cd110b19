/*
 * Looks among the direct children of the document head for a link element whose rel is icon or
 * shortcut icon. When one has an href, it resolves that href to a full URL and sends it to the
 * browser process as argument 0 of a FaviconResult message. When the head has children but none
 * qualifies, or an exception occurs, it sends a FaviconResult message with no arguments. When the
 * head is missing or empty, it sends no message at all.
 */
using System;
using Xilium.CefGlue;

namespace CEFBrowserProcess
{
    class FaviconVisitor : CefDomVisitor
    {
        CefBrowser m_Browser;
        public FaviconVisitor(CefBrowser browser)
        {
            m_Browser = browser;
        }

        protected override void Visit(CefDomDocument document)
        {
            try
            {
                if (document.Head == null)
                {
                    return;
                }

                if (!document.Head.HasChildren)
                {
                    return;
                }

                // Only direct children of the head are examined, and the first matching link that
                // has an href wins. A matching link without an href is skipped and the scan
                // continues. rel must equal one of the two values apart from case, so
                // "apple-touch-icon" or "icon shortcut" do not match.
                for (CefDomNode node = document.Head.FirstChild; node != null; node = node.NextSibling)
                {
                    if (node.NodeType == CefDomNodeType.Element &&
                        node.ElementTagName.Equals("link", StringComparison.OrdinalIgnoreCase) &&
                        node.HasAttribute("rel"))
                    {
                        string rel = node.GetAttribute("rel");

                        if (rel.Equals("icon", StringComparison.OrdinalIgnoreCase) ||
                            rel.Equals("shortcut icon", StringComparison.OrdinalIgnoreCase))
                        {
                            if (node.HasAttribute("href"))
                            {
                                string iconUrl = node.GetAttribute("href");

                                CefProcessMessage msg = CefProcessMessage.Create("FaviconResult");
                                // GetCompleteUrl resolves a relative href such as /favicon.ico
                                // against the document's own address.
                                string url = document.GetCompleteUrl(iconUrl);
                                msg.Arguments.SetString(0, url);
                                m_Browser.SendProcessMessage(CefProcessId.Browser, msg);

                                return;
                            }
                        }
                    }
                }

                // Reached when no child qualifies; the message without arguments tells the browser
                // that no icon was found.
                CefProcessMessage msg2 = CefProcessMessage.Create("FaviconResult");
                m_Browser.SendProcessMessage(CefProcessId.Browser, msg2);
            }
            catch (Exception)
            {
                // An error also produces the empty result, so the browser side still gets a reply.
                CefProcessMessage msg = CefProcessMessage.Create("FaviconResult");
                m_Browser.SendProcessMessage(CefProcessId.Browser, msg);
            }
        }
    }
}
