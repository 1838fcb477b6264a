/*
 * Hosts one lazily created WebSocket server and broadcasts events to its clients as JSON.
 * StartWebSocketServer builds the server on WcfConsts.WebSocketEndPoint, registers
 * EventWebSocketBehavior at "/SbaServiceEvent" and starts it. StopWebSocketServer disposes the
 * instance, and DisposeManaged stops the server. SendEvent serializes an EventWebSocketData and
 * sends it through the server. Errors while starting, sending or stopping are written to the debug
 * log and not rethrown, so callers never see them.
 */
using System;
using SbaCommon;
using WebSocketSharp.Server;

namespace SbaServiceCore.WebSocket
{
    public class EventWebSocket : Disposable, IEventWebSocket
    {
        // allow lazy instance creation so websocket endpoint only created on-demand when StartWebSocketServer is called
        private static readonly Lazy<EventWebSocket> LazyInstance = new Lazy<EventWebSocket>(() => new EventWebSocket());
        public static EventWebSocket Instance { get { return LazyInstance.Value; } }

        private WebSocketServer _webSocketServer;

        private EventWebSocket() { }

        public static void StartWebSocketServer() { Instance.Start(); }
        public static void StopWebSocketServer() { Instance.Dispose(); }

        public void SendEvent(EventWebSocketData eventData)
        {
            // The server is null until Start has assigned it, for example if its constructor
            // threw, so the event is dropped without any error.
            if (_webSocketServer == null)
                return;

            try
            {
                // Broadcast sends the same JSON text to every open session.
                _webSocketServer.WebSocketServices.Broadcast(Serializer.SerializeToJson(eventData));
            }
            catch (Exception ex)
            {
                Logger.WriteDebug("Error sending event over web socket", ex);
            }
        }

        private void Start()
        {
            try
            {
                // A second StartWebSocketServer call returns here, so the endpoint is bound at
                // most once.
                if (_webSocketServer != null)
                    return;

                _webSocketServer = new WebSocketServer(WcfConsts.WebSocketEndPoint);
                _webSocketServer.AddWebSocketService<EventWebSocketBehavior>("/SbaServiceEvent");
                // With KeepClean set, websocket-sharp regularly drops sessions that are no longer
                // alive.
                _webSocketServer.KeepClean = true;
                _webSocketServer.Start();
                Logger.WriteDebug("started web socket");
            }
            catch (Exception ex)
            {
                Logger.WriteDebug("error starting web socket", ex);
            }
        }

        public override void DisposeManaged()
        {
            try
            {
                if (_webSocketServer == null)
                    return;

                _webSocketServer.Stop();
                Logger.WriteDebug("stopped web socket");
            }
            catch (Exception ex)
            {
                Logger.WriteDebug("error stopping web socket", ex);
            }
        }
    }
}
