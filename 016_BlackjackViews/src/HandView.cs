/*
 * Displays one blackjack hand in 3D. It spawns card objects from a registry and places each new
 * card in a slot to the right. It tracks which cards have finished their deal animation and
 * derives counts and a face-up total from those settled cards only. It also drives per-hand text:
 * badges played through MMF_Player feedbacks keyed by badge type, with a legacy TextMeshPro label
 * as fallback, plus bet and total labels that Awake creates when unassigned. The bet is split into
 * 50/25/10/5/1 chip stacks, and the bet anchor can be tweened to a win or lose target and later
 * restored to the pose captured in Awake, while Update enforces the legacy badge's auto-hide and
 * turns the auto-created labels toward the main camera.
 */
using System.Collections.Generic;
using FenmeLia.Shared.Views;
using DG.Tweening;
using MoreMountains.Feedbacks;
using Blackjack.Logic;
using Minigame.Shell.Settings;
using TMPro;
using UnityEngine;

namespace Blackjack.Views
{
    public sealed class HandView : MonoBehaviour
    {
        /// <summary>
        /// Supplies the card prefab for each Card and an optional deck-back prefab; AddCard logs an
        /// error and returns null when this is unset.
        /// </summary>
        [SerializeField] private CardPrefabRegistry registry;
        /// <summary>
        /// Parent of every card wrapper; Awake falls back to this object's transform when it is
        /// unassigned.
        /// </summary>
        [SerializeField] private Transform cardParent;

        /// <summary>
        /// badgeAnchor also parents the badge clones that PlayBadge tags and that both destroy
        /// helpers scan, so clones spawned under any other parent are not cleaned up by this class.
        /// </summary>
        [Header("Position Anchors (scene-side で位置調整するための親)")]
        [Tooltip("Badge (WIN / LOSE / バースト / 勝負 / PUSH) が出現する位置の親 Transform。\n未割当なら HandView 自身の transform を使う。Inspector で動かして badge 出現位置を調整。")]
        [SerializeField] private Transform badgeAnchor;
        /// <summary>
        /// Awake captures this transform's local pose and searches its direct children for the
        /// ChipObject_N stacks; the auto-created bet label is parented here as well, so it travels
        /// with the anchor when it is tweened.
        /// </summary>
        [Tooltip("ベット表示の位置の親 Transform = 動かすチップ実体オブジェクト。\n勝ち/負け時は AnimateBetByResult でこれを winSinkTarget / loseSinkTarget へ移動。\n新ラウンド開始時 (Clear) に初期位置へ戻す。未割当なら HandView 自身。")]
        [SerializeField] private Transform betAnchor;
        [Tooltip("カード合計値表示の位置の親 Transform。未割当なら HandView 自身。")]
        [SerializeField] private Transform totalAnchor;

        /// <summary>
        /// Only the world position of the chosen target is used, and it is read once when
        /// AnimateBetByResult starts the tween.
        /// </summary>
        [Header("Bet Anchor Sink (結果アニメ移動先)")]
        [Tooltip("勝ち (Win/Blackjack) 時に betAnchor が移動する先 (例: 自分のチップ表示)。null なら勝ち時は動かない。")]
        [SerializeField] private Transform winSinkTarget;
        [Tooltip("負け (Lose/Bust) 時に betAnchor が移動する先 (例: ディーラー側 = 上方)。null なら負け時は動かない。")]
        [SerializeField] private Transform loseSinkTarget;

        /// <summary>
        /// ShowStatus writes here; non-State feedback badges hide this root and cancel its
        /// auto-hide, while State badges leave it as is.
        /// </summary>
        [Header("Per-Hand Status Badge (legacy auto-gen TMP — MMF 経由が優先)")]
        [Tooltip("レガシー: ステータスバッジのルート。MMF feedback が未設定の時のフォールバック用。")]
        [SerializeField] private GameObject statusBadgeRoot;
        [Tooltip("レガシー: バッジ表示用 TMP_Text。MMF feedback が未設定の時のフォールバック用。")]
        [SerializeField] private TMP_Text statusBadgeLabel;

        /// <summary>
        /// PlayBadge scans these in order and uses the first entry whose type matches and whose
        /// player is set, so later entries of the same type are ignored.
        /// </summary>
        [Header("Badge MMF Feedbacks (per BadgeType)")]
        [Tooltip("各バッジ type に対応する MMF_Player を登録。Play されると prefab を出して文字演出を再生。\nprefab 内に TMP_Text + LocalizeStringEvent を入れることで言語別の表示を完結。\n未登録の type が呼ばれた時はレガシー auto-gen TMP にフォールバック。")]
        [SerializeField] private BadgeFeedbackEntry[] badgeFeedbacks;

        /// <summary>
        /// SetBet shows this root only for an amount above 0, and the billboard pass keeps it
        /// facing the camera while it is active.
        /// </summary>
        [Header("Per-Hand Bet Display")]
        [Tooltip("ベット額表示のルート (active トグルで表示/非表示切替)。未割当なら何も表示されない。")]
        [SerializeField] private GameObject betDisplayRoot;
        [Tooltip("ベット額表示の TMP_Text (例: 'BET 25')。")]
        [SerializeField] private TMP_Text betDisplayLabel;

