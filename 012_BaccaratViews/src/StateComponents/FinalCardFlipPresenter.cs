using UnityEngine;
using Minigame.Shell.Fsm;
using Baccarat.Boundary;
using Baccarat.Adapters;

namespace Baccarat.Views.StateComponents
{
    /// <summary>
    /// queue-based refactor で廃止。
    ///
    /// 旧設計: FinalCardLanded subscribe → handView を引いて back→face flip を叩く。
    /// 新設計: SharedHandView が back→face flip を担当するため、本 class は不要となる。
    ///
    /// 本 class は no-op として残置。
    /// </summary>
    public sealed class FinalCardFlipPresenter : StateComponentBase
    {
        /// <summary>
        /// Kept serialized, but SubscribeAll never reads this or the timing fields below.
        /// </summary>
        [Tooltip("(unused) 旧設計の SharedHandView 参照。queue-based refactor 後は不要。")]
        [SerializeField] private SharedHandView handView;

        [SerializeField] private float flipDelay = 1.5f;
        [SerializeField] private float dramaFlipDuration = 0.7f;
        [SerializeField] private float quickFlipDuration = 0.5f;

        /// <summary>
        /// Binding only logs; no event is subscribed, so this component never flips cards.
        /// </summary>
        protected override void SubscribeAll()
        {
            // no-op: SharedHandView が back→face flip を担当する。
            Debug.Log("[FinalCardFlipPresenter] no-op after queue-based refactor (SharedHandView handles all flips).");
        }
    }
}
