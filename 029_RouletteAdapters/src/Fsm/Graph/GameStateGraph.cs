/*
 * Unity asset, created from the Roulette/FSM menu, that holds the FSM nodes as an xNode graph
 * along with an Inspector label and free-text description; it has no runtime logic.
 */
using XNode;
using UnityEngine;

namespace Roulette.Adapters.Fsm.Graph
{
[CreateAssetMenu(menuName = "Roulette/FSM/Game State Graph", fileName = "RouletteFsmGraph")]
public class GameStateGraph : NodeGraph
{
    [Tooltip("どのゲームの FSM か。Inspector 表示用のラベル。")]
    public string gameLabel = "Roulette";

    [TextArea(2, 6)]
    [Tooltip("グラフの説明。HSM 全体像のメモを書く。")]
    public string description = "European Roulette の演出 FSM (Outer 6 種: Waiting/Betting/Spinning/Payout/Intermission/Closed)。\nOuter 遷移 trigger は server phase の変化のみ (server-authoritative)。\nSpinningEnd はボール着地アニメ駆動 (BallManager.ServerSettleHandler → FSM.NotifySpinSettled)。";
}
}
