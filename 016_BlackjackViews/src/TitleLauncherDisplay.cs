/*
 * Empty sealed subclass giving TitleLauncherDisplayBase a concrete type here.
 */
using Minigame.Shell;

namespace Blackjack.Views
{
    public sealed class TitleLauncherDisplay : TitleLauncherDisplayBase
    {
    }
}
