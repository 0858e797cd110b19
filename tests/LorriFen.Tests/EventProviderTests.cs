/*
 * Tests the COM event provider for _ITSWapperEvents_Event, created by reflection over a
 * TSWapperClass. The constructor runs again for each test, connecting server "Alpha", running the
 * client and opening a TS connection. Adding a handler with += registers a sink, removing one with
 * -= takes away a single sink of that handler, and Dispose unadvises them all. Calls on the
 * wrapper raise the events that the tests watch.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using LorriFen;
using TSWapper;
using Xunit;

namespace LorriFen.Tests
{
    public class EventProviderTests
    {
        private readonly TSWapperClass m_wrapper = new TSWapperClass("ts");
        private readonly _ITSWapperEvents_Event m_events;
        private readonly ulong m_serverId;

        public EventProviderTests()
        {
            m_serverId = m_wrapper.ConnectServer("Alpha", 1, "Alice");
            m_wrapper.RunClient(false);
            m_wrapper.InitializeTSConnection(1, false);
            // The provider is internal: created over the object as the runtime's COM layer does.
            Type provider = typeof(_ITSWapperEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
            m_events = (_ITSWapperEvents_Event)Activator.CreateInstance(provider, new object[] { m_wrapper });
        }

        [Fact]
        public void AddedHandlerReceivesItsEventWithArgumentsAndOthersDoNot()
        {
            TSServerInfo got = default(TSServerInfo);
            int lists = 0;
            m_events.OnRequestServerInfo += server => got = server;
            m_events.OnChannelClientList += list => lists++;

            m_wrapper.RequestServerInfo(m_serverId);

            Assert.Equal(m_serverId, got.ServerId);
            Assert.Equal("Alpha", got.Name);
            // RequestServerInfo must reach only the server-info handler.
            Assert.Equal(0, lists);
        }

        [Fact]
        public void RemoveDropsOneSinkOfThatHandlerAndIgnoresHandlersNeverAdded()
        {
            List<string> got = new List<string>();
            _ITSWapperEvents_OnTextMessageEventEventHandler first = (s, mode, to, from, name, text) => got.Add("first " + text);
            _ITSWapperEvents_OnTextMessageEventEventHandler second = (s, mode, to, from, name, text) => got.Add("second " + text);
            // Removing a handler before it was ever added is ignored.
            m_events.OnTextMessageEvent -= first;
            m_events.OnTextMessageEvent += first;
            m_events.OnTextMessageEvent += first;
            m_events.OnTextMessageEvent += second;

            // first was added twice, so one removal leaves one sink. Message "a" therefore reaches
            // first once and then second, and the next removal leaves only second for "b".
            m_events.OnTextMessageEvent -= first;
            // This lambda is a new delegate that was never added, so removing it changes nothing
            // and does not throw.
            m_events.OnTSConnectionLost -= () => { };
            m_wrapper.SendServerTextMessage(m_serverId, "a");
            m_events.OnTextMessageEvent -= first;
            m_wrapper.SendServerTextMessage(m_serverId, "b");

            Assert.Equal(new[] { "first a", "second a", "second b" }, got);
        }

        [Fact]
        public void DisposeUnadvisesEverySink()
        {
            int calls = 0;
            m_events.OnRequestServerInfo += server => calls++;
            m_events.OnTSConnectionLost += () => calls++;

            ((IDisposable)m_events).Dispose();
            // Both calls would raise the two watched events, but after Dispose neither handler
            // runs.
            m_wrapper.RequestServerInfo(m_serverId);
            m_wrapper.CloseTSConnection();

            Assert.Equal(0, calls);
        }
    }
}
