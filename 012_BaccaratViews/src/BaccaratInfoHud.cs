/*
 * Copies the local player's chip balance, total wagered and a phase, round and FSM debug line onto
 * up to three optional TMP labels every frame, using the session and FSM from BaccaratGame. Labels
 * left unassigned are skipped. While no session exists nothing is written, so each label keeps its
 * last text.
 */
using Minigame.Shell.Fsm;
using TMPro;
using UnityEngine;

namespace Baccarat.Views
{
    /// <summary>
    /// Top HUD の "自分の情報" 部分を担当：
    ///   - 持ちチップ (MyChip::Label)
    ///   - ベット済チップ合計 (BetPlace::Label、本人の累計)
    ///   - 現在の FSM / phase / round (デバッグ表示)
    /// 他人の情報（OtherPlayer Box）は別途設けるため本 View では扱わない。
    /// </summary>
    public sealed class BaccaratInfoHud : MonoBehaviour
    {
        [SerializeField] private BaccaratGame game;

        [Header("Labels")]
        [Tooltip("持ちチップ (session.Chips、ベット控除後の残高) を表示。")]
        [SerializeField] private TMP_Text myChipLabel;
        [Tooltip("ベット済チップ合計 (betPlayer+betBanker+betTie) を表示。")]
        [SerializeField] private TMP_Text betChipLabel;
        [Tooltip("現在の phase + FSM state を表示。")]
        [SerializeField] private TMP_Text stateLabel;

        private void Awake()
        {
            if (game == null) game = FindAnyObjectByType<BaccaratGame>();
        }

        private void Update()
        {
            var s = game != null ? game.Session : null;
            if (s == null) return;

            if (myChipLabel != null)
                myChipLabel.text = $"{L10n.T("chips")}: {s.Chips}";

            // The wager label shows the session's TotalWagered after the localized "bet_label"
            // text.
            if (betChipLabel != null)
                betChipLabel.text = $"{L10n.T("bet_label")}: {s.TotalWagered}";

            if (stateLabel != null)
            {
                string fsm = game.Fsm != null ? $"{game.Fsm.CurrentOuterName}.{game.Fsm.CurrentInnerName}" : "-";
                // Two lines: phase and round first, such as "Betting  R3", then the outer.inner
                // FSM state names at 55% size.
                stateLabel.text = $"{s.CurrentPhase}  R{s.RoundIndex}\n<size=55%>{fsm}</size>";
            }
        }
    }
}
