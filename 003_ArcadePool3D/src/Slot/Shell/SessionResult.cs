using Minigame.Shell.Boundary;

namespace Slot.Shell
{
    /// <summary>
    /// 結果画面が表示するスロットの結果。
    /// 共通核の受け渡し器（PendingResult）にはこの型が入る。
    /// </summary>
    public sealed class SessionResult : SessionResultBase
    {
        public override int Gain { get; }
        public long FinalCoins { get; }

        /// <summary>
        /// ランチャー委譲 Point モードの結果か。
        /// true のとき FinalCoins でエスクローを清算し、false のとき Gain を Point に反映する。
        /// </summary>
        public bool LauncherMode { get; }

        /// <summary>
        /// launcherMode defaults to false, so callers that omit it get the path that applies Gain
        /// to Point.
        /// </summary>
        public SessionResult(int gain, long finalCoins, bool launcherMode = false)
        {
            Gain = gain;
            FinalCoins = finalCoins;
            LauncherMode = launcherMode;
        }
    }
}
