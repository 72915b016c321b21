/*
 * Registers Roulette's four scenes and builds the Game scene. Game first creates the RouletteGame
 * object, then a camera with a wheel close-up target and the wheel with its ball. It then builds
 * the betting cloth, the presenter and bet controller, sound and feedback objects, and a canvas
 * with the exit button and quick chat. Components are wired by passing earlier-built objects into
 * Build.Add, so the creation order follows which component references which. Table and Spot lay
 * out the cloth as scaled, named colliders, while Badge and QuickChat build the prefabs and chat
 * hierarchy the controllers receive.
 */
using FenmeLia.Shared.Views;
using Minigame.Shell;
using MoreMountains.Feedbacks;
using PointSDK;
using Roulette.Adapters;
using Roulette.Views;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Roulette's scenes: Boot, Title (menu), Game (table, wheel, ball, camera, HUD) and Result.</summary>
    public static class RouletteScenes
    {
        public const string FirstScene = "Boot";
        public static readonly string[] Parts = { "031_RouletteViews" };

        public static void Register() => Build.Scenes(Build.Boot<BootController>, Build.Title<MenuController, RouletteTitleLauncherDisplay, LanguageSwitcher>, Game, Result);

        static void Game()
        {
            // This object is created first because the presenter and the exit button's listener
            // both take this instance.
            var game = Build.Add<RouletteGame>(Build.Go("RouletteGame"));

            // Camera: the table view, and the wheel close-up it moves to while the ball runs.
            var camGo = Build.Go("Main Camera");
            camGo.tag = "MainCamera";
            // The table view is 3 units up and 2.5 back, tilted 50 degrees down.
            camGo.transform.position = new Vector3(0f, 3f, -2.5f);
            camGo.transform.rotation = Quaternion.Euler(50f, 0f, 0f);
            camGo.AddComponent<Camera>();
            var closeUp = Build.Go("CameraTarget_Wheel").transform;
            // The close-up target sits over the wheel's x of 2.2, 1.2 units high and 0.8 nearer
            // the camera on z, tilted 60 degrees; CameraController receives it as target.
            closeUp.position = new Vector3(2.2f, 1.2f, -0.6f);
            closeUp.rotation = Quaternion.Euler(60f, 0f, 0f);
            var camCtrl = Build.Add<CameraController>(camGo, ("target", closeUp));

            // Wheel (lying flat: pockets ring the vertical axis) and its ball.
            var ball = Build.Add<BallManager>(Build.Go("Ball"));
            var wheelGo = Build.Go("EuropeanRouletteWheel");
            wheelGo.transform.position = new Vector3(2.2f, 0f, 0.2f);
            wheelGo.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            Build.Add<EuropeanWheel>(wheelGo, ("ball", ball));

            Table();

            Build.Add<RoulettePresenter>(Build.Go("RoulettePresenter"), ("game", game), ("ball", ball), ("camCtrl", camCtrl));
            Build.Add<RouletteBetController>(Build.Go("RouletteBetController"),
                ("betTimeBadgePrefab", Badge("BetTimeBadge")), ("startBadgePrefab", Badge("StartBadge")),
                ("winBadgePrefab", Badge("WinBadge")), ("loseBadgePrefab", Badge("LoseBadge")),
                ("waitingBadgePrefab", Badge("WaitingBadge")));
            Build.Add<RoulettePlayersPanel>(Build.Ui("RoulettePlayersPanel"));

            // Sound / feedback objects the views look up by name, and the event → feedback table.
            Build.Go("SE_Wheel").AddComponent<AudioSource>();
            Build.Go("SE_Chip").AddComponent<MMF_Player>();
            var spinFx = Build.Go("MMF_SpinStart").AddComponent<MMF_Player>();
            var landFx = Build.Go("MMF_BallLanded").AddComponent<MMF_Player>();
            // There are two bindings: SpinningBegin plays MMF_SpinStart and BallLandedEnd plays
            // MMF_BallLanded.
            Build.Add<RouletteEventMmfBinder>(Build.Go("RouletteEventMmfBinder"), ("bindings", new[]
            {
                new RouletteEventMmfBinder.Binding { eventKey = RouletteEventKey.SpinningBegin, mmf = spinFx },
                new RouletteEventMmfBinder.Binding { eventKey = RouletteEventKey.BallLandedEnd, mmf = landFx },
            }));

            var canvas = Build.Canvas().transform;
            // The exit button is wired directly to RouletteGame.ExitToResult.
            Build.Button("ExitButton", canvas, "Exit").onClick.AddListener(game.ExitToResult);
            QuickChat(canvas);
        }

        /// <summary>The betting cloth: one collider per number spot and per outside spot, laid out like the felt.</summary>
        static void Table()
        {
            var cloth = Build.Go("Cloth_EuroNumbers").transform;
            var numbers = Build.Go("numberbets", cloth).transform;
            // Zero sits left of the first number column at x -1.4, centred on z 0.2 with depth
            // 0.58, so it spans all three rows.
            Spot("high0", numbers, new Vector3(-1.4f, 0f, 0.2f), new Vector3(0.18f, 0.02f, 0.58f));
            // Numbers run in columns of three: x moves 0.2 for every three numbers by integer
            // division, and z cycles 0, 0.2, 0.4. For example, n = 1 gives (-1.2, 0, 0), n = 5
            // gives (-1.0, 0, 0.2) and n = 36 gives (1.0, 0, 0.4).
            for (int n = 1; n <= 36; n++)
                Spot("high" + n, numbers, new Vector3(-1.2f + (n - 1) / 3 * 0.2f, 0f, (n - 1) % 3 * 0.2f), new Vector3(0.18f, 0.02f, 0.18f));
            var outside = Build.Go("outsidebets", cloth).transform;
            for (int row = 0; row < 3; row++)
                Spot("2to1row" + (row + 1), outside, new Vector3(1.2f, 0f, row * 0.2f), new Vector3(0.18f, 0.02f, 0.18f));
            string[] dozens = { "1st12", "2nd12", "3rd12" };
            for (int d = 0; d < 3; d++)
                Spot(dozens[d], outside, new Vector3(-0.9f + d * 0.8f, 0f, -0.2f), new Vector3(0.78f, 0.02f, 0.18f));
            string[] evens = { "1to18", "even", "red", "black", "odd", "19to36" };
            for (int e = 0; e < evens.Length; e++)
                Spot(evens[e], outside, new Vector3(-1.1f + e * 0.4f, 0f, -0.4f), new Vector3(0.38f, 0.02f, 0.18f));
        }

        /// <summary>
        /// The spot's localScale gives its footprint; the BoxCollider is added with no explicit
        /// size, and the MeshRenderer has no mesh or material assigned here.
        /// </summary>
        static void Spot(string name, Transform parent, Vector3 position, Vector3 size)
        {
            var t = Build.Go(name, parent).transform;
            t.localPosition = position;
            t.localScale = size;
            t.gameObject.AddComponent<BoxCollider>();
            t.gameObject.AddComponent<MeshRenderer>();
        }

        /// <summary>A phase/result badge prefab: a UI root with a CanvasGroup and a title text.</summary>
        static GameObject Badge(string name)
        {
            // badge is assigned inside the callback, so the returned object is the one built there
            // rather than CreatePrefab's result; it is set only if the callback runs before
            // CreatePrefab returns.
            GameObject badge = null;
            EngineLoop.CreatePrefab(name + "Asset", _ =>
            {
                // The badge is created with a RectTransform and a CanvasGroup, and its Title text
                // shows the badge's own name.
                badge = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
                Build.Text("Title", badge.transform, name);
            });
            return badge;
        }

        static void QuickChat(Transform canvas)
        {
            var popup = Build.Ui("QuickChatPopup", canvas);
            var window = Build.Ui("Window", popup.transform);
            var content = Build.Ui("Content", window.transform);
            // The category header and row templates are created inactive through the false
            // argument; the phrase button is deactivated right after it is made.
            var header = Build.Ui("CategoryHeader", content.transform, false);
            Build.Text("Label", header.transform).gameObject.AddComponent<QuickChatLocalizedText>();
            var row = Build.Ui("Row", content.transform, false);
            var phrase = Build.Button("PhraseButton", content.transform);
            phrase.gameObject.SetActive(false);
            Build.Text("Label", phrase.transform).gameObject.AddComponent<QuickChatLocalizedText>();

            var layer = Build.Ui("BubbleLayer", canvas);
            var bubbleGo = Build.Ui("Bubble", layer.transform, false);
            var bubble = Build.Add<QuickChatBubble>(bubbleGo, ("label", Build.Text("Text", bubbleGo.transform)));
            var local = Build.Ui("LocalBubbleAnchor", layer.transform);
            // RemoteBubbleAnchor gets no QuickChatBubbleAnchor; it only reaches the controller as
            // fallbackRemoteAnchor.
            var remote = Build.Ui("RemoteBubbleAnchor", layer.transform);
            Build.Add<QuickChatBubbleAnchor>(local, ("seatId", QuickChatController.LocalSeatId));
            // Four more anchors are added, with ids seat_2 through seat_5.
            for (int seat = 2; seat <= 5; seat++)
                Build.Add<QuickChatBubbleAnchor>(Build.Ui("Seat" + seat + "BubbleAnchor", layer.transform), ("seatId", "seat_" + seat));

            // The RectTransform casts assume Build.Ui objects carry a RectTransform; the bubble
            // template lives in BubbleLayer, apart from the popup.
            Build.Add<QuickChatController>(Build.Ui("QuickChat", canvas),
                ("chatButton", Build.Button("ChatButton", canvas, "Chat")),
                ("dimButton", Build.Button("DimButton", popup.transform)),
                ("closeButton", Build.Button("CloseButton", window.transform, "Close")),
                ("popupRoot", popup), ("contentRoot", (RectTransform)content.transform),
                ("categoryHeaderTemplate", header), ("rowTemplate", row), ("phraseButtonTemplate", phrase.gameObject),
                ("bubbleTemplate", bubble), ("bubbleLayer", (RectTransform)layer.transform),
                ("fallbackLocalAnchor", (RectTransform)local.transform), ("fallbackRemoteAnchor", (RectTransform)remote.transform));
        }

        static void Result()
        {
            var canvas = Build.Canvas().transform;
            // The result scene holds only a canvas and a ResultPanel carrying
            // RouletteResultController.
            Build.Fill(Build.Add<RouletteResultController>(Build.Ui("ResultPanel", canvas)));
        }
    }
}
