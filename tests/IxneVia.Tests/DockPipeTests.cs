/*
 * Tests a named-pipe client against a raw server stream that stands in for the dock end. Each test
 * makes a uniquely named server pipe, starts the client, waits for it to connect, and then wraps
 * the server stream in a NamedPipeConnection to push or read messages. The tests check three
 * things: a proxied call is sent as a PipeMessageArgs instead of running the target, pushed
 * messages reach the handlers in order before Disconnected fires, and a stopped client raises
 * nothing. Handlers are attached before Start so that no early message or event is missed.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using IxneVia.BL.Communication;
using Xunit;

namespace IxneVia.Tests
{
    public interface IDockCalls
    {
        void installApp(string uid, int appType, long callbackId = 0);
    }

    public class DockCalls : MarshalByRefObject, IDockCalls
    {
        /// <summary>
        /// This is set only by the method body, so it stays false while the proxy forwards calls.
        /// It is static, so it is shared by every instance in the test process.
        /// </summary>
        public static bool s_BodyRan;

        public void installApp(string uid, int appType, long callbackId = 0)
        {
            s_BodyRan = true;
        }
    }

    public class RecordingClient : NamedPipeClient
    {
        public readonly List<string> Log = new List<string>();

        public RecordingClient(string pipeName) : base(pipeName)
        {
        }

        /// <summary>
        /// The message is logged before it is passed to the base class, so each "receive" entry
        /// comes before the "server" entry that the ServerMessage handler writes for the same
        /// message.
        /// </summary>
        protected override void OnReceiveMessage(NamedPipeConnection connection, object message)
        {
            lock (Log) Log.Add("receive " + describe(message));
            base.OnReceiveMessage(connection, message);
        }

        /// <summary>
        /// A string is returned as it is. A call becomes "name(arg,arg)": for example,
        /// onAppInstallationProgressChanged with { "uid1", 40 } gives
        /// "onAppInstallationProgressChanged(uid1,40)". Any other type fails the string cast.
        /// </summary>
        public static string describe(object message)
        {
            PipeMessageArgs call = message as PipeMessageArgs;
            return call == null ? (string)message : call.MethodName + "(" + string.Join(",", call.Args) + ")";
        }
    }

    public class DockPipeTests
    {
        private static NamedPipeServerStream newServer(out string name)
        {
            // The "N" format gives 32 hex digits with no dashes, so each test gets its own pipe
            // name.
            name = "IxneViaTests_" + Guid.NewGuid().ToString("N");
            return new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        [Fact]
        public void WrappedCallArrivesAtTheDockAsOneMessageWithoutRunningTheTarget()
        {
            string name;
            using (NamedPipeServerStream server = newServer(out name))
            {
                NamedPipeClient client = new NamedPipeClient(name);
                // Calls on dock are turned into messages sent through client rather than run on
                // the DockCalls instance.
                IDockCalls dock = InvokingProxy.Wrap(new DockCalls(), (INamedPipe)client);
                ManualResetEventSlim welcomed = new ManualResetEventSlim();
                client.ServerMessage += (connection, message) => welcomed.Set();
                client.Start();
                server.WaitForConnection();
                NamedPipeConnection dockEnd = new NamedPipeConnection(server);
                dockEnd.PushMessage(Consts.k_StoreConnected);
                // The call is made only after the welcome arrives, so the client already holds its
                // connection when installApp is sent.
                Assert.True(welcomed.Wait(5000));

                dock.installApp("uid1", 2);

                PipeMessageArgs call = Assert.IsType<PipeMessageArgs>(dockEnd.ReadMessage());
                Assert.Equal("installApp", call.MethodName);
                // The defaulted callbackId is still sent, as a long 0L, so all three parameters
                // appear in Args.
                Assert.Equal(new object[] { "uid1", 2, 0L }, call.Args);
                Assert.False(DockCalls.s_BodyRan);
                client.Stop();
            }
        }

        [Fact]
        public void DockMessagesArriveInOrderAndClosingRaisesDisconnected()
        {
            string name;
            NamedPipeServerStream server = newServer(out name);
            RecordingClient client = new RecordingClient(name);
            ManualResetEventSlim disconnected = new ManualResetEventSlim();
            client.ServerMessage += (connection, message) => { lock (client.Log) client.Log.Add("server " + RecordingClient.describe(message)); };
            client.Disconnected += connection => disconnected.Set();
            client.Error += e => client.Log.Add("error " + e);
            client.Start();
            server.WaitForConnection();
            NamedPipeConnection dockEnd = new NamedPipeConnection(server);
            dockEnd.PushMessage(Consts.k_StoreConnected);
            dockEnd.PushMessage(new PipeMessageArgs("onAppInstallationProgressChanged", new object[] { "uid1", 40 }));
            // Closing the server end after both pushes ends the stream for the client, and that is
            // what must raise Disconnected.
            server.Dispose();

            Assert.True(disconnected.Wait(5000));
            // Each message adds two entries, receive and then server, in the order the messages
            // were pushed.
            Assert.Equal(new[]
            {
                "receive StoreConnected", "server StoreConnected",
                "receive onAppInstallationProgressChanged(uid1,40)", "server onAppInstallationProgressChanged(uid1,40)"
            }, client.Log);
        }

        [Fact]
        public void StoppedClientRaisesNothingWhenTheDockCloses()
        {
            string name;
            NamedPipeServerStream server = newServer(out name);
            NamedPipeClient client = new NamedPipeClient(name);
            int events = 0;
            client.ServerMessage += (connection, message) => events++;
            client.Disconnected += connection => events++;
            client.Error += e => events++;
            client.Start();
            server.WaitForConnection();

            // Stop comes before the server closes, and the push after Stop is expected to go
            // nowhere. The 500 ms sleep gives any late event time to show up before the count is
            // checked.
            client.Stop();
            server.Dispose();
            client.PushMessage("dropped");

            Thread.Sleep(500);
            Assert.Equal(0, events);
        }
    }
}
