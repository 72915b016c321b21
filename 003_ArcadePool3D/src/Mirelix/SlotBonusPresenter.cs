/*
 * Drives the slot's win and bonus presentation. It places hit and coin effects on the first
 * winning line, swaps the background sprite while bonus games run, and plays announcement badges
 * through a queue. Handlers subscribed in OnEnable turn slot and bonus-controller events into
 * queued banners. RunBannerQueue plays each entry through ShowBadgesSequential one at a time.
 * While a banner or its pre-show wait is up, its object is stored in slot.ActivityObject and in
 * bannerCurrent, so OnDisable can clear and destroy it. Subscriptions are made in OnEnable and
 * removed in OnDisable, and the queue survives a disable and resumes on enable.
 */
using System.Collections;
using System.Collections.Generic;
using FenmeLia.Shared.Views;
using UnityEngine;
using Mirelix;

namespace Mirelix
{
    [DisallowMultipleComponent]
    public class SlotBonusPresenter : MonoBehaviour
    {
        // ---- バナー再生キュー ----
        // バナーが連続で発火しても重ならないよう、ShowBadgesSequential を Queue 化して直列実行する。
        private readonly Queue<KeyValuePair<string, GameObject[]>> bannerQueue = new Queue<KeyValuePair<string, GameObject[]>>();
        /// <summary>
        /// True from the moment RunBannerQueue starts until its queue empties or OnDisable stops
        /// it. EnqueueBanner and OnEnable use it to avoid starting a second runner.
        /// </summary>
        private bool bannerRunning;
        // 表示中のバナー (または溜め用ブロッカー)。非アクティブ化で中断された時に片付ける。
        private GameObject bannerCurrent;
        /// <summary>
        /// Also used for coin effects, so both kinds of effect live for the same time.
        /// </summary>
        [Tooltip("Seconds before a spawned hit effect is destroyed.")]
        public float effectLifeSeconds = 1.2f;
        /// <summary>
        /// Caps hit effects per win; symbols past this count on the winning line get none.
        /// </summary>
        [Min(1)]
        public int maxHitEffects = 3;
        [Tooltip("World offset added to each hit effect (e.g. nudge up).")]
        public Vector3 effectOffset = Vector3.zero;

        [Header("References")]
        [SerializeField] private SlotController slot;
        [SerializeField] private SlotBonusController bonus;

        [Header("Background swap (確変 / bonus)")]
        [Tooltip("Slot background SpriteRenderer (e.g. SlotBkg_AR). Swapped to the glow sprite while free games / bonus run.")]
        [SerializeField] private SpriteRenderer bonusBackground;
        [Tooltip("Normal background sprite. Auto-captured from bonusBackground at Awake if left empty.")]
        [SerializeField] private Sprite normalBackground;
        [Tooltip("Background sprite shown while free games / bonus run (e.g. BKG_Glow).")]
        [SerializeField] private Sprite glowBackground;
        /// <summary>
        /// The delegate instance is kept so OnDisable removes exactly the listener that OnEnable
        /// added.
        /// </summary>
        private UnityEngine.Events.UnityAction bgEndListener;

        [Header("Hit effects (placed on the winning symbols)")]
        [SerializeField] private GameObject hitEffect;
        [SerializeField] private GameObject bigHitEffect;

        [Header("Coin FX by win symbol (placed WITH the hit effect)")]
        [Tooltip("K (and higher, e.g. Seven) -> coinFx03 ; Q -> coinFx02 ; J and below -> coinFx01.")]
        [SerializeField] private GameObject coinFx03;
        [SerializeField] private GameObject coinFx02;
        [SerializeField] private GameObject coinFx01;
        /// <summary>
        /// Indices into slot.slotIcons, resolved once by sprite name; -1 means not resolved or not
        /// found.
        /// </summary>
        private int idK = -1, idQ = -1, idSeven = -1;

        [Header("「役を見せる」溜め (当選を見てからバナーを出すまでの秒数 = pre-show)")]
        [Tooltip("ビッグボーナス: 3つ揃いを見せてからバナー＆音を出すまでの溜め秒数。0 = 即時。")]
        [Min(0f)]
        public float bigBonusPreSeconds = 1f;
        [Tooltip("スピンボーナス: 当選を見せてからバナー＆音を出すまでの溜め秒数。0 = 即時。")]
        [Min(0f)]
        public float spinBonusPreSeconds = 1f;
        [Tooltip("ジャックポット(チャンス / 当選): 当選を見せてからバナー＆音を出すまでの溜め秒数。0 = 即時。")]
        [Min(0f)]
        public float jackpotPreSeconds = 1f;

