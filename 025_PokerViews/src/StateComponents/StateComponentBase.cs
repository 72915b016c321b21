using System;
using System.Collections.Generic;
using Minigame.Shell.Fsm;
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Adapters.Fsm;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    /// <summary>
    /// <para><b>bus 上の event ごとに MMF (MMF_Player) を発火させる MonoBehaviour の基底。</b></para>
    /// <para>
    /// 派生クラスで bus の event を subscribe して対応する MMF (Feedback 集合) を play() する。
    /// view 更新処理を直接書くのではなく、Inspector 上の MMF を差し替えるだけでビジュアルを試行錯誤できる。
    /// </para>
    /// <para>
    /// <b>使い方 (派生側)</b>: SubscribeAll() を override し、 <see cref="Subscribe{T}"/> で typed handler を
    /// 登録する。Bind/Unbind は FsmContext から自動で呼ばれるので実装者が触る必要はない。
    /// </para>
    /// <para>MMF player 未設定 (= Inspector が空) の場合は noop。</para>
    /// </summary>
    public abstract class StateComponentBase : MonoBehaviour
    {
        [Header("Diagnostics")]
        [Tooltip("各イベント発火時に Debug.Log を出す。\n" +
                 "★ 2026-05-24: ユーザー要望「全ステートとイベント Begin/End 発火の log を全部出す」対応で default=true。\n" +
                 "  本番ビルド時のみ Inspector で false に倒すこと。\n" +
                 "  各 StateComponent は SubscribeAll() で個別に Log() を呼ぶ実装になっているため、\n" +
                 "  この toggle で全 component の event 発火 log を一括 ON/OFF できる。\n" +
                 "  注: scene/prefab に serialize 済の component は古い値 (false) を保持するため、\n" +
                 "      forceLogEnabledAtBind=true で Bind() 時に強制 true 化する。")]
        [SerializeField] protected bool logEnabled = true;

        [Tooltip("Bind() 時に logEnabled を強制 true に上書きする (= scene 内既存 component が古い serialized 値 false を持っていても log が出るようにする)。\n" +
                 "production build では Editor 上で false に倒すこと。")]
        [SerializeField] protected bool forceLogEnabledAtBind = true;

        protected IGameSession session;
        protected PokerEventBus bus;
        protected PokerPresentationFsm fsm;
        protected readonly List<IDisposable> subs = new List<IDisposable>(8);

        /// <summary>派生側の Subscribe 登録を実行する hook (Bind 時、bus が取得できた場合に呼ばれる)。</summary>
        protected abstract void SubscribeAll();

        /// <summary>FsmContext から呼ばれる Bind。double-bind は無視。</summary>
        public virtual void Bind(IGameSession sess, PokerPresentationFsm fsmRef)
        {
            if (sess == null) return;
            // Rebinding to the same session and FSM returns early, so repeated Bind calls never
            // duplicate subscriptions. A different FSM with the same session still rebinds.
            if (ReferenceEquals(session, sess) && ReferenceEquals(fsm, fsmRef)) return;
            // Dispose the previous subscriptions first; otherwise handlers on an earlier bus would
            // keep firing into this component.
            Unbind();
            session = sess;
            fsm = fsmRef;
            // The bus may be null. SubscribeAll is then skipped and the component binds without
            // any handlers.
            bus = sess.EventBus;

            // scene/prefab 上の serialized 値が false のままで log が出ない問題対策。
            if (forceLogEnabledAtBind && !logEnabled)
            {
                // This overrides the serialized Inspector value at every bind. Logging can only
                // stay off if forceLogEnabledAtBind is false.
                logEnabled = true;
                Debug.Log($"[StateComponent:{GetType().Name}] forceLogEnabledAtBind → logEnabled=true (was scene-serialized false)");
            }

            // This must run after bus is assigned, because Subscribe is a no-op while bus is null.
            if (bus != null) SubscribeAll();
            if (logEnabled) Debug.Log($"[StateComponent:{GetType().Name}] Bound");
        }

        /// <summary>Bind 中の subscribe を全て解除。OnDestroy でも呼ぶ。</summary>
        public virtual void Unbind()
        {
            // Null entries are skipped. Clearing the list afterwards makes a second Unbind a
            // harmless no-op.
            for (int i = 0; i < subs.Count; i++) subs[i]?.Dispose();
            subs.Clear();
            session = null;
            fsm = null;
            bus = null;
        }

        /// <summary>
        /// This releases bus handlers so events raised after destruction do not reach this object.
        /// </summary>
        protected virtual void OnDestroy() => Unbind();

        /// <summary>
        /// 通常の typed subscribe。bus が null の時は no-op。
        /// 登録した subscription は Unbind 時に自動で dispose される。
        /// </summary>
        protected void Subscribe<T>(Action<T> handler) where T : struct
        {
            if (bus == null) return;
            // Every subscription is kept so that Unbind can dispose it. Subscriptions made outside
            // this method are not tracked.
            subs.Add(bus.Subscribe<T>(handler));
        }

        /// <summary>MMF player が未設定 (null) なら no-op。 Play 失敗は log + 握り潰し。</summary>
        protected void SafePlay(MMF_Player mmf)
        {
            if (mmf == null) return;
            // Failures are caught so a broken player cannot throw out of the bus handler. Only the
            // message is logged, not the stack trace.
            try { FeedbackGate.Play(mmf); }
            catch (Exception e) { Debug.LogWarning($"[StateComponent:{GetType().Name}] MMF Play failed: {e.Message}"); }
        }

        /// <summary>logEnabled == true の時のみ log を出す。</summary>
        protected void Log(string msg)
        {
            if (logEnabled) Debug.Log($"[StateComponent:{GetType().Name}] {msg}");
        }
    }
}
