/*
 * Answers each text message from a client on the event endpoint by sending the same text back to
 * that client only, wrapped as a JSON Echo event. A failed send is logged and not rethrown.
 */
using System;
using WebSocketSharp;
using WebSocketSharp.Server;
using SbaCommon;
using Logger = SbaCommon.Logger;

namespace SbaServiceCore.WebSocket
{
    public class EventWebSocketBehavior : WebSocketBehavior
    {
        protected override void OnMessage(MessageEventArgs e)
        {
            Logger.WriteDebug("Received message from client application: " + e.Data);

            var eventData = new EventWebSocketData(EventWebSocketData.EventType.Echo, e.Data);
            try
            {
                Send(Serializer.SerializeToJson(eventData));
            }
            catch (Exception ex)
            {
                Logger.WriteDebug("Error sending event over web socket", ex);
            }
        }
    }
}
