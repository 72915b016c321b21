using Baccarat.Adapters;
using Baccarat.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Baccarat.Views
{
    /// <summary>
    /// Bet Button (P/B/T) と Undo Button から session.RequestBetXxx を呼ぶ薄い UI。
    /// チップ枚数は単一の算盤 Slider (1..MaxStepPerIncrement、既定 1..50) から取得する。
    /// 枚数から額面率配列 MAISUU_BUNKATSU[idx][0..4] へ index を解釈するのは
    /// session 実装の責務 (UI は枚数を伝えるだけ)。
    ///
    /// inspector 契約 (採用情報):
    ///   - game                : BaccaratGame 参照 (SerializeField; 未指定なら scene から探す)。
    ///   - playerButton        : PLAYER 賭け Button
    ///   - bankerButton        : BANKER 賭け Button
    ///   - tieButton           : TIE 賭け Button
    ///   - undoButton          : 取り消し Button
    ///   - amountSlider        : 1..MaxStepPerIncrement の Discrete Slider (既定 1..50)
    ///   - amountLabel (任意)  : Slider value を整数表示する TMP ラベル
    /// </summary>
    public sealed class BaccaratBetPanel : MonoBehaviour
    {
        [SerializeField] private BaccaratGame game;
        [SerializeField] private Button playerButton;
        [SerializeField] private Button bankerButton;
        [SerializeField] private Button tieButton;
        [SerializeField] private Button undoButton;
        [SerializeField] private Slider amountSlider;
        [SerializeField] private TMP_Text amountLabel;

        // 最終 PlaceBet の side を保存し Undo に使う。
        private BettingSide lastSide;

        private void Awake()
        {
            if (game == null) game = FindAnyObjectByType<BaccaratGame>();

            if (playerButton != null)
                playerButton.onClick.AddListener(() => Place(BettingSide.Player));
            if (bankerButton != null)
                bankerButton.onClick.AddListener(() => Place(BettingSide.Banker));
            if (tieButton != null)
                tieButton.onClick.AddListener(() => Place(BettingSide.Tie));
            if (undoButton != null)
                undoButton.onClick.AddListener(UndoLast);

            if (amountSlider != null)
            {
                amountSlider.wholeNumbers = true;
                amountSlider.minValue     = 1f;
                amountSlider.maxValue     = 50f;
                amountSlider.value        = 1f;  // 既定 1 枚 (session 額面の最小)
            }
        }

        /// <summary>
        /// Falls back to 1 chip when no slider is assigned. RoundToInt turns the float slider value
        /// into a whole chip count.
        /// </summary>
        private int Amount => amountSlider != null ? Mathf.RoundToInt(amountSlider.value) : 1;

        private void Place(BettingSide side)
        {
            var session = game != null ? game.Session : null;
            if (session == null || !session.IsBettingOpen) return;
            // Clamps the slider count to what the session still allows on this side. For example,
            // slider 30 with a limit of 12 places 12. A limit of zero or less sends no request.
            int placeAmount = Mathf.Min(Amount, session.MaxBetIncrement(side));
            if (placeAmount <= 0) return;
            // The side is recorded only when a request is actually sent, so a skipped click keeps
            // the previous side for undo.
            lastSide = side;
            session.RequestBetPlace(side, placeAmount);
        }

        private void UndoLast()
        {
            var session = game != null ? game.Session : null;
            if (session == null || !session.IsBettingOpen) return;
            // Undo sends the current slider count, not the amount stored from the last placement.
            session.RequestBetUndo(lastSide, Amount);
        }

        private void Update()
        {
            var session = game != null ? game.Session : null;
            // Runs every frame, so the buttons follow the betting window without any event wiring.
            bool open = session != null && session.IsBettingOpen;
            SetInteractable(open);

            if (amountLabel != null)
                amountLabel.text = $"BET: {Amount}";
        }

        private void SetInteractable(bool v)
        {
            if (playerButton != null) playerButton.interactable = v;
            if (bankerButton != null) bankerButton.interactable = v;
            if (tieButton    != null) tieButton.interactable    = v;
            if (undoButton   != null) undoButton.interactable   = v;
        }
    }
}
