/*
 * Base for the phase components. Bind stores the presenter, event bus and session and then calls
 * OnBind, where subclasses register handlers through Subscribe. Every subscription handle is kept
 * and disposed in OnDestroy. Subscribe reads Bus, so it only works from OnBind onward.
 */
using System;
using System.Collections.Generic;
using Reversi.Adapters;
using Reversi.Adapters.Fsm;
using Reversi.Logic;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// リバーシ固有の状態コンポーネント基底。
    /// EventBus を購読し、View/Input を直接操作する。購読は OnDestroy で解除する。
    /// </summary>
    public abstract class StateComponentBase : MonoBehaviour
    {
        private readonly List<IDisposable> subs = new List<IDisposable>(4);

        protected ReversiEventBus Bus { get; private set; }
        protected IGameSessionView Session { get; private set; }
        protected ReversiBoardPresenter Presenter { get; private set; }

        public void Bind(ReversiBoardPresenter presenter, ReversiEventBus bus, IGameSessionView session)
        {
            Presenter = presenter;
            Bus = bus;
            Session = session;
            OnBind();
        }

        protected abstract void OnBind();

        protected void Subscribe<T>(Action<T> handler) where T : struct
        {
            subs.Add(Bus.Subscribe(handler));
        }

        protected static DiscColor ToDiscColor(int color)
        {
            // The value is cast through byte, so in an unchecked context anything above 255 keeps
            // only its low byte.
            return (DiscColor)(byte)color;
        }

        protected virtual void OnDestroy()
        {
            for (int i = 0; i < subs.Count; i++) subs[i]?.Dispose();
            subs.Clear();
        }
    }
}