        /// <summary>
        /// This flag gates creation of all three labels in Awake: the status badge, the bet display
        /// and the total display.
        /// </summary>
        [Header("Badge / Bet Auto-Generation")]
        [Tooltip("statusBadgeRoot 未割当時に自動で TMP_Text を子として生成する。シーン側のセットアップ前のフォールバック。")]
        [SerializeField] private bool autoGenerateBadge = true;

        /// <summary>
        /// Driven by SetTotal with the same show-when-positive rule as the bet display.
        /// </summary>
        [Header("Per-Hand Total (face-up sum) Display")]
        [Tooltip("カード合計値表示のルート。未割当なら auto-gen で生成。")]
        [SerializeField] private GameObject totalDisplayRoot;
        [Tooltip("カード合計値の TMP_Text (例: '17')。")]
        [SerializeField] private TMP_Text totalDisplayLabel;

        /// <summary>
        /// Each stack keeps its x and z; SetStackHeight changes only its local y and its active
        /// state.
        /// </summary>
        [Header("Per-Hand Chip Stack Visualization")]
        [Tooltip("BetAnchor 配下の ChipObject_N を割当 (未割当なら Awake で BetAnchor.Find により自動探索)。\nSetBet(amount) 呼び出し時に bet を 50/25/10/5/1 で貪欲分配 → 各 stack の高さを設定する。")]
        [SerializeField] private Transform chipStackObject1;
        [SerializeField] private Transform chipStackObject5;
        [SerializeField] private Transform chipStackObject10;
        [SerializeField] private Transform chipStackObject25;
        [SerializeField] private Transform chipStackObject50;
        /// <summary>
        /// Upper clamp for a stack's local y; if left at 0 with the default base -0.61 and step
        /// 0.006, clamping starts at 102 chips, since -0.61 + 0.612 = 0.002.
        /// </summary>
        [Tooltip("ローカル Y の上限。これ以上は積み上げない。")]
        [SerializeField] private float chipStackMaxY;

        /// <summary>
        /// Unscaled time at which Update hides the legacy badge; 0 means no auto-hide is pending.
        /// </summary>
        private float statusAutoHideAt;
        /// <summary>
        /// Unscaled-time deadline set when a Result-slot badge plays; HideStatus defers itself
        /// until it passes, and 0 means no protection is active.
        /// </summary>
        private float badgeMinVisibleUntil;
        private const float RESULT_BADGE_MIN_VISIBLE_SEC = 2f;
        // BadgeType.Bust/Blackjack/Win/Lose の hide 時刻 (Time.unscaledTime)。
        // Bet/Total には適用しない (Clear で残るべき状態情報のため)。
        [SerializeField] private float cardSpacing = 0.045f; // t3 card_ace は実測 4.53cm 幅で重なっているので少し広げる
        /// <summary>
        /// This value only shifts where slot 0 begins, so the first cards sit symmetric about the
        /// parent and later cards extend to the right.
        /// </summary>
        [Tooltip("初期配布枚数 (Blackjack=2)。この枚数までは中央寄せで配置、それ以降は右にスライドして追加される。\n→ 新カード追加時に既存カードが動かないようにする slot 設計。")]
        [SerializeField] private int initialCenteredCount = 2;
        /// <summary>
        /// Applied to each card wrapper; the prefab instance inside keeps an identity local
        /// rotation.
        /// </summary>
        [Tooltip("各カードの追加回転（Euler 度）。既存 prefab が縦長で配置されているのを横長に揃える等の調整用。")]
        [SerializeField] private Vector3 cardLocalEuler = new Vector3(0, 90f, 0);

        /// <summary>
        /// Font sizes for the labels built by the AutoGenerate methods.
        /// </summary>
        private const float AUTO_BADGE_FONT_SIZE = 0.4f;
        private const float AUTO_BET_FONT_SIZE = 0.2f;
        private const float AUTO_TOTAL_FONT_SIZE = 0.4f;

        [Tooltip("ベット額表示の prefix (例: 'BET '。空文字で数字のみ)")]
        [SerializeField] private string betDisplayPrefix = "BET ";

        /// <summary>
        /// Seconds for the DOMove started by AnimateBetByResult; betSinkEase shapes that same
        /// tween.
        /// </summary>
        [Tooltip("結果アニメの所要時間 (秒)。文字演出 0.5 秒後にこの時間でチップが移動する。")]
        [SerializeField] private float betSinkDuration = 0.6f;
        [Tooltip("結果アニメの Ease type (DOTween)。")]
        [SerializeField] private Ease betSinkEase = Ease.InQuad;

