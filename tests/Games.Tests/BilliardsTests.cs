/*
 * Drives the billiards minigame through the host and a stepped engine loop, then checks phases, UI
 * text, captured log lines and the messages sent to the scenario server. Each test starts a match
 * with Host.Program.Start and advances frames through the EngineLoop helpers. Until polls a
 * condition while stepping, and Shoot fakes a shot by calling Hit on the cue ball and feeding
 * chosen balls to a pocket trigger. GameControl.m_Current, MainBall.m_Current, Stick.m_Current,
 * the joystick and the win streak are static state shared across tests, so the constructor and
 * Dispose reset them. Solo tests play the CPU, and the PvP test replays a shipped scenario file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ArcadePool3D;
using ArcadePool3D.Flow.Match;
using ArcadePool3D.UI;
using Billiards.Adapters;
using Billiards.Shell;
using Colyseus;
using Minigame.Shell.Boundary;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Joystick = UltimateArcadeShooter.Joystick;

namespace Games.Tests
{
    /// <summary>Billiards from the host's start: a match against the CPU (shots through the stick and the on-screen
    /// joystick, or reported straight to the pockets), a PvP match from the shipped scenario, the end screens and the result.</summary>
    public class BilliardsTests : EngineTest
    {
        /// <summary>
        /// Starts straight into a solo match. The player name in the query reappears in the result
        /// log lines that the tests assert on.
        /// </summary>
        const string Solo = "http://localhost/billiards/?mode=solo&player=Ann";

        /// <summary>
        /// Runs before every test.
        /// </summary>
        public BilliardsTests()
        {
            // The streak is static, so without this reset a previous test's wins would change
            // streakText and the points totals.
            BilliardsWinStreak.Reset();
        }

        /// <summary>
        /// Undoes the joystick inputs before the base teardown.
        /// </summary>
        public override void Dispose()
        {
            // GeneralJoystick is static. A test that fails between press and release would
            // otherwise leave A pressed or the stick held for the next test.
            Joystick.GeneralJoystick.ButtonA.Pressed = false;
            Joystick.GeneralJoystick.LeftStick.Hold = false;
            base.Dispose();
        }

        /// <summary>
        /// Null until the game scene has loaded, so the waits check it before touching Fsm.
        /// </summary>
        static GameControl Gc => GameControl.m_Current;
        static BilliardPhase Phase => Gc.Fsm.CurrentPhase;
        /// <summary>
        /// Steps the engine until the condition holds or the given engine seconds pass, and returns
        /// whether it held. The default allows 10 s.
        /// </summary>
        static bool Until(Func<bool> condition, float seconds = 10f) => EngineLoop.RunUntil(condition, seconds);
        /// <summary>
        /// Gives null when either the object or its TMP_Text is missing, so tests can assert
        /// absence by comparing with null.
        /// </summary>
        static string Text(string name) => Host.Input.Find(name)?.GetComponent<TMP_Text>()?.text;
        /// <summary>
        /// Reads the captured log under its lock and matches any line that contains the fragment.
        /// </summary>
        static bool Logged(string part) { lock (UnityEngine.Debug.Lines) return UnityEngine.Debug.Lines.Any(l => l.Contains(part)); }
        /// <summary>
        /// Id 0 resolves to the cue ball. Other ids match by name among inactive balls as well,
        /// because pocketed balls are deactivated, and Single throws if the name is missing or
        /// duplicated.
        /// </summary>
        static GameObject Ball(int id) => id == 0 ? MainBall.m_Current.gameObject
            : UnityEngine.Object.FindObjectsByType<OtherBalls>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single(b => b.name == "Ball " + id).gameObject;
        /// <summary>
        /// Lists what the client sent to the most recent scenario room, filtered by message type.
        /// </summary>
        static SentMessage[] Sent(string type) => ScenarioServer.LastRoom.Sent.Where(m => m.Type == type).ToArray();

        /// <summary>A match against the CPU, up to the player's first aim.</summary>
        static void StartSolo()
        {
            // The solo URL skips the title, so the match must reach the player's aim within 3 s.
            Host.Program.Start("billiards", Solo);
            Assert.True(Until(() => Gc != null && Gc.Fsm != null && Phase == BilliardPhase.Hitting, 3));
        }

        /// <summary>The player's shot (the power gauge left empty), and what the table reports: these balls reach a
        /// pocket (0 = the cue ball); then until the rules have handed the table to someone.</summary>
        static void Shoot(params int[] pocketed)
        {
            // A shot is only valid while the player is aiming.
            Assert.Equal(BilliardPhase.Hitting, Phase);
            // The gauge is left untouched, so the shot goes out with no fill.
            MainBall.m_Current.Hit();
            // Any pocket will do. Each listed ball is fed to this one trigger in the order given,
            // so the rules see them as one shot's pots.
            var hole = UnityEngine.Object.FindFirstObjectByType<Hole>();
            foreach (int id in pocketed) hole.OnTriggerEnter(Ball(id).GetComponent<Collider>());
            // Waits for a settled table: the player aiming again, the CPU's turn, or a win or
            // loss.
            Assert.True(Until(() => Phase == BilliardPhase.Hitting || Phase == BilliardPhase.AITurn || Phase == BilliardPhase.Win || Phase == BilliardPhase.Lose));
        }

        /// <summary>Presses the on-screen joystick's A button for one frame.</summary>
        static void PressA()
        {
            // Holding A for exactly one step gives the joystick a single press, not a held button.
            Joystick.GeneralJoystick.ButtonA.Pressed = true;
            EngineLoop.Step();
            Joystick.GeneralJoystick.ButtonA.Pressed = false;
            // 0.1 s lets the press's effect, such as the gauge opening, appear before the next
            // check.
            EngineLoop.Run(0.1f);
        }

        [Fact]
        public void TitleSwitchesTheLanguageAndPlayFallsBackToTheCpuWithoutAServer()
        {
            // With no URL the game boots to the title scene.
            Host.Program.Start("billiards");
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "Title", 2));
            // Gives the title 0.2 s to fill its labels before they are read.
            EngineLoop.Run(0.2f);
            Assert.Equal("English", Text("languageLabel"));
            // One click moves the language from English to Japanese.
            Assert.True(Host.Input.Click("languageButton"));
            Assert.Equal("日本語", Text("languageLabel"));
            // Play has no server to find here, so the logged fallback must hand seat 1 to the CPU.
            Assert.True(Host.Input.Click("playButton"));
            Assert.True(Until(() => Gc?.Fsm != null && Phase == BilliardPhase.Hitting, 3));
            Assert.True(Logged("[PvpMatchDriver] 対戦相手が見つからないため NPC 戦へフォールバック"));
            Assert.IsType<NpcPlayerAgent>(Gc.AgentForSeat(1));
            Assert.Null(Host.Input.Find("Turn/TurnText")); // the wait for an opponent is over
            // The badge now reads in Japanese because of the earlier language switch.
            Assert.True(Until(() => Text("YourTurnBadge/Label") == "あなたの番", 3));
        }

        [Fact]
        public void TheStickAimsTheCueBallAndTheBreakPotAssignsThatColour()
        {
            StartSolo();
            // Routes aiming and shooting through the on-screen joystick.
            InputControl.m_Main.m_MobileControl = true;
            // Turn the stick left with the joystick, about 6.5 degrees: the line now meets the 10 first.
            Joystick.GeneralJoystick.LeftStick.StickDirection = new Vector2(-1f, 0f);
            Joystick.GeneralJoystick.LeftStick.Hold = true;
            // sin 6.5° ≈ 0.113, so a forward.x below -0.11 means the stick has turned left by a
            // little over 6.3°.
            Assert.True(Until(() => Stick.m_Current.transform.forward.x < -0.11f, 3));
            Joystick.GeneralJoystick.LeftStick.Hold = false;
            EngineLoop.Run(0.1f);
            PressA();                                             // opens the power gauge
            Assert.True(Host.Input.Find("Power") != null);
            // The gauge fills for 0.5 s before the second press fires it.
            EngineLoop.Run(0.5f);
            PressA();                                             // shoots with the gauge's fill
            // The logged colour assignment and a return to Hitting together show that the break
            // pot kept the table.
            Assert.True(Until(() => Logged("[BilliardsEventMmfBinder] ColorAssigned") && Phase == BilliardPhase.Hitting, 4));
            Assert.False(Ball(10).activeSelf);
            // The 10 is a stripe, so stripes go to the first player and solids to the second, and
            // turn 0 stays with the shooter.
            Assert.Equal(("Stripe", "Solid", 0), (Gc.m_1stPlayer, Gc.m_2ndPlayer, Gc.m_Turn));
            // The first slot of the player's rack shows the sprite of the ball that was sunk.
            Assert.Equal("Ball10", Host.Input.Find("MyBalls/Slot1").GetComponent<Image>().sprite.name);
            Assert.True(Logged("[BilliardsEventMmfBinder] FirstImpact"));
            EngineLoop.Run(0.5f);
            Assert.StartsWith("29.", Text("ShotClock/barRoot/label"));   // a fresh 30 s for the next shot
        }

        [Fact]
        public void OwnColourPlaysOnTheOpponentsIsAFoulAndTheCpuThenShoots()
        {
            StartSolo();
            Shoot(1);                                              // the break: solids for the player
            Shoot(2);
            // Sinking an own-colour ball keeps turn 0 and the aiming phase.
            Assert.Equal((0, BilliardPhase.Hitting), (Gc.m_Turn, Phase));
            Assert.True(Logged("[BilliardsEventMmfBinder] PotContinue"));
            Shoot(3, 9);                                           // a stripe with it: foul, the CPU's table
            Assert.Equal(1, Gc.m_Turn);
            Assert.True(Logged("[BilliardsEventMmfBinder] Foul"));
            Assert.True(Until(() => Text("OpponentTurnBadge/Label") == "Opponent's turn", 3));
            Assert.True(Until(() => Phase == BilliardPhase.InMotion, 4));   // the CPU aims and shoots
        }

        [Fact]
        public void AnNpcOnTheFirstSeatAimsAtTheFirstSeatsColour()
        {
            StartSolo();
            Shoot(1);                                              // the break: solids for the first seat
            // A second NPC agent for seat 0 starts a turn directly on the live control, so its aim
            // can be inspected before it shoots.
            new NpcPlayerAgent(0, "CPU").BeginTurn(new ArcadePool3D.Flow.GameContext { Control = Gc });
            EngineLoop.Run(1.5f);                                  // aimed, not yet shot
            var aim = Stick.m_Current.transform.forward.normalized;
            var from = MainBall.m_Current.transform.position;
            // Picks the active, non-black ball whose direction from the cue ball has the largest
            // dot product with the aim, which is the smallest angle.
            var target = Gc.m_Balls.Where(b => b.gameObject.activeSelf && b.m_Type != ArcadePool3D.Ball.BallType.Black)
                .OrderByDescending(b => Vector3.Dot((b.transform.position - from).normalized, aim)).First();
            // Seat 0 took solids on the break, so the NPC must aim at a solid.
            Assert.Equal(ArcadePool3D.Ball.BallType.Solid, target.m_Type);
        }

        [Fact]
        public void AScratchHandsOverTheTableWithTheCueBallBackInHand()
        {
            StartSolo();
            Shoot(1);
            // The spot a scratched cue ball is returned to.
            var home = Gc.m_StartingPos;
            // Moving the cue ball off that spot first makes its return observable.
            MainBall.m_Current.transform.position = new Vector3(1f, home.y, 2f);
            // The 2 sinks with the cue ball (id 0), which is a scratch.
            Shoot(2, 0);
            Assert.True(Logged("[BilliardsEventMmfBinder] CueScratch"));
            Assert.True(Logged("[BilliardsEventMmfBinder] CuePlaced"));
            // The scratch passes the table to seat 1.
            Assert.Equal(1, Gc.m_Turn);
            Assert.True(MainBall.m_Current.gameObject.activeSelf);
            // The cue ball is active again and sits exactly on the starting spot.
            Assert.Equal(home, MainBall.m_Current.transform.position);
        }

        [Fact]
        public void PauseStopsTheShotClockAndTheStickUntilPlayResumes()
        {
            StartSolo();
            // Setting the state directly puts the match into the Pause phase.
            Gc.m_State = GameControl.State.Pause;
            InputControl.m_Main.m_MobileControl = true;
            // A press made while paused.
            PressA();
            // 35 s runs past the 30 s shot clock.
            EngineLoop.Run(35f);
            Assert.Equal(BilliardPhase.Pause, Phase);                        // no auto shot at 30 s
            Assert.Null(Host.Input.Find("Power"));                           // the press opened no gauge
            // While paused the clock bar is hidden through its CanvasGroup.
            Assert.Equal(0f, Host.Input.Find("ShotClock/barRoot").GetComponent<CanvasGroup>().alpha);
            // Resuming returns the state to Hitting.
            Gc.m_State = GameControl.State.Hitting;
            EngineLoop.Run(0.5f);
            // The clock restarts from 30 s instead of continuing from where it stopped.
            Assert.StartsWith("29.", Text("ShotClock/barRoot/label"));
            Assert.Equal(1f, Host.Input.Find("ShotClock/barRoot").GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void TheEightWinsOnlyForAShooterWhoClearedTheirColourWithoutScratching()
        {
            StartSolo();
            Shoot(8);                                              // on the break: lost
            Assert.Equal(BilliardPhase.Lose, Phase);
            Assert.True(Until(() => Text("Winner") == "You lose", 2));
            // Rematch replays against the CPU, and StartAgain waits for the fresh rack.
            Assert.True(Host.Input.Click("rematchButton"));
            StartAgain();
            Shoot(1);
            // Together with the 1 on the break, this clears all seven solids.
            Shoot(2, 3, 4, 5, 6, 7);
            Shoot(8, 0);                                           // all seven, but the cue ball went down too
            Assert.Equal(BilliardPhase.Lose, Phase);
            // The click is retried inside Until because Click returns false until the end screen's
            // button can be pressed.
            Assert.True(Until(() => Host.Input.Click("rematchButton"), 2));
            StartAgain();
            Shoot(1);
            Shoot(2, 3, 4, 5, 6, 7);
            // The eight after a cleared colour and no scratch wins.
            Shoot(8);
            Assert.Equal(BilliardPhase.Win, Phase);
            Assert.True(Until(() => Text("Winner") == "You win!", 2));
        }

        static void StartAgain()
        {
            // Also requires 15 balls in m_Balls, so the wait passes only once the new rack is
            // built and not on the finished table.
            Assert.True(Until(() => Gc != null && Gc.Fsm != null && Phase == BilliardPhase.Hitting && Gc.m_Balls.Count == 15, 3));
        }

        [Fact]
        public void TwoWinsShowTheStreakAndTheResultReportsAndEarnsItsPoints()
        {
            // Starts a launcher point server on the build's pipe with a starting balance of 1000
            // in a points file under the test directory. It is disposed when the test ends.
            using var launcher = new Launcher.LauncherServer(Host.Build.PointPipe, Path.Combine(Dir, "points.json"), 1000).Start();
            StartSolo();
            for (int match = 1; match <= 2; match++)
            {
                Shoot(1);
                Shoot(2, 3, 4, 5, 6, 7);
                Shoot(8);
                Assert.True(Until(() => Text("Winner") == "You win!", 2));
                // A single win shows no streak text yet.
                if (match == 1) { Assert.Null(Text("streakText")); Assert.True(Host.Input.Click("rematchButton")); StartAgain(); }
            }
            Assert.Equal("2 wins in a row", Text("streakText"));
            // The two wins together add up to 200 points in the match data.
            Assert.Equal(200, Gc.m_Data.m_Points);
            Assert.True(Host.Input.Click("finishButton"));
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "Result", 2));
            // One step lets the Result scene fill its texts.
            EngineLoop.Step();
            Assert.Equal("You win!", Text("outcomeText"));
            Assert.Equal("Points  +200 pt", Text("scoreText"));
            Assert.True(Logged("\"type\":\"billiards-result\",\"playerName\":\"Ann\",\"mode\":\"solo\",\"result\":\"win\",\"gain\":200"));
            // The credit reaches the launcher asynchronously. This polls for up to 300 steps with
            // 10 ms sleeps until the balance is 1000 + 200 = 1200.
            for (int i = 0; i < 300 && launcher.Store.Read().balance != 1200; i++) { EngineLoop.Step(); Thread.Sleep(10); }
            Assert.Equal(1200, launcher.Store.Read().balance);
            // Finishing clears the static streak.
            Assert.Equal(0, BilliardsWinStreak.Wins);
        }

        [Fact]
        public void PvpPlaysTheOpponentsFramesSendsTheLocalShotAndEndsOnTheServersWinner()
        {
            // A PvP URL with a room code, played against the shipped billiards scenario.
            Host.Program.Start("billiards", "http://localhost/billiards/?mode=pvp&player=Ann&room=R1",
                Path.Combine(Host.Program.RepoRoot, "host", "scenarios", "billiards.json"));
            Assert.True(Until(() => Gc?.Fsm != null && Phase == BilliardPhase.AITurn, 3));          // Bob breaks
            // The cut-in shows while the opponent's frames play back.
            Assert.True(Until(() => UnityEngine.Object.FindFirstObjectByType<CutInController>()?.IsShowing == true, 5));
            Assert.True(Until(() => Phase == BilliardPhase.Hitting, 8));                          // played back: Ann's turn
            // Ball 1 ends where the replayed frames left it.
            Assert.Equal(new Vector3(2f, 0.28f, 1f), Ball(1).transform.position);
            // The client reported its turn as ready exactly once.
            Assert.Single(Sent("turnReady"));
            InputControl.m_Main.m_MobileControl = true;
            PressA();
            EngineLoop.Run(0.5f);
            PressA();
            var shoot = Assert.Single(Sent("shoot"));
            // The untouched stick aims straight along z, so dirZ is 1 to three decimals.
            Assert.Equal(1f, (float)shoot.Payload["dirZ"], 3);
            Assert.True(Sent("motion").Length > 0);                                               // the precomputed frames
            // One shot result is reported once the local shot has run.
            Assert.True(Until(() => Sent("shotResult").Length == 1, 4));
            Assert.True(Until(() => Text("Winner") == "You win!", 12));                            // Bob sank the 8 early
            // The 8 and the 3 were sunk by the opponent's replayed play.
            Assert.False(Ball(8).activeSelf);
            Assert.False(Ball(3).activeSelf);
            // m_1stPlayer ends with solids.
            Assert.Equal("Solid", Gc.m_1stPlayer);
            Assert.True(Host.Input.Click("finishButton"));
            // The result screen shows the room code.
            Assert.True(Until(() => Text("modeText") == "Room R1", 2));
            // The PvP win reports a gain of 100.
            Assert.True(Logged("\"type\":\"billiards-result\",\"playerName\":\"Ann\",\"mode\":\"pvp\",\"result\":\"win\",\"gain\":100"));
        }
    }
}
