using MoreMountains.Feedbacks;

namespace Baccarat.Shell
{
    /// <summary>
    /// MMF_Player 再生の窓口。処理は共有側の FeedbackGate に委譲する。
    /// </summary>
    public static class FeedbackGate
    {
        public static void Play(MMF_Player p) => FenmeLia.Shared.Views.FeedbackGate.Play(p);
    }
}
