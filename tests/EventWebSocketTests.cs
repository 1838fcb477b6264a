/*
 * Tests the event WebSocket from a real client connected to the process-wide server. The assembly
 * runs its tests one at a time, and a collection fixture starts the server once for the tests in
 * its collection and stops it at the end. Connect hands each received message to a blocking queue,
 * and Next waits on it with a timeout, so the tests read replies in order. The tests check the
 * echo of client text, an event pushed by the server and the refusal of an unmapped event type.
 */
using System;
using System.Collections.Concurrent;
using SbaCommon;
using SbaServiceCore.WebSocket;
using WebSocketSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sba.Tests
{
    /// <summary>
    /// Starts the process-wide event WebSocket once for the tests that use it.
    /// </summary>
    public class EventWebSocketFixture : IDisposable
    {
        public EventWebSocketFixture()
        {
            EventWebSocket.StartWebSocketServer();
        }

        public void Dispose()
        {
            EventWebSocket.StopWebSocketServer();
        }

        /// <summary>
        /// A connected client; its messages go to the returned queue.
        /// </summary>
        public static WebSocketSharp.WebSocket Connect(BlockingCollection<string> received)
        {
            // The events are served under the /SbaServiceEvent path of the endpoint.
            var client = new WebSocketSharp.WebSocket(WcfConsts.WebSocketEndPoint + "/SbaServiceEvent");
            // OnMessage runs on the client's own thread, so the blocking queue hands messages over
            // to the test thread.
            client.OnMessage += (sender, e) => received.Add(e.Data);
            client.Connect();
            // Connect returns without throwing on some failures, so the state check makes them
            // fail here.
            Assert.Equal(WebSocketState.Open, client.ReadyState);
            return client;
        }

        public static string Next(BlockingCollection<string> received)
        {
            string message;
            // The timeout turns a message that never arrives into a failure rather than a hang.
            Assert.True(received.TryTake(out message, TimeSpan.FromSeconds(10)), "no message arrived");
            return message;
        }
    }

    [CollectionDefinition("EventWebSocket")]
    public class EventWebSocketCollection : ICollectionFixture<EventWebSocketFixture>
    {
    }

    [Collection("EventWebSocket")]
    public class EventWebSocketTests
    {
        [Fact]
        public void ClientTextComesBackAsEchoAndEventsReachClient()
        {
            var received = new BlockingCollection<string>();
            using (var client = EventWebSocketFixture.Connect(received))
            {
                // Text the client sends comes back to it as an Echo event carrying that text.
                client.Send("hello");
                Assert.Equal("{\"Payload\":\"hello\",\"Type\":\"Echo\"}", EventWebSocketFixture.Next(received));

                // An event sent through the instance reaches the connected client with the drive
                // as its payload.
                EventWebSocket.Instance.SendEvent(new EventWebSocketData(EventWebSocketData.EventType.UsbBlocked, "E:"));
                Assert.Equal("{\"Payload\":\"E:\",\"Type\":\"UsbBlocked\"}", EventWebSocketFixture.Next(received));
            }
        }

        [Fact]
        public void EventTypeOutsideMappingIsRefused()
        {
            // Casting 99 gives a value outside the enum's members, and the constructor throws for
            // it.
            Assert.Throws<SbaException>(() => new EventWebSocketData((EventWebSocketData.EventType)99, "x"));
        }
    }
}
