/*
 * Describes one event pushed over the WebSocket. Only Type, the event name as a string, and
 * Payload are data members, so they are the only fields in the JSON sent to clients.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SbaCommon;

namespace SbaServiceCore.WebSocket
{
    [DataContract]
    public class EventWebSocketData
    {
        [DataMember]
        public string Type { get; private set; }

        [DataMember]
        public string Payload { get; private set; }

        public enum EventType { Echo, UsbBlocked, LoginExpired };
        private readonly Dictionary<EventType, string> _eventTypeMapping = new Dictionary<EventType, string>
        {
            {EventType.Echo, "Echo"},
            {EventType.UsbBlocked, "UsbBlocked"},
            {EventType.LoginExpired, "LoginExpired"}
        };

        public EventWebSocketData() { }

        public EventWebSocketData(EventType type, string payload)
        {
            // Every enum value has a mapping entry, so this throws only for a value cast from an
            // out-of-range integer, such as (EventType)7.
            if (!_eventTypeMapping.ContainsKey(type))
                throw new SbaException("Invalid EventWebSocketData EventType");

            Type = _eventTypeMapping[type];
            Payload = payload;
        }
    }
}
