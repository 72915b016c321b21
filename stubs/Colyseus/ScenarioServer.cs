// Stand-in for the Colyseus game server: the game server is not rebuilt. Each join opens an
// in-process room that plays the server's part from a scenario (JSON file or built in code):
// an initial state plus steps that fire on a timer, on a client message or on a reconnect, and
// then set/add/remove state entries, send messages, raise a room error or drop the client.
// The room records what the client sent. Everything runs inside ScenarioServer.Advance, which
// the host's frame loop calls, so room callbacks run on that thread only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Colyseus.Schema;
using SchemaBase = Colyseus.Schema.Schema;

namespace Colyseus
{
    /// <summary>What a room plays: the initial state, then the steps (see ScenarioStep).</summary>
    public sealed class Scenario
    {
        /// <summary>Room name the client must ask for (any when empty).</summary>
        public string Room { get; set; }
        /// <summary>Session id given to the client (default "session1", "session2", … per join); "$session" in paths and values.</summary>
        public string SessionId { get; set; }
        public string RoomId { get; set; }
        /// <summary>Joining fails like an unreachable server.</summary>
        public bool FailJoin { get; set; }
        /// <summary>How many reconnect attempts fail before one succeeds (-1: all fail).</summary>
        public int FailReconnects { get; set; }
        /// <summary>State before the client's first OnStateChange: path → value, as in ScenarioStep.Set.</summary>
        public Dictionary<string, object> State { get; set; } = new Dictionary<string, object>();
        public List<ScenarioStep> Steps { get; set; } = new List<ScenarioStep>();

        public static Scenario Parse(string json) => JsonSerializer.Deserialize<Scenario>(json, ScenarioServer.Json);
        public static Scenario Load(string path) => Parse(File.ReadAllText(path));
    }

    /// <summary>
    /// One step. Trigger: none = "After" seconds after the previous step fired (the first: after
    /// the join); OnMessage = when the client sends that type (whose payload contains Match) after
    /// the previous step fired, then "After" seconds later; OnReconnect = when the client
    /// reconnects. Steps run in order; a Repeat step with OnMessage/OnReconnect stands aside from
    /// the order and fires on every match. Actions, in this order: Set, Add, Remove (one
    /// OnStateChange), Send, Error, Leave.
    /// </summary>
    public sealed class ScenarioStep
    {
        public float After { get; set; }
        public string OnMessage { get; set; }
        public object Match { get; set; }
        public bool OnReconnect { get; set; }
        public bool Repeat { get; set; }
        /// <summary>Path → value. Paths are dotted: field names, array indexes, map keys ("players.$session.chips",
        /// "board.{$sent.cell}").
        /// An object merges into a schema (creating it), an array/object replaces an ArraySchema/MapSchema's items.</summary>
        public Dictionary<string, object> Set { get; set; } = new Dictionary<string, object>();
        /// <summary>Collection path → item (or array of items) appended to an ArraySchema, or {key: item} put into a MapSchema.</summary>
        public Dictionary<string, object> Add { get; set; } = new Dictionary<string, object>();
        /// <summary>Paths of entries to remove ("dealer.0", "players.bob"; "dealer.*" clears).</summary>
        public List<string> Remove { get; set; } = new List<string>();
        public List<ScenarioMessage> Send { get; set; } = new List<ScenarioMessage>();
        /// <summary>When set, OnError(ErrorCode, Error) is raised.</summary>
        public string Error { get; set; }
        public int ErrorCode { get; set; }
        /// <summary>When set, the server drops the client with this close code (the room stays for a reconnect).</summary>
        public int? Leave { get; set; }
    }

    public sealed class ScenarioMessage
    {
        public string Type { get; set; }
        public object Payload { get; set; }
        public ScenarioMessage() { }
        public ScenarioMessage(string type, object payload) { Type = type; Payload = payload; }
    }

    /// <summary>A message the client sent: type, payload as JSON, and the room time it arrived.</summary>
    public sealed class SentMessage
    {
        public string Type { get; }
        public JsonNode Payload { get; }
        public float Time { get; }
        internal SentMessage(string type, JsonNode payload, float time) { Type = type; Payload = payload; Time = time; }
        public override string ToString() => Type + " " + (Payload?.ToJsonString() ?? "null");
    }

    /// <summary>Registry and clock of the in-process rooms; the host/tests set the scenario and pump it.</summary>
    public static class ScenarioServer
    {
        internal static readonly object Gate = new object();
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };
        static readonly List<ScenarioRoom> rooms = new List<ScenarioRoom>();
        static readonly List<Action> posted = new List<Action>();
        static Scenario current;
        static int joins;

