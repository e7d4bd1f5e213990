using System;
using Newtonsoft.Json.Linq;

namespace Com.BribeRa.Mobile.SocketServer
{
    /// <summary>
    /// A message the server sent, as the JSON object it arrived as.
    /// </summary>
    public class EventResponse : IEventResponse
    {
        private readonly JObject response;

        public EventResponse(JObject response)
        {
            this.response = response;
        }

        public string GetEventType() => (string)response["eventType"];

        public JObject GetResponse() => response;

        object IEventResponse.GetResponse() => response;
    }

    public class EventReceivedEventArgs : EventArgs
    {
        public EventReceivedEventArgs(EventResponse response)
        {
            Response = response;
        }

        public EventResponse Response { get; }
    }

    public class ServerErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Never null: an error that came without a value is given as an empty string.
        /// </summary>
        public ServerErrorEventArgs(object error)
        {
            Error = error ?? "";
        }

        public object Error { get; }
    }

    public class ReconnectEventArgs : EventArgs
    {
        public ReconnectEventArgs(int attempt)
        {
            Attempt = attempt;
        }

        public int Attempt { get; }
    }
}
