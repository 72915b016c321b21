/*
 * Creates or locates a poker action panel anchored to the bottom of a Unity UI canvas and returns
 * its widgets in a UIRefs struct. TryBindToScene finds an existing panel by fixed object names.
 * Build instead creates the root, timer bar, timer label and status text, and MakeButtons then
 * adds four buttons and an amount slider, renaming them to the same names the bind path searches
 * for. Both paths share the hostCanvas field, so whichever runs first resolves the canvas and
 * later calls reuse it. MakeButtons needs refs.root, so it must follow Build or a successful bind,
 * and AttachClickListeners can then replace the click handlers on whichever buttons exist.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Poker.Views
{
    /// <summary>
    /// Helpers that construct the action panel at runtime, or bind to one that
    /// already exists in the scene.
    /// </summary>
    public sealed class PokerActionPanelUIBuilder
    {
        // — Delegate handles for button click closures —
        public struct ClickHandlers
        {
            /// <summary>
            /// Any handler may be null. MakeButton and AttachClickListeners call through ?.Invoke,
            /// so a null handler makes that button's click do nothing.
            /// </summary>
            public System.Action onPlay;
            public System.Action onFold;
            public System.Action onDraw;
            public System.Action onNext;
        }

        // — Bound UI refs produced by Build / Bind —
        public struct UIRefs
        {
            /// <summary>
            /// UIRefs is a struct and is copied on assignment. MakeButtons and BuildAmountSlider
            /// take it by ref so the fields they fill reach the caller's copy. After a bind, any
            /// field other than root can be null if its object was not found.
            /// </summary>
            public GameObject root;
            public TMP_Text statusText;
            /// <summary>
            /// On the bind path this is the parent of StatusText, which is the panel root itself
            /// when StatusText is a direct child. Build never sets it, so it stays null there.
            /// </summary>
            public GameObject statusBand;
            /// <summary>
            /// Only TryBindToScene fills this. A panel made by Build leaves it null.
            /// </summary>
            public TMP_Text otherStatusText;
            public GameObject timerBarRoot;
            public Image timerFill;
            public TMP_Text timerLabel;
            public Button btnPlay;
            public Button btnFold;
            public Button btnDraw;
            public Button btnNext;
            public Slider amountSlider;
            public TMP_Text amountLabel;
        }

        /// <summary>Canvas the panel is parented under (found or created on demand when null).</summary>
        private Canvas hostCanvas;
        /// <summary>Sprite overrides (built-in fallback via Resources).</summary>
        private readonly Sprite buttonSprite;
        /// <summary>
        /// When either timer sprite is null, Build loads a sprite from Resources instead. If that
        /// load also fails, the track image falls back to Image.Type.Simple.
        /// </summary>
        private readonly Sprite timerTrackSprite;
        private readonly Sprite timerFillSprite;

        /// <summary>
        /// Constructor. The builder captures a Canvas to parent the panel under
        /// (may be null) and the three Sprite overrides.
        /// </summary>
        public PokerActionPanelUIBuilder(
            Canvas hostCanvas,
            Sprite buttonSprite,
            Sprite timerTrackSprite,
            Sprite timerFillSprite)
        {
            // The constructor only stores its arguments. No scene search or object creation
            // happens until TryBindToScene or Build runs.
            this.hostCanvas = hostCanvas;
            this.buttonSprite = buttonSprite;
            this.timerTrackSprite = timerTrackSprite;
            this.timerFillSprite = timerFillSprite;
        }

        /// <summary>
        /// This is null until a canvas was passed to the constructor or TryBindToScene or Build
        /// resolved one. Once resolved, the canvas stays cached for later calls.
        /// </summary>
        public Canvas HostCanvas => hostCanvas;

        // ============================================================
        // Bind mode — attach to a panel that already exists in the scene
        // ============================================================

        public bool TryBindToScene(out UIRefs refs)
        {
            // Resetting refs first means that on every false return the caller gets all-null
            // references rather than partial results.
            refs = default;
            if (hostCanvas == null)
            {
                // Use the first screen-space Overlay canvas in the scene.
                foreach (var c in Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None))
                {
                    // FindObjectsSortMode.None gives no defined order. With several overlay
                    // canvases, the one picked is whichever the engine lists first.
                    if (c.renderMode == RenderMode.ScreenSpaceOverlay)
                    {
                        // This assignment persists in the field even if no panel is found below. A
                        // later Build then parents under this same canvas instead of searching
                        // again.
                        hostCanvas = c;
                        break;
                    }
                }
            }
            if (hostCanvas == null)
            {
                // Returns false only when the scene has no screen-space overlay canvas and none
                // was supplied.
                return false;
            }

            // Search by name over the whole subtree under the Canvas.
            var panelXform = FindDescendantByName(hostCanvas.transform, "PokerActionPanel_Root");

            // Fallback chain — try a direct GameObject.Find in the whole scene.
            if (panelXform == null)
            {
                // This covers a panel placed outside the chosen canvas. GameObject.Find only
                // returns active objects, so an inactive root is still missed here.
                var rootByName = GameObject.Find("PokerActionPanel_Root");
                if (rootByName != null) panelXform = rootByName.transform;
            }

            if (panelXform == null)
            {
                // Reaching this point means neither the canvas subtree nor the scene-wide lookup
                // found the root. The caller is expected to fall back to Build.
                return false;
            }

            refs.root = panelXform.gameObject;
            // Transform.Find matches direct children or a slash path, not deep descendants.
            // TimerBar, TimerBar/Fill, TimerLabel, AmountSlider and AmountLabel must therefore sit
            // directly under the root, which is where Build and BuildAmountSlider place them.
            refs.timerBarRoot = panelXform.Find("TimerBar")?.gameObject;
            refs.timerFill = panelXform.Find("TimerBar/Fill")?.GetComponent<Image>();
            refs.timerLabel = panelXform.Find("TimerLabel")?.GetComponent<TMP_Text>();
            // StatusText, OtherStatusText and the buttons are found at any depth, so a scene panel
            // may nest them inside sub-groups.
            refs.statusText = FindDescendantByName(panelXform, "StatusText")?.GetComponent<TMP_Text>();
            // StatusBandUpdater toggles this band when it differs from root, and otherwise falls
            // back to toggling the text object alone.
            refs.statusBand = refs.statusText != null
                ? refs.statusText.transform.parent?.gameObject
                : null;
            refs.otherStatusText = FindDescendantByName(panelXform, "OtherStatusText")?.GetComponent<TMP_Text>();
            refs.btnPlay = FindDescendantByName(panelXform, "Btn_PLAY")?.GetComponent<Button>();
            refs.btnFold = FindDescendantByName(panelXform, "Btn_FOLD")?.GetComponent<Button>();
            refs.btnNext = FindDescendantByName(panelXform, "Btn_NEXT")?.GetComponent<Button>();
            refs.btnDraw = FindDescendantByName(panelXform, "Btn_DRAW")?.GetComponent<Button>();
            refs.amountSlider = panelXform.Find("AmountSlider")?.GetComponent<Slider>();
            refs.amountLabel = panelXform.Find("AmountLabel")?.GetComponent<TMP_Text>();
            // True only means the root was found. Every other field must still be null-checked by
            // the caller.
            return true;
        }

        /// <summary>
        /// This is a depth-first pre-order search. The parent itself is tested first, then each
        /// child subtree in child order, so with duplicate names the first match in that order
        /// wins. Recursion depth equals the hierarchy depth.
        /// </summary>
        public static Transform FindDescendantByName(Transform parent, string name)
        {
            if (parent == null) return null;
            if (parent.name == name) return parent;
            for (int i = 0; i < parent.childCount; i++)
            {
                var r = FindDescendantByName(parent.GetChild(i), name);
                if (r != null) return r;
            }
            return null;
        }

        // ============================================================
        // Build mode — construct the panel from scratch if none exists
        // ============================================================

        /// <summary>
        /// Build the PokerActionPanel hierarchy from scratch and return
        /// the wired UIRefs. Caller decides whether to Build or Bind first.
        /// </summary>
        public UIRefs Build(Transform panelTransform)
        {
            // Build does not check for an existing panel, so calling it after a successful bind
            // creates a second root.
            UIRefs refs = default;

            // Find a Canvas to parent under (any Overlay canvas, else create one).
            if (hostCanvas == null)
            {
                foreach (var c in Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None))
                {
                    if (c.renderMode == RenderMode.ScreenSpaceOverlay)
                    {
                        hostCanvas = c;
                        break;
                    }
                }
                if (hostCanvas == null)
                {
                    // No overlay canvas in the scene — create a dedicated one under the panel transform.
                    var overlayGo = new GameObject("PokerOverlayCanvas");
                    // The fallback canvas is parented under the caller's transform, so destroying
                    // that transform also removes the canvas and the whole panel.
                    overlayGo.transform.SetParent(panelTransform, false);
                    hostCanvas = overlayGo.AddComponent<Canvas>();
                    hostCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                    // A sortingOrder of 100 draws this canvas above overlay canvases with lower
                    // sorting orders.
                    hostCanvas.sortingOrder = 100;
                    var scaler = overlayGo.AddComponent<CanvasScaler>();
                    scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                    scaler.referenceResolution = new Vector2(1280, 720);
                    // A value of 1 matches height only. At a 1440-pixel-high screen the scale
                    // factor is 1440 / 720 = 2, whatever the width.
                    scaler.matchWidthOrHeight = 1f;
                    overlayGo.AddComponent<GraphicRaycaster>();
                }
            }

            // -- Panel root --
            refs.root = new GameObject("PokerActionPanel_Root");
            // This parents under hostCanvas, which is non-null here in every case: it was
            // supplied, found, or just created.
            refs.root.transform.SetParent(hostCanvas.transform, false);
            var rootRT = refs.root.AddComponent<RectTransform>();
            rootRT.anchorMin = new Vector2(0f, 0f);
            rootRT.anchorMax = new Vector2(1f, 0f);
            rootRT.pivot = new Vector2(0.5f, 0f);
            rootRT.anchoredPosition = new Vector2(0f, 0f);
            // Anchors span the full bottom edge, so the root stretches to the canvas width and is
            // 120 units tall from the bottom up.
            rootRT.sizeDelta = new Vector2(0f, 120f);

            // Panel background (semi-transparent dark band at the bottom).
            var bg = refs.root.AddComponent<Image>();
            bg.color = new Color(0f, 0f, 0f, 0.55f);

            // -- Timer bar (decreasing colour fill) --
            var trackSprite = timerTrackSprite
                ?? Resources.Load<Sprite>("UI/MetalProgressBar2");
            var fillSprite = timerFillSprite
                ?? Resources.Load<Sprite>("UI/MetalProgressBar");

            var timerBarGo = new GameObject("TimerBar");
            refs.timerBarRoot = timerBarGo;
            timerBarGo.transform.SetParent(refs.root.transform, false);
            var timerBarRT = timerBarGo.AddComponent<RectTransform>();
            timerBarRT.anchorMin = new Vector2(0.5f, 1f);
            timerBarRT.anchorMax = new Vector2(0.5f, 1f);
            timerBarRT.pivot = new Vector2(0.5f, 1f);
            // Anchored to the top centre with its pivot at the top, the bar's top edge sits 6
            // units below the panel top. In the 120-unit root it spans y 96 to 114 from the
            // bottom.
            timerBarRT.sizeDelta = new Vector2(820f, 18f);
            timerBarRT.anchoredPosition = new Vector2(0f, -6f);

            var timerBarImg = timerBarGo.AddComponent<Image>();
            timerBarImg.sprite = trackSprite;
            // Sliced drawing is only used when a sprite exists. With no sprite, the image draws as
            // a plain tinted rectangle.
            timerBarImg.type = trackSprite != null ? Image.Type.Sliced : Image.Type.Simple;
            timerBarImg.color = new Color(0.10f, 0.10f, 0.15f, 0.95f);

            var fillGo = new GameObject("Fill");
            fillGo.transform.SetParent(timerBarGo.transform, false);
            var fillRT = fillGo.AddComponent<RectTransform>();
            fillRT.anchorMin = Vector2.zero;
            fillRT.anchorMax = Vector2.one;
            fillRT.offsetMin = new Vector2(4f, 4f);
            // The 4-unit inset on every side leaves a border of the track visible around the fill.
            // In the 820x18 bar the fill is 812x10.
            fillRT.offsetMax = new Vector2(-4f, -4f);
            refs.timerFill = fillGo.AddComponent<Image>();
            refs.timerFill.sprite = fillSprite;
            refs.timerFill.type = Image.Type.Filled;
            refs.timerFill.fillMethod = Image.FillMethod.Horizontal;
            refs.timerFill.fillOrigin = (int)Image.OriginHorizontal.Left;
            // The fill starts empty. Because of the horizontal fill from the left, fillAmount 0.5
            // lights the left half, about 406 of 812 units.
            refs.timerFill.fillAmount = 0f;
            refs.timerFill.color = new Color(0.95f, 0.85f, 0.20f, 1f);

            // -- Timer label above the bar --
            refs.timerLabel = MakeText(
                refs.root.transform, "",
                new Vector2(0f, 100f),
                11,
                TextAlignmentOptions.Center, 200f,
                FontStyles.Bold);
            // MakeText names objects "Text_" plus their text, which is just "Text_" for empty
            // text, so this rename lets the bind path find the label.
            refs.timerLabel.gameObject.name = "TimerLabel";

            // -- Status banner --
            refs.statusText = MakeText(
                refs.root.transform, "",
                new Vector2(0f, 70f), 14,
                TextAlignmentOptions.Center, 600.0f);
            refs.statusText.gameObject.name = "StatusText";

            // Build returns no buttons, slider or otherStatusText. MakeButtons must be called with
            // these refs to add the controls.
            return refs;
        }

        /// <summary>
        /// Build the four standard action buttons + amount slider. Wires click
        /// closures to the supplied handler callbacks.
        /// </summary>
        public void MakeButtons(ref UIRefs refs, ClickHandlers handlers)
        {
            // Buttons are centred 22 units above the panel's bottom edge. The slider goes 60 units
            // higher, at 82, and its label at 102.
            var btnYOrigin = 22f;

            // MakeButton names each object "Btn_" plus the localized label, so each name is reset
            // to the fixed name that TryBindToScene looks up.
            refs.btnPlay = MakeButton(
                refs.root.transform, L10n.T("btn_play"),
                new Vector2(-100.0f, btnYOrigin),
                handlers.onPlay);
            // Play sits at x -100 and Fold at x +100 from centre.
            refs.btnPlay.gameObject.name = "Btn_PLAY";

            refs.btnFold = MakeButton(
                refs.root.transform, L10n.T("btn_fold"),
                new Vector2(100.0f, btnYOrigin),
                handlers.onFold);
            refs.btnFold.gameObject.name = "Btn_FOLD";

            refs.btnDraw = MakeButton(
                refs.root.transform, L10n.T("btn_draw"),
                new Vector2(0.0f, btnYOrigin),
                handlers.onDraw);
            // Draw and Next both sit at x 0 and overlap whenever both are active.
            refs.btnDraw.gameObject.name = "Btn_DRAW";

            refs.btnNext = MakeButton(
                refs.root.transform, L10n.T("btn_next"),
                new Vector2(0.0f, btnYOrigin),
                handlers.onNext);
            refs.btnNext.gameObject.name = "Btn_NEXT";

            // The slider and its label are built under the root. The label is a sibling of the
            // slider, not its child.
            BuildAmountSlider(refs.root.transform, new Vector2(0f, btnYOrigin + 60f), ref refs);

            foreach (var b in new[] { refs.btnPlay, refs.btnFold, refs.btnDraw, refs.btnNext })
            {
                // Every control starts hidden, so something else must activate the ones a decision
                // needs. The amount label is not in this list and stays active.
                if (b != null) b.gameObject.SetActive(false);
            }
            if (refs.amountSlider != null) refs.amountSlider.gameObject.SetActive(false);
        }

        /// <summary>
        /// Hook (or re-hook) the onClick listeners on all reffed buttons.
        /// </summary>
        public void AttachClickListeners(UIRefs refs, ClickHandlers handlers)
        {
            // Each button is handled separately, so a bound panel missing some buttons still gets
            // listeners on the rest.
            if (refs.btnPlay != null)
            {
                // RemoveAllListeners clears runtime listeners, including the one MakeButton added.
                // Calling this method again therefore replaces handlers rather than stacking them,
                // so one click fires only one handler.
                refs.btnPlay.onClick.RemoveAllListeners();
                // The closure captures the handlers parameter, which is a copy of the caller's
                // struct. Handlers changed in the caller afterwards take effect only after another
                // AttachClickListeners call.
                refs.btnPlay.onClick.AddListener(() => { handlers.onPlay?.Invoke(); });
                // Labels are made non-raycastable here so clicks on the label text reach the
                // button's own graphic.
                DisableLabelRaycast(refs.btnPlay);
            }
            if (refs.btnFold != null)
            {
                refs.btnFold.onClick.RemoveAllListeners();
                refs.btnFold.onClick.AddListener(() => { handlers.onFold?.Invoke(); });
                DisableLabelRaycast(refs.btnFold);
            }
            if (refs.btnDraw != null)
            {
                refs.btnDraw.onClick.RemoveAllListeners();
                refs.btnDraw.onClick.AddListener(() => { handlers.onDraw?.Invoke(); });
                DisableLabelRaycast(refs.btnDraw);
            }
            if (refs.btnNext != null)
            {
                refs.btnNext.onClick.RemoveAllListeners();
                refs.btnNext.onClick.AddListener(() => { handlers.onNext?.Invoke(); });
                DisableLabelRaycast(refs.btnNext);
            }
        }

        // ============================================================
        // Slider builder
        // ============================================================

        void BuildAmountSlider(Transform parent, Vector2 anchoredPos, ref UIRefs refs)
        {
            // Passing typeof(RectTransform) to the constructor creates the object with a
            // RectTransform from the start, unlike Build, which adds one afterwards.
            var go = new GameObject("AmountSlider", typeof(RectTransform));
            go.transform.SetParent(parent, false);

            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0f);
            rt.anchorMax = new Vector2(0.5f, 0f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = anchoredPos;
            // With a bottom-centre anchor and a centre pivot, the 360x24 slider is centred
            // horizontally at anchoredPos.
            rt.sizeDelta = new Vector2(360f, 24f);

            refs.amountSlider = go.AddComponent<Slider>();
            refs.amountSlider.minValue = 0f;
            refs.amountSlider.maxValue = 100f;
            // wholeNumbers snaps the value to integers, so the slider yields 101 possible amounts
            // from 0 to 100.
            refs.amountSlider.wholeNumbers = true;
            refs.amountSlider.value = 0f;

            // Background
            var bgGo = new GameObject("Background", typeof(RectTransform), typeof(Image));
            bgGo.transform.SetParent(go.transform, false);
            var bgRT = bgGo.GetComponent<RectTransform>();
            bgRT.anchorMin = Vector2.zero;
            bgRT.anchorMax = Vector2.one;
            bgRT.offsetMin = Vector2.zero;
            bgRT.offsetMax = Vector2.zero;
            bgGo.GetComponent<Image>().color = new Color(0.15f, 0.15f, 0.18f, 0.9f);

            // Fill Area
            var fillAreaGo = new GameObject("Fill Area", typeof(RectTransform));
            fillAreaGo.transform.SetParent(go.transform, false);
            var fillAreaRT = fillAreaGo.GetComponent<RectTransform>();
            // The fill area covers the middle half of the slider's height and is inset 10 units on
            // each side.
            fillAreaRT.anchorMin = new Vector2(0f, 0.25f);
            fillAreaRT.anchorMax = new Vector2(1f, 0.75f);
            fillAreaRT.offsetMin = new Vector2(10f, 0f);
            fillAreaRT.offsetMax = new Vector2(-10f, 0f);

            // Fill
            var fillGo = new GameObject("Fill", typeof(RectTransform), typeof(Image));
            fillGo.transform.SetParent(fillAreaGo.transform, false);
            var fillRT = fillGo.GetComponent<RectTransform>();
            fillRT.anchorMin = Vector2.zero;
            // This 0.25 anchor is only an initial shape. Once fillRect is assigned, the Slider
            // sets the fill's anchors from its value, for example anchorMax.x 0.5 at value 50.
            fillRT.anchorMax = new Vector2(0.25f, 1f);
            fillRT.offsetMin = Vector2.zero;
            fillRT.offsetMax = Vector2.zero;
            fillGo.GetComponent<Image>().color = new Color(0.95f, 0.78f, 0.2f, 1f);
            refs.amountSlider.fillRect = fillRT;

            // Handle Slide Area
            var handleSlideGo = new GameObject("Handle Slide Area", typeof(RectTransform));
            handleSlideGo.transform.SetParent(go.transform, false);
            var handleSlideRT = handleSlideGo.GetComponent<RectTransform>();
            handleSlideRT.anchorMin = Vector2.zero;
            handleSlideRT.anchorMax = Vector2.one;
            handleSlideRT.offsetMin = new Vector2(10f, 0f);
            // The same 10-unit horizontal inset as the fill area keeps the handle centre aligned
            // with the fill's end across the range.
            handleSlideRT.offsetMax = new Vector2(-10f, 0f);

            // Handle
            var handleGo = new GameObject("Handle", typeof(RectTransform), typeof(Image));
            handleGo.transform.SetParent(handleSlideGo.transform, false);
            var handleRT = handleGo.GetComponent<RectTransform>();
            // No anchors are set here because the Slider positions the handle through handleRect.
            // The 32-unit height makes it stand out above the 24-unit track.
            handleRT.sizeDelta = new Vector2(20f, 32f);
            handleGo.GetComponent<Image>().color = new Color(0.98f, 0.92f, 0.4f, 1f);
            refs.amountSlider.handleRect = handleRT;
            // Using the handle image as the target graphic means hover and press tints apply to
            // the handle only.
            refs.amountSlider.targetGraphic = handleGo.GetComponent<Image>();
            refs.amountSlider.direction = Slider.Direction.LeftToRight;

            // -- Amount label just above the slider --
            refs.amountLabel = MakeText(
                parent, "0",
                anchoredPos + new Vector2(0f, 20f),
                12, TextAlignmentOptions.Center, 360.0f,
                FontStyles.Bold);
            // The label's starting text "0" matches the slider's initial value. This method does
            // not keep the two in sync after that.
            refs.amountLabel.gameObject.name = "AmountLabel";
        }

        // ============================================================
        // Text / button primitives
        // ============================================================

        public static TMP_Text MakeText(
            Transform parent, string text,
            Vector2 anchoredPos, int fontSize,
            TextAlignmentOptions align,
            float width,
            FontStyles style = FontStyles.Normal)
        {
            // The object is named from the text, so callers creating labels with empty or changing
            // text rename them afterwards.
            var go = new GameObject("Text_" + text);
            go.transform.SetParent(parent, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            // The height is fixed at 24 units, so longer or larger text can overflow vertically.
            // Only the width comes from the caller.
            rt.sizeDelta = new Vector2(width, 24f);
            rt.anchoredPosition = anchoredPos;

            var t = go.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = fontSize;
            t.alignment = align;
            t.fontStyle = style;
            t.color = Color.white;
            // Rich text stays on because status strings arrive wrapped in color tags.
            t.richText = true;
            return t;
        }

        Sprite GetButtonSprite()
        {
            // Once a sprite is cached, every later button reuses it. If the Resources load returns
            // null, the cache stays null and the load is retried on the next call.
            if (cachedButtonSprite != null) return cachedButtonSprite;

            if (buttonSprite != null) { cachedButtonSprite = buttonSprite; return cachedButtonSprite; }
            cachedButtonSprite = Resources.Load<Sprite>("UI/Button01_Light");
            return cachedButtonSprite;
        }

        private Sprite cachedButtonSprite;

        public Button MakeButton(Transform parent, string label, Vector2 anchoredPos, System.Action onClick)
        {
            // The object name includes the localized label. MakeButtons replaces it with a fixed
            // Btn_ name afterwards.
            var go = new GameObject("Btn_" + label);
            go.transform.SetParent(parent, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            // Anchored to bottom centre, so anchoredPos is an offset from the middle of the
            // parent's bottom edge. The button is 110x44.
            rt.sizeDelta = new Vector2(110f, 44f);
            rt.anchoredPosition = anchoredPos;

            var bg = go.AddComponent<Image>();
            var s = GetButtonSprite();
            bg.sprite = s;
            bg.type = s != null ? Image.Type.Sliced : Image.Type.Simple;
            bg.color = Color.white;
            bg.preserveAspect = false;

            var btn = go.AddComponent<Button>();
            btn.targetGraphic = bg;
            // The listener added here is a runtime listener. AttachClickListeners removes and
            // replaces it.
            btn.onClick.AddListener(() => { onClick?.Invoke(); });
            go.AddComponent<ButtonShowHide>();
            go.AddComponent<ButtonScaleOnClick>();
            go.AddComponent<global::ButtonAntiMash>();

            var colors = btn.colors;
            colors.normalColor = new Color(1f, 1f, 1f, 1f);
            // Channel values above 1 in the highlighted tint brighten the white base colour when
            // the pointer is over the button.
            colors.highlightedColor = new Color(1.15f, 1.15f, 1.15f, 1f);
            colors.pressedColor = new Color(0.7f, 0.7f, 0.7f, 1f);
            colors.disabledColor = new Color(0.4f, 0.4f, 0.4f, 0.6f);
            btn.colors = colors;

            var labelGo = new GameObject("Label");
            labelGo.transform.SetParent(go.transform, false);
            var labelRT = labelGo.AddComponent<RectTransform>();
            labelRT.anchorMin = Vector2.zero;
            // With zero offsets the label stretches to fill the button exactly, and its text is
            // centred within it.
            labelRT.anchorMax = Vector2.one;
            labelRT.offsetMin = Vector2.zero;
            labelRT.offsetMax = Vector2.zero;
            var labelText = labelGo.AddComponent<TextMeshProUGUI>();
            labelText.text = label;
            labelText.fontSize = 16;
            labelText.fontStyle = FontStyles.Bold;
            labelText.alignment = TextAlignmentOptions.Center;
            labelText.color = new Color(0.95f, 0.92f, 0.75f, 1f);

            return btn;
        }

        /// <summary>
        /// This is static and takes any Button, so it can also be used on buttons from a bound
        /// scene panel.
        /// </summary>
        public static void DisableLabelRaycast(Button btn)
        {
            if (btn == null) return;
            // Covers both TMP_Text (TextMeshProUGUI) AND legacy UnityEngine.UI.Text
            // so child text elements on buttons never intercept raycasts.
            foreach (var child in btn.GetComponentsInChildren<TextMeshProUGUI>(true))
            {
                // Passing true to GetComponentsInChildren includes inactive children, so hidden
                // labels are fixed as well.
                if (child == null) continue;
                if (child.raycastTarget)
                {
                    // The log appears only when a value actually changes, so repeated calls on the
                    // same button are silent.
                    child.raycastTarget = false;
                    Debug.Log($"[UIBuilder] DisableLabelRaycast: '{child.gameObject.name}' on Button '{btn.gameObject.name}' raycastTarget → false");
                }
            }
            // Legacy Text components are handled in a separate loop because they do not share the
            // TextMeshProUGUI type.
            foreach (var child in btn.GetComponentsInChildren<UnityEngine.UI.Text>(true))
            {
                if (child == null) continue;
                if (child.raycastTarget)
                {
                    child.raycastTarget = false;
                    Debug.Log($"[UIBuilder] DisableLabelRaycast: '{child.gameObject.name}' on Button '{btn.gameObject.name}' raycastTarget → false (legacy Text)");
                }
            }
        }
    }
}
