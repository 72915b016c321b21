using System;
using System.Collections.Generic;
using UnityEngine;
using Colyseus;
using Colyseus.Schema;
using Billiards.Adapters.Schema;

namespace Billiards.Adapters
{
    /// <summary>
    /// Minimal billiards PvP net gateway: connect to the `billiards` room, reflect its
    /// authoritative seat/ball state, and relay shot + full post-shot ball poses
    /// (resim-first; rev2 unified-rigid-body sync).
    /// </summary>
    public sealed class BilliardsPvpSession
    {
        // Unified-RB motion wire: hz + clip.f[frame].b[ball] = {i,x,z,a,qx,qy,qz,qw} (rev2 BallTransform).
        // Kept as [Serializable] classes (the repo's JsonUtility pattern; Unity 2022.3 has no
        // JsonUtility.FromJson<List<T>>).

        [Serializable] public class MotionBallMsg { public int i; public float x; public float z; public int a; public float qx; public float qy; public float qz; public float qw; }
        /// <summary>
        /// Field names must match the wire keys exactly, because JsonUtility maps by field name;
        /// renaming a field silently leaves it at its default.
        /// </summary>
        [Serializable] public class MotionMsg { public List<MotionBallMsg> b; }
        /// <summary>
        /// ci is the chunk index and cc the chunk count from SendShotClip, so a receiver can tell
        /// when a clip is complete (ci == cc - 1).
        /// </summary>
        [Serializable] public class MotionClipMsg { public float hz; public int ci; public int cc; public List<MotionMsg> f; }
        [Serializable] public class AimMsg { public float ax; public float az; }

        /// <summary>Per-ball snapshot used for shot results and motion messages.</summary>
        public struct BallSnap
        {
            public int id;
            public float x;
            public float z;
            public bool pocketed;
            /// <summary>
            /// Never filled by Balls(), so it stays at the default all-zero
            /// quaternion unless a caller sets it.
            /// </summary>
            public UnityEngine.Quaternion rot;
        }

        private readonly string endpoint;
        private readonly string playerName;
        private readonly string roomCode;

        private ColyseusClient client;
        private ColyseusRoom<BilliardsStateSchema> room;
        private bool disposed;
        private string mySessionId = "";
        /// <summary>
        /// Starts at 0 to match the schema default, so an unchanged shotIndex on the first state
        /// fires nothing.
        /// </summary>
        private int lastShotIndexSeen;
        /// <summary>
        /// Empty string differs from the schema default "matchmaking", so the first state always
        /// raises PhaseChanged once.
        /// </summary>
        private string lastPhase = "";

        /// <summary>Raised when the server's phase string changes.</summary>
        public event Action<string> PhaseChanged;
        /// <summary>Opponent's shot: dir/power to replay via TrySimulateShot (resim-first).</summary>
        public event Action<int, int, float, float, float> ShotReceived;
        /// <summary>Rev2 motion clip (≤8 frames, [hz,ci,cc,f]). Receiver buffers and plays.</summary>
        public event Action<MotionClipMsg> ClipReceived;
        /// <summary>Opponent's aim direction — mirrored to drive their cue stick during aim phase.</summary>
        public event Action<AimMsg> AimReceived;
        public event Action StateSynced;
        public event Action<string> Faulted;

        public BilliardsPvpSession(string endpoint, string playerName, string roomCode)
        {
            this.endpoint = endpoint;
            this.playerName = playerName;
            // Null is normalised to empty so the join options never carry a null code.
            this.roomCode = roomCode ?? "";
        }

        public bool Joined => room != null;
        public string Phase => room?.State?.phase ?? "";
        public int CurrentSeat => room?.State?.currentSeat ?? 0;
        /// <summary>
        /// The cast turns the sbyte into int; -1 means no winner yet and is also returned before
        /// joining.
        /// </summary>
        public int WinnerSeat => (int)(room?.State?.winnerSeat ?? -1);
        /// <summary>
        /// Defaults to true before joining, matching the schema's initial openTable value.
        /// </summary>
        public bool OpenTable => room?.State?.openTable ?? true;
        public bool LastShotFoul => room?.State?.lastShotFoul ?? false;