        [Header("Banner display time per type (各役の表示時間 = End イベント発火タイミング)")]
        [Tooltip("ビッグボーナス バナーが画面に残る秒数。経過後に BannerEnd(\"BigBonus\") → BigBonusEnd キューが発火し次状態へ。")]
        [Min(0f)]
        public float bigBonusShowSeconds = 2.5f;
        [Tooltip("スピンボーナス バナーが画面に残る秒数。経過後に BannerEnd(\"SpinBonus\") → SpinBonusEnd キューが発火。")]
        [Min(0f)]
        public float spinBonusShowSeconds = 2.5f;
        [Tooltip("ジャックポット(チャンス / 当選) バナーが画面に残る秒数。経過後に JackpotChanceEnd / JackpotWonEnd が発火。")]
        [Min(0f)]
        public float jackpotShowSeconds = 2.5f;

        [Tooltip("ON = ボーナス当選の直後(EndWinCalc / BonusRoundStarted)にバッジ＆確定音を出す。OFF = 旧来どおりコイン表示が終わったフリーゲーム開始時(StartFreeGames)に出す。")]
        public bool showBadgeAtWin = true;

        [Header("Announce badge prefabs (表示時間は下の per-type show seconds、表示中は次状態をブロック)")]
        [Tooltip("Optional parent override for the spawned badge. If empty, badges are instantiated directly under GameCanvas.")]
        [SerializeField] private Transform badgeAnchor;
        [SerializeField] private GameObject bigBonusBadge;        // -> BigBonus
        [SerializeField] private GameObject bonusGamex10Badge;    // -> BigBonus
        [SerializeField] private GameObject spinBonusBadge;       // -> SpinBonus
        [SerializeField] private GameObject bonusGamex5Badge;     // -> SpinBonus
        [SerializeField] private GameObject jackpotChanceBadge;   // -> JackpotChance
        [SerializeField] private GameObject jackpotBadge;         // -> JackpotWon

        [Header("Debug")]
        public bool logEvents;
        private int pendingBonus = 0; // 0 = none, 1 = spin bonus, 2 = big bonus
        private UnityEngine.Events.UnityAction startFreeGamesListener;

        /// <summary>
        /// Both events carry the banner key: "BigBonus", "SpinBonus", "JackpotChance" or
        /// "JackpotWon".
        /// </summary>
        public event System.Action<string> BannerBegin;
        public event System.Action<string> BannerEnd;

        /// <summary>
        /// Fires when a BonusGamex10 / BonusGamex5 badge is shown (the 確変 phase, after
        /// the instant bonus result).
        /// </summary>
        public event System.Action BonusGamesBadgeShown;

        // ---- handlers ----

        private void OnBonusRoundStarted(bool isBig)
        {
            // A second start before the badges are shown overwrites the first, so only the latest
            // bonus kind is announced.
            pendingBonus = isBig ? 2 : 1;
            // ON: 当選直後にバッジ演出を出す。
            // OFF: 次のフリーゲーム開始時に出す。
            if (showBadgeAtWin) ShowPendingBadges();
        }

        private void OnStartFreeGames()
        {
            // ON: バッジは当選直後に出しているので、ここは no-op。
            // OFF: ここで出す。
            if (showBadgeAtWin) return;
            ShowPendingBadges();
        }

        private void ShowPendingBadges()
        {
            // Nothing is pending, so a call at both win and free-games start cannot announce
            // twice.
            if (pendingBonus == 0) return;
            int p = pendingBonus;
            // Cleared before enqueueing so the same pending bonus is queued at most once.
            pendingBonus = 0;
            // Each bonus kind queues two prefabs under one key; the second one, x10 or x5, also
            // triggers the glow background.
            if (p == 2) EnqueueBanner("BigBonus", bigBonusBadge, bonusGamex10Badge);
            else EnqueueBanner("SpinBonus", spinBonusBadge, bonusGamex5Badge);
        }

        private void EnqueueBanner(string key, params GameObject[] prefabs)
        {
            // The params array is stored as-is. A call with no prefabs still queues a key, whose
            // banner then fires only its events.
            bannerQueue.Enqueue(new KeyValuePair<string, GameObject[]>(key, prefabs));
            // If a runner is already active, the new item simply waits its turn in the queue.
            if (!bannerRunning) StartCoroutine(RunBannerQueue());
        }

