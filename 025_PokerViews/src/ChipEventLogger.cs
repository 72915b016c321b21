/*
 * Listens on the poker event bus for the six chip lifecycle events and for round begin and end,
 * keeping counters for seats 0 to 5. It binds through Bind, or Update polls the scene's PokerGame
 * until a session appears; rebinding to a new session drops the old subscriptions first. Each
 * Begin raises an active count and a round total; each End lowers the active count, floored at
 * zero, and raises its own total. RoundBegin resets only the totals. RoundEnd logs them and warns
 * about leftover active counts, and OnGUI draws the same numbers as an overlay.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// EventBus 経由で Chip の 6 event（FadeIn / OnField / FadeOut それぞれ Begin/End）を
    /// subscribe し、console + per-seat カウンタ集計で表示する progress 用 logger。
    /// 配置: シーン上の任意 GameObject にアタッチ。
    /// `logEnabled` の Inspector トグルで console 出力を切り替えられる。
    /// GUI overlay は per-seat カウンタのみ表示する。
    /// 詳細ログは console で別途。
    /// </summary>
    public sealed class ChipEventLogger : MonoBehaviour
    {
        [Header("Logging")]
        [Tooltip("各 chip event 発火時に Debug.Log を出すか。")]
        [SerializeField] private bool logEnabled = true;

        /// <summary>
        /// Checked only at RoundEnd, and only for the spawning and leaving counts.
        /// </summary>
        [Tooltip("Begin/End ペア健全性チェック (RoundEnd で残骸検出) を出すか。")]
        [SerializeField] private bool warnOnUnbalanced = true;

        [Header("Overlay (OnGUI)")]
        [Tooltip("画面上に per-seat 状態カウンタを出すか。")]
        [SerializeField] private bool overlayVisible = true;

        [Tooltip("Overlay の表示位置 (左上原点、px)。")]
        [SerializeField] private Vector2 overlayAnchor = new Vector2(10f, 220f);

        /// <summary>
        /// Read once when the style is first built, so changing it during play has no effect.
        /// </summary>
        [Tooltip("Overlay のフォントサイズ。")]
        [SerializeField] private int overlayFontSize = 14;

        // Per-seat state counters (active = Begin count - End count)
        private readonly int[] spawningCount = new int[6];
        /// <summary>
        /// Active counts are never reset at RoundBegin, so chips still in a state carry over into
        /// the next round.
        /// </summary>
        private readonly int[] onFieldCount = new int[6];
        private readonly int[] leavingCount = new int[6];

        // Per-seat lifetime totals for this round (reset on RoundBegin)
        private readonly int[] fadeInBeginTotal = new int[6];
        /// <summary>
        /// Arrays are fixed at six seats; events for any other seat are still logged but not
        /// counted.
        /// </summary>
        private readonly int[] fadeInEndTotal = new int[6];
        private readonly int[] onFieldBeginTotal = new int[6];
        private readonly int[] onFieldEndTotal = new int[6];
        private readonly int[] fadeOutBeginTotal = new int[6];
        private readonly int[] fadeOutEndTotal = new int[6];

        /// <summary>
        /// Holds one handle per subscription so they can be disposed; eight handles are added in
        /// SubscribeAll.
        /// </summary>
        private readonly List<IDisposable> subs = new List<IDisposable>(8);
        private PokerEventBus bus;
        private IGameSession session;

        // ---- Public API ----

        /// <summary>Session を受け取った後に呼ぶ (Awake 時は Session がない場合があるため)。</summary>
        public void Bind(IGameSession sess)
        {
            // A null session is ignored, and the current binding stays.
            if (sess == null) return;
            // Binding the same session again returns early, so repeated calls never double the
            // subscriptions.
            if (ReferenceEquals(session, sess)) return;
            // This also nulls session and bus, so both must be set again right after.
            UnsubscribeAll();
            session = sess;
            bus = sess.EventBus;
            // If the session has no bus, nothing is subscribed, but session is set, so Update
            // stops retrying.
            SubscribeAll();
        }

        private void Update()
        {
            // Session が後から来る場合の防御 — 自動 bind を試みる。
            if (session == null)
            {
                // Runs a scene search on every frame while unbound.
                var pg = UnityEngine.Object.FindAnyObjectByType<global::Poker.Views.PokerGame>();
                if (pg != null && pg.Session != null) Bind(pg.Session);
            }
        }

        private void OnDestroy()
        {
            // Disposing the handles stops the bus from calling handlers on a destroyed component.
            UnsubscribeAll();
        }

        // ---- Subscribe ----

        private void SubscribeAll()
        {
            if (bus == null) return;
            subs.Add(bus.Subscribe<ChipFadeInBegin>(OnFadeInBegin));
            subs.Add(bus.Subscribe<ChipFadeInEnd>(OnFadeInEnd));
            subs.Add(bus.Subscribe<ChipOnFieldBegin>(OnOnFieldBegin));
            subs.Add(bus.Subscribe<ChipOnFieldEnd>(OnOnFieldEnd));
            subs.Add(bus.Subscribe<ChipFadeOutBegin>(OnFadeOutBegin));
            subs.Add(bus.Subscribe<ChipFadeOutEnd>(OnFadeOutEnd));
            subs.Add(bus.Subscribe<RoundBegin>(OnRoundBegin));
            subs.Add(bus.Subscribe<RoundEnd>(OnRoundEnd));
        }

        private void UnsubscribeAll()
        {
            // Null handles are skipped, so a subscribe call that returned null does not break
            // teardown.
            for (int i = 0; i < subs.Count; i++)
            {
                subs[i]?.Dispose();
            }
            subs.Clear();
            // Clearing session lets Update start polling again after an unbind.
            bus = null;
            session = null;
        }

        // ---- Event handlers ----

        private void OnFadeInBegin(ChipFadeInBegin ev)
        {
            if (SeatValid(ev.Seat))
            {
                spawningCount[ev.Seat]++;
                fadeInBeginTotal[ev.Seat]++;
            }
            // Logged even when the seat is out of range, so bad seat numbers still show in the
            // console.
            Log("FadeInBegin", ev.Seat, ev.Denomination, ev.IsPersistent);
        }

        private void OnFadeInEnd(ChipFadeInEnd ev)
        {
            if (SeatValid(ev.Seat))
            {
                // The floor keeps an End without a matching Begin, such as one received before
                // binding, from going negative; the totals still count it, so the Begin/End totals
                // show the mismatch.
                spawningCount[ev.Seat] = Mathf.Max(0, spawningCount[ev.Seat] - 1);
                fadeInEndTotal[ev.Seat]++;
            }
            Log("FadeInEnd  ", ev.Seat, ev.Denomination, ev.IsPersistent);
        }

        private void OnOnFieldBegin(ChipOnFieldBegin ev)
        {
            if (SeatValid(ev.Seat))
            {
                onFieldCount[ev.Seat]++;
                onFieldBeginTotal[ev.Seat]++;
            }
            Log("OnFieldBegin", ev.Seat, ev.Denomination, ev.IsPersistent);
        }

        private void OnOnFieldEnd(ChipOnFieldEnd ev)
        {
            if (SeatValid(ev.Seat))
            {
                onFieldCount[ev.Seat] = Mathf.Max(0, onFieldCount[ev.Seat] - 1);
                onFieldEndTotal[ev.Seat]++;
            }
            Log("OnFieldEnd ", ev.Seat, ev.Denomination, ev.IsPersistent);
        }

        private void OnFadeOutBegin(ChipFadeOutBegin ev)
        {
            if (SeatValid(ev.Seat))
            {
                leavingCount[ev.Seat]++;
                fadeOutBeginTotal[ev.Seat]++;
            }
            Log("FadeOutBegin", ev.Seat, ev.Denomination, ev.IsPersistent);
        }

        private void OnFadeOutEnd(ChipFadeOutEnd ev)
        {
            if (SeatValid(ev.Seat))
            {
                leavingCount[ev.Seat] = Mathf.Max(0, leavingCount[ev.Seat] - 1);
                fadeOutEndTotal[ev.Seat]++;
            }
            Log("FadeOutEnd ", ev.Seat, ev.Denomination, ev.IsPersistent);
        }

        /// <summary>
        /// Stays -1 until the first RoundBegin arrives and is shown in the overlay header.
        /// </summary>
        private int currentRoundIndex = -1;

        private void OnRoundBegin(RoundBegin ev)
        {
            currentRoundIndex = ev.RoundIndex;
            // Only the totals are zeroed here; the active spawning, onField and leaving counts are
            // kept.
            for (int i = 0; i < 6; i++)
            {
                fadeInBeginTotal[i] = 0;
                fadeInEndTotal[i] = 0;
                onFieldBeginTotal[i] = 0;
                onFieldEndTotal[i] = 0;
                fadeOutBeginTotal[i] = 0;
                fadeOutEndTotal[i] = 0;
            }
            if (logEnabled)
            {
                Debug.Log($"[ChipLog] === RoundBegin round={ev.RoundIndex} (counters reset) ===");
            }
        }

        private void OnRoundEnd(RoundEnd ev)
        {
            // Console log: per-round totals (overlay shows the same info live).
            if (logEnabled)
            {
                Debug.Log($"[ChipLog] === RoundEnd round={ev.RoundIndex} ===");
                for (int i = 0; i < 6; i++)
                {
                    // A seat with no FadeInBegin this round is skipped, even if its other totals
                    // are nonzero.
                    if (fadeInBeginTotal[i] == 0) continue;
                    Debug.Log($"[ChipLog]   s{i} totals: FadeIn={fadeInBeginTotal[i]}/{fadeInEndTotal[i]}, "
                              + $"OnField={onFieldBeginTotal[i]}/{onFieldEndTotal[i]}, "
                              + $"FadeOut={fadeOutBeginTotal[i]}/{fadeOutEndTotal[i]} "
                              + $"(state: spawning={spawningCount[i]} onField={onFieldCount[i]} leaving={leavingCount[i]})");
                }
            }
            if (warnOnUnbalanced)
            {
                for (int i = 0; i < 6; i++)
                {
                    // Only spawning and leaving leftovers warn; chips still counted as on field do
                    // not.
                    if (spawningCount[i] > 0)
                    {
                        Debug.LogWarning($"[ChipLog] s{i} RoundEnd 時点で Spawning 残骸 {spawningCount[i]}個 (chip 着地通知漏れの可能性)");
                    }
                    if (leavingCount[i] > 0)
                    {
                        Debug.LogWarning($"[ChipLog] s{i} RoundEnd 時点で Leaving 残骸 {leavingCount[i]}個 (chip 消滅通知漏れの可能性)");
                    }
                }
            }
        }

        // ---- Overlay ----

        private GUIStyle labelStyle;

        private void OnGUI()
        {
            if (!overlayVisible) return;
            // The style is built on the first OnGUI call, where GUI.skin can be used, and then
            // reused.
            if (labelStyle == null)
            {
                labelStyle = new GUIStyle(GUI.skin.box)
                {
                    fontSize = overlayFontSize,
                    alignment = TextAnchor.UpperLeft,
                    normal = { textColor = Color.cyan },
                    wordWrap = false,
                };
            }

            // compact summary: per-seat state counts and totals (FIb/FIe OFb/OFe FOb/FOe) for current round.
            var sb = new StringBuilder(256);
            sb.Append($"ChipFSM (round={currentRoundIndex})\n");
            sb.Append("seat | spawning / onField / leaving | totals (FIb/FIe OFb/OFe FOb/FOe)\n");
            for (int i = 0; i < 6; i++)
            {
                // 何も event が来ていない seat は出さずに行を減らす
                if (fadeInBeginTotal[i] == 0 && spawningCount[i] == 0 && onFieldCount[i] == 0 && leavingCount[i] == 0) continue;
                sb.Append($" s{i}  | {spawningCount[i]} / {onFieldCount[i]} / {leavingCount[i]} "
                          + $"| {fadeInBeginTotal[i]}/{fadeInEndTotal[i]} "
                          + $"{onFieldBeginTotal[i]}/{onFieldEndTotal[i]} "
                          + $"{fadeOutBeginTotal[i]}/{fadeOutEndTotal[i]}\n");
            }

            string text = sb.ToString();
            // The box gets 16 px of extra width and 8 px of extra height around the measured text.
            Vector2 size = labelStyle.CalcSize(new GUIContent(text));
            GUI.Box(new Rect(overlayAnchor.x, overlayAnchor.y, size.x + 16, size.y + 8), text, labelStyle);
        }

        /// <summary>
        /// Bounds match the six-slot arrays, so an index that passes this check is always in range.
        /// </summary>
        private static bool SeatValid(int s) => s >= 0 && s < 6;

        // ---- Logging helpers ----

        private void Log(string tag, int seat, int denom, bool persistent)
        {
            if (!logEnabled) return;
            // Frame numbers are padded to five digits, and the short tags carry trailing spaces to
            // keep the columns aligned; a line looks like "[ChipLog F00042 t1.50] FadeInBegin s2
            // $100 persist".
            Debug.Log($"[ChipLog F{Time.frameCount:D5} t{Time.time:F2}] {tag} s{seat} ${denom} {(persistent ? "persist" : "won-tmp")}");
        }
    }
}
