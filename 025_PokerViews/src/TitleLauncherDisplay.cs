/*
 * All title launcher display behavior comes from TitleLauncherDisplayBase; the subclass adds
 * nothing.
 */
using Minigame.Shell;

namespace Poker.Views
{
    public sealed class TitleLauncherDisplay : TitleLauncherDisplayBase { }
}