        /// <summary>
        /// Local y given to empty stacks and the starting height to which each chip's step is
        /// added.
        /// </summary>
        [Tooltip("チップ 0 枚時のローカル Y。シーン上の ChipObject_N の baseline (デフォルト -0.61)。")]
        [SerializeField] private float chipStackBaseY = -0.61f;
        [Tooltip("チップ 1 枚積み上げで増えるローカル Y (BettingPanel と揃えると統一感)。")]
        [SerializeField] private float chipStackYPerChip = 0.006f;

        /// <summary>
        /// When false, SetBet still updates the label but leaves every stack transform untouched.
        /// </summary>
        [Tooltip("true: SetBet 時に chip stacks を自動更新 (他 Hand 向け)。\nfalse: 外部 (BettingPanel など) が click 演出で個別に制御 (PlayerHand 向け)。")]
        [SerializeField] private bool controlChipStacksFromBet = true;

        /// <summary>
        /// cards, cardData and cardSettled are parallel lists that AddCard appends to together and
        /// Clear empties together; every index-based reader assumes they stay the same length.
        /// </summary>
        private readonly List<CardView> cards = new List<CardView>();
        private readonly List<Blackjack.Logic.Card> cardData = new List<Blackjack.Logic.Card>();
        private readonly List<bool> cardSettled = new List<bool>();   // 着地演出完了フラグ
        /// <summary>
        /// Starts at -1, so the first SetBet call with any other amount applies; repeating the
        /// current value returns early without touching labels or stacks.
        /// </summary>
        private int lastSetBet = -1;  // SetBet 二重呼び出し防止
        /// <summary>
        /// Last MMF_Player played per badge slot, indexed by (int)BadgeSlot, so every slot value
        /// must fall within 0 to 2.
        /// </summary>
        private readonly MMF_Player[] lastPlayedFeedbackPerSlot = new MMF_Player[3];
        /// <summary>
        /// A sentinel like lastSetBet, so the first SetTotal call with any other value applies.
        /// </summary>
        private int lastSetTotal = -999;

        // ====== ベットアンカー初期状態 (結果時 sink 後に新ラウンドで戻す) ======
        // BettingPanel が tween で位置を動かすケースがあるため、HandView 経由で復帰させる。
        // Awake 時にキャプチャ。
        private bool betAnchorInitialCaptured;
        /// <summary>
        /// Only meaningful once Awake has set betAnchorInitialCaptured; ResetBetAnchor does nothing
        /// before that.
        /// </summary>
        private Vector3 betAnchorInitialLocalPos;
        private Quaternion betAnchorInitialLocalRot;

        /// <summary>
        /// Filled lazily by the billboard pass; Unity's null check makes it fetch Camera.main again
        /// if the cached camera is destroyed.
        /// </summary>
        private Camera _cachedMainCam;

        /// <summary>
        /// Inspector pairing of a badge type with the MMF_Player that renders it.
        /// </summary>
        [System.Serializable]
        public struct BadgeFeedbackEntry
        {
            public BadgeType type;
            public MMF_Player player;
        }

        /// <summary>
        /// Builds a world-space TextMeshPro under badgeAnchor, or this object, with a zeroed local
        /// pose and stores it as the legacy root and label, so ShowStatus, HideStatus and the
        /// billboard pass treat it like an assigned one.
        /// </summary>
        private void AutoGenerateStatusBadge()
        {
            var parent = badgeAnchor != null ? badgeAnchor : transform;
            var go = new GameObject("AutoStatusBadge");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            // TextMeshPro (3D World Space) を使用し、Cameraに対して適切に向きを合わせます
            var tmp = go.AddComponent<TextMeshPro>();
            ApplyDefaultFontIfMissing(tmp);
            tmp.text = "";
            tmp.fontSize = AUTO_BADGE_FONT_SIZE;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.color = Color.white;
            tmp.fontStyle = FontStyles.Bold;
            tmp.outlineWidth = AUTO_BET_FONT_SIZE;
            tmp.outlineColor = new Color32(0, 0, 0, 255);

            statusBadgeRoot = go;
            statusBadgeLabel = tmp;
        }

        /// <summary>
        /// Same construction as the status badge, parented under totalAnchor and stored as the
        /// total display that SetTotal drives.
        /// </summary>
        private void AutoGenerateTotalDisplay()
        {
            var parent = totalAnchor != null ? totalAnchor : transform;
            var go = new GameObject("AutoTotalDisplay");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            var tmp = go.AddComponent<TextMeshPro>();
            ApplyDefaultFontIfMissing(tmp);
            tmp.text = "";
            tmp.fontSize = AUTO_TOTAL_FONT_SIZE;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.color = Color.white;
            tmp.fontStyle = FontStyles.Bold;
            tmp.outlineWidth = AUTO_BET_FONT_SIZE;
            tmp.outlineColor = new Color32(0, 0, 0, 255);

            totalDisplayRoot = go;
            totalDisplayLabel = tmp;
        }

