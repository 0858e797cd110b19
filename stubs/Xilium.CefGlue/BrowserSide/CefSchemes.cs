// Stand-in for CefGlue's requests, resource handlers and scheme handler factories, and the
// runtime's scheme and cross-origin registrations: a registered factory's handler serves a load of
// its scheme, its response status read once its callback was continued.
using System;
using System.Collections.Generic;
using System.IO;

namespace Xilium.CefGlue
{
    public static partial class CefRuntime
    {
        private static readonly Dictionary<string, CefSchemeHandlerFactory> s_SchemeHandlerFactories = new Dictionary<string, CefSchemeHandlerFactory>();

        /// <summary>
        /// A null domain serves every host of the scheme.
        /// </summary>
        public static bool RegisterSchemeHandlerFactory(string schemeName, string domainName, CefSchemeHandlerFactory factory)
        {
            lock (s_SchemeHandlerFactories)
            {
                s_SchemeHandlerFactories[(schemeName + "://" + domainName).ToLowerInvariant()] = factory;
            }
            return true;
        }

        public static bool AddCrossOriginWhitelistEntry(string sourceOrigin, string targetProtocol, string targetDomain, bool allowTargetSubdomains)
        {
            return true;
        }

        /// <summary>
        /// Returns the response status; 0 when no handler answered.
        /// </summary>
        internal static int ServeRequest(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            Uri uri;
            CefSchemeHandlerFactory factory = null;
            if (Uri.TryCreate(request.Url, UriKind.Absolute, out uri))
            {
                lock (s_SchemeHandlerFactories)
                {
                    if (!s_SchemeHandlerFactories.TryGetValue((uri.Scheme + "://" + uri.Host).ToLowerInvariant(), out factory))
                    {
                        s_SchemeHandlerFactories.TryGetValue(uri.Scheme + "://", out factory);
                    }
                }
            }

            CefResourceHandler handler = factory == null ? null : factory.Create(browser, frame, uri.Scheme, request);
            CefCallback callback = new CefCallback();
            if (handler == null || !handler.ProcessRequest(request, callback) || !callback.m_Continued)
            {
                return 0;
            }

            CefResponse response = new CefResponse();
            long length;
            string redirectUrl;
            handler.GetResponseHeaders(response, out length, out redirectUrl);
            return response.Status;
        }
    }

    public sealed partial class CefSettings
    {
        public bool WindowlessRenderingEnabled { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public string BrowserSubprocessPath { get; set; }
    }

    public enum CefResourceType
    {
        MainFrame,
        SubFrame,
        Image
    }

    public sealed class CefRequest
    {
        internal CefRequest(string url, CefResourceType resourceType)
        {
            Url = url;
            ResourceType = resourceType;
        }

        public string Url { get; set; }
        public CefResourceType ResourceType { get; private set; }
    }

    public sealed class CefResponse
    {
        public string MimeType { get; set; }
        public int Status { get; set; }
        public string StatusText { get; set; }
    }

    public sealed class CefCallback
    {
        internal bool m_Continued;

        internal CefCallback()
        {
        }

        public void Continue()
        {
            m_Continued = true;
        }
    }

    public abstract partial class CefResourceHandler
    {
        /// <summary>
        /// True takes the request; its data is read once callback.Continue() was called.
        /// </summary>
        protected internal abstract bool ProcessRequest(CefRequest request, CefCallback callback);

        protected internal abstract void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl);

        /// <summary>
        /// Writes up to bytesToRead bytes to the stream; false when there is no more.
        /// </summary>
        protected internal abstract bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback);
    }

    public abstract partial class CefSchemeHandlerFactory
    {
        protected internal abstract CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request);
    }
}
