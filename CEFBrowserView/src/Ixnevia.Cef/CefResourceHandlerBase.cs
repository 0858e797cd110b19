using System;
using System.IO;
using System.Web;
using Xilium.CefGlue;

namespace Ixnevia.Cef
{
    /// <summary>
    /// A resource handler whose ProcessRequest fills m_responseData and m_mimeType and then calls
    /// callback.Continue(); the data is then served whole with status 200.
    /// </summary>
    public abstract class CefResourceHandlerBase : CefResourceHandler
    {
        protected static int m_requestNo;

        protected string m_Url;
        protected string m_mimeType;
        protected byte[] m_responseData;
        private int m_readOffset;

        /// <summary>
        /// Sets m_mimeType from the extension of the request's path, for example "text/html" for
        /// "/files/index.html".
        /// </summary>
        protected void getMimeType(CefRequest request)
        {
            m_mimeType = MimeMapping.GetMimeMapping(new Uri(request.Url).AbsolutePath);
        }

        protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl)
        {
            response.MimeType = m_mimeType;
            response.Status = 200;
            response.StatusText = "OK";
            responseLength = m_responseData == null ? 0 : m_responseData.Length;
            redirectUrl = null;
        }

        protected override bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
        {
            bytesRead = m_responseData == null ? 0 : Math.Min(bytesToRead, m_responseData.Length - m_readOffset);
            if (bytesRead <= 0)
            {
                bytesRead = 0;
                return false;
            }

            response.Write(m_responseData, m_readOffset, bytesRead);
            m_readOffset += bytesRead;
            return true;
        }
    }
}
