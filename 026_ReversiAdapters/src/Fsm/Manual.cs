namespace Reversi.Adapters.Fsm.Manual
{
}
