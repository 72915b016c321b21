/*
 * Tests run the Point SDK components against a LauncherServer that each test starts on its own
 * pipe name, with the points file in the test's temporary directory. Each test builds objects
 * inside EngineLoop.Build, passing the pipe name and other fields by name. It then polls with
 * WaitFor, which steps frames and lets real time pass while the launcher answers on its own
 * threads. The launcher field is shared by StartLauncher, the tests that stop or restart the
 * launcher, and Dispose.
 */
using System;
using System.IO;
using Host;
using Launcher;
using PointSDK;
using TMPro;
using UnityEngine;
using Xunit;

namespace Games.Tests
{
    /// <summary>The Point SDK's jobs against the launcher replacement, started by each test on a pipe of its own.</summary>
    public class PointSdkTests : EngineTest
    {
        /// <summary>
        /// Eight hex digits of a new GUID give one name that the launcher and every component built
        /// in this test share.
        /// </summary>
        readonly string pipe = "GamesTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
        LauncherServer launcher;

        void StartLauncher(long points = 1000)
        {
            // The path stays the same for every launcher started in one test, so a restarted
            // launcher uses the same file.
            launcher = new LauncherServer(pipe, Path.Combine(Dir, "points.json"), points, "Ann");
            launcher.Start();
        }

        T Sdk<T>(GameObject go, params (string, object)[] fields) where T : PointSDKBase
        {
            T sdk = null;
            // pipeName is set as the component is added inside the build. The remaining fields are
            // set only after the build returns.
            EngineLoop.Build(() => sdk = Build.Add<T>(go, ("pipeName", pipe)));
            Build.Set(sdk, fields);
            return sdk;
        }

        public override void Dispose()
        {
            // The launcher field is null when a test has already disposed the launcher and cleared
            // the field.
            base.Dispose();
            launcher?.Dispose();
        }

        [Fact]
        public void BalanceAndLauncherStateAreShown()
        {
            StartLauncher(1500);
            TMP_Text balance = null, status = null;
            EngineLoop.Build(() =>
            {
                var go = Build.Go("Points");
                balance = Build.Text("Balance", go.transform);
                status = Build.Text("Status", go.transform);
                Build.Add<PointViewer>(go, ("pipeName", pipe), ("balanceText", balance));
                Build.Add<PointConnectionStatus>(Build.Go("Status"), ("statusText", status));
            });
            // 1500 is expected to show with a thousands separator, as "1,500 pt". The message
            // argument reports the text seen if the wait times out.
            Assert.True(WaitFor(() => balance.text == "1,500 pt"), balance.text);
            Assert.Equal("Connected", status.text);

            launcher.Dispose();
            launcher = null;
            var viewer = UnityEngine.Object.FindFirstObjectByType<PointViewer>();
            // ForceRefresh makes the viewer ask again. With no launcher, the balance should turn
            // to "---" and the status to "Offline".
            viewer.ForceRefresh();
            Assert.True(WaitFor(() => balance.text == "---" && status.text == "Offline"), balance.text + " / " + status.text);
        }

        [Fact]
        public void NoLauncherShowsSearchingThenOffline()
        {
            TMP_Text status = null;
            EngineLoop.Build(() =>
            {
                Build.Add<PointViewer>(Build.Go("Points"), ("pipeName", pipe));
                status = Build.Text("Status", null);
                Build.Add<PointConnectionStatus>(status.gameObject, ("statusText", status));
            });
            // No launcher is started, so after one step the status reads "Searching..." and must
            // turn to "Offline" within 6 real seconds.
            EngineLoop.Step();
            Assert.Equal("Searching...", status.text);
            Assert.True(WaitFor(() => status.text == "Offline", 6f), status.text);
        }

        [Fact]
        public void PointsEarnedAndSpentAndTheShortBalanceRefused()
        {
            StartLauncher(100);
            var go = Build.Go("Sdk");
            var earner = Sdk<PointEarner>(go);
            var consumer = Sdk<PointConsumer>(go);
            Assert.True(WaitFor(() => earner.IsConnected && consumer.IsConnected));

            bool? earned = null;
            earner.EarnPoints(50, "win", ok => earned = ok);
            Assert.True(WaitFor(() => earned == true));
            Assert.Equal(150, earner.LastKnownBalance);

            (bool ok, long balance)? spent = null;
            // Starting at 100, earning 50 leaves 150, so spending 500 is refused with (false, -1).
            // Spending 120 then leaves 30, both in the callback and in the launcher's store.
            consumer.SpendPoints(500, "shop", (ok, b) => spent = (ok, b));
            Assert.True(WaitFor(() => spent != null));
            Assert.Equal((false, -1L), spent.Value);

            consumer.SpendPoints(120, "shop", (ok, b) => spent = (ok, b));
            Assert.True(WaitFor(() => spent.Value.ok));
            Assert.Equal(30, spent.Value.balance);
            Assert.Equal(30, launcher.Store.Read().balance);
        }

