/*
 * Gives the Baccarat adapters their own sealed EventBus type, adding no members.
 */
using Minigame.Shell.Fsm;

namespace Baccarat.Adapters
{
    public sealed class BaccaratEventBus : EventBus { }
}