        /// <summary>
        /// Parented under betAnchor so the label moves with the chips during the sink tween and
        /// returns with ResetBetAnchor; it uses a yellow fill and a thinner outline than the other
        /// labels.
        /// </summary>
        private void AutoGenerateBetDisplay()
        {
            var parent = betAnchor != null ? betAnchor : transform;
            var go = new GameObject("AutoBetDisplay");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            var tmp = go.AddComponent<TextMeshPro>();
            ApplyDefaultFontIfMissing(tmp);
            tmp.text = "";
            tmp.fontSize = AUTO_BET_FONT_SIZE;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.color = new Color(1f, 0.95f, 0.4f);
            tmp.fontStyle = FontStyles.Bold;
            tmp.outlineWidth = 0.15f;
            tmp.outlineColor = new Color32(0, 0, 0, 255);

            betDisplayRoot = go;
            betDisplayLabel = tmp;
        }

        /// <summary>
        /// Keeps any font already set; when TMP_Settings has no default font asset, the label is
        /// left without one.
        /// </summary>
        private static void ApplyDefaultFontIfMissing(TMP_Text tmp)
        {
            if (tmp.font != null) return;
            var defaultFont = TMP_Settings.defaultFontAsset;
            if (defaultFont != null) tmp.font = defaultFont;
        }

        /// <summary>
        /// バッジ表示。<see cref="BadgeType"/> から slot (<see cref="BadgeSlot"/>) を導出し、
        /// 同じ slot の前バッジを消してから prefab 経由の文字演出を再生する。
        /// Prefab 未登録時はレガシー TMP にフォールバック。
        /// </summary>
        public void PlayBadge(BadgeType type, string fallbackLabel = null, Color? fallbackColor = null, float autoHideSeconds = 0)
        {
            // For a Result badge this opens the minimum-visible window: played at unscaledTime 10,
            // any HideStatus before 12 reschedules itself instead of hiding.
            var slot = type.Classify();
            // Without this cancel, a HideStatus deferred by that window could fire after this call
            // and stop the badge just started; statusAutoHideAt is not changed here.
            CancelInvoke(nameof(HideStatus));   // 進行中 hide timer 全クリア (Clear は走らせない)
            // Result badge は最低表示時間を設定（即時クリア時に Time.unscaledTime をチェック用）
            if (slot == BadgeSlot.Result) badgeMinVisibleUntil = Time.unscaledTime + RESULT_BADGE_MIN_VISIBLE_SEC;

            if (badgeFeedbacks != null)
            {
                // The first matching entry that has a player handles the call and returns, so the
                // text fallback runs only when no usable entry exists, and only with a non-empty
                // label.
                foreach (var entry in badgeFeedbacks)
                {
                    if (entry.type != type || entry.player == null) continue;

                    // 同じ slot の前バッジを停止し、その clone を destroy
                    var prior = lastPlayedFeedbackPerSlot[(int)slot];
                    // The prior player is stopped only when it is a different player; replaying
                    // the same player skips the stop, but its tagged clones are still destroyed on
                    // the next line.
                    if (prior != null && prior != entry.player)
                        prior.StopFeedbacks();
                    DestroyClonesOfSlot(slot);
                    // Only State-slot badges may share the screen with the legacy label; any other
                    // slot hides it and drops its pending auto-hide.
                    if (slot != BadgeSlot.State)
                    {
                        if (statusBadgeRoot != null) statusBadgeRoot.SetActive(false);
                        statusAutoHideAt = 0;
                    }
                    // 再生で増えた子に slot マーカーを付ける
                    var parent = badgeAnchor != null ? badgeAnchor : transform;
                    // Children appended to the badge parent during the play call count as this
                    // badge's clones: with 4 children before and 5 after, only index 4 is tagged,
                    // and clones spawned under another parent get no marker.
                    int prevCount = parent.childCount;
                    FenmeLia.Shared.Views.FeedbackGate.PlayKeepingVisuals(entry.player);
                    for (int ci = prevCount; ci < parent.childCount; ci++)
                    {
                        var child = parent.GetChild(ci);
                        if (child == null) continue;
                        var marker = child.gameObject.GetComponent<BadgeSlotMarker>();
                        if (marker == null) marker = child.gameObject.AddComponent<BadgeSlotMarker>();
                        marker.slot = slot;
                    }
                    // Recorded so the next badge in this slot, HideSlot or HideStatus can stop
                    // this player.
                    lastPlayedFeedbackPerSlot[(int)slot] = entry.player;
                    return;
                }
            }

            // View-local fallback (prefab 未登録の type / Prefab 割当前の State バッジなど)
            if (!string.IsNullOrEmpty(fallbackLabel))
                ShowStatus(fallbackLabel, fallbackColor ?? Color.white, autoHideSeconds);
        }

        /// <summary>BadgeType から slot を導出して消去 (内部で HideSlot に変換)。</summary>
        public void HideBadge(BadgeType type) => HideSlot(type.Classify());

        /// <summary>slot 単位で完全消去 (MMFeedback は止め、clone badge も destroy)。</summary>
        public void HideSlot(BadgeSlot slot)
        {
            // Unlike HideStatus, this clears one slot only and leaves the legacy label, the
            // minimum-visible window and unmarked Badge_ clones alone.
            var prior = lastPlayedFeedbackPerSlot[(int)slot];
            if (prior != null) { prior.StopFeedbacks(); lastPlayedFeedbackPerSlot[(int)slot] = null; }
            DestroyClonesOfSlot(slot);
        }

