/*
 * Runs Reversi from the host's start against the shipped solo scenario or against matches
 * assembled by Match, checking the board, hints, counts and messages the client sends. Start
 * resets the scenario server and the log before each launch, so ScenarioServer.LastRoom and Logged
 * refer only to the current run. Moves go through Play, which waits until a square is armed with a
 * hint before clicking, and the board state is read back through BoardView, hint markers and the
 * top-bar text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Colyseus;
using Reversi.Logic;
using Reversi.Views;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Debug = UnityEngine.Debug;

namespace Games.Tests
{
    /// <summary>Reversi from the host's start: the shipped solo scenario (Black: d3, NPC e3, Black f3, NPC passes, Black
    /// wins 6-1) or small scenarios of its own, played through the game's own classes.</summary>
    public class ReversiTests : EngineTest
    {
        const string Url = "http://localhost/reversi/?mode=solo&player=Ann";
        static readonly string Shipped = Path.Combine(Host.Program.RepoRoot, "host", "scenarios", "reversi.json");

        /// <summary>A solo match up to Black's first turn (the starting four discs, legal cells), then the given steps.</summary>
        static string Match(string steps, string legal = "19,26,37,44", string options = "") => $$"""
            { {{options}} "state": { "phase": "waiting", "players.$session": { "name": "Ann", "color": 1 },
                "players.npc": { "name": "NPC", "isNpc": true, "color": 2 }, "board": [{{string.Join(",", new int[64])}}] },
              "steps": [
                { "after": 0.1, "set": { "phase": "setup", "roundIndex": 1, "board.27": 2, "board.28": 1, "board.35": 1, "board.36": 2 } },
                { "onMessage": "setupReady", "set": { "phase": "playing", "currentTurnColor": 1, "legalMovesCsv": "{{legal}}", "timerDeadlineMsLow": 1 } }
                {{steps}} ] }
            """;

        static void Start(string scenario = null, string url = Url)
        {
            // Clearing the server's last room and the log keeps messages and lines from an earlier
            // test out of this test's checks.
            ScenarioServer.Reset();
            lock (Debug.Lines) Debug.Lines.Clear();
            Host.Program.Start("reversi", url, scenario ?? Shipped);
        }

        /// <summary>
        /// The default allows 15 s of simulated time for animations and NPC replies.
        /// </summary>
        static bool Until(Func<bool> condition, float seconds = 15f) => EngineLoop.RunUntil(condition, seconds);
        static BoardView Board => UnityEngine.Object.FindAnyObjectByType<BoardView>();
        /// <summary>
        /// Each hint marker's local position is divided by the cell pitch and rounded, x giving one
        /// board coordinate and negated z the other, then mapped to a cell index and sorted, so
        /// hints can be compared with the server's legal list.
        /// </summary>
        static int[] Hints => UnityEngine.Object.FindObjectsByType<HintMarkerView>(FindObjectsSortMode.None)
            .Select(h => BoardIndex.ToCell(Mathf.RoundToInt(h.transform.localPosition.x / BoardLayout.CellPitch),
                Mathf.RoundToInt(-h.transform.localPosition.z / BoardLayout.CellPitch))).OrderBy(c => c).ToArray();
        static string Text(string path) => GameObject.Find(path)?.GetComponent<TMP_Text>()?.text;
        /// <summary>
        /// Black's count then White's, joined as "4-1".
        /// </summary>
        static string Counts => Text("Canvas/Game/TopBar/BlackBox/Count") + "-" + Text("Canvas/Game/TopBar/WhiteBox/Count");
        static string Center => Text("Canvas/Game/CenterInfo/Label");
        static string Scene => SceneManager.GetActiveScene().name;
        static SentMessage[] Sent(string type) => ScenarioServer.LastRoom.Sent.Where(m => m.Type == type).ToArray();
        static bool Logged(string part) { lock (Debug.Lines) return Debug.Lines.Any(l => l.Contains(part)); }

        /// <summary>Clicks a square once it is armed for the player.</summary>
        static void Play(string square, int cell)
        {
            // Clicking before the cell is armed would send nothing, so the test first waits for
            // the hint at that cell.
            Assert.True(Until(() => Hints.Contains(cell)), "no hint at " + square);
            Assert.True(Host.Input.Click(square));
        }

        [Fact]
        public void LaunchWithAModeOpensTheGameAndJoinsItsRoom()
        {
            Start();
            Assert.True(Until(() => ScenarioServer.LastRoom != null, 2f));
            Assert.Equal("Game", Scene);
            // The url's mode and player name are passed to the room as its join options.
            Assert.Equal("solo", ScenarioServer.LastRoom.Options["mode"]);
            Assert.Equal("Ann", ScenarioServer.LastRoom.Options["name"]);
        }

        [Fact]
        public void TitleFriendCodeJoinsThatRoom()
        {
            Start(url: "http://localhost/reversi/");
            Assert.True(Until(() => Scene == "Title", 2f));
            EngineLoop.Run(0.1f);
            Host.Input.Click("friendPlayButton");
            EngineLoop.Run(0.1f);
            // The code typed in lower case is joined in upper case, as "AB12", and friend play
            // uses pvp mode.
            Host.Input.Type("roomCodeInput", "ab12");
            Host.Input.Click("joinButton");
            Assert.True(Until(() => ScenarioServer.LastRoom != null, 2f));
            Assert.Equal("Game", Scene);
            Assert.Equal("pvp", ScenarioServer.LastRoom.Options["mode"]);
            Assert.Equal("AB12", ScenarioServer.LastRoom.Options["code"]);
        }

        [Fact]
        public void SetupShowsTheStartingDiscsThenArmsTheLegalCellsAndAClickSendsThatCell()
        {
            Start();
            // The four armed cells are the legal moves of the setup step, and one setupReady shows
            // that the client reported the setup as shown.
            Assert.True(Until(() => Hints.Length == 4));
            Assert.Equal(new[] { 19, 26, 37, 44 }, Hints);
            Assert.Equal("2-2", Counts);
            Assert.Single(Sent("setupReady"));
            Host.Input.Click("d3");
            // Clicking d3 sends a single place action carrying cell 19.
            var place = Assert.Single(Sent("action"));
            Assert.Equal("place", (string)place.Payload["action"]);
            Assert.Equal(19, (int)place.Payload["cell"]);
        }

        [Fact]
        public void ServerMovesAndPassesAreShownWithTheirFlipsAndTheCountsFollow()
        {
            Start();
            Play("d3", 19);
            // Black's d3 adds one disc and flips one white disc, turning 2-2 into 4-1.
            Assert.True(Until(() => Counts == "4-1"));
            Play("f3", 21);                                   // after the NPC's e3, which turned e4 white
            Assert.True(Until(() => Counts == "6-1"));
            // After f3, cells 20 and 28 are black, so the flips shown follow the server's move.
            Assert.Equal(DiscColor.Black, Board.DiscAt(20).Color);
            Assert.Equal(DiscColor.Black, Board.DiscAt(28).Color);
            // White has no move left and the server's pass is announced in the centre label.
            Assert.True(Until(() => Center == "White passes", 5f));
        }

        [Fact]
        public void ShowdownShowsTheWinnerAndContinueStartsTheNextRound()
        {
            Start();
            Play("d3", 19);
            Play("f3", 21);
            Assert.True(Until(() => Text("Canvas/Game/PF_WinBadge(Clone)/Label") == "You win"));
            // The continue panel is fully faded in before its button is clicked.
            Assert.True(Until(() => GameObject.Find("Canvas/Game/ContinuePanel").GetComponent<CanvasGroup>().alpha == 1f));
            Assert.Single(Sent("showdownReady"));
            Host.Input.Click("ContinueButton");
            Assert.Single(Sent("intermissionReady"));
            // The continue click sends intermissionReady, and the second setupReady marks the next
            // round's setup; the reset board is back at 2-2.
            Assert.True(Until(() => Sent("setupReady").Length == 2));     // round 2: setup shown again
            Assert.Equal("2-2", Counts);
        }

        [Fact]
        public void LeavingAfterAGameShowsTheResultAndReportsItAndTheExit()
        {
            Start();
            Play("d3", 19);
            Play("f3", 21);
            // The exit choice appears only after the showdown, so the click is retried until it
            // lands.
            Assert.True(Until(() => Host.Input.Click("ExitChoiceButton")));
            Assert.True(Until(() => Scene == "Result", 2f));
            Assert.Equal("exit", (string)Sent("action").Last().Payload["action"]);
            EngineLoop.Run(0.2f);
            // The 6-1 win is shown with the 10 points the log line also reports as chips.
            Assert.Equal("You win  +10 pt", Text("outcomeText"));
            Assert.True(Logged("\"type\":\"reversi-result\",\"playerName\":\"Ann\",\"result\":\"win\",\"myColor\":\"black\",\"blackCount\":6,\"whiteCount\":1,\"gamesWon\":1,\"chips\":10,\"gamesPlayed\":1"));
            Host.Input.Click("exitButton");
            Assert.True(Logged("\"type\":\"reversi-exit\",\"playerName\":\"Ann\""));
            // The result screen's exit reports the exit to the launcher and asks the engine to
            // quit.
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void QuickChatSendsThePhraseAndShowsBothBubbles()
        {
            Start();
            Assert.True(Until(() => Hints.Length == 4));
            Host.Input.Click("chatButton");
            Host.Input.Click("Phrase_qc_greet_1");
            Assert.Equal("\"qc_greet_1\"", Assert.Single(Sent("qc")).Payload.ToJsonString());
            Assert.Equal("Hello!", Text("Canvas/Game/LocalSeat/Bubble_local/Text"));
            Assert.True(Until(() => Text("Canvas/Game/OpponentSeat/Bubble_opponent/Text") == "Wow!", 2f));
        }

        [Fact]
        public void ADroppedConnectionReconnectsAndResumesTheTurn()
        {
            // The drop comes half a second into Black's turn; the reconnect step rewrites the
            // board to the position after d3, with 18 and 20 as the new legal cells.
            Start(Match("""
                , { "after": 0.5, "leave": 4002 },
                  { "onReconnect": true, "set": { "board.19": 1, "board.27": 1, "moveIndex": 1, "blackCount": 4, "whiteCount": 1, "timerDeadlineMsLow": 5, "legalMovesCsv": "18,20" } }
                """));
            Assert.True(Until(() => Logged("reconnect attempt 1/3")));
            // The hints are rebuilt from the reconnect state, so only 18 and 20 are armed.
            Assert.True(Until(() => Hints.SequenceEqual(new[] { 18, 20 })));
            Assert.True(ScenarioServer.LastRoom.Connected);
            Assert.Equal("4-1", Counts);                      // the board taken from the server's state
            Assert.Equal("Your turn", Text("Canvas/Game/TopBar/TurnBadge/label"));
        }

        [Fact]
        public void ReconnectGivesUpAfterThreeTriesAndClosesTheGame()
        {
            // The failReconnects option of -1 is passed to the scenario so that reconnecting does
            // not succeed, while the drop still comes at 0.5 s.
            Start(Match("""
                , { "after": 0.5, "leave": 4002 }
                """, options: "\"failReconnects\": -1,"));
            // The game waits 5 s of real time between tries.
            var clock = Stopwatch.StartNew();
            // Reconnect delays run on the wall clock, so frames are stepped at real pace for up to
            // 15 s, enough for three waits of 5 s.
            while (Scene != "Result" && clock.Elapsed.TotalSeconds < 15) { EngineLoop.Step(); Thread.Sleep(5); }
            Assert.True(Logged("reconnect failed (3/3)"));
            // Three failed tries end the retries, and the game goes to its result with nothing to
            // report.
            Assert.False(Logged("reconnect attempt 4"));
            Assert.Equal("Result", Scene);
            EngineLoop.Run(0.2f);
            Assert.Equal("No result", Text("outcomeText"));
        }

        // ---- rules the jobs rest on ----

        [Fact]
        public void AServerMoveThatDisagreesWithTheBoardResyncsToTheServerBoard()
        {
            // The server says d3 flipped c4 (empty here): the board is taken from the server's state instead.
            Start(Match("""
                , { "onMessage": "action", "set": { "board.19": 1, "board.27": 1, "moveIndex": 1, "lastMoveCell": 19, "lastMoveColor": 1, "lastFlipsCsv": "26" } }
                """));
            // Black plays d3 as usual, and the scripted reply contradicts it with flips at 26.
            Play("d3", 19);
            // The server board has 19, 27, 28 and 35 black and only 36 white, which gives 4-1.
            Assert.True(Until(() => Counts == "4-1"));
            // Cell 26 stays empty because the listed flip is ignored in favour of the server
            // board.
            Assert.Null(Board.DiscAt(26));
            Assert.Equal(DiscColor.Black, Board.DiscAt(27).Color);
            // Exactly one turnReady is sent for the resynced move.
            Assert.Single(Sent("turnReady"));
        }

        [Fact]
        public void ClicksOutsideThePlayersTurnSendNothing()
        {
            Start();
            Play("d3", 19);
            // After d3 it is White's turn, so neither this click nor the next should reach the
            // server.
            Host.Input.Click("c4");                           // the NPC's turn
            Host.Input.Click("d3");
            Assert.Single(Sent("action"));
        }

        [Fact]
        public void OnlyValidLegalCellsAreArmed()
        {
            // Of the listed cells, x is not a number and 70 and -1 lie outside 0-63, so only 19
            // and 26 may be armed.
            Start(Match("", legal: "19,x,70,-1,26"));
            Assert.True(Until(() => Hints.Length > 0));
            // Extra frames give any late marker time to appear before the exact comparison.
            EngineLoop.Run(0.2f);
            Assert.Equal(new[] { 19, 26 }, Hints);
        }

        [Fact]
        public void ADrawIsShownAndReportedAsADraw()
        {
            // Any move ends the game as a 2-2 draw with winningColor 3, and the client's
            // showdownReady leads to intermission.
            Start(Match("""
                , { "onMessage": "action", "set": { "phase": "showdown", "winningColor": 3, "winReason": 1, "blackCount": 2, "whiteCount": 2 } },
                  { "onMessage": "showdownReady", "set": { "phase": "intermission" } }
                """));
            Play("d3", 19);
            Assert.True(Until(() => Text("Canvas/Game/PF_DrawBadge(Clone)/Label") == "Draw"));
            Assert.True(Until(() => Host.Input.Click("ExitChoiceButton")));
            Assert.True(Until(() => Logged("\"result\":\"draw\""), 2f));
        }
    }
}