        private IEnumerator RunBannerQueue()
        {
            bannerRunning = true;
            while (bannerQueue.Count > 0)
            {
                // Peek rather than Dequeue, so the item remains queued while it plays.
                var item = bannerQueue.Peek();
                // Waiting on the nested coroutine makes banners run strictly one after another.
                // The item is dequeued only after its BannerEnd, so a banner cut off by a disable
                // plays again when the queue restarts on enable.
                yield return StartCoroutine(ShowBadgesSequential(item.Key, item.Value));
                bannerQueue.Dequeue();
            }
            // Reached only when the queue is empty; a StopAllCoroutines in OnDisable skips this,
            // which is why OnDisable resets the flag itself.
            bannerRunning = false;
        }

        // ---- background swap (确変 / bonus) ----

        private void OnBonusBgStart()
        {
            // Both references must be set; otherwise the sprite is left unchanged.
            if (bonusBackground != null && glowBackground != null) bonusBackground.sprite = glowBackground;
            if (logEvents) Debug.Log("[BonusFX] background -> glow");
        }

        private void OnBonusBgEnd()
        {
            // Restores the sprite captured in Awake or set in the inspector. It runs on
            // EndFreeGamesEvent, not when a banner ends.
            if (bonusBackground != null && normalBackground != null) bonusBackground.sprite = normalBackground;
            if (logEvents) Debug.Log("[BonusFX] background -> normal");
        }

        // ---- jackpot announce ----

        private void OnJackpotChance()
        {
            // Jackpot banners share the queue with bonus banners, so they wait behind any banner
            // already playing.
            EnqueueBanner("JackpotChance", jackpotChanceBadge);
        }

        private void OnJackpotWon()
        {
            EnqueueBanner("JackpotWon", jackpotBadge);
        }

        // ---- announce badges ----

        // バナー表示秒数 (Inspector で per-type に調整可)。
        // 各表示コルーチン末尾の WaitForSeconds に (per-type show seconds) を使う。
        private float ShowSecondsFor(string key)
        {
            // Keys not listed, including "BigBonus", fall to the big-bonus timing.
            switch (key)
            {
                case "SpinBonus": return spinBonusShowSeconds;
                case "JackpotChance":
                case "JackpotWon": return jackpotShowSeconds;
                default: return bigBonusShowSeconds;
            }
        }

        // バナーを出すまでの溜め秒数 (per-type)。
        private float PreShowSecondsFor(string key)
        {
            switch (key)
            {
                case "SpinBonus": return spinBonusPreSeconds;
                case "JackpotChance":
                case "JackpotWon": return jackpotPreSeconds;
                default: return bigBonusPreSeconds;
            }
        }

        /// <summary>
        /// For BigBonus with pre 1s and show 2.5s, a 1s blocker is followed by bigBonusBadge for
        /// 2.5s, then bonusGamex10Badge for 2.5s: 6s in all before BannerEnd. A null prefab is
        /// skipped with no wait.
        /// </summary>
        private IEnumerator ShowBadgesSequential(string key, params GameObject[] prefabs)
        {
            // With no slot there is nothing to block, so the banner ends silently: neither
            // BannerBegin nor BannerEnd fires, and RunBannerQueue still dequeues it.
            if (slot == null) yield break;
            float preSeconds = PreShowSecondsFor(key);
            float showSeconds = ShowSecondsFor(key);
            // Holds whichever object currently blocks the slot, so it can be destroyed when
            // replaced or at the end.
            GameObject current = null;
            // With a pre-show of 0 no blocker is made, and the badge appears on the same frame.
            if (preSeconds > 0f)
            {
                // 溜めの間も次状態をブロックするための空オブジェクト。
                current = new GameObject("BannerPreShowBlocker");
                bannerCurrent = current;
                // Blocking starts before the wait, so the winning symbols stay visible without the
                // slot moving on.
                slot.ActivityObject = current;
                yield return new WaitForSeconds(preSeconds);
            }
            // Fires only after the pre-show wait. A banner replayed after a disable fires it
            // again.
            BannerBegin?.Invoke(key);
            if (logEvents) Debug.Log("[BonusFX] banner begin: " + key + " (pre " + preSeconds + "s, show " + showSeconds + "s)");
            foreach (var prefab in prefabs)
            {
                if (prefab == null) continue;
                // Parent order: badgeAnchor, then the cached GameCanvas, then the scene root.
                Transform parent = badgeAnchor ? badgeAnchor : FindGameCanvas();
                // With a parent, worldPositionStays is false, so the prefab keeps its local layout
                // under that parent.
                var go = parent ? Instantiate(prefab, parent, false) : Instantiate(prefab);
                // バナー表示中は ActivityObject で次状態をブロックする。
                slot.ActivityObject = go;
                // The new badge is assigned to ActivityObject before the previous object is
                // destroyed, so the slot stays blocked across the swap.
                var prev = current;
                current = go;
                bannerCurrent = go;
                if (prev) Destroy(prev);
                if (logEvents) Debug.Log("[BonusFX] badge prefab: " + prefab.name);
                // The x10/x5 badge is the BonusGame phase beginning -> background -> glow.
                if (prefab == bonusGamex10Badge || prefab == bonusGamex5Badge)
                {
                    BonusGamesBadgeShown?.Invoke();
                    OnBonusBgStart();
                    if (logEvents) Debug.Log("[BonusFX] bonus-games badge shown -> BonusGame cue + bg glow");
                }
                // Each non-null prefab gets the full show time, so the total display time grows
                // with the prefab count.
                yield return new WaitForSeconds(showSeconds);
            }
            // Only the last object remains; earlier ones were destroyed as they were replaced.
            if (current) Destroy(current);
            // Clearing ActivityObject releases the slot, and BannerEnd is raised only after that.
            slot.ActivityObject = null;
            bannerCurrent = null;
            BannerEnd?.Invoke(key);
            if (logEvents) Debug.Log("[BonusFX] banner end: " + key);
        }

