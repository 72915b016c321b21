/*
 * Replays other seats' bets on the table with the chip-drop animation. Awake fills any unassigned
 * references by scene search, and Update subscribes to the three bet-change events once the game
 * exposes an event bus, passing each event's side into OnBet. OnBet keeps the last amount per seat
 * and side and animates only increases from other seats.
 */
using System;
using System.Collections.Generic;
using Baccarat.Adapters;
using Baccarat.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace Baccarat.Views
{
    /// <summary>
    /// 卓に置かれるチップを他プレイヤーも見えるようにする。
    /// ホーム画面の BettingPanel は自分の操作しか反映しない (ApplyAmount をローカルで呼ぶだけ) ため、
    /// BaccaratEventBus に届く自席以外の BetX 変更イベントを拾い、自席と同じ演出 (chip image を
    /// 飛ばして着地) で映す。WaitingForOthers 中も同じ演出が効く。
    /// </summary>
    public sealed class RemoteBetPresenter : MonoBehaviour
    {
        [SerializeField] private BaccaratGame game;
        [SerializeField] private ChipDropAnimator animator;

        [Tooltip("チップ画像の取得元 (現選択チップの見た目を流用)。null なら自動検索。")]
        [SerializeField] private ChipSelector chipSelector;

        [Tooltip("リモートチップの tint。自分のチップ (原色) と見分けるため青灰寄りに。")]
        [SerializeField] private Color remoteTint = new Color(0.75f, 0.82f, 1f, 0.9f);

        private readonly List<IDisposable> subs = new List<IDisposable>(3);
        // (seat, side) ごとの検出済み額。join/reset 配信の amount==0 を初期値として扱う。
        private readonly Dictionary<(int seat, BettingSide side), int> prev = new Dictionary<(int, BettingSide), int>();
        private BaccaratEventBus bus;

        private void Awake()
        {
            if (game == null) game = FindAnyObjectByType<BaccaratGame>();
            if (animator == null) animator = FindAnyObjectByType<ChipDropAnimator>();
            if (chipSelector == null) chipSelector = FindAnyObjectByType<ChipSelector>();
        }

        private void Update()
        {
            // Subscribes only once: retries every frame until the game's EventBus exists, then the
            // non-null bus stops any further subscribing.
            if (bus != null || game == null || game.EventBus == null) return;
            bus = game.EventBus;
            subs.Add(bus.Subscribe<BetPlayerChanged>(e => OnBet(e.Seat, BettingSide.Player, e.Amount)));
            subs.Add(bus.Subscribe<BetBankerChanged>(e => OnBet(e.Seat, BettingSide.Banker, e.Amount)));
            subs.Add(bus.Subscribe<BetTieChanged>(e => OnBet(e.Seat, BettingSide.Tie, e.Amount)));
        }

        private void OnDestroy()
        {
            for (int i = 0; i < subs.Count; i++) subs[i]?.Dispose();
            subs.Clear();
        }

        private void OnBet(int seat, BettingSide side, int amount)
        {
            var key = (seat, side);
            // The stored amount is updated before the own-seat check, so every seat's history
            // stays current. Example: 0→10 animates, a repeat 10 does not, and after a reset to 0
            // a new 5 animates again.
            int previous = prev.TryGetValue(key, out int p) ? p : 0;
            prev[key] = amount;

            var sess = game != null ? game.Session : null;
            if (sess == null || seat == sess.MySeatIndex) return; // 自席は BettingPanel 側の演出に任せる。

            // 値が下がった (reset 配信) / 増えていない (重複・join) なら演出しない。
            // 値が I/O の async で順不同に届くと amount<=previous が起き得る。
            if (amount <= previous) return;

            // The sprite comes from whichever chip the local player has selected, not from the
            // remote bet's amount; nothing is placed if any piece is missing.
            var chipImage = chipSelector != null ? chipSelector.SelectedImage : null;
            if (animator != null && chipImage != null && chipImage.sprite != null)
                animator.PlaceChip(side, chipImage.sprite, remoteTint);
        }
    }
}
