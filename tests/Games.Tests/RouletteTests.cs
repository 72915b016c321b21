/*
 * Runs the roulette game from the host's start with the shipped table scenario or with inline
 * scenarios, and checks bets, wheel and ball, payout, seats, chat and the result flow. Most tests
 * start with ToBetting, which waits until the session is in its betting phase and the spin button
 * exists. Bets are placed by clicking spots by name, and the sent action payloads are compared as
 * JSON strings. The last tests check the payout and layout rules directly through RoulettePayout
 * and RouletteNumbers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Colyseus;
using Minigame.Shell.Boundary;
using Roulette.Logic;
using Roulette.Views;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Games.Tests
{
    /// <summary>
    /// Each test launches the host fresh, and the shared helpers read the game, the room's sent
    /// messages and the log.
    /// </summary>
    public sealed class RouletteTests : EngineTest
    {
        const string Url = "http://localhost/roulette/?mode=pvp&player=Ann&room=R1";
        static readonly string Table = Path.Combine(Host.Program.RepoRoot, "host", "scenarios", "roulette.json");

        static void Start(string scenario, string url = Url) => Host.Program.Start("roulette", url, scenario);

        static RouletteGame Game => UnityEngine.Object.FindFirstObjectByType<RouletteGame>();
        static GameObject Find(string name) => Host.Input.Find(name);
        /// <summary>
        /// Unlike the other lookups, this one expects the object and its text component to exist.
        /// </summary>
        static string Text(string name) => Find(name).GetComponent<TMP_Text>().text;
        static string[] Actions => ScenarioServer.LastRoom.Sent.Where(m => m.Type == "action").Select(m => m.Payload.ToJsonString()).ToArray();
        /// <summary>
        /// Returns the index of the last matching log line, or -1 when there is none, so tests can
        /// both check for a line and compare the order of two lines.
        /// </summary>
        static int Logged(string part) => Debug.Lines.FindLastIndex(l => l.Contains(part));

        /// <summary>
        /// One frame after the click lets the handler run before the next click or check.
        /// </summary>
        static void Click(string name) { Assert.True(Host.Input.Click(name), name); EngineLoop.Step(); }

        /// <summary>
        /// The spin button is required as well as the phase, because the betting UI may appear
        /// after the session has switched to betting.
        /// </summary>
        static void ToBetting() => Assert.True(EngineLoop.RunUntil(() => Game?.Session?.PhaseName == "betting" && Find("BetSpinButton") != null, 5f));

        [Fact]
        public void BootShowsTitleAndPlayJoinsTheRouletteRoom()
        {
            Start(Table, url: null);
            EngineLoop.Run(0.5f);
            Assert.Equal("Title", SceneManager.GetActiveScene().name);
            Click("playButton");
            ToBetting();
            Assert.Equal("roulette", ScenarioServer.LastRoom.Name);
            Assert.Equal("AUTO", ScenarioServer.LastRoom.Options["code"]);
            Assert.Equal("pvp", ScenarioServer.LastRoom.Options["mode"]);
        }

        [Fact]
        public void ExitOnTitleReportsExitAndQuits()
        {
            Start(Table, url: null);
            EngineLoop.Run(0.5f);
            Click("exitButton");
            Assert.True(EngineLoop.QuitRequested);
            // Leaving from the title sends only the exit report, with no result.
            Assert.True(Logged("[Launcher] {\"type\":\"roulette-exit\"}") >= 0);
        }

        [Fact]
        public void ChipsArePlacedOnSpotsUndoneAndCommitted()
        {
            Start(Table);
            ToBetting();
            // With the 10 chip selected, 17 and red are bet and then cleared, and the clear undoes
            // each placed bet.
            Click("Chip10"); Click("high17"); Click("red"); Click("BetClearButton");
            Click("high17"); Click("2to1row3"); Click("BetSpinButton");
            Assert.Equal(new[]
            {
                "{\"action\":\"betPlace\",\"betType\":0,\"target\":17,\"amount\":10}",
                "{\"action\":\"betPlace\",\"betType\":7,\"target\":0,\"amount\":10}",
                "{\"action\":\"betUndo\",\"betType\":0,\"target\":17,\"amount\":10}",
                "{\"action\":\"betUndo\",\"betType\":7,\"target\":0,\"amount\":10}",
                "{\"action\":\"betPlace\",\"betType\":0,\"target\":17,\"amount\":10}",
                "{\"action\":\"betPlace\",\"betType\":5,\"target\":2,\"amount\":10}",
            }, Actions);
            // Committing sends only the round index, here round 1.
            Assert.Equal("{\"roundIndex\":1}", ScenarioServer.LastRoom.Sent.Single(m => m.Type == "betCommit").Payload.ToJsonString());
            // After the clear, only the two remaining 10-chip bets make up the 20 shown.
            Assert.Equal("20", Text("BetValue"));
        }

        [Fact]
        public void OtherPlayersSeatsAndChipsAreShown()
        {
            Start(Table);
            ToBetting();
            // The extra time lets the scenario's remote seats and Bob's bets arrive.
            EngineLoop.Run(1.5f);
            Assert.Equal("Ann", Text("Seat_1/Name"));
            Assert.Equal("Bob", Text("Seat_2/Name"));
            Assert.Equal("90 chips", Text("Seat_2/Chips"));
            Assert.NotNull(Find("RemoteBetMarker_7_0_0"));   // Bob's 10 on red: one 10 chip
            Assert.Null(Find("RemoteBetMarker_7_0_1"));
        }

        [Fact]
        public void WheelIsSpunToTheServersNumberAndPayoutWaitsForTheBall()
        {
            Start(Table);
            ToBetting();
            EngineLoop.Run(1.2f);
            Click("high17"); Click("black"); Click("BetSpinButton");
            // A DEFER line means the server's payout phase arrived while the wheel was still
            // spinning, so payout is held back.
            Assert.True(EngineLoop.RunUntil(() => Logged("[FSM] DEFER Spinning→Payout") >= 0, 3f));
            Assert.Equal("Spinning", Game.Fsm.CurrentOuterName);
            Assert.True(EngineLoop.RunUntil(() => Game.Fsm.CurrentOuterName == "Payout", 6f));
            var pocket = Find("EuropeanRouletteWheel").transform.Find("17");
            // The ball rests within a thousandth of a unit of pocket 17, the server's winning
            // number.
            Assert.True((Find("Ball").transform.position - pocket.position).magnitude < 1e-3f);
            // The landing line must come before the payout line, which proves payout waited for
            // the ball.
            Assert.True(Logged("[BallManager] Ball landed on 17.") < Logged("PayoutBegin win=17"));
        }

        [Fact]
        public void CommittedBetsTakeNoMoreChipsOrUndoWhileTheTableStillBets()
        {
            Start(@"{ ""room"": ""roulette"", ""sessionId"": ""me"",
                ""state"": { ""phase"": ""betting"", ""roundIndex"": 1, ""players.$session"": { ""sessionId"": ""me"", ""chips"": 100 } } }");
            ToBetting();
            // After the commit, the red chip and the clear send nothing, and the second spin does
            // not commit again.
            Click("high17"); Click("BetSpinButton"); Click("red"); Click("BetClearButton"); Click("BetSpinButton");
            // Without a chip selection, the bet goes out with the amount 5.
            Assert.Equal(new[] { "{\"action\":\"betPlace\",\"betType\":0,\"target\":17,\"amount\":5}" }, Actions);
            Assert.Single(ScenarioServer.LastRoom.Sent, m => m.Type == "betCommit");
        }

        [Fact]
        public void WinningChipsGoToTheSeatAndLosingChipsLeaveTheTable()
        {
            Start(@"{ ""room"": ""roulette"", ""sessionId"": ""me"",
                ""state"": { ""phase"": ""betting"", ""roundIndex"": 1, ""players.$session"": { ""sessionId"": ""me"", ""chips"": 100 } },
                ""steps"": [ { ""onMessage"": ""betCommit"", ""set"": { ""phase"": ""spinning"", ""winningNumber"": 17 } },
                             { ""after"": 1, ""set"": { ""phase"": ""payout"", ""players.me.chips"": 270, ""players.me.roundDelta"": 170 } } ] }");
            ToBetting();
            Click("high17"); Click("red"); Click("BetSpinButton");
            // Marker names are read before payout, because the markers are destroyed once their
            // animation ends.
            var won = Find("BetMarker_0_17_0").transform;
            var lost = Find("BetMarker_7_0_1").transform;
            Assert.True(EngineLoop.RunUntil(() => Find("RouletteWinBadge") != null, 8f));
            Assert.Equal("WIN +170", Text("RouletteWinBadge/Title"));
            Vector3 wonAt = default, lostAt = default;
            Assert.True(EngineLoop.RunUntil(() =>
            {
                // Keeps the last position seen before each marker goes, which is where its flight
                // ended.
                if (won != null) wonAt = won.position;
                if (lost != null) lostAt = lost.position;
                return won == null && lost == null;
            }, 3f));
            var cam = Camera.main;
            var seat = Find("RoulettePlayersPanel_Root/Seat_1").transform.position;
            // The winning chips end within a pixel of the local seat's screen position.
            Assert.True(Vector2.Distance(cam.WorldToScreenPoint(wonAt), new Vector2(seat.x, seat.y)) < 1f);
            // The losing chips leave across the right edge of the screen, more than 299 pixels
            // past it.
            Assert.True(cam.WorldToScreenPoint(lostAt).x > Screen.width + 299f);
        }

        [Fact]
        public void TimerBarCountsDownWhileBettingAndHidesAfter()
        {
            Start(Table);
            ToBetting();
            EngineLoop.Run(3f);
            var root = Find("RouletteTimerBar_Root");
            var fill = Find("RouletteTimerBar_Root/TimerBar/Fill").GetComponent<Image>();
            var left = float.Parse(Text("TimerLabel").TrimEnd('s'), System.Globalization.CultureInfo.InvariantCulture);
            // Three seconds into a 15 s countdown leave about 12 s, and the fill shows the same
            // fraction: 12 / 15 = 0.8.
            Assert.InRange(left, 11.5f, 12.5f);                 // stale server deadline: the 15 s countdown
            Assert.InRange(fill.fillAmount, left / 15f - 0.01f, left / 15f + 0.01f);
            Click("BetSpinButton");
            EngineLoop.Run(0.2f);
            Assert.False(root.activeSelf);
        }

        [Fact]
        public void ExitInGameLeavesTheRoomAndReportsTheResult()
        {
            Start(Table);
            ToBetting();
            Click("ExitButton");
            // Leaving at once after round 1 with the starting 100 chips reports a gain of 0.
            Assert.True(EngineLoop.RunUntil(() => Logged("\"type\":\"roulette-result\",\"playerName\":\"Ann\",\"mode\":\"pvp\",\"finalChips\":100,\"gain\":0,\"roundsPlayed\":1") >= 0, 2f));
            Assert.Equal("Result", SceneManager.GetActiveScene().name);
            Assert.Contains("{\"action\":\"exit\"}", Actions);
            // Besides sending the exit action, the client closes the room.
            Assert.True(ScenarioServer.LastRoom.Closed);
        }

        [Fact]
        public void DroppedConnectionGoesToResultWhichReportsAndEarnsPoints()
        {
            using var launcher = new Launcher.LauncherServer(Host.Build.PointPipe, Path.Combine(Dir, "points.json"), 1000).Start();
            // Round 3 with 130 chips means a gain of 30 over the starting 100.
            Start(@"{ ""room"": ""roulette"", ""sessionId"": ""me"",
                ""state"": { ""phase"": ""betting"", ""roundIndex"": 3, ""players.$session"": { ""sessionId"": ""me"", ""chips"": 130 } } }");
            ToBetting();
            // The point pipe connects in real time, so it is awaited with RunReal.
            Assert.True(RunReal(() => UnityEngine.Object.FindFirstObjectByType<PointSDK.PointEarner>().IsConnected));
            // Posting a leave step with code 4002 drops the connection mid-round.
            ScenarioServer.LastRoom.Post(new ScenarioStep { Leave = 4002 });
            Assert.True(EngineLoop.RunUntil(() => Logged("\"finalChips\":130,\"gain\":30,\"roundsPlayed\":3") >= 0, 2f));
            Assert.Equal("Result", SceneManager.GetActiveScene().name);
            Assert.Equal("Final chips: 130\nRounds played: 3\nNet gain: 30", Text("scoreText"));
            // The 30-point gain moves the launcher's balance from 1000 to 1030, and the result
            // screen shows both values.
            Assert.True(RunReal(() => launcher.Store.Read().balance == 1030));
            Assert.True(RunReal(() => Find("currentPointText")?.GetComponent<TMP_Text>().text == "1000 pt -> 1030 pt"));
        }

        [Fact]
        public void QuickChatSendsThePhraseAndShowsBobsAtHisSeat()
        {
            Start(Table);
            ToBetting();
            EngineLoop.Run(1.2f);
            // The scenario has Bob greeting at seat 2, and after the local phrase his answer
            // replaces it.
            Assert.Equal("Hello!", Text("Seat2BubbleAnchor/Bubble_seat_2/Text"));
            Click("ChatButton");
            Click("Phrase_qc_cheer_1");
            Assert.Equal("\"qc_cheer_1\"", ScenarioServer.LastRoom.Sent.Single(m => m.Type == "qc").Payload.ToJsonString());
            Assert.Equal("Nice move!", Text("LocalBubbleAnchor/Bubble_local/Text"));
            EngineLoop.Run(0.7f);
            Assert.Equal("Wow!", Text("Seat2BubbleAnchor/Bubble_seat_2/Text"));
        }

        [Fact]
        public void PayoutReturnsStakeTimesOddsPlusOne()
        {
            // The scenario's round: 5 on 17 and 5 on black, 17 comes: 190 back, as the server pays (100 - 10 + 190 = 280).
            Assert.Equal(190, RoulettePayout.ResolveBets(new[] { new Bet(BetType.Straight, 17, 5), new Bet(BetType.Black, 0, 5) }, 17));
            // Column 2 contains 36 and pays 2 to 1, so 10 returns 30; the dozen bet with target 0
            // returns nothing on 36.
            Assert.Equal(30, RoulettePayout.ResolveBets(new[] { new Bet(BetType.Column, 2, 10), new Bet(BetType.Dozen, 0, 10) }, 36));
            // On 0 every outside bet here loses, so nothing comes back.
            Assert.Equal(0, RoulettePayout.ResolveBets(new[] { new Bet(BetType.Red, 0, 5), new Bet(BetType.Black, 0, 5),
                new Bet(BetType.Even, 0, 5), new Bet(BetType.Low, 0, 5), new Bet(BetType.Dozen, 0, 5) }, 0));
        }

        [Fact]
        public void WheelColoursAndTableColumnsFollowTheEuropeanLayout()
        {
            // Of the 37 numbers, zero is neither colour, leaving 18 red and 18 black.
            Assert.Equal(18, Enumerable.Range(0, 37).Count(RouletteNumbers.IsRed));
            Assert.Equal(18, Enumerable.Range(0, 37).Count(RouletteNumbers.IsBlack));
            Start(Table);
            ToBetting();
            // Round the wheel from 0, the pockets alternate red and black.
            var wheel = Find("EuropeanRouletteWheel").transform;
            // The angle of a pocket round the wheel's centre, measured in the horizontal x-z
            // plane.
            float Angle(Transform t) => Mathf.Atan2(t.position.x - wheel.position.x, t.position.z - wheel.position.z);
            float zero = Angle(wheel.Find("0"));
            // Sorts pockets 1-36 by their angle past zero, wrapped into 0 to 2π, to get their
            // order round the wheel.
            var round = Enumerable.Range(1, 36).Select(n => wheel.Find(n.ToString()))
                .OrderBy(t => Mathf.Repeat(Angle(t) - zero, 2f * Mathf.PI)).Select(t => int.Parse(t.name)).ToArray();
            for (int i = 1; i < round.Length; i++) Assert.NotEqual(RouletteNumbers.IsRed(round[i - 1]), RouletteNumbers.IsRed(round[i]));
            // The 2to1 spot at the end of the 3-6-...-36 row is column 2.
            var col = Find("2to1row3").GetComponent<RouletteBetSpot>();
            Assert.Equal(((int)BetType.Column, 2), (col.BetTypeCode, col.Target));
        }

        /// <summary>Steps frames at a real pace: the launcher pipe answers in real time.</summary>
        static bool RunReal(Func<bool> condition, float seconds = 5f)
        {
            // Wall-clock time, not engine time, bounds the wait.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                EngineLoop.Step();
                // Short sleeps let the real-time pipe answer between frames.
                Thread.Sleep(5);
            }
            return true;
        }
    }
}
