using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Baccarat.Views
{
    /// <summary>
    /// Chip denomination selector. Each entry is a `Button` paired with the chip amount it
    /// represents (1 / 5 / 10 / 25 / 50 by convention). Clicks bubble up via
    /// <see cref="SelectionChanged"/> so whoever owns the active amount can react.
    /// The selected button gets a slight scale-up so the player can see the current
    /// chip at a glance — `selectedScale` / `unselectedScale` tune that.
    ///
    /// Wiring is minimal on purpose: we drive the buttons' onClick at runtime instead of
    /// asking the view to declare listeners, so the host UI stays Inspector-defined.
    /// </summary>
    public sealed class ChipSelector : MonoBehaviour
    {
        [Serializable]
        public sealed class ChipEntry
        {
            [Tooltip("クリックで本額面を選択する Button。")]
            public Button button;

            [Tooltip("このボタンが表すチップ額面 (chips)。1/5/10/25/50 等。")]
            public int amount = 1;
        }

        [Tooltip("額面と Button のペア。順番は表示順 (左→右等)。")]
        [SerializeField] private List<ChipEntry> chips = new List<ChipEntry>();

        [Tooltip("起動時の初期選択額面。chips リストに含まれない値なら最初の chips エントリにフォールバック。")]
        [SerializeField] private int defaultAmount = 1;

        [Tooltip("選択中チップの強調スケール (1.0 で強調なし)。")]
        [SerializeField] private float selectedScale = 1.15f;
        [Tooltip("非選択チップのスケール (通常は 1.0)。")]
        [SerializeField] private float unselectedScale = 1.0f;

        [Header("Selection Glow (手動 glow 専用、auto 生成は廃止)")]
        [Tooltip("(任意) 手動で用意した glow オブジェクト。割当てると本コードが選択チップへ移動/表示する。\n" +
                 "未割当の場合は何もしない (旧 EnsureGlow 自動生成は廃止)。")]
        [SerializeField] private RectTransform glow;
        [Tooltip("glow を選択チップの【前面】に出すか。")]
        [SerializeField] private bool glowInFront = true;
        [Tooltip("glow サイズを選択チップ × glowScale に毎フレーム合わせるか。固定サイズなら false。")]
        [SerializeField] private bool glowMatchChipSize = true;
        [Tooltip("glowMatchChipSize=true 時のサイズ倍率。")]
        [SerializeField] private float glowScale = 1.3f;
        [Tooltip("glowMatchChipSize=false 時の固定 glow サイズ (px)。")]
        [SerializeField] private Vector2 glowSize = new Vector2(105f, 105f);

        [Header("Pop Feedback (チップ額面ボタンのポップ感)")]
        [Tooltip("クリック対象 chip を一瞬縮めるスケール倍率 (selectedScale × pressedScale)。")]
        [SerializeField, Range(0.5f, 1f)] private float pressedScale = 0.82f;
        [Tooltip("押下フェーズ duration (秒)。")]
        [SerializeField] private float pressDuration = 0.06f;
        [Tooltip("解放フェーズ duration (秒)。OutBack でバウンドしながら戻る。")]
        [SerializeField] private float releaseDuration = 0.32f;
        [Tooltip("OutBack overshoot 強度。8 で約 1.25 倍までピークが跳ね上がる。")]
        [SerializeField] private float backOvershoot = 8f;

        /// <summary>クリック対象 button を縮めて bounce back させるポップアニメを 1 回流す。clean cancel。</summary>
        private void PlayPop(Button btn, float baseScale)
        {
            if (btn == null) return;
            var rt = btn.transform as RectTransform;
            if (rt == null) return;
            // Kill any running pop or hide/show tween first, so two scale tweens never fight over
            // the same transform on rapid clicks.
            rt.DOKill();
            var normal = new Vector3(baseScale, baseScale, 1f);
            // Snap to the resting scale before the sequence starts; otherwise a pop cut short
            // mid-bounce would shrink from an off-size start and settle there.
            rt.localScale = normal;
            // SetLink ties the sequence to the button's GameObject, so destroying the chip also
            // kills the tween instead of leaving it on a dead transform.
            var seq = DOTween.Sequence().SetTarget(rt).SetLink(rt.gameObject);
            // With the defaults a selected chip dips from 1.15 to 1.15 × 0.82 ≈ 0.94 over 0.06 s,
            // then springs back over 0.32 s.
            seq.Append(rt.DOScale(normal * pressedScale, pressDuration).SetEase(Ease.OutQuad));
            seq.Append(rt.DOScale(normal, releaseDuration).SetEase(Ease.OutBack, backOvershoot));
        }

        [Header("Hide/Show Pop Animation (OK ボタン押下時の chip 消失/復元用)")]
        [Tooltip("ポップ消失の duration (秒)。InBack で 0 まで縮む。")]
        [SerializeField] private float hidePopDuration = 0.22f;
        [Tooltip("ポップ復元の duration (秒)。OutBack で 0 → 通常サイズへバウンド。")]
        [SerializeField] private float showPopDuration = 0.38f;
        [Tooltip("ポップ復元時の OutBack overshoot 強度。")]
        [SerializeField] private float showPopOvershoot = 5f;

        /// <summary>全 chip を一斉に縮ませて非表示にするポップ消失アニメ。OK ボタン押下 (= 確定) 時に流す。</summary>
        public void HideAllWithPop()
        {
            for (int i = 0; i < chips.Count; i++)
            {
                var e = chips[i];
                if (e == null || e.button == null) continue;
                var rt = e.button.transform as RectTransform;
                if (rt == null) continue;
                rt.DOKill();
                rt.DOScale(Vector3.zero, hidePopDuration)
                  .SetEase(Ease.InBack)
                  .SetLink(rt.gameObject);
            }
            if (glow != null) glow.gameObject.SetActive(false);
        }

        /// <summary>selection 額面の状態に応じたスケールで再表示するポップアニメ。ベッティングフェーズ開始時に流す。</summary>
        public void ShowAllWithPop()
        {
            for (int i = 0; i < chips.Count; i++)
            {
                var e = chips[i];
                if (e == null || e.button == null) continue;
                var rt = e.button.transform as RectTransform;
                if (rt == null) continue;
                rt.DOKill();
                // The target scale comes from SelectedAmount at call time, so a selection changed
                // while the chips were hidden still comes back with the right highlight.
                float target = e.amount == SelectedAmount ? selectedScale : unselectedScale;
                // Start from zero so the grow-in plays even if the hide tween was cut short or
                // never ran.
                rt.localScale = Vector3.zero;
                rt.DOScale(new Vector3(target, target, 1f), showPopDuration)
                  .SetEase(Ease.OutBack, showPopOvershoot)
                  .SetLink(rt.gameObject);
            }
            // UpdateGlow re-enables the glow that HideAllWithPop switched off, and moves it onto
            // the selected chip.
            UpdateGlow();
        }

        public int SelectedAmount { get; private set; }
        public event Action<int> SelectionChanged;

        /// <summary>Currently selected chip button's Image (for placement animation).</summary>
        public Image SelectedImage
        {
            get
            {
                if (SelectedButton == null) return null;
                return SelectedButton.GetComponent<Image>();
            }
        }

        /// <summary>Currently selected chip button's RectTransform (for placement animation start anchor).</summary>
        public RectTransform SelectedButtonRect
        {
            get
            {
                if (SelectedButton == null) return null;
                return SelectedButton.transform as RectTransform;
            }
        }

        /// <summary>
        /// Returns the first entry whose amount matches, so with duplicate amounts only that first
        /// button is highlighted and used as the animation source.
        /// </summary>
        private Button SelectedButton
        {
            get
            {
                for (int i = 0; i < chips.Count; i++)
                {
                    if (chips[i] != null && chips[i].amount == SelectedAmount)
                        return chips[i].button;
                }
                return null;
            }
        }

        private void Awake()
        {
            // Resolve initial selection against the actual chips list (falls back to first entry).
            int initial = ContainsAmount(defaultAmount) ? defaultAmount : FirstAvailableAmount();
            SelectedAmount = initial;

            for (int i = 0; i < chips.Count; i++)
            {
                var entry = chips[i];
                if (entry == null || entry.button == null) continue;
                // Copy into a local so each listener keeps its own amount, not whatever the entry
                // holds later.
                int amt = entry.amount; // closure capture for the listener
                // Goes through Select, so clicks pass the same check, pop and event as calls made
                // from code.
                entry.button.onClick.AddListener(() => Select(amt));
            }
            ApplyVisual();
        }

        private void OnDestroy()
        {
            for (int i = 0; i < chips.Count; i++)
            {
                var entry = chips[i];
                if (entry == null || entry.button == null) continue;
                // RemoveAllListeners also drops listeners other components put on these buttons,
                // not just the ones added in Awake.
                entry.button.onClick.RemoveAllListeners();
            }
        }

        public void Select(int amount)
        {
            // Amounts with no entry are ignored entirely: no state change, no event and no pop.
            if (!ContainsAmount(amount)) return;
            // ポップは amount 不変でも必ず流す = 再クリックで反応が読めるようにする。
            Button btn = ButtonOf(amount);
            if (SelectedAmount != amount)
            {
                SelectedAmount = amount;
                // Visual state is updated before SelectionChanged fires, so handlers that read
                // SelectedImage or SelectedButtonRect see the new chip.
                ApplyVisual();
                SelectionChanged?.Invoke(amount);
            }
            // Called after ApplyVisual has set the resting scale; PlayPop then kills and resets it
            // to selectedScale, so the pop always starts from the selected size.
            PlayPop(btn, selectedScale);
        }

        private Button ButtonOf(int amount)
        {
            for (int i = 0; i < chips.Count; i++)
                if (chips[i] != null && chips[i].amount == amount) return chips[i].button;
            return null;
        }

        /// <summary>
        /// Force the visual selection state without firing <see cref="SelectionChanged"/>.
        /// Useful when the consumer drives the amount externally (e.g. DEBUG prefill) and
        /// just needs the chip highlight to match — subscribers don't want a feedback loop.
        /// </summary>
        public void RefreshSelection()
        {
            ApplyVisual();
        }

        private bool ContainsAmount(int amount)
        {
            for (int i = 0; i < chips.Count; i++)
            {
                if (chips[i] != null && chips[i].amount == amount) return true;
            }
            return false;
        }

        private int FirstAvailableAmount()
        {
            for (int i = 0; i < chips.Count; i++)
            {
                // Null entries are skipped; an entry with a null button still counts, so the
                // initial amount may belong to a chip with no button.
                if (chips[i] != null) return chips[i].amount;
            }
            // Sentinel fallback when the list is empty — keeps SelectedAmount valid so
            // child Presenters that read it don't crash on cold-start misconfiguration.
            return 1;
        }

        private void ApplyVisual()
        {
            for (int i = 0; i < chips.Count; i++)
            {
                var entry = chips[i];
                if (entry == null || entry.button == null) continue;
                var rt = entry.button.transform as RectTransform;
                if (rt == null) continue;
                float scale = entry.amount == SelectedAmount ? selectedScale : unselectedScale;
                rt.localScale = new Vector3(scale, scale, 1f);
            }
            UpdateGlow();
        }

        private void UpdateGlow()
        {
            // 手動割当 (Inspector の glow フィールド) のみ対応。未割当なら何もしない。
            if (glow == null) return;
            var selectedRect = SelectedButtonRect;
            // If no entry matches the selected amount, the glow is hidden rather than left on the
            // previous chip.
            if (selectedRect == null) { glow.gameObject.SetActive(false); return; }
            glow.gameObject.SetActive(true);
            // Copying anchoredPosition only lines up if the glow and the chips share the same
            // parent and anchors.
            glow.anchoredPosition = selectedRect.anchoredPosition;
            // With the defaults a 100 px chip gets a 130 px glow; when glowMatchChipSize is false
            // the glow stays a fixed 105 × 105 px.
            glow.sizeDelta = glowMatchChipSize ? selectedRect.sizeDelta * glowScale : glowSize;
            // Changing the sibling order moves the glow in front of or behind every chip under the
            // same parent, not only the selected one.
            if (glowInFront) glow.SetAsLastSibling();
            else glow.SetAsFirstSibling();
        }
    }
}
