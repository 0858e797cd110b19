/*
 * Exercises the CEFBrowserProcess executable and its IxneviaCefApp render-process handler. The
 * tests cover which JavaScript objects a page gets for its URL's scheme and host, which objects
 * the -owapi arguments add, how page calls become FunctionCallback process messages with encoded
 * arguments, how bad calls fail, and how extra command-line switches are applied. The in-process
 * tests create a browser through CefRenderHost after InitRenderProcessHandler, walk the page's
 * global object by dotted path with get, and run its functions with call. The file also declares a
 * small ODKv2API interface whose parameter type refers to itself.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Xilium.CefGlue;
using Xunit;

// The render handler keeps its browsers in static tables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CEFBrowserProcess.Tests
{
    public class CEFBrowserProcessTests
    {
        /// <summary>
        /// Acts as a page function. It records the arguments of its latest call and returns true
        /// with no result and no exception, so the caller sees a successful call.
        /// </summary>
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
        /// Initialises a fresh app's render handler with the given command-line arguments, then
        /// creates a browser on the url through CefRenderHost.
        /// </summary>
        static CefBrowser open(string url, params string[] args)
        {
            IxneviaCefApp app = new IxneviaCefApp();
            app.InitRenderProcessHandler(args);
            return CefRenderHost.CreateBrowser(app, url);
        }

        /// <summary>
        /// Starts at the main frame's global object and reads each dot-separated name from the
        /// value before it. The result is whatever the last GetValue returns, which the tests check
        /// as undefined when a name is absent.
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
        /// Runs the function with no this-object. It returns the message of any exception the
        /// function raised, or null when it ran without one, and the tests compare that text with
        /// the handler's argument-check messages.
        /// </summary>
        static string call(CefBrowser browser, string path, params CefV8Value[] args)
        {
            CefV8Value function = get(browser, path);
            function.ExecuteFunction(null, args);
            return function.HasException ? function.GetException().Message : null;
        }

        /// <summary>
        /// Starts the built executable under mono with XDG_DATA_HOME set to the given folder, so
        /// whatever the process writes under its data folder lands in a directory made for this
        /// test. It waits for the process to exit and returns the exit code.
        /// </summary>
        static int run(string dataFolder, string args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CEFBrowserProcess.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false };
            info.EnvironmentVariables["XDG_DATA_HOME"] = dataFolder;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void StartsAsTheBrowserProcessOrRunsTheChild()
        {
            // With no arguments the process runs as the browser process, creates its cache folder
            // under Ixnevia and writes a crash log.
            string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Assert.Equal(0, run(data, ""));
            Assert.True(Directory.Exists(Path.Combine(data, "Ixnevia", "BrowserCache")));
            // Single requires exactly one crash log anywhere under the data folder, and that log
            // must contain the expected text.
            string log = Directory.GetFiles(data, "*BrowserCrash_*.log", SearchOption.AllDirectories).Single();
            Assert.Contains("Shouldn't have gotten this far", File.ReadAllText(log));
            Directory.Delete(data, true);

            string childData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // With --type=renderer the process runs as a child, exits with 0 and never creates the
            // data folder.
            Assert.Equal(0, run(childData, "--type=renderer -owapi=ODKv2API.TeamSpeak.IxneviaTeamspeak"));
            Assert.False(Directory.Exists(childData));
        }

        [Fact]
        public void OwapiRegistersATypeUnderItsInjectedName()
        {
            // Each -owapi value is a type name followed by its assembly. The checks expect a
            // method and an event's addListener for the first type and an object for the enum, and
            // nothing at all from the upper-case -OWAPI argument.
            CefBrowser browser = open("http://elsewhere.example/", "-owapi=ODKv2API.TeamSpeak.IxneviaTeamspeak, CEFBrowserProcess",
                "-owapi=ODKv2API.eStreamMouseCursor, CEFBrowserProcess", "-OWAPI=ODKv2API.IIxneviaLog, CEFBrowserProcess");
            Assert.True(get(browser, "IxneviaTeamspeak.connectToServer").IsFunction);
            Assert.True(get(browser, "IxneviaTeamspeak.onTextMessageReceived.addListener").IsFunction);
            Assert.True(get(browser, "StreamMouseCursor").IsObject);
            Assert.True(get(browser, "IIxneviaLog").IsUndefined);
        }

        [Theory]
        [InlineData("ixnevia://store/index.html", true, false)]
        [InlineData("https://games.vendor.example/", true, false)]
        [InlineData("http://games.vendor.example/", false, false)]
        [InlineData("promo://offer/", false, true)]
        [InlineData("http://elsewhere.example/", false, false)]
        public void PagesGetTheObjectsOfTheirSchemeAndHost(string url, bool ixnevia, bool promotions)
        {
            // Only the ixnevia scheme and the https form of the games host get the five objects;
            // the http form of that host does not, promo URLs get only IxneviaPromotions, and
            // every page gets ixneviacommon.
            CefV8Value global = open(url).GetMainFrame().V8Context.GetGlobal();
            foreach (string name in new[] { "ixnevia", "IxneviaExtensions", "IxneviaGamesStore", "_IxneviaMarketplace", "iWolf" })
            {
                Assert.Equal(ixnevia, global.HasValue(name));
            }
            Assert.Equal(promotions, global.HasValue("IxneviaPromotions"));
            Assert.True(global.HasValue("ixneviacommon"));
        }

        [Fact]
        public void InjectedObjectsCarryDefaultsMethodsEventsAndEnums()
        {
            // Injected objects carry property values, functions, events with addListener and
            // removeListener, and enums whose members read as their own names. The ITrees type,
            // taken from this test assembly, registers with its enum even though its TreeNode
            // parameter refers to itself.
            CefBrowser browser = open("ixnevia://store/", "-owapi=ODKv2API.ITrees, CEFBrowserProcess.Tests");
            Assert.Equal("0.85.199.0", get(browser, "ixnevia.version").GetStringValue());
            Assert.True(get(browser, "_IxneviaMarketplace.widgetState").IsUndefined);
            Assert.True(get(browser, "ixnevia.windows.close").IsFunction);
            Assert.True(get(browser, "IxneviaExtensions.onAppInstalled.removeListener").IsFunction);
            Assert.Equal("desktopOnly", get(browser, "ixnevia.streaming.enums.StreamMouseCursor.desktopOnly").GetStringValue());
            Assert.Equal("nv_nvenc", get(browser, "ixnevia.streaming.enums.eStreamEncoder.nv_nvenc").GetStringValue());
            Assert.Equal("leaf", get(browser, "ITrees.enums.eLeafKind.leaf").GetStringValue());
        }

        [Fact]
        public void ACallSendsAFunctionCallbackWithTypedArguments()
        {
            CefBrowser browser = open("ixnevia://store/");
            ScriptFunction page = new ScriptFunction();
            CefV8Value audio = CefV8Value.CreateObject(null), mic = CefV8Value.CreateObject(null);
            mic.SetValue("volume", CefV8Value.CreateInt(30));
            audio.SetValue("mic", mic);
            // Each call sends FunctionCallback with the object path, the method name and a list of
            // encoded arguments. Strings travel as "S_" plus the text, numbers and booleans as
            // native values, objects as "O_" plus JSON, and a function as a string that ends in
            // the GUID under which the renderer keeps it.
            call(browser, "IxneviaGamesStore.ExecuteAction", CefV8Value.CreateString("go"), CefV8Value.CreateDouble(2.5), CefV8Value.CreateFunction("done", page));
            // Numbers inside an object are written into the JSON as strings, so mic.volume 30
            // arrives as "30"; a null argument stays a null list entry.
            call(browser, "ixnevia.streaming.changeVolume", CefV8Value.CreateInt(1), audio, CefV8Value.CreateNull());
            call(browser, "iWolf.ForcePreloader", CefV8Value.CreateBool(true));
            // A renderer whose locale writes a decimal comma still sends the JSON's numbers with a point.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The culture is switched to one that writes a decimal comma for this single call and
            // restored right after, so later code runs under the original culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            mic.SetValue("volume", CefV8Value.CreateDouble(0.5));
            call(browser, "IxneviaGamesStore.ExecuteAction", CefV8Value.CreateString("go"), mic);
            CultureInfo.CurrentCulture = culture;

            var sent = CefRenderHost.GetSentMessages(browser);
            Assert.All(sent, m => Assert.Equal("FunctionCallback", m.Name));
            Assert.Equal(new[] { "IxneviaGamesStore", "ExecuteAction", "ixnevia.streaming", "changeVolume", "iWolf", "ForcePreloader", "IxneviaGamesStore", "ExecuteAction" },
                sent.SelectMany(m => new[] { m.Arguments.GetString(0), m.Arguments.GetString(1) }));
            // first and second are the encoded argument lists of the first two messages; the
            // expected array lines up with the reads listed after it.
            CefListValue first = sent[0].Arguments.GetList(2), second = sent[1].Arguments.GetList(2);
            Assert.Equal(new object[] { "S_go", 2.5, 1, "O_{\"mic\":{\"volume\":\"30\"}}", CefValueType.Null, true, "O_{\"volume\":\"0.5\"}" },
                new object[] { first.GetString(0), first.GetDouble(1), second.GetInt(0), second.GetString(1), second.GetValueType(2), sent[2].Arguments.GetList(2).GetBool(0),
                sent[3].Arguments.GetList(2).GetString(1) });

            // The function argument is kept for the browser process to call later.
            CefProcessMessage invoke = CefProcessMessage.Create("AsyncInvokeFunction");
            // Sends back the function argument's GUID, parsed after its two-character prefix, as
            // binary, together with one encoded string. The kept function then runs with the
            // decoded "ok".
            invoke.Arguments.SetBinary(0, CefBinaryValue.Create(Guid.Parse(first.GetString(2).Substring(2)).ToByteArray()));
            invoke.Arguments.SetList(1, CefListValue.Create());
            invoke.Arguments.GetList(1).SetString(0, "S_ok");
            Assert.True(CefRenderHost.DeliverProcessMessage(browser, invoke));
            Assert.Equal("ok", page.Arguments.Single().GetStringValue());
        }

        [Fact]
        public void WrongArgumentsThrowScriptExceptionsAndSendNothing()
        {
            CefBrowser browser = open("ixnevia://store/");
            CefV8Value audio = CefV8Value.CreateObject(null);
            audio.SetValue("mic", CefV8Value.CreateString("x"));
            // Each failed check raises a script exception with the text compared here, and
            // positions in these messages count from 1.
            Assert.Equal("The function requires 1 mandatory parameters and 1 optional parameters: String windowId, optional Callback callback. 0 parameters passed.",
                call(browser, "ixnevia.windows.close"));
            // A double is refused where an int is declared, even though the value is a number.
            Assert.Equal("Wrong parameter type in position 1. Should be int.", call(browser, "IxneviaGamesStore.AddGameDockButton", CefV8Value.CreateDouble(2.5)));
            Assert.Equal("Wrong parameter type in position 1. Should be a function.", call(browser, "ixnevia.settings.getCurrentIxneviaLanguage", CefV8Value.CreateString("x")));
            // Object arguments are checked against their declared structure. A string under mic
            // where StreamAudioOptions expects an object fails, and the message goes on after the
            // newline.
            Assert.StartsWith("Parameter in position 2 does not match required structure of StreamAudioOptions:\n",
                call(browser, "ixnevia.streaming.changeVolume", CefV8Value.CreateInt(1), audio, CefV8Value.CreateNull()));
            // None of the failed calls sent a message to the browser process.
            Assert.Empty(CefRenderHost.GetSentMessages(browser));
        }

        [Fact]
        public void ExtraParametersFollowTheCommandLineRules()
        {
            string[] extras = { "--off-screen-frame-rate=30", "--a=b=c", "--user-agent=Test", "--in-process-gpu", "-owapi=X", "-owapi=X", "plain" };
            CefCommandLine parent = CefCommandLine.Create(), child = CefCommandLine.Create();
            // The same extras are applied once with the parent's rules and once with the child
            // flag set.
            IxneviaCefApp.ApplyCefCommandLineParameters(parent, extras);
            IxneviaCefApp.ApplyCefCommandLineParameters(child, extras, true);
            // For the parent, off-screen-frame-rate reads 60 rather than the 30 passed, user-agent
            // keeps its value, and a switch given without a value reads as empty.
            Assert.Equal(new[] { "60", "Test", "" }, new[] { "off-screen-frame-rate", "user-agent", "in-process-gpu" }.Select(parent.GetSwitchValue));
            // The parent also gets disable-gpu-compositing, which was never passed.
            Assert.True(parent.HasSwitch("disable-gpu-compositing"));
            // A value that holds a second '=' does not produce a switch named a.
            Assert.False(parent.HasSwitch("a"));
            // The repeated -owapi=X ends up once among the plain arguments, and the word plain
            // does not.
            Assert.Equal(new[] { "-owapi=X" }, parent.GetArguments());
            // With the child flag, no switch is added and the frame rate passed is kept.
            Assert.False(child.HasSwitch("disable-gpu-compositing"));
            Assert.Equal("30", child.GetSwitchValue("off-screen-frame-rate"));
        }
    }
}

namespace ODKv2API
{
    /// <summary>
    /// The test expects each member under ITrees.enums as the string of its own name.
    /// </summary>
    public enum eLeafKind { bud, leaf }

    // A parameter type that refers to itself, as a tree's node does.
    public class TreeNode
    {
        public TreeNode parent { get; set; }
        public eLeafKind kind { get; set; }
    }

    /// <summary>
    /// Registered from this test assembly through the -owapi argument in
    /// InjectedObjectsCarryDefaultsMethodsEventsAndEnums.
    /// </summary>
    public interface ITrees
    {
        void plant(TreeNode node);
    }
}
