using DG.Tweening;
using Roulette.Adapters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Roulette.Views
{
    /// <summary>Five-seat player panel. It reads only IRouletteSessionView snapshots, so local and online sessions share it.</summary>
    [ExecuteAlways]
    public sealed class RoulettePlayersPanel : MonoBehaviour
    {
        private const int SeatCount = 5;
        private const int LeftSeatCount = 3;
        private const int RightSeatCount = 2;
        private const string RootName = "RoulettePlayersPanel_Root";

        private readonly System.Collections.Generic.List<SeatView> seats = new System.Collections.Generic.List<SeatView>(SeatCount);

        // 「此座位入座動畫已播」的 per-seat 狀態,由 View 持有。
        private readonly bool[] wasOccupied = new bool[SeatCount];

        [SerializeField] private Canvas targetCanvas;
        [SerializeField] private bool previewInEditor;

        private RectTransform root;
        private RouletteGame game;
        private IGameSession session;
        private bool editorLayoutQueued;

        private void Awake()
        {
            game = FindFirstObjectByType<RouletteGame>();
            if (Application.isPlaying) EnsureLayout();
            else QueueEditorLayout();
        }

        private void OnEnable()
        {
            if (Application.isPlaying) EnsureLayout();
            else QueueEditorLayout();
        }

        private void OnValidate()
        {
            if (!Application.isPlaying && previewInEditor) QueueEditorLayout();
        }

        private void Update()
        {
            if (Application.isPlaying)
            {
                if (root == null || seats.Count != SeatCount)
                    EnsureLayout();
                RenderLive();
                return;
            }
            if (previewInEditor && root != null && seats.Count == SeatCount)
                RenderPreview();
        }

        private void QueueEditorLayout()
        {
#if UNITY_EDITOR
            if (editorLayoutQueued || Application.isPlaying)
                return;

            editorLayoutQueued = true;
            UnityEditor.EditorApplication.delayCall += () =>
            {
                editorLayoutQueued = false;
                if (this == null || Application.isPlaying)
                    return;
                EnsureLayout();
                if (previewInEditor && root != null && seats.Count == SeatCount)
                    RenderPreview();
            };
#endif
        }

        public void PreviewFullPlayers()
        {
            previewInEditor = true;
            EnsureLayout();
            RenderPreview();
        }

        public void Bind(IGameSession gameSession)
        {
            session = gameSession;
            EnsureLayout();
            if (Application.isPlaying)
                RenderLive();
        }

        public void ClearPreview()
        {
            previewInEditor = false;
            EnsureLayout();
            for (int i = 0; i < seats.Count; i++)
                RenderSeat(i, null, false);
        }

        private void EnsureLayout()
        {
            Transform canvasTransform = ResolveCanvasTransform();
            if (canvasTransform == null) return;

            if (transform.parent != canvasTransform)
                transform.SetParent(canvasTransform, false);
            var selfRect = transform as RectTransform;
            if (selfRect != null)
            {
                selfRect.anchorMin = Vector2.zero;
                selfRect.anchorMax = Vector2.one;
                selfRect.offsetMin = Vector2.zero;
                selfRect.offsetMax = Vector2.zero;
                selfRect.localScale = Vector3.one;
            }

            Transform rootTransform = transform.Find(RootName);
            GameObject rootGo = rootTransform != null
                ? rootTransform.gameObject
                : new GameObject(RootName, typeof(RectTransform));
            if (rootTransform == null)
            {
                rootGo.transform.SetParent(transform, false);
                var rootRect = rootGo.GetComponent<RectTransform>();
                rootRect.anchorMin = Vector2.zero;
                rootRect.anchorMax = Vector2.one;
                rootRect.offsetMin = Vector2.zero;
                rootRect.offsetMax = Vector2.zero;
            }
            root = rootGo.GetComponent<RectTransform>();

            seats.Clear();
            for (int i = 0; i < SeatCount; i++)
            {
                Transform child = root.Find(string.Format("Seat_{0}", i + 1));
                seats.Add(child != null ? BindSeat(child) : CreateSeat(root, i));
            }
        }

        private Transform ResolveCanvasTransform()
        {
            Transform overlay = RouletteOverlayCanvas.Ensure();
            targetCanvas = overlay != null ? overlay.GetComponent<Canvas>() : null;
            return targetCanvas.transform;
        }

        private SeatView BindSeat(Transform seatTransform)
        {
            return new SeatView
            {
                Root = seatTransform.gameObject,
                Background = seatTransform.GetComponent<Image>(),
                Badge = FindText(seatTransform, "Badge"),
                Name = FindText(seatTransform, "Name"),
                Chips = FindText(seatTransform, "Chips"),
                Delta = FindText(seatTransform, "Delta"),
            };
        }

        private static TMP_Text FindText(Transform seatTransform, string childName)
        {
            Transform child = seatTransform.Find(childName);
            return child != null ? child.GetComponent<TMP_Text>() : null;
        }

        private SeatView CreateSeat(RectTransform parent, int seatIndex)
        {
            var seat = new GameObject(string.Format("Seat_{0}", seatIndex + 1),
                typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Outline));
            seat.transform.SetParent(parent, false);
            var rect = seat.GetComponent<RectTransform>();

            bool leftSide = seatIndex < LeftSeatCount;
            int sideIndex = leftSide ? seatIndex : seatIndex - LeftSeatCount;
            int sideCount = leftSide ? LeftSeatCount : RightSeatCount;
            float y = ((sideCount - 1) * 0.5f * 72f) - (sideIndex * 72f);

            rect.anchorMin = rect.anchorMax = new Vector2(leftSide ? 0f : 1f, 0.5f);
            rect.pivot = new Vector2(leftSide ? 0f : 1f, 0.5f);
            rect.sizeDelta = new Vector2(210f, 58f);
            rect.anchoredPosition = new Vector2(leftSide ? 18f : -18f, y);

            var image = seat.GetComponent<Image>();
            image.color = new Color(0.03f, 0.035f, 0.035f, 0.72f);
            image.raycastTarget = false;

            var outline = seat.GetComponent<Outline>();
            outline.effectColor = new Color(1f, 0.78f, 0.18f, 0.28f);
            outline.effectDistance = new Vector2(1.5f, -1.5f);

            var badge = MakeText(seat.transform, "Badge", string.Format(L10n.T("badge_seat_format"), seatIndex + 1),
                new Vector2(leftSide ? 16f : -16f, 12f), 12f, 34f, TextAlignmentOptions.Center, FontStyles.Bold);
            badge.color = new Color(1f, 0.84f, 0.28f, 1f);
            badge.rectTransform.anchorMin = badge.rectTransform.anchorMax = new Vector2(leftSide ? 0f : 1f, 0.5f);
            badge.rectTransform.pivot = new Vector2(leftSide ? 0f : 1f, 0.5f);

            var name = MakeText(seat.transform, "Name", L10n.T("label_seat_empty"),
                new Vector2(leftSide ? 56f : -56f, 13f), 13f, 132f,
                leftSide ? TextAlignmentOptions.Left : TextAlignmentOptions.Right, FontStyles.Bold);
            name.rectTransform.anchorMin = name.rectTransform.anchorMax = new Vector2(leftSide ? 0f : 1f, 0.5f);
            name.rectTransform.pivot = new Vector2(leftSide ? 0f : 1f, 0.5f);

            var chips = MakeText(seat.transform, "Chips", "0", new Vector2(leftSide ? 56f : -56f, -12f), 12f, 132f,
                leftSide ? TextAlignmentOptions.Left : TextAlignmentOptions.Right, FontStyles.Normal);
            chips.rectTransform.anchorMin = chips.rectTransform.anchorMax = new Vector2(leftSide ? 0f : 1f, 0.5f);
            chips.rectTransform.pivot = new Vector2(leftSide ? 0f : 1f, 0.5f);

            var delta = MakeText(seat.transform, "Delta", "", new Vector2(leftSide ? 174f : -174f, -12f), 12f, 34f,
                leftSide ? TextAlignmentOptions.Right : TextAlignmentOptions.Left, FontStyles.Bold);
            delta.rectTransform.anchorMin = delta.rectTransform.anchorMax = new Vector2(leftSide ? 0f : 1f, 0.5f);
            delta.rectTransform.pivot = new Vector2(leftSide ? 0f : 1f, 0.5f);

            return new SeatView
            {
                Root = seat,
                Background = image,
                Badge = badge,
                Name = name,
                Chips = chips,
                Delta = delta,
            };
        }

        private static TMP_Text MakeText(Transform parent, string goName, string text,
            Vector2 anchoredPosition, float fontSize, float width, TextAlignmentOptions alignment, FontStyles style)
        {
            var go = new GameObject(goName, typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            go.transform.SetParent(parent, false);
            var rt = go.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(width, 22f);
            rt.anchoredPosition = anchoredPosition;
            var t = go.GetComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = fontSize;
            t.fontStyle = style;
            t.alignment = alignment;
            t.color = Color.white;
            t.raycastTarget = false;
            t.enableWordWrapping = false;
            t.overflowMode = TextOverflowModes.Truncate;
            return t;
        }

        private void RenderLive()
        {
            if (session == null)
            {
                if (game == null) game = FindFirstObjectByType<RouletteGame>();
                session = game != null ? game.Session : null;
            }

            if (session == null)
            {
                RenderPreview();
                return;
            }

            RoulettePlayerSnapshot? me = null;
            var others = new System.Collections.Generic.List<RoulettePlayerSnapshot>();
            var players = session.Players;
            for (int i = 0; i < players.Count; i++)
            {
                RoulettePlayerSnapshot p = players[i];
                if (p.IsVacant)
                    continue;
                if (p.IsMe) me = p;
                else others.Add(p);
            }

            others.Sort((a, b) => a.SeatIndex.CompareTo(b.SeatIndex));

            var seatedPlayers = new RoulettePlayerSnapshot?[SeatCount];
            int next = 0;
            if (me.HasValue)
                seatedPlayers[next++] = me;
            foreach (RoulettePlayerSnapshot other in others)
            {
                if (next >= SeatCount)
                    break;
                seatedPlayers[next++] = other;
            }

            for (int seat = 0; seat < SeatCount; seat++)
                RenderSeat(seat, seatedPlayers[seat], seatedPlayers[seat].HasValue && seatedPlayers[seat].Value.IsMe);
        }

        private void RenderPreview()
        {
            for (int i = 0; i < SeatCount; i++)
            {
                var preview = new RoulettePlayerSnapshot(
                    "preview-" + i,
                    i == 0 ? "You" : string.Format("Player {0}", i + 1),
                    i,
                    100 - i * 7,
                    i % 3 == 0 ? 18 : (i % 3 == 1 ? -5 : 0),
                    false,
                    false,
                    i == 0,
                    null);
                RenderSeat(i, preview, i == 0);
            }
        }

        private void RenderSeat(int seatIndex, RoulettePlayerSnapshot? player, bool isMe)
        {
            if (seatIndex < 0 || seatIndex >= seats.Count)
                return;

            SeatView view = seats[seatIndex];
            bool hasPlayer = player.HasValue && !player.Value.IsVacant;
            if (view.Badge != null)
                view.Badge.text = string.Format(L10n.T("badge_seat_format"), seatIndex + 1);
            if (view.Name != null)
                view.Name.text = !hasPlayer ? L10n.T("label_seat_empty")
                    : (isMe ? (Minigame.Shell.Boundary.LauncherProfile.IsActive ? Minigame.Shell.Boundary.LauncherProfile.PlayerName : L10n.T("you"))
                         : player.Value.Name);
            if (view.Chips != null)
                view.Chips.text = hasPlayer ? string.Format(L10n.T("label_chips_format"), player.Value.Chips) : "";
            if (view.Delta != null)
            {
                int delta = hasPlayer ? player.Value.RoundDelta : 0;
                view.Delta.text = delta > 0 ? "+" + delta : (delta < 0 ? delta.ToString() : "");
            }

            // 入座 pop 動畫(第一座除外):座位轉為有人時播放,空位時縮為 0。
            if (seatIndex >= 1 && view.Root != null)
            {
                Transform t = view.Root.transform;
                if (!hasPlayer) { if (wasOccupied[seatIndex]) DOTween.Kill(t); t.localScale = Vector3.zero; wasOccupied[seatIndex] = false; return; }
                if (!wasOccupied[seatIndex])
                {
                    wasOccupied[seatIndex] = true;
                    DOTween.Kill(t); t.localScale = Vector3.zero;
                    t.DOScale(Vector3.one, 0.35f).SetEase(Ease.OutBack).SetTarget(t).SetLink(view.Root);
                }
            }
        }

        private struct SeatView
        {
            public GameObject Root;
            public Image Background;
            public TMP_Text Badge;
            public TMP_Text Name;
            public TMP_Text Chips;
            public TMP_Text Delta;
        }
    }
}
