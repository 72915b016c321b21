/*
 * Connects a session's event bus to the camera and the ball. Phase events move the camera and spin
 * the ball. The ball's approach, drop and settle callbacks are published again as ball stage
 * events on the same bus, and the settle is also reported to the presentation FSM. Nothing reacts
 * until Bind runs; Start binds from the found game unless a caller bound first.
 */
using System;
using System.Collections.Generic;
using Roulette.Adapters;
using Minigame.Shell.Fsm;
using UnityEngine;

namespace Roulette.Views
{
    /// <summary>
    /// View presenter: subscribes to IGameSession typed events. Each handler is a tiny delegation to the camera and ball views.
    /// </summary>
    public sealed class RoulettePresenter : MonoBehaviour
    {
        public RouletteGame game;
        public BallManager ball;
        public CameraController camCtrl;

        [Tooltip("Editor-only smoke test. Keep disabled for normal gameplay.")]
        public bool autoBetForTesting;

        private IGameSession session;
        private RoulettePresentationFsm fsm;
        private RouletteEventBus bus;
        private readonly List<IDisposable> subs = new List<IDisposable>();
        private bool bound;
        private AudioSource wheelSe;

        private void Start()
        {
            // Skips when another component already called Bind before Start, so the handlers are
            // not bound a second time.
            if (bound) return;
            if (game == null) game = FindFirstObjectByType<RouletteGame>();
            if (game != null && game.Session != null)
                Bind(game.Session, game.Fsm);
        }

        /// <summary>Idempotent — avoids stacked subscriptions.</summary>
        public void Bind(IGameSession gameSession, RoulettePresentationFsm presentationFsm)
        {
            // With no bus there is nothing to subscribe to, so any earlier binding stays in place
            // untouched.
            if (gameSession == null || gameSession.EventBus == null) return;
            // Old subscriptions are disposed first, so a repeat Bind replaces the handlers instead
            // of adding to them.
            ClearSubscriptions();
            bound = true;
            session = gameSession;
            fsm = presentationFsm;
            bus = gameSession.EventBus;

            if (game == null) game = FindFirstObjectByType<RouletteGame>();
            if (ball == null) ball = FindFirstObjectByType<BallManager>();
            if (camCtrl == null) camCtrl = FindFirstObjectByType<CameraController>();

            subs.Add(bus.Subscribe<BettingBegin>(OnBettingBegin));
            subs.Add(bus.Subscribe<SpinningBegin>(OnSpinningBegin));
            subs.Add(bus.Subscribe<PayoutBegin>(OnPayoutBegin));

            if (ball != null)
            {
                // Puts the ball in server-driven mode and hands it the three callbacks below,
                // replacing any handlers set earlier.
                ball.serverDriven = true;
                ball.ServerSettleHandler = OnBallSettled;
                ball.BallApproachingHandler = OnBallApproaching;
                ball.BallDropCompleteHandler = OnBallDropComplete;
            }

            Debug.Log("[RoulettePresenter] Bound to session event bus.");
        }

        private void OnBettingBegin(BettingBegin e)
        {
            if (camCtrl != null) camCtrl.GoToOrigin();

            // Optional test hook only — off by default.
            if (!autoBetForTesting || session == null) return;
            // IGameSession.PlaceBet(type, target, amount)
            session.PlaceBet((int)Roulette.Logic.BetType.Red, 0, 10);
            Debug.Log("[RoulettePresenter] autoBetForTesting placed 10 on RED.");
        }

        private void OnSpinningBegin(SpinningBegin e)
        {
            if (camCtrl != null) camCtrl.GoToTarget();

            // A negative winning number means none is known, so the camera still moves but the
            // ball is not spun.
            if (ball != null && e.WinningNumber >= 0)
                ball.SpinToServerNumber(e.WinningNumber);
        }

        private void OnPayoutBegin(PayoutBegin e)
        {
            int chips = session != null ? session.MyChips : 0;
            int delta = session != null ? session.MyRoundDelta : 0;
            Debug.Log($"[RoulettePresenter] Payout win={e.WinningNumber} chips={chips} delta={delta}");

            // Back toward the origin view.
            if (camCtrl != null) camCtrl.GoToOrigin();

            // With fewer than one chip left, or with no session, where chips count as 0, the game
            // exits to the result screen.
            if (game != null && chips < 1)
                game.ExitToResult();
        }

        private void StopWheelSound()
        {
            if (wheelSe == null)
            {
                // The audio source is looked up by name and cached; while the object is absent, it
                // is searched for again on each call.
                var seGo = GameObject.Find("SE_Wheel");
                if (seGo != null) wheelSe = seGo.GetComponent<AudioSource>();
            }
            if (wheelSe != null && wheelSe.isPlaying) wheelSe.Stop();
        }

        private void OnBallApproaching()
        {
            StopWheelSound();
            // The number comes from the FSM, or is -1 when none is bound. Settling begin and end
            // are published back to back, then dropping begins.
            int settled = fsm != null ? fsm.WinningNumber : -1;
            bus?.Publish(new BallSettlingBegin(settled));
            bus?.Publish(new BallSettlingEnd(settled));
            bus?.Publish(new BallDroppingBegin(settled));
        }

        private void OnBallDropComplete()
        {
            int settled = fsm != null ? fsm.WinningNumber : -1;
            bus?.Publish(new BallDroppingEnd(settled));
            bus?.Publish(new BallLandedBegin(settled));
        }

        private void OnBallSettled(int landedNumber)
        {
            // The landed number that the ball reports, not the FSM's number, is the one published
            // and passed to the FSM.
            bus?.Publish(new BallLandedEnd(landedNumber));
            fsm?.NotifySpinSettled(landedNumber);
        }

        private void OnDestroy()
        {
            ClearSubscriptions();
        }

        private void ClearSubscriptions()
        {
            for (int i = 0; i < subs.Count; i++)
                subs[i]?.Dispose();
            subs.Clear();
        }
    }
}
