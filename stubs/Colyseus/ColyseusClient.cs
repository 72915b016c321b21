// Stand-in for the Colyseus Unity client (namespace Colyseus): ColyseusClient, ColyseusRoom<T>,
// ReconnectionToken. Instead of a WebSocket it joins an in-process room that plays the game
// server's part from a scenario (ScenarioServer.cs). Room callbacks run only inside
// ScenarioServer.Advance, on the thread that pumps it (the game's frame loop).
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Colyseus
{
    public class ColyseusClient
    {
        public readonly string Endpoint;

        public ColyseusClient(string endpoint) { Endpoint = endpoint; }

        /// <summary>Joins a new room of the current scenario; faults like an unreachable server when none is set,
        /// on the next pump of the rooms (a later frame), as a socket's failure comes after the call.</summary>
        public Task<ColyseusRoom<T>> JoinOrCreate<T>(string roomName, Dictionary<string, object> options = null,
            Dictionary<string, string> headers = null) where T : Schema.Schema
        {
            try { return Task.FromResult(ScenarioServer.Join<T>(this, roomName, options)); }
            catch (Exception e)
            {
                var failed = new TaskCompletionSource<ColyseusRoom<T>>();
                ScenarioServer.Post(() => failed.SetException(e));
                return failed.Task;
            }
        }

        /// <summary>Rejoins the room the token names (same session, same state) as a new room object.</summary>
        public Task<ColyseusRoom<T>> Reconnect<T>(ReconnectionToken reconnectionToken, Dictionary<string, string> headers = null)
            where T : Schema.Schema
        {
            try { return Task.FromResult(ScenarioServer.Reconnect<T>(this, reconnectionToken)); }
            catch (Exception e) { return Task.FromException<ColyseusRoom<T>>(e); }
        }
    }

    public class ReconnectionToken
    {
        public string RoomId;
        public string Token;
    }

    /// <summary>What the scenario room calls on a client connection.</summary>
    internal interface IRoomConnection
    {
        bool NeedsFirstState { get; set; }
        bool Closed { get; set; }
        void DeliverState(bool isFirst);
        void DeliverMessage(string type, JsonNode payload);
        void RaiseLeave(int code);
        void RaiseError(int code, string message);
    }

    /// <summary>One client connection to a scenario room.</summary>
    public class ColyseusRoom<T> : IRoomConnection where T : Schema.Schema
    {
        readonly ScenarioRoom server;
        readonly Dictionary<string, Action<JsonNode>> handlers = new Dictionary<string, Action<JsonNode>>();

        public event Action<T, bool> OnStateChange;
        public event Action<int> OnLeave;
        public event Action<int, string> OnError;

        internal ColyseusRoom(ScenarioRoom server) { this.server = server; }

        public string Id => server.RoomId;
        public string RoomId => server.RoomId;
        public string SessionId => server.SessionId;
        public T State => (T)server.State;
        public ReconnectionToken ReconnectionToken => new ReconnectionToken { RoomId = server.RoomId, Token = server.Token };

        /// <summary>Registers the handler of one message type (a later call replaces it); payloads are JSON-mapped onto M.</summary>
        public void OnMessage<M>(string type, Action<M> handler)
        {
            lock (handlers) handlers[type] = node => handler(node == null ? default : node.Deserialize<M>(ScenarioServer.Json));
        }

        /// <summary>Sends a message to the room, which records it; nothing is sent once the connection is closed.</summary>
        public Task Send(string type, object message)
        {
            if (!((IRoomConnection)this).Closed) server.Receive(this, type, message);
            return Task.CompletedTask;
        }

        /// <summary>Leaves the room; OnLeave(1000) follows on the next pump. A consented leave ends the room.</summary>
        public Task Leave(bool consented = true)
        {
            server.ClientLeft(this, consented);
            return Task.CompletedTask;
        }

        bool IRoomConnection.NeedsFirstState { get; set; } = true;
        bool IRoomConnection.Closed { get; set; }

        void IRoomConnection.DeliverState(bool isFirst) => OnStateChange?.Invoke(State, isFirst);

        void IRoomConnection.DeliverMessage(string type, JsonNode payload)
        {
            Action<JsonNode> h;
            lock (handlers) handlers.TryGetValue(type, out h);
            h?.Invoke(payload);
        }

        void IRoomConnection.RaiseLeave(int code) => OnLeave?.Invoke(code);
        void IRoomConnection.RaiseError(int code, string message) => OnError?.Invoke(code, message);
    }
}
