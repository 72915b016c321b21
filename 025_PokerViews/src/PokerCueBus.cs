/*
 * Maps semantic presentation cues to MMF_Player feedbacks assigned in the Inspector, so game code
 * raises a cue and whatever players are bound to it play. The bindings array becomes a dictionary
 * from cue to a list of players in Awake, or lazily on the first Raise or CountBindings if Awake
 * has not run yet. Raise plays the bound players in binding order through FeedbackGate and then
 * invokes OnCue, even when nothing is bound. RaiseAfter defers Raise with a coroutine on this
 * component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// ポーカー演出の駆動 seam（Cue から MMF_Player への写像テーブル）。
    ///
    /// 設計意図:
    ///   コードは「意味的な演出タイミング = Cue」だけを発火し、
    ///   「どの見た目を鳴らすか（どの MMF_Player か）」は演出担当が Inspector で差し替える。
    ///
    /// 演出担当による adoption 経路:
    ///   bindings[] に CueBinding を追加し、cue に MMF_Player を指し込むだけ。
    ///   - 同じ cue に MMF を複数 binding でき、発火時は全部再生（重ね掛け可）。
    ///   - MMF_Player が未指定 (null) の binding は無視される。
    /// </summary>
    public sealed class PokerCueBus : MonoBehaviour
    {
        /// <summary>
        /// Unity stores these enum values as integers in the serialized bindings, so renumbering
        /// existing members would silently remap configured bindings.
        /// </summary>
        public enum Cue
        {
            // ラウンド全体
            RoundStart = 0,
            RoundEnd = 1,
            // ディール
            DealStart = 2,
            DealSingleCard = 3,
            DealEnd = 4,
            // ベッティング
            BetRoundStart = 5,
            BetRoundEnd = 6,
            ChipMoveSingle = 7,
            FoldSingle = 8,
            // ドロー
            DrawStart = 9,
            CardDiscardSingle = 10,
            CardReplaceSingle = 11,
            DrawEnd = 12,
            // ショーダウン
            ShowdownStart = 13,
            CardFlipSingle = 14,
            ShowdownReveal = 15,
            WinnerAnnounce = 16,
            PotPayout = 17,
            ShowdownEnd = 18,
            // 汎用 UI
            ButtonClick = 19,
            /// <summary>手番プレイヤーのスロットを強調する状態（持続的装飾は演出側 MMF で表現）</summary>
            TurnHighlight = 20,
            /// <summary>決断までの残り時間が時間切れ閾値を切ったタイミング（持続サウンド・繰り返し発火は演出側のループで表現）</summary>
            DecisionTimerWarn = 21,
        }

        [Serializable]
        public struct CueBinding
        {
            public Cue cue;
            public MMF_Player mmf;
            [Tooltip("空欄なら同じ cue に対する 2 つ目以降の MMF と同時発火 (重ね掛け可)")]
            public string note;
        }

        [Tooltip("演出担当が編集する領域: cue と MMF_Player を対応付ける。\n同じ cue に複数 MMF を割り当てると重ね発火 (全部再生)。")]
        [SerializeField] private CueBinding[] bindings;

        /// <summary>
        /// Changes to bindings after the map is built are not picked up, because RebuildMap only
        /// runs in Awake or while the map is null.
        /// </summary>
        private Dictionary<Cue, List<MMF_Player>> map;

        /// <summary>発火ログ差し込み (test / 演出デバッグ)。演出再生の有無とは独立に必ず発火する。</summary>
        public event Action<Cue> OnCue;

        private void Awake()
        {
            RebuildMap();
        }

        private void RebuildMap()
        {
            // A null bindings array yields an empty map, so Raise then only fires OnCue.
            map = new Dictionary<Cue, List<MMF_Player>>(bindings?.Length ?? 0);
            if (bindings == null) return;
            foreach (var c in bindings)
            {
                // Example: bindings DealStart→A, DealStart→null, DealEnd→B, DealStart→C produce
                // DealStart→[A, C] and DealEnd→[B]; a cue whose bindings all lack a player gets no
                // entry.
                if (c.mmf == null) continue;
                if (!map.TryGetValue(c.cue, out var list))
                {
                    list = new List<MMF_Player>(2);
                    map[c.cue] = list;
                }
                list.Add(c.mmf);
            }
        }

        /// <summary>
        /// 演出タイミングを発火する。bindings から対応 MMF_Player をすべて再生する。
        /// </summary>
        public void Raise(Cue cue)
        {
            // Covers calls that arrive before this component's Awake has run.
            if (map == null) RebuildMap();
            if (map.TryGetValue(cue, out var list))
            {
                for (int i = 0; i < list.Count; i++) FeedbackGate.Play(list[i]);
            }
            OnCue?.Invoke(cue);
        }

        /// <summary>遅延を付けて発火する。delaySeconds が 0 以下なら即時発火。</summary>
        public void RaiseAfter(Cue cue, float delaySeconds)
        {
            // A zero or negative delay raises synchronously inside this call, ahead of any cue
            // deferred earlier.
            if (delaySeconds <= 0f)
            {
                Raise(cue);
                return;
            }
            // The coroutine runs on this MonoBehaviour, so deactivating its GameObject or
            // destroying it drops pending delayed cues.
            StartCoroutine(DelayedRaise(cue, delaySeconds));
        }

        private IEnumerator DelayedRaise(Cue cue, float delay)
        {
            // WaitForSeconds uses scaled time, so a timeScale of 0 holds the cue back.
            yield return new WaitForSeconds(delay);
            Raise(cue);
        }

        /// <summary>テスト/演出確認用: 指定 cue に対する MMF_Player 件数。</summary>
        public int CountBindings(Cue cue)
        {
            if (map == null) RebuildMap();
            return map.TryGetValue(cue, out var list) ? list.Count : 0;
        }
    }
}
