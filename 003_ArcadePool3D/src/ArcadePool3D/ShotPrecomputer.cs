using System.Collections.Generic;
using Billiards.Adapters;
using UnityEngine;

namespace ArcadePool3D
{
    /// <summary>
    /// Fast-forwards the physics of a shot with Physics.Simulate, records ball snapshots,
    /// and then restores the scene to its state before the shot.
    /// </summary>
    public static class ShotPrecomputer
    {
        private const float MoveEps2 = 0.0004f; // squared minimum movement (2cm) for a ball to be recorded again

        public static bool IsActive { get; private set; }

        public struct Result
        {
            public List<List<BilliardsPvpSession.BallSnap>> frames; // recorded frames
            public float hz;        // Effective recording rate
            public int simSteps;           // Simulated fixed steps
            public float simSeconds;
            public List<int> pocketed;  // Pocketed ball ids in order (1..15)
            public bool cueScratched;
            public bool restoredOk;        // Did the cue ball return to its original position?
        }

        /// <summary>
        /// Applies an impulse of dir * power to the cue ball, simulates until all balls stop,
        /// and returns the recorded ball positions per frame.
        /// </summary>
        public static Result Precompute(
            Vector3 dir, float power,
            float recordHz = 20f, float stopThreshold = 0.1f, float maxSeconds = 24f)
        {
            // This is returned even on early exit, with empty frames and restoredOk false.
            var res = new Result { frames = new List<List<BilliardsPvpSession.BallSnap>>(256), pocketed = new List<int>(4), hz = recordHz };
            var hb = MainBall.m_Current;
            if (hb == null || hb.m_Body == null)
            {
                Debug.LogWarning("[ShotPrecomputer] 手玉不在で中止"); return res;
            }

            // ---- ball list (active object balls 1..15, then the cue ball as id 0) ----
            var balls = new List<Ball>(16);
            var ids = new List<int>(16);
            foreach (var ob in Object.FindObjectsByType<Ball>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (ob is MainBall) continue;
                if (ob.m_Body == null) continue;
                if (!ob.gameObject.activeSelf) continue; // already pocketed
                // Only names that parse to ids 1..15 are simulated. Other balls are left out.
                int id = GameControl.ParseBallId(ob.gameObject.name);
                if (id < 1 || id > 15) continue;
                balls.Add(ob); ids.Add(id);
            }
            // The cue ball is always last, with id 0.
            balls.Add(hb); ids.Add(0);
            int n = balls.Count;

            var beginPos = new Vector3[n];
            var beginRot = new Quaternion[n];
            var beginVel = new Vector3[n];
            var beginAng = new Vector3[n];
            var beginKin = new bool[n];
            for (int i = 0; i < n; i++)
            {
                var rb = balls[i].m_Body;
                var t = balls[i].transform;
                beginPos[i] = t.position;
                beginRot[i] = t.rotation;
                beginKin[i] = rb.isKinematic;
                // Kinematic bodies store zero velocity, because the restore step sets velocity
                // only on non-kinematic bodies.
                beginVel[i] = rb.isKinematic ? Vector3.zero : rb.linearVelocity;
                beginAng[i] = rb.isKinematic ? Vector3.zero : rb.angularVelocity;
            }

            var mainBegin = hb.transform.position;

            float dt = Time.fixedDeltaTime;
            // A frame is recorded every recEvery steps. For example, dt 0.02 at 30 Hz gives 1.67,
            // which rounds to 2, so the effective rate is 1/(0.02*2) = 25 Hz.
            int recEvery = Mathf.Max(1, Mathf.RoundToInt(1f / recordHz / dt));
            res.hz = 1f / (dt * recEvery); // Effective recording rate
            // Step limit: 24 s at dt 0.02 gives 1200 steps.
            int hardCap = Mathf.CeilToInt(maxSeconds / dt);
            var savedMode = Physics.simulationMode;
            var seenPocket = new HashSet<int>();
            // Last recorded snapshot per ball; balls that have not moved are not recorded again.
            var lastRec = new Dictionary<int, BilliardsPvpSession.BallSnap>(17);
            int lastStep = 0;
            var sw = System.Diagnostics.Stopwatch.StartNew();

            IsActive = true;
            try
            {
                // In Script mode, physics advances only through Physics.Simulate in this loop.
                Physics.simulationMode = SimulationMode.Script;

                // All balls are made dynamic and at rest, so the run starts from the same state
                // whatever the live motion was.
                for (int i = 0; i < n; i++)
                {
                    var rb = balls[i].m_Body;
                    rb.isKinematic = false;
                    rb.linearVelocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }

                // Same impulse as the cue shot
                hb.m_Body.AddForce(dir.normalized * power, ForceMode.Impulse);

                for (int step = 0; step < hardCap; step++)
                {
                    Physics.Simulate(dt);
                    lastStep = step + 1;

                    // Pocket detection (a pocketed ball is deactivated)
                    for (int i = 0; i < n; i++)
                    {
                        // A pocket shows up as the ball's GameObject having been deactivated
                        // during Simulate. The pocketed list keeps the order balls were first
                        // seen, with no repeats.
                        if (balls[i].gameObject.activeSelf) continue;
                        if (ids[i] == 0) res.cueScratched = true;
                        else if (seenPocket.Add(ids[i])) res.pocketed.Add(ids[i]);
                    }

                    // Step 0 is recorded, so the first frame is the state after the first
                    // simulated step.
                    if (step % recEvery == 0)
                        res.frames.Add(SnapshotDelta(balls, ids, n, lastRec));

                    // Stop when no ball is moving faster than the threshold
                    bool moving = false;
                    for (int i = 0; i < n; i++)
                    {
                        var ob = balls[i];
                        // Inactive or kinematic balls never count as moving.
                        if (!ob.gameObject.activeSelf || ob.m_Body.isKinematic) continue;
                        if (ob.m_Body.linearVelocity.magnitude > stopThreshold) { moving = true; break; }
                    }
                    // The loop ends when every ball is at rest or when hardCap is reached.
                    if (!moving) break;
                }

                // Final resting state
                res.frames.Add(Snapshot(balls, ids, n));

                // Cue ball scratch: put the cue ball back at the respawn spot and record that frame
                if (res.cueScratched)
                {
                    var gc = GameControl.m_Current;
                    Vector3 respawn = gc != null ? gc.CueRespawnSpot() : mainBegin;
                    if (!hb.gameObject.activeSelf) hb.gameObject.SetActive(true);
                    hb.m_Body.linearVelocity = Vector3.zero;
                    hb.m_Body.angularVelocity = Vector3.zero;
                    // The respawn spot supplies x and z, and the cue ball keeps its original
                    // height.
                    hb.transform.position = new Vector3(respawn.x, mainBegin.y, respawn.z);
                    res.frames.Add(Snapshot(balls, ids, n));
                }

                res.simSteps = lastStep;
                res.simSeconds = lastStep * dt;
            }
            finally
            {
                // ---- Restore the scene to its original state ----
                Physics.simulationMode = savedMode;
                // Being in finally, the restore runs even if simulation throws: mode, active
                // state, transforms, kinematic flag and velocities.
                IsActive = false;
                for (int i = 0; i < n; i++)
                {
                    var ob = balls[i];
                    var rb = ob.m_Body;
                    var t = ob.transform;
                    if (!ob.gameObject.activeSelf) ob.gameObject.SetActive(true);
                    t.position = beginPos[i];
                    t.rotation = beginRot[i];
                    rb.isKinematic = beginKin[i];
                    if (!beginKin[i])
                    {
                        rb.linearVelocity = beginVel[i];
                        rb.angularVelocity = beginAng[i];
                    }
                }
                // Transform edits are pushed to the physics scene so the next live step starts
                // from the restored positions.
                Physics.SyncTransforms();
                // 1e-6 is a squared distance, which is a tolerance of 0.001.
                res.restoredOk = (hb.transform.position - mainBegin).sqrMagnitude < 1e-6f;
            }

            sw.Stop();
            Debug.Log($"[ShotPrecomputer] {res.simSteps} step ({res.simSeconds:0.0}s 相当) を {sw.ElapsedMilliseconds}ms で早回し — frames={res.frames.Count} pocketed={res.pocketed.Count}{(res.cueScratched ? " +scratch" : "")} restored={res.restoredOk}");
            return res;
        }

