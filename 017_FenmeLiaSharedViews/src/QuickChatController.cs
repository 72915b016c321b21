/*
 * Runs the quick-chat UI. A button toggles a popup whose phrase list is cloned from templates on
 * first open. Picking a phrase closes the popup, shows it in the player's own bubble and raises
 * PhraseSent for whatever sender subscribes. Remote phrases come in through ShowRemote and take
 * the same bubble path, keyed by seat id, with one reusable bubble per seat. Mount markers can
 * move the chat button or popup window under themselves, applied from Awake and from each marker's
 * OnEnable, so either order works.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FenmeLia.Shared.Views
{
    /// <summary>
    /// クイックチャット（よく使う言葉）UI を制御する共通コンポーネント。
    /// 各ゲームシーンの Canvas に配置し、ボタン・ポップアップ・バブルの参照を
    /// インスペクターで接続する。
    ///
    /// 表示名はローカライズテーブル "QuickChatStrings" のキーで解決するため、
    /// 言語が変わってもシーン側の対応は不要。
    ///
    /// 通信（MASH の送信）はこのスクリプトから GameCommand / RPC を呼ばず、
    /// static の PhraseSent イベントを発火するだけにしている。ゲームごとの
    /// GameShell が QuickChatRelay.Attach(...) でトークン送信関数を登録する。
    /// </summary>
    public sealed class QuickChatController : MonoBehaviour
    {
        /// <summary>自分自身のバブルが付く、シーン階層上の固定アンカー名。</summary>
        public const string LocalSeatId = "local";

        // ------------------------------------------------------------------
        // 言葉の定義（表示名はローカライズテーブルでキー解決する。
        // カテゴリ→キー列。行は1カテゴリにつき1行）
        // ------------------------------------------------------------------
        public static readonly (string category, string[] keys)[] Catalog =
        {
            ("qc_cat_greet",  new[] { "qc_greet_1", "qc_greet_2", "qc_greet_3" }),
            ("qc_cat_bye",    new[] { "qc_bye_1", "qc_bye_2", "qc_bye_3" }),
            ("qc_cat_match",  new[] { "qc_match_1", "qc_match_2", "qc_match_3", "qc_match_4" }),
            ("qc_cat_win",    new[] { "qc_win_1", "qc_win_2", "qc_win_3", "qc_win_4" }),
            ("qc_cat_lose",   new[] { "qc_lose_1", "qc_lose_2", "qc_lose_3", "qc_lose_4" }),
            ("qc_cat_react",  new[] { "qc_react_1", "qc_react_2", "qc_react_3", "qc_react_4" }),
            ("qc_cat_cheer",  new[] { "qc_cheer_1", "qc_cheer_2", "qc_cheer_3", "qc_cheer_4" }),
            ("qc_cat_manner", new[] { "qc_manner_1", "qc_manner_2", "qc_manner_3", "qc_manner_4" }),
        };

        /// <summary>
        /// Set by each Awake, so with several controllers the last to wake receives ShowRemote and
        /// mount calls; cleared in OnDestroy only while it still points at the destroyed instance.
        /// </summary>
        public static QuickChatController Instance { get; private set; }

        /// <summary>ローカル選択発火。引数は言葉のエントリキー。</summary>
        public static event Action<string> PhraseSent;

        // ------------------------------------------------------------------
        // Inspector 参照
        // ------------------------------------------------------------------
        [Header("Buttons")]
        [SerializeField] private Button chatButton;
        /// <summary>
        /// Dim and close buttons only close the popup, while chatButton toggles it.
        /// </summary>
        [SerializeField] private Button dimButton;
        [SerializeField] private Button closeButton;

        [Header("Popup")]
        [SerializeField] private GameObject popupRoot;          // パネル本体（inactive ＝閉）
        /// <summary>
        /// Parent of the generated list: each category adds a header clone and a row clone here as
        /// siblings, so the eight catalog entries give 16 children.
        /// </summary>
        [SerializeField] private RectTransform contentRoot;     // 一覧の親
        /// <summary>
        /// The three templates below are only cloned; if any of them or contentRoot is unset, the
        /// list is not built.
        /// </summary>
        [SerializeField] private GameObject categoryHeaderTemplate;
        [SerializeField] private GameObject rowTemplate;
        [SerializeField] private GameObject phraseButtonTemplate;

        [Header("Bubble")]
        [SerializeField] private QuickChatBubble bubbleTemplate;
        [SerializeField] private RectTransform bubbleLayer;
        /// <summary>
        /// Fallbacks used by ResolveAnchor: the local one only for seat id "local", the remote one
        /// for every other seat id with no registered anchor.
        /// </summary>
        [Tooltip("seatId=\"local\" の QuickChatBubbleAnchor がシーンに無い時に使う自分用フォールバック位置。")]
        [SerializeField] private RectTransform fallbackLocalAnchor;
        [Tooltip("該当 seatId のアンカーがシーンに無い時に使う相手用フォールバック位置。")]
        [SerializeField] private RectTransform fallbackRemoteAnchor;

        /// <summary>seatId → 表示中バブル。再表示はテキスト差し替えのみ（毎回生やさない）。</summary>
        private readonly Dictionary<string, QuickChatBubble> bubbles =
            new Dictionary<string, QuickChatBubble>();

        /// <summary>
        /// True only once the templates were all present and the list was generated; stays false
        /// otherwise, so a later open retries the build.
        /// </summary>
        private bool popupBuilt;

        /// <summary>
        /// ポップアップパネルを <see cref="QuickChatMount"/> 部品へ移設済みのとき、そのパネル。
        /// 移設していなければ <c>null</c>。
        /// </summary>
        private RectTransform mountedWindow;

        private void Awake()
        {
            Instance = this;

            // Buttons get no clicks without an EventSystem, so one with a standalone input module
            // is created when the scene has none.
            if (FindFirstObjectByType<EventSystem>() == null)
            {
                new GameObject("EventSystem",
                    typeof(EventSystem), typeof(StandaloneInputModule));
            }

            // Each button is optional; a missing reference just leaves that action unwired.
            if (chatButton != null)
                chatButton.onClick.AddListener(TogglePopup);
            if (dimButton != null)
                dimButton.onClick.AddListener(ClosePopup);
            if (closeButton != null)
                closeButton.onClick.AddListener(ClosePopup);

            // The popup starts closed whatever its scene state, so the first TogglePopup opens it.
            if (popupRoot != null)
                popupRoot.SetActive(false);

            // シーン内のモック配置器（QuickChatMount）を拾って可視要素を差し込む。
            // モック未配置のゲームでは何も移設しない＝既定部品のまま＝完全に無影響。
            var mounts = FindObjectsByType<QuickChatMount>(FindObjectsSortMode.None);
            // Mounts found here are applied now, and mounts enabled later apply themselves. The
            // search is unsorted, so with two mounts of the same part the final parent is not
            // fixed.
            for (int i = 0; i < mounts.Length; i++)
                ApplyMount(mounts[i]);
        }

        /// <summary>
        /// QuickChatMount の部品種別に応じて、チャットボタン／ポップアップパネルを
        /// その GameObject の子へ移設する。
        /// モックの OnEnable からも呼ばれるので、Awake の順序に関係なく差し替わる。
        /// </summary>
        public void ApplyMount(QuickChatMount mount)
        {
            if (mount == null) return;

            // 可視ボタンは削除せず親だけ差し替える。
            if (mount.Part == QuickChatMount.MountPart.ChatButton)
            {
                // The button keeps its listeners and state; only its parent and centering change.
                if (chatButton != null)
                    Reparent(chatButton.transform as RectTransform, mount.transform);
                return; // この接続は終わり
            }

            if (mount.Part != QuickChatMount.MountPart.PopupWindow) return;

            // After a first move the Window child is no longer under popupRoot, so Find returns
            // null and mountedWindow is used instead; this lets a second mount take the window
            // from the first.
            RectTransform window = popupRoot != null
                ? popupRoot.transform.Find("Window") as RectTransform
                : mountedWindow;
            if (window == null) window = mountedWindow;
            // Already under this mount means nothing to do, so calls from both Awake and the
            // mount's OnEnable are harmless.
            if (window == null || window.parent == mount.transform) return;

            Reparent(window, mount.transform);
            mountedWindow = window;

            // The moved window gets its own canvas with override sorting at order 501 and a
            // GraphicRaycaster, which a nested override-sorted canvas needs for its clicks to be
            // detected.
            var canvas = window.GetComponent<Canvas>();
            if (canvas == null) canvas = window.gameObject.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = 501;
            if (window.GetComponent<GraphicRaycaster>() == null)
                window.gameObject.AddComponent<GraphicRaycaster>();

            // Visibility follows popupRoot: hidden while the popup is closed, shown while it is
            // open.
            window.gameObject.SetActive(popupRoot != null && popupRoot.activeSelf);
        }

        /// <summary>
        /// RectTransform を移設先の子にし、アンカーとピボットを中心に、位置を原点に揃える。
        /// </summary>
        private static void Reparent(RectTransform rt, Transform parent)
        {
            // Returns without touching layout when already parented, keeping the current
            // placement.
            if (rt == null || parent == null || rt.parent == parent) return;
            // worldPositionStays false keeps local values, which are then reset so the element
            // sits centered on its new parent.
            rt.SetParent(parent, false);
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        // ==================================================================
        // ポップアップ制御
        // ==================================================================
        public void TogglePopup()
        {
            // Open state is read from popupRoot alone; without it the toggle does nothing, even if
            // a window was mounted.
            if (popupRoot == null) return;
            if (popupRoot.activeSelf) ClosePopup();
            else OpenPopup();
        }

        public void OpenPopup()
        {
            if (popupRoot == null) return;
            // The list is built lazily on first open. The mounted window is shown separately
            // because it is no longer a child of popupRoot.
            BuildPopupIfNeeded();
            popupRoot.SetActive(true);
            if (mountedWindow != null) mountedWindow.gameObject.SetActive(true);
        }

        public void ClosePopup()
        {
            // Each side is hidden independently, for the same reason as in OpenPopup.
            if (popupRoot != null) popupRoot.SetActive(false);
            if (mountedWindow != null) mountedWindow.gameObject.SetActive(false);
        }

        // ==================================================================
        // 受信した相手の言葉（ゲーム側 Relay が呼ぶ正規窓口）
        // ==================================================================
        public static void ShowRemote(string seatId, string phraseKey)
        {
            // Dropped silently when no controller is alive; otherwise takes the same bubble path
            // as a local pick.
            if (Instance != null) Instance.ShowBubbleFor(seatId, phraseKey);
        }

        // ==================================================================
        // ポップアップ構築（初回のみ・テンプレート複製）
        // ==================================================================
        private void BuildPopupIfNeeded()
        {
            if (popupBuilt) return;
            if (contentRoot == null || categoryHeaderTemplate == null
                || rowTemplate == null || phraseButtonTemplate == null)
                return; // テンプレ未配線なら黙ってスキップ（他ゲームへの影響なし）

            popupBuilt = true;

            // Catalog order is display order: header, then row, per category. The eight categories
            // hold 30 keys (3+3+4×6), giving 30 phrase buttons.
            foreach (var group in Catalog)
            {
                string catKey = group.category;
                string[] phraseKeys = group.keys;

                // カテゴリ見出し（キー解決ラベルを子テンプレから差し替える）
                var header = Instantiate(categoryHeaderTemplate, contentRoot);
                header.name = "Header_" + catKey;
                // The search includes inactive children, since a template label may be inactive;
                // SetKey resolves the text before the header is activated.
                var headerText = header.GetComponentInChildren<QuickChatLocalizedText>(true);
                if (headerText != null) headerText.SetKey(catKey);
                header.SetActive(true);

                // カテゴリ内のボタン行
                var row = Instantiate(rowTemplate, contentRoot);
                row.name = "Row_" + catKey;
                row.SetActive(true);

                foreach (var phraseKey in phraseKeys)
                {
                    var btn = Instantiate(phraseButtonTemplate, row.transform);
                    btn.name = "Phrase_" + phraseKey;
                    var label = btn.GetComponentInChildren<QuickChatLocalizedText>(true);
                    if (label != null) label.SetKey(phraseKey);

                    // Each listener reports the key of its own button, e.g. the button named
                    // Phrase_qc_win_1 sends "qc_win_1".
                    string captured = phraseKey;
                    // The phrase template must carry a Button on its root; the result is used
                    // without a null check.
                    var b = btn.GetComponent<Button>();
                    b.onClick.AddListener(() => OnPhraseClicked(captured));
                    btn.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Order: close the popup, show the player's own bubble, then raise PhraseSent. The local
        /// bubble appears even with no subscriber, and a sender attached through QuickChatRelay has
        /// its exceptions swallowed before they reach here.
        /// </summary>
        private void OnPhraseClicked(string phraseKey)
        {
            ClosePopup();
            ShowBubbleFor(LocalSeatId, phraseKey); // 自分の吹き出しを出す

            PhraseSent?.Invoke(phraseKey); // 通信担当にトークン送信を頼む（MASH は触らない）
        }

        // ==================================================================
        // 吹き出し表示（seatId ベースで生やし分け。
        // 固定アンカーがシーンに無い時は fallback から生やす）
        // ==================================================================
        private void ShowBubbleFor(string seatId, string phraseKey)
        {
            // Without a template or an anchor the phrase is dropped without error.
            if (bubbleTemplate == null) return;

            var anchorTransform = ResolveAnchor(seatId);
            if (anchorTransform == null) return; // どこにも出せない → 黙ってスキップ

            QuickChatBubble bubble;
            // A bubble destroyed by Unity compares equal to null, so it is recreated instead of
            // reused.
            if (!bubbles.TryGetValue(seatId, out bubble) || bubble == null)
            {
                bubble = Instantiate(bubbleTemplate, anchorTransform);
                bubble.name = "Bubble_" + seatId;
                bubbles[seatId] = bubble;
            }
            else if (bubble.transform.parent != anchorTransform)
            {
                // シーン配置換え等でアンカーが動いた場合の補正
                bubble.transform.SetParent(anchorTransform, false);
            }

            // 据え付け（アンカー中央に吹き出しの下端中央を合わせる）
            var rt = (RectTransform)bubble.transform;
            // Centered anchors with a bottom-center pivot put the bubble's lower edge at the
            // anchor's center, so it rises above the anchor; position and scale are reset each
            // time so reused or reparented bubbles land the same way.
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0f);
            rt.anchoredPosition = Vector2.zero;
            rt.localScale = Vector3.one;

            // A key with no table entry is shown as the key itself.
            bubble.Show(QuickChatL10n.T(phraseKey));
        }

        private Transform ResolveAnchor(string seatId)
        {
            // A registered anchor for the seat always wins. Otherwise "local" uses
            // fallbackLocalAnchor and any other id uses fallbackRemoteAnchor; e.g. an unregistered
            // "seat3" lands on the remote fallback, or gets null if that is unset.
            var reg = QuickChatBubbleAnchor.Find(seatId);
            if (reg != null) return reg.transform;
            return seatId == LocalSeatId
                ? (fallbackLocalAnchor != null ? fallbackLocalAnchor.transform : null)
                : (fallbackRemoteAnchor != null ? fallbackRemoteAnchor.transform : null);
        }
    }
}
