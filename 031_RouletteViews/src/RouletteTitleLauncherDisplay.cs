/*
 * Adds nothing to TitleLauncherDisplayBase; it gives Roulette its own sealed component type.
 */
using Minigame.Shell;

namespace Roulette.Views
{
    public sealed class RouletteTitleLauncherDisplay : TitleLauncherDisplayBase
    {
    }
}
