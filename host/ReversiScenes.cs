/*
 * Registers Reversi's four scenes and builds the Game scene one object at a time. Game creates a
 * camera that looks down on the board and a board with one named child per cell. It then adds a
 * canvas laid out at fixed paths and a single BoardPresenter object that carries the board views,
 * the presenter and the state components. It finishes with a ReversiGame object that holds the
 * exit flow and the camera-shake presenter. Objects are created before the components that take
 * them as field values, so each Build.Add receives references that already exist.
 */
using FenmeLia.Shared.Views;
using Minigame.Shell;
using PointSDK;
using Reversi.Logic;
using Reversi.Shell;
using Reversi.Views;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Reversi's scenes: Boot, Title (menu), Game (camera, board, presenter with its state components,
    /// HUD, continue panel, quick chat) and Result.</summary>
    public static class ReversiScenes
    {
        public const string FirstScene = "Boot";
        public static readonly string[] Parts = { "001_ReversiSettings", "028_Reversi" };

        /// <summary>
        /// Boot and Title come from shared generic builders, typed with this game's controller,
        /// launcher display and language switcher; Game and Result are the local methods below,
        /// passed in that order.
        /// </summary>
        public static void Register() => Build.Scenes(Build.Boot<BootController>, Build.Title<MenuController, ReversiTitleLauncherDisplay, LanguageSwitcher>, Game, Result);

        static void Game()
        {
            // Camera above the board, looking down on it (the board input casts its rays from here).
            var camGo = Build.Go("Main Camera");
            camGo.tag = "MainCamera";
            // The camera sits 1 unit above the board, offset 0.175 on x and -0.175 on z; Euler(90,
            // 0, 0) turns its forward axis from +z to -y, so it looks straight down.
            camGo.transform.position = new Vector3(0.175f, 1f, -0.175f);
            camGo.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            var cam = camGo.AddComponent<Camera>();
            // ReversiCameraShakePresenter fetches this component from camGo at the end of Game, so
            // it must be added here first.
            Build.Add<SimpleCameraShake>(camGo);

            // The board model; its squares are named a1..h8 (column a-h = x, row 1-8 = y) so a click can point at them.
            var chessboard = Build.Go("PF_Chessboard");
            var holder = Build.Go("ChessHolder", chessboard.transform).transform;
            // Each cell gets one empty child, placed at BoardLayout's local position under
            // ChessHolder, which BoardView later receives as chessHolder.
            for (int cell = 0; cell < BoardIndex.CellCount; cell++)
                Build.Go(SquareName(cell), holder).transform.localPosition = BoardLayout.LocalPosOf(cell);

            // UI: Canvas/Game/{TopBar, CenterInfo, ContinuePanel, QuickChat}, found by these paths in the game's code.
            var canvas = Build.Canvas().transform;
            var gameUi = Build.Ui("Game", canvas).transform;
            var topBar = Build.Ui("TopBar", gameUi).transform;
            // Both counters are named Count, so only the parent box (BlackBox or WhiteBox) tells
            // them apart; their text objects also get CanvasGroups below for DiscCountsView.
            var blackCount = Build.Text("Count", Build.Ui("BlackBox", topBar).transform);
            var whiteCount = Build.Text("Count", Build.Ui("WhiteBox", topBar).transform);
            Build.Button("ExitButton", topBar, "Exit");
            var hudGo = Build.Ui("TurnBadge", topBar);
            // The HUD's group field is the CanvasGroup added to its own TurnBadge object.
            Build.Fill(Build.Add<ReversiStateHud>(hudGo, ("group", hudGo.AddComponent<CanvasGroup>())));

            var centerInfo = Build.Ui("CenterInfo", gameUi);
            // This CanvasGroup and the Label text go to CenterBadgeView below as its group and
            // label.
            var centerGroup = centerInfo.AddComponent<CanvasGroup>();
            var centerLabel = Build.Text("Label", centerInfo.transform);

            var continuePanel = Build.Ui("ContinuePanel", gameUi);
            continuePanel.AddComponent<CanvasGroup>();
            Build.Button("ContinueButton", continuePanel.transform, "Continue");
            Build.Button("ExitChoiceButton", continuePanel.transform, "Leave");
            // The time bar's fill is an Image nested as ContinuePanel/TimeBar/Fill.
            Build.Ui("Fill", Build.Ui("TimeBar", continuePanel.transform).transform).AddComponent<Image>();

            QuickChat(gameUi);

            // The presenter and its views and state components, all on one object (it binds what it finds there).
            var boardGo = Build.Go("BoardPresenter");
            // The three prefabs each carry only a MeshRenderer; BoardView receives them as its
            // disc, hint and selector prefabs.
            var board = Build.Add<BoardView>(boardGo, ("chessHolder", holder),
                ("discPrefab", EngineLoop.CreatePrefab("PF_Chess", go => go.AddComponent<MeshRenderer>())),
                ("hintPrefab", EngineLoop.CreatePrefab("PF_Hint", go => go.AddComponent<MeshRenderer>())),
                ("selectorPrefab", EngineLoop.CreatePrefab("PF_Selector", go => go.AddComponent<MeshRenderer>())));
            // The input view gets the Camera component built at the top of Game.
            var input = Build.Add<BoardInputView>(boardGo, ("boardCamera", cam));
            var badge = Build.Add<CenterBadgeView>(boardGo, ("group", centerGroup), ("label", centerLabel));
            var counts = Build.Add<DiscCountsView>(boardGo, ("blackText", blackCount), ("blackGroup", blackCount.gameObject.AddComponent<CanvasGroup>()),
                ("whiteText", whiteCount), ("whiteGroup", whiteCount.gameObject.AddComponent<CanvasGroup>()));
            // Badge pops are parented to the Game UI root; each prefab's label holds a
            // LocalizedBadgeText whose key is the second BadgePrefab argument.
            var pops = Build.Add<BadgePopView>(boardGo, ("host", gameUi),
                ("startBadgePrefab", BadgePrefab("PF_StartBadge", "start_label")), ("winBadgePrefab", BadgePrefab("PF_WinBadge", "win_label")),
                ("loseBadgePrefab", BadgePrefab("PF_LoseBadge", "lose_label")), ("drawBadgePrefab", BadgePrefab("PF_DrawBadge", "draw_label")));
            // The presenter is added after the five views, so every reference it is given already
            // exists on boardGo.
            Build.Add<ReversiBoardPresenter>(boardGo, ("board", board), ("input", input), ("badge", badge), ("counts", counts), ("popBadges", pops));
            // The state components are grouped by phase (Waiting, Setup, Playing, Showdown,
            // Intermission, Closed), and each phase's group begins with its Lifecycle component.
            Build.Add<WaitingLifecycleStateComponent>(boardGo);
            Build.Add<WaitingPresentationStateComponent>(boardGo);
            Build.Add<SetupLifecycleStateComponent>(boardGo);
            Build.Add<SetupPresentationStateComponent>(boardGo);
            Build.Add<SetupInitialDiscFlowStateComponent>(boardGo);
            Build.Add<SetupForceCompleteStateComponent>(boardGo);
            Build.Add<PlayingLifecycleStateComponent>(boardGo);
            Build.Add<PlayingPresentationStateComponent>(boardGo);
            Build.Add<PlayingTurnFlowStateComponent>(boardGo);
            Build.Add<PlayingPlaceFlowStateComponent>(boardGo);
            Build.Add<PlayingPassFlowStateComponent>(boardGo);
            Build.Add<PlayingForceCompleteStateComponent>(boardGo);
            Build.Add<ShowdownLifecycleStateComponent>(boardGo);
            Build.Add<ShowdownPresentationStateComponent>(boardGo);
            Build.Add<ShowdownRevealFlowStateComponent>(boardGo);
            Build.Add<ShowdownForceCompleteStateComponent>(boardGo);
            Build.Add<IntermissionLifecycleStateComponent>(boardGo);
            Build.Add<IntermissionOpponentSwapStateComponent>(boardGo);
            Build.Add<IntermissionContinueChoiceStateComponent>(boardGo);
            Build.Add<IntermissionSkipPathStateComponent>(boardGo);
            Build.Add<IntermissionForceCompleteStateComponent>(boardGo);
            Build.Add<ClosedLifecycleStateComponent>(boardGo);

            var gameGo = Build.Go("ReversiGame");
            Build.Add<ReversiExitFlow>(gameGo);
            // Looks up the SimpleCameraShake added to the camera object near the top of Game.
            Build.Add<ReversiCameraShakePresenter>(gameGo, ("cameraShake", camGo.GetComponent<SimpleCameraShake>()));
            Build.Add<ReversiGame>(gameGo);
        }

        static void Result()
        {
            var canvas = Build.Canvas().transform;
            // The result scene holds only a canvas and a ResultPanel carrying
            // ReversiResultController.
            Build.Fill(Build.Add<ReversiResultController>(Build.Ui("ResultPanel", canvas)));
        }

        /// <summary>Board square name of a cell: column letter a-h (x) and row number 1-8 (y), e.g. cell 19 = "d3".</summary>
        public static string SquareName(int cell) => (char)('a' + BoardIndex.X(cell)) + (BoardIndex.Y(cell) + 1).ToString();

        /// <summary>A result/start badge prefab: a panel with a localized label.</summary>
        static GameObject BadgePrefab(string name, string key) => EngineLoop.CreatePrefab(name, go =>
        {
            var label = Build.Text("Label", go.transform);
            // The label's key field receives the given key; the prefab root is the panel go.
            Build.Add<LocalizedBadgeText>(label.gameObject, ("key", key));
        });

        /// <summary>The quick chat: its button, the popup listing the phrases (built from templates on first open),
        /// the bubble template and the seats the bubbles show over.</summary>
        static void QuickChat(Transform parent)
        {
            // Everything hangs under QuickChat except the two seat anchors, which are its siblings
            // under parent.
            var root = Build.Ui("QuickChat", parent).transform;
            var popup = Build.Ui("QuickChatPopup", root);
            var content = Build.Ui("Content", popup.transform).GetComponent<RectTransform>();
            // Templates is created inactive, so the header, row, phrase button and bubble built
            // under it stay hidden.
            var templates = Build.Ui("Templates", root, active: false).transform;
            var header = Build.Ui("CategoryHeader", templates);
            Build.Add<QuickChatLocalizedText>(Build.Text("Label", header.transform).gameObject);
            var phrase = Build.Button("PhraseButton", templates).gameObject;
            Build.Add<QuickChatLocalizedText>(Build.Text("Label", phrase.transform).gameObject);
            var bubbleGo = Build.Ui("Bubble", templates);
            bubbleGo.AddComponent<CanvasGroup>();
            var bubble = Build.Add<QuickChatBubble>(bubbleGo, ("label", Build.Text("Text", bubbleGo.transform)));
            var local = Build.Ui("LocalSeat", parent);
            // The local seat uses the controller's LocalSeatId constant and the other seat the
            // literal id "opponent"; the controller also gets both objects as its fallback
            // anchors.
            Build.Add<QuickChatBubbleAnchor>(local, ("seatId", QuickChatController.LocalSeatId));
            var opponent = Build.Ui("OpponentSeat", parent);
            Build.Add<QuickChatBubbleAnchor>(opponent, ("seatId", "opponent"));
            // bubbleLayer is QuickChat's own RectTransform, so bubbles are placed inside the chat
            // root; the dim button is a child of the popup.
            Build.Add<QuickChatController>(root.gameObject,
                ("chatButton", Build.Button("chatButton", root, "Chat")),
                ("dimButton", Build.Button("dimButton", popup.transform)),
                ("closeButton", Build.Button("closeButton", popup.transform, "Close")),
                ("popupRoot", popup), ("contentRoot", content),
                ("categoryHeaderTemplate", header), ("rowTemplate", Build.Ui("Row", templates)), ("phraseButtonTemplate", phrase),
                ("bubbleTemplate", bubble), ("bubbleLayer", root.GetComponent<RectTransform>()),
                ("fallbackLocalAnchor", local.GetComponent<RectTransform>()), ("fallbackRemoteAnchor", opponent.GetComponent<RectTransform>()));
        }
    }
}
