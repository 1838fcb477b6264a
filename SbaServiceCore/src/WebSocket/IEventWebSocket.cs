/*
 * Sends one event to the connected WebSocket clients.
 */
namespace SbaServiceCore.WebSocket
{
    public interface IEventWebSocket
    {
        void SendEvent(EventWebSocketData eventData);
    }
}