        // ....... win FX on the 3 winning symbols ........

        private void OnAnyWin()
        {
            // Without a win controller there are no lines to read, so no effects play at all.
            if (slot == null || slot.winController == null) return;
            // Resolved lazily here because slotIcons may not be ready at Awake or enable time.
            ResolveCoinIds();
            // The big hit prefab is chosen by the bonus controller's per-spin flag; with no bonus
            // controller it is always the normal one.
            bool isBig = bonus != null && bonus.BigHitThisSpin;
            GameObject hitPrefab = isBig ? bigHitEffect : hitEffect;
            var wins = slot.winController.GetWinLines();
            if (wins == null || wins.Count == 0) return;
            // Only the first win line is decorated, even when several lines win.
            var winLine = wins[0];
            if (winLine == null || winLine.win == null || winLine.win.Symbols == null) return;
            int placed = 0;
            foreach (var symbol in winLine.win.Symbols)
            {
                if (symbol == null) continue;
                if (placed >= maxHitEffects) break;
                PlayFx(hitPrefab, symbol.transform.position + effectOffset);
                placed++;
            }
            // The coin tier comes from the first symbol ID of that line, or -1 when there are no
            // IDs.
            int id = (winLine.win.SymbolsIDs != null && winLine.win.SymbolsIDs.Count > 0) ? winLine.win.SymbolsIDs[0] : -1;
            // The coin effect plays even when no hit effect was placed.
            PlayCoinFx(CoinFxFor(id));
            if (logEvents) Debug.Log($"[BonusFX] hit fx x{placed} + coin fx (winSym id {id}, {(isBig ? "big" : "normal")})");
        }

        private void PlayFx(GameObject prefab, Vector3 pos)
        {
            // A null prefab is skipped quietly, so an empty inspector slot disables that effect.
            if (prefab == null) return;
            // 演出が無効なら何も出さない。
            if (!FeedbackGate.IsEnabled) return;
            var go = Instantiate(prefab, pos, Quaternion.identity);
            // Passing true includes inactive children, so every particle system in the prefab is
            // started.
            foreach (var ps in go.GetComponentsInChildren<ParticleSystem>(true)) ps.Play();
            // The effect is destroyed after effectLifeSeconds whether or not its particles have
            // finished.
            Destroy(go, effectLifeSeconds);
        }

        private void PlayCoinFx(GameObject prefab)
        {
            if (prefab == null) return;
            if (!FeedbackGate.IsEnabled) return;
            Transform parent = FindGameCanvas();
            // The coin effect is placed by its own layout under the canvas, not at the symbols'
            // position.
            var go = parent ? Instantiate(prefab, parent, false) : Instantiate(prefab);
            foreach (var ps in go.GetComponentsInChildren<ParticleSystem>(true)) ps.Play();
            Destroy(go, effectLifeSeconds);
        }

        /// <summary>
        /// With idK 5, idQ 4 and idSeven 7, ID 7 gives coinFx03, ID 4 gives coinFx02 and ID 2 gives
        /// coinFx01.
        /// </summary>
        private GameObject CoinFxFor(int symId)
        {
            // The symId >= 0 guard stops an unknown ID of -1 from matching an unresolved -1 index.
            if (symId >= 0 && (symId == idK || symId == idSeven)) return coinFx03; // K or Seven
            if (symId >= 0 && symId == idQ) return coinFx02;
            return coinFx01; // J and below, or unknown
        }