        /// <summary>The scenario each following join plays; null makes joins fail like an unreachable server.</summary>
        public static Scenario Current { get { lock (Gate) return current; } }
        public static void Use(Scenario scenario) { lock (Gate) current = scenario; }
        /// <summary>Uses a scenario file, or JSON text when the argument starts with '{'.</summary>
        public static void Use(string pathOrJson) =>
            Use(pathOrJson.TrimStart().StartsWith("{") ? Scenario.Parse(pathOrJson) : Scenario.Load(pathOrJson));

        public static ScenarioRoom LastRoom { get { lock (Gate) return rooms.Count > 0 ? rooms[rooms.Count - 1] : null; } }
        public static IReadOnlyList<ScenarioRoom> Rooms { get { lock (Gate) return rooms.ToArray(); } }

        /// <summary>Forgets the scenario, the rooms and anything not yet delivered.</summary>
        public static void Reset() { lock (Gate) { current = null; rooms.Clear(); posted.Clear(); joins = 0; } }

        /// <summary>
        /// Advances every open room by the given seconds and delivers, on the calling thread, what
        /// is due: first states, pending leaves, fired steps. A callback's exception does not stop
        /// the others; the first one is rethrown at the end.
        /// </summary>
        public static void Advance(float seconds)
        {
            Action[] run;
            ScenarioRoom[] live;
            lock (Gate)
            {
                run = posted.ToArray();
                posted.Clear();
                live = rooms.Where(r => !r.Closed).ToArray();
            }
            var errors = new List<Exception>();
            foreach (var a in run) Guard(a, errors);
            foreach (var r in live) r.Pump(seconds, errors);
            if (errors.Count == 1) ExceptionDispatchInfo.Capture(errors[0]).Throw();
            if (errors.Count > 1) throw new AggregateException(errors);
        }

        internal static void Guard(Action a, List<Exception> errors)
        {
            try { a(); } catch (Exception e) { errors.Add(e); }
        }

        internal static void Post(Action a) { lock (Gate) posted.Add(a); }

        internal static JsonNode ToNode(object v) => v is JsonNode n ? n.DeepClone() : JsonSerializer.SerializeToNode(v, v?.GetType() ?? typeof(object), Json);

        internal static ColyseusRoom<T> Join<T>(ColyseusClient client, string roomName, Dictionary<string, object> options) where T : SchemaBase
        {
            lock (Gate)
            {
                var sc = current;
                if (sc == null || sc.FailJoin) throw new HttpRequestException($"Unable to connect to {client.Endpoint}: no server is answering");
                if (!string.IsNullOrEmpty(sc.Room) && sc.Room != roomName) throw new InvalidOperationException($"provided room name \"{roomName}\" not defined");
                joins++;
                var room = new ScenarioRoom(sc, roomName, client.Endpoint, options, (SchemaBase)Activator.CreateInstance(typeof(T)), joins);
                var conn = new ColyseusRoom<T>(room);
                room.Connection = conn;
                rooms.Add(room);
                return conn;
            }
        }

