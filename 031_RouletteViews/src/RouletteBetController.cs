/*
 * Runs the local player's betting on a 3D roulette table. It binds to a game session, either
 * passed to Bind or taken from a RouletteGame it waits for, and turns colliders on the table cloth
 * into bet spots. It also builds or reuses an overlay HUD: balance, bet total, timer bar, chip
 * selector, clear and spin buttons, and phase badges. Phase events from the session's event bus
 * open and close betting and reset per-round state; at payout they highlight winning spots and
 * slide chip markers off the table. A spot click places a bet of the selected chip amount through
 * the session and records it by (bet type, target) key, so CLEAR can undo it. Update refreshes the
 * balance, ticks the timer bar, and every 0.4 s mirrors other players' bets as tinted chip stacks
 * while betting or spinning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.Feedbacks;
using Roulette.Adapters;
using Roulette.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Roulette.Views
{
    /// <summary>
    /// 自前のベッティングUI + ベットスポット配線。
    /// テーブルのスポットを押して、選択中のチップ額で賭ける。
    /// 表示は <see cref="IRouletteSessionView"/> から購読する。
    /// RouletteGame が見つからない場合はスクリプトを無効化する。
    /// </summary>
    public sealed class RouletteBetController : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // ランタイム状態
        // ------------------------------------------------------------------

        RouletteGame     game;
        /// <summary>
        /// Initialize assigns session, input and view to the same session object under three
        /// interfaces; input and view are used as readiness checks and for phase and balance reads,
        /// while bets go through session.
        /// </summary>
        IGameSession     session;
        /// <summary>
        /// Null until Initialize runs, which blocks the clear, spin and spot-click handlers before
        /// binding.
        /// </summary>
        IRouletteSessionInput input;
        /// <summary>
        /// Read for PhaseName, MyChips, Players, WinningNumber and MyRoundDelta; every reader
        /// checks for null first.
        /// </summary>
        IRouletteSessionView view;
        /// <summary>
        /// Taken from the session in Initialize; when it is null no phase events are subscribed,
        /// and the UI only follows the phase read at bind time.
        /// </summary>
        RouletteEventBus bus;

        // ベットチップの額面。
        static readonly int[] ChipAmounts = { 1, 5, 10, 25, 50 };
        /// <summary>
        /// Holds only the denominations whose sprite was found in Resources, so ChipSprite returns
        /// null for the others and callers fall back to the generated disc tinted by ChipColor.
        /// </summary>
        readonly Dictionary<int, Sprite> chipSprites = new Dictionary<int, Sprite>();
        /// <summary>
        /// Event-bus subscriptions made once in Initialize and disposed in OnDestroy.
        /// </summary>
        readonly List<IDisposable> subs = new List<IDisposable>();

        /// <summary>
        /// The chip amount a spot click stakes; the default 5 is one of ChipAmounts, so the first
        /// SelectChip call enlarges a real button.
        /// </summary>
        int activeAmount = 5;
        /// <summary>
        /// True while this client may place bets; set by BettingBegin, cleared by BettingEnd,
        /// SpinningBegin, PayoutBegin and by pressing SPIN.
        /// </summary>
        bool bettingOpen;
        /// <summary>
        /// Set by SPIN and cleared only by BettingBegin; while set, spot clicks, CLEAR and SPIN are
        /// all ignored, even if the view still reports the betting phase.
        /// </summary>
        bool betsCommitted;

        // (BetTypeCode, Target) → クリックで配置した合計（CLEAR で UndoBet するため）
        readonly Dictionary<(int, int), int> staked = new Dictionary<(int, int), int>();
        /// <summary>
        /// One spot per (bet type, target) key; AddSpot overwrites on a duplicate key, so the last
        /// wired collider wins. Remote markers and win highlights are looked up here.
        /// </summary>
        readonly Dictionary<(int, int), RouletteBetSpot> spotsByKey = new Dictionary<(int, int), RouletteBetSpot>();
        /// <summary>
        /// Local markers grouped by bet key so the payout animation can decide per bet whether its
        /// chips won; the same objects are also in chipMarkers.
        /// </summary>
        readonly Dictionary<(int, int), List<GameObject>> markersByKey = new Dictionary<(int, int), List<GameObject>>();
        /// <summary>
        /// Markers drawn for other players' bets, per key, replaced as a whole whenever that key's
        /// total changes.
        /// </summary>
        readonly Dictionary<(int, int), List<GameObject>> remoteMarkersByKey = new Dictionary<(int, int), List<GameObject>>();
        /// <summary>
        /// Total each remote key was last drawn for; SyncRemoteMarkers compares against it to skip
        /// unchanged keys and drop vanished ones.
        /// </summary>
        readonly Dictionary<(int, int), int> remoteRenderedAmounts = new Dictionary<(int, int), int>();
        /// <summary>
        /// Reused on every poll to sum other players' bets per key without building a new
        /// dictionary each time.
        /// </summary>
        readonly Dictionary<(int, int), int> remoteTotalsScratch = new Dictionary<(int, int), int>();
        /// <summary>
        /// Largest first, so CreateRemoteMarkers breaks a total into chips greedily.
        /// </summary>
        static readonly int[] RemoteChipDenoms = { 50, 25, 10, 5, 1 };
        static readonly Color RemoteChipTint = new Color(0.65f, 0.72f, 0.95f, 0.95f);
        /// <summary>
        /// Chip selector buttons by denomination; SelectChip scales the selected one up.
        /// </summary>
        readonly Dictionary<int, Button> chipButtons = new Dictionary<int, Button>();
        /// <summary>
        /// Owned here: Bind is called on every (re)bind and Update is ticked from this component's
        /// Update.
        /// </summary>
        readonly RouletteTimerBarController timerBar = new RouletteTimerBarController();
        /// <summary>
        /// Every local marker in placement order; its count gives each new marker's name suffix,
        /// sorting order and stack height.
        /// </summary>
        readonly List<GameObject> chipMarkers = new List<GameObject>();
        /// <summary>
        /// Frame of the last accepted click; a second click in the same frame is dropped, so one
        /// input cannot place two bets.
        /// </summary>
        int  lastAcceptedBetFrame = -1;
        /// <summary>
        /// Starts at int.MinValue so the first Update always writes the balance, even when it is 0.
        /// </summary>
        int  lastRenderedChips = int.MinValue;
        /// <summary>
        /// Sum of this client's clicked amounts this round, shown as the bet total; CLEAR and
        /// BettingBegin reset it.
        /// </summary>
        int  localTotal;
        /// <summary>
        /// Starts at 0, so the first Update with a view polls remote bets at once; afterwards it
        /// counts down from 0.4 s.
        /// </summary>
        float remotePollTimer;

        // 残高・ベット合計・フェーズのラベル（既存パネルがあれば解決、無ければ生成）。
        TMP_Text phaseText;
        TMP_Text balanceText;
        TMP_Text betTotalText;
        TMP_Text timerLabel;
        Image    timerFill;
        GameObject timerBarRoot;
        /// <summary>
        /// Kept so OnLocaleChanged can find the title labels again on either a built or a reused
        /// panel.
        /// </summary>
        RectTransform balancePanelRect;

        // 自前のベット操作UI（既存オブジェクトがあれば解決、無ければ生成）。
        GameObject chipSelectorRoot;
        /// <summary>
        /// The chip selector, CLEAR and SPIN objects are always shown and hidden together by phase.
        /// </summary>
        GameObject clearButtonGo;
        GameObject spinButtonGo;

        /// <summary>
        /// Assigned in the Inspector; a missing prefab with no matching child on the canvas leaves
        /// that badge null, and every badge use checks for null.
        /// </summary>
        [Header("Phase / result badges (Assets/FenmeLia/Roulette/Prefab/)")]
        [SerializeField] GameObject betTimeBadgePrefab;
        [SerializeField] GameObject startBadgePrefab;
        [SerializeField] GameObject winBadgePrefab;
        [SerializeField] GameObject loseBadgePrefab;
        [SerializeField] GameObject waitingBadgePrefab;
        /// <summary>
        /// Badge instances, either found by name under the canvas or created inactive from the
        /// prefabs.
        /// </summary>
        GameObject betTimeBadge;
        GameObject startBadge;
        GameObject winBadge;
        GameObject loseBadge;
        GameObject waitingBadge;

        /// <summary>
        /// Shared by local and remote markers; with the generated disc at 100 pixels per unit, a
        /// chip is about 0.23 world units across.
        /// </summary>
        const float ChipMarkerBaseScale = 0.18f;
        /// <summary>
        /// Seconds the winning cells blink at payout.
        /// </summary>
        const float WinHighlightDuration = 2.4f;

        /// <summary>
        /// Handle of the running blink, so ClearWinHighlights can stop it before the next round or
        /// a new highlight.
        /// </summary>
        Coroutine blinkRoutine;
        /// <summary>
        /// Mesh renderers of winning spots; AddSpot disables them, and they are only switched on
        /// while blinking.
        /// </summary>
        readonly List<MeshRenderer> winningCells = new List<MeshRenderer>();

        /// <summary>
        /// A scene-root transform created on first use, parenting both local and remote chip
        /// markers in world space.
        /// </summary>
        Transform markerRoot;
        Sprite discSprite;
        Sprite rectSprite;
        /// <summary>
        /// Makes the one-time setup run once; a later bind only swaps the session and rebinds the
        /// timer bar.
        /// </summary>
        bool initialized;

        // ------------------------------------------------------------------
        // ユーティリティ
        // ------------------------------------------------------------------

        static Color ChipColor(int amount)
        {
            // Fallback tint for chips whose sprite is missing; 1, 5, 10 and 25 each get their own
            // colour, and any other amount, 50 included, gets the default.
            switch (amount)
            {
                case 1:  return new Color(0.92f, 0.92f, 0.95f);
                case 5:  return new Color(0.80f, 0.16f, 0.16f);
                case 10: return new Color(0.13f, 0.40f, 0.78f);
                case 25: return new Color(0.13f, 0.55f, 0.27f);
                default: return new Color(0.90f, 0.50f, 0.12f);
            }
        }

        /// <summary>
        /// Null when no sprite was loaded for this amount.
        /// </summary>
        Sprite ChipSprite(int amount)
        {
            return chipSprites.TryGetValue(amount, out var s) ? s : null;
        }

        /// <summary>
        /// Loads one sprite per chip amount; the Resources path is built from the amount, so 25
        /// loads "Chips/chip25".
        /// </summary>
        void LoadChipSprites()
        {
            foreach (var amount in ChipAmounts)
            {
                var sprite = Resources.Load<Sprite>($"Chips/chip{amount}");
                if (sprite != null) chipSprites[amount] = sprite;
            }
        }

        // ------------------------------------------------------------------
        // 初期化
        // ------------------------------------------------------------------

        void Start()
        {
            // When Bind already ran before Start, the search for RouletteGame is skipped.
            if (initialized) return;
            StartCoroutine(BindWhenReady());
        }

        /// <summary>Binds directly to the given adapter session.</summary>
        public void Bind(IGameSession gameSession) => Initialize(gameSession);

        /// <summary>
        /// Polls each frame for a RouletteGame that has a session, since at play start the game or
        /// its session may not yet exist.
        /// </summary>
        IEnumerator BindWhenReady()
        {
            // 再生開始直後は RouletteGame やそのセッションがまだ無い場合があるため、最大120フレーム待つ。
            game = FindFirstObjectByType<RouletteGame>();
            // Stops as soon as both exist, or after 120 frames; the search is repeated only while
            // no game has been found.
            for (var i = 0; i < 120 && (game == null || game.Session == null); i++)
            {
                if (game == null) game = FindFirstObjectByType<RouletteGame>();
                yield return null;
            }
            if (game == null || game.Session == null)
            {
                Debug.LogWarning("[RouletteBetController] RouletteGame not found; betting UI disabled.");
                // Disabling the component stops Update, so no HUD is built and nothing polls.
                enabled = false;
                yield break;
            }
            Initialize(game.Session);
        }

        /// <summary>
        /// Stores the session under its three roles, then on the first call builds everything:
        /// sprites, raycasting, bet spots, HUD pieces and event subscriptions. Later calls only
        /// update the session and event-bus fields and rebind the timer bar. A null session is
        /// ignored and leaves the current state.
        /// </summary>
        void Initialize(IGameSession gameSession)
        {
            if (gameSession == null) return;
            session = gameSession;
            input = gameSession;
            view = gameSession;
            bus = gameSession.EventBus;

            // On a rebind the event subscriptions stay on the bus from the first bind; the timer
            // bar is the only view given the new session.
            if (initialized)
            {
                timerBar.Bind(session, timerBarRoot, timerFill, timerLabel);
                return;
            }
            initialized = true;

            // The sprites must exist before the HUD is built: the timer bar uses rectSprite and
            // the chip buttons fall back to discSprite.
            discSprite = BuildDiscSprite();
            rectSprite = BuildRectSprite();
            LoadChipSprites();
            // Run before the HUD is built, so graphics created here are not switched off; the ones
            // this code builds set raycastTarget itself.
            EnsurePhysicsRaycaster();
            DisablePassiveGraphicRaycasts();
            // Wired before any HUD piece, since remote markers and win highlights look up
            // spotsByKey.
            BuildBetSpots();

            // Each HUD piece is reused when a child with its name already exists under the overlay
            // canvas, and built otherwise.
            var canvas = RouletteOverlayCanvas.Ensure();
            BuildOrBindBalancePanel(canvas);
            BuildOrBindTimerBar(canvas);
            BuildOrBindChipSelector(canvas);
            BuildOrBindControlButtons(canvas);
            BuildPhaseBadges(canvas);

            // Closing betting by event hides the controls with the pop animation; the other phases
            // go through their own handlers.
            if (bus != null)
            {
                subs.Add(bus.Subscribe<BettingBegin>(_ => OnBettingBegin()));
                subs.Add(bus.Subscribe<BettingEnd>(_ =>
                {
                    bettingOpen = false;
                    HideBettingControls();
                }));
                subs.Add(bus.Subscribe<SpinningBegin>(_ => OnSpinningBegin()));
                subs.Add(bus.Subscribe<PayoutBegin>(_ => OnPayoutBegin()));
                subs.Add(bus.Subscribe<IntermissionBegin>(_ => SetPhaseLabel(L10n.T("phase_next_round"))));
            }

            // Matches the controls to the phase already in progress when binding happens
            // mid-round, with no animation.
            bettingOpen = view?.PhaseName == "betting";
            if (bettingOpen)
            {
                // Shown at full scale at once, since BettingBegin for this round may already have
                // passed.
                foreach (var go in new[] { chipSelectorRoot, clearButtonGo, spinButtonGo })
                {
                    if (go != null)
                    {
                        go.SetActive(true);
                        go.transform.localScale = Vector3.one;
                    }
                }
            }
            else
            {
                // Scaled to zero before deactivating, so a later PopShow grows them from nothing.
                foreach (var go in new[] { chipSelectorRoot, clearButtonGo, spinButtonGo })
                {
                    if (go != null)
                    {
                        go.transform.localScale = Vector3.zero;
                        go.SetActive(false);
                    }
                }
            }
            // Applies the enlarged look to the default chip.
            SelectChip(activeAmount);
            UpdateBetText();
            SetPhaseLabel(PhaseToLabel(view?.PhaseName ?? ""));
            // OnDestroy removes this handler.
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
            Debug.Log("[RouletteBetController] Self-built HUD ready.");
        }

        // ------------------ Localization --------------------------------------

        void OnLocaleChanged(UnityEngine.Localization.Locale _)
        {
            // Re-apply static texts when the user switches language mid-session.
            if (balancePanelRect != null)
            {
                // Only texts found by their child names are refreshed; a reused panel or button
                // without those children is skipped.
                var balanceTitle = FindChildTMP(balancePanelRect, "BalanceTitle");
                if (balanceTitle != null) balanceTitle.text = L10n.T("label_balance");
                var betTitle = FindChildTMP(balancePanelRect, "BetTitle");
                if (betTitle != null) betTitle.text = L10n.T("label_bet");
            }
            if (clearButtonGo != null)
            {
                var t = FindChildTMP(clearButtonGo.transform, "Label");
                if (t != null) t.text = L10n.T("btn_clear");
            }
            if (spinButtonGo != null)
            {
                var t = FindChildTMP(spinButtonGo.transform, "Label");
                if (t != null) t.text = L10n.T("btn_spin");
            }
            // Phase label follows the current phase.
            SetPhaseLabel(PhaseToLabel(view?.PhaseName ?? ""));
        }

        /// <summary>
        /// Tears down in reverse of Initialize: locale handler, bus subscriptions, local chip
        /// markers and any win blink.
        /// </summary>
        void OnDestroy()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            // Entries may be null; they are skipped.
            for (var i = 0; i < subs.Count; i++) subs[i]?.Dispose();
            subs.Clear();
            ClearChipMarkers();
            ClearWinHighlights();
        }

        /// <summary>
        /// Runs every frame once enabled, doing only cheap work until a session is bound.
        /// </summary>
        void Update()
        {
            // The balance label is rewritten only when the value changes, formatted with group
            // separators such as 12,500.
            if (balanceText != null && view != null && view.MyChips != lastRenderedChips)
            {
                lastRenderedChips = view.MyChips;
                balanceText.text = lastRenderedChips.ToString("N0");
            }

            // Ticked every frame, whatever the phase.
            timerBar.Update();

            // Poll other players' bets while betting or spinning.
            if (view != null)
            {
                remotePollTimer -= Time.deltaTime;
                if (remotePollTimer <= 0f)
                {
                    // Polls at most every 0.4 s; the countdown keeps running in other phases, but
                    // only betting and spinning trigger a sync.
                    remotePollTimer = 0.4f;
                    var ph = view.PhaseName;
                    // Remote chips stay on the table through spinning; RevealAfterCameraReturn
                    // clears them at payout.
                    if (ph == "betting" || ph == "spinning")
                        SyncRemoteMarkers();
                }
            }
        }

        // ------------------------------------------------------------------
        // 残高バッジ
        // ------------------------------------------------------------------

        void BuildOrBindBalancePanel(Transform canvas)
        {
            // An existing panel is only searched for as a direct child of the canvas.
            var child = canvas.Find("RouletteBalancePanel");
            if (child != null)
            {
                BindBalancePanel(child);
                return;
            }
            BuildBalancePanel(canvas);
        }
        /// <summary>
        /// Binds labels by fixed child names; any that are missing stay null and their setters skip
        /// them.
        /// </summary>
        void BindBalancePanel(Transform panel)
        {
            // Null when the panel is not a RectTransform, which also turns off the title refresh
            // on a locale change.
            balancePanelRect = panel as RectTransform;
            phaseText = FindChildTMP(panel, "PhaseText");
            balanceText = FindChildTMP(panel, "BalanceValue");
            betTotalText = FindChildTMP(panel, "BetValue");
            var balanceTitle = FindChildTMP(panel, "BalanceTitle");
            if (balanceTitle != null) balanceTitle.text = L10n.T("label_balance");
            var betTitle = FindChildTMP(panel, "BetTitle");
            if (betTitle != null) betTitle.text = L10n.T("label_bet");
        }
        /// <summary>
        /// Returns null when the child is missing or has no TMP_Text.
        /// </summary>
        static TMP_Text FindChildTMP(Transform parent, string childName)
        {
            var t = parent.Find(childName);
            return t != null ? t.GetComponent<TMP_Text>() : null;
        }

        /// <summary>
        /// Builds a semi-transparent panel anchored top-left, 340 by 150, inset 24 from the corner,
        /// holding the phase line and the balance and bet rows.
        /// </summary>
        void BuildBalancePanel(Transform canvas)
        {
            var panelGo = new GameObject("RouletteBalancePanel", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            panelGo.transform.SetParent(canvas, false);
            var rt = (RectTransform)panelGo.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot     = new Vector2(0f, 1f);
            rt.sizeDelta = new Vector2(340f, 150f);
            rt.anchoredPosition = new Vector2(24f, -24f);
            balancePanelRect = rt;

            var bg = panelGo.GetComponent<Image>();
            bg.color = new Color(0f, 0f, 0f, 0.55f);
            // The background must not catch pointer rays, or clicks over it would miss the bet
            // spots behind.
            bg.raycastTarget = false;

            phaseText = MakeLabel(rt, "PhaseText", new Vector2(0.5f, 1f), new Vector2(0f, -10f), 28f, FontStyles.Bold, new Color(1f, 0.86f, 0.30f), new Vector2(320f, 40f));
            // Placeholder until Initialize sets the real phase label.
            phaseText.text = "—";

            var balanceTitle = MakeLabel(rt, "BalanceTitle", new Vector2(0f, 1f), new Vector2(16f, -56f), 16f, FontStyles.Normal, new Color(0.80f, 0.80f, 0.85f), new Vector2(120f, 24f));
            balanceTitle.alignment = TextAlignmentOptions.Left; balanceTitle.text = L10n.T("label_balance");

            balanceText = MakeLabel(rt, "BalanceValue", new Vector2(1f, 1f), new Vector2(-16f, -52f), 30f, FontStyles.Bold, Color.white, new Vector2(200f, 34f));
            // Starts at 0; Update overwrites it on the first frame that has a view.
            balanceText.alignment = TextAlignmentOptions.Right; balanceText.text = "0";

            var betTitleLbl = MakeLabel(rt, "BetTitle", new Vector2(0f, 1f), new Vector2(16f, -104f), 16f, FontStyles.Normal, new Color(0.80f, 0.80f, 0.85f), new Vector2(120f, 24f));
            betTitleLbl.alignment = TextAlignmentOptions.Left; betTitleLbl.text = L10n.T("label_bet");

            betTotalText = MakeLabel(rt, "BetValue", new Vector2(1f, 1f), new Vector2(-16f, -100f), 28f, FontStyles.Bold, new Color(0.40f, 0.95f, 1f), new Vector2(200f, 32f));
            betTotalText.alignment = TextAlignmentOptions.Right; betTotalText.text = "0";
        }

        /// <summary>
        /// Silently ignored when the phase label is missing.
        /// </summary>
        void SetPhaseLabel(string label) { if (phaseText != null) phaseText.text = label; }

        /// <summary>
        /// Any unknown phase name, including the empty string used when there is no view, maps to
        /// the waiting text.
        /// </summary>
        static string PhaseToLabel(string phase)
        {
            switch (phase)
            {
                case "betting":      return L10n.T("phase_place_bets");
                case "spinning":     return L10n.T("phase_spinning");
                case "payout":       return L10n.T("phase_payout");
                case "intermission": return L10n.T("phase_next_round");
                case "closed":       return L10n.T("phase_game_over");
                default: return L10n.T("phase_waiting");
            }
        }

        // ------------------------------------------------------------------
        // ベッティングタイマー
        // ------------------------------------------------------------------

        void BuildOrBindTimerBar(Transform canvas)
        {
            // Reused only when "RouletteTimerBar_Root" is a direct child of the canvas.
            var child = canvas.Find("RouletteTimerBar_Root");
            if (child != null)
            {
                BindTimerBar(child);
                return;
            }
            BuildTimerBar(canvas);
        }
        /// <summary>
        /// A reused bar must keep the "TimerBar/Fill" and "TimerLabel" paths; missing parts are
        /// passed to the timer bar as null.
        /// </summary>
        void BindTimerBar(Transform root)
        {
            timerBarRoot = root.gameObject;
            var fill = root.Find("TimerBar/Fill");
            timerFill = fill != null ? fill.GetComponent<Image>() : null;
            timerLabel = FindChildTMP(root, "TimerLabel");
            timerBar.Bind(session, timerBarRoot, timerFill, timerLabel);
        }

        /// <summary>
        /// Builds a dark strip centred at the top of the screen with an inner bar, a fill image and
        /// a label, then hands them to the timer bar.
        /// </summary>
        void BuildTimerBar(Transform parent)
        {
            var root = new GameObject("RouletteTimerBar_Root", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            root.transform.SetParent(parent, false);
            timerBarRoot = root;
            var rootRt = (RectTransform)root.transform;
            rootRt.anchorMin = rootRt.anchorMax = new Vector2(0.5f, 1f);
            rootRt.pivot = new Vector2(0.5f, 1f);
            // Strip 880 wide, inner bar 820 wide and 18 high, placed 7 below the strip's top.
            rootRt.sizeDelta = new Vector2(880f, 46f);
            rootRt.anchoredPosition = new Vector2(0f, -14f);

            var rootBg = root.GetComponent<Image>();
            rootBg.color = new Color(0f, 0f, 0f, 0.45f);
            rootBg.raycastTarget = false;

            var barBg = new GameObject("TimerBar", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            barBg.transform.SetParent(root.transform, false);
            var barRt = (RectTransform)barBg.transform;
            barRt.anchorMin = barRt.anchorMax = new Vector2(0.5f, 1f);
            barRt.pivot = new Vector2(0.5f, 1f);
            barRt.sizeDelta = new Vector2(820f, 18f);
            barRt.anchoredPosition = new Vector2(0f, -7f);
            var barImg = barBg.GetComponent<Image>();
            barImg.sprite = rectSprite;
            barImg.color = new Color(0.10f, 0.10f, 0.15f, 0.95f);
            barImg.raycastTarget = false;

            var fillGo = new GameObject("Fill", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            fillGo.transform.SetParent(barBg.transform, false);
            var fillRt = (RectTransform)fillGo.transform;
            fillRt.anchorMin = Vector2.zero;
            fillRt.anchorMax = Vector2.one;
            // The fill keeps a 4-unit inset inside the bar's background on every side.
            fillRt.offsetMin = new Vector2(4f, 4f);
            fillRt.offsetMax = new Vector2(-4f, -4f);
            timerFill = fillGo.GetComponent<Image>();
            timerFill.sprite = rectSprite;
            // A left-to-right horizontal fill image starting empty, so its length follows
            // fillAmount.
            timerFill.type = Image.Type.Filled;
            timerFill.fillMethod = Image.FillMethod.Horizontal;
            timerFill.fillOrigin = 0;
            timerFill.fillAmount = 0f;
            timerFill.raycastTarget = false;

            timerLabel = MakeLabel(rootRt, "TimerLabel", new Vector2(0.5f, 1f), new Vector2(0f, -24f), 15f, FontStyles.Bold, Color.white, new Vector2(260f, 24f));
            // Binds with whatever session is set; on the first Initialize it is already assigned.
            timerBar.Bind(session, timerBarRoot, timerFill, timerLabel);
        }

        // ------------------------------------------------------------------
        // BET CHIP セレクター
        // ------------------------------------------------------------------

        void BuildOrBindChipSelector(Transform canvas)
        {
            // Reused only when "RouletteChipSelector" is a direct child of the canvas.
            var child = canvas.Find("RouletteChipSelector");
            if (child != null)
            {
                BindChipSelector(child);
                return;
            }
            BuildChipSelector(canvas);
        }

        /// <summary>
        /// Expects buttons named Chip1 through Chip50 under the row; missing ones are skipped, so
        /// only found buttons can be selected or enlarged.
        /// </summary>
        void BindChipSelector(Transform row)
        {
            chipSelectorRoot = row.gameObject;
            // Cleared so no stale buttons from an earlier bind keep their entries.
            chipButtons.Clear();
            foreach (var amount in ChipAmounts)
            {
                var child = row.Find($"Chip{amount}");
                var btn = child != null ? child.GetComponent<Button>() : null;
                if (btn == null) continue;
                // Removes the existing listeners so each button calls SelectChip only once per
                // click.
                btn.onClick.RemoveAllListeners();
                var captured = amount;
                btn.onClick.AddListener(() => SelectChip(captured));
                chipButtons[amount] = btn;
            }
        }

        /// <summary>
        /// Lays the chips out in a bottom-centre row 74 apart; for five chips, startX = -(4 × 74) /
        /// 2 = -148, giving x = -148, -74, 0, 74, 148 inside a 370-wide row.
        /// </summary>
        void BuildChipSelector(Transform canvas)
        {
            var rowGo = new GameObject("RouletteChipSelector", typeof(RectTransform));
            rowGo.transform.SetParent(canvas, false);
            var row = (RectTransform)rowGo.transform;
            row.anchorMin = row.anchorMax = new Vector2(0.5f, 0f);
            row.pivot     = new Vector2(0.5f, 0f);
            row.sizeDelta = new Vector2(ChipAmounts.Length * 74f, 84f);
            row.anchoredPosition = new Vector2(0f, 20f);
            const float spacing = 74f;
            var startX = -((ChipAmounts.Length - 1) * spacing) * 0.5f;
            for (var i = 0; i < ChipAmounts.Length; i++)
            {
                var amount = ChipAmounts[i];
                var btn = BuildChipButton(row, amount, new Vector2(startX + i * spacing, 0f));
                chipButtons[amount] = btn;
            }
            chipSelectorRoot = rowGo;
        }

        Button BuildChipButton(Transform parent, int amount, Vector2 pos)
        {
            // The object name matches what BindChipSelector looks for, so a saved copy of this row
            // can be reused later.
            var go = new GameObject($"Chip{amount}", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(62f, 62f);
            rt.anchoredPosition = pos;

            var img = go.GetComponent<Image>();
            var chipSprite = ChipSprite(amount);
            // A loaded sprite keeps its own colours; otherwise the white disc takes the
            // denomination tint.
            if (chipSprite != null)
            {
                img.sprite = chipSprite;
                img.color = Color.white;
            }
            else
            {
                img.sprite = discSprite;
                img.color = ChipColor(amount);
            }

            var btn = go.GetComponent<Button>();
            btn.targetGraphic = img;
            // Copies the loop value so each listener keeps its own amount.
            var captured = amount;
            btn.onClick.AddListener(() => SelectChip(captured));
            return btn;
        }

        /// <summary>
        /// The amount is stored even when no button matches; each matching button is scaled to 1.22
        /// and all others reset to 1.
        /// </summary>
        void SelectChip(int amount)
        {
            activeAmount = amount;
            foreach (var kv in chipButtons)
            {
                if (kv.Value == null) continue;
                ((RectTransform)kv.Value.transform).localScale = Vector3.one * (kv.Key == amount ? 1.22f : 1f);
            }
        }

        // ------------------------------------------------------------------
        // CLEAR / DONE
        // ------------------------------------------------------------------

        void BuildOrBindControlButtons(Transform canvas)
        {
            // The pair is reused only when both buttons exist; otherwise both are built new.
            var clearChild = canvas.Find("BetClearButton");
            var spinChild = canvas.Find("BetSpinButton");
            if (clearChild != null && spinChild != null)
            {
                BindControlButtons(clearChild, spinChild);
                return;
            }
            BuildControlButtons(canvas);
        }

        void BindControlButtons(Transform clear, Transform spin)
        {
            clearButtonGo = clear.gameObject;
            spinButtonGo = spin.gameObject;
            RebindClick(clearButtonGo, OnClearClicked);
            RebindClick(spinButtonGo, OnDoneClicked);
            var clearLabel = FindChildTMP(clear, "Label");
            if (clearLabel != null) clearLabel.text = L10n.T("btn_clear");
            var spinLabel = FindChildTMP(spin, "Label");
            if (spinLabel != null) spinLabel.text = L10n.T("btn_spin");
        }

        /// <summary>
        /// Replaces all click listeners with one, and does nothing when the object has no Button.
        /// </summary>
        static void RebindClick(GameObject go, UnityEngine.Events.UnityAction onClick)
        {
            var btn = go.GetComponent<Button>();
            if (btn == null) return;
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(onClick);
        }

        void BuildControlButtons(Transform canvas)
        {
            // Both buttons are anchored bottom-right with a right pivot; SPIN spans x -190 to -30
            // and CLEAR -360 to -200, leaving a 10-unit gap between them, 70 above the bottom.
            clearButtonGo = MakeActionButton(canvas, "BetClearButton", L10n.T("btn_clear"),
                new Vector2(-200f, 70f), new Color(0.55f, 0.12f, 0.12f, 0.95f), OnClearClicked);
            spinButtonGo = MakeActionButton(canvas, "BetSpinButton", L10n.T("btn_spin"),
                new Vector2(-30f, 70f), new Color(0.12f, 0.50f, 0.20f, 0.95f), OnDoneClicked);
        }

        GameObject MakeActionButton(Transform canvas, string name, string label, Vector2 anchoredPos, Color bg, UnityEngine.Events.UnityAction onClick)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
            go.transform.SetParent(canvas, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(1f, 0f);
            rt.pivot     = new Vector2(1f, 0f);
            rt.sizeDelta = new Vector2(160f, 60f);
            rt.anchoredPosition = anchoredPos;

            var img = go.GetComponent<Image>();
            img.color = bg;
            var btn = go.GetComponent<Button>();
            btn.targetGraphic = img;
            btn.onClick.AddListener(onClick);
            // Visual feedback: press-scale on click.
            go.AddComponent<ButtonScaleOnClick>();

            // The label ignores rays, so clicks on its text reach the button.
            var lbl = MakeLabel(rt, "Label", new Vector2(0.5f, 0.5f), Vector2.zero, 26f, FontStyles.Bold, Color.white, new Vector2(160f, 60f));
            lbl.raycastTarget = false;
            lbl.text = label;
            return go;
        }

        // ------------------------------------------------------------------
        // Bet controls visibility / pop animation
        // ------------------------------------------------------------------

        void ShowBettingControls()
        {
            // Each control pops in from zero scale.
            PopShow(chipSelectorRoot);
            PopShow(clearButtonGo);
            PopShow(spinButtonGo);
        }

        void HideBettingControls()
        {
            PopHide(chipSelectorRoot);
            PopHide(clearButtonGo);
            PopHide(spinButtonGo);
        }

        /// <summary>
        /// Kills any running tween on the transform first, so a pending hide cannot deactivate the
        /// object after it is shown again.
        /// </summary>
        void PopShow(GameObject go)
        {
            if (go == null) return;
            var tr = go.transform;
            DOTween.Kill(tr);
            go.SetActive(true);
            tr.localScale = Vector3.zero;
            // Ease-out-back overshoots slightly before settling at full scale in 0.28 s; SetLink
            // kills the tween if the object is destroyed.
            tr.DOScale(Vector3.one, 0.28f).SetEase(Ease.OutBack).SetTarget(tr).SetLink(go);
        }

        void PopHide(GameObject go)
        {
            // Already-inactive objects are skipped, so hiding twice does not restart the
            // animation.
            if (go == null || !go.activeSelf) return;
            var tr = go.transform;
            DOTween.Kill(tr);
            // The object is deactivated only when the 0.18 s shrink finishes.
            tr.DOScale(Vector3.zero, 0.18f).SetEase(Ease.InBack).SetTarget(tr).SetLink(go)
                .OnComplete(() => { if (go != null) go.SetActive(false); });
        }

        /// <summary>
        /// A zero delta shows no badge. A positive delta chooses the win badge; any other value,
        /// including a negative one, fills the lose badge's format string with the raw signed
        /// delta.
        /// </summary>
        void ShowResultBadge(bool win, int delta)
        {
            if (delta == 0) return;
            var badge = win ? winBadge : loseBadge;
            if (badge == null) return;
            var titleText = badge.GetComponentInChildren<TMP_Text>(true);
            if (titleText != null)
                titleText.text = win ? string.Format(L10n.T("badge_win_format"), delta) : string.Format(L10n.T("badge_lose_format"), delta);
            // Result badges stay up for 2 s, longer than the 1.1 s default of phase badges.
            PlayPhaseBadge(badge, 2f);
        }

        // ------------------------------------------------------------------
        // Phase badges
        // ------------------------------------------------------------------

        void BuildPhaseBadges(Transform canvas)
        {
            // キャンバス配下に既存の child があればそれを使い、無ければプレハブを生成する。
            betTimeBadge = InstantiateBadge(canvas, betTimeBadgePrefab, "RouletteBetTimeBadge");
            // Each badge is looked up by its fixed name before a prefab copy is made.
            startBadge = InstantiateBadge(canvas, startBadgePrefab, "RouletteStartBadge");
            winBadge = InstantiateBadge(canvas, winBadgePrefab, "RouletteWinBadge");
            loseBadge = InstantiateBadge(canvas, loseBadgePrefab, "RouletteLoseBadge");
            waitingBadge = InstantiateBadge(canvas, waitingBadgePrefab, "RouletteWaitingBadge");
            // Shown at bind time unless betting is already open; HideWaiting removes it when
            // BettingBegin arrives.
            if (waitingBadge != null)
            {
                // The waiting badge is shown until betting begins.
                var showInit = view?.PhaseName == "betting";
                waitingBadge.SetActive(!showInit);
                var cgInit = waitingBadge.GetComponent<CanvasGroup>();
                // Alpha is set too, because PhaseBadgeRoutine leaves badges at alpha 0 and this
                // badge is never faded in.
                if (cgInit != null) cgInit.alpha = showInit ? 0f : 1f;
            }
        }

        /// <summary>
        /// Only deactivates; there is no fade.
        /// </summary>
        void HideWaiting()
        {
            if (waitingBadge == null) return;
            waitingBadge.SetActive(false);
        }

        /// <summary>
        /// An existing child with this name wins over the prefab. A new copy is renamed to that
        /// name and starts inactive, so it stays hidden until played.
        /// </summary>
        static GameObject InstantiateBadge(Transform canvas, GameObject prefab, string label)
        {
            var existing = canvas.Find(label);
            if (existing != null) return existing.gameObject;
            if (prefab == null)
            {
                Debug.LogWarning($"[RouletteBetController] {label} prefab not assigned (Assets/FenmeLia/Roulette/Prefab/, RouletteBetController の Inspector で割当て要)。");
                return null;
            }
            var inst = Instantiate(prefab, canvas);
            inst.name = label;
            inst.SetActive(false);
            return inst;
        }

        /// <summary>
        /// Starts the fade-and-pop routine and, when the badge holds an MMF_Player, plays it
        /// through FeedbackGate as well.
        /// </summary>
        void PlayPhaseBadge(GameObject badge, float holdSeconds = 1.1f)
        {
            if (badge == null) return;
            StartCoroutine(PhaseBadgeRoutine(badge, holdSeconds));
            var mmf = badge.GetComponentInChildren<MMF_Player>(true);
            if (mmf != null) FeedbackGate.Play(mmf);
        }

        /// <summary>
        /// Needs a CanvasGroup on the badge root. The whole routine lasts 0.3 s in, the hold, then
        /// 0.3 s out: 1.7 s for phase badges and 2.6 s for result badges. It uses unscaled time, so
        /// a changed time scale does not stretch it.
        /// </summary>
        IEnumerator PhaseBadgeRoutine(GameObject badge, float holdSeconds)
        {
            var rt = (RectTransform)badge.transform;
            var cg = badge.GetComponent<CanvasGroup>();
            badge.SetActive(true);
            cg.alpha = 0f;

            const float inTime = 0.3f;
            const float outTime = 0.3f;

            // Fade-in with a small scale-pop.
            var t = 0f;
            while (t < inTime)
            {
                t += Time.unscaledDeltaTime;
                var p = Mathf.Clamp01(t / inTime);
                cg.alpha = p;
                // Ease-out quadratic scale from 0.6 to 1; at p = 0.5 the eased value is 1 - 0.25 =
                // 0.75, giving scale 0.6 + 0.4 × 0.75 = 0.9.
                rt.localScale = Vector3.one * Mathf.LerpUnclamped(0.6f, 1f, 1f - (1f - p) * (1f - p));
                yield return null;
            }
            rt.localScale = Vector3.one;
            cg.alpha = 1f;

            yield return new WaitForSecondsRealtime(holdSeconds);

            // Fade-out.
            t = 0f;
            while (t < outTime)
            {
                t += Time.unscaledDeltaTime;
                cg.alpha = 1f - Mathf.Clamp01(t / outTime);
                yield return null;
            }
            cg.alpha = 0f;
            // The badge ends inactive at alpha 0, ready to be played again.
            badge.SetActive(false);
        }

        // ------------------------------------------------------------------
        // ベットスポット
        // ------------------------------------------------------------------

        void BuildBetSpots()
        {
            // Without the cloth object no spots are wired, so clicks, remote markers and
            // highlights have nothing to work on.
            var cloth = GameObject.Find("Cloth_EuroNumbers");
            if (cloth == null)
            {
                Debug.LogWarning("[RouletteBetController] Cloth_EuroNumbers not found.");
                return;
            }

            // Split and street bets are not offered; disable their colliders.
            DisableColliders(cloth.transform.Find("splitbets"));
            // Disabled with inactive children included, so those colliders cannot catch rays aimed
            // at the wired spots.
            DisableColliders(cloth.transform.Find("streetBets"));

            var wired = 0;
            var numbers = cloth.transform.Find("numberbets");
            if (numbers != null)
            {
                foreach (Transform t in numbers)
                {
                    // Only children named "high" plus a number become straight bets on that
                    // number; "high17" targets 17 and "high0" targets 0.
                    if (t.name.StartsWith("high", StringComparison.Ordinal) && int.TryParse(t.name.Substring(4), out var number))
                        if (AddSpot(t, (int)BetType.Straight, number)) wired++;
                }
            }

            var outside = cloth.transform.Find("outsidebets");
            var columns = new List<Transform>();
            if (outside != null)
            {
                foreach (Transform t in outside)
                {
                    // Names are matched with spaces removed and in lower case, so "1st 12" becomes
                    // "1st12"; both the "2st12" and "2nd12" spellings are accepted.
                    switch (t.name.Replace(" ", "").ToLowerInvariant())
                    {
                        case "red": if (AddSpot(t, (int)BetType.Red, 0)) wired++; break;
                        case "black": if (AddSpot(t, (int)BetType.Black, 0)) wired++; break;
                        case "even": if (AddSpot(t, (int)BetType.Even, 0)) wired++; break;
                        case "odd": if (AddSpot(t, (int)BetType.Odd, 0)) wired++; break;
                        case "1to18": if (AddSpot(t, (int)BetType.Low, 0)) wired++; break;
                        case "19to36": if (AddSpot(t, (int)BetType.High, 0)) wired++; break;
                        case "1st12": if (AddSpot(t, (int)BetType.Dozen, 0)) wired++; break;
                        case "2st12": case "2nd12": if (AddSpot(t, (int)BetType.Dozen, 1)) wired++; break;
                        case "3st12": case "3rd12": if (AddSpot(t, (int)BetType.Dozen, 2)) wired++; break;
                        // Column spots are collected and wired after the loop, because their
                        // target comes from the nearest number cell.
                        case "2to1row1": case "2to1row2": case "2to1row3":
                            columns.Add(t);
                            break;
                    }
                }
            }

            // Column (2to1) sits at the end of a row of numbers; select that row by the nearest number.
            if (numbers != null)
            {
                foreach (var col in columns)
                {
                    // A column with no numbered cell near it gets -1 and stays unwired.
                    var target = NearestColumnTarget(col, numbers);
                    if (target >= 0 && AddSpot(col, (int)BetType.Column, target)) wired++;
                }
            }

            Debug.Log($"[RouletteBetController] Wired {wired} bet zones.");
        }

        /// <summary>Nearest number X ≠ 0 → column index (X%3 == 0 ? 2 : X%3-1).</summary>
        static int NearestColumnTarget(Transform col, Transform numbers)
        {
            // Scans every numbered cell except 0 for the one closest to the column spot in world
            // space. The result is 2 when the number divides by 3, otherwise number % 3 - 1: 34
            // gives 0, 35 gives 1, 36 gives 2. Returns -1 when there is no numbered cell.
            var best = float.MaxValue;
            var number = -1;
            foreach (Transform t in numbers)
            {
                if (!t.name.StartsWith("high", StringComparison.Ordinal)) continue;
                if (!int.TryParse(t.name.Substring(4), out var n) || n == 0) continue;
                var d = (t.position - col.position).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    number = n;
                }
            }
            if (number < 0) return -1;
            return number % 3 == 0 ? 2 : number % 3 - 1;
        }

        /// <summary>
        /// Turns a cloth child into a clickable spot: it must have a collider, and it is activated,
        /// its mesh hidden and its collider enabled. The RouletteBetSpot component is reused or
        /// added, given the bet code and target, and routed to OnSpotClicked. Returns false only
        /// when the collider is missing.
        /// </summary>
        bool AddSpot(Transform t, int betType, int target)
        {
            var col = t.GetComponent<Collider>();
            if (col == null) return false;
            // The spot must be active to receive physics raycasts.
            if (!t.gameObject.activeSelf) t.gameObject.SetActive(true);

            // Hide the highlight mesh; PhysicsRaycaster hits the collider directly.
            var mr = t.GetComponent<MeshRenderer>();
            // The mesh renderer stays as the highlight surface; AddWinningCell later finds it to
            // blink winning spots.
            if (mr != null) mr.enabled = false;
            col.enabled = true;

            var spot = t.GetComponent<RouletteBetSpot>();
            if (spot == null) spot = t.gameObject.AddComponent<RouletteBetSpot>();
            spot.BetTypeCode = betType;
            spot.Target = target;
            spot.OnClicked = OnSpotClicked;
            // Registers the spot for remote chips and highlights; a second spot with the same key
            // replaces the first here.
            spotsByKey[(betType, target)] = spot;
            return true;
        }

        /// <summary>
        /// A null root is ignored.
        /// </summary>
        static void DisableColliders(Transform root)
        {
            if (root == null) return;
            foreach (var c in root.GetComponentsInChildren<Collider>(true)) c.enabled = false;
        }

        /// <summary>
        /// Checks, in order: the per-frame guard, the committed flag, the betting phase, a bound
        /// session, and the balance. Only then does it place the bet, record it and drop a chip
        /// marker.
        /// </summary>
        void OnSpotClicked(RouletteBetSpot spot, Vector3? hitPoint)
        {
            if (Time.frameCount == lastAcceptedBetFrame) return;
            // Once this round's bets are committed, no further clicks are taken.
            if (betsCommitted) return;
            // Otherwise a click goes through when either the local flag is open or the view still reports
            // the "betting" phase. The phase check covers the case where this controller was bound
            // before the BettingBegin event arrived.
            if (!bettingOpen)
            {
                // Covers binding after BettingBegin was sent: the view's phase alone lets a click
                // through when the local flag was never set.
                if (view == null || view.PhaseName != "betting") return;
            }
            if (input == null)
            {
                FlashTimer(L10n.T("msg_connection_not_ready"));
                return;
            }
            var amount = activeAmount;
            // The check compares the current balance with one chip only, not with the bets already
            // placed this round.
            if (view != null && view.MyChips < amount)
            {
                FlashTimer(L10n.T("msg_not_enough_chips"));
                return;
            }
            var key = (spot.BetTypeCode, spot.Target);
            var prev = staked.TryGetValue(key, out var sofar) ? sofar : 0;
            // The session call comes first; the local tally, bet total and marker follow in the
            // same click.
            session.PlaceBet(spot.BetTypeCode, spot.Target, amount);
            lastAcceptedBetFrame = Time.frameCount;
            // The tally per key is the sum of all clicks there; clicking 5 and then 10 on Red
            // stores 15, which CLEAR later undoes in one call.
            staked[key] = prev + amount;
            localTotal += amount;
            CreateChipMarker(spot, amount, hitPoint, key);
            UpdateBetText();
            PlayChipSound();
        }

        /// <summary>
        /// Looked up by the "SE_Chip" object name on first use and cached; the lookup is repeated
        /// on each click until it finds the object.
        /// </summary>
        MMF_Player chipSeMmf;
        void PlayChipSound()
        {
            if (chipSeMmf == null)
            {
                var chipSeGo = GameObject.Find("SE_Chip");
                if (chipSeGo != null) chipSeMmf = chipSeGo.GetComponent<MMF_Player>();
            }
            if (chipSeMmf != null) FeedbackGate.Play(chipSeMmf);
        }

        // ------------------------------------------------------------------
        // CLEAR / DONE
        // ------------------------------------------------------------------

        void OnClearClicked()
        {
            // Does nothing before binding or after SPIN for this round.
            if (input == null || betsCommitted) return;
            // Sends one undo per key, carrying that key's summed amount rather than each click's.
            foreach (var kv in staked) session.UndoBet(kv.Key.Item1, kv.Key.Item2, kv.Value);
            staked.Clear();
            localTotal = 0;
            ClearChipMarkers();
            UpdateBetText();
        }

        void OnDoneClicked()
        {
            if (input == null || betsCommitted) return;
            // Commit and stop accepting further clicks for this round.
            session.CommitBets();
            // The committed flag also stops the phase check in OnSpotClicked from accepting
            // clicks while the view still reports "betting".
            bettingOpen = false;
            // Stays set until the next BettingBegin, so neither clicks nor CLEAR can change
            // committed bets.
            betsCommitted = true;
        }

        /// <summary>
        /// Resets every per-round piece: flags, tallies, local and remote chips, win blink, timer
        /// and labels; then shows the betting badge and controls.
        /// </summary>
        void OnBettingBegin()
        {
            bettingOpen = true;
            betsCommitted = false;
            staked.Clear();
            localTotal = 0;
            ClearChipMarkers();
            ClearRemoteMarkers();
            ClearWinHighlights();
            timerBar.Reset(L10n.T("timer_place_bets"));
            UpdateBetText();
            SetPhaseLabel(L10n.T("phase_place_bets"));
            HideWaiting();
            PlayPhaseBadge(betTimeBadge);
            ShowBettingControls();
        }

        /// <summary>
        /// Closes local betting but leaves the chips on the table for the spin.
        /// </summary>
        void OnSpinningBegin()
        {
            bettingOpen = false;
            SetPhaseLabel(L10n.T("phase_spinning"));
            PlayPhaseBadge(startBadge);
            HideBettingControls();
        }

        /// <summary>
        /// The result is revealed by a coroutine after a real-time delay, not at once.
        /// </summary>
        void OnPayoutBegin()
        {
            bettingOpen = false;
            SetPhaseLabel(L10n.T("phase_payout"));
            StartCoroutine(RevealAfterCameraReturn());
        }

        IEnumerator RevealAfterCameraReturn()
        {
            // Wait for the camera to return from the close-up before revealing the result.
            yield return new WaitForSecondsRealtime(1.5f);

            // Order matters: winning spots blink first, remote chips vanish, then the local chips
            // leave toward the seat or off screen.
            HighlightWinningBets();
            ClearRemoteMarkers();
            AnimateChipsToOutcome();

            // 勝敗バッジ。
            var delta = view?.MyRoundDelta ?? 0;
            // A missing view gives delta 0, which shows no result badge.
            ShowResultBadge(delta > 0, delta);
        }

        /// <summary>
        /// Creates a world-space chip sprite on the clicked spot, records it under its bet key, and
        /// drops it onto the felt with a bounce.
        /// </summary>
        void CreateChipMarker(RouletteBetSpot spot, int amount, Vector3? hitPoint, (int, int) key)
        {
            if (spot == null) return;
            // Created lazily under the scene root, with no parent.
            if (markerRoot == null) markerRoot = new GameObject("RouletteBetMarkers").transform;

            var marker = new GameObject($"BetMarker_{spot.BetTypeCode}_{spot.Target}_{chipMarkers.Count}");
            // worldPositionStays keeps the marker's world placement when it is parented.
            marker.transform.SetParent(markerRoot, true);
            var sr = marker.AddComponent<SpriteRenderer>();
            // Later local chips sort above earlier ones, starting at 25, while remote chips start
            // at 20.
            sr.sortingOrder = 25 + chipMarkers.Count;
            var chipSprite = ChipSprite(amount);
            if (chipSprite != null)
            {
                sr.sprite = chipSprite;
                sr.color = Color.white;
            }
            else
            {
                sr.sprite = discSprite;
                sr.color = ChipColor(amount);
            }
            var pos = PickChipPosition(spot.GetComponent<Collider>(), spot.transform.position, hitPoint, chipMarkers.Count);

            // Roulette bet surfaces: flat in the XZ plane, facing up like a chip on the felt.
            marker.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            // Z scale stays 1; a sprite is flat, so only X and Y size it.
            marker.transform.localScale = new Vector3(ChipMarkerBaseScale, ChipMarkerBaseScale, 1f);
            marker.transform.position = pos;

            // Subtle hover drop: the chip "settles" onto the table.
            var markerDrop = 0.6f;
            // Starts 0.6 above the resting point and bounces down over 0.45 s; SetLink kills the
            // tween if the marker is destroyed.
            marker.transform.position = pos + Vector3.up * markerDrop;
            marker.transform.DOMoveY(pos.y, 0.45f).SetEase(Ease.OutBounce).SetLink(marker);

            chipMarkers.Add(marker);
            // The per-key list is created on first use.
            if (!markersByKey.TryGetValue(key, out var list))
            {
                list = new List<GameObject>();
                markersByKey[key] = list;
            }
            list.Add(marker);
        }

        /// <summary>Drop the chip somewhere inside the hit collider: near the click point for direct clicks,
        /// and at the collider's centre when there is no usable hit point.</summary>
        static Vector3 PickChipPosition(Collider sourceCollider, Vector3 fallbackPosition, Vector3? hitPoint, int chipIndex)
        {
            // Without a collider, the chip sits just above the spot's transform and rises 0.002
            // per earlier chip.
            if (sourceCollider == null)
                return fallbackPosition + Vector3.up * (0.04f + chipIndex * 0.002f);

            var b = sourceCollider.bounds;
            // The margin is 12% of the bounds size, at least 0.01; a spot 0.5 wide keeps chips
            // 0.06 from each edge.
            var margin = Mathf.Max(0.01f, b.size.x * 0.12f);
            var marginZ = Mathf.Max(0.01f, b.size.z * 0.12f);

            Vector3 point;
            // A hit point outside the bounds, or none at all, falls back to the centre.
            if (hitPoint.HasValue && b.Contains(hitPoint.Value))
            {
                point = hitPoint.Value;
                // Small scatter so stacked chips do not overlap exactly.
                point.x += UnityEngine.Random.Range(-b.size.x * 0.06f, b.size.x * 0.06f);
                // Scatter reaches up to 6% of the bounds size on each axis, which stays inside the
                // 12% margin when the click was near the centre.
                point.z += UnityEngine.Random.Range(-b.size.z * 0.06f, b.size.z * 0.06f);
            }
            else
            {
                // No usable hit point: use the centre of the spot.
                point = b.center;
            }

            // The clamp keeps scattered or edge clicks inside the spot's margin.
            point.x = Mathf.Clamp(point.x, b.min.x + margin, b.max.x - margin);
            point.z = Mathf.Clamp(point.z, b.min.z + marginZ, b.max.z - marginZ);
            // Height is the top of the bounds plus 0.045 and a step of 0.006 per chip index,
            // repeating every 8 chips: index 9 sits at the same step as index 1.
            point.y = b.center.y + b.extents.y + 0.045f + (chipIndex % 8) * 0.006f;
            return point;
        }

        // ------------------------------------------------------------------
        // Remote player chips
        // ------------------------------------------------------------------

        void SyncRemoteMarkers()
        {
            // Builds per-key totals from every other occupied seat. It removes markers for keys
            // that have vanished, and redraws only keys whose total changed.
            if (view == null) return;

            remoteTotalsScratch.Clear();
            var players = view.Players;
            for (var i = 0; i < players.Count; i++)
            {
                var p = players[i];
                // Skips this client's own seat, vacant seats and seats with no bet list, since
                // local chips are drawn from clicks.
                if (p.IsMe || p.IsVacant || p.Bets == null) continue;
                for (var bi = 0; bi < p.Bets.Count; bi++)
                {
                    var bet = p.Bets[bi];
                    var key = (bet.BetType, bet.Target);
                    // Bets from different players on the same key are summed into one stack.
                    remoteTotalsScratch[key] = remoteTotalsScratch.TryGetValue(key, out var s) ? s + bet.Amount : bet.Amount;
                }
            }

            // The keys are gathered first and removed afterwards, because RemoveRemoteMarkers
            // edits remoteRenderedAmounts, which the loop is still walking.
            List<(int, int)> removeKeys = null;
            foreach (var kv in remoteRenderedAmounts)
            {
                if (!remoteTotalsScratch.ContainsKey(kv.Key))
                    (removeKeys ?? (removeKeys = new List<(int, int)>())).Add(kv.Key);
            }
            if (removeKeys != null)
                for (var ri = 0; ri < removeKeys.Count; ri++) RemoveRemoteMarkers(removeKeys[ri]);

            foreach (var kv in remoteTotalsScratch)
            {
                var rendered = remoteRenderedAmounts.TryGetValue(kv.Key, out var prev) ? prev : 0;
                // An unchanged total keeps its existing markers, so they do not drop in again.
                if (rendered == kv.Value) continue;
                RemoveRemoteMarkers(kv.Key);
                CreateRemoteMarkers(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Splits the total greedily into chips of 50, 25, 10, 5 and 1, drawing at most 12. For
        /// example, 87 becomes 50, 25, 10, 1 and 1; 700 draws twelve 50s and leaves 100 undrawn.
        /// </summary>
        void CreateRemoteMarkers((int BetType, int Target) key, int total)
        {
            // A key with no wired spot draws nothing and is not recorded as rendered, so every
            // poll tries it again.
            if (!spotsByKey.TryGetValue(key, out var spot) || spot == null) return;
            if (markerRoot == null) markerRoot = new GameObject("RouletteBetMarkers").transform;

            var parts = new List<GameObject>(4);
            var col = spot.GetComponent<Collider>();
            var remaining = total;
            var chipIdx = 0;
            for (var di = 0; di < RemoteChipDenoms.Length; di++)
            {
                var denom = RemoteChipDenoms[di];
                // The cap of 12 ends the inner loop, and the check below ends the denomination
                // loop.
                while (remaining >= denom && chipIdx < 12)
                {
                    remaining -= denom;
                    var marker = new GameObject($"RemoteBetMarker_{key.BetType}_{key.Target}_{chipIdx}");
                    marker.transform.SetParent(markerRoot, true);
                    var sr = marker.AddComponent<SpriteRenderer>();
                    sr.sortingOrder = 20 + chipIdx;
                    var cs = ChipSprite(denom);
                    if (cs != null)
                    {
                        sr.sprite = cs;
                        sr.color = RemoteChipTint;
                    }
                    else
                    {
                        sr.sprite = discSprite;
                        // Without a chip sprite, the disc is tinted with the chip colour
                        // multiplied by the remote tint, so remote chips look duller than local
                        // ones.
                        sr.color = ChipColor(denom) * RemoteChipTint;
                    }
                    // A null hit point always places remote chips at the spot's centre, stacked by
                    // index.
                    var pos = PickChipPosition(col, spot.transform.position, null, chipIdx);
                    marker.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                    marker.transform.localScale = new Vector3(ChipMarkerBaseScale, ChipMarkerBaseScale, 1f);
                    // Dropped from 0.4 above over 0.35 s, a shorter drop than local chips.
                    marker.transform.position = pos + Vector3.up * 0.4f;
                    marker.transform.DOMoveY(pos.y, 0.35f).SetEase(Ease.OutBounce).SetLink(marker);
                    parts.Add(marker);
                    chipIdx++;
                }
                if (chipIdx >= 12) break;
            }
            remoteMarkersByKey[key] = parts;
            // Recorded as the full total even when the 12-chip cap drew less, so the next poll
            // treats this key as up to date.
            remoteRenderedAmounts[key] = total;
        }

        /// <summary>
        /// Kills the tweens and destroys this key's markers, then forgets the rendered amount even
        /// when no markers were stored.
        /// </summary>
        void RemoveRemoteMarkers((int BetType, int Target) key)
        {
            if (remoteMarkersByKey.TryGetValue(key, out var list))
            {
                for (var mi = 0; mi < list.Count; mi++)
                {
                    if (list[mi] == null) continue;
                    list[mi].transform.DOKill();
                    Destroy(list[mi]);
                }
                remoteMarkersByKey.Remove(key);
            }
            remoteRenderedAmounts.Remove(key);
        }

        /// <summary>
        /// Destroys every remote marker and empties both remote tables, so the next sync redraws
        /// from nothing.
        /// </summary>
        void ClearRemoteMarkers()
        {
            foreach (var kv in remoteMarkersByKey)
            {
                var list = kv.Value;
                for (var mi = 0; mi < list.Count; mi++)
                {
                    if (list[mi] == null) continue;
                    list[mi].transform.DOKill();
                    Destroy(list[mi]);
                }
            }
            remoteMarkersByKey.Clear();
            remoteRenderedAmounts.Clear();
        }

        // Chips on winning bets slide to our seat; chips on losing bets slide off past the right edge.
        void AnimateChipsToOutcome()
        {
            // A negative winning number means there is no result yet, and the chips stay put.
            if (view == null || view.WinningNumber < 0) return;
            var n = view.WinningNumber;

            foreach (var kv in markersByKey)
            {
                // A stake of 1 is used only to ask RoulettePayout whether this bet type and target
                // win on the number.
                var bet = new Bet((BetType)kv.Key.Item1, kv.Key.Item2, 1);
                var won = RoulettePayout.BetWins(ref bet, n);
                foreach (var marker in kv.Value)
                {
                    if (marker == null) continue;
                    if (won) StartCoroutine(ChipSlideToSeat(marker.transform));
                    else StartCoroutine(ChipSlideOffscreenRight(marker.transform));
                }
            }
        }

        // ---- vanishing destinations ---------------------------------------------
        // Destinations are derived from the camera projection (screen point ↔ world point on the chip's depth
        // plane) and resolved once per coroutine, never per frame.

        static RectTransform FindMySeatRect()
        {
            // Seat_1 must be a direct child of the players panel, and a RectTransform, to count.
            var panel = GameObject.Find("RoulettePlayersPanel_Root");
            return panel == null ? null : panel.transform.Find("Seat_1") as RectTransform;
        }

        /// <summary>
        /// A point, on the chip's own depth plane, that renders on our Seat_1 anchor: the seat's screen position
        /// is kept and projected back into the world at the chip's depth along Camera.main.
        /// Returns null when there is no main camera or no seat.
        /// </summary>
        static Vector3? WorldPointTowardSeat(Vector3 fromWorldPos)
        {
            // The seat's world X and Y are used as screen coordinates, and the chip's own screen
            // depth keeps it at the same distance from the camera.
            var cam = Camera.main;
            var seat = FindMySeatRect();
            if (cam == null || seat == null) return null;
            var seatWorld = seat.position;
            var depth = cam.WorldToScreenPoint(fromWorldPos).z;
            return cam.ScreenToWorldPoint(new Vector3(seatWorld.x, seatWorld.y, depth));
        }

        /// <summary>
        /// A point, on the chip's own depth plane, 300 pixels past the right screen edge at the chip's current
        /// screen height — the exit for a losing bet.
        /// </summary>
        static Vector3 WorldPointOffscreenRight(Vector3 fromWorldPos)
        {
            var cam = Camera.main;
            // Without a main camera the chip just moves 2 units along world X.
            if (cam == null) return fromWorldPos + Vector3.right * 2f;
            var screen = cam.WorldToScreenPoint(fromWorldPos);
            // Keeps the chip's screen height and depth, and puts it 300 pixels past the right edge
            // of the screen.
            return cam.ScreenToWorldPoint(new Vector3(Screen.width + 300f, screen.y, screen.z));
        }

        /// <summary>Winning chip: hold on the number for a beat, then glide onto the seat.</summary>
        IEnumerator ChipSlideToSeat(Transform marker)
        {
            // The 0.5 s pause keeps the chip on its number while the winning cells start blinking.
            yield return new WaitForSecondsRealtime(0.5f);
            if (marker == null) yield break;

            // Falls back to a point above the wheel or the cloth when there is no camera or seat.
            var destination = WorldPointTowardSeat(marker.position) ?? ComputeGatherPoint();
            yield return ChipSlide(marker, destination);
        }

        /// <summary>Losing chip: hold on the number for a beat, then slide off past the right edge.</summary>
        IEnumerator ChipSlideOffscreenRight(Transform marker)
        {
            yield return new WaitForSecondsRealtime(0.5f);
            // A marker destroyed during the pause, for example by BettingBegin, ends the routine.
            if (marker == null) yield break;

            yield return ChipSlide(marker, WorldPointOffscreenRight(marker.position));
        }

        /// <summary>
        /// Glide from where the chip is now to <paramref name="target"/> over 0.6 s (unscaled time), fading its
        /// sprite alpha over the last 40% of the travel, then destroy it.
        /// </summary>
        IEnumerator ChipSlide(Transform marker, Vector3 target)
        {
            // Moves the marker along a smooth-step path and fades it once t passes 0.6; at t = 0.8
            // alpha is 1 - 0.2 / 0.4 = 0.5. The marker is destroyed at the end.
            if (marker == null) yield break;

            var start = marker.position;
            var sr = marker.GetComponent<SpriteRenderer>();
            var elapsed = 0f;
            // Stops after 0.6 s of unscaled time, or as soon as the marker is destroyed elsewhere.
            while (elapsed < 0.6f && marker != null)
            {
                elapsed += Time.unscaledDeltaTime;
                var t = Mathf.SmoothStep(0f, 1f, elapsed / 0.6f);
                marker.position = Vector3.Lerp(start, target, t);

                if (sr != null && t > 0.6f)
                {
                    var col = sr.color;
                    col.a = Mathf.Lerp(1f, 0f, (t - 0.6f) / 0.4f);
                    sr.color = col;
                }
                yield return null;
            }
            // Destroyed whether or not it reached the target, so its entry in chipMarkers and
            // markersByKey becomes a destroyed reference until ClearChipMarkers runs.
            if (marker != null) Destroy(marker.gameObject);
        }

        Vector3 ComputeGatherPoint()
        {
            // Tries the wheel first, then the cloth, and finally the world point one unit above
            // the origin.
            var wheel = GameObject.Find("EuropeanRouletteWheel");
            if (wheel != null) return wheel.transform.position + Vector3.up * 0.3f;

            var cloth = GameObject.Find("Cloth_EuroNumbers");
            return cloth != null ? cloth.transform.position + Vector3.up * 0.4f : Vector3.up;
        }

        void ClearChipMarkers()
        {
            // Destroys every local marker; because their tweens were made with SetLink, the tweens
            // end with them.
            foreach (var marker in chipMarkers)
            {
                if (marker != null) Destroy(marker);
            }
            chipMarkers.Clear();
            // Both lists are emptied together, so the payout animation only sees this round's
            // chips.
            markersByKey.Clear();
        }

        /// <summary>
        /// Blinks the mesh of every wired spot whose bet wins on the result, whether or not anyone
        /// staked on it.
        /// </summary>
        void HighlightWinningBets()
        {
            ClearWinHighlights();
            if (view == null || view.WinningNumber < 0) return;

            var n = view.WinningNumber;
            foreach (var kv in spotsByKey)
            {
                var bet = new Bet((BetType)kv.Key.Item1, kv.Key.Item2, 1);
                // Each spot is tested with a stake of 1; only the win or loss answer matters.
                if (RoulettePayout.BetWins(ref bet, n)) AddWinningCell(kv.Value);
            }

            if (winningCells.Count > 0)
                blinkRoutine = StartCoroutine(BlinkWinningCells());
        }

        void AddWinningCell(RouletteBetSpot spot)
        {
            var mr = spot != null ? spot.GetComponent<MeshRenderer>() : null;
            // Spots without a mesh renderer are skipped, and duplicates are ignored.
            if (mr != null && !winningCells.Contains(mr)) winningCells.Add(mr);
        }

        /// <summary>
        /// sin(elapsed × 9) &gt; 0 switches the cells on for about 0.35 s and off for about 0.35 s,
        /// a period near 0.70 s, giving about 3.4 cycles in 2.4 s.
        /// </summary>
        IEnumerator BlinkWinningCells()
        {
            var elapsed = 0f;
            while (elapsed < WinHighlightDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                var on = Mathf.Sin(elapsed * 9f) > 0f;
                for (var i = 0; i < winningCells.Count; i++)
                {
                    if (winningCells[i] != null) winningCells[i].enabled = on;
                }
                yield return null;
            }
            // The cells end hidden, matching the state AddSpot set.
            for (var i = 0; i < winningCells.Count; i++)
            {
                if (winningCells[i] != null) winningCells[i].enabled = false;
            }
            // Cleared so ClearWinHighlights does not stop a routine that has already ended.
            blinkRoutine = null;
        }

        /// <summary>
        /// Stops any blink, hides every winning cell and forgets them; safe to call when nothing is
        /// highlighted.
        /// </summary>
        void ClearWinHighlights()
        {
            if (blinkRoutine != null)
            {
                StopCoroutine(blinkRoutine);
                blinkRoutine = null;
            }
            for (var i = 0; i < winningCells.Count; i++)
            {
                if (winningCells[i] != null) winningCells[i].enabled = false;
            }
            winningCells.Clear();
        }

        void UpdateBetText()
        {
            // Shows only this client's clicked total, without group separators.
            if (betTotalText != null) betTotalText.text = localTotal.ToString();
        }

        /// <summary>
        /// Shows the message on the timer bar for 1.25 s.
        /// </summary>
        void FlashTimer(string msg) => timerBar.Flash(msg, 1.25f);

        // ------------------------------------------------------------------
        // UI / 共通ヘルパー
        // ------------------------------------------------------------------

        static TMP_Text MakeLabel(Transform parent, string name, Vector2 anchor, Vector2 anchoredPos, float fontSize, FontStyles style, Color color, Vector2 size)
        {
            // The anchor point is also used as the pivot, so anchoredPos offsets the label from
            // that corner or edge of its parent.
            var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = anchor;
            rt.pivot     = anchor;
            rt.sizeDelta = size;
            rt.anchoredPosition = anchoredPos;
            var t = go.GetComponent<TextMeshProUGUI>();
            t.fontSize = fontSize;
            t.fontStyle = style;
            t.color = color;
            t.alignment = TextAlignmentOptions.Center;
            t.raycastTarget = false;
            return t;
        }

        /// <summary>
        /// The bet spots are 3D colliders, so the main camera needs a PhysicsRaycaster for pointer
        /// events to reach them; one is added only when missing.
        /// </summary>
        static void EnsurePhysicsRaycaster()
        {
            var cam = Camera.main;
            if (cam == null)
            {
                Debug.LogWarning("[RouletteBetController] Camera.main not found.");
                return;
            }
            if (cam.GetComponent<UnityEngine.EventSystems.PhysicsRaycaster>() == null)
                cam.gameObject.AddComponent<UnityEngine.EventSystems.PhysicsRaycaster>();
        }

        /// <summary>
        /// Covers inactive objects too, but only graphics that exist when this runs; graphics
        /// created later keep their own raycastTarget setting.
        /// </summary>
        static void DisablePassiveGraphicRaycasts()
        {
            // Decorative uGUI graphics with raycastTarget on would block PhysicsRaycaster hits on the bet spot
            // colliders. Keep Selectable interactions (buttons/sliders) but make other graphics transparent to rays.
            var graphics = UnityEngine.Object.FindObjectsByType<Graphic>(
                FindObjectsInactive.Include, FindObjectsSortMode.None);
            for (var i = 0; i < graphics.Length; i++)
            {
                var g = graphics[i];
                if (g == null) continue;
                // Any graphic with a Selectable on itself or a parent, even an inactive one, keeps
                // its raycasts, so buttons stay clickable.
                if (g.GetComponentInParent<Selectable>(true) != null) continue;
                g.raycastTarget = false;
            }
        }

        /// <summary>
        /// Draws a white 128-pixel disc with alpha = clamp(64 - distance from centre), giving a
        /// one-pixel soft edge; a pixel 63.5 from the centre gets alpha 0.5, about 127.
        /// </summary>
        static Sprite BuildDiscSprite()
        {
            const int size = 128;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;

            var center = size * 0.5f;
            var colors = new Color32[size * size];
            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    var dx = x + 0.5f - center;
                    var dy = y + 0.5f - center;
                    var distance = Mathf.Sqrt(dx * dx + dy * dy);
                    var alpha = Mathf.Clamp01(center - distance);
                    colors[y * size + x] = new Color32(255, 255, 255, (byte)(alpha * 255f));
                }
            }
            tex.SetPixels32(colors);
            tex.Apply();
            // At 100 pixels per unit the disc is 1.28 units wide before marker scaling.
            return Sprite.Create(tex, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// A plain opaque white 4×4 texture; the timer images tint it through their colour.
        /// </summary>
        static Sprite BuildRectSprite()
        {
            var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            var colors = new Color32[16];
            for (var i = 0; i < colors.Length; i++) colors[i] = new Color32(255, 255, 255, 255);
            tex.SetPixels32(colors);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0f, 0f, 4, 4), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
