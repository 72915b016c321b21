using UnityEngine;
using XNode;

namespace Baccarat.Adapters.Fsm.Graph
{
    /// <summary>
    /// Punto Banco Baccarat の演出 FSM を線形に並べた状態遷移グラフ。
    /// Inspector 上で目視確認が目的の authoring 用 NodeGraph。
    ///
    /// このクラスは FSM 実装への runtime dependency を持たない。
    /// GameObject の Add Component からは追加できず (= GameStateGraph は ScriptableObject)、
    /// Project ウィンドウで右クリック → Create → Baccarat → FSM → Game State Graph
    /// (Fsm/BaccaratFsmGraph.asset に保存)。
    /// Inspector ヘッダの "Open Editor" ボタンで XNode の NodeGraphEditor が別ウィンドウで開き、
    /// 線形に並んだノード群を確認できる。
    /// </summary>
    [CreateAssetMenu(menuName = "Baccarat/FSM/Game State Graph", fileName = "BaccaratFsmGraph")]
    public class GameStateGraph : NodeGraph
    {
        /// <summary>
        /// Display label only; nothing at runtime reads it.
        /// </summary>
        [global::UnityEngine.Tooltip("どのゲームの FSM か (Baccarat / Poker / Blackjack ...)。Inspector 表示用のラベル。")]
        public string gameLabel = "Baccarat";

        [global::UnityEngine.TextAreaAttribute(2, 6)]
        [global::UnityEngine.Tooltip("グラフの説明。HSM 全体像のメモ / Outer-Inner 階層の補足等を書く。")]
        public string description =
            "Punto Banco Baccarat の演出 FSM (Outer 6 種)。\n" +
            "Outer 遷移 trigger は server schema の RoundPhase 変化のみ (server-authoritative)。";
    }
}