        /// <summary>ステータスバッジ (BET / Hit / Stand / WIN! / LOSE! / Bust!) を表示。</summary>
        public void ShowStatus(string label, Color color, float autoHideSeconds = 0)
        {
            // A positive autoHideSeconds, such as 1.5 at unscaledTime 20, sets a deadline of 21.5
            // that Update checks; 0 or less leaves the label up until HideStatus runs.
            if (statusBadgeRoot != null) statusBadgeRoot.SetActive(true);
            if (statusBadgeLabel != null)
            {
                statusBadgeLabel.text = label;
                statusBadgeLabel.color = color;
            }
            statusAutoHideAt = autoHideSeconds > 0
                ? Time.unscaledTime + autoHideSeconds
                : 0;
        }

        /// <summary>
        /// Clears every badge: the legacy label, all slot players, and every Badge_*(Clone) child,
        /// marked or not. While a Result badge's window is open, it instead reschedules itself for
        /// the time left; called at 10.5 with a deadline of 12, it runs again after 1.5 seconds.
        /// </summary>
        public void HideStatus()
        {
            // 結果バッジの最低表示保護 (2 秒) — カード追加で即時クリアされないように
            if (badgeMinVisibleUntil > 0f && Time.unscaledTime < badgeMinVisibleUntil)
            {
                float remaining = badgeMinVisibleUntil - Time.unscaledTime;
                CancelInvoke(nameof(HideStatus));
                Invoke(nameof(HideStatus), remaining);
                return;
            }
            // Resetting the window means later calls hide at once until another Result badge is
            // played.
            badgeMinVisibleUntil = 0f;
            statusAutoHideAt = 0;
            if (statusBadgeRoot != null) statusBadgeRoot.SetActive(false);
            for (int i = 0; i < lastPlayedFeedbackPerSlot.Length; i++)
            {
                if (lastPlayedFeedbackPerSlot[i] != null)
                {
                    lastPlayedFeedbackPerSlot[i].StopFeedbacks();
                    lastPlayedFeedbackPerSlot[i] = null;
                }
            }
            // spawn した badge clone (badgeAnchor 直下の Badge_*(Clone)) を prefix ベースで掃除。
            DestroySpawnedBadgeClones();
        }

        /// <summary>
        /// Name-based sweep used by HideStatus: it matches any child whose name starts with Badge_
        /// and contains (Clone), regardless of its slot marker.
        /// </summary>
        private void DestroySpawnedBadgeClones()
        {
            var parent = badgeAnchor != null ? badgeAnchor : transform;
            // 末尾から走査して destroy 中の childCount roll を回避
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                var child = parent.GetChild(i);
                if (child == null) continue;
                var n = child.name;
                if (!n.StartsWith("Badge_")) continue;
                if (!n.Contains("(Clone)")) continue;
                Object.Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Slot-scoped sweep: a clone must pass the same name test and carry a BadgeSlotMarker for
        /// this slot, so unmarked clones survive it.
        /// </summary>
        private void DestroyClonesOfSlot(BadgeSlot slot)
        {
            var parent = badgeAnchor != null ? badgeAnchor : transform;
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                var child = parent.GetChild(i);
                if (child == null) continue;
                if (!child.name.StartsWith("Badge_")) continue;
                if (!child.name.Contains("(Clone)")) continue;
                var marker = child.GetComponent<BadgeSlotMarker>();
                if (marker != null && marker.slot == slot)
                    Object.Destroy(child.gameObject);
            }
        }
        /// <summary>
        /// Includes cards still in their deal animation, unlike CardCount.
        /// </summary>
        public IReadOnlyList<CardView> Cards => cards;

        /// <summary>ベット額表示を更新。0 以下なら非表示で、正値ならそのまま整数表示。
        /// controlChipStacksFromBet=true なら chip stacks も amount に一致させる。</summary>
        public void SetBet(int amount)
        {
            // Because of this guard, calling with the current amount never re-syncs stacks that
            // another component has moved; SetBet(25) twice applies only once.
            if (amount == lastSetBet) return;
            lastSetBet = amount;
            // For 0 or less the root is hidden and the label keeps its previous number.
            if (betDisplayRoot != null) betDisplayRoot.SetActive(amount > 0);
            if (betDisplayLabel != null && amount > 0)
                betDisplayLabel.text = amount.ToString();
                // (prefix 廃止: TMP 子オブジェクトに ContentSizeFitter + 直書きテキストのため修飾文字列は表示が崩れる)
            if (controlChipStacksFromBet)
                UpdateChipStacksToBet(amount);
        }

