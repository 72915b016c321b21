// The games' settings assets import this namespace; the shared settings types live in Minigame.Shell.
namespace Minigame.Shell.Settings
{
}
