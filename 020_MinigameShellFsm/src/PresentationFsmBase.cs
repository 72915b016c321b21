using System;
using System.Collections.Generic;

namespace Minigame.Shell.Fsm
{
    // ---- Outer 상태 (L3 — presentation phase 단위) ----
    public abstract class OuterStateBase<TFsm, TPhase> where TPhase : struct
    {
        public abstract string Name  { get; }
        public abstract TPhase Phase { get; }

        // inner FSM이 있으면 그 state의 exit-safe 식별자 반환. 기본은 "Idle".
        public virtual string CurrentInnerName => "Idle";

        public virtual void Enter(TFsm fsm)            { }
        public virtual void EnterResumed(TFsm fsm)     => Enter(fsm);
        public virtual void Exit(TFsm fsm)             { }

        // Exit() 훅에 묻지 않도록 명시적 훅으로 분리
        public virtual void ForceComplete(TFsm fsm)    { }
    }

    // ---- PresentationFsmBase<TFsm> — L3 runtime base ----
    public abstract class PresentationFsmBase<
        TFsm,
        TOuter,
        TPhase
        > where TFsm : PresentationFsmBase<TFsm, TOuter, TPhase>
          where TOuter : OuterStateBase<TFsm, TPhase>
          where TPhase : struct
    {
        // ---- EventBus — ctor DI (null-check required) ----
        protected readonly EventBus EventBus;

        // ---- 직전에 빠져나온 phase 슬롯 ----
        private TPhase?  lastExitedPhase;

        public TPhase? LastExitedPhase => lastExitedPhase;

        // ---- Subscription bookkeeping — 여러 경로를 추적해 Dispose 시 cleanly 해제 ----
        private readonly List<IDisposable> subscriptions = new List<IDisposable>(16);

        /// <summary>
        /// The bus is required because Publish and SubscribeAndForward use it without null checks.
        /// </summary>
        protected PresentationFsmBase(EventBus eventBus)
        {
            EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        }

        // ---- Lifecycle — 각 프로젝트가 정의하는 Phase→Outer 매핑 ----
        protected abstract TOuter SelectOuterFor(TPhase phase);

        protected TOuter CurrentOuter { get; private set; }

        // ---- 디버그 로거 — 각 프로젝트가 wiring ----
        public Action<string> DebugLog { get; set; }

        /// <summary>
        /// Subscriptions are wired after the initial Enter, so events published during that Enter
        /// reach no subscriber.
        /// </summary>
        protected void StartFsm(TOuter initialOuter)
        {
            CurrentOuter = initialOuter;
            CurrentOuter.Enter((TFsm)(object)this);
            WireSubscriptions();
        }

        /// <summary>
        /// Disposes every handle collected by SubscribeAndForward. It does not call Exit on
        /// CurrentOuter.
        /// </summary>
        public virtual void Dispose()
        {
            for (int i = 0; i < subscriptions.Count; i++)
                subscriptions[i]?.Dispose();
            subscriptions.Clear();
            CurrentOuter = null;
        }

        // ---- Query helpers (non-virtual, 읽기 전용) ----
        public string   CurrentOuterName => CurrentOuter?.Name ?? "<null>";
        public string   CurrentInnerName => CurrentOuter?.CurrentInnerName ?? "<null>";

        // 기본 구현: Outer state의 canonical Phase 반환.
        // 단순 outer-only 프로젝트는 그대로 사용, inner가 canonical phase union을 갖는 프로젝트는 override.
        public virtual TPhase CurrentPhase => CurrentOuter != null ? CurrentOuter.Phase : default;

        // ---- Publish/Subscribe — 각 프로젝트의 Message 구현에서 그대로 호출 ----
        public void Publish<T>(T ev) where T : struct => EventBus.Publish(ev);

        // ---- SubscribeAndForward<T> — bookkeeping 포함한 헬퍼 ----
        // 각 프로젝트가 outer-level wiring에서 사용. 반환된 핸들은 Dispose 시 cleanly 해제됨.
        protected void SubscribeAndForward<T>(Action<T> handler) where T : struct
        {
            // The handle is kept so that Dispose releases it. Handles taken directly from
            // EventBus.Subscribe are not tracked.
            subscriptions.Add(EventBus.Subscribe<T>(handler));
        }

        // ---- Hook for subclass: 구독 등록 위치 (StartFsm에서 호출) ----
        protected virtual void WireSubscriptions() { }

        // ---- DoTransition / DoSyncToSnapshot 공통 코어 ----
        // base는 Phase 기반 dispatch만 담당하고, 구체 진입 로직은 SelectOuterFor/Exit/EnterXXX에 위임.
        protected void DoTransition(TPhase next)
        {
            // target=null 가드: SelectOuterFor가 null을 반환하면 DoTransition 진입 중단.
            TOuter target = SelectOuterFor(next);
            // A phase with no mapped state is ignored: nothing is exited and LastExitedPhase is
            // left unchanged.
            if (target == null) return;

            // no-op 가드: CurrentOuter가 이미 target phase에 있으면 Exit/Enter 없이 종료.
            // 동일 phase 재진입(event 중복 등)을 방지한다.
            if (CurrentOuter != null && EqualityComparer<TPhase>.Default.Equals(CurrentOuter.Phase, next))
                return;

            // resume slot: 현재 phase를 먼저 저장. DebugLog/Exit 후 이동해 old phase 유실 방지.
            lastExitedPhase = CurrentOuter != null ? (TPhase?)CurrentOuter.Phase : null;

            string prev = CurrentOuter?.Name ?? "<none>";
            DebugLog?.Invoke($"[FSM] {prev} -> {target.Name}");

            // 현재 outer state에 "완료 처리" 신호 후 Exit
            CurrentOuter?.ForceComplete((TFsm)(object)this);
            CurrentOuter?.Exit((TFsm)(object)this);

            // CurrentOuter is switched only after the old state exits. During Exit, CurrentPhase
            // still reports the old phase.
            CurrentOuter = target;
            CurrentOuter.Enter((TFsm)(object)this);
        }

        /// <summary>
        /// Same sequence as DoTransition, but it enters through EnterResumed, whose default calls
        /// Enter. With forceReenter the same phase exits and re-enters; if SelectOuterFor returns
        /// the current instance, that instance is exited and then entered again. LastExitedPhase
        /// then equals the target.
        /// </summary>
        protected void DoSyncToSnapshot(TPhase target, bool forceReenter = false)
        {
            // target=null 가드: DoTransition과 동일 — null 반환 시 즉시 종료
            TOuter outer = SelectOuterFor(target);
            if (outer == null) return;

            // no-op 가드: forceReenter=false이고 CurrentOuter가 이미 target phase면 재진입 생략.
            // forceReenter=true면 동일 phase라도 Exit+Enter 강제.
            if (!forceReenter && CurrentOuter != null && EqualityComparer<TPhase>.Default.Equals(CurrentOuter.Phase, target))
                return;

            // resume slot: 현재 phase를 먼저 저장.
            lastExitedPhase = CurrentOuter != null ? (TPhase?)CurrentOuter.Phase : null;

            // old outer 먼저 완료 처리 후 Exit
            DebugLog?.Invoke($"[FSM] resumed -> {outer.Name}");
            CurrentOuter?.ForceComplete((TFsm)(object)this);
            CurrentOuter?.Exit((TFsm)(object)this);

            CurrentOuter = outer;
            CurrentOuter.EnterResumed((TFsm)(object)this);
        }
    }
}