        /// <summary>Fresh snapshot (id,x,z,pocketed) from server state; empty if unavailable.</summary>
        public List<BallSnap> Balls()
        {
            // 16 is only an initial capacity; the list takes however many balls the server sends.
            var ls = new List<BallSnap>(16);
            var sp = room?.State;
            if (sp == null) return ls;
            for (int i = 0; i < sp.balls.Count; i++)
            {
                var b = sp.balls[i];
                ls.Add(new BallSnap { id = (int)b.id, x = b.x, z = b.z, pocketed = b.pocketed });
            }
            return ls;
        }
        public int MySeat
        {
            get
            {
                var st = room?.State;
                // Returns -1 both before joining and when this session holds no seat, e.g. while
                // still matchmaking.
                if (st == null || string.IsNullOrEmpty(mySessionId)) return -1;
                for (int i = 0; i < st.seats.Count; i++)
                    if (st.seats[i].playerId == mySessionId) return i;
                return -1;
            }
        }
        public int BallGroupOf(int seat)
        {
            var st = room?.State;
            // Out-of-range or not-yet-joined seats read as group 0, the same as the schema default
            // for an unassigned group.
            if (st == null || seat < 0 || seat >= st.seats.Count) return 0;
            return (int)st.seats[seat].ballGroup;
        }

        /// <summary>Display name for a seat (may be empty until server sets it).</summary>
        public string LabelOf(int seat)
        {
            var st = room?.State;
            if (st == null || seat < 0 || seat >= st.seats.Count) return "";
            return st.seats[seat].label;
        }

        /// <summary>True when this seat has no connected player.</summary>
        public bool SeatVacant(int seat)
        {
            var st = room?.State;
            if (st == null || seat < 0 || seat >= st.seats.Count) return true;
            var s = st.seats[seat];
            // A seat that has a player but is disconnected still counts as vacant.
            return string.IsNullOrEmpty(s.playerId) || !s.connected;
        }

        /// <summary>Called from main thread. Async connect; events marshal asynchronously.</summary>
        public async void Start()
        {
            try
            {
                Debug.Log("[BilliardsPvp] connecting " + endpoint + " code=" + roomCode);
                client = new ColyseusClient(endpoint);
                var options = new Dictionary<string, object>
                {
                    ["name"] = playerName,
                    ["code"] = roomCode,
                };
                // JoinOrCreate matches on the options, so players sharing a code land in the same
                // room.
                var r = await client.JoinOrCreate<BilliardsStateSchema>("billiards", options, null);
                // Dispose()/cancel-after-connect race: if Exit tore down the session while joining, drop the
                // orphaned room — never subscribe/junk events against the shell that already moved to OUT.
                if (disposed)
                {
                    try { r.Leave(true); } catch { }
                    return;
                }

                // Handlers are attached only after the disposed check, so a session torn down
                // mid-join never raises events.
                room = r;
                mySessionId = room.SessionId;
                room.OnStateChange += OnStateChange;
                room.OnError += (code, msg) =>
                {
                    Debug.LogError($"[BilliardsPvp] room error {code}: {msg}");
                    Faulted?.Invoke(msg);
                };
                // Any server disconnect (including code 1000) ⇒ Exit the minigame, never the casino lobby.
                room.OnLeave += (code) =>
                {
                    // A leave caused by our own Dispose sets disposed first, so it is not reported
                    // as a fault.
                    if (disposed) return;
                    Debug.LogWarning($"[BilliardsPvp] room leave code={code}");
                    Faulted?.Invoke($"disconnected (leave code={code})");
                };
                room.OnMessage<MotionClipMsg>("motion", m => ClipReceived?.Invoke(m));
                room.OnMessage<AimMsg>("aim", m => AimReceived?.Invoke(m));
                // Quick-chat relay: forward local panel presets over the room; adopt opponent's
                // (sid = sender's session id, authority-relayed) so the panel labels their presses.
                room.OnMessage<FenmeLia.Shared.Views.QuickChatRelay.Msg>("qc",
                    m => FenmeLia.Shared.Views.QuickChatRelay.OnRemote(m.sid, m.key));
                // Attach is paired with Detach in Dispose; the null-conditional covers sends after
                // room is cleared.
                FenmeLia.Shared.Views.QuickChatRelay.Attach(key => { try { room?.Send("qc", key); } catch { } });
                Debug.Log("[BilliardsPvp] joined room=" + room.RoomId + " session=" + mySessionId);
            }
            catch (Exception e)
            {
                Debug.LogError("[BilliardsPvp] connect failed: " + e.Message);
                Faulted?.Invoke(e.Message);
            }
        }

