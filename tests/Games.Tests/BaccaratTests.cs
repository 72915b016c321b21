/*
 * Drives the Baccarat client from the host's start against a scripted in-process room, then checks
 * screen texts, the messages the client sent, the log lines and, in one test, the launcher's point
 * balance. Each test builds a scenario with Play: a waiting table where Ann (seat 0) and Bob (seat
 * 2) each hold 100 chips, plus extra state and a list of steps fired after delays, on received
 * messages or on reconnect. The engine only advances inside Until, Click and EngineLoop.Run, so
 * each assertion sees just what the client did within those windows. The last group checks rules:
 * capping a bet, hand values, marking a natural and the gain reported when the table closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Baccarat.Adapters;
using Baccarat.Logic;
using Baccarat.Views;
using Colyseus;
using Minigame.Shell.Boundary;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Games.Tests
{
    /// <summary>Baccarat from the host's start: Ann (seat 0) at the shared table with Bob (seat 2).</summary>
    public class BaccaratTests : EngineTest
    {
        /// <summary>
        /// The URL names the mode, the player and the room code, so the boot goes straight to the
        /// table and skips the title scene.
        /// </summary>
        const string Url = "http://localhost/baccarat/?mode=pvp&player=Ann&room=T1";
        /// <summary>
        /// Entries under players.$session are Ann's own player record; both seats start with 100
        /// chips, which is the base the result gain is measured from.
        /// </summary>
        const string Seats = "\"players.$session\": { \"sessionId\": \"$session\", \"name\": \"Ann\", \"seatIndex\": 0, \"chips\": 100 }, " +
                             "\"players.bob\": { \"sessionId\": \"bob\", \"name\": \"Bob\", \"seatIndex\": 2, \"chips\": 100 }";
        /// <summary>
        /// Opens betting for round 1 a tenth of a second in; most tests append further steps after
        /// it with a leading comma.
        /// </summary>
        const string Betting = "{ \"after\": 0.1, \"set\": { \"phase\": \"betting\", \"roundIndex\": 1 } }";


        /// <summary>
        /// The scenario JSON is assembled by plain splicing, so options must end in a comma and
        /// state must start with one, as the callers pass them.
        /// </summary>
        static void Play(string steps, string state = "", string options = "", string url = Url) =>
            Host.Program.Start("baccarat", url, $$"""{ "room": "baccarat", {{options}} "state": { "phase": "waiting", {{Seats}} {{state}} }, "steps": [ {{steps}} ] }""");
        /// <summary>
        /// Builds one face-up card with suit and rank given as numbers; a rank of 13 counts as zero
        /// in the totals traced below.
        /// </summary>
        static string C(int suit, int rank) => $"{{ \"suit\": {suit}, \"rank\": {rank}, \"faceUp\": true }}";
        /// <summary>
        /// Returns null when the named object or its text component is missing, so Until conditions
        /// just stay false instead of throwing.
        /// </summary>
        static string Text(string name) => Host.Input.Find(name)?.GetComponent<TMP_Text>()?.text;
        static bool Until(Func<bool> condition, float seconds = 15f) => EngineLoop.RunUntil(condition, seconds);
        /// <summary>
        /// Returns an empty array until a room exists; each payload comes back as compact JSON
        /// text, which the assertions compare as exact strings.
        /// </summary>
        static string[] Sent(string type) => (ScenarioServer.LastRoom?.Sent ?? new SentMessage[0]).Where(m => m.Type == type).Select(m => m.Payload.ToJsonString()).ToArray();
        /// <summary>
        /// Locks the shared log list because log lines can be added from other threads while this
        /// reads them.
        /// </summary>
        static bool Logged(string part) { lock (UnityEngine.Debug.Lines) return UnityEngine.Debug.Lines.Any(l => l.Contains(part)); }
        /// <summary>
        /// Runs the engine briefly before the click so the UI is in place, then after it so the
        /// sent message and the redraw land before the next assertion.
        /// </summary>
        static void Click(string name) { EngineLoop.Run(0.1f); Assert.True(Host.Input.Click(name), "click " + name); EngineLoop.Run(0.2f); }
        static BaccaratGame Game => UnityEngine.Object.FindAnyObjectByType<BaccaratGame>();
        static string Scene => SceneManager.GetActiveScene().name;

        [Fact]
        public void BootShowsTheTitleAndPlayJoinsTheTypedTable()
        {
            // The URL below carries no player, so Ann's name can only come from this captured
            // profile; the last assertion checks it reaches the reports.
            LauncherProfile.CaptureFromPipe("Ann");                               // the launcher's name, none in the URL
            Play("", url: "http://localhost/baccarat/");
            Assert.True(Until(() => Scene == "Title", 2));
            // The typed code " t9 " reaches the room as "T9", so the input is trimmed and
            // upper-cased before joining.
            Host.Input.Type("roomCodeInput", " t9 ");
            Click("playButton");
            Assert.True(Until(() => ScenarioServer.LastRoom != null, 2));
            Assert.Equal("Game", Scene);
            Assert.Equal("T9", ScenarioServer.LastRoom.Options["code"]?.ToString());
            Assert.Equal("Ann", ScenarioServer.LastRoom.Options["name"]?.ToString());
            Assert.Equal("Ann", PendingResult.Session.PlayerName);               // the name the reports carry
        }

        [Fact]
        public void ChipsArePlacedUpToTheSideLimitClearedAndCommitted()
        {
            Play(Betting + """
                , { "onMessage": "action", "match": { "side": "player" }, "set": { "players.$session.betPlayer": 50, "players.$session.chips": 50 } },
                  { "onMessage": "action", "match": { "side": "banker" }, "set": { "players.$session.betBanker": 25, "players.$session.chips": 25 } },
                  { "onMessage": "action", "match": { "action": "betUndo", "side": "player" }, "set": { "players.$session.betPlayer": 0 } },
                  { "onMessage": "action", "match": { "action": "betUndo", "side": "banker" }, "set": { "players.$session.betBanker": 0, "players.$session.chips": 100 } },
                  { "onMessage": "action", "match": { "side": "tie" }, "set": { "players.$session.betTie": 5, "players.$session.chips": 95 } }
                """, state: ", \"players.bob.betPlayer\": 20");
            // Bob's 20 on the player side comes from the starting state, not from a click.
            Assert.True(Until(() => Text("PlayerZoneBet") == "+20", 2));         // Bob's bet on the table
            Click("Chip50");
            Click("PlayerZone");
            Click("PlayerZone");                                                  // side already at its 50 limit: nothing sent
            Click("Chip25");
            Click("BankerZone");
            // Ann's own 50 is shown before Bob's +20 on the same zone.
            Assert.Equal("50 +20", Text("PlayerZoneBet"));
            // Clearing sends one betUndo for each side holding a bet, carrying the full amount
            // placed there: 50 on player and 25 on banker.
            Click("ClearButton");
            EngineLoop.Run(0.3f);
            Click("Chip5");
            Click("TieZone");
            Click("OkButton");
            Assert.Equal(new[]
            {
                "{\"action\":\"betPlace\",\"side\":\"player\",\"amount\":50}", "{\"action\":\"betPlace\",\"side\":\"banker\",\"amount\":25}",
                "{\"action\":\"betUndo\",\"side\":\"player\",\"amount\":50}", "{\"action\":\"betUndo\",\"side\":\"banker\",\"amount\":25}",
                "{\"action\":\"betPlace\",\"side\":\"tie\",\"amount\":5}",
            }, Sent("action"));
            // The commit carries only the round index taken from the betting phase.
            Assert.Equal("{\"roundIndex\":1}", Assert.Single(Sent("betCommit")));
        }

        [Fact]
        public void TheDealShowsThirdCardsTotalsTheWinnerAndPaysOut()
        {
            var awards = new List<(int, int)>();
            // Player cards 2, 3, 2 total 7 and banker cards K, 3, 5 total 0 + 3 + 5 = 8, so banker
            // wins on the third card.
            Play($$"""
                { "after": 0.1, "set": { "phase": "dealing", "roundIndex": 1 } },
                { "onMessage": "dealingReady", "add": { "playerHand": [ {{C(0, 2)}}, {{C(1, 3)}}, {{C(2, 2)}} ], "bankerHand": [ {{C(3, 13)}}, {{C(0, 3)}}, {{C(1, 5)}} ] } },
                { "after": 1, "set": { "phase": "showdown", "playerTotal": 7, "bankerTotal": 8, "winningSide": 2,
                    "players.$session.roundDelta": 23, "players.$session.chips": 123, "players.bob.roundDelta": -20 } }
                """, state: ", \"players.$session.betBanker\": 25, \"players.$session.chips\": 75");
            Assert.True(Until(() => Game?.EventBus != null, 2));
            // Subscribing only after the bus exists still catches the payout, because the deal
            // needs seconds before showdown.
            Game.EventBus.Subscribe<PayoutAwarded>(e => awards.Add((e.Seat, e.Delta)));
            var badges = new List<WinningSide>();
            Game.EventBus.Subscribe<WinnerBadgeBegin>(e => badges.Add(e.Side));
            Assert.True(Until(() => Text("bankerTotalLabel") == "3", 15));       // K + 3 before the third card
            Assert.True(Until(() => Sent("showdownReady").Length == 1, 40));
            Assert.Equal("7", Text("playerTotalLabel"));
            Assert.Equal("8", Text("bankerTotalLabel"));
            Assert.Equal(WinningSide.Banker, Game.Session.WinningSide);
            Assert.Equal(new[] { WinningSide.Banker }, badges);                 // the badge names the winner
            Assert.Equal("+23", Text("chipResultLabel"));                         // banker pays 1:1 less the commission
            Assert.Equal("CHIPS: 123", Text("myChipLabel"));
            // Bob's -20 delta raises no award, so only a positive delta makes chips fly.
            Assert.Equal(new[] { (0, 23) }, awards);                              // the winner's chips fly to their stack
        }

        [Fact]
        public void TheTimerBarFillsForTheTimeLeftOnlyWhileBettingIsOpen()
        {
            long deadline = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 9000;
            // The millisecond deadline travels as two fields, its upper 32 bits and its lower 32
            // bits; with 9000 ms left of a 15 s bet window the fill starts near 0.6 and drops a
            // little by the time it is read.
            Play($$"""
                { "after": 0.1, "set": { "phase": "betting", "roundIndex": 1, "timerDeadlineMsHigh": {{deadline >> 32}}, "timerDeadlineMsLow": {{deadline & 0xFFFFFFFF}} } },
                { "after": 1, "set": { "phase": "dealing" } }
                """);
            Assert.True(Until(() => Game?.Session?.IsBettingOpen == true, 2));
            var bar = Host.Input.Find("TimerBar");
            Assert.True(Until(() => bar.GetComponent<CanvasGroup>().alpha == 1f, 1));
            Assert.InRange(Host.Input.Find("Fill").GetComponent<Image>().fillAmount, 0.5f, 0.6f);     // ~9 s of 15
            // The bar hides again once the second step moves the phase to dealing.
            Assert.True(Until(() => bar.GetComponent<CanvasGroup>().alpha == 0f, 2));
        }

        [Fact]
        public void TheWaitingLabelShowsUntilBettingAndAgainOnceTheBetIsCommitted()
        {
            Play(Betting + """
                , { "onMessage": "action", "set": { "players.$session.betTie": 1 } },
                  { "onMessage": "betCommit", "after": 1, "set": { "phase": "dealing" } }
                """);
            // Shown while the table is still waiting, then cleared when betting opens.
            Assert.True(Until(() => Text("WaitingLabel") == "Waiting for players…", 1));
            Assert.True(Until(() => Text("WaitingLabel") == "", 2));
            Click("TieZone");
            Click("OkButton");
            // After the commit the label returns at once, before the dealing phase clears it
            // again.
            Assert.Equal("Waiting for players…", Text("WaitingLabel"));
            Assert.True(Until(() => Text("WaitingLabel") == "", 2));
        }

        [Fact]
        public void ExitAsksThenLeavesTheTableForTheResult()
        {
            Play(Betting, state: ", \"players.$session.chips\": 80");
            Assert.True(Until(() => Game?.Session?.IsBettingOpen == true, 2));
            Click("exitButton");
            Assert.Empty(Sent("action"));                                         // the confirmation comes first
            Click("confirmYesButton");
            Assert.Equal("{\"action\":\"exit\"}", Assert.Single(Sent("action")));
            Assert.True(Until(() => !string.IsNullOrEmpty(Text("scoreText")), 2));
            // The result screen reads the 80 chips from the starting state and round index 1 from
            // the betting step.
            Assert.Equal("Chips 80 / Rounds 1", Text("scoreText"));
            // A second exit on the result screen logs the exit report with the player's name and
            // asks the engine to quit.
            Click("exitButton");
            Assert.True(Logged("\"type\":\"baccarat-exit\",\"playerName\":\"Ann\""));
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void ADroppedConnectionReconnectsAndTakesTheServersPhase()
        {
            // The leave step drops the connection with close code 4002; the reconnect step then
            // hands the client a phase and shoe count it did not have before.
            Play(Betting + """
                , { "after": 0.5, "leave": 4002 },
                  { "onReconnect": true, "set": { "phase": "dealing", "shoeRemaining": 300 } }
                """);
            Assert.True(Until(() => Logged("reconnected session="), 3));
            Assert.True(ScenarioServer.LastRoom.Connected);
            Assert.True(Until(() => Game.Fsm.CurrentPhase == RoundPhase.Dealing, 1));
            Assert.False(Game.Session.IsReconnecting);
            Assert.Equal(300, Game.Session.ShoeRemaining);
        }

        [Fact]
        public void AFailedReconnectEndsTheSessionAsDisconnected()
        {
            // The failReconnects option set to -1 keeps the reconnect from succeeding, so the
            // session ends on the result scene counted as disconnected.
            Play(Betting + ", { \"after\": 0.5, \"leave\": 4002 }", options: "\"failReconnects\": -1,");
            Assert.True(Until(() => Scene == "Result", 3));
            Assert.True(Until(() => Text("outcomeText") == "+0 pt (Disconnected)", 1));
        }

        [Fact]
        public void TheClosedTableIsReportedShownAndItsGainEarnsPoints()
        {
            // The point server starts at 1000 points with its data file in the test's directory,
            // on the pipe the build's point SDK connects to.
            using var launcher = new Launcher.LauncherServer(Host.Build.PointPipe, Path.Combine(Dir, "points.json"), 1000).Start();
            Play(Betting + """
                , { "after": 0.5, "set": { "phase": "intermission", "players.$session.chips": 130 } },
                  { "after": 0.5, "set": { "phase": "closed" } }
                """);
            var earner = UnityEngine.Object.FindFirstObjectByType<PointSDK.PointEarner>();
            Assert.True(SpinWait.SpinUntil(() => earner.IsConnected, 5000));
            Assert.True(Until(() => !string.IsNullOrEmpty(Text("outcomeText")), 4));
            // Final chips 130 minus the starting 100 gives a gain of 30, reported as points.
            Assert.Equal("+30 pt (OpponentsAllBusted)", Text("outcomeText"));
            Assert.True(Logged("\"type\":\"baccarat-result\",\"playerName\":\"Ann\",\"mode\":\"pvp\",\"finalChips\":130,\"gain\":30,\"roundsPlayed\":1"));
            // Polls for up to about twenty seconds of engine time, since the point report reaches
            // the launcher over the pipe asynchronously; 1000 + 30 gives 1030.
            for (int i = 0; i < 200 && launcher.Store.Read().balance != 1030; i++) { EngineLoop.Run(0.1f); Thread.Sleep(10); }
            Assert.Equal(1030, launcher.Store.Read().balance);
        }

        [Fact]
        public void TheChipsOfTheClosingPatchAreTheFinalChips()
        {
            // Here the chips change only in the same patch that closes the table, so the result
            // must read them after that patch is applied.
            Play(Betting + """
                , { "after": 0.5, "set": { "phase": "intermission" } },
                  { "after": 0.5, "set": { "phase": "closed", "players.$session.chips": 130 } }
                """);
            Assert.True(Until(() => !string.IsNullOrEmpty(Text("outcomeText")), 4));
            Assert.Equal("+30 pt (OpponentsAllBusted)", Text("outcomeText"));
        }

        [Theory]
        [InlineData("", RoundPhase.Intermission)]
        [InlineData(""", { "after": 0.2, "set": { "phase": "betting", "roundIndex": 2 }, "remove": [ "playerHand.*", "bankerHand.*" ] }""", RoundPhase.Betting)]
        public void PhasesThatComeWhileCardsAreDealtWaitForTheDeal(string then, RoundPhase last)
        {
            // Player 2 + 3 = 5 against banker K + 3 = 3, player winning; later phases arrive while
            // these cards are still being dealt.
            Play($$"""
                { "after": 0.1, "set": { "phase": "dealing", "roundIndex": 1 } },
                { "onMessage": "dealingReady", "add": { "playerHand": [ {{C(0, 2)}}, {{C(1, 3)}} ], "bankerHand": [ {{C(3, 13)}}, {{C(0, 3)}} ] } },
                { "after": 0.5, "set": { "phase": "showdown", "playerTotal": 5, "bankerTotal": 3, "winningSide": 1 } },
                { "after": 0.2, "set": { "phase": "intermission" } } {{then}}
                """);
            // The client holds each phase that arrives mid-deal and applies it once the deal
            // finishes, ending on the last phase sent: intermission, or betting for round 2 after
            // the hands are removed.
            Assert.True(Until(() => Game?.Fsm?.CurrentPhase == last));
            Assert.True(Logged("resume deferred phase change →" + last));
        }

        [Fact]
        public void QuickChatSendsThePhraseAndShowsBobsAnswerAtHisSeat()
        {
            // Bob's scripted answer is sent only in reply to Ann's quick chat message.
            Play(Betting + ", { \"onMessage\": \"qc\", \"send\": [ { \"type\": \"qc\", \"payload\": { \"sid\": \"bob\", \"key\": \"qc_react_1\" } } ] }");
            Assert.True(Until(() => Game?.Session?.IsBettingOpen == true, 2));
            Click("chatButton");
            Click("Phrase_qc_greet_1");
            // The qc message payload is just the phrase key as a JSON string.
            Assert.Equal("\"qc_greet_1\"", Assert.Single(Sent("qc")));
            Assert.Equal("Hello!", Text("Anchor_local/Bubble_local/Label"));
            // Bob's reply key shows at the anchor of his seat 2, not at the local bubble.
            Assert.True(Until(() => Text("Anchor_seat_2/Bubble_seat_2/Label") == "Wow!", 2));
        }

        // ---- rules the jobs rest on ----

        [Fact]
        public void ABetIsCutToTheChipsLeft()
        {
            Play(Betting, state: ", \"players.$session.chips\": 30");
            Assert.True(Until(() => Game?.Session?.IsBettingOpen == true, 2));
            Click("Chip50");
            Click("BankerZone");
            // Ann holds 30 chips, so a 50 chip places only 30.
            Assert.Equal("{\"action\":\"betPlace\",\"side\":\"banker\",\"amount\":30}", Assert.Single(Sent("action")));
        }

        [Fact]
        public void HandValuesKeepTheLastDigitAndANaturalNeedsTwoCards()
        {
            var hand = new[] { new Card(Suit.Heart, Rank.Seven), new Card(Suit.Spade, Rank.Eight), new Card(Suit.Clover, Rank.King) };
            Assert.Equal(5, HandValue.Sum(hand));                                 // 7 + 8 + 0 = 15
            // Ten and queen both count zero, so 10 + 12 totals 0.
            Assert.Equal(0, HandValue.Sum(new[] { new Card(Suit.Diamond, Rank.Ten), new Card(Suit.Spade, Rank.Queen) }));
            // Ace + 8 = 9 on two cards is a natural.
            Assert.True(HandValue.IsNatural(new[] { new Card(Suit.Heart, Rank.Ace), new Card(Suit.Spade, Rank.Eight) }));
            // Four + two + two = 8 takes three cards, so it is no natural.
            Assert.False(HandValue.IsNatural(new[] { new Card(Suit.Heart, Rank.Four), new Card(Suit.Spade, Rank.Two), new Card(Suit.Spade, Rank.Two) }));
        }

        [Fact]
        public void ANaturalIsMarkedOnceBothItsCardsHaveLanded()
        {
            Play($$"""
                { "after": 0.1, "set": { "phase": "dealing", "roundIndex": 1 } },
                { "onMessage": "dealingReady", "set": { "playerNatural": true },
                  "add": { "playerHand": [ {{C(1, 8)}}, {{C(0, 1)}} ], "bankerHand": [ {{C(2, 4)}}, {{C(3, 2)}} ] } }
                """);
            // Rank 8 then ace: the total reads 8 and then 8 + 1 = 9, and the star only appears
            // after the second card lands.
            Assert.True(Until(() => Text("playerTotalLabel") == "8", 15));        // first card: no mark yet
            Assert.True(Until(() => Text("playerTotalLabel") == "9  ★", 15));
        }

        [Fact]
        public void EndingBelowTheStartingChipsGainsNothing()
        {
            Play(Betting + """
                , { "after": 0.5, "set": { "phase": "intermission", "players.$session.chips": 60 } },
                  { "after": 0.5, "set": { "phase": "closed" } }
                """);
            Assert.True(Until(() => !string.IsNullOrEmpty(Text("outcomeText")), 3));
            // Final chips 60 are under the starting 100, and the gain is held at 0 rather than
            // going to -40.
            Assert.Equal("+0 pt (OpponentsAllBusted)", Text("outcomeText"));
            Assert.True(Logged("\"finalChips\":60,\"gain\":0"));
        }
    }
}
