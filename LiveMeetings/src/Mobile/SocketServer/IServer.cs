/*
 * Contract for a socket client connection. Callers connect with an address, a port and a reconnect
 * attempt count, emit events with parameters, and subscribe to events for connection,
 * reconnection, errors, timeouts and received events. EmitType holds the send and receive names,
 * and IEventResponse pairs an event type with a response object.
 */
namespace Com.BribeRa.Mobile.SocketServer
{
    public static class EmitType
    {
        public const string Send = "send";
        public const string Receive = "receive";
    }

    public delegate void EventReceivedHandler(object sender, EventReceivedEventArgs args);

    public interface IEventResponse
    {
        string GetEventType();

        object GetResponse();
    }

    public interface IServer
    {
        event EventReceivedHandler EventReceived;
        event ServerHandler Connected;
        event ServerHandler Disconnected;
        event ServerReconnectingHandler Reconnecting;
        event ServerReconnectedHandler Reconnected;
        event ServerHandler ReconnectAttempt;
        event ServerErrorHandler ConnectionError;
        event ServerErrorHandler ReconnectionError;
        event ServerErrorHandler EventError;
        event ServerHandler ConnectionTimeout;
        event ServerHandler ReconnectionFailed;

        bool IsConnected();

        /// <summary>
        /// reconnectAttempts defaults to 5 when omitted.
        /// </summary>
        void Connect(string url, int port, int reconnectAttempts = 5);

        void Disconnect();

        void Emit(string eventType, object parms);
    }

    /// <summary>
    /// Parameterless signals for a queue becoming empty or not empty.
    /// </summary>
    public delegate void OnQueueMadeEmptyDelegate();

    public delegate void OnQueueMadeNotEmptyDelegate();

    public delegate void ServerErrorHandler(object sender, ServerErrorEventArgs args);

    public delegate void ServerHandler();

    public delegate void ServerReconnectedHandler(object sender, ReconnectEventArgs args);

    public delegate void ServerReconnectingHandler(object sender, ReconnectEventArgs args);
}
