/*
 * Plays a player's role badge in timed stages when a caller runs PlayStaged as a coroutine; it
 * subscribes to nothing and uses the bus only to publish. Each run publishes a Begin payload,
 * waits appearDelay, shows the badge through HandsView, waits animDuration and then holdDuration,
 * restores the default camera when handIdx is 1, and publishes the matching End payload. Bust and
 * Nice21 use PlayerBadgeBegin/End with a string tag, while NaturalBJ uses its own payload types.
 */
using System.Collections;
using Blackjack.Adapters;
using Blackjack.Views.Panels;
using UnityEngine;

namespace Blackjack.Views.StateComponents
{
    /// <summary>
    /// プレイヤー役バッジ演出。
    /// 外部から PlayStaged コルーチンとして呼ばれ、バッジ表示 / hold / RestoreCameraDefault を行い、
    /// 前後で Begin / End payload を publish する。
    /// </summary>
    public sealed class PlayerBadgeStateComponent : StateComponentBase
    {
        [UnityEngine.Tooltip("役 badge を表示する HandsView (旧 RoundOrchestrator.handsView と同一を割当)。")]
        [UnityEngine.SerializeField] private HandsView handsView;

        private static readonly Color BUST_COLOR     = new Color(1f, 0.4f, 0.4f);     // 赤
        private static readonly Color NICE21_COLOR   = new Color(0.3f, 1f, 0.7f);     // mint
        private static readonly Color GOLD_COLOR     = new Color(1f, 0.85f, 0.2f);    // 金

        protected override void SubscribeAll()
        {
            // 外部から PlayStaged で駆動するため購読は持たない。
        }

        /// <summary>
        /// バッジ演出を段階的に再生する。appearDelay/animDuration/holdDuration で各段の待ち時間を指定する。
        /// </summary>
        public IEnumerator PlayStaged(
            int playerIdx, int handIdx, PlayerBadgeKind kind,
            float appearDelay, float animDuration, float holdDuration)
        {
            PublishBegin(kind, handIdx);

            // A non-positive appearDelay still yields one frame, so the badge never appears in the
            // same frame as the Begin payload.
            if (appearDelay > 0f)
                yield return new WaitForSeconds(appearDelay);
            else
                yield return null;

            // The badge is shown even while no bus is bound; only the payloads are skipped then.
            if (handsView != null)
                handsView.PlayPlayerBadgeForPlayer(
                    playerIdx, handIdx,
                    BadgeTypeFor(kind), LabelFor(kind), ColorFor(kind), 0f);

            Log($"{kind} P{playerIdx}/H{handIdx} Stage B played");

            // Example: appearDelay 0.2, animDuration 0.5 and holdDuration 1.0 put the End payload
            // about 1.7s of scaled game time after Begin, plus frame timing.
            if (animDuration > 0f)
                yield return new WaitForSeconds(animDuration);

            if (holdDuration > 0f)
                yield return new WaitForSeconds(holdDuration);

            // 片方バーストでも handIdx==1 まで回った時点で戻す
            if (handIdx == 1 && handsView != null)
                handsView.RestoreCameraDefault();

            PublishEnd(kind, handIdx);
        }

        private void PublishBegin(PlayerBadgeKind kind, int handIdx)
        {
            // Kinds other than Bust, Nice21 and NaturalBJ publish no Begin, and the
            // null-conditional call publishes nothing while unbound.
            switch (kind)
            {
                case PlayerBadgeKind.Bust:
                    bus?.Publish(new PlayerBadgeBegin(handIdx, "Bust"));
                    break;
                case PlayerBadgeKind.Nice21:
                    bus?.Publish(new PlayerBadgeBegin(handIdx, "Nice21"));
                    break;
                case PlayerBadgeKind.NaturalBJ:
                    bus?.Publish(new NaturalBJBadgeBegin(handIdx));
                    break;
            }
        }

        /// <summary>
        /// Mirrors PublishBegin case for case; if the coroutine is stopped before it finishes, no
        /// End is published.
        /// </summary>
        private void PublishEnd(PlayerBadgeKind kind, int handIdx)
        {
            switch (kind)
            {
                case PlayerBadgeKind.Bust:
                    bus?.Publish(new PlayerBadgeEnd(handIdx, "Bust"));
                    break;
                case PlayerBadgeKind.Nice21:
                    bus?.Publish(new PlayerBadgeEnd(handIdx, "Nice21"));
                    break;
                case PlayerBadgeKind.NaturalBJ:
                    bus?.Publish(new NaturalBJBadgeEnd(handIdx));
                    break;
            }
        }

        /// <summary>
        /// Unlisted kinds fall back to BadgeType.None, an empty label and white across the three
        /// mappers.
        /// </summary>
        private static BadgeType BadgeTypeFor(PlayerBadgeKind kind) => kind switch
        {
            PlayerBadgeKind.Bust => BadgeType.Bust,
            PlayerBadgeKind.Nice21 => BadgeType.Nice21,
            PlayerBadgeKind.NaturalBJ => BadgeType.Blackjack,
            _ => BadgeType.None,
        };

        private static string LabelFor(PlayerBadgeKind kind) => kind switch
        {
            PlayerBadgeKind.Bust => "バースト",
            PlayerBadgeKind.Nice21 => "ナイス21",
            PlayerBadgeKind.NaturalBJ => "ブラックジャック",
            _ => "",
        };

        private static Color ColorFor(PlayerBadgeKind kind) => kind switch
        {
            PlayerBadgeKind.Bust => BUST_COLOR,
            PlayerBadgeKind.Nice21 => NICE21_COLOR,
            PlayerBadgeKind.NaturalBJ => GOLD_COLOR,
            _ => Color.white,
        };
    }
}