        [Fact]
        public void EarnOnEnableAndResultEarnReachTheLauncher()
        {
            StartLauncher(10);
            var earner = Sdk<PointEarner>(Build.Go("Sdk"));
            Assert.True(WaitFor(() => earner.IsConnected));
            // The 10 starting points plus the 5 from PointEarnOnEnable give 15.
            EngineLoop.Build(() => Build.Add<PointEarnOnEnable>(Build.Go("Reward"), ("amount", 5L)));
            Assert.True(WaitFor(() => launcher.Store.Read().balance == 15));

            long before = -1;
            // Earning 20 more gives 35. The callback gets the balance from before the earn (15),
            // and matchWon adds one win.
            earner.StartCoroutine(ResultPointEarn.EarnWhenConnected(earner, 20, "result", b => before = b, matchWon: true));
            Assert.True(WaitFor(() => launcher.Store.Read().balance == 35));
            Assert.Equal(15, before);
            Assert.Equal(1, launcher.Store.Read().totalWins);
        }

        [Fact]
        public void MatchResultBringsBackStreakAndRank()
        {
            StartLauncher();
            var earner = Sdk<PointEarner>(Build.Go("Sdk"));
            Assert.True(WaitFor(() => earner.IsConnected));
            global::ReportMatchResultResponse last = null;
            earner.ReportMatchResult(true, "m1", (ok, r) => last = r);
            Assert.True(WaitFor(() => last != null));
            earner.ReportMatchResult(true, "m2", (ok, r) => last = r);
            Assert.True(WaitFor(() => last.winStreak == 2));
            // Two wins from the initial rank points should give initial + 2 × rankDelta. The check
            // assumes both wins brought the same delta.
            Assert.Equal(RankSystem.INITIAL_RANK_POINTS + last.rankDelta * 2, last.rankPoints);
            Assert.Equal(RankSystem.GetTierName(last.rankPoints), last.rankTier);

            // A loss resets the streak to 0 and brings a negative rank delta.
            earner.ReportMatchResult(false, "m3", (ok, r) => last = r);
            Assert.True(WaitFor(() => last.winStreak == 0));
            Assert.True(last.rankDelta < 0);
        }

        [Fact]
        public void ClientReconnectsWhenTheLauncherComesBack()
        {
            StartLauncher(70);
            var viewer = Sdk<PointViewer>(Build.Go("Sdk"));
            Assert.True(WaitFor(() => viewer.IsConnected));
            launcher.Dispose();
            viewer.ForceRefresh();
            Assert.True(WaitFor(() => !viewer.IsConnected));
            // The new launcher is started with the default 1000 points, yet 70 is expected, so the
            // balance must come from the points file the first launcher left.
            StartLauncher();
            Assert.True(WaitFor(() => viewer.IsConnected && viewer.LastKnownBalance == 70, 15f));
        }

        [Fact]
        public void PersistentSdkIsKeptAcrossScenesAndNotDoubled()
        {
            UnityEngine.SceneManagement.SceneManager.RegisterScene("A", () => Build.Add<PointSdkPersistent>(Build.Go("PointSDK")));
            UnityEngine.SceneManagement.SceneManager.RegisterScene("B", () => Build.Add<PointSdkPersistent>(Build.Go("PointSDK")));
            UnityEngine.SceneManagement.SceneManager.LoadScene("A");
            var first = UnityEngine.Object.FindFirstObjectByType<PointSdkPersistent>();
            UnityEngine.SceneManagement.SceneManager.LoadScene("B");
            // One step after scene B loads, the object that scene B built must be gone, leaving
            // only the one from scene A.
            EngineLoop.Step();
            var all = UnityEngine.Object.FindObjectsByType<PointSdkPersistent>(FindObjectsSortMode.None);
            Assert.Single(all);
            Assert.Same(first, all[0]);
        }
    }
}
