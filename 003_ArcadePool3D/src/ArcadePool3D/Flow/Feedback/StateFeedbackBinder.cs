/*
 * Plays MMF players whenever the billiards FSM enters a phase. Like the cue binder, Update retries
 * subscribing to PhaseEntered until GameControl.m_Current has an Fsm, and OnDisable detaches and
 * clears the driver. Each phase entry looks up the first Entry whose state matches, then plays the
 * global begin player, that entry's begin player, the global end player and finally that entry's
 * end player.
 */
using Billiards.Adapters;
using MoreMountains.Feedbacks;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ArcadePool3D.Flow.Feedback
{
    /// <summary>
    /// 状態 ⇔ MMF の対応付けを持つ個体アセット。
    /// <see cref="BilliardsFsmDriver.PhaseEntered"/> を購読し、phase 突入ごとに
    /// 共通の開始 MMF → 状態別 `onEnterBegin` → 共通の終了 MMF → 状態別 `onEnterEnd` の順に再生する。
    /// 演出担当はこのコンポーネントだけ（シーン上の割り当て + <see cref="FeedbackGate"/> の ON/OFF）
    /// を触ればよい。
    /// </summary>
    public class StateFeedbackBinder : MonoBehaviour
    {
        [Serializable]
        public class Entry
        {
            public GameStateId state;
            public MMF_Player onEnterBegin;
            public MMF_Player onEnterEnd;
        }

        [Tooltip("全 phase 突入共通の開始 MMF（任意）")]
        public MMF_Player globalOnBegin;
        [Tooltip("全 phase 突入共通の終了 MMF（任意）")]
        public MMF_Player globalOnEnd;
        [Tooltip("phase 別の MMF 割り当て（入る phase を基準）")]
        public List<Entry> entries = new List<Entry>();

        private BilliardsFsmDriver _fsm;

        void Update()
        {
            if (_fsm == null) TrySubscribe();
        }

        void OnDisable()
        {
            if (_fsm == null) return;
            _fsm.PhaseEntered -= HandlePhaseEntered;
            _fsm = null;
        }

        private void TrySubscribe()
        {
            GameControl gc = GameControl.m_Current;
            if (gc == null || gc.Fsm == null) return;
            _fsm = gc.Fsm;
            _fsm.PhaseEntered += HandlePhaseEntered;
        }

        private void HandlePhaseEntered(BilliardPhase phase)
        {
            // The cast keeps the phase's underlying number, so GameStateId values must line up
            // with BilliardPhase values for lookups to match.
            GameStateId state = (GameStateId)phase;
            var entry = Find(state);
            // The global players are played even when no entry matches the state.
            FeedbackGate.Play(globalOnBegin);
            if (entry != null) FeedbackGate.Play(entry.onEnterBegin);
            FeedbackGate.Play(globalOnEnd);
            if (entry != null) FeedbackGate.Play(entry.onEnterEnd);
        }

        private Entry Find(GameStateId s)
        {
            // Linear scan; when states are duplicated, only the first matching entry is used.
            for (int i = 0; i < entries.Count; i++)
                if (entries[i].state == s) return entries[i];
            return null;
        }
    }
}
