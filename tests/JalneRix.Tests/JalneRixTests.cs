/*
 * Tests JalneRix's CEF pieces without the WPF app. The tests register the store scheme factory and
 * load resource URLs, set up the render process handler and read the JavaScript objects it
 * exposes, and check that DockStoreApiClient sends dock calls over the named pipe. The scheme
 * factory and the local app list must be set before the browsers are created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using CEFBrowserProcess;
using IxneVia.BL.Communication;
using IxneVia.BL.Interfaces.Service;
using Xilium.CefGlue;
using Xunit;

namespace JalneRix.Tests
{
    // WPF does not load here: only JalneRix's plain types are used.
    public class JalneRixTests
    {
        /// <summary>
        /// Walks a dotted path from the frame's global object. For example,
        /// "JalneRix.apps.installApp" reads JalneRix, then apps, then installApp.
        /// </summary>
        static CefV8Value get(CefBrowser browser, string path)
        {
            CefV8Value value = browser.GetMainFrame().V8Context.GetGlobal();
            foreach (string name in path.Split('.'))
            {
                value = value.GetValue(name);
            }
            return value;
        }

        /// <summary>
        /// Records the HTTP status of every finished load. Each handler it returns shares the same
        /// list.
        /// </summary>
        class StatusClient : CefClient
        {
            internal readonly List<int> Statuses = new List<int>();

            class StatusHandler : CefLoadHandler
            {
                internal List<int> Statuses;

                protected override void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
                {
                    Statuses.Add(httpStatusCode);
                }
            }

            protected override CefLoadHandler GetLoadHandler()
            {
                return new StatusHandler { Statuses = Statuses };
            }
        }

        [Fact]
        public void StoreResourceUrlsServeTheIconOfAnInstalledAppOnly()
        {
            // the registration App.initCEF makes
            CefRuntime.RegisterSchemeHandlerFactory("jalnerix-resource", null, (CefSchemeHandlerFactory)Activator.CreateInstance(
                typeof(DockStoreApiClient).Assembly.GetType("JalneRix.Web.StoreSchemeHandlerFactory"), true));
            // Only "app-uid" is a local app, and a temp file serves as its icon so that the path
            // exists on disk.
            AppsManager.Instance.SetLocalApps(new[] { new LocalAppData { UID = "app-uid", IconPathOnDisk = Path.GetTempFileName() } });
            StatusClient client = new StatusClient();

            CefBrowserHost.CreateBrowser(CefWindowInfo.Create(), client, new CefBrowserSettings(), "jalnerix-resource://app/app-uid/icon", null);
            CefBrowserHost.CreateBrowser(CefWindowInfo.Create(), client, new CefBrowserSettings(), "jalnerix-resource://app/other-uid/icon", null);

            // The known app's icon loads with 200, and the unknown uid finishes with status 0, in
            // creation order.
            Assert.Equal(new[] { 200, 0 }, client.Statuses);
        }

        [Fact]
        public void TheStorePageGetsTheStoreApiThatAppRegisters()
        {
            // the renderer arguments App.initCEF passes
            IxneviaCefApp app = new IxneviaCefApp();
            // The -owapi argument carries the assembly-qualified name of IStoreAPI, which the
            // handler uses to build the JalneRix object.
            app.InitRenderProcessHandler(new[] { "-owapi=" + typeof(IStoreAPI).AssemblyQualifiedName, "--in-process-gpu" });
            CefBrowser browser = CefRenderHost.CreateBrowser(app, "jalnerix://files/index.html");

            Assert.True(get(browser, "JalneRix.apps.installApp").IsFunction);
            Assert.Equal("0.85.199.0", get(browser, "JalneRix.version").GetStringValue());
            Assert.True(get(browser, "JalneRix.onStoreShown.addListener").IsFunction);
        }

        [Fact]
        public void ADockCallArrivesAtTheDockAsAPipeMessage()
        {
            // This uses the fixed dock pipe name rather than a unique one, because the client
            // connects to that name.
            using (NamedPipeServerStream dock = new NamedPipeServerStream(Consts.k_IxneviaPipeName, PipeDirection.InOut, 1,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                DockStoreApiClient client = new DockStoreApiClient(null);
                client.Start();
                dock.WaitForConnection();
                object received = null;
                ManualResetEventSlim arrived = new ManualResetEventSlim();
                // ReadMessage blocks, so it runs on its own thread while the loop below keeps
                // calling.
                new Thread(() => { received = new NamedPipeConnection(dock).ReadMessage(); arrived.Set(); }).Start();

                // calls made before the client holds its connection are dropped, so it calls until one arrives
                for (int attempt = 0; attempt < 100 && !arrived.Wait(100); attempt++)
                {
                    client.DockAPI.installApp("app-uid", AppType.APP, 7);
                }

                Assert.True(arrived.IsSet);
                PipeMessageArgs call = Assert.IsType<PipeMessageArgs>(received);
                Assert.Equal("installApp", call.MethodName);
                // the store's APP is the dock's AppWebSite
                Assert.Equal(new object[] { "app-uid", AppType.AppWebSite, 7L }, call.Args);
                client.Stop();
            }
        }
    }
}