        /// <summary>ベットをチップ額に分解して 5 つの stack 高さを更新 (BettingPanel と同じロジック)。<br/>
        /// stack 数 = amount を 50/25/10/5/1 で分配した時の各額面・ stack 高さ = 初期位置 + 枚数 × 増分。<br/>
        /// 未割当の chipStackObject は何もしない。count=0 の stack は非表示にして baseline に戻す。
        /// </summary>
        private void UpdateChipStacksToBet(int amount)
        {
            // A negative amount is treated as 0, which empties every stack.
            var safe = amount > 0 ? amount : 0;
            // The split is greedy, largest denomination first: 87 gives 1×50, the remaining 37
            // gives 1×25, 12 gives 1×10, 2 gives 0×5, and 2×1 is left.
            int r50 = safe / 50;
            int rem50 = safe - r50 * 50;
            int r25 = rem50 / 25;
            int rem25 = rem50 - r25 * 25;
            int r10 = rem25 / 10;
            int rem10 = rem25 - r10 * 10;
            int r5 = rem10 / 5;
            int r1 = rem10 - r5 * 5;

            SetStackHeight(chipStackObject50, r50);
            SetStackHeight(chipStackObject25, r25);
            SetStackHeight(chipStackObject10, r10);
            SetStackHeight(chipStackObject5, r5);
            SetStackHeight(chipStackObject1, r1);
        }

        /// <summary>
        /// An empty stack is deactivated and dropped to the base y; any other stack is activated
        /// and raised by one step per chip, so 3 chips with the defaults give -0.61 + 0.018 =
        /// -0.592.
        /// </summary>
        private void SetStackHeight(Transform stack, int count)
        {
            if (stack == null) return;
            if (count <= 0)
            {
                if (stack.gameObject.activeSelf) stack.gameObject.SetActive(false);
                var lp = stack.localPosition;
                stack.localPosition = new Vector3(lp.x, chipStackBaseY, lp.z);
                return;
            }
            if (!stack.gameObject.activeSelf) stack.gameObject.SetActive(true);
            float targetY = chipStackBaseY + (chipStackYPerChip * count);
            // 高さ上限クランプ (chipStackMaxY を超えないようにする)
            if (targetY > chipStackMaxY) targetY = chipStackMaxY;
            var lpos = stack.localPosition;
            stack.localPosition = new Vector3(lpos.x, targetY, lpos.z);
        }

        /// <summary>カード合計値表示を更新。0 以下なら非表示で、正値ならそのまま整数表示。</summary>
        public void SetTotal(int total)
        {
            // Same show-when-positive rule as SetBet, so a total of 0 hides the label and keeps
            // its old text.
            if (total == lastSetTotal) return;
            lastSetTotal = total;
            if (totalDisplayRoot != null) totalDisplayRoot.SetActive(total > 0);
            if (totalDisplayLabel != null && total > 0)
                totalDisplayLabel.text = total.ToString();
        }

        /// <summary>HandView に登録されているカードのうち着地演出が完了した枚数。
        /// PlayerHand&apos;s 初期配布完了判定に使う。 (LayoutGroup active 状態に依存しない)</summary>
        public int CardCount { get { int c = 0; for (int i = 0; i < cardSettled.Count; i++) if (cardSettled[i]) c++; return c; } }

        /// <summary>
        /// Looks only at settled cards, so a face-down card still being dealt is not reported; it
        /// indexes cardSettled by the positions in cards, relying on the parallel lists.
        /// </summary>
        public bool HasFaceDown
        {
            get
            {
                for (int i = 0; i < cards.Count; i++)
                    if (cardSettled[i] && cards[i] != null && !cards[i].IsFaceUp) return true;
                return false;
            }
        }

        /// <summary>face-up カードのみで合計値を計算。Ace は 1/11 のソフト値で計算 (Play*Hand の Decision 用)。</summary>
        public int ComputeFaceUpTotal()
        {
            // Unsettled and face-down cards are skipped, and aces are counted only among the cards
            // that are included.
            int sum = 0, aces = 0;
            for (int i = 0; i < cards.Count; i++)
            {
                if (!cardSettled[i]) continue;
                if (cards[i] == null || !cards[i].IsFaceUp) continue;
                sum += cardData[i].BaseValue;
                if (cardData[i].Rank == Rank.Ace) aces++;
            }
            // Each counted ace can lower the sum by 10 while the sum exceeds 21, which treats an
            // ace's BaseValue as its high value: values 11, 10 and 5 sum to 26, and one reduction
            // gives 16.
            while (sum > 21 && aces > 0) { sum -= 10; aces--; }
            return sum;
        }

        /// <summary>
        /// Order matters: labels are created before the hide calls so the auto-created ones also
        /// start hidden, and the anchor pose is captured before any tween can move it.
        /// </summary>
        private void Awake()
        {
            if (cardParent == null) cardParent = transform;
            if (autoGenerateBadge && statusBadgeRoot == null) AutoGenerateStatusBadge();
            if (autoGenerateBadge && betDisplayRoot == null) AutoGenerateBetDisplay();
            if (autoGenerateBadge && totalDisplayRoot == null) AutoGenerateTotalDisplay();
            if (statusBadgeRoot != null) statusBadgeRoot.SetActive(false);
            if (betDisplayRoot != null) betDisplayRoot.SetActive(false);
            if (totalDisplayRoot != null) totalDisplayRoot.SetActive(false);

            // ベットアンカーの初期状態をキャプチャ (結果 sink 後に新ラウンドで戻す)
            if (betAnchor != null)
            {
                betAnchorInitialLocalPos = betAnchor.localPosition;
                betAnchorInitialLocalRot = betAnchor.localRotation;
                betAnchorInitialCaptured = true;
            }

            // chip stack 3D オブジェクトを BetAnchor 配下から自動探索 (Inspector 未割当時の安全網)
            AutoFindChipStacks();
        }

