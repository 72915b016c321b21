/*
 * Drives the top status badge and the turn timer bar from bus events. Bind subscribes to turn,
 * phase, timer, placement, pass, matching and reconnect events, and the badge starts hidden. The
 * badge shows either a tinted disc icon with a turn label, or neutral text with no icon. The timer
 * starts on TurnTimerArmed and is redrawn each frame in Update from its end time. It is stopped by
 * placement, pass, turn end, reconnect start and every Hide. A sticky flag set by ReconnectFailed
 * keeps the connection-lost notice visible through the Closed phase until the next ReconnectBegin.
 */
using System;
using System.Collections.Generic;
using Reversi.Adapters;
using Reversi.Adapters.Fsm;
using Reversi.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Reversi.Views
{
    public sealed class ReversiStateHud : MonoBehaviour
    {
        [Tooltip("手番アイコン '●' (手番色で着色。色を変えるのはこれだけ)。")]
        [SerializeField] private TMP_Text icon;
        [Tooltip("手番ラベル ('あなたの番' / '相手の番' 等)。text のみ変更し、色は Inspector 値を維持。")]
        [SerializeField] private TMP_Text label;

        private static readonly Color IconBlack = new Color(0.05f, 0.05f, 0.06f, 1f);
        private static readonly Color IconWhite = Color.white;

        private readonly List<IDisposable> subs = new List<IDisposable>(8);

        [Tooltip("バッジ全体の表示制御。")]
        [SerializeField] private CanvasGroup group;

        [Header("手番タイマー (TurnTimerArmed で起動、残量で緑→赤)")]
        [Tooltip("countdown を表す Filled Image。")]
        [SerializeField] private Image timerFill;
        [Tooltip("タイマーバー全体の表示制御。")]
        [SerializeField] private CanvasGroup timerGroup;
        private static readonly Color TimerSafe = new Color(0.3f, 0.85f, 0.4f, 1f);
        private static readonly Color TimerDanger = new Color(0.95f, 0.25f, 0.2f, 1f);
        private float timerEndTime;
        private float timerDuration;
        private bool timerRunning;

        // リコネクト失敗で「接続が切れました」を出している間、Closed フェーズでの Hide を抑止する。
        private bool stickyNotice;

        public void Bind(ReversiEventBus bus)
        {
            if (bus == null) return;
            subs.Add(bus.Subscribe<TurnBegin>(OnTurnBegin));
            subs.Add(bus.Subscribe<PhaseEnter>(OnPhaseEnter));
            subs.Add(bus.Subscribe<WinnerBadgeBegin>(_ => Hide()));
            subs.Add(bus.Subscribe<TurnTimerArmed>(OnTurnTimerArmed));
            subs.Add(bus.Subscribe<DiscPlaceBegin>(_ => StopTimer()));
            subs.Add(bus.Subscribe<PassBadgeBegin>(_ => StopTimer()));
            subs.Add(bus.Subscribe<TurnEnd>(_ => StopTimer()));
            subs.Add(bus.Subscribe<MatchingDisplayBegin>(_ => ShowNeutral(L10n.T("matching_label"))));
            // A new attempt clears any earlier failure's sticky flag, and the timer stops while
            // reconnecting.
            subs.Add(bus.Subscribe<ReconnectBegin>(_ => { stickyNotice = false; StopTimer(); ShowNeutral(L10n.T("reconnecting_label")); }));
            subs.Add(bus.Subscribe<ReconnectSucceeded>(_ => Hide()));
            subs.Add(bus.Subscribe<ReconnectFailed>(_ => { stickyNotice = true; ShowNeutral(L10n.T("connection_lost_label")); }));
            // Starts hidden, which also hides the timer bar, until the first event arrives.
            Hide();
        }

        private void OnDestroy()
        {
            for (int i = 0; i < subs.Count; i++) subs[i]?.Dispose();
            subs.Clear();
        }

        private void OnTurnBegin(TurnBegin ev)
        {
            string text = L10n.T(ev.IsOpponent ? "opponent_turn" : "your_turn");
            ShowTurn(text, ev.Color);
        }

        private void OnPhaseEnter(PhaseEnter ev)
        {
            switch (ev.Phase)
            {
                case ReversiPhase.Setup:
                case ReversiPhase.Showdown:
                    Hide();
                    break;
                case ReversiPhase.Intermission:
                    ShowNeutral(L10n.T("next_game_label"));
                    break;
                case ReversiPhase.Closed:
                    // Keeps the connection-lost notice visible when Closed follows a failed
                    // reconnect.
                    if (stickyNotice) break;
                    Hide();
                    break;
            }
        }

        private void ShowTurn(string text, DiscColor color)
        {
            bool black = color == DiscColor.Black;
            if (icon != null)
            {
                icon.text = "●";
                icon.color = black ? IconBlack : IconWhite;
                // The outline uses the opposite tone, light around the black disc and dark around
                // the white one, so either disc stands out from its own edge.
                icon.outlineWidth = 0.18f;
                icon.outlineColor = black
                    ? new Color32(0xDC, 0xDC, 0xD7, 0xFF)
                    : new Color32(0x19, 0x19, 0x1E, 0xFF);
            }
            if (label != null)
            {
                label.text = text;
            }
            SetVisible(true);
        }

        private void ShowNeutral(string text)
        {
            if (icon != null)
            {
                // Neutral messages clear the icon, so the badge shows text only.
                icon.text = "";
            }
            if (label != null)
            {
                label.text = text;
            }
            SetVisible(true);
        }

        private void Hide()
        {
            SetVisible(false);
            StopTimer();
        }

        private void SetVisible(bool visible)
        {
            if (group != null)
            {
                // With a CanvasGroup, only alpha changes and the object stays active. Without one,
                // the whole object is toggled, which also stops its Update and so freezes the
                // timer bar.
                group.alpha = visible ? 1f : 0f;
            }
            else
            {
                gameObject.SetActive(visible);
            }
        }

        private void OnTurnTimerArmed(TurnTimerArmed ev)
        {
            timerEndTime = ev.EndTime;
            // A floor of 0.01 seconds keeps the division in Update away from zero.
            timerDuration = Mathf.Max(0.01f, ev.DurationSec);
            timerRunning = true;
            if (timerFill != null)
            {
                timerFill.fillAmount = 1f;
                timerFill.color = TimerSafe;
            }
            if (timerGroup != null) timerGroup.alpha = 1f;
        }

        private void StopTimer()
        {
            // Returns early when the timer is already stopped and its bar hidden; without a
            // timerGroup, the flag is always cleared.
            if (!timerRunning && timerGroup != null && timerGroup.alpha <= 0f) return;
            timerRunning = false;
            if (timerGroup != null) timerGroup.alpha = 0f;
        }

        private void Update()
        {
            if (!timerRunning || timerFill == null) return;
            // 終了時刻を基準に残時間を計算する。
            float remaining01 = Mathf.Clamp01((timerEndTime - Time.time) / timerDuration);
            timerFill.fillAmount = remaining01;
            // 残量に応じて Color を緑→赤に (RGB lerp)。
            timerFill.color = Color.Lerp(TimerDanger, TimerSafe, remaining01);
        }
    }
}