        private void OnStateChange(BilliardsStateSchema st, bool isFirstState)
        {
            // Any change fires, including the uint16 wrap from 65535 to 0, because the test is
            // inequality, not greater-than.
            if (st.shotIndex != lastShotIndexSeen)
            {
                lastShotIndexSeen = (int)st.shotIndex;
                // Shots already in the first state are recorded but not replayed, so a late join
                // does not re-simulate a past shot.
                if (!isFirstState)
                    ShotReceived?.Invoke((int)st.shotIndex, (int)st.lastShotSeat,
                        st.lastShotDirX, st.lastShotDirZ, st.lastShotPower);
            }
            if (st.phase != lastPhase)
            {
                lastPhase = st.phase;
                PhaseChanged?.Invoke(st.phase);
            }
            // Raised on every patch, after the shot and phase events for that patch.
            StateSynced?.Invoke();
        }

        public void SendShoot(float dirX, float dirZ, float power)
        {
            SendSafe("shoot", new Dictionary<string, object>
            { ["dirX"] = dirX, ["dirZ"] = dirZ, ["power"] = power });
        }

        public void SendShotResult(List<BallSnap> balls, List<int> pocketedIds, bool cueScratched)
        {
            var arr = new List<Dictionary<string, object>>(balls.Count);
            foreach (var b in balls)
                arr.Add(new Dictionary<string, object> { ["id"] = b.id, ["x"] = b.x, ["z"] = b.z, ["pocketed"] = b.pocketed });
            SendSafe("shotResult", new Dictionary<string, object>
            { ["balls"] = arr, ["pocketedIds"] = pocketedIds, ["cueScratched"] = cueScratched });
        }

        /// <summary>
        /// Sends an empty payload; the message type alone carries the signal.
        /// </summary>
        public void SendTurnReady() => SendSafe("turnReady", new Dictionary<string, object>());

        public void SendShotClip(float hz, List<List<BallSnap>> frames)
        {
            int n = frames.Count;
            // Splits into chunks of 8 frames; 20 frames give 3 chunks (8, 8, 4). Zero frames still
            // send one chunk with an empty frame list.
            int chunks = Mathf.Max(1, Mathf.CeilToInt(n / 8f));
            for (int c = 0; c < chunks; c++)
            {
                int begin = c * 8;
                int end = Mathf.Min(begin + 8, n);
                var payloadFrames = new List<Dictionary<string, object>>(end - begin);
                for (int i = begin; i < end; i++)
                {
                    var srcBalls = frames[i];
                    var payloadBalls = new List<Dictionary<string, object>>(srcBalls.Count);
                    foreach (var b in srcBalls)
                        payloadBalls.Add(new Dictionary<string, object>
                        {
                            ["i"] = b.id, ["x"] = b.x, ["z"] = b.z, ["a"] = b.pocketed ? 0 : 1,
                            ["qx"] = b.rot.x, ["qy"] = b.rot.y, ["qz"] = b.rot.z, ["qw"] = b.rot.w,
                        });
                    payloadFrames.Add(new Dictionary<string, object> { ["b"] = payloadBalls });
                }
                SendSafe("motion", new Dictionary<string, object>
                {
                    ["hz"] = hz,
                    ["ci"] = c,
                    ["cc"] = chunks,
                    ["f"] = payloadFrames,
                });
            }
        }

        public void SendAim(float ax, float az)
        {
            SendSafe("aim", new Dictionary<string, object> { ["ax"] = ax, ["az"] = az });
        }

        public void SendExit() => SendSafe("exit", new Dictionary<string, object>());

        /// <summary>
        /// Send failures are logged and swallowed so a dropped connection never throws into
        /// gameplay code; before joining this is a no-op.
        /// </summary>
        private void SendSafe(string type, object payload)
        {
            try { room?.Send(type, payload); }
            catch (Exception e) { Debug.LogWarning($"[BilliardsPvp] send {type} failed: {e.Message}"); }
        }

        public void Dispose()
        {
            // Set before Leave so the OnLeave handler, and a join still in flight, see it and stay
            // silent.
            disposed = true;
            FenmeLia.Shared.Views.QuickChatRelay.Detach();
            try { room?.Leave(true); } catch { }
            room = null;
            client = null;
        }
    }
}
