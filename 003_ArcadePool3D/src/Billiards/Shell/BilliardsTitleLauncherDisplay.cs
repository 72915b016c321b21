using Minigame.Shell;

namespace Billiards.Shell
{
    /// <summary>
    /// ビリヤードのタイトル用 LauncherDisplay。ロジックはすべて TitleLauncherDisplayBase にある。
    /// </summary>
    public sealed class BilliardsTitleLauncherDisplay : TitleLauncherDisplayBase
    {
    }
}
