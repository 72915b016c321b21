/*
 * Drives the slot game end to end inside the test engine. Each test boots the host, then checks
 * one path: stakes, spins, bonus features, nudges, the result screen and the random number
 * generator. Play is the shared entry point; it optionally starts a launcher that holds the
 * player's points. It then enters the game from the lobby and pins the bonus odds so spins are
 * deterministic unless a test reopens them. The helpers below advance engine time around clicks,
 * read label text, search the captured log and count feedback plays, so assertions follow the
 * game's own output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Launcher;
using Minigame.Shell.Boundary;
using Mirelix;
using MoreMountains.Feedbacks;
using PointSDK;
using Slot.Shell;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Debug = UnityEngine.Debug;

namespace Games.Tests
{
    /// <summary>The Slot (Mirelix engine) from the host's start: boot, lobby, spins with forced or drawn stops,
    /// the bonus features and the result, through the game's own classes; the launcher runs on a pipe of the test's own.</summary>
    public class SlotTests : EngineTest
    {
        /// <summary>
        /// Stays null unless Play is given points; Dispose tolerates that.
        /// </summary>
        LauncherServer launcher;

        public override void Dispose()
        {
            base.Dispose();
            // Disposed after the base teardown, and only if a test created it.
            launcher?.Dispose();
        }

        /// <summary>Boot, then the lobby's game button; with points the launcher holds them (else it is away).
        /// The bonus rolls are switched off unless a test turns them on.</summary>
        SlotController Play(long points = -1)
        {
            // The default of -1 means no launcher, so the game runs on its own starting coins.
            if (points >= 0) launcher = new LauncherServer(Host.Build.PointPipe, Path.Combine(Dir, "points.json"), points, "Ann").Start();
            Host.Program.Start("slot");
            EngineLoop.Run(0.5f);
            // Without this wait the lobby could be clicked before the stake is taken from the
            // launcher.
            if (launcher != null) Assert.True(WaitFor(() => UnityEngine.Object.FindFirstObjectByType<PointEarner>().IsConnected));
            Click("NeonSlotButton");
            var bonus = UnityEngine.Object.FindFirstObjectByType<SlotBonusController>();
            bonus.bigBonusOneInN = int.MaxValue;
            bonus.spinBonusOneInN = 0;
            return SlotController.CurrentSlot;
        }

        /// <summary>
        /// Engine time runs before the click so the target exists, and after it so its handlers
        /// have acted before the caller asserts.
        /// </summary>
        static void Click(string name) { EngineLoop.Run(0.1f); Assert.True(Host.Input.Click(name), "click " + name); EngineLoop.Run(0.2f); }
        static bool Until(Func<bool> condition, float seconds = 10f) => EngineLoop.RunUntil(condition, seconds);
        /// <summary>
        /// Yields null when the object or its text component is absent, so callers can poll for
        /// appearance.
        /// </summary>
        static string Text(string name) => Host.Input.Find(name)?.GetComponent<TMP_Text>()?.text;
        /// <summary>
        /// Reads the shared log list under its lock and matches any line containing the fragment.
        /// </summary>
        static bool Logged(string part) { lock (Debug.Lines) return Debug.Lines.Any(l => l.Contains(part)); }
        /// <summary>
        /// Counts how often the feedback player named "Fx" plus the cue key has played; above zero
        /// means the cue fired.
        /// </summary>
        static int Cue(SlotCueKey key) => GameObject.Find("Fx" + key).GetComponent<MMF_Player>().PlayCount;
        static long Coins => SlotPlayer.Instance.Coins;

        [Fact]
        public void BootOpensTheLobbyWhichLoadsTheSlotWhoseMenuSwitchesLanguage()
        {
            Host.Program.Start("slot");
            EngineLoop.Run(0.5f);
            Assert.Equal(("Title", "Slot Lobby"), (SceneManager.GetActiveScene().name, Text("LobbyTitle")));
            Click("NeonSlotButton");
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.Equal(("BET 5", "5"), (Text("TotalBetSumText"), Text("LinesCountText")));
            Click("MenuLanguageButton");
            // The language toggle relabels both the menu and the bet label in place.
            Assert.Equal(("日本語", "合計ベット"), (Text("MenuLanguageLabel"), Text("BetLabel")));
        }

        [Fact]
        public void ASpinTakesTheLauncherStakeLocksTheMenuStopsByHandAndPaysEveryWinningLine()
        {
            var slot = Play(points: 300);
            Assert.True(WaitFor(() => SlotLauncherStake.LauncherMode));
            // The whole 300 has moved from the launcher's stored balance into game coins.
            Assert.Equal((300L, 0L), (Coins, launcher.Store.Read().balance));
            // Fixes the stops of all three reels instead of drawing them.
            slot.ReelOutcomeOverride = _ => new[] { 0, 1, 4 };
            Click("SpinButton");
            Assert.Equal("STOP", Text("SpinText"));
            // Every menu button is locked while the reels turn.
            Assert.Equal(new[] { false, false, false }, GameObject.Find("Menu").GetComponentsInChildren<UnityEngine.UI.Button>().Select(b => b.interactable));
            EngineLoop.Run(0.9f);
            // Stopped by hand 1.3 s in: the last reel would otherwise run until 2.1 s.
            Click("SpinButton");
            Assert.True(Logged("[Slot] K K J / Cherry Cherry RePlay / J J J -> win 16 coins"));
            // 300 minus the bet of 5 plus the logged win of 16 gives 311.
            Assert.Equal(300 - 5 + 6 + 10, Coins);
            EngineLoop.Run(1f);
            Assert.Equal(("16", "SPIN", "311"), (Text("WinAmountText"), Text("SpinText"), Text("balanceAmountText")));
        }

        [Fact]
        public void ABigBonusPlaysTenFreeGamesWithAJackpotChanceThatHits()
        {
            var slot = Play();
            var bonus = slot.GetComponent<SlotBonusController>();
            bonus.bigBonusOneInN = 1;
            bonus.jackpotOneInN = 1;
            var transitions = new List<string>();
            Action<StateTransition> seen = t => transitions.Add(t.ToString());
            // The event is static, so the handler is removed in finally to keep it from outliving
            // this test.
            StateTransitionEvents.TransitionEnd += seen;
            try
            {
                Click("SpinButton");
                Assert.True(Until(() => Logged("win 88 coins, 10 free spins")));
                Assert.NotEqual(Vector3.zero, GameObject.Find("MainCamera").transform.localPosition);
                // Ten free spins with their animations need far longer than the default ten
                // seconds.
                Assert.True(Until(() => Logged("[Bonus] bonus round ended") && !slot.IsSpinning, 120f));
            }
            finally { StateTransitionEvents.TransitionEnd -= seen; }
            Assert.True(Logged("[Bonus] Jackpot chance phase") && Logged("[Bonus] JACKPOT won"));
            // One log line per spin: the paid spin plus the ten free ones.
            Assert.Equal(11, Debug.Lines.Count(l => l.StartsWith("[Slot] ")));
            // A lower bound, since the free spins are drawn: 100 - 5 + 88 + 500 + 54 = 737.
            Assert.True(Coins >= 100 - 5 + 88 + 500 + 9 * 6, Coins.ToString());
            Assert.Equal(0, slot.controls.FreeSpins);
            Assert.All(new[] { SlotCueKey.BigBonus, SlotCueKey.BigBonusEnd, SlotCueKey.FreeGamesBegin, SlotCueKey.JackpotChance,
                SlotCueKey.JackpotWon, SlotCueKey.BonusGame, SlotCueKey.FreeGamesEnd }, k => Assert.True(Cue(k) > 0, k.ToString()));
            Assert.Contains("Win -> FreeInputWin", transitions);
            Assert.Contains("FreeInputWin -> Iddle", transitions);
            Assert.Equal("Iddle", slot.GetComponent<SlotStateMachineBridge>().ActiveKey);
        }

        [Fact]
        public void ASpinBonusGivesFiveBonusGamesThatAllWin()
        {
            var slot = Play();
            // Forces the spin bonus on the first spin.
            slot.GetComponent<SlotBonusController>().spinBonusOneInN = 1;
            Click("SpinButton");
            Assert.True(Until(() => Logged("[Bonus] Spin Bonus -> +5 bonus games")));
            Assert.True(Until(() => Logged("[Bonus] bonus round ended") && !slot.IsSpinning, 60f));
            var spins = Debug.Lines.Where(l => l.StartsWith("[Slot] ")).ToArray();
            // The paid spin plus the five bonus games.
            Assert.Equal(6, spins.Length);
            Assert.DoesNotContain(spins, l => l.Contains("win 0 coins"));
            Assert.True(Cue(SlotCueKey.SpinBonus) > 0 && Cue(SlotCueKey.FreeGamesEnd) > 0);
        }

        [Fact]
        public void ALostSpinOffersANudgeThatPaysWithoutABet()
        {
            var slot = Play();
            // These stops give a losing spin, which is what offers the nudge.
            slot.ReelOutcomeOverride = _ => new[] { 0, 0, 0 };
            Click("SpinButton");
            Assert.True(Until(() => Host.Input.Find("NudgeDown1") != null));
            // Only the bet of 5 has been taken from the 100 starting coins.
            Assert.Equal(95, Coins);
            Click("NudgeDown1");
            Assert.Equal(1, slot.slotGroupsBeh[1].CurrOrderPosition);
            Assert.True(Until(() => !slot.IsSpinning));
            // The nudge win of 46 is added with no further bet taken.
            Assert.Equal(95 + 46, Coins);
            Assert.Null(Host.Input.Find("NudgeDown1"));
        }

        [Fact]
        public void TheResultShowsTheSessionAndPaysTheEscrowBack()
        {
            var slot = Play(points: 200);
            Assert.True(WaitFor(() => SlotLauncherStake.LauncherMode));
            slot.ReelOutcomeOverride = _ => new[] { 0, 1, 2 };
            Click("SpinButton");
            Assert.True(Until(() => !slot.IsSpinning));
            Click("ExitButton");
            // The stops 0, 1, 2 win 8: 200 - 5 + 8 = 203, so the session's net gain is 3.
            Assert.True(Until(() => Text("currentPointText") == "Points: 200 -> 203"));
            Assert.Equal("You won 3 coins!", Text("outcomeText"));
            // The coins go back to the launcher's store when the game is left.
            Assert.True(WaitFor(() => launcher.Store.Read().balance == 203));
        }

        [Fact]
        public void AwayFromTheLauncherTheStartingCoinsPlayATripleOutpaysItsPairAndAPaidSpinGrowsTheJackpot()
        {
            var slot = Play();
            Assert.Equal((false, 100L), (SlotLauncherStake.LauncherMode, Coins));
            slot.ReelOutcomeOverride = _ => new[] { 0, 1, 2 };
            Click("SpinButton");
            Assert.True(Until(() => !slot.IsSpinning));
            Assert.True(Logged("Cherry Cherry Cherry / J J K -> win 8 coins"));
            Assert.Equal(100 - 5 + 8, Coins);
            // 10 % of the bet of 5.
            Assert.Equal(500.5, slot.jackPot.Amount);
        }

        [Fact]
        public void ASpinNeedsCoinsForTheWholeBet()
        {
            var slot = Play();
            // One coin short of the bet of 5.
            SlotPlayer.Instance.SetCoinsCount(4);
            Click("SpinButton");
            Assert.False(slot.IsSpinning);
            Assert.Equal(4, Coins);
            Assert.Equal("NOT ENOUGH COINS", Text("Caption"));
        }

        [Fact]
        public void TheMersenneTwisterFollowsMT19937AndReachesEveryStop()
        {
            var mt = new RandomMT(5489);
            // Seed 5489 is MT19937's default seed; these are its first three outputs.
            Assert.Equal(new uint[] { 3499211612, 581869302, 3890346734 }, new[] { mt.NextUInt(), mt.NextUInt(), mt.NextUInt() });
            // One reel of twenty symbols numbered 0 to 19, so each draw's first stop lies in that
            // range.
            var rng = new RNG(RNGType.MersenneTwister, new[] { new ReelData(Enumerable.Range(0, 20).ToList()) });
            var stops = new HashSet<int>();
            // With 2000 draws, missing any one of twenty equally likely stops is vanishingly
            // unlikely, so a gap points at a biased mapping.
            for (int i = 0; i < 2000; i++) { rng.Update(); stops.Add(rng.GetRandSymbols()[0]); }
            Assert.Equal(Enumerable.Range(0, 20), stops.OrderBy(s => s));
        }
    }
}
