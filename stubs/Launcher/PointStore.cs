// Stand-in (replacement) for the launcher's point system: the player's figures, kept in a JSON file so a restart keeps them.
using System;
using System.IO;
using System.Text.Json;

namespace Launcher
{
    /// <summary>The figures of the one player, saved after every change. Thread-safe.</summary>
    public sealed class PointStore
    {
        // The SDK states no starting balance; a fresh player file starts at this plain default (--start-points).
        public const long DefaultStartPoints = 1000;
        public const string DefaultPlayerName = "Player";
        public const string DefaultFile = "launcher-points.json";

        // Rank rules the launcher owns; RankSystem.cs / RankTier.cs in 022_PointSDK say they are kept in step with these.
        public const int InitialRankPoints = 600, MinRankPoints = 0;
        static readonly int[] Thresholds = { 0, 50, 250, 600, 1100, 1600, 2200, 3000 };
        static readonly int[] WinPoints = { 50, 45, 40, 35, 28, 22, 18, 15 };
        static readonly int[] LosePoints = { 3, 5, 8, 10, 12, 15, 18, 20 };
        static readonly string[] TierNames = { "F", "E", "D", "C", "B", "A", "S", "SS" }; // RankTier's names

        /// <summary>The data file's content.</summary>
        public sealed class Figures
        {
            public long balance, totalEarned, totalSpent;
            public int winStreak, totalWins, totalLosses, rankPoints;
            public string playerName;
            public Figures Copy() => (Figures)MemberwiseClone();
        }

        public string Path { get; }
        readonly long startPoints;
        readonly string playerName;
        Figures f;

        public PointStore(string path, long startPoints = DefaultStartPoints, string playerName = DefaultPlayerName)
        {
            Path = System.IO.Path.GetFullPath(path ?? DefaultFile);
            this.startPoints = startPoints;
            this.playerName = playerName;
        }

        public void Load()
        {
            lock (this)
            {
                f = File.Exists(Path) ? JsonSerializer.Deserialize<Figures>(File.ReadAllText(Path), Protocol.File)
                    : new Figures { balance = startPoints, rankPoints = InitialRankPoints, playerName = playerName };
                Save();
            }
        }

        /// <summary>A copy of the current figures.</summary>
        public Figures Read() { lock (this) return f.Copy(); }

        public static int TierIndex(int rp) { int i = Thresholds.Length - 1; while (i > 0 && rp < Thresholds[i]) i--; return i; }
        public static string TierName(int rp) => TierNames[TierIndex(rp)];

        internal GetPointsResponse Status()
        {
            lock (this) return Fill(new GetPointsResponse { playerName = f.playerName });
        }

        internal PointsUpdatedNotification Notification() { lock (this) return Fill(new PointsUpdatedNotification()); }

        T Fill<T>(T r) where T : PointsUpdatedNotification
        {
            r.balance = f.balance; r.totalEarned = f.totalEarned; r.totalSpent = f.totalSpent; r.winStreak = f.winStreak;
            r.totalWins = f.totalWins; r.totalLosses = f.totalLosses; r.rankPoints = f.rankPoints; r.rankTier = TierName(f.rankPoints);
            return r;
        }

        internal AddPointsResponse Add(long amount)
        {
            lock (this)
            {
                if (amount <= 0) return new AddPointsResponse { newBalance = f.balance, error = $"amount must be positive (got {amount})" };
                f.balance += amount; f.totalEarned += amount; Save();
                return new AddPointsResponse { success = true, newBalance = f.balance };
            }
        }

        internal UsePointsResponse Use(long amount)
        {
            lock (this)
            {
                if (amount <= 0) return new UsePointsResponse { newBalance = f.balance, error = $"amount must be positive (got {amount})" };
                if (f.balance < amount) return new UsePointsResponse { newBalance = f.balance, error = $"insufficient points: balance {f.balance}, requested {amount}" };
                f.balance -= amount; f.totalSpent += amount; Save();
                return new UsePointsResponse { success = true, newBalance = f.balance };
            }
        }

        internal ReportMatchResultResponse Report(bool won)
        {
            lock (this)
            {
                int before = f.rankPoints, tier = TierIndex(before); // the change is taken from the tier before the match
                if (won) { f.winStreak++; f.totalWins++; f.rankPoints = before + WinPoints[tier]; }
                else { f.winStreak = 0; f.totalLosses++; f.rankPoints = Math.Max(MinRankPoints, before - LosePoints[tier]); }
                Save();
                return new ReportMatchResultResponse
                {
                    success = true, winStreak = f.winStreak, totalWins = f.totalWins, totalLosses = f.totalLosses,
                    rankPoints = f.rankPoints, rankTier = TierName(f.rankPoints), rankDelta = f.rankPoints - before,
                };
            }
        }

        void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            string tmp = Path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(f, Protocol.File));
            File.Move(tmp, Path, true);
        }
    }
}
