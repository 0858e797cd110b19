/*
 * Runs an AIMPRemote client against a PluginServer started on a free loopback port for each test.
 * The tests check the connection-state events, the status that polls copy into the client's
 * properties, and how commands, disconnects and failed requests change them. xUnit builds a new
 * instance for every test, so the constructor starts the server before any test body calls
 * Connect, and Dispose disconnects the client before it stops the server. Tests that depend on a
 * later poll wait with WaitFor instead of asserting at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AIMPControlPlugin;
using AIMPHttpRemote;
using Xunit;

namespace AIMPHTTPRemote.Tests
{
    public class AIMPRemoteTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the server and every Connect call
        /// in a test share this one port.
        /// </summary>
        private readonly int m_Port = FreePort();
        private readonly PluginServer m_Player;
        private readonly AIMPRemote m_Remote = new AIMPRemote();

        public AIMPRemoteTests()
        {
            m_Player = new PluginServer(m_Port);
            m_Player.Start();
        }

        public void Dispose()
        {
            m_Remote.Disconnect();
            m_Player.Stop();
        }

        /// <summary>
        /// Binds a listener to port 0 on loopback so the operating system picks an unused port,
        /// reads that port back and releases it, leaving it for the caller to bind.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Checks the condition every 50 ms until it holds or 8000 ms have passed. The final Assert
        /// evaluates it once more, so a condition that turns true right at the deadline still
        /// passes, and one that never does fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 8000)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        [Fact]
        public void ConnectGoesConnectingThenConnectedWithThePlayersState()
        {
            // The handler reads the client's state inside the event, so the list records the state
            // after each change, in the order the events fire.
            List<eAIMPConnectionState> states = new List<eAIMPConnectionState>();
            m_Remote.AIMPConnectionStateChanged += (s, e) => states.Add(m_Remote.AIMPConnectionState);

            m_Remote.Connect(m_Port, "127.0.0.1");

            // These checks run without waiting, so Connect is expected to return only after the
            // first poll: both events have fired, and the properties already hold the server's
            // starting track, length 185, volume 50 and not playing.
            Assert.Equal(new[] { eAIMPConnectionState.Connecting, eAIMPConnectionState.Connected }, states.ToArray());
            Assert.Equal("Intro.mp3", m_Remote.PlayingTrack.Title);
            Assert.Equal(185, m_Remote.PlayingTrack.Length);
            Assert.Equal(50, m_Remote.Volume);
            Assert.False(m_Remote.IsPlaying);
        }

        [Fact]
        public void CommandsChangeWhatTheNextPollReports()
        {
            m_Remote.Connect(m_Port, "127.0.0.1");

            // Each command only changes the server, and the client sees the result on a later
            // poll, hence a WaitFor after every step.
            m_Remote.Play();
            WaitFor(() => m_Remote.IsPlaying);
            // The position has to move past 0 while playing, which shows that the track advances
            // between polls.
            WaitFor(() => m_Remote.Position > 0);
            m_Remote.Pause();
            WaitFor(() => !m_Remote.IsPlaying);
            m_Remote.NextTrack();
            // NextTrack moves to the server's second entry, and its position starts again at 0.
            WaitFor(() => m_Remote.PlayingTrack.Title == "Second Song.mp3" && m_Remote.Position == 0);
            m_Remote.PreviousTrack();
            WaitFor(() => m_Remote.PlayingTrack.Title == "Intro.mp3");
            m_Remote.SetVolume(30);
            WaitFor(() => m_Remote.Volume == 30);
            // Mute reports volume 0, and UnMute brings back the 30 that was set before it.
            m_Remote.Mute();
            WaitFor(() => m_Remote.Volume == 0);
            m_Remote.UnMute();
            WaitFor(() => m_Remote.Volume == 30);
        }

        [Fact]
        public void DisconnectStopsPollingAndAFailedRequestDisconnects()
        {
            m_Remote.Connect(m_Port, "127.0.0.1");
            m_Remote.Disconnect();
            // The poll loop may finish the round it was sleeping in; after that nothing polls.
            Thread.Sleep(1200);
            int volumeEvents = 0;
            m_Remote.VolumeChanged += (s, e) => volumeEvents++;
            // Changes the volume through the plugin's HTTP action directly, without the client; a
            // client that was still polling would report this as a VolumeChanged event.
            new WebClient().DownloadString("http://127.0.0.1:" + m_Port + "/?action=set_volume&volume=70");
            Thread.Sleep(1500);
            Assert.Equal(0, volumeEvents);
            Assert.Equal(eAIMPConnectionState.Disconnected, m_Remote.AIMPConnectionState);

            m_Remote.Connect(m_Port, "127.0.0.1");
            // The new Connect runs a first poll, so the volume that changed while disconnected
            // shows up at once.
            Assert.Equal(70, m_Remote.Volume);
            m_Player.Stop();
            // With the server stopped, the next poll fails, and a failed request leaves the client
            // Disconnected.
            WaitFor(() => m_Remote.AIMPConnectionState == eAIMPConnectionState.Disconnected);
        }

        [Fact]
        public void AFailedFirstPollEndsDisconnectedAndConnectWorksAgain()
        {
            // A plugin that accepts the socket but answers every action with an empty reply,
            // which is no status.
            int port = FreePort();
            HttpListener plugin = new HttpListener();
            plugin.Prefixes.Add("http://127.0.0.1:" + port + "/");
            plugin.Start();
            // Closes every request without a body until plugin.Close makes GetContext throw, which
            // ends the loop; IsBackground keeps this thread from holding the test process open.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        plugin.GetContext().Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            List<eAIMPConnectionState> states = new List<eAIMPConnectionState>();
            m_Remote.AIMPConnectionStateChanged += (s, e) => states.Add(m_Remote.AIMPConnectionState);

            m_Remote.Connect(port, "127.0.0.1");
            plugin.Close();
            // The first poll gets no status, so the state goes from Connecting straight to
            // Disconnected and never reaches Connected.
            Assert.Equal(new[] { eAIMPConnectionState.Connecting, eAIMPConnectionState.Disconnected }, states.ToArray());

            // The same client connects again after that failure and reaches Connected with the
            // real server's volume.
            m_Remote.Connect(m_Port, "127.0.0.1");
            Assert.Equal(eAIMPConnectionState.Connected, m_Remote.AIMPConnectionState);
            Assert.Equal(50, m_Remote.Volume);
        }

        [Fact]
        public void ConnectWhereNothingListensThrows()
        {
            m_Player.Stop();
            // With the server stopped, a newly chosen free port has no listener, and Connect
            // reports the refused connection by throwing a SocketException.
            Assert.ThrowsAny<SocketException>(() => m_Remote.Connect(FreePort(), "127.0.0.1"));
        }
    }
}
