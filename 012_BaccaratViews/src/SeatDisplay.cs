/*
 * Shows up to five other players' seats as UI boxes under a root RectTransform, refreshed every
 * frame from the game session. Update takes the player list from the session, or a mock list when
 * mockOthers is above zero, checks whether the round-result window is open, and passes both to
 * RefreshBoxes. RefreshBoxes first calls EnsureBoxes, which fills a fixed five-slot array by
 * reusing children named Seat_1..Seat_5 and creating the missing ones from the prefab or inline.
 * Each player's server seat is then turned into a display seat relative to the local seat, and the
 * matching box is placed, scaled and filled; boxes left unused are hidden. ClearBoxes undoes the
 * setup by destroying the boxes created here, hiding the reused ones, and removing stray Seat_
 * children.
 */
using System;
using System.Collections.Generic;
using Baccarat.Adapters;
using Minigame.Shell;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Baccarat.Views
{
    // ============================================================
    // SeatDisplay.cs — 他プレイヤーの席 (最大 5 席) を UI 上に示すコンポーネント (多人数席)。
    //
    // 設計:
    //  - 席位置は seatRoot (RectTransform ルート) を親にして座標を指定する。
    //  - 表示はサーバー席番を、手元から見た席番 (TableLayout.DisplaySeatOf) に変換してから行う。
    //  - シーン配置済みの Seat_1..Seat_5 を再利用し、無い分は SeatBox プレハブを seatRoot 配下に
    //    Instantiate する (プレハブ未設定なら inline 生成)。
    //
    // 表示仕様:
    //  - OtherPlayers は最大 5 人。手元から見た席番 (displaySeat) の位置に描画し、空席は非表示。
    //  - エディタ確認用に mockOthers (0..5) で疑似人数を表示可能。
    // ============================================================
    public sealed class SeatDisplay : MonoBehaviour
    {
        /// <summary>
        /// Awake looks this up when it is unassigned. Update reads Session and Fsm from it each
        /// frame; if it is null, only mock players can appear.
        /// </summary>
        [SerializeField] private BaccaratGame game;

        [Tooltip("席ボックスを配置する RectTransform (2D canvas、1280x720 基準)。null なら自身。")]
        [SerializeField] private RectTransform seatRoot;

        [Tooltip("席 1 個分の SeatBox プレハブ。null なら inline 生成 (legacy 互換)。")]
        [SerializeField] private SeatBox seatBoxPrefab;

        /// <summary>
        /// Used only by the inline build, as the box size and for label width: with the default 180
        /// wide, both labels are 168 wide.
        /// </summary>
        [SerializeField] private Vector2 boxSize = new Vector2(180f, 92f);
        [SerializeField] private Color boxColor = new Color(0.06f, 0.09f, 0.16f, 0.72f);
        [Header("Legacy inline build (seatBoxPrefab=null 時のみ参照)")]
        [SerializeField] private Sprite boxSprite;

        [Header("Editor Preview")]
        [Tooltip("エディタ確認用: N 人 (1〜5) の疑似他プレイヤーを表示。0 で実 OtherPlayers を表示。")]
        [Range(0, 5)]
        [SerializeField] private int mockOthers = 0;

        /// <summary>
        /// Indexed by display seat minus one, so slot 0 holds display seat 1.
        /// </summary>
        private readonly SeatBox[] boxes = new SeatBox[5];
        /// <summary>
        /// True for boxes created by EnsureBoxes and false for reused scene children; ClearBoxes
        /// destroys only the true ones.
        /// </summary>
        private readonly bool[] dynamicallySpawned = new bool[5];
        /// <summary>
        /// Per-call marks of which slots got a player, reused to avoid allocating; reset at the
        /// start of every RefreshBoxes.
        /// </summary>
        private readonly bool[] occupiedScratch = new bool[5];
        private static readonly string[] MockNames = { "Player B", "Player C", "Player D", "Player E", "Player F" };
        /// <summary>
        /// Cached after the first inline build borrows it, then reused for later labels.
        /// </summary>
        private TMP_FontAsset font;

        // ----------------------------------------------------------
        // 起動
        // ----------------------------------------------------------
        private void EnsureBoxes()
        {
            if (seatRoot == null) seatRoot = transform as RectTransform;
            // If the component is not on a RectTransform and no root is set, nothing is built, and
            // RefreshBoxes then skips every null slot.
            if (seatRoot == null) return;

            // まずシーン配置済み (Seat_1..Seat_5) を探して再利用。
            for (int i = 0; i < 5; i++)
            {
                // Filled slots are kept, so once all five exist later calls do no child lookups.
                if (boxes[i] != null) continue;
                var t = seatRoot.Find($"Seat_{i + 1}");
                if (t == null) continue;
                var sb = t.GetComponent<SeatBox>();
                // A Seat_ child without a SeatBox is ignored and a new box is spawned for that
                // slot.
                if (sb == null) continue;
                boxes[i] = sb;
                dynamicallySpawned[i] = false;
            }

            // 欠けている分を spawn。
            for (int i = 0; i < 5; i++)
            {
                if (boxes[i] != null) continue;
                boxes[i] = seatBoxPrefab != null ? InstantiateFromPrefab(i) : BuildInline(i);
                dynamicallySpawned[i] = true;
            }
        }

        private SeatBox InstantiateFromPrefab(int idx)
        {
            // worldPositionStays false keeps the prefab's local layout relative to seatRoot.
            var sb = UnityEngine.Object.Instantiate(seatBoxPrefab, seatRoot, false);
            sb.name = $"Seat_{idx + 1}";
            // Every child of the copy gets the root's layer, not only the top object.
            SetLayerRecursive(sb.gameObject, seatRoot.gameObject.layer);
            // New boxes start hidden; RefreshBoxes activates only seats that have a player.
            sb.gameObject.SetActive(false);
            return sb;
        }

        private static void SetLayerRecursive(GameObject go, int layer)
        {
            go.layer = layer;
            Transform tr = go.transform;
            for (int i = 0; i < tr.childCount; i++)
            {
                SetLayerRecursive(tr.GetChild(i).gameObject, layer);
            }
        }

        private SeatBox BuildInline(int idx)
        {
            if (font == null) BorrowFont();

            var go = new GameObject($"Seat_{idx + 1}", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(SeatBox));
            go.layer = seatRoot.gameObject.layer;
            var rt = (RectTransform)go.transform;
            rt.SetParent(seatRoot, false);
            // Centred pivot and anchors make the anchoredPosition set later from TableLayout
            // measure from the root's centre.
            rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = boxSize;
            // 配置位置は RefreshBoxes 時に TableLayout から反映するので、ここでは 0 のままにしておく。

            var bg = go.GetComponent<Image>();
            bg.sprite = boxSprite;
            bg.type = Image.Type.Sliced;
            bg.color = boxColor;
            bg.raycastTarget = false;

            // Name sits 26 above the box centre and info 16 below it, each 12 narrower than the
            // box.
            var name = MakeText(rt, "Name", new Vector2(0, 26f), new Vector2(boxSize.x - 12f, 32f), 22f, new Color(1f, 0.95f, 0.6f));
            var info = MakeText(rt, "Info", new Vector2(0, -16f), new Vector2(boxSize.x - 12f, 52f), 18f, Color.white);

            var sb = go.GetComponent<SeatBox>();
            WireSeatBoxFields(sb, bg, name, info);
            go.SetActive(false);
            return sb;
        }

        /// <summary>
        /// Sets SeatBox's non-public background, nameLabel and infoLabel fields by reflection; if a
        /// field name is not found, the null-conditional skips it and the box lacks that reference.
        /// </summary>
        private static void WireSeatBoxFields(SeatBox sb, Image bg, TMP_Text name, TMP_Text info)
        {
            var t = typeof(SeatBox);
            t.GetField("background", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.SetValue(sb, bg);
            t.GetField("nameLabel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.SetValue(sb, name);
            t.GetField("infoLabel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.SetValue(sb, info);
        }

        /// <summary>
        /// 表示する他席一覧と自分の席番を返す。mockOthers > 0 の時は疑似プレイヤーを返す。
        /// </summary>
        private List<RemotePlayerView> GetOthers(IGameSession s, out int mySeat)
        {
            // Mock mode ignores the session entirely and treats the local seat as 0.
            if (mockOthers > 0) { mySeat = 0; return MakeMock(mockOthers); }
            mySeat = s != null ? s.MySeatIndex : 0;
            var list = new List<RemotePlayerView>();
            // A new list is built on every call, so the caller never holds the session's own
            // collection.
            if (s != null) foreach (var o in s.OtherPlayers) list.Add(o);
            return list;
        }

        private static List<RemotePlayerView> MakeMock(int n)
        {
            var l = new List<RemotePlayerView>();
            // Mock values, traced: i=0 is seat 1 with 100 chips and Player bet 20; i=1 is seat 2,
            // 88 chips, Banker 15; i=2 is seat 3, 76 chips, Tie 5; i=3 bets Player again.
            int mockCount = Mathf.Clamp(n, 0, 5);
            for (int i = 0; i < mockCount; i++)
            {
                l.Add(new RemotePlayerView {
                    SessionId = "mock" + i,
                    Name = MockNames[i],
                    SeatIndex = i + 1,
                    Chips = 100 - i * 12,
                    BetPlayer = i % 3 == 0 ? 20 : 0,
                    BetBanker = i % 3 == 1 ? 15 : 0,
                    BetTie = i % 3 == 2 ? 5 : 0
                });
            }
            return l;
        }

        // ----------------------------------------------------------
        // フォント借用
        // ----------------------------------------------------------
        private void BorrowFont()
        {
            // 言語設定のフォントを優先し、無ければシーン内の TMP_Text から借用する。
            if (ActiveLanguageSettings.Current == null)
            {
                // Language settings come from the active asset profile only when none are active
                // yet.
                var profile = Baccarat.Settings.BaccaratAssetProfile.LoadActive();
                if (profile != null && profile.languageSettings != null)
                {
                    ActiveLanguageSettings.Set(profile.languageSettings);
                }
            }

            var authored = ActiveLanguageSettings.GetFontForCurrentLocale();
            if (authored != null)
            {
                font = authored;
                return;
            }

            // Fallback scans every loaded TMP_Text, keeping only those in a valid scene, and takes
            // the first with a font. If none is found, font stays null, MakeText keeps TMP's
            // default, and the next inline build tries again.
            var any = Resources.FindObjectsOfTypeAll<TMP_Text>();
            foreach (var t in any)
            {
                if (t.gameObject.scene.IsValid() && t.font != null)
                {
                    font = t.font;
                    return;
                }
            }
        }

        private TMP_Text MakeText(RectTransform parent, string name, Vector2 pos, Vector2 size, float fs, Color col)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer)) { layer = parent.gameObject.layer };
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = pos;
            var tm = go.AddComponent<TextMeshProUGUI>();
            if (font != null)
            {
                tm.font = font;
            }
            tm.fontSize = fs;
            tm.fontStyle = FontStyles.Bold;
            tm.alignment = TextAlignmentOptions.Center;
            tm.color = col;
            tm.raycastTarget = false;
            return tm;
        }

        // ----------------------------------------------------------
        // MonoBehaviour
        // ----------------------------------------------------------
        private void Awake()
        {
            // Lookup happens once, in Awake; a game created later is not picked up.
            if (game == null) game = FindAnyObjectByType<BaccaratGame>();
            if (seatRoot == null) seatRoot = transform as RectTransform;
        }

        private void Update()
        {
            var s = game != null ? game.Session : null;
            int mySeat;
            IList<RemotePlayerView> others = GetOthers(s, out mySeat);
            // The result flag needs both a session and an FSM; ChipResultBadge decides from the
            // current phase.
            bool showResult = s != null && game.Fsm != null && ChipResultBadge.IsResultWindow(game.Fsm.CurrentPhase);
            RefreshBoxes(others, mySeat, showResult);
        }

        // ----------------------------------------------------------
        // 更新
        // ----------------------------------------------------------
        /// <summary>
        /// 各席の表示を更新する (生存席だけ可視化、空席は非表示)。席番は displaySeat (手元から見た席番) に変換している。
        /// </summary>
        public void RefreshBoxes(IList<RemotePlayerView> others, int mySeat, bool showResult = false)
        {
            // Called on every refresh, so slots emptied by ClearBoxes are rebuilt on the next
            // frame.
            EnsureBoxes();

            // マークを一度クリア
            for (int i = 0; i < 5; i++) occupiedScratch[i] = false;

            int n = (others != null) ? others.Count : 0;
            for (int k = 0; k < n; k++)
            {
                var o = others[k];
                if (o == null) continue;
                // Display seats outside 1..5 are skipped and get no box.
                int displaySeat = TableLayout.DisplaySeatOf(o.SeatIndex, mySeat);   // 1..userMax 相当
                if (displaySeat < 1 || displaySeat > 5) continue;
                int idx = displaySeat - 1;
                var box = boxes[idx];
                if (box == null) continue;

                // Marking keeps the hide loop below away from this slot; if two players map to the
                // same display seat, the later one overwrites the box.
                occupiedScratch[idx] = true;
                box.gameObject.SetActive(true);
                var rt = box.Rect;
                if (rt != null)
                {
                    rt.anchoredPosition = TableLayout.GetDisplayAnchorPosition(displaySeat);
                    float sc = TableLayout.GetDisplayScale(displaySeat);
                    rt.localScale = new Vector3(sc, sc, 1f);
                }
                box.Apply(o.Name, o.Chips, o.BetPlayer, o.BetBanker, o.BetTie, o.BustedOut, o.RoundDelta, showResult);
            }

            for (int i = 0; i < 5; i++)
            {
                if (boxes[i] == null) continue;
                if (occupiedScratch[i]) continue;
                // Checking activeSelf first avoids calling SetActive on boxes that are already
                // hidden.
                if (boxes[i].gameObject.activeSelf) boxes[i].gameObject.SetActive(false);
            }
        }

        /// <summary>座席表示 (displaySeat = 1..5) から SeatBox を返す。範囲外または非表示なら null。</summary>
        public SeatBox GetBoxByDisplay(int disp)
        {
            // Hidden boxes count as absent, so callers only get seats that are currently shown.
            if (disp < 1 || disp > 5) return null;
            var sb = boxes[disp - 1];
            if (sb == null || !sb.gameObject.activeSelf) return null;
            return sb;
        }

        public void ClearBoxes()
        {
            for (int i = 0; i < 5; i++)
            {
                if (boxes[i] == null) continue;
                if (dynamicallySpawned[i])
                {
                    // The slot is nulled so EnsureBoxes builds a fresh box next time.
                    DestroyBox(boxes[i].gameObject);
                    boxes[i] = null;
                    continue;
                }
                boxes[i].gameObject.SetActive(false);
            }

            // 残存 spawn 漏れ対策: seatRoot 配下に Seat_* が残っていたら消す。
            if (seatRoot != null)
            {
                // Iterates backwards because DestroyImmediate in edit mode removes the child at
                // once and shifts later indices.
                for (int i = seatRoot.childCount - 1; i >= 0; i--)
                {
                    var child = seatRoot.GetChild(i);
                    if (child == null) continue;
                    if (child.name == null || !child.name.StartsWith("Seat_")) continue;
                    // boxes に登録済みのものは残す
                    if (boxes[0] == child.GetComponent<SeatBox>()) continue;
                    if (boxes[1] == child.GetComponent<SeatBox>()) continue;
                    if (boxes[2] == child.GetComponent<SeatBox>()) continue;
                    if (boxes[3] == child.GetComponent<SeatBox>()) continue;
                    if (boxes[4] == child.GetComponent<SeatBox>()) continue;
                    DestroyBox(child.gameObject);
                }
            }
        }

        private static void DestroyBox(GameObject go)
        {
            if (go == null) return;
            // Destroy is deferred to the end of the frame in play mode; outside play mode
            // DestroyImmediate is used.
            if (Application.isPlaying) UnityEngine.Object.Destroy(go);
            else UnityEngine.Object.DestroyImmediate(go);
        }
    }
}
