/*
 * Sends the bet commit once per round when clicked and keeps the button's interactable state in
 * step with the session. A click needs betting to be open, no earlier commit this round and at
 * least one nonzero bet. It then sets committed, calls SendBetCommit, shows the waiting label and
 * hides the betting button group; without a group presenter it only disables itself. Update clears
 * committed whenever RoundIndex changes, and until the commit it enables the button only while
 * betting is open and some bet is placed.
 */
using Baccarat.Adapters;
using UnityEngine;
using UnityEngine.UI;

namespace Baccarat.Views
{
    /// <summary>
    /// BetCommit Button (CONTEXT.md ユビキタス言語: ベット確定 / "OK"ボタン)。
    /// betting フェーズ中に bet を 1 つでも置いていれば押せる。押したらサーバに
    /// commit を送り、＋/クリアボタンを全 hide して WaitingStateLabel を出す。
    /// chip / zone / header には hide 操作をかけない（OK 後も bet は確定済みで表示を残す）。
    /// </summary>
    public sealed class BetCommitButton : MonoBehaviour
    {
        [SerializeField] private BaccaratGame game;
        [SerializeField] private Button button;
        [SerializeField] private WaitingStateLabel waitingLabel;
        [Tooltip("chip/CLEAR/OK を一括 hide する Presenter。")]
        [SerializeField] private BettingButtonGroupPresenter groupPresenter;

        private bool committed;
        /// <summary>
        /// Starting at int.MinValue makes the first Update see a round change and reset committed.
        /// </summary>
        private int lastRoundIndex = int.MinValue;

        private void Awake()
        {
            if (game == null) game = FindAnyObjectByType<BaccaratGame>();
            if (button == null) button = GetComponent<Button>();
            if (waitingLabel == null) waitingLabel = FindAnyObjectByType<WaitingStateLabel>();
            if (groupPresenter == null) groupPresenter = FindAnyObjectByType<BettingButtonGroupPresenter>();
            // The listener added here is removed in OnDestroy; both checks rely on button being
            // resolved by then.
            if (button != null) button.onClick.AddListener(OnClick);
        }

        private void OnDestroy()
        {
            if (button != null) button.onClick.RemoveListener(OnClick);
        }

        private void OnClick()
        {
            var s = game != null ? game.Session : null;
            if (s == null) return;
            if (!s.IsBettingOpen || committed) return;
            if (s.BetPlayer == 0 && s.BetBanker == 0 && s.BetTie == 0) return;

            // Once set, committed rejects more clicks this round and stops Update from re-enabling
            // the button.
            committed = true;
            s.SendBetCommit();
            // 他の bet ボタン（chip / ± / CLEAR / zone）はすべて hide する。header bet chip（BetPlace::Label / OtherPlayer::Bet）は残す。
            if (waitingLabel != null) waitingLabel.ShowExternal();
            if (groupPresenter != null) groupPresenter.HideAll();
            else if (button != null) button.interactable = false;
        }

        private void Update()
        {
            var s = game != null ? game.Session : null;
            if (s == null) return;
            // 新ラウンド開始で committed をリセット
            if (s.RoundIndex != lastRoundIndex)
            {
                lastRoundIndex = s.RoundIndex;
                committed = false;
            }
            // After a commit, Update leaves interactable as OnClick left it until RoundIndex
            // changes.
            if (button == null || committed) return;
            bool canCommit = s.BetPlayer > 0 || s.BetBanker > 0 || s.BetTie > 0;
            button.interactable = s.IsBettingOpen && canCommit;
        }
    }
}
