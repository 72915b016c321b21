using Poker.Adapters;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// チップ 1 個の view + lifecycle FSM。
    /// **state + EventBus publish のみ**責任、物理位置 (transform の tween /
    /// SetActive) は spawner / gatherer / orchestrator 側に分離する。<br/>
    /// Chip 自身は transform を書き換えない。Chip は state 変化と
    /// EventBus event 発火だけを担当する。
    /// 公開する event lifecycle:
    /// - `ChipFadeInBegin` / `ChipFadeInEnd`   (Spawning)
    /// - `ChipOnFieldBegin` / `ChipOnFieldEnd` (OnField)
    /// - `ChipFadeOutBegin` / `ChipFadeOutEnd` (Leaving)
    /// Begin/End は常にペアで publish される。
    /// </summary>
    public sealed class Chip : MonoBehaviour
    {
        /// <summary>
        /// States only move forward: None, Spawning, OnField, Leaving, Disposed.
        /// </summary>
        public enum State
        {
            None,
            Spawning,
            OnField,
            Leaving,
            Disposed,
        }

        [SerializeField] private State currentState = State.None;

        public State CurrentState => currentState;

        public int Seat { get; private set; }

        public int Denomination { get; private set; }

        public bool IsPersistent { get; private set; }

        private PokerEventBus bus;

        private bool initialized;

        /// <summary>
        /// spawn 側から 1 度だけ呼ぶ初期化。
        /// 初期化前は各 entry が no-op になる。
        /// </summary>
        public void Init(PokerEventBus eventBus, int seat, int denomination, bool isPersistent)
        {
            bus = eventBus;
            Seat = seat;
            Denomination = denomination;
            IsPersistent = isPersistent;
            // Init does not reset currentState, so calling it again keeps the existing state.
            initialized = true;
        }

        /// <summary>
        /// 初期状態 (None) からのみ Spawning へ入る entry。
        /// それ以外の状態では何もしない。
        /// </summary>
        public void EnterSpawning()
        {
            if (!initialized) return;
            if (currentState is not State.None) return;

            currentState = State.Spawning;
            bus?.Publish(new ChipFadeInBegin(Seat, Denomination, IsPersistent));
        }

        /// <summary>
        /// View 層が着地通知を受けた時に呼ぶ。Spawning 以外なら no-op。
        /// </summary>
        public void NotifyLanded()
        {
            if (!initialized) return;
            if (currentState is not State.Spawning) return;

            // End is published before the state changes and before the next Begin, so listeners
            // see the pairs in order.
            bus?.Publish(new ChipFadeInEnd(Seat, Denomination, IsPersistent));
            currentState = State.OnField;
            bus?.Publish(new ChipOnFieldBegin(Seat, Denomination, IsPersistent));
        }

        /// <summary>
        /// Leaving へ遷移する entry。
        /// 既に Leaving / Disposed 中なら no-op。
        /// </summary>
        public void EnterLeaving()
        {
            if (!initialized) return;
            // From None, Leaving is entered with no earlier pairs, since there is nothing to
            // close.
            if (currentState is State.Leaving or State.Disposed) return;

            // OnField 中に消えた場合は OnFieldEnd を先に積む（Begin/End ペア維持）。
            if (currentState is State.OnField)
            {
                bus?.Publish(new ChipOnFieldEnd(Seat, Denomination, IsPersistent));
            }
            else if (currentState is State.Spawning)
            {
                // Spawning から直接 Leaving へ遷移。FadeIn / OnField を疑似的に完了させて
                // Begin/End ペアを保つ（Spawning 中のチップを回収したような
                // エッジケースで集計が狂わないように）。
                bus?.Publish(new ChipFadeInEnd(Seat, Denomination, IsPersistent));
                bus?.Publish(new ChipOnFieldBegin(Seat, Denomination, IsPersistent));
                bus?.Publish(new ChipOnFieldEnd(Seat, Denomination, IsPersistent));
            }

            currentState = State.Leaving;
            bus?.Publish(new ChipFadeOutBegin(Seat, Denomination, IsPersistent));
        }

        /// <summary>
        /// 退場完了通知。FadeOutEnd を publish して Disposed へ進める。
        /// 既に Disposed なら no-op。
        /// </summary>
        public void NotifyDisposed()
        {
            if (!initialized) return;
            if (currentState is State.Disposed) return;
            // Leaving へ遷移していなかった（通常経路では EnterLeaving が先に呼ばれる）場合は
            // 先に Leaving を 1 段入れて、FadeOut pair も立った状態で Disposed へ進める。
            if (currentState is not State.Leaving)
            {
                // Goes through EnterLeaving so FadeOutBegin is published before FadeOutEnd.
                EnterLeaving();
            }
            bus?.Publish(new ChipFadeOutEnd(Seat, Denomination, IsPersistent));
            currentState = State.Disposed;
        }

        /// <summary>
        /// 実態 Destroy 時の保険経路。EnterLeaving が呼ばれず終わった場合や
        /// シーン遷移で Destroy された場合にも FadeOutEnd を publish して
        /// ペア不備を防ぐ。
        /// </summary>
        private void OnDestroy()
        {
            // Also runs on a chip that was never initialized; NotifyDisposed returns early in that
            // case.
            if (currentState is not State.Disposed)
            {
                NotifyDisposed();
            }
        }
    }
}
