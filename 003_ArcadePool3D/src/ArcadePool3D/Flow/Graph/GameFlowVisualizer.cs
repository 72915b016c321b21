using Billiards.Adapters;
using UnityEngine;

namespace ArcadePool3D.Flow.Graph
{
    /// <summary>
    /// 現在の FSM フェーズを <see cref="GameFlowGraph"/> のアクティブ状態に反映する薄いブリッジ。
    /// **どのノードで遷移しているか**を可視化する用途。ゲーム挙動には影響しない読み取り専用。
    ///
    /// <see cref="GameControl"/> の初期化前でも安全なように、購読は FSM を最初に解決できた時点で
    /// 一度だけ行う。
    /// </summary>
    public class GameFlowVisualizer : MonoBehaviour
    {
        [Tooltip("可視化対象の GameFlowGraph アセット")]
        public GameFlowGraph graph;

        private BilliardsFsmDriver _fsm;

        private void Update()
        {
            // Polls every frame until GameControl and its Fsm exist, because they may be created
            // after this component.
            if (_fsm == null)
            {
                TrySubscribe();
            }
        }

        private void OnDisable()
        {
            if (_fsm == null) return;
            _fsm.PhaseEntered -= OnPhaseEntered;
            // Clearing the reference lets Update subscribe again after re-enable, without a double
            // handler.
            _fsm = null;
        }

        private void TrySubscribe()
        {
            var gc = GameControl.m_Current;
            if (gc == null || gc.Fsm == null) return;
            _fsm = gc.Fsm;
            _fsm.PhaseEntered += OnPhaseEntered;
            // Seeds the current phase at once, since PhaseEntered only fires on later transitions.
            if (graph != null) graph.ActiveState = (GameStateId)_fsm.CurrentPhase;
        }

        private void OnPhaseEntered(BilliardPhase phase)
        {
            // BilliardPhase is cast to GameStateId; the two enums share their ordinals.
            if (graph != null) graph.ActiveState = (GameStateId)phase;
        }
    }
}