        internal static ColyseusRoom<T> Reconnect<T>(ColyseusClient client, ReconnectionToken token) where T : SchemaBase
        {
            lock (Gate)
            {
                var room = token == null ? null : rooms.Find(r => !r.Closed && r.RoomId == token.RoomId && r.Token == token.Token);
                if (room == null || !(room.State is T)) throw new InvalidOperationException("reconnection token invalid or expired");
                if (room.FailReconnectsLeft != 0)
                {
                    if (room.FailReconnectsLeft > 0) room.FailReconnectsLeft--;
                    throw new HttpRequestException($"Unable to connect to {client.Endpoint}: no server is answering");
                }
                var conn = new ColyseusRoom<T>(room);
                room.Reconnected(conn);
                return conn;
            }
        }
    }

    /// <summary>The server side of one joined room: its state, script and the client's messages.</summary>
    public sealed class ScenarioRoom
    {
        sealed class Due
        {
            public float At; public ScenarioStep Step; public JsonNode Sent; public int EventIndex; public bool Advances;
        }

        readonly List<ScenarioStep> sequence = new List<ScenarioStep>();
        readonly List<ScenarioStep> rules = new List<ScenarioStep>();
        readonly List<SentMessage> sent = new List<SentMessage>();
        readonly List<SentMessage> inbox = new List<SentMessage>();     // filled by the client (Gate), drained by Pump
        readonly List<SentMessage> events = new List<SentMessage>();    // pump-owned; a null Type marks a reconnect
        readonly List<ScenarioStep> injected = new List<ScenarioStep>();
        readonly List<Due> due = new List<Due>();
        int cursor, floor, ruleScan;
        bool waiting;
        internal IRoomConnection Connection;
        internal int FailReconnectsLeft;

        public string Name { get; }
        public string RoomId { get; }
        public string SessionId { get; }
        public string Token { get; }
        public string Endpoint { get; }
        /// <summary>The options the client joined with.</summary>
        public IReadOnlyDictionary<string, object> Options { get; }
        public SchemaBase State { get; }
        /// <summary>Seconds since the join, as advanced by ScenarioServer.Advance.</summary>
        public float Time { get; private set; }
        /// <summary>True after the client left with consent: the room is over and cannot be rejoined.</summary>
        public bool Closed { get; private set; }
        public bool Connected { get { lock (ScenarioServer.Gate) return Connection != null; } }
        /// <summary>True once every ordered step has fired.</summary>
        public bool Finished => cursor >= sequence.Count;
        public IReadOnlyList<SentMessage> Sent { get { lock (ScenarioServer.Gate) return sent.ToArray(); } }

        internal ScenarioRoom(Scenario sc, string name, string endpoint, Dictionary<string, object> options, SchemaBase state, int n)
        {
            Name = name;
            Endpoint = endpoint;
            Options = new Dictionary<string, object>(options ?? new Dictionary<string, object>());
            State = state;
            SessionId = string.IsNullOrEmpty(sc.SessionId) ? "session" + n : sc.SessionId;
            RoomId = string.IsNullOrEmpty(sc.RoomId) ? "room" + n : sc.RoomId;
            Token = Guid.NewGuid().ToString("N").Substring(0, 12);
            FailReconnectsLeft = sc.FailReconnects;
            foreach (var s in sc.Steps ?? new List<ScenarioStep>())
                (s.Repeat && !IsTimed(s) ? rules : sequence).Add(s);
            foreach (var kv in sc.State ?? new Dictionary<string, object>())
                StatePaths.Set(State, PathOf(kv.Key, null), Value(kv.Value, null));
            Arm(0, 0f, 0);
        }

        /// <summary>Runs a step (its actions only) on the next Advance, outside the scenario's order.</summary>
        public void Post(ScenarioStep step) { lock (ScenarioServer.Gate) injected.Add(step); }

        internal void Receive(IRoomConnection conn, string type, object message)
        {
            var payload = ScenarioServer.ToNode(message);
            lock (ScenarioServer.Gate)
            {
                if (conn != Connection) return;
                var m = new SentMessage(type, payload, Time);
                sent.Add(m);
                inbox.Add(m);
            }
        }

        internal void ClientLeft(IRoomConnection conn, bool consented)
        {
            lock (ScenarioServer.Gate)
            {
                if (conn.Closed) return;
                conn.Closed = true;
                if (Connection == conn) Connection = null;
                if (consented) Closed = true;
                ScenarioServer.Post(() => conn.RaiseLeave(1000));
            }
        }

        internal void Reconnected(IRoomConnection conn)   // under Gate
        {
            if (Connection != null) Connection.Closed = true;
            Connection = conn;
            inbox.Add(new SentMessage(null, null, Time));
        }

        internal void Pump(float seconds, List<Exception> errors)
        {
            IRoomConnection conn;
            lock (ScenarioServer.Gate)
            {
                conn = Connection;
                foreach (var s in injected) due.Add(new Due { At = Time, Step = s, EventIndex = -1 });
                injected.Clear();
            }
            if (conn != null && conn.NeedsFirstState)
            {
                conn.NeedsFirstState = false;
                ScenarioServer.Guard(() => conn.DeliverState(true), errors);
            }
            Time += seconds;
            while (!Closed)
            {
                MatchEvents();
                Due next = null;
                foreach (var d in due) if (d.At <= Time && (next == null || d.At < next.At)) next = d;
                if (next == null) break;
                due.Remove(next);
                Fire(next, errors);
                if (next.Advances) Arm(cursor + 1, next.At, next.EventIndex >= 0 ? next.EventIndex + 1 : events.Count);
            }
        }

        static bool IsTimed(ScenarioStep s) => string.IsNullOrEmpty(s.OnMessage) && !s.OnReconnect;

        void Arm(int k, float at, int fromEvent)
        {
            cursor = k;
            floor = fromEvent;
            waiting = false;
            if (k >= sequence.Count) return;
            if (IsTimed(sequence[k])) due.Add(new Due { At = at + sequence[k].After, Step = sequence[k], EventIndex = -1, Advances = true });
            else waiting = true;
        }

        void MatchEvents()
        {
            lock (ScenarioServer.Gate) { events.AddRange(inbox); inbox.Clear(); }
            for (; ruleScan < events.Count; ruleScan++)
                foreach (var r in rules)
                    if (Matches(r, events[ruleScan]))
                        due.Add(new Due { At = events[ruleScan].Time + r.After, Step = r, Sent = events[ruleScan].Payload, EventIndex = ruleScan });
            if (!waiting) return;
            for (int i = floor; i < events.Count; i++)
            {
                if (!Matches(sequence[cursor], events[i])) continue;
                waiting = false;
                due.Add(new Due { At = events[i].Time + sequence[cursor].After, Step = sequence[cursor], Sent = events[i].Payload, EventIndex = i, Advances = true });
                return;
            }
        }

        static bool Matches(ScenarioStep s, SentMessage e)
        {
            if (e.Type == null) return s.OnReconnect;
            return !string.IsNullOrEmpty(s.OnMessage) && s.OnMessage == e.Type
                && (s.Match == null || Contains(ScenarioServer.ToNode(s.Match), e.Payload));
        }

        /// <summary>Pattern objects match any object holding at least their fields; numbers compare by value.</summary>
        static bool Contains(JsonNode pattern, JsonNode actual)
        {
            if (pattern is JsonObject po)
            {
                if (!(actual is JsonObject ao)) return false;
                foreach (var kv in po)
                    if (!ao.TryGetPropertyValue(kv.Key, out var av) || !Contains(kv.Value, av)) return false;
                return true;
            }
            if (pattern == null || actual == null) return pattern == null && actual == null;
            if (pattern is JsonValue pv && actual is JsonValue av2 && pv.TryGetValue<double>(out var pd) && av2.TryGetValue<double>(out var ad))
                return pd == ad;
            return JsonNode.DeepEquals(pattern, actual);
        }

        void Fire(Due d, List<Exception> errors)
        {
            var s = d.Step;
            bool dirty = false;
            try
            {
                foreach (var kv in s.Set ?? new Dictionary<string, object>()) { StatePaths.Set(State, PathOf(kv.Key, d.Sent), Value(kv.Value, d.Sent)); dirty = true; }
                foreach (var kv in s.Add ?? new Dictionary<string, object>()) { StatePaths.Add(State, PathOf(kv.Key, d.Sent), Value(kv.Value, d.Sent)); dirty = true; }
                foreach (var p in s.Remove ?? new List<string>()) { StatePaths.Remove(State, PathOf(p, d.Sent)); dirty = true; }
            }
            catch (Exception e) { errors.Add(new InvalidOperationException($"scenario step of room {RoomId} failed: {e.Message}", e)); }
            if (dirty) ToClient(c => c.DeliverState(false), errors);
            foreach (var m in s.Send ?? new List<ScenarioMessage>())
            {
                var payload = Value(m.Payload, d.Sent);
                ToClient(c => c.DeliverMessage(m.Type, payload), errors);
            }
            if (s.Error != null) ToClient(c => c.RaiseError(s.ErrorCode, s.Error), errors);
            if (s.Leave.HasValue)
            {
                IRoomConnection c;
                lock (ScenarioServer.Gate) { c = Connection; Connection = null; if (c != null) c.Closed = true; }
                if (c != null) ScenarioServer.Guard(() => c.RaiseLeave(s.Leave.Value), errors);
            }
        }

        /// <summary>Delivers to the connected client once it has had its first state; otherwise the delivery is lost.</summary>
        void ToClient(Action<IRoomConnection> deliver, List<Exception> errors)
        {
            IRoomConnection c;
            lock (ScenarioServer.Gate) c = Connection;
            if (c != null && !c.Closed && !c.NeedsFirstState) ScenarioServer.Guard(() => deliver(c), errors);
        }

        /// <summary>Splits a dotted path after replacing "{$sent.x}" parts and "$session" segments.</summary>
        string[] PathOf(string path, JsonNode sentPayload) =>
            Regex.Replace(path, @"\{(\$[^}]*)\}", m => TryToken(m.Groups[1].Value, sentPayload, out var v) ? Text(v) : m.Value)
                .Split('.').Select(seg => seg == "$session" ? SessionId : seg).ToArray();

        static string Text(JsonNode v) =>
            v is JsonValue jv && jv.GetValueKind() == JsonValueKind.String ? jv.GetValue<string>() : v?.ToJsonString() ?? "";

        JsonNode Value(object v, JsonNode sentPayload) => Substitute(ScenarioServer.ToNode(v), sentPayload);

        /// <summary>Replaces the strings "$session", "$sent" and "$sent.a.b" with the session id and the triggering message's payload (or a part of it).</summary>
        JsonNode Substitute(JsonNode n, JsonNode sentPayload)
        {
            if (n is JsonObject o)
            {
                foreach (var k in o.Select(kv => kv.Key).ToList())
                {
                    var r = Substitute(o[k], sentPayload);
                    if (!ReferenceEquals(r, o[k])) o[k] = r;
                }
            }
            else if (n is JsonArray a)
            {
                for (int i = 0; i < a.Count; i++)
                {
                    var r = Substitute(a[i], sentPayload);
                    if (!ReferenceEquals(r, a[i])) a[i] = r;
                }
            }
            else if (n is JsonValue v && v.GetValueKind() == JsonValueKind.String && TryToken(v.GetValue<string>(), sentPayload, out var t))
                return t;
            return n;
        }

        bool TryToken(string s, JsonNode sentPayload, out JsonNode value)
        {
            value = null;
            if (s == "$session") { value = JsonValue.Create(SessionId); return true; }
            if (s != "$sent" && !s.StartsWith("$sent.")) return false;
            var cur = sentPayload;
            foreach (var seg in s.Split('.').Skip(1))
                cur = cur is JsonObject o ? o[seg] : cur is JsonArray a && int.TryParse(seg, out var i) && i < a.Count ? a[i] : null;
            value = cur?.DeepClone();
            return true;
        }
    }

    /// <summary>Applies dotted paths to a schema state by reflection on its public fields.</summary>
    internal static class StatePaths
    {
        public static void Set(object root, string[] path, JsonNode value)
        {
            var parent = Walk(root, path, path.Length - 1);
            var key = path[path.Length - 1];
            if (parent is ISchemaCollection c) c.Set(key, Convert(value, c.ElementType, c.Get(key)));
            else
            {
                var f = Field(parent, key);
                f.SetValue(parent, Convert(value, f.FieldType, f.GetValue(parent)));
            }
        }

        public static void Add(object root, string[] path, JsonNode value)
        {
            if (!(Walk(root, path, path.Length) is ISchemaCollection c))
                throw new InvalidOperationException($"'{string.Join(".", path)}' is not an ArraySchema or MapSchema");
            AddAll(c, value);
        }

        public static void Remove(object root, string[] path)
        {
            if (!(Walk(root, path, path.Length - 1) is ISchemaCollection c))
                throw new InvalidOperationException($"'{string.Join(".", path, 0, path.Length - 1)}' is not an ArraySchema or MapSchema");
            if (path[path.Length - 1] == "*") c.Clear();
            else c.Remove(path[path.Length - 1]);
        }

        static object Walk(object obj, string[] path, int count)
        {
            for (int i = 0; i < count; i++)
            {
                object next;
                if (obj is ISchemaCollection c) next = c.Get(path[i]);
                else
                {
                    var f = Field(obj, path[i]);
                    next = f.GetValue(obj);
                    if (next == null && (typeof(SchemaBase).IsAssignableFrom(f.FieldType) || typeof(ISchemaCollection).IsAssignableFrom(f.FieldType)))
                        f.SetValue(obj, next = Activator.CreateInstance(f.FieldType));
                }
                obj = next ?? throw new InvalidOperationException($"'{string.Join(".", path, 0, i + 1)}' does not exist");
            }
            return obj;
        }

        static FieldInfo Field(object obj, string name) =>
            obj.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance)
            ?? throw new MissingFieldException(obj.GetType().Name, name);

        static object Convert(JsonNode node, Type type, object existing)
        {
            if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(SchemaBase).IsAssignableFrom(type) && node is JsonObject o)
            {
                var target = existing ?? Activator.CreateInstance(type);
                foreach (var kv in o) Set(target, kv.Key.Split('.'), kv.Value);
                return target;
            }
            if (typeof(ISchemaCollection).IsAssignableFrom(type))
            {
                var c = (ISchemaCollection)(existing ?? Activator.CreateInstance(type));
                c.Clear();
                AddAll(c, node);
                return c;
            }
            return node.Deserialize(type, ScenarioServer.Json);
        }

        static void AddAll(ISchemaCollection c, JsonNode node)
        {
            if (c.GetType().GetGenericTypeDefinition() == typeof(MapSchema<>))
                foreach (var kv in node.AsObject()) c.Set(kv.Key, Convert(kv.Value, c.ElementType, c.Get(kv.Key)));
            else if (node is JsonArray a)
                foreach (var item in a) c.Add(Convert(item, c.ElementType, null));
            else c.Add(Convert(node, c.ElementType, null));
        }
    }
}