        private void ResolveCoinIds()
        {
            // If slotIcons is still null, the flag stays false and resolution is retried on the
            // next win.
            if (coinIdsResolved || slot == null || slot.slotIcons == null) return;
            idK = IconId("K"); idQ = IconId("Q"); idSeven = IconId("Seven");
            coinIdsResolved = true;
        }

        /// <summary>
        /// Returns the index of the first icon whose sprite name matches exactly, skipping null
        /// entries.
        /// </summary>
        private int IconId(string spriteName)
        {
            var icons = slot.slotIcons;
            if (icons == null) return -1;
            for (int i = 0; i < icons.Length; i++)
            {
                if (icons[i] == null || icons[i].iconSprite == null) continue;
                if (icons[i].iconSprite.name == spriteName) return i;
            }
            return -1;
        }

        /// <summary>
        /// Set once the three IDs have been looked up; names missing then stay -1 for good.
        /// </summary>
        private bool coinIdsResolved;

        private Transform gameCanvas;
        /// <summary>
        /// Caches the GameCanvas transform after the first successful Find; while none is found,
        /// each call searches the scene again.
        /// </summary>
        private Transform FindGameCanvas()
        {
            // Unity's null check is also true for a destroyed transform, so the search runs again
            // after the canvas goes away.
            if (gameCanvas == null)
            {
                var go = GameObject.Find("GameCanvas");
                if (go != null) gameCanvas = go.transform;
            }
            return gameCanvas;
        }

        private void Awake()
        {
            // Missing references fall back to components on the same GameObject; OnEnable repeats
            // this, because it can run before a later Awake sets them.
            if (!slot) slot = GetComponent<SlotController>();
            if (!bonus) bonus = GetComponent<SlotBonusController>();
            // Fallback only if the inspector wasn't set: capture the art's normal background.
            if (normalBackground == null && bonusBackground != null) normalBackground = bonusBackground.sprite;
        }

        /// <summary>
        /// Subscribes handlers and restarts any banner queue left when the component was disabled.
        /// </summary>
        private void OnEnable()
        {
            if (!slot) slot = GetComponent<SlotController>();
            if (!bonus) bonus = GetComponent<SlotBonusController>();
            if (slot != null)
            {
                slot.AnyWinEvent += OnAnyWin;
                // Pending badges are shown at free-games start when showBadgeAtWin is off.
                if (slot.StartFreeGamesEvent != null)
                {
                    // A fresh delegate is created and stored on each enable, so the matching
                    // RemoveListener in OnDisable finds it.
                    startFreeGamesListener = new UnityEngine.Events.UnityAction(OnStartFreeGames);
                    slot.StartFreeGamesEvent.AddListener(startFreeGamesListener);
                }
                // Glow off when the bonus/free-game set ends -> back to normal play.
                if (slot.EndFreeGamesEvent != null)
                {
                    bgEndListener = new UnityEngine.Events.UnityAction(OnBonusBgEnd);
                    slot.EndFreeGamesEvent.AddListener(bgEndListener);
                }
            }
            if (bonus != null)
            {
                bonus.BonusRoundStarted += OnBonusRoundStarted;
                bonus.JackpotChanceStarted += OnJackpotChance;
                bonus.JackpotWon += OnJackpotWon;
            }
            // Resume any banners still queued when the component was disabled.
            if (!bannerRunning && bannerQueue.Count > 0) StartCoroutine(RunBannerQueue());
        }

        private void OnDisable()
        {
            if (slot != null)
            {
                slot.AnyWinEvent -= OnAnyWin;
                if (slot.StartFreeGamesEvent != null && startFreeGamesListener != null)
                    slot.StartFreeGamesEvent.RemoveListener(startFreeGamesListener);
                if (slot.EndFreeGamesEvent != null && bgEndListener != null)
                    slot.EndFreeGamesEvent.RemoveListener(bgEndListener);
            }
            if (bonus != null)
            {
                bonus.BonusRoundStarted -= OnBonusRoundStarted;
                bonus.JackpotChanceStarted -= OnJackpotChance;
                bonus.JackpotWon -= OnJackpotWon;
            }
            // Deactivation stops the banner coroutines, so a disable of any kind stops them here; the
            // running banner is cleaned up and the queue restarts with it on enable.
            if (bannerRunning)
            {
                // This stops any running effect coroutine on this component, not only the banner
                // ones.
                StopAllCoroutines();
                bannerRunning = false;
                if (bannerCurrent != null)
                {
                    // Clears ActivityObject only if it still points at this banner, leaving a
                    // blocker set by other code untouched.
                    if (slot != null && slot.ActivityObject == bannerCurrent) slot.ActivityObject = null;
                    Destroy(bannerCurrent);
                    bannerCurrent = null;
                }
            }
        }
    }
}