        /// <summary>未割当なら BetAnchor 配下を Find で取得。各 ChipObject_N が見つかったら参照を確立する。</summary>
        private void AutoFindChipStacks()
        {
            // Transform.Find matches direct children by name, so stacks nested deeper under
            // betAnchor are not found; references that are already assigned are never replaced.
            if (betAnchor == null) return;
            if (chipStackObject1 == null)  chipStackObject1  = betAnchor.Find("ChipObject_1");
            if (chipStackObject5 == null)  chipStackObject5  = betAnchor.Find("ChipObject_5");
            if (chipStackObject10 == null) chipStackObject10 = betAnchor.Find("ChipObject_10");
            if (chipStackObject25 == null) chipStackObject25 = betAnchor.Find("ChipObject_25");
            if (chipStackObject50 == null) chipStackObject50 = betAnchor.Find("ChipObject_50");
        }

        /// <summary>勝ち/負け結果アニメを開始。BetAnchor を winSinkTarget / loseSinkTarget へ移動。文字演出の 0.5 秒後に呼ばれる前提。</summary>
        public void AnimateBetByResult(bool isWin)
        {
            // Returns without moving when the anchor or the chosen target is missing, so a null
            // loseSinkTarget leaves the chips in place on a loss.
            if (betAnchor == null) return;
            var target = isWin ? winSinkTarget : loseSinkTarget;
            if (target == null) return;
            // Killing existing tweens first keeps an earlier sink, or another component's tween on
            // this transform, from competing with this move.
            betAnchor.DOKill();
            // DOMove heads in world space toward the target position sampled now; if the target
            // moves afterwards, the tween does not follow it.
            betAnchor.DOMove(target.position, betSinkDuration).SetEase(betSinkEase);
        }

        /// <summary>betAnchor を Awake で記録した位置・回転へ戻す。新ラウンド開始時に呼ぶ。</summary>
        public void ResetBetAnchor()
        {
            // Killing tweens first matters: a sink tween still running would otherwise keep moving
            // the anchor away after it has been put back.
            if (betAnchor == null || !betAnchorInitialCaptured) return;
            betAnchor.DOKill();
            betAnchor.localPosition = betAnchorInitialLocalPos;
            betAnchor.localRotation = betAnchorInitialLocalRot;
        }

        // ====== Unity lifecycle ======

        private void Update()
        {
            // The auto-hide deadline is compared with unscaled time, so it still fires when
            // timeScale is 0.
            if (statusAutoHideAt > 0 && Time.unscaledTime >= statusAutoHideAt)
                HideStatus();

            // 自動生成の badge / bet / total text も Camera に常時向かせる
            // (領置 prefab 側の billboard は MMF_Pool の Activate が SetActive 復帰判定と
            // 競合して Update が呼ばれない事例あり、最も確実な Update ベースで保証)。
            BillboardAutoTextToCamera();
        }

        /// <summary>autogen statusBadgeRoot / betDisplayRoot / totalDisplayRoot のうち active なものを
        /// Camera.main.transform.rotation に常時合わせる。
        /// MMF 経由で出す prefab badge は対象外。</summary>
        private void BillboardAutoTextToCamera()
        {
            // Copies the camera's rotation rather than aiming at its position, so each label lies
            // parallel to the view plane; inactive labels are skipped.
            if (_cachedMainCam == null) _cachedMainCam = Camera.main;
            if (_cachedMainCam == null) return;
            var camRot = _cachedMainCam.transform.rotation;
            if (statusBadgeRoot != null && statusBadgeRoot.activeSelf)
                statusBadgeRoot.transform.rotation = camRot;
            if (betDisplayRoot != null && betDisplayRoot.activeSelf)
                betDisplayRoot.transform.rotation = camRot;
            if (totalDisplayRoot != null && totalDisplayRoot.activeSelf)
                totalDisplayRoot.transform.rotation = camRot;
        }


        /// <summary>この手札の全カードを破棄し、手札をリセットする。fallback badge はシーン専有のため除外。</summary>
        public void Clear()
        {
            // Destroys the card wrappers and empties the three parallel lists together; bet,
            // total, badges, the bet anchor and the lastSetBet and lastSetTotal guards are not
            // touched here.
            foreach (var c in cards)
                if (c != null) Destroy(c.gameObject);
            cards.Clear();
            cardData.Clear();
            cardSettled.Clear();
        }

