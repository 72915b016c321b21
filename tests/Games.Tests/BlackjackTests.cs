/*
 * Runs the blackjack client against scripted scenario servers and checks the UI, sent actions, log
 * lines and earned points. Each test hands a JSON scenario, inline or the shipped file, to
 * Host.Program.Start. Its state seeds the room, and its steps change fields after delays or in
 * answer to matching client messages. Me and Bob are seat templates keyed by "$session" and "bob".
 * Dealt builds a round that reaches the playing phase after 0.5 s, and C builds one card. The
 * helpers step the engine loop, read TMP text, test whether buttons can be pressed, and list sent
 * payloads as JSON strings.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Blackjack.Adapters;
using Blackjack.Views;
using Colyseus;
using Minigame.Shell.Boundary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Games.Tests
{
    public class BlackjackTests : EngineTest
    {
        /// <summary>
        /// The default URL for a PvP match in room R1.
        /// </summary>
        const string Url = "http://localhost/blackjack/?mode=pvp&player=Ann&room=R1";
        /// <summary>
        /// The local player's seat template: seat 0 with 100 chips. It is spliced into scenario
        /// JSON, so it carries no surrounding braces.
        /// </summary>
        const string Me = "\"players.$session\": { \"sessionId\": \"$session\", \"name\": \"You\", \"chips\": 100, \"seatIndex\": 0 }";
        /// <summary>
        /// The second seat's template, seat 1 with 100 chips, in the same spliced form.
        /// </summary>
        const string Bob = "\"players.bob\": { \"sessionId\": \"bob\", \"name\": \"Bob\", \"chips\": 100, \"seatIndex\": 1 }";


        /// <summary>
        /// A null URL boots the game to its title.
        /// </summary>
        static void Play(string scenario, string url = Url) => Host.Program.Start("blackjack", url, scenario);
        /// <summary>A scenario whose player is already seated and bet (20 of 100) in round 1, dealt these cards.</summary>
        static string Dealt(string hand, string dealer, string more = "", string steps = "", int chips = 100, int bet = 20) => $$"""
            { "state": { "phase": "betting", "roundIndex": 1, {{Me}},
                "players.$session.chips": {{chips}}, "players.$session.currentBet": {{bet}}, "players.$session.betLocked": true },
              "steps": [ { "after": 0.5, "set": { "phase": "playing", "players.$session.hand": {{hand}}, "dealer": {{dealer}} {{more}} } } {{steps}} ] }
            """;
        /// <summary>
        /// Builds one card from an integer suit and rank. Passing up false gives a face-down card,
        /// as for the dealer's hole card in C(3, 9, false).
        /// </summary>
        static string C(int suit, int rank, bool up = true) => $"{{ \"suit\": {suit}, \"rank\": {rank}, \"faceUp\": {(up ? "true" : "false")} }}";
        static string Text(string name) => Host.Input.Find(name)?.GetComponent<TMP_Text>()?.text;
        /// <summary>
        /// A button that exists but cannot be pressed counts as not shown.
        /// </summary>
        static bool Shown(string name) => Host.Input.Find(name)?.GetComponent<Button>() is Button b && b.IsInteractable();
        static bool Until(Func<bool> condition, float seconds = 15f) => EngineLoop.RunUntil(condition, seconds);
        /// <summary>
        /// Gives an empty list before any room exists. Payloads come back as JSON text, so tests
        /// compare exact strings, field order included.
        /// </summary>
        static string[] Sent(string type) => (ScenarioServer.LastRoom?.Sent ?? new SentMessage[0]).Where(m => m.Type == type).Select(m => m.Payload.ToJsonString()).ToArray();
        static bool Logged(string part) { lock (UnityEngine.Debug.Lines) return UnityEngine.Debug.Lines.Any(l => l.Contains(part)); }
        /// <summary>
        /// Waits 0.1 s so the button can settle, asserts the click landed, then allows 0.2 s for
        /// its effect and message.
        /// </summary>
        static void Click(string name) { EngineLoop.Run(0.1f); Assert.True(Host.Input.Click(name), "click " + name); EngineLoop.Run(0.2f); }

        [Fact]
        public void BootShowsTheTitleAndPlayJoinsTheTable()
        {
            // The scenario stays in the waiting phase, and the game starts from the title because
            // the URL is null.
            Play($$"""{ "room": "blackjack", "state": { "phase": "waiting", {{Me}} } }""", url: null);
            Assert.True(Until(() => Shown("playButton"), 3));
            Click("playButton");
            // Joined once a room exists and the waiting panel shows its headline.
            Assert.True(Until(() => ScenarioServer.LastRoom != null && Text("waitingHeadline") != null, 3));
            // Without a room in the URL the join asks for code AUTO.
            Assert.Equal("AUTO", ScenarioServer.LastRoom.Options["code"]?.ToString());
            Assert.Equal("You", ScenarioServer.LastRoom.Options["name"]?.ToString());
        }

        [Fact]
        public void ARoundIsBetDealtPlayedRevealedAndPaid()
        {
            Play(Path.Combine(Host.Program.RepoRoot, "host", "scenarios", "blackjack.json"));
            Assert.True(Until(() => Shown("bet10Button")));
            var game = UnityEngine.Object.FindAnyObjectByType<BlackjackGame>();
            // Reads the private session field by reflection to get at its event bus.
            var bus = ((IGameSession)typeof(BlackjackGame).GetField("session", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game)).EventBus;
            var intro = new System.Collections.Generic.List<string>();
            // Records the intro events in the order they fire.
            bus.Subscribe<RoundStartIntroBegin>(_ => intro.Add("Begin"));
            bus.Subscribe<RoundStartIntroEnd>(_ => intro.Add("End"));
            EngineLoop.Run(3f);                                    // the bet takes longer than the 2 s bet-lock delay
            // Bet 10, clear it, bet 25, then confirm, so the locked bet is 25.
            Click("bet10Button");
            Click("clearBetButton");
            Click("bet25Button");
            Click("confirmBetButton");
            Assert.True(Until(() => Shown("hitButton")));
            Assert.Equal(new[] { "Begin", "End" }, intro);        // the intro ends after it begins, with the deal
            // The dealer's total counts the up card only while the hole card is down.
            Assert.Equal(("16", "9", "Bob", "75"), (Text("PlayerTotal"), Text("DealerTotal"), Text("Seat1NameText"), Text("chipsText")));
            Assert.True(Shown("doubleButton"));
            Click("hitButton");
            // The hit brings the hand from 16 to 19.
            Assert.True(Until(() => Shown("standButton") && Text("PlayerTotal") == "19"));
            Click("standButton");
            Assert.True(Until(() => Text("PlayerStatus") == "WIN", 20));
            // A win pays 125: the 75 left plus 50, the stake back with equal winnings.
            Assert.Equal(("18", "LOSE", "125"), (Text("DealerTotal"), Text("Seat1Status"), Text("chipsText")));
            // Both bet buttons send the same bet action, and confirm sends lockBet.
            Assert.Equal(new[] { "bet", "clearBet", "bet", "lockBet", "hit", "stand" },
                ScenarioServer.LastRoom.Sent.Where(m => m.Type == "action").Select(m => (string)m.Payload["action"]).ToArray());
            // The won bet moves to the player's chips.
            var anchor = Host.Input.Find("PlayerBetAnchor").transform;
            // After the payout the bet anchor moves onto the chip tray.
            Assert.True(Until(() => Vector3.Distance(anchor.position, Host.Input.Find("ChipTray").transform.position) < 0.01f, 3));
        }

        [Fact]
        public void InsuranceSplitDoubleAndStandAreOfferedWhenTheHandAllowsThem()
        {
            // A pair of 8s against a dealer ace with a face-down 9. The scripted answers decline
            // insurance, split into hands [8, 3] and [8], then double the first hand with a 10 and
            // move to the second hand, 8 + 9.
            Play(Dealt($"[{C(0, 8)}, {C(1, 8)}]", $"[{C(2, 1)}, {C(3, 9, false)}]", steps: $$"""
                , { "onMessage": "action", "match": { "action": "insurance", "accept": false }, "set": { "players.$session.insuranceDecided": true } }
                , { "onMessage": "action", "match": { "action": "splitDecision", "accept": true },
                    "set": { "players.$session": { "splitHand": [{{C(1, 8)}}], "hand": [{{C(0, 8)}}, {{C(3, 3)}}], "splitBet": 20 } } }
                , { "onMessage": "action", "match": { "action": "double" },
                    "set": { "players.$session": { "hand": [{{C(0, 8)}}, {{C(3, 3)}}, {{C(2, 10)}}], "activeHandIndex": 1, "splitHand": [{{C(1, 8)}}, {{C(0, 9)}}] } } }
                """));
            // Dealer's ace: insurance first, and no play buttons while it is asked.
            Assert.True(Until(() => Shown("insuranceNoButton")));
            Assert.False(Shown("hitButton"));
            Click("insuranceNoButton");
            // A pair: the split prompt.
            Assert.True(Until(() => Shown("splitYesButton"), 3));
            Click("splitYesButton");
            // Splitting adds a second hand view, and its first hand can double.
            Assert.True(Until(() => Host.Input.Find("PlayerHand2") != null && Shown("doubleButton")));
            Click("doubleButton");
            // The second hand (8+9) is played next: it can stand.
            Assert.True(Until(() => Shown("standButton") && Text("Player2Total") == "17"));
            Click("standButton");
            // The exact payloads in order, including the stand for the second hand.
            Assert.Equal(new[] { "{\"action\":\"insurance\",\"accept\":false}", "{\"action\":\"splitDecision\",\"accept\":true}", "{\"action\":\"double\"}", "{\"action\":\"stand\"}" }, Sent("action"));
        }

        [Fact]
        public void ShownDecisionsAreAckedOnceAndTheirTimerRuns()
        {
            Play(Path.Combine(Host.Program.RepoRoot, "host", "scenarios", "blackjack.json"));
            // The client acks a decision it has shown with buttonReady.
            Assert.True(Until(() => Sent("buttonReady").Length > 0));
            // The shipped scenario's first decision is bet-1.
            Assert.Equal(new[] { "{\"decisionId\":\"bet-1\"}" }, Sent("buttonReady"));
            EngineLoop.Run(3f);
            // After 3 s more there is still one ack, so the same decision is not acked again.
            Assert.Single(Sent("buttonReady"));
            var bar = Host.Input.Find("countdownBar").GetComponent<Image>();
            // After a few seconds the countdown bar has drained part way but is not empty.
            Assert.InRange(bar.fillAmount, 0.6f, 0.85f);
        }

        [Fact]
        public void ADecisionTheServerHasAlreadyStartedIsNotAcked()
        {
            // decisionStartedAtMsLow marks the bet decision bet-9 as already started by the
            // server.
            Play($$"""
                { "state": { "phase": "betting", "roundIndex": 1, {{Me}},
                "players.$session.decisionType": "bet", "players.$session.decisionId": "bet-9", "players.$session.decisionStartedAtMsLow": 5 } }
                """);
            Assert.True(Until(() => Shown("bet1Button")));
            // 14 s is longer than the acked cases need to send their ack.
            EngineLoop.Run(14f);
            Assert.Empty(Sent("buttonReady"));
        }

        [Fact]
        public void TheWaitingPanelFollowsMatchmakingSeatsAndTheLockedBet()
        {
            // The room starts with only the local seat. After 1 s the second seat joins, and 1 s
            // later betting begins with a locked bet of 10.
            Play($$"""
                { "state": { "phase": "waiting", {{Me}} }, "steps": [
                { "after": 1, "set": { {{Bob}} } },
                { "after": 1, "set": { "phase": "betting", "roundIndex": 1, "players.$session.currentBet": 10, "players.$session.betLocked": true } } ] }
                """);
            // The headline moves from matchmaking, to ready once both seats are filled, to the
            // waiting text once the bet is locked.
            Assert.True(Until(() => Text("waitingHeadline")?.StartsWith("MATCHMAKING") == true, 1));
            Assert.True(Until(() => Text("waitingHeadline")?.StartsWith("READY") == true, 2));
            Assert.True(Until(() => Text("waitingHeadline")?.StartsWith("お待ちください") == true, 2));
        }

        [Fact]
        public void AFrozenLoopEndsTheSession()
        {
            // Betting is open, so the session is live when the freeze comes.
            Play($$"""{ "state": { "phase": "betting", "roundIndex": 1, {{Me}} } }""");
            EngineLoop.Run(1f);
            // Saves the frame length so it can be restored.
            float frame = EngineLoop.FrameSeconds;
            // One 9-second frame stands for a frozen loop. The finally block restores the normal
            // frame length even if Step throws.
            try { EngineLoop.FrameSeconds = 9f; EngineLoop.Step(); }
            finally { EngineLoop.FrameSeconds = frame; }
            // The freeze ends the session, and the result screen's score text appears.
            Assert.True(Until(() => Text("scoreText") != null, 2));
            Assert.True(Logged("freeze detected"));
        }

        [Fact]
        public void ADroppedConnectionShowsTheResultAndBackRejoinsTheRoom()
        {
            // The server drops the connection with code 4002 after 1 s.
            Play($$"""{ "state": { "phase": "waiting", {{Me}} }, "steps": [ { "after": 1, "leave": 4002 } ] }""");
            Assert.True(Until(() => Shown("backButton"), 3));
            Click("backButton");
            // Back opens a second room, joined with the code from the URL.
            Assert.True(Until(() => ScenarioServer.Rooms.Count == 2, 3));
            Assert.Equal("R1", ScenarioServer.LastRoom.Options["code"]?.ToString());
        }

        [Fact]
        public void TheClosedMatchIsReportedShownAndItsGainEarnsPoints()
        {
            // A launcher point server with a starting balance of 1000, disposed at the end of the
            // test.
            using var launcher = new Launcher.LauncherServer(Host.Build.PointPipe, Path.Combine(Dir, "points.json"), 1000).Start();
            // The match closes with 130 chips against the 100 it started with.
            Play($$"""
                { "state": { "phase": "waiting", {{Me}} }, "steps": [
                { "after": 1, "set": { "phase": "intermission", "roundIndex": 1, "players.$session.chips": 130 } },
                { "after": 1, "set": { "phase": "closed" } } ] }
                """);
            var earner = UnityEngine.Object.FindFirstObjectByType<PointSDK.PointEarner>();
            // Waits in real time, up to 5 s, without stepping the engine, for the point client to
            // connect.
            Assert.True(SpinWait.SpinUntil(() => earner.IsConnected, 5000));
            Assert.True(Until(() => !string.IsNullOrEmpty(Text("outcomeText")), 4));
            // The gain is 130 - 100 = 30.
            Assert.Equal("+30 pt", Text("outcomeText"));
            Assert.True(Logged("\"type\":\"blackjack-result\",\"playerName\":\"Ann\",\"mode\":\"pvp\",\"finalChips\":130,\"gain\":30,\"roundsPlayed\":1"));
            // The credit lands asynchronously, so this polls until the balance reaches 1000 + 30 =
            // 1030.
            for (int i = 0; i < 200 && launcher.Store.Read().balance != 1030; i++) { EngineLoop.Run(0.1f); Thread.Sleep(10); }
            Assert.Equal(1030, launcher.Store.Read().balance);
        }

        [Fact]
        public void AMatchEndingBelowTheStartingChipsGainsNothing()
        {
            // The match closes with 80 chips, below the starting 100.
            Play($$"""
                { "state": { "phase": "waiting", {{Me}} }, "steps": [
                { "after": 1, "set": { "phase": "intermission", "roundIndex": 1, "players.$session.chips": 80 } },
                { "after": 1, "set": { "phase": "closed" } } ] }
                """);
            Assert.True(Until(() => !string.IsNullOrEmpty(Text("outcomeText")), 4));
            // A loss shows 0 pt, not a negative gain.
            Assert.Equal("0 pt", Text("outcomeText"));
            Assert.StartsWith("Final chips  80", Text("scoreText"));
        }

        [Fact]
        public void QuickChatSendsAPhraseAndShowsTheTableMatesAnswer()
        {
            // Every qc the client sends is answered 0.5 s later with a qc from session bob. The
            // step repeats, so it answers each message.
            Play($$"""
                { "state": { "phase": "waiting", {{Me}}, {{Bob}} }, "steps": [
                { "onMessage": "qc", "repeat": true, "after": 0.5, "send": [ { "type": "qc", "payload": { "sid": "bob", "key": "qc_react_1" } } ] } ] }
                """);
            EngineLoop.Run(0.5f);
            Click("chatButton");
            Click("Phrase_qc_win_1");
            // The sent payload is just the phrase key as a JSON string.
            Assert.Equal(new[] { "\"qc_win_1\"" }, Sent("qc"));
            // The local bubble shows the phrase's text straight away.
            Assert.Equal("Well played!", Host.Input.Find("Bubble_local")?.GetComponentInChildren<TMP_Text>().text);
            // The table mate's answer shows on the Bubble_seat_0 bubble.
            Assert.True(Until(() => Host.Input.Find("Bubble_seat_0") != null, 2));
            Assert.Equal("Wow!", Host.Input.Find("Bubble_seat_0").GetComponentInChildren<TMP_Text>().text);
        }

        [Fact]
        public void AnAceCountsOneWhenElevenWouldBust()
        {
            // Ace and 6 against a dealer 9. The more argument sets decisionType to playerAction,
            // and a hit adds a king.
            Play(Dealt($"[{C(0, 1)}, {C(1, 6)}]", $"[{C(2, 9)}, {C(3, 7, false)}]", ", \"players.$session.decisionType\": \"playerAction\"", $$"""
                , { "onMessage": "action", "match": { "action": "hit" }, "add": { "players.$session.hand": {{C(2, 13)}} } }
                """));
            Assert.True(Until(() => Shown("hitButton")));
            // A+6 totals 17, with the ace counted as eleven.
            Assert.Equal("17", Text("PlayerTotal"));
            Click("hitButton");
            // A+6+K is a hard 17, not a bust: the player still plays.
            Assert.True(Until(() => Host.Input.Find("PlayerHand").GetComponent<HandView>().CardCount == 3 && Shown("hitButton")));
            Assert.Equal("17", Text("PlayerTotal"));
            Assert.Equal("Your turn", Text("statusText"));
        }

        [Fact]
        public void A22IsABustThatEndsTheTurn()
        {
            // 10 + 6 = 16, and the hit adds another 6 for 22 while the scenario sets isBust.
            Play(Dealt($"[{C(0, 10)}, {C(1, 6)}]", $"[{C(2, 9)}, {C(3, 7, false)}]", steps: $$"""
                , { "onMessage": "action", "match": { "action": "hit" }, "add": { "players.$session.hand": {{C(2, 6)}} }, "set": { "players.$session.isBust": true } }
                """));
            Assert.True(Until(() => Shown("hitButton")));
            Click("hitButton");
            Assert.True(Until(() => Text("PlayerStatus") == "バースト", 5));
            // The bust total is still shown as 22.
            Assert.Equal("22", Text("PlayerTotal"));
            // The bust ends the turn, so the hit button is removed.
            Assert.Null(Host.Input.Find("hitButton"));
        }

        [Fact]
        public void DoubleIsNotOfferedWhenTheChipsCannotCoverIt()
        {
            // A bet of 60 from 100 chips leaves too few chips for a second 60.
            Play(Dealt($"[{C(0, 5)}, {C(1, 6)}]", $"[{C(2, 9)}, {C(3, 7, false)}]", bet: 60));
            Assert.True(Until(() => Shown("hitButton")));
            // The extra second gives the buttons time to settle before double is checked.
            EngineLoop.Run(1f);
            Assert.False(Shown("doubleButton"));
        }
    }
}
