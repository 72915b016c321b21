/*
 * Base for presentation components that react to bus payloads: Bind stores the session, optional
 * FSM and the session's EventBus, then calls the subclass's SubscribeAll, whose Subscribe calls
 * keep each returned IDisposable in subs. Unbind disposes them all and clears the references, and
 * it runs on every rebind and in OnDestroy, so rebinding drops the previous session's handlers
 * before adding new ones.
 */
using System;
using System.Collections.Generic;
using Blackjack.Adapters;
using Blackjack.Adapters.Fsm;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace Blackjack.Views.StateComponents
{
    /// <summary>
    /// StateComponent 共通基底。責務は EventBus の購読と解除のみ。
    /// 購読契約: bus 購読 = Unbind/OnDestroy で全 dispose (EventBus.Subscribe の IDisposable を subs に保全)。
    /// </summary>
    public abstract class StateComponentBase : MonoBehaviour
    {
        [Header("Diagnostics")]
        [SerializeField] protected bool logEnabled = true;

        protected IGameSession session;
        protected BlackjackEventBus bus;
        protected BlackjackPresentationFsm fsm;

        protected readonly List<System.IDisposable> subs = new(8);

        protected abstract void SubscribeAll();

        /// <summary>
        /// session==sess かつ fsm==fsmRef なら冪等 no-op、session または fsm の変化時のみ Unbind → 再 Bind する。
        /// </summary>
        public virtual void Bind(IGameSession sess, BlackjackPresentationFsm fsmRef = null)
        {
            if (sess == null) return;
            // Rebinding the same session and FSM returns here without resubscribing, so repeated
            // Bind calls do not add duplicate handlers.
            if (session == sess && fsm == fsmRef) return;
            Unbind();
            session = sess;
            fsm = fsmRef;
            bus = sess.EventBus;
            // With a null EventBus no handlers are added, but session and fsm are still stored.
            if (bus != null) SubscribeAll();
            if (logEnabled)
                Debug.Log($"[StateComponent:{GetType().Name}] Bound");
        }

        public virtual void Unbind()
        {
            // Entries are null-checked before Dispose, and the list is cleared afterwards so a
            // later Bind starts empty.
            for (int i = 0; i < subs.Count; i++) subs[i]?.Dispose();
            subs.Clear();
            session = null;
            fsm = null;
            bus = null;
        }

        protected virtual void OnDestroy() => Unbind();

        protected void Subscribe<T>(Action<T> handler) where T : struct
        {
            // Calls made while no bus is bound are silently dropped.
            if (bus == null) return;
            subs.Add(bus.Subscribe(handler));
        }

        /// <summary>
        /// MMF_Player が null なら何もせず、再生時の例外は警告ログに留める。
        /// </summary>
        protected void SafePlay(MMF_Player mmf)
        {
            if (mmf == null) return;
            try
            {
                FeedbackGate.Play(mmf);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[StateComponent:{GetType().Name}] MMF Play failed: {e.Message}");
            }
        }

        protected void Log(string msg)
        {
            if (logEnabled) Debug.Log($"[StateComponent:{GetType().Name}] {msg}");
        }
    }
}
