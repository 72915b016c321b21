/*
 * Drives the five-card draw game from the host's start, either with the shipped poker scenario or
 * with small scenarios built by Table, and checks what the player sees, what the client sends and
 * what it logs. Every test launches through Play, then alternates engine frames (Until, Click,
 * EngineLoop.Run) with lookups of UI objects by name. ScenarioServer.LastRoom holds the messages
 * the client sent in this run, and Debug.Lines holds the log, which Logged scans under a lock.
 * Scenario steps fire on timers, on received messages or on reconnect, so most checks wait on a
 * condition instead of a fixed frame count.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Colyseus;
using Minigame.Shell.Boundary;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Debug = UnityEngine.Debug;

namespace Games.Tests
{
    /// <summary>Five-card draw from the host's start: the shipped match (one hand against Bob, who busts) or small
    /// scenarios of its own, played through the game's own classes.</summary>
    public class PokerTests : EngineTest
    {
        const string Url = "http://localhost/poker/?mode=pvp&player=Ann&room=R1";
        static readonly string Shipped = Path.Combine(Host.Program.RepoRoot, "host", "scenarios", "poker.json");
        const string Me = "\"players.$session\": { \"sessionId\": \"$session\", \"name\": \"Ann\", \"seatIndex\": 0, \"chips\": 100 }";
        const string Bob = "\"players.bob\": { \"sessionId\": \"bob\", \"name\": \"Bob\", \"seatIndex\": 3, \"isNpc\": true, \"chips\": 100 }";


        /// <summary>
        /// A null scenario falls back to the shipped match, and a null url starts the host without
        /// a mode, which is how the tests reach the title screen.
        /// </summary>
        static void Play(string scenario = null, string url = Url) => Host.Program.Start("poker", url, scenario ?? Shipped);
        /// <summary>Ann and Bob seated, then the given steps.</summary>
        static string Table(string steps, string state = "") => $$"""
            { "state": { "phase": "waiting", "currentActor": -1, {{Me}}, {{Bob}} {{state}} }, "steps": [ {{steps}} ] }
            """;
        /// <summary>
        /// Advances engine frames until the condition holds or the simulated time runs out, and
        /// returns whether it held; the default allows 20 s because NPC thinking and chip
        /// animations run on game time.
        /// </summary>
        static bool Until(Func<bool> condition, float seconds = 20f) => EngineLoop.RunUntil(condition, seconds);
        static string Text(string name) => Host.Input.Find(name)?.GetComponent<TMP_Text>()?.text;
        /// <summary>
        /// A button counts as shown only when it exists, carries a Button component and is
        /// interactable, so a disabled Btn_DRAW reads as not shown.
        /// </summary>
        static bool Shown(string name) => Host.Input.Find(name)?.GetComponent<Button>() is Button b && b.IsInteractable();
        /// <summary>
        /// Collects the texts of world-space TextMeshPro objects, such as card faces ("Ace of
        /// Diamond"), hand names and WIN/LOSE, which UI lookups by name do not reach.
        /// </summary>
        static string[] Labels => UnityEngine.Object.FindObjectsByType<TextMeshPro>(FindObjectsSortMode.None).Select(t => t.text).ToArray();
        static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// Returns the JSON payloads of every message of one type the client sent to the room, in
        /// send order, so whole message lists can be compared to expected arrays.
        /// </summary>
        static string[] Sent(string type) => ScenarioServer.LastRoom.Sent.Where(m => m.Type == type).Select(m => m.Payload.ToJsonString()).ToArray();
        /// <summary>
        /// The log list is shared, so it is locked for the duration of the scan.
        /// </summary>
        static bool Logged(string part) { lock (Debug.Lines) return Debug.Lines.Any(l => l.Contains(part)); }
        /// <summary>
        /// The frame before the click lets the UI settle, and the frames after it let the handler
        /// send its message before the test reads Sent.
        /// </summary>
        static void Click(string name) { EngineLoop.Run(0.1f); Assert.True(Host.Input.Click(name), "click " + name); EngineLoop.Run(0.2f); }
        /// <summary>
        /// Slots are 0-based positions in the local player's hand; each click toggles that card's
        /// pick.
        /// </summary>
        static void PickCards(params int[] slots) { foreach (var i in slots) Click("SeatHand_0/Anchor/CardWrapper_" + i); }

        [Fact]
        public void TheTitleMakesAFriendCodeAndJoinsThatRoom()
        {
            // An empty step list keeps the table idle on the title, so only the friend-code flow
            // is exercised.
            Play(Table(""), url: null);
            Assert.True(Until(() => Shown("friendPlayButton"), 3));
            Click("friendPlayButton");
            Click("generateButton");
            string code = Host.Input.Find("roomCodeInput").GetComponent<TMP_InputField>().text;
            // The generated code has four characters drawn from A-Z without I, L and O, and from
            // digits 2-9.
            Assert.Matches("^[A-HJKMNP-Z2-9]{4}$", code);
            Click("joinButton");
            Assert.True(Until(() => ScenarioServer.LastRoom != null, 3));
            // The room is joined with the very code shown in the input field.
            Assert.Equal(code, ScenarioServer.LastRoom.Options["code"]?.ToString());
            Assert.Equal("Game", Scene);
        }

        [Fact]
        public void AHandIsAntedDealtDrawnBetAndShownDown()
        {
            // The shipped scenario with a null url opens the title, and its play button joins the
            // automatic room (code "AUTO").
            Play(url: null);
            Assert.True(Until(() => Shown("playButton"), 3));
            Click("playButton");
            Assert.True(Until(() => Shown("Btn_DRAW")));
            Assert.Equal("AUTO", ScenarioServer.LastRoom.Options["code"]?.ToString());
            // After the 5-chip ante Ann has 95 of her 100 chips left and 5 in front of her; Bob
            // sits at seat 3.
            Assert.Equal(("95", "5", "Bob"), (Text("Seat_0/ChipsText"), Text("Seat_0/BetText"), Text("Seat_3/NameText")));
            // Two five-card hands give 10 card labels, so Bob's cards are shown as labels too.
            Assert.Equal(10, Labels.Count(l => l.Contains(" of ")));
            PickCards(2, 3, 4);
            Click("Btn_DRAW");
            // Picking slots 2, 3 and 4 sets bits 4 + 8 + 16, which gives the mask 28 in the single
            // discard action.
            Assert.Equal(new[] { "{\"action\":\"discard\",\"mask\":28}" }, Sent("action"));
            Assert.True(Until(() => Shown("Btn_PLAY")));
            Assert.Contains("Ace of Diamond", Labels);
            Assert.Equal("Your turn (Bet)", Text("StatusText"));
            // A 10-chip bet leaves Ann 85, which is what the all-in call button then offers.
            Host.Input.Slide("AmountSlider", "10");
            Click("Btn_PLAY");
            // Bob thinks (his timer runs), then goes all in: calling takes all my chips.
            Assert.True(Until(() => Text("StatusText")?.Contains("NPC is betting") == true, 3));
            Assert.True(Until(() => Text("TimerLabel")?.EndsWith("s") == true, 1));
            Assert.True(Until(() => Shown("Btn_PLAY") && Text("Btn_PLAY/Label") == "PLAY\nALL-IN 85"));
            Click("Btn_PLAY");
            // Skip(1) drops the discard, leaving Ann's opening bet and her call, which the test
            // expects with action "bet" both times.
            Assert.Equal(new[] { "bet", "bet" }, ScenarioServer.LastRoom.Sent.Where(m => m.Type == "action").Skip(1).Select(m => (string)m.Payload["action"]).ToArray());
            // The opening bet carries its 10 chips, and the all-in call is expected to be sent
            // with amount 0.
            Assert.Equal(new[] { 10, 0 }, ScenarioServer.LastRoom.Sent.Where(m => m.Type == "action").Skip(1).Select(m => (int)m.Payload["amount"]).ToArray());
            Assert.True(Until(() => Labels.Contains("WIN")));
            Assert.Contains("Three of a Kind", Labels);
            Assert.Contains("Pair", Labels);
            Assert.Contains("LOSE", Labels);
            // Both stacks of 100 end in one pot, so seat 0 is awarded 200 and Bob, left with
            // nothing, busts.
            Assert.True(Logged("PotAwarded(s0, +$200, chips=200)"));
            Assert.True(Until(() => Text("Seat_0/ChipsText") == "200", 3));
            Assert.True(Until(() => Logged("BustOutBegin(s3)")));
        }

        [Fact]
        public void FiveCardsCannotBeDrawn()
        {
            Play();
            Assert.True(Until(() => Shown("Btn_DRAW")));
            // Picking all five cards disables the draw button, and a direct click is refused as
            // well.
            PickCards(0, 1, 2, 3, 4);
            Assert.False(Shown("Btn_DRAW"));
            Assert.False(Host.Input.Click("Btn_DRAW"));
            // Unpicking slot 4 leaves slots 0-3, so the mask becomes 1 + 2 + 4 + 8 = 15.
            PickCards(4);
            Click("Btn_DRAW");
            Assert.Equal(new[] { "{\"action\":\"discard\",\"mask\":15}" }, Sent("action"));
        }

        [Fact]
        public void TheIntermissionOffersTheNextHandAndLeavingEndsTheSession()
        {
            // After half a second the table enters intermission with a 5000 ms hand-advance
            // decision for the local player.
            Play(Table("""
                { "after": 0.5, "set": { "phase": "intermission", "roundIndex": 1,
                    "players.$session": { "decisionType": "handAdvance", "decisionId": "n1", "decisionDurationMs": 5000 } } }
                """));
            Assert.True(Until(() => Shown("Btn_NEXT")));
            // The test clicks nothing, so buttonReady with the decision id must be sent within 8 s
            // of a 5000 ms decision.
            Assert.True(Until(() => Sent("buttonReady").Contains("{\"decisionId\":\"n1\"}"), 8));
            // Leaving takes two clicks, exit and then confirm, before the exit action goes out.
            Click("exitButton");
            Click("confirmYesButton");
            Assert.Contains("{\"action\":\"exit\"}", Sent("action"));
            Assert.True(Until(() => Scene == "Result", 2));
            EngineLoop.Run(0.2f);
            // With no hand played the session closes with the starting 100 chips.
            Assert.StartsWith("Session ended\nFinal chips  100", Text("scoreText"));
        }

        [Fact]
        public void ADroppedConnectionReconnectsAndKeepsPlaying()
        {
            // The server drops the connection with code 4002, and the reconnect step restores a
            // dealt hand in which Ann has 95 chips after her ante.
            Play(Table("""
                { "after": 0.5, "leave": 4002 },
                { "onReconnect": true, "set": { "phase": "dealing", "roundIndex": 1, "pot": 10, "players.$session.chips": 95, "players.$session.totalBet": 5 } }
                """));
            Assert.True(Until(() => Logged("reconnect attempt 1/3"), 2));
            EngineLoop.Run(0.2f);
            Assert.Equal("<color=#ffcc55>Reconnecting...</color>", Text("StatusText"));
            // The game waits 5 s of real time before it tries.
            var clock = Stopwatch.StartNew();
            // Steps frames at real pace because the reconnect delay runs on the wall clock, not on
            // engine time, and stops once the room reports connected or after 8 s.
            while (!ScenarioServer.LastRoom.Connected && clock.Elapsed.TotalSeconds < 8) { EngineLoop.Step(); Thread.Sleep(5); }
            // Seeing 95 chips proves the state from the reconnect step reached the seat view.
            Assert.True(Until(() => Text("Seat_0/ChipsText") == "95", 2));
            Assert.True(Logged("reconnected to room"));
            Assert.Equal("Game", Scene);
        }

        [Fact]
        public void TheResultIsReportedShownAndItsGainEarnsPoints()
        {
            // A local launcher with a balance of 1000 points listens on the point pipe and stores
            // its balance in this test's directory, so the result's gain can be credited.
            using var launcher = new Launcher.LauncherServer(Host.Build.PointPipe, Path.Combine(Dir, "points.json"), 1000).Start();
            // Ann ends the hand with 130 chips while Bob busts, then the room closes, which sends
            // the game to its result.
            Play(Table("""
                { "after": 1, "set": { "phase": "intermission", "roundIndex": 1, "players.$session.chips": 130, "players.bob": { "chips": 0, "bustedOut": true } } },
                { "after": 1, "set": { "phase": "closed" } }
                """));
            var earner = UnityEngine.Object.FindFirstObjectByType<PointSDK.PointEarner>();
            // The point earner's pipe connection is real I/O, so it is awaited on the wall clock
            // rather than in engine frames.
            Assert.True(SpinWait.SpinUntil(() => earner.IsConnected, 5000));
            Assert.True(Until(() => !string.IsNullOrEmpty(Text("outcomeText")), 4));
            // Ending at 130 from a start of 100 is a gain of 30, shown as "+30 pt".
            Assert.Equal("+30 pt", Text("outcomeText"));
            Assert.StartsWith("All opponents busted\nFinal chips  130", Text("scoreText"));
            Assert.True(Logged("\"type\":\"poker-result\",\"playerName\":\"Ann\",\"mode\":\"pvp\",\"finalChips\":130,\"gain\":30,\"roundsPlayed\":1"));
            // Lets up to 200 rounds of frames and short sleeps pass while the 30 points reach the
            // launcher's store, turning 1000 into 1030.
            for (int i = 0; i < 200 && launcher.Store.Read().balance != 1030; i++) { EngineLoop.Run(0.1f); Thread.Sleep(10); }
            Assert.Equal(1030, launcher.Store.Read().balance);
            Click("exitButton");
            Assert.True(Logged("\"type\":\"poker-exit\",\"playerName\":\"Ann\""));
        }

        [Fact]
        public void QuickChatSendsAPhraseAndShowsTheTableMatesAnswer()
        {
            // The scripted table answers every quick-chat message, half a second later, with Bob
            // sending qc_react_1.
            Play(Table("""
                { "onMessage": "qc", "repeat": true, "after": 0.5, "send": [ { "type": "qc", "payload": { "sid": "bob", "key": "qc_react_1" } } ] }
                """));
            EngineLoop.Run(0.5f);
            Click("chatButton");
            // The phrase key is sent as a bare JSON string, and the local bubble shows its English
            // text at once.
            Click("Phrase_qc_win_1");
            Assert.Equal(new[] { "\"qc_win_1\"" }, Sent("qc"));
            Assert.Equal("Well played!", Host.Input.Find("Bubble_local")?.GetComponentInChildren<TMP_Text>().text);
            // Bob sits three seats on from me: his bubble is at relative seat 3.
            Assert.True(Until(() => Host.Input.Find("Bubble_seat_3") != null, 2));
            Assert.Equal("Wow!", Host.Input.Find("Bubble_seat_3").GetComponentInChildren<TMP_Text>().text);
        }

        [Fact]
        public void TheNextHandDealtWhileTheFoldedPotStillFliesKeepsItsAnteAndPaysThePotOnce()
        {
            // The first hand gives Ann a pair of aces; Bob folds 8 s later, the intermission
            // awards the 10-chip pot to seat 0 after 1 s more, and the next hand is dealt only 2.4
            // s after that, while the pot's chips are still being animated.
            Play(Table("""
                { "after": 0.5, "set": { "phase": "dealing", "roundIndex": 1, "pot": 10,
                    "players.$session": { "chips": 95, "totalBet": 5, "hand": [
                      { "suit": 0, "rank": 14 }, { "suit": 1, "rank": 14 }, { "suit": 2, "rank": 7 }, { "suit": 3, "rank": 4 }, { "suit": 0, "rank": 9 } ] },
                    "players.bob": { "chips": 95, "totalBet": 5 } } },
                { "after": 8, "set": { "players.bob.folded": true } },
                { "after": 1, "set": { "phase": "intermission", "winnerSeatsCsv": "0", "winnerAmountsCsv": "10",
                    "players.$session": { "chips": 105, "totalBet": 0, "roundResult": 1, "roundDelta": 5, "handRank": 1, "handDescription": "Pair of Aces" },
                    "players.bob.totalBet": 0 } },
                { "after": 2.4, "set": { "phase": "dealing", "roundIndex": 2, "pot": 10,
                    "players.$session": { "chips": 100, "totalBet": 5 }, "players.bob": { "chips": 90, "totalBet": 5, "folded": false } } }
                """));
            // Waits for the chip animation of the folded pot to finish, then runs one more second
            // so that any second payout would have shown up in the log.
            Assert.True(Until(() => Logged("OnChipsToWinnerEnd: cleanup done")));
            EngineLoop.Run(1f);
            // Exactly one flow line may start the pot distribution, so the pot is paid once even
            // though a new hand started during the animation.
            lock (Debug.Lines) Assert.Single(Debug.Lines, l => l.StartsWith("[Flow") && l.Contains("PotDistributeBegin"));
            // A chip sprite is still on the table afterwards, which is the new hand's ante not
            // cleared by the old pot's cleanup.
            Assert.Contains(UnityEngine.Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None), r => r.name.StartsWith("Chip3D_"));
        }

        // ---- rules the jobs rest on ----

        [Fact]
        public void SeatsAreShownFromTheLocalPlayersSeat()
        {
            // I sit at seat 4, Bob at seat 2: counting on from my seat, Bob is four places round the table.
            Play(Table("", ", \"players.$session.seatIndex\": 4, \"players.bob.seatIndex\": 2"));
            // Seats are numbered relative to the local player, so Bob at absolute seat 2 appears
            // in slot Seat_4 and the local player always fills Seat_0 as "YOU".
            Assert.True(Until(() => Text("Seat_4/NameText") == "Bob", 3));
            Assert.Equal("YOU", Text("Seat_0/NameText"));
        }

        [Fact]
        public void AFoldIsSentAndTheBetIsCappedByTheChips()
        {
            // Ann faces a 30-chip bet with 40 chips, and her decision lasts 20 s.
            Play(Table("""
                { "after": 0.5, "set": { "phase": "bet", "roundIndex": 1, "currentActor": 0, "currentBet": 30, "pot": 40,
                    "players.$session": { "chips": 40, "decisionType": "bet", "decisionId": "b1", "decisionStartedAtMsLow": 1, "decisionDurationMs": 20000 },
                    "players.bob": { "currentBet": 30 } } }
                """));
            Assert.True(Until(() => Shown("Btn_PLAY") && Host.Input.Find("AmountSlider") != null));
            // 30 to call from 40 chips: at most 10 more can be raised.
            Host.Input.Slide("AmountSlider", "25");
            EngineLoop.Run(0.2f);
            // The slider's 25 is held to the 10 Ann can still add after calling 30, and the play
            // button offers her whole 40 as an all-in.
            Assert.Equal(("+10 (call 30)", "PLAY\nALL-IN 40"), (Text("AmountLabel"), Text("Btn_PLAY/Label")));
            // Folding sends only the action, without an amount.
            Click("Btn_FOLD");
            Assert.Equal(new[] { "{\"action\":\"fold\"}" }, Sent("action"));
        }
    }
}
