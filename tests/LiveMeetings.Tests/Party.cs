using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Com.BribeRa.LiveMeetings.Core.Models;
using Com.BribeRa.LiveMeetings.Core.SocketServer.Events;
using Com.BribeRa.Mobile.SocketServer;
using Com.BribeRa.Mobile.SocketServer.SocketIo;
using Newtonsoft.Json.Linq;

namespace LiveMeetings.Tests
{
    /// <summary>
    /// The other side of a meeting: a plain socket client that joins as a guest or as the host and
    /// keeps what the server sends it.
    /// </summary>
    public sealed class Party : IDisposable
    {
        private readonly SocketIoServer socket = new SocketIoServer();
        private readonly ConcurrentQueue<JObject> received = new ConcurrentQueue<JObject>();

        public string Hash { get; }

        public MeetingParticipant Me { get; private set; }

        private Party(string hash)
        {
            Hash = hash;
            socket.EventReceived += (sender, args) => received.Enqueue(args.Response.GetResponse());
            socket.Connected += () => socket.Emit("subscribe", "lm:" + hash);
            var api = new Uri(Device.Api);
            socket.Connect("http://" + api.Host, api.Port);
        }

        public static Party Guest(string hash, string name)
        {
            var reply = new HttpClient().PostAsync(Device.Api + $"/meetings/{hash}/attendees", new FormUrlEncodedContent(new Dictionary<string, string> { ["name"] = name })).Result;
            return Invited(hash, (string)JObject.Parse(reply.Content.ReadAsStringAsync().Result)["result"]["invite_hash"]);
        }

        /// <summary>
        /// Joins as the attendee of that invite, as a second device of the same guest would.
        /// </summary>
        public static Party Invited(string hash, string inviteHash)
        {
            var party = new Party(hash);
            party.Join(inviteHash);
            return party;
        }

        public static Party Host(string hash)
        {
            var party = new Party(hash);
            party.Send(new ValidateOwnerEvent(hash, JoinTests.OwnerToken(hash)));
            var ssid = (string)party.WaitFor("meeting:validate-owner")["data"]["ssid"];
            party.Join(ssid);
            return party;
        }

        private void Join(string inviteHash)
        {
            Send(new ParticipantJoinEvent(Hash, new CreateUser { Id = inviteHash }));
            Me = WaitFor("participant:join", e => (string)e["user"]?["inviteHash"] == inviteHash)["user"].ToObject<MeetingParticipant>();
        }

        public void Send(AbstractSocketMessage message) => Send(message.ToJObject());

        public void Send(JObject message) => socket.Emit(EmitType.Send, message);

        /// <summary>
        /// The first message of that type (and match) received, waiting for it while the app runs.
        /// </summary>
        public JObject WaitFor(string eventType, Func<JObject, bool> match = null)
        {
            JObject found = null;
            Device.Until(() => (found = received.FirstOrDefault(e => (string)e["eventType"] == eventType && (match == null || match(e)))) != null, "party got " + eventType + "; it has " + string.Join(", ", received.Select(e => (string)e["eventType"])));
            return found;
        }

        public bool Got(string eventType) => received.Any(e => (string)e["eventType"] == eventType);

        public void Dispose() => socket.Disconnect();
    }
}
