/*
 * Registers the billiards scene builders and defines ShotReport. Game places a camera looking
 * straight down on the table, then builds the cue ball, fifteen balls racked in a triangle, six
 * trigger pockets, the stick, player and input. It then adds a HUD canvas with turn banner, power
 * bar, pocketed-ball slots, shot clock, badges, cut-in and win panel, followed by UISystem panel
 * entries, feedback binders and GameControl. ShotReport stands in for contact physics: on each
 * physics step it reads the struck cue ball's velocity, picks the first ball on its line, sends
 * the collision and pocket-trigger messages, then stops every body. BallGo, Slots, Badge and Mmf
 * are small builders used by Game.
 */
using System.Collections.Generic;
using ArcadePool3D;
using ArcadePool3D.Flow.Feedback;
using ArcadePool3D.Flow.Graph;
using ArcadePool3D.ScriptableObjects;
using ArcadePool3D.UI;
using Billiards.Adapters;
using Billiards.Shell;
using Minigame.Shell;
using MoreMountains.Feedbacks;
using PointSDK;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Billiards' scenes: Boot, Title (menu), Game (table with cue ball, 15 numbered balls and six pockets,
    /// stick, input, HUD, shot clock, badges, cut-in, win panel) and Result.</summary>
    public static class BilliardsScenes
    {
        public const string FirstScene = "Boot";
        public static readonly string[] Parts = { "013_BilliardsAdapters" };
        /// <summary>
        /// Ball radius. It sets each ball's collider radius, its rest height and the rack spacing.
        /// </summary>
        const float R = 0.28f;

        /// <summary>
        /// The Title scene comes from Build.Title with the menu controller, launcher display and
        /// language switcher types.
        /// </summary>
        public static void Register() => Build.Scenes(Build.Boot<BootController>, Build.Title<MenuController, BilliardsTitleLauncherDisplay, LanguageSwitcher>, Game, Result);

        static void Game()
        {
            var camGo = Build.Go("Main Camera");
            camGo.tag = "MainCamera";
            // The camera is 14 units above the origin and pitched 90° about x, so it looks
            // straight down at the table.
            camGo.transform.position = new Vector3(0f, 14f, 0f);
            camGo.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            var cam = camGo.AddComponent<Camera>();

            // The table: the cue ball on the head string, the rack (1 at the apex, 8 in the middle) on the foot spot,
            // pockets in the corners and the middle of the long rails.
            var table = Build.Go("Table").transform;
            Build.Add<ShotReport>(table.gameObject);
            // The cue ball rests at height R, sitting on the y = 0 plane, at z = -4.
            var cueGo = BallGo("CueBall", table, new Vector3(0f, R, -4f));
            // The stick position, aim direction, aim line and hit point are child objects of the
            // cue ball, so they move with it.
            var cue = Build.Add<MainBall>(cueGo, ("m_Type", Ball.BallType.White), ("m_Body", cueGo.GetComponent<Rigidbody>()),
                ("m_StickPos", Build.Go("StickPos", cueGo.transform).transform), ("m_Direction", Build.Go("Direction", cueGo.transform)),
                ("m_LineRenderer", Build.Go("AimLine", cueGo.transform).AddComponent<LineRenderer>()),
                ("m_HitPoint", Build.Go("HitPoint", cueGo.transform).transform));
            // Fifteen ids fill rows of 1, 2, 3, 4 and 5 balls in order. Index 0 (ball 1) is the
            // apex, and index 4 (ball 8) is the middle of the third row.
            int[] rack = { 1, 9, 2, 10, 8, 3, 11, 4, 12, 5, 13, 6, 14, 7, 15 };
            for (int row = 0, i = 0; row < 5; row++)
                for (int k = 0; k <= row; k++, i++)
                {
                    int id = rack[i];
                    // x = (k − row/2)·2R centres each row, and rows sit 1.74·R apart in z, about
                    // √3·R. For example, row 2, k = 0 gives x = −0.56 and z = 3.5 + 0.9744 =
                    // 4.4744.
                    var go = BallGo("Ball " + id, table, new Vector3((k - row * 0.5f) * 2f * R, R, 3.5f + row * 1.74f * R));
                    var sprite = Sprite.Create(null, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
                    sprite.name = "Ball" + id;
                    // The type follows the number: 8 is Black, 1 to 7 are Solid and 9 to 15 are
                    // Stripe.
                    Build.Add<OtherBalls>(go, ("m_Body", go.GetComponent<Rigidbody>()), ("m_Sprite", sprite),
                        ("m_Type", id == 8 ? Ball.BallType.Black : id < 8 ? Ball.BallType.Solid : Ball.BallType.Stripe));
                }
            // Four corners at x ±3.6, z ±7.2, and two middle pockets at x ±3.75, z 0.
            foreach (var p in new[] { new Vector3(-3.6f, 0f, -7.2f), new Vector3(3.6f, 0f, -7.2f), new Vector3(-3.75f, 0f, 0f),
                                      new Vector3(3.75f, 0f, 0f), new Vector3(-3.6f, 0f, 7.2f), new Vector3(3.6f, 0f, 7.2f) })
            {
                var hole = Build.Go("Hole", table);
                hole.transform.position = p;
                // Each pocket is a trigger sphere of radius 0.4 that carries a Hole component.
                // ShotReport looks pockets up through Hole.
                var trigger = hole.AddComponent<SphereCollider>();
                trigger.isTrigger = true;
                trigger.radius = 0.4f;
                Build.Add<Hole>(hole);
            }
            Build.Add<BallOutOfBoundsResetter>(Build.Go("BallOutOfBoundsResetter"));

            var stick = Build.Go("Stick");
            // The stick starts at the cue ball's position and turns at 60.
            stick.transform.position = cueGo.transform.position;
            Build.Add<Stick>(stick, ("rotationSpeed", 60f));
            Build.Add<Player>(Build.Go("Player"));
            Build.Add<InputControl>(Build.Go("InputControl"));

            // HUD: turn banner, power gauge, pocketed-ball rows, hints, exit, shot clock, badges, cut-in.
            var canvas = Build.Canvas().transform;
            var gameUi = Build.Ui("GameUI", canvas);
            var banner = Build.Ui("Turn", gameUi.transform).AddComponent<Image>();
            // The power gauge starts inactive, and its bar starts with a fill of 0.
            var power = Build.Ui("Power", gameUi.transform, active: false).AddComponent<Image>();
            var powerBar = Build.Ui("PowerBar", power.transform).AddComponent<Image>();
            powerBar.fillAmount = 0f;
            // m_Colors is an empty sprite array, and each player gets a row of seven ball slots.
            var inGameUi = Build.Fill(Build.Add<InGameUI>(gameUi, ("m_Turn", banner), ("Text_Turn", Build.Text("TurnText", banner.transform)),
                ("m_Power", power), ("m_PowerBar", powerBar), ("m_Colors", new Sprite[0]),
                ("m_1stPlayerBalls", Slots("MyBalls", gameUi.transform)), ("m_2ndPlayerBalls", Slots("YourBalls", gameUi.transform))));
            // Fill returns the InGameUI, whose BtnExitGame becomes the Exit button's click
            // handler.
            Build.Button("exitButton", gameUi.transform, "Exit").onClick.AddListener(inGameUi.BtnExitGame);
            // The clock's bar holds its fill and its seconds, so hiding the bar hides both.
            var clock = Build.Ui("ShotClock", gameUi.transform);
            var bar = Build.Ui("barRoot", clock.transform);
            Build.Add<ShotClock>(clock, ("barRoot", bar), ("fill", Build.Ui("fill", bar.transform).AddComponent<Image>()), ("label", Build.Text("label", bar.transform)));
            var badges = Build.Ui("Badges", canvas).transform;
            // Each badge's label gets its localization key: start_label, your_turn or
            // opponent_turn.
            Build.Add<BilliardsBadgeDirector>(badges.gameObject, ("startBadge", Badge("StartBadge", badges, "start_label")),
                ("yourTurnBadge", Badge("YourTurnBadge", badges, "your_turn")), ("opponentTurnBadge", Badge("OpponentTurnBadge", badges, "opponent_turn")));
            var cutIn = Build.Ui("CutIn", canvas, active: false);
            // The cut-in starts inactive, with an Animator on itself and a minimum visible time of
            // 1.5 seconds.
            Build.Add<CutInController>(cutIn, ("animator", cutIn.AddComponent<Animator>()), ("minVisibleSec", 1.5f));

            // The match-end panel, shown by name through UISystem (as is the in-game UI it replaces).
            var winGo = Build.Ui("WinUI", canvas, active: false);
            winGo.AddComponent<CanvasGroup>();
            Build.Fill(Build.Add<WinUI>(winGo, ("m_Winner", Build.Text("Winner", winGo.transform)),
                ("rematchButton", Build.Button("rematchButton", winGo.transform, "Rematch")),
                ("finishButton", Build.Button("finishButton", winGo.transform, "Finish")),
                ("winFeedback", Mmf("WinFeedback", winGo.transform)), ("loseFeedback", Mmf("LoseFeedback", winGo.transform))));
            // The panels are registered under the names "game-ui" and "win-ui".
            Build.Add<UISystem>(Build.Go("UISystem"), ("m_Panels", new List<UISystem.Entry> {
                new UISystem.Entry { name = "game-ui", panel = gameUi }, new UISystem.Entry { name = "win-ui", panel = winGo } }));

            // Presentation: moments and phases to feedbacks, and the flow graph's active state.
            var flow = Build.Go("Flow");
            // Pocketed balls and cue scratches each play their own MMF_Player, and events are
            // logged.
            Build.Add<BilliardsEventMmfBinder>(flow, ("logEvents", true), ("bindings", new[] {
                new BilliardsEventMmfBinder.Binding { eventKey = BilliardsEventKey.BallPocketed, mmf = Mmf("PocketFeedback", flow.transform) },
                new BilliardsEventMmfBinder.Binding { eventKey = BilliardsEventKey.CueScratch, mmf = Mmf("ScratchFeedback", flow.transform) } }));
            Build.Add<StateFeedbackBinder>(flow);
            // The visualizer receives a freshly created GameFlowGraph instance.
            Build.Add<GameFlowVisualizer>(flow, ("graph", ScriptableObject.CreateInstance<GameFlowGraph>()));

            var gameGo = Build.Go("GameControl");
            // GameControl gets the camera, empty ball and sprite lists, and a new DataStorage
            // instance. BilliardsGame goes on the same object.
            Build.Add<GameControl>(gameGo, ("m_Main", cam), ("m_Balls", new List<Ball>()), ("m_Stripes", new List<Sprite>()),
                ("m_Solids", new List<Sprite>()), ("m_Data", ScriptableObject.CreateInstance<DataStorage>()));
            Build.Add<BilliardsGame>(gameGo);
        }

        static void Result()
        {
            var canvas = Build.Canvas().transform;
            Build.Fill(Build.Add<ResultController>(Build.Ui("ResultPanel", canvas)));
        }

        /// <summary>
        /// A ball object tagged "Ball" under the table, with a sphere collider of radius R, a
        /// Rigidbody and a collision sound. The caller adds the ball component.
        /// </summary>
        static GameObject BallGo(string name, Transform table, Vector3 position)
        {
            var go = Build.Go(name, table);
            go.tag = "Ball";
            go.transform.position = position;
            go.AddComponent<SphereCollider>().radius = R;
            go.AddComponent<Rigidbody>();
            Build.Add<BallCollisionSound>(go);
            return go;
        }

        /// <summary>
        /// Seven Image slots named Slot1 to Slot7 under a row object named by the caller.
        /// </summary>
        static Image[] Slots(string name, Transform parent)
        {
            var row = Build.Ui(name, parent).transform;
            var slots = new Image[7];
            for (int i = 0; i < slots.Length; i++) slots[i] = Build.Ui("Slot" + (i + 1), row).AddComponent<Image>();
            return slots;
        }

        /// <summary>
        /// A badge object whose Label child shows the text for the given localization key.
        /// </summary>
        static GameObject Badge(string name, Transform parent, string key)
        {
            var go = Build.Ui(name, parent);
            Build.Add<LocalizedBadgeText>(Build.Text("Label", go.transform).gameObject, ("key", key));
            return go;
        }

        static MMF_Player Mmf(string name, Transform parent) => Build.Go(name, parent).AddComponent<MMF_Player>();
    }

    /// <summary>Unity's physics, reduced to what a shot reports (solving is not rebuilt): the struck cue ball's line is
    /// followed to the first ball on it (their contact is sent as a collision), that ball drops into the pocket nearest
    /// to it (a trigger entry) and the cue ball stops where it met it; a cue ball that meets no ball drops into the pocket
    /// nearest its line (a scratch). Then every body is at rest.</summary>
    public sealed class ShotReport : MonoBehaviour
    {
        /// <summary>
        /// Runs every physics step, but it acts only while the current cue ball is active,
        /// non-kinematic and moving.
        /// </summary>
        void FixedUpdate()
        {
            var cue = MainBall.m_Current;
            if (cue == null || !cue.gameObject.activeInHierarchy || cue.m_Body.isKinematic) return;
            var v = cue.m_Body.linearVelocity;
            var dir = new Vector3(v.x, 0f, v.z);
            // A horizontal speed below 0.1 (squared 0.01) counts as not struck, so nothing is
            // reported.
            if (dir.sqrMagnitude < 0.01f) return;
            dir.Normalize();
            var from = cue.transform.position;
            OtherBalls hit = null;
            float nearest = float.MaxValue;
            // A ball counts when it lies ahead (along > 0), is nearer than the best so far, and
            // sits within 0.56 of the line, which is two ball radii. For example, with dir (0,0,1)
            // and a ball at offset (0.3,0,2), along is 2 and the side offset is 0.3, so it
            // qualifies.
            foreach (var b in FindObjectsByType<OtherBalls>(FindObjectsSortMode.None))
            {
                var d = b.transform.position - from;
                d.y = 0f;
                float along = Vector3.Dot(d, dir);
                if (along > 0f && along < nearest && (d - dir * along).magnitude < 2f * 0.28f) { nearest = along; hit = b; }
            }
            // Every body is stopped before the messages go out. The next step then sees zero
            // velocity and returns, so each shot is reported once.
            foreach (var body in FindObjectsByType<Rigidbody>(FindObjectsSortMode.None)) { body.linearVelocity = Vector3.zero; body.angularVelocity = Vector3.zero; }
            if (hit != null)
            {
                var spot = hit.transform.position;
                // The cue ball receives the hit ball's collider and the velocity read before the
                // stop.
                cue.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = hit.GetComponent<Collider>(), relativeVelocity = v });
                // A zero direction makes Pocket pick the hole nearest the hit ball. The `?.` skips
                // the message when no hole exists.
                Pocket(spot, Vector3.zero)?.SendMessage("OnTriggerEnter", hit.GetComponent<Collider>());
                // The cue ball is set two radii back along its line from the hit ball, where the
                // two would touch.
                cue.transform.position = spot - dir * 2f * 0.28f;
            }
            else Pocket(from, dir)?.SendMessage("OnTriggerEnter", cue.GetComponent<Collider>());
        }

        /// <summary>The pocket nearest a point (no direction), or nearest the line ahead of it.</summary>
        static GameObject Pocket(Vector3 at, Vector3 dir)
        {
            GameObject best = null;
            float bestDistance = float.MaxValue;
            foreach (var hole in FindObjectsByType<Hole>(FindObjectsSortMode.None))
            {
                var d = hole.transform.position - at;
                d.y = 0f;
                float along = Vector3.Dot(d, dir);
                // With a direction, holes level with or behind the point are skipped. With
                // Vector3.zero, along is 0, so every hole stays in and the distance is plain. For
                // example, from the origin with dir (0,0,1), the hole at (−3.75,0,0) is skipped,
                // and the one at (3.6,0,7.2) is 3.6 off the line.
                if (dir != Vector3.zero && along <= 0f) continue;
                float distance = (d - dir * along).magnitude;
                if (distance < bestDistance) { bestDistance = distance; best = hole.gameObject; }
            }
            // Null when there is no hole, or when none lies ahead.
            return best;
        }
    }
}
