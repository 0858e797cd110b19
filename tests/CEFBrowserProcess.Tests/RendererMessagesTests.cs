/*
 * Drives the render-process side of IxneviaCefApp by delivering the process messages the browser
 * process would send, then checks what the page sees and which messages it sends back. The send
 * helper builds each message from plain values. Page functions are CefV8Handler objects that
 * record every call. The kept helper reads the GUID that the renderer gave the function in the
 * latest page call, which AsyncInvokeFunction and GetServiceCallback then use to name it. The
 * service tests load the ScriptService class from this assembly's file and call it through the
 * object the page receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.BL.Interfaces.ODKv2;
using Newtonsoft.Json;
using Xilium.CefGlue;
using Xunit;
using static Xilium.CefGlue.CefRenderHost;
using static Xilium.CefGlue.CefV8Value;

namespace CEFBrowserProcess.Tests
{
    public class RendererMessagesTests
    {
        /// <summary>
        /// Records every call's arguments in order, so a test can count the calls and read them.
        /// Each call returns true with no result and no exception.
        /// </summary>
        class Page : CefV8Handler
        {
            public List<CefV8Value[]> Calls = new List<CefV8Value[]>();

            protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
            {
                Calls.Add(arguments);
                returnValue = null;
                exception = null;
                return true;
            }
        }

        static CefBrowser open(string url)
        {
            IxneviaCefApp app = new IxneviaCefApp();
            app.InitRenderProcessHandler(new string[0]);
            return CreateBrowser(app, url);
        }

        /// <summary>
        /// Accepts either a V8 value or a frame; for a frame it starts at the global object. Any
        /// other root type fails the cast and throws.
        /// </summary>
        static CefV8Value get(object root, string path)
        {
            CefV8Value value = root as CefV8Value ?? ((CefFrame)root).V8Context.GetGlobal();
            foreach (string name in path.Split('.'))
            {
                value = value.GetValue(name);
            }
            return value;
        }

        static string call(CefV8Value function, params CefV8Value[] args)
        {
            function.ExecuteFunction(null, args);
            return function.HasException ? function.GetException().Message : null;
        }

        static CefV8Value fn(Page page)
        {
            return CreateFunction("f", page);
        }

        /// <summary>
        /// Writes each value at its own index using the setter for its runtime type. A Guid goes in
        /// as its bytes, an object[] becomes a nested list filled the same way, and null or any
        /// other type becomes a null entry. For example { "h", 1 } sets index 0 to the string and
        /// index 1 to the int.
        /// </summary>
        static CefListValue fill(CefListValue list, object[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                switch (values[i])
                {
                    case string s: list.SetString(i, s); break;
                    case int n: list.SetInt(i, n); break;
                    case double d: list.SetDouble(i, d); break;
                    case bool b: list.SetBool(i, b); break;
                    case Guid g: list.SetBinary(i, CefBinaryValue.Create(g.ToByteArray())); break;
                    case object[] items: list.SetList(i, fill(CefListValue.Create(), items)); break;
                    default: list.SetNull(i); break;
                }
            }
            return list;
        }

        /// <summary>
        /// Returns what DeliverProcessMessage reports, which is false for a message name the
        /// renderer does not handle, as NoSuchMessage shows.
        /// </summary>
        static bool send(CefBrowser browser, string name, params object[] args)
        {
            CefProcessMessage message = CefProcessMessage.Create(name);
            fill(message.Arguments, args);
            return DeliverProcessMessage(browser, message);
        }

        // The GUID that the page's last call gave its function argument.
        static Guid kept(CefBrowser browser)
        {
            // Index 2 holds the encoded arguments. The function is taken to be the last of them,
            // and its text has a two-character prefix before the GUID.
            CefListValue args = GetSentMessages(browser).Last().Arguments.GetList(2);
            return Guid.Parse(args.GetString(args.Count - 1).Substring(2));
        }

        /// <summary>
        /// Splits the mixed arguments by type: the strings, in order, are passed as the attributes
        /// and the DOM nodes as the children.
        /// </summary>
        static CefDomNode el(string tagName, params object[] attributesThenChildren)
        {
            return CreateElement(tagName, attributesThenChildren.OfType<string>().ToArray(), attributesThenChildren.OfType<CefDomNode>().ToArray());
        }

        [Fact]
        public void SetPropertyCreateObjectAndSetCustomMethodWorkOnTheMainFramesPaths()
        {
            CefBrowser browser = open("ixnevia://store/");
            CefFrame main = browser.GetMainFrame();
            // SetProperty writes at a path under the main frame, decoding "S_" as text, "O_" as
            // JSON that becomes nested objects, and native doubles and booleans as they are.
            send(browser, "SetProperty", "iWolf.a", "S_open");
            send(browser, "SetProperty", "ixnevia.windows.b", "O_{\"c\":{\"d\":3}}");
            send(browser, "SetProperty", "iWolf.e", 0.5);
            send(browser, "SetProperty", "iWolf.f", true);
            send(browser, "SetProperty", "iWolf.g", new object[] { "h", 1 });
            // Inside a list, the plain string keeps its text while the int entry reads as null.
            Assert.Equal(new object[] { "open", 3, 0.5, true, "h", true }, new object[] { get(main, "iWolf.a").GetStringValue(), get(main, "ixnevia.windows.b.c.d").GetIntValue(),
                get(main, "iWolf.e").GetDoubleValue(), get(main, "iWolf.f").GetBoolValue(), get(main, "iWolf.g").GetValue(0).GetStringValue(), get(main, "iWolf.g").GetValue(1).IsNull });

            // CreateObject builds an object at a new path. SetCustomMethod then adds a function
            // there whose call sends FunctionCallback with that path and the method name.
            Assert.True(send(browser, "CreateObject", "shop.cart"));
            send(browser, "SetCustomMethod", "shop.cart.checkout");
            call(get(main, "shop.cart.checkout"));
            CefProcessMessage sent = GetSentMessages(browser).Single();
            Assert.Equal(new object[] { "FunctionCallback", "shop.cart", "checkout" }, new object[] { sent.Name, sent.Arguments.GetString(0), sent.Arguments.GetString(1) });
            Assert.False(send(browser, "NoSuchMessage"));
        }

        [Fact]
        public void ExecuteJavascriptRunsInTheMainOrTheNamedFrame()
        {
            CefBrowser browser = open("ixnevia://store/");
            CefFrame side = CreateFrame(browser.GetMainFrame(), "side", "ixnevia://store/side.html");
            // With only a script, ExecuteJavascript runs it in the main frame; a second argument
            // names the frame to use instead.
            send(browser, "ExecuteJavascript", "main()");
            send(browser, "ExecuteJavascript", "side()", "side");
            Assert.Equal(new[] { "main()" }, GetExecutedScripts(browser.GetMainFrame()));
            Assert.Equal(new[] { "side()" }, GetExecutedScripts(side));
        }

        [Fact]
        public void AsyncInvokeFunctionCallsTheKeptFunctionInItsFrameWithConvertedArguments()
        {
            CefBrowser browser = open("ixnevia://store/");
            CefFrame side = CreateFrame(browser.GetMainFrame(), "side", "ixnevia://store/side.html");
            Page page = new Page();
            // The function passed in the side frame is kept under a GUID, and AsyncInvokeFunction
            // later runs it there.
            call(get(side, "ixnevia.settings.getCurrentIxneviaLanguage"), fn(page));
            send(browser, "AsyncInvokeFunction", kept(browser), new object[] { "S_en", "O_{\"a\":[1,{\"b\":\"c\"}],\"t\":1700000000000}", 7, 2.5, false, null, new object[] { "x", 3 } });
            CefV8Value[] args = page.Calls.Single();
            // JSON numbers that fit an int read as ints, while t, too large for an int, reads as a
            // double; the native null reads as null, and inside the list the int again reads as
            // null.
            Assert.Equal(new object[] { "en", 1, "c", 1700000000000.0, 7, 2.5, false, true, "x", true }, new object[] { args[0].GetStringValue(), get(args[1], "a").GetValue(0).GetIntValue(),
                get(args[1], "a").GetValue(1).GetValue("b").GetStringValue(), get(args[1], "t").GetDoubleValue(), args[2].GetIntValue(), args[3].GetDoubleValue(), args[4].GetBoolValue(), args[5].IsNull,
                args[6].GetValue(0).GetStringValue(), args[6].GetValue(1).IsNull });
        }

        [Fact]
        public void InvokeEventReachesTheListenersStillAdded()
        {
            CefBrowser browser = open("ixnevia://store/");
            CefV8Value onAppInstalled = get(browser.GetMainFrame(), "IxneviaExtensions.onAppInstalled");
            Page stays = new Page(), removed = new Page();
            CefV8Value removedFunction = fn(removed);
            call(onAppInstalled.GetValue("addListener"), fn(stays));
            call(onAppInstalled.GetValue("addListener"), removedFunction);
            // Removing the second listener by the same function value leaves only the first
            // listener, which InvokeEvent calls with the decoded arguments.
            call(onAppInstalled.GetValue("removeListener"), removedFunction);
            send(browser, "InvokeEvent", "IxneviaExtensions.onAppInstalled", new object[] { "S_app1", 2 });
            Assert.Equal(new object[] { "app1", 2 }, new object[] { stays.Calls.Single()[0].GetStringValue(), stays.Calls.Single()[1].GetIntValue() });
            Assert.Empty(removed.Calls);
        }

        [Fact]
        public void DomVisitorsReportTheHeadsFirstIconAndFlashInTheBodyOfTheGivenFrame()
        {
            CefBrowser browser = open("http://elsewhere.example/shop/index.html");
            CefFrame main = browser.GetMainFrame(), game = CreateFrame(main, "game", "http://elsewhere.example/game.html");
            // The main frame's head has two icon links and a Flash embed; the game frame hides its
            // embed two divs deep in the body, with tag and type in different letter case.
            LoadDocument(main, main.Url, el("head", el("link", "rel", "Shortcut Icon", "href", "/fav.ico"), el("link", "rel", "icon", "href", "b.ico"),
                el("embed", "type", "application/x-shockwave-flash")), el("body"));
            LoadDocument(game, game.Url, el("head"), el("body", el("p"), el("div", el("div", el("EMBED", "type", "Application/X-Shockwave-Flash")))));
            send(browser, "LookForFavicon");
            // Only one FoundFlashResult comes back: Flash in the main frame's head is not
            // reported, 999 names no frame, and of the two requests that name the game frame a
            // single one yields a result.
            send(browser, "CheckForFlash", (int)main.Identifier);
            send(browser, "CheckForFlash", 999);
            send(browser, "CheckForFlash", game.Identifier.ToString());
            send(browser, "CheckForFlash", (int)game.Identifier);
            // After this reload the head holds a stylesheet and an icon link with no href, and the
            // only link with an href sits in the body, so the next FaviconResult has no arguments.
            LoadDocument(main, main.Url, el("head", el("link", "rel", "stylesheet", "href", "a.css"), el("link", "rel", "icon")), el("body", el("link", "rel", "icon", "href", "c.ico")));
            send(browser, "LookForFavicon");
            IList<CefProcessMessage> sent = GetSentMessages(browser);
            Assert.Equal(new[] { "FaviconResult", "FoundFlashResult", "FaviconResult" }, sent.Select(m => m.Name));
            Assert.Equal("http://elsewhere.example/fav.ico", sent[0].Arguments.GetString(0));
            Assert.Equal(0, sent[2].Arguments.Count);
        }

        [Fact]
        public void APermissionTheBrowserLacksOnlyWarnsOnce()
        {
            CefBrowser browser = open("ixnevia://store/");
            CefFrame main = browser.GetMainFrame();
            // Grants only Hotkeys, sent as the enum's integer value.
            send(browser, "Permissions", (int)Permissions.Hotkeys);
            // Using a function or property that needs a permission the page lacks writes a
            // console.warn script into the main frame, but only on the first use of that name. The
            // three calls still send their three messages.
            call(get(main, "ixnevia.utils.placeOnClipboard"), CreateString("a"));
            call(get(main, "ixnevia.utils.placeOnClipboard"), CreateString("b"));
            call(get(main, "ixnevia.settings.getHotKey"), CreateString("f"), fn(new Page()));
            Assert.True(get(main, "ixnevia.streaming").IsObject);
            get(main, "ixnevia.streaming");
            Assert.Equal(3, GetSentMessages(browser).Count);
            Assert.Equal(new[] { "console.warn(\"The function ixnevia.utils.placeOnClipboard requires the Clipboard permission.\");",
                "console.warn(\"The property 'ixnevia.streaming' requires the Streaming permission.\");" }, GetExecutedScripts(main));
        }

        static CefV8Value getService(int hwnd)
        {
            CefBrowser browser = open("ixnevia://store/");
            Page page = new Page();
            call(get(browser.GetMainFrame(), "IxneviaExtensions.getService"), CreateString("svc"), fn(page));
            // The JSON names ScriptService's full type name, its assembly file and the window
            // handle; class is written @class because it is a C# keyword.
            string json = JsonConvert.SerializeObject(new { @class = typeof(ScriptService).FullName, file = typeof(ScriptService).Assembly.Location, hwnd });
            send(browser, "GetServiceCallback", kept(browser), new object[] { "S_svc", "S_" + json });
            // The page function's first argument carries status success and, under the requested
            // name svc, the service object that this method returns.
            CefV8Value result = page.Calls.Single()[0];
            Assert.Equal("success", result.GetValue("status").GetStringValue());
            return result.GetValue("svc");
        }

        // Store's arguments, one of them replaced.
        static CefV8Value[] storeArgs(Page done, int index = 0, CefV8Value replacement = null)
        {
            CefV8Value items = CreateArray(2);
            items.SetValue(0, CreateInt(1));
            items.SetValue(1, CreateString("a"));
            CefV8Value[] args = { CreateString("t"), CreateInt(3), CreateDouble(0.5), CreateBool(true), items, fn(done) };
            // Only the argument at index changes; with no replacement the list stays as built, so
            // the defaults give a valid call.
            args[index] = replacement ?? args[index];
            return args;
        }

        [Fact]
        public void GetServiceCallbackGivesThePageAWorkingServiceObject()
        {
            CefV8Value service = getService(42);
            Page done = new Page(), changed = new Page();
            call(get(service, "Changed.addListener"), fn(changed));
            // Store returns to the page without an exception; the page functions' calls are
            // checked only after DoMessageLoopWork has run.
            Assert.Null(call(service.GetValue("Store"), storeArgs(done)));
            CefRuntime.DoMessageLoopWork();
            // The handle 42 from the JSON reaches the ScriptService(int) constructor as Window.
            Assert.Equal(42, ScriptService.s_Created.Window);
            // The JavaScript array arrives as an object[] holding an int and a string.
            Assert.Equal(new object[] { "t", 3, 0.5, true, new object[] { 1, "a" } }, ScriptService.s_Created.Received);
            // done gets the text and count joined, "t" and 3 giving "t3", and the Changed event
            // reaches its page listener with the item count 2.
            Assert.Equal("t3", done.Calls.Single()[0].GetStringValue());
            Assert.Equal(2, changed.Calls.Single()[0].GetIntValue());

            // A collection's indexer is no property that the page can read.
            Page listed = new Page();
            call(service.GetValue("List"), fn(listed));
            // Only Count comes through on the page object for the one-entry list.
            Assert.Equal(1, listed.Calls.Single()[0].GetValue("Count").GetIntValue());
        }

        [Fact]
        public void ServiceCallsWithWrongArgumentsThrowAndDoNotRun()
        {
            CefV8Value service = getService(0), store = service.GetValue("Store");
            Page done = new Page();
            // Argument count and types are checked before the service runs, with positions counted
            // from 1; an int for the double ratio and a function for the string are both refused.
            Assert.Equal("Mismatching number of parameters. 6 parameters required. 1 given.", call(store, CreateString("t")));
            Assert.Equal("Wrong parameter type in position 3. Should be double.", call(store, storeArgs(done, 2, CreateInt(1))));
            Assert.Equal("Wrong parameter type in position 1. Should be String.", call(store, storeArgs(done, 0, fn(done))));
            // A method whose callback parameter is an EventHandler cannot be called from the page.
            Assert.Equal("unsupported .NET callback format.", call(service.GetValue("Watch"), fn(done)));
            // getService(0) created a fresh instance with Window 0, and none of the refused calls
            // reached Store.
            Assert.Equal(0, ScriptService.s_Created.Window);
            Assert.Null(ScriptService.s_Created.Received);
            Assert.Empty(done.Calls);
        }
    }
}
