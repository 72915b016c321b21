/*
 * Connects slot game events to MMF_Player feedbacks and background music without touching the game
 * logic. OnEnable subscribes to events on the slot, bonus and presenter components, and OnDisable
 * removes them again; the subscribed flag keeps these two calls paired. Each handler turns its
 * event into a SlotCueKey, and Fire plays every MMF_Player bound to that key through FeedbackGate,
 * using a dictionary that is built from bindings on first use. Free-game start and end and jackpot
 * chance also switch BGM through SlotAudio. A looping MMF starts when the bonus badge is shown and
 * stops at free-game end or on disable, which also clears particles under the MMF and under its
 * pool object.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Events;
using FenmeLia.Shared.Views;

namespace Mirelix
{
    /// <summary>
    /// スロットのゲームイベントを、音+パーティクルを一体化した MMF_Player
    /// （MMF 側に AudioPlayer / ParticleSystem フィードバックを仕込んだもの）に
    /// 配線する「エフェクト配線役」。
    ///
    /// - ゲームロジック（SlotController / SlotBonusController / SlotBonusPresenter）は無改変。
    ///   既存の Action / Event にサブスクライブするだけの非侵襲な追加。
    /// - 再生は FeedbackGate 経由。
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class SlotEventMmfBinder : MonoBehaviour
    {
        /// <summary>
        /// One row of the inspector table. Rows sharing a cueKey all play when that key fires, in
        /// array order, and a row whose mmf is null is dropped when the lookup map is built.
        /// </summary>
        [System.Serializable]
        public struct Binding
        {
            [Tooltip("発火対象イベント (SlotCueKey)。")]
            public SlotCueKey cueKey;
            [Tooltip("発火時に再生する MMF_Player (音 + パーティクルを仕込む)。null なら no-op。")]
            public MMF_Player mmf;
        }

        /// <summary>
        /// slot is required: without it Subscribe returns early and no cue or BGM change ever
        /// fires, while bonus and presenter are optional and their events are simply not heard.
        /// </summary>
        [Header("References (空なら同 GameObject から自動取得)")]
        [SerializeField] SlotController slot;
        [SerializeField] SlotBonusController bonus;
        [SerializeField] SlotBonusPresenter presenter;

        /// <summary>
        /// Read only once, when Fire first builds map, so edits to this array after the first event
        /// are not picked up.
        /// </summary>
        [Header("Event → MMF (音 + パーティクル)")]
        [Tooltip("cueKey → MMF の対応表。同じ cueKey に複数 binding 可 (重ね掛け)。")]
        [SerializeField] Binding[] bindings;

        [Header("確定演出中の持続演出 (FreeGamesBegin で再生 → FreeGamesEnd で停止)")]
        [Tooltip("フリーゲーム(確定演出)中ずっと再生し続ける MMF_Player。ループするパーティクル等を仕込む (MMF / ParticleSystem 側で Looping を有効に)。Begin で Play・End で Stop。WebLite では出ない。")]
        [SerializeField] MMF_Player freeGamesLoopMmf;

        [Header("BGM (shell BgmController で状態切替。WebLite/音量は AudioGate/AudioSettings 連動)")]
        [Tooltip("普段の BGM。")]
        [SerializeField] AudioClip normalBgm;
        [Tooltip("確定演出 / ボーナス中の BGM。")]
        [SerializeField] AudioClip bonusBgm;
        [Tooltip("JP チャンス中の BGM。未設定なら bonusBgm を継続。")]
        [SerializeField] AudioClip jackpotChanceBgm;

        [Header("Debug")]
        [SerializeField] bool logEvents;

        // UnityEvent のリスナーは自分で参照を保持して解除する
        UnityAction freeStartListener;
        UnityAction freeEndListener;

        /// <summary>
        /// Null until the first Fire, then kept for the component's lifetime.
        /// </summary>
        Dictionary<SlotCueKey, List<MMF_Player>> map;

        /// <summary>
        /// Stops a second OnEnable from adding handlers twice, which would play every cue twice,
        /// and stops Unsubscribe from removing handlers that were never added.
        /// </summary>
        bool subscribed;

        void Awake()
        {
            if (!slot) slot = GetComponent<SlotController>();
            if (!bonus) bonus = GetComponent<SlotBonusController>();
            if (!presenter) presenter = GetComponent<SlotBonusPresenter>();
        }

        void OnEnable()
        {
            Subscribe();
        }

        void OnDisable()
        {
            Unsubscribe();
        }

        /// <summary>
        /// イベントを購読する（OnEnable で呼ぶ）。
        /// </summary>
        void Subscribe()
        {
            if (subscribed) return;
            // Repeats the Awake lookup so that a later OnEnable can still find a component added
            // or replaced since Awake.
            if (!slot) slot = GetComponent<SlotController>();
            if (!bonus) bonus = GetComponent<SlotBonusController>();
            if (!presenter) presenter = GetComponent<SlotBonusPresenter>();
            // Returns before subscribed is set, so the next OnEnable tries again.
            if (slot == null) return;

            slot.SpinReelsBeginEvent += OnSpinBegin;
            slot.AnyWinEvent += OnWinLanded;
            slot.LooseEvent += OnLoose;
            // Free: UnityEvent は保持したリスナー参照で解除する。
            if (slot.StartFreeGamesEvent != null)
            {
                // The delegate is stored so RemoveListener receives the same instance that was
                // added; it is stored only when the event exists.
                freeStartListener = OnFreeGamesBegin;
                slot.StartFreeGamesEvent.AddListener(freeStartListener);
            }
            if (slot.EndFreeGamesEvent != null)
            {
                freeEndListener = OnFreeGamesEnd;
                slot.EndFreeGamesEvent.AddListener(freeEndListener);
            }

            if (bonus != null)
            {
                bonus.JackpotChanceStarted += OnJackpotChanceBgm;
                bonus.BonusGameStarted     += OnBonusGame;
            }
            if (presenter != null)
            {
                presenter.BannerBegin += OnBannerBegin;
                presenter.BannerEnd   += OnBannerEnd;
                presenter.BonusGamesBadgeShown += OnBonusGamesBadge;
            }

            subscribed = true;
        }

        /// <summary>
        /// 購読を解除する（OnDisable で呼ぶ）。
        /// </summary>
        void Unsubscribe()
        {
            // Without this guard, disabling a binder that never found its slot would still run
            // StopFreeGamesLoop.
            if (!subscribed) return;
            if (slot != null)
            {
                slot.SpinReelsBeginEvent -= OnSpinBegin;
                slot.AnyWinEvent -= OnWinLanded;
                slot.LooseEvent -= OnLoose;
                if (slot.StartFreeGamesEvent != null && freeStartListener != null)
                    slot.StartFreeGamesEvent.RemoveListener(freeStartListener);
                if (slot.EndFreeGamesEvent != null && freeEndListener != null)
                    slot.EndFreeGamesEvent.RemoveListener(freeEndListener);
            }
            if (bonus != null)
            {
                bonus.JackpotChanceStarted -= OnJackpotChanceBgm;
                bonus.BonusGameStarted     -= OnBonusGame;
            }
            if (presenter != null)
            {
                presenter.BannerBegin -= OnBannerBegin;
                presenter.BannerEnd   -= OnBannerEnd;
                presenter.BonusGamesBadgeShown -= OnBonusGamesBadge;
            }
            // Stops the loop here too, because after this the binder no longer hears FreeGamesEnd
            // and the looping particles would never be stopped.
            StopFreeGamesLoop();
            subscribed = false;
        }

        // ── Slot イベント ──

        void OnSpinBegin() { Fire(SlotCueKey.SpinBegin); }
        void OnWinLanded() { Fire(SlotCueKey.WinLanded); }
        void OnLoose() { Fire(SlotCueKey.Loose); }

        /// <summary>
        /// JP チャンス開始時
        /// </summary>
        void OnJackpotChanceBgm()
        {
            // If jackpotChanceBgm is unset, bonusBgm is used; if both are unset, SetBgm ignores
            // the null and the current BGM keeps playing.
            SetBgm(jackpotChanceBgm != null ? jackpotChanceBgm : bonusBgm);
        }

        /// <summary>
        /// ボーナスゲーム開始時
        /// </summary>
        void OnBonusGame() { Fire(SlotCueKey.BonusGame); }

        /// <summary>
        /// バナー表示開始
        /// </summary>
        /// <param name="key"></param>
        void OnBannerBegin(string key)
        {
            // Only these four string keys map to cues; any other banner key fires nothing. Begin
            // and end use separate cue keys so each can have its own bindings.
            switch (key)
            {
                case "BigBonus":      Fire(SlotCueKey.BigBonus); break;
                case "SpinBonus":     Fire(SlotCueKey.SpinBonus); break;
                case "JackpotChance": Fire(SlotCueKey.JackpotChance); break;
                case "JackpotWon":    Fire(SlotCueKey.JackpotWon); break;
            }
        }

        /// <summary>
        /// バナー表示終了
        /// </summary>
        /// <param name="key"></param>
        void OnBannerEnd(string key)
        {
            switch (key)
            {
                case "BigBonus":      Fire(SlotCueKey.BigBonusEnd); break;
                case "SpinBonus":     Fire(SlotCueKey.SpinBonusEnd); break;
                case "JackpotChance": Fire(SlotCueKey.JackpotChanceEnd); break;
                case "JackpotWon":    Fire(SlotCueKey.JackpotWonEnd); break;
            }
        }

        /// <summary>
        /// FG 開始
        /// </summary>
        void OnFreeGamesBegin()
        {
            // The cue fires even when bonusBgm is null; only the BGM change is skipped.
            Fire(SlotCueKey.FreeGamesBegin);
            SetBgm(bonusBgm);
        }

        /// <summary>
        /// ボーナスゲームのバッジ表示時。BonusGame を発火し、持続演出（freeGamesLoopMmf）を再生する。
        /// </summary>
        void OnBonusGamesBadge()
        {
            // Fires the same BonusGame cue as OnBonusGame, so a round that raises both events
            // plays those bindings twice. The loop starts here, not in OnFreeGamesBegin.
            Fire(SlotCueKey.BonusGame);
            FeedbackGate.Play(freeGamesLoopMmf);
            // The pool is looked up by name only after the first play and only once it is found;
            // GameObject.Find returns null for inactive or not-yet-created objects, so the lookup
            // is retried on the next badge.
            if (loopPooler == null && freeGamesLoopMmf != null)
            {
                // MMF が実行中に生成するプールオブジェクト「<MMF名>_ObjectPooler」を名前解決で停止用に保持。
                loopPooler = GameObject.Find(freeGamesLoopMmf.name + "_ObjectPooler");
            }
        }

        /// <summary>実行中に生成されるパーティクルのプール（<MMF名>_ObjectPooler）。</summary>
        GameObject loopPooler;

        /// <summary>
        /// FG 終了
        /// </summary>
        void OnFreeGamesEnd()
        {
            // Plays the end cue first, then restores normal BGM, then stops the loop and its
            // particles.
            Fire(SlotCueKey.FreeGamesEnd);
            SetBgm(normalBgm);
            StopFreeGamesLoop();
        }

        /// <summary>
        /// 持続演出を停止する。MMF を停止し、MMF 子と pooler 配下のパーティクルも停止する。
        /// </summary>
        void StopFreeGamesLoop()
        {
            // With no loop MMF set, nothing is stopped, including any pooled particles.
            if (freeGamesLoopMmf == null) return;
            FeedbackGate.Stop(freeGamesLoopMmf);
            StopParticlesUnder(freeGamesLoopMmf.gameObject);
            StopParticlesUnder(loopPooler); // 実行中に生成されたパーティクルは MMF 子でなくプールにいる
        }

        /// <summary>
        /// root 配下のパーティクルを停止してクリアする
        /// </summary>
        /// <param name="root"></param>
        static void StopParticlesUnder(GameObject root)
        {
            if (root == null) return;
            // includeInactive is true so that disabled children are stopped too;
            // StopEmittingAndClear with true also stops child systems and removes live particles
            // at once instead of letting them fade.
            var ps = root.GetComponentsInChildren<ParticleSystem>(true);
            for (var i = 0; i < ps.Length; i++)
                ps[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        // ── 共通 ──

        void Fire(SlotCueKey key)
        {
            // Builds map on the first call; a key with no bindings returns silently and is not
            // logged.
            if (map == null) RebuildMap();
            if (map == null || !map.TryGetValue(key, out var list)) return;
            for (var i = 0; i < list.Count; i++)
            {
                FeedbackGate.Play(list[i]);
            }
            if (logEvents) Debug.Log($"[SlotFx] {key} → {list.Count} mmf");
        }

        /// <summary>
        /// bindings から cueKey → MMF の対応表を作る。
        /// </summary>
        void RebuildMap()
        {
            // Capacity is the number of rows, or 0 when bindings is null, which leaves an empty
            // map so later calls do not rebuild it.
            map = new Dictionary<SlotCueKey, List<MMF_Player>>(bindings?.Length ?? 0);
            if (bindings == null) return;
            for (var i = 0; i < bindings.Length; i++)
            {
                var b = bindings[i];
                if (b.mmf == null) continue; // インスペクタの空欄等の無効行はスキップ
                if (!map.TryGetValue(b.cueKey, out var list))
                {
                    // Most keys are expected to hold one or two players, so the list starts small.
                    list = new List<MMF_Player>(2);
                    map[b.cueKey] = list;
                }
                list.Add(b.mmf);
            }
        }

        void SetBgm(AudioClip clip)
        {
            // A null clip leaves the BGM unchanged rather than stopping it.
            if (clip == null) return;
            SlotAudio.SetBgm(clip);
            if (logEvents) Debug.Log($"[SlotFx] BGM → {clip.name}");
        }
    }
}
