/*
 * Seat agent for a human playing on this device: it keeps the seat and label it was built with,
 * always reports IsLocal, and does nothing when its turn begins.
 */
namespace ArcadePool3D.Flow.Match
{
    /// <summary>
    /// 座席 0 または 1 に座る、同一端末の人間プレイヤー。
    /// </summary>
    public class LocalPlayerAgent : IPlayerAgent
    {
        public int Seat { get; }
        public bool IsLocal => true;
        public string Label { get; }

        public LocalPlayerAgent(int seat, string label)
        {
            Seat = seat;
            Label = label;
        }

        public void BeginTurn(GameContext ctx)
        {
        }
    }
}