        /// <summary>
        /// Records every ball, including pocketed ones, with pocketed set.
        /// </summary>
        static List<BilliardsPvpSession.BallSnap> Snapshot(List<Ball> balls, List<int> ids, int n)
        {
            var list = new List<BilliardsPvpSession.BallSnap>(n);
            for (int i = 0; i < n; i++)
            {
                var t = balls[i].transform;
                list.Add(new BilliardsPvpSession.BallSnap
                {
                    id = ids[i],
                    x = t.position.x,
                    z = t.position.z,
                    pocketed = !balls[i].gameObject.activeSelf,
                    rot = t.rotation
                });
            }
            return list;
        }

        /// <summary>Snapshot of only the balls that moved or changed pocket state since their last record</summary>
        static List<BilliardsPvpSession.BallSnap> SnapshotDelta(
            List<Ball> balls, List<int> ids, int n, Dictionary<int, BilliardsPvpSession.BallSnap> lastRec)
        {
            var list = new List<BilliardsPvpSession.BallSnap>(8);
            for (int i = 0; i < n; i++)
            {
                var t = balls[i].transform;
                var snap = new BilliardsPvpSession.BallSnap
                {
                    id = ids[i],
                    x = t.position.x,
                    z = t.position.z,
                    pocketed = !balls[i].gameObject.activeSelf,
                    rot = t.rotation
                };
                // A ball's first record is always added, so the first delta frame has every ball.
                // After that, a ball is added only when it moved more than 2 cm in x/z or its
                // pocket state changed.
                if (lastRec.TryGetValue(snap.id, out var prev))
                {
                    float dx = prev.x - snap.x, dz = prev.z - snap.z;
                    if (dx * dx + dz * dz <= MoveEps2 && prev.pocketed == snap.pocketed) continue;
                }
                list.Add(snap);
                lastRec[snap.id] = snap;
            }
            return list;
        }
    }
}
