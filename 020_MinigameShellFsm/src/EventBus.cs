/*
 * Routes struct events to handlers by their exact type. Subscribe wraps each handler in its own
 * subscription object, stores that object's Invoke delegate in a list keyed by typeof(T), and
 * returns a handle that removes that delegate again. Publish walks a copy of the list. A handler
 * that throws is disabled and unsubscribed at once, its exception goes to OnHandlerException, and
 * the remaining handlers still run.
 */
using System;
using System.Collections.Generic;

namespace Minigame.Shell.Fsm
{
    public class EventBus
    {
        // ---- Exception isolation ----
        public Action<Exception> OnHandlerException { get; set; }

        // ---- Handler 스토리지 ----
        private readonly Dictionary<Type, List<Delegate>> handlers = new Dictionary<Type, List<Delegate>>();

        // ---- Subscribe ----
        public IDisposable Subscribe<T>(Action<T> handler) where T : struct
        {
            // A null handler still gets a no-op handle, so callers can dispose whatever comes
            // back.
            if (handler == null) return new EmptyDisposable();

            var type = typeof(T);
            if (!handlers.TryGetValue(type, out var list))
            {
                list = new List<Delegate>();
                handlers[type] = list;
            }

            // Each call builds a new subscription, so subscribing one handler twice gives two
            // entries that fire and are removed separately, since each stored delegate targets its
            // own subscription.
            var sub = new Subscription<T>(handler);
            
            // handler 호출 래핑: try-catch + Disabled 분기
            Action<T> wrappedInvoke = sub.Invoke;
            
            sub.WrappedInvoke = wrappedInvoke;
            list.Add(wrappedInvoke);

            // Subscription 자체에도 참조 (Dispose 시 리스트에서 제거하려면 필요)
            sub.Handle = new SubscriptionHandle<T>(this, sub);
            return sub.Handle;
        }

        // ---- Subscription: handler를 감싸 try-catch ----
        private sealed class Subscription<T> where T : struct
        {
            public Action<T>  Inner;
            public Action<T>  WrappedInvoke;   // ← List에 들어가는 실제 Action
            public bool       Disposed;
            public bool       Disabled;
            public SubscriptionHandle<T> Handle;

            public Subscription(Action<T> inner) { Inner = inner; }

            public void Invoke(T ev)
            {
                // Disposed is checked because Publish's snapshot can still hold a delegate that
                // was removed earlier in the same Publish.
                if (Disposed || Disabled || Inner == null) return;
                try
                {
                    Inner(ev);
                }
                catch
                {
                    // The subscription removes itself so the failed handler gets no more events,
                    // and the rethrow lets Publish report the exception.
                    Disabled = true;
                    Handle?.Dispose();
                    throw;
                }
            }
        }

        private sealed class SubscriptionHandle<T> : IDisposable where T : struct
        {
            private readonly EventBus bus;
            private Subscription<T> sub;

            public SubscriptionHandle(EventBus b, Subscription<T> s) { bus = b; sub = s; }

            public void Dispose()
            {
                // Once sub is null, repeated Dispose calls do nothing.
                if (sub == null) return;
                sub.Disposed = true;
                if (bus.handlers.TryGetValue(typeof(T), out var list) && sub.WrappedInvoke != null)
                    list.Remove(sub.WrappedInvoke);
                sub.Inner         = null;
                sub.WrappedInvoke = null;
                sub               = null;
            }
        }

        private sealed class EmptyDisposable : IDisposable
        {
            public void Dispose() { }
        }

        // ---- Publish ----
        public void Publish<T>(T ev) where T : struct
        {
            if (!handlers.TryGetValue(typeof(T), out var list)) return;
            if (list.Count == 0) return;
            // snapshot: handler 중 Subscribe/Unsubscribe로 list 변경 시 개별 실행 보장
            var snapshot = list.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                // The cast holds because a list only contains delegates stored under typeof(T).
                try { ((Action<T>)snapshot[i])(ev); }
                catch (Exception ex) { OnHandlerException?.Invoke(ex); }
            }
        }

        public void Clear() => handlers.Clear();
    }
}
