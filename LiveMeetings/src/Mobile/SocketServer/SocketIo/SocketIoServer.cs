/*
 * Keeps one Socket.IO client socket at a time. Connect discards any previous socket, creates a
 * fresh one with reconnection on, and maps the library's lifecycle events onto this class's
 * events, keeping the connected flag that IsConnected reports. Messages on EmitType.Receive are
 * passed on only when they are JSON objects, wrapped in EventResponse. Disconnect detaches the old
 * socket's handlers first, so its late events neither reach subscribers nor change connected after
 * a new Connect.
 */
using System;
using System.Threading;
using Newtonsoft.Json.Linq;
using Quobject.SocketIoClientDotNet.Client;

namespace Com.BribeRa.Mobile.SocketServer.SocketIo
{
    /// <summary>
    /// IServer over a Socket.IO client. Each Connect opens a new connection, so connecting again
    /// after Disconnect works; what is emitted before the connection is up is sent once it is.
    /// </summary>
    public class SocketIoServer : IServer
    {
        private Socket socket;
        /// <summary>
        /// Written from the library's callbacks and read by IsConnected from other threads, such as
        /// a polling loop, hence volatile.
        /// </summary>
        private volatile bool connected;

        public event EventReceivedHandler EventReceived;
        public event ServerHandler Connected;
        public event ServerHandler Disconnected;
        public event ServerReconnectingHandler Reconnecting;
        public event ServerReconnectedHandler Reconnected;
        public event ServerHandler ReconnectAttempt;
        public event ServerErrorHandler ConnectionError;
        public event ServerErrorHandler ReconnectionError;
        public event ServerErrorHandler EventError;
        public event ServerHandler ConnectionTimeout;
        public event ServerHandler ReconnectionFailed;

        public bool IsConnected()
        {
            return connected;
        }

        public void Connect(string url, int port, int reconnectAttempts = 5)
        {
            // Any earlier socket is closed and unhooked before the new one replaces the field.
            Disconnect();
            var options = new IO.Options
            {
                ForceNew = true,
                Reconnection = true,
                ReconnectionAttempts = reconnectAttempts,
                Port = port
            };
            var uri = new UriBuilder(url) { Port = port }.Uri.ToString();
            socket = IO.Socket(uri, options);
            socket.On(Socket.EVENT_CONNECT, () =>
            {
                connected = true;
                Connected?.Invoke();
            });
            socket.On(Socket.EVENT_DISCONNECT, () =>
            {
                connected = false;
                Disconnected?.Invoke();
            });
            // The attempt count arrives as an object, so Convert.ToInt32 accepts whichever numeric
            // type the library hands over.
            socket.On(Socket.EVENT_RECONNECTING, attempt => Reconnecting?.Invoke(this, new ReconnectEventArgs(Convert.ToInt32(attempt))));
            socket.On(Socket.EVENT_RECONNECT, attempt =>
            {
                // The flag goes back to true after a reconnect, undoing the false set on
                // disconnect.
                connected = true;
                Reconnected?.Invoke(this, new ReconnectEventArgs(Convert.ToInt32(attempt)));
            });
            socket.On(Socket.EVENT_RECONNECT_ATTEMPT, () => ReconnectAttempt?.Invoke());
            socket.On(Socket.EVENT_CONNECT_ERROR, error => ConnectionError?.Invoke(this, new ServerErrorEventArgs(error)));
            socket.On(Socket.EVENT_RECONNECT_ERROR, error => ReconnectionError?.Invoke(this, new ServerErrorEventArgs(error)));
            socket.On(Socket.EVENT_ERROR, error => EventError?.Invoke(this, new ServerErrorEventArgs(error)));
            socket.On(Socket.EVENT_CONNECT_TIMEOUT, () => ConnectionTimeout?.Invoke());
            socket.On(Socket.EVENT_RECONNECT_FAILED, () => ReconnectionFailed?.Invoke());
            socket.On(EmitType.Receive, data =>
            {
                // Payloads that are not JSON objects, such as strings or arrays, are dropped
                // without notice.
                if (data is JObject response)
                {
                    EventReceived?.Invoke(this, new EventReceivedEventArgs(new EventResponse(response)));
                }
            });
        }

        /// <summary>
        /// A socket still opening is closed once it has opened or failed: the library drops a close
        /// that comes before its first request has started, and that request then goes on asking
        /// the server for a new session for good.
        /// </summary>
        public void Disconnect()
        {
            var old = socket;
            // The field is cleared first, so an Emit made during or after the close finds no
            // socket and sends nothing.
            socket = null;
            connected = false;
            if (old != null)
            {
                // Removing every listener keeps this socket's later events, including its
                // disconnect, from reaching subscribers.
                old.Off();
                var io = old.Io();
                var closed = 0;
                Action close = () =>
                {
                    // Interlocked.Exchange lets only the first of the open, error or direct calls
                    // run Disconnect, even when two of them race.
                    if (Interlocked.Exchange(ref closed, 1) == 0)
                    {
                        old.Disconnect();
                    }
                };
                // The handlers are attached before ReadyState is read, so an open that happens
                // between the check and the attach cannot be missed.
                io.Once(Manager.EVENT_OPEN, close);
                io.Once(Manager.EVENT_CONNECT_ERROR, close);
                // Only a socket still opening waits for a handler; an open or closed one is closed
                // now, and later events then find closed already set.
                if (io.ReadyState != Manager.ReadyStateEnum.OPENING)
                {
                    close();
                }
            }
        }

        public void Emit(string eventType, object parms)
        {
            // With no socket, before the first Connect or after Disconnect, the emit is dropped.
            socket?.Emit(eventType, parms);
        }
    }
}
