/*
 * Base for presentation components. Bind stores the event bus and FSM and then calls the
 * subclass's SubscribeAll, which registers handlers through Subscribe. Each returned subscription
 * is kept in subs and disposed by Unbind, which OnDestroy also calls. Clearing bus on Unbind lets
 * delayed callbacks in subclasses detect that the component is no longer bound.
 */
using System;
using System.Collections.Generic;
using Baccarat.Adapters;
using Baccarat.Adapters.Fsm;
using UnityEngine;

namespace Baccarat.Views.StateComponents
{
    /// <summary>
    /// PresentationFsm.State に紐付く演出の基底。
    ///
    ///   - `Bind(bus, fsm)` で EventBus を購読する
    ///   - `Unbind()` で購読を破棄する (OnDestroy でも呼ぶ)
    ///
    /// MonoBehaviour にしているのは Prefab から参照を設定でき、
    /// Coroutine などの MonoBehaviour メソッドを使うため。
    /// </summary>
    public abstract class StateComponentBase : MonoBehaviour
    {
        [Header("Diagnostics")]
        [Tooltip(
            "各イベント発火時に Debug.Log を出す。production build では Inspector で false に倒す。"
        )]
        [SerializeField]
        protected bool logEnabled = true;

        protected BaccaratEventBus bus;

        protected BaccaratPresentationFsm fsm;

        protected readonly List<IDisposable> subs =
            new List<IDisposable>(8);

        protected abstract void SubscribeAll();

        public virtual void Bind(BaccaratEventBus busRef, BaccaratPresentationFsm fsmRef)
        {
            // A null bus is ignored and any existing binding is kept.
            if (busRef == null)
            {
                return;
            }

            // 同じ bus/fsm へ再度の Bind が来た場合は Unbind + SubscribeAll をスキップする。
            // 既存の購読を維持したまま再度呼ばれても安全に no-op にする。
            if (bus == busRef && fsm == fsmRef)
            {
                return;
            }

            // The old subscriptions are disposed first so that handlers do not stay attached to a
            // previous bus.
            Unbind();
            // bus must be set before SubscribeAll, because Subscribe silently does nothing while
            // bus is null.
            bus = busRef;
            fsm = fsmRef;
            SubscribeAll();

            if (logEnabled)
            {
                Debug.Log($"[StateComponent:{GetType().Name}] Bound");
            }
        }

        public virtual void Unbind()
        {
            for (int i = 0; i < subs.Count; i++)
            {
                // Null entries are tolerated when disposing.
                subs[i]?.Dispose();
            }

            subs.Clear();
            // Subclass callbacks check bus for null to detect that they have been unbound.
            bus = null;
            fsm = null;
        }

        protected virtual void OnDestroy()
        {
            Unbind();
        }

        protected void Subscribe<T>(Action<T> handler)
            where T : struct
        {
            // Calling Subscribe before Bind registers nothing and reports no error.
            if (bus == null)
            {
                return;
            }

            subs.Add(bus.Subscribe(handler));
        }

        protected void Log(string msg)
        {
            if (logEnabled)
            {
                Debug.Log($"[StateComponent:{GetType().Name}] {msg}");
            }
        }
    }
}
