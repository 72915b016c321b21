using System.Collections;
using Blackjack.Adapters;
using Blackjack.Views.Panels;

namespace Blackjack.Views.StateComponents
{
    /// <summary>
    /// カード掃き出し演出。
    /// CardSweepBegin payload を購読して handsView.SweepAllCardsOut() を実行し、
    /// 掃き出し時間の経過後に CardSweepEnd を publish する。
    /// </summary>
    public sealed class CardSweepStateComponent : StateComponentBase
    {
        [UnityEngine.Tooltip("カード掃き出しを実行する HandsView (旧 RoundOrchestrator.handsView と同一を割当)。")]
        [UnityEngine.SerializeField] private HandsView handsView;

        protected override void SubscribeAll()
        {
            Subscribe<CardSweepBegin>(_ =>
            {
                Log("CardSweepBegin → SweepAllCardsOut");
                // Runs as a coroutine so the end event can wait for the sweep to finish.
                StartCoroutine(DoSweep());
            });
        }

        private IEnumerator DoSweep()
        {
            // Without a HandsView the duration is zero and CardSweepEnd goes out in the same
            // frame, so listeners waiting for it still move on.
            float dur = handsView != null ? handsView.SweepAllCardsOut() : 0f;
            if (dur > 0f)
            {
                yield return new UnityEngine.WaitForSeconds(dur);
            }

            // 待機中に Unbind されると bus は null になるため null 条件で publish する。
            bus?.Publish(new CardSweepEnd());
            Log("CardSweepEnd published");
        }
    }
}