        /// <summary>カードを右端に追加してアニメーション付きで着地させる（onSettled = 着地アニメ完了時に呼ばれる）。
        /// 初期配布 2 枚までは中央寄せ (cardSpacing/2 刻み)、それ以降は右に slot map 設計で追加され
        /// 既存カードが動かないようにする (Hit シーケンスの横ずれバグ対策)。</summary>
        public CardView AddCard(Card card, bool faceUp, System.Action onSettled = null)
        {
            // With a missing registry or prefab, nothing is created or recorded and onSettled is
            // never called; the caller gets only a null return.
            Debug.Log($"[BJ] HandView({name}).AddCard {card} faceUp={faceUp}");
            if (registry == null)
            {
                Debug.LogError("[HandView] registry not assigned on " + name);
                return null;
            }

            // 1. 実体カードを生成
            var prefab = registry.Get(card);
            if (prefab == null)
            {
                Debug.LogWarning($"[HandView] No prefab for {card} on {name}");
                return null;
            }

            // 1.5 CardView を付けるラッパー + 全体回転用の GameObject を用意（実体回転と独立させて着地演出を両立）
            var clone = new GameObject($"Card_{card.Suit}_{card.Rank}");
            clone.transform.SetParent(cardParent, false);
            clone.transform.localPosition = Vector3.zero;
            clone.transform.localRotation = Quaternion.Euler(cardLocalEuler);

            var instance = Instantiate(prefab, clone.transform);
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;
            instance.transform.localScale = Vector3.one;

            // 1.6 Deck 裏面（別 prefab）
            GameObject deckInstance = null;
            // Without a deck prefab, CardView is initialized with a null back object.
            if (registry.DeckPrefab != null)
            {
                deckInstance = Instantiate(registry.DeckPrefab, clone.transform);
                deckInstance.transform.localPosition = Vector3.zero;
                deckInstance.transform.localRotation = Quaternion.identity;
                deckInstance.transform.localScale = new Vector3(1f, 0.037037037f, 1f);
            }

            var cardView = clone.AddComponent<CardView>();
            cardView.Initialize(instance, deckInstance);
            // Set instantly so the card appears already showing the requested side before the deal
            // animation starts.
            cardView.SetFaceUp(faceUp, instant: true);

            // All three lists grow together, so index i refers to the same card in each; the
            // settled flag starts false, so CardCount ignores the card until the deal finishes.
            cards.Add(cardView);
            cardData.Add(card);
            cardSettled.Add(false);
            // Index captured for the completion callback; the bounds check there keeps a callback
            // that arrives after Clear from writing past the emptied list.
            int settledIdx = cards.Count - 1;

            // 2. レイアウト（右端へスナップ、アニメは CardView 側が実装）
            Layout();

            // 3. 着地演出（CardView 側で回転・着地スナップ）。完了時に settled フラグを立てて onSettled
            cardView.PlayDealAnimation(() =>
            {
                if (settledIdx < cardSettled.Count) cardSettled[settledIdx] = true;
                onSettled?.Invoke();
            });

            return cardView;
        }

        /// <summary>手札内の裏向き (hole) カードをすべて表向きにする。ディーラーの手札を公開する時に使う。</summary>
        public void RevealHole(System.Action onComplete = null)
        {
            Debug.Log($"[BJ] HandView({name}).RevealHole cards={cards.Count}");
            // Every face-down card is counted before any flip starts, so the callbacks count down
            // from a fixed total and onComplete fires once: with two hole cards, the first
            // completion leaves 1 and the second reaches 0.
            int faceDownCount = 0;
            foreach (var cv in cards)
                if (cv != null && !cv.IsFaceUp) faceDownCount++;
            // With nothing to flip, the callback runs right away, so a caller waiting on it is not
            // left hanging.
            if (faceDownCount == 0)
            {
                onComplete?.Invoke();
                return;
            }
            int remaining = faceDownCount;
            foreach (var cv in cards)
            {
                if (cv == null || cv.IsFaceUp) continue;
                cv.SetFaceUp(true, instant: false, onComplete: () =>
                {
                    if (--remaining <= 0) onComplete?.Invoke();
                });
            }
        }

        // 初期配布 2 枚 (initialCenteredCount) までは中央寄せ (cardSpacing/2 を刻む)、
        // それ以降は右にスライドして追加する slot 設計。
        // これにより既存カードが Hit 後に動かず、ディーラー中央(左2枚) / プレイヤー中央(右3枚) の関係が保たれる。
        private void Layout()
        {
            // Only the newest card is positioned; earlier cards keep their slots, so a Hit never
            // shifts cards already dealt.
            if (cards.Count == 0) return;
            // With 2 centered slots and spacing 0.045, start is -0.0225, so indexes 0, 1 and 2
            // land at x = -0.0225, 0.0225 and 0.0675, and at y = 0, 0.001 and 0.002, each card
            // slightly above the one before.
            float start = -(initialCenteredCount - 1) * 0.5f * cardSpacing;
            int last = cards.Count - 1;
            var card = cards[last].transform;
            card.localPosition = new Vector3(start + last * cardSpacing, last * 0.001f, 0);
        }
    }
}
