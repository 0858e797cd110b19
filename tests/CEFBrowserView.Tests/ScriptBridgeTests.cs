/*
 * Checks the bridge between a page and ODKv2APIHelper objects. A renderer with IShopAPI injected
 * under its InjectedName Shop sends FunctionCallback messages, and the Host passes them to the
 * helpers through ProcessMessageReceived, where a helper's method runs with the arguments
 * converted to its parameter types. Results travel back the other way: a JSFunctionDescriptor
 * invokes the page's callback, and InvokeEvent and SetProperty reach the page's listeners and
 * properties. ShopItemsAPI shares the Shop root but names itself items, so calls and events are
 * routed by object path.
 */
using System;
using System.Linq;
using CEFBrowserProcess;
using Ixnevia.Cef;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.Web;
using ODKv2API;
using Xilium.CefGlue;
using Xunit;

// The render handler keeps its browsers in static tables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CEFBrowserView.Tests
{
    public enum eShelf { Top, Bottom }

    public class Box
    {
        public int size { get; set; }
    }

    [InjectedName("Shop")]
    public interface IShopAPI
    {
        IShopItemsAPI items { get; }
        void buy(string uid, double count, eShelf shelf, Box box, string[] tags, bool gift, JSFunctionDescriptor callback);
        void remove(string uid);
        event EventHandler onOpened;
    }

    public interface IShopItemsAPI
    {
        int stock { get; }
        void remove(string uid, JSFunctionDescriptor callback = null);
        event EventHandler onRemoved;
    }

    public class ScriptBridgeTests
    {
        /// <summary>
        /// Serves as both the view and the API host for the helpers; Browser is the renderer
        /// browser whose sent messages Deliver passes on.
        /// </summary>
        class Host : IBrowserView, IODKv2APIHost
        {
            public CefBrowser Browser { get; set; }
            public object ParentWindow { get { return null; } }
            public event Action<CefProcessMessage> ProcessMessageReceived;

            // What the view's client does with the renderer's messages.
            public void Deliver()
            {
                // Works on a copy of the sent messages, so any message added while the handlers
                // run is not picked up by this loop.
                foreach (CefProcessMessage message in CefRenderHost.GetSentMessages(Browser).ToList())
                {
                    ProcessMessageReceived(message);
                }
            }
        }

        /// <summary>
        /// Records buy's arguments, with the box reduced to its size and the tags joined by commas,
        /// then answers the page's callback with a status object and 7.
        /// </summary>
        class ShopAPI : ODKv2APIHelper<object>
        {
            public object[] Bought;
            public string Removed;
            public ShopAPI(Host host) : base(host, "Shop") { }

            public void buy(string uid, double count, eShelf shelf, Box box, string[] tags, bool gift, JSFunctionDescriptor callback)
            {
                Bought = new object[] { uid, count, shelf, box.size, string.Join(",", tags), gift };
                callback.Invoke(new { status = "success" }, 7);
            }

            public void remove(string uid) { Removed = uid; }
        }

        class ShopItemsAPI : ODKv2APIHelper<object>
        {
            public object[] Removed;
            public ShopItemsAPI(Host host) : base(host, "Shop") { }
            /// <summary>
            /// Makes this helper answer for Shop.items rather than for Shop itself.
            /// </summary>
            protected override string Name { get { return "items"; } }
            // Declared as the product's classes do: the default is on the interface only.
            public void remove(string uid, JSFunctionDescriptor callback) { Removed = new object[] { uid, callback }; }
        }

        class ScriptFunction : CefV8Handler
        {
            public CefV8Value[] Arguments;

            protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
            {
                Arguments = arguments;
                returnValue = null;
                exception = null;
                return true;
            }
        }

        /// <summary>
        /// Injects IShopAPI by its assembly-qualified name, so the page gets it under the name Shop
        /// from its attribute, with the nested items object.
        /// </summary>
        static Host open()
        {
            IxneviaCefApp app = new IxneviaCefApp();
            app.InitRenderProcessHandler(new[] { "-owapi=" + typeof(IShopAPI).AssemblyQualifiedName });
            return new Host { Browser = CefRenderHost.CreateBrowser(app, "http://shop.example/") };
        }

        static CefV8Value get(Host host, string path)
        {
            CefV8Value value = host.Browser.GetMainFrame().V8Context.GetGlobal();
            foreach (string name in path.Split('.'))
            {
                value = value.GetValue(name);
            }
            return value;
        }

        [Fact]
        public void APageCallReachesTheMethodWithTypedArgumentsAndItsCallbackRunsInThePage()
        {
            Host host = open();
            ShopAPI shop = new ShopAPI(host);
            ScriptFunction page = new ScriptFunction();
            CefV8Value box = CefV8Value.CreateObject(null), tags = CefV8Value.CreateArray(2);
            box.SetValue("size", CefV8Value.CreateInt(3));
            tags.SetValue(0, CefV8Value.CreateString("a"));
            tags.SetValue(1, CefV8Value.CreateString("b"));

            get(host, "Shop.buy").ExecuteFunction(null, new[] { CefV8Value.CreateString("u1"), CefV8Value.CreateInt(2), CefV8Value.CreateString("Bottom"),
                box, tags, CefV8Value.CreateBool(true), CefV8Value.CreateFunction("done", page) });
            // The call only sends a message, so Deliver has to run before the checks.
            host.Deliver();

            // The int 2 arrives as the double count, "Bottom" as eShelf.Bottom, the box as a Box
            // with size 3 and the array as a string[].
            Assert.Equal(new object[] { "u1", 2.0, eShelf.Bottom, 3, "a,b", true }, shop.Bought);
            // The callback's two arguments reach the page as an object with status and the int 7.
            Assert.Equal("success", page.Arguments[0].GetValue("status").GetStringValue());
            Assert.Equal(7, page.Arguments[1].GetIntValue());
        }

        [Fact]
        public void CallsEventsAndPropertiesFollowEachObjectsPath()
        {
            Host host = open();
            ShopAPI shop = new ShopAPI(host);
            ShopItemsAPI items = new ShopItemsAPI(host);
            ScriptFunction opened = new ScriptFunction(), removed = new ScriptFunction();
            get(host, "Shop.onOpened.addListener").ExecuteFunction(null, new[] { CefV8Value.CreateFunction("opened", opened) });
            get(host, "Shop.items.onRemoved.addListener").ExecuteFunction(null, new[] { CefV8Value.CreateFunction("removed", removed) });

            // Only the object at the call's path runs it; a missing optional argument is passed as null.
            get(host, "Shop.items.remove").ExecuteFunction(null, new[] { CefV8Value.CreateString("u9") });
            host.Deliver();
            Assert.Equal(new object[] { "u9", null }, items.Removed);
            Assert.Null(shop.Removed);

            // The last argument is the path below the helper's root: empty for Shop itself, or
            // items, which lets ShopAPI raise Shop.items.onRemoved.
            shop.InvokeEvent("onOpened", "now", "");
            shop.InvokeEvent("onRemoved", new { uid = "u9" }, "items");
            // SetProperty on the items helper sets Shop.items.stock in the page.
            items.SetProperty("stock", 5);
            Assert.Equal("now", opened.Arguments.Single().GetStringValue());
            Assert.Equal("u9", removed.Arguments.Single().GetValue("uid").GetStringValue());
            Assert.Equal(5, get(host, "Shop.items.stock").GetIntValue());
        }
    }
}
