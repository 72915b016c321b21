using Baccarat.Adapters;
using Baccarat.Logic;
using TMPro;
using UnityEngine;

namespace Baccarat.Views
{
    /// <summary>
    /// マッチング待機 label の Presentation。server 状態のみで 2 モード表示:
    /// Waiting (phase==Waiting / session null) = マッチング待機中… / それ以外 = 空。
    ///
    /// <para>外部 (MatchingPresentationStateComponent の演出中) から
    /// <see cref="ShowExternal"/> / <see cref="HideExternal"/> で
    /// server 状態を bypass して強制表示/非表示できる。</para>
    ///
    /// <para>戻るタイミング: external 解除 + server が非 Waiting で
    /// 空に戻る。external は Betting 以外の phase へ変わった時点で解除される。</para>
    /// </summary>
    [RequireComponent(typeof(TMP_Text))]
    public sealed class WaitingStateLabel : MonoBehaviour
    {
        [SerializeField] private BaccaratGame game;
        [SerializeField] private TMP_Text label;
        [Tooltip("Waiting phase 中に表示する BaccaratStrings の key。")]
        [SerializeField] private string waitingTextKey = "matching_label";

        /// <summary>
        /// Forced display from outside; it stays in effect only while the phase is unchanged or
        /// Betting.
        /// </summary>
        private bool externalShow = false;
        /// <summary>
        /// Starts as Waiting so a first read of Waiting does not count as a phase change.
        /// </summary>
        private RoundPhase prevPhase = RoundPhase.Waiting;

        public void ShowExternal() => externalShow = true;
        public void HideExternal() => externalShow = false;

        private void Awake()
        {
            if (game == null) game = FindAnyObjectByType<BaccaratGame>();
            if (label == null) label = GetComponent<TMP_Text>();
        }

        private void Update()
        {
            if (label == null) return;

            var s = game != null ? game.Session : null;
            RoundPhase phase = s != null ? s.CurrentPhase : RoundPhase.Waiting;
            // External show is cleared only when the phase changes to something other than
            // Betting, so a ShowExternal call during Betting survives until the round moves on.
            if (phase != prevPhase)
            {
                if (phase != RoundPhase.Betting) externalShow = false;
                prevPhase = phase;
            }

            // No session counts as Waiting, so the label shows before the game has connected.
            bool showWaiting = s == null
                || phase == RoundPhase.Waiting
                || externalShow;

            string desired = showWaiting ? L10n.T(waitingTextKey) : string.Empty;
            // Writes only when the text differs, which avoids TMP rebuilding its mesh every frame.
            if (label.text != desired) label.text = desired;
        }
    }
}
