namespace SbaCommon
{
    public static class WcfConsts
    {
        /// <summary>
        /// Address on this machine that the event WebSocket server listens on.
        /// </summary>
        public const string WebSocketEndPoint = "ws://localhost:8091";
    }
}
