using System;
using System.Collections.Generic;
using FenmeLia.Shared.Views;
using Minigame.Shell;
using PointSDK;
using Poker.Logic;
using Poker.Views;
using Poker.Views.StateComponents;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Poker (five-card draw): the scenes Boot, Title, Game and Result, as the Unity scenes hold them.</summary>
    public static class PokerScenes
    {
        public const string FirstScene = "Boot";
        public static readonly string[] Parts = { "007_Poker", "025_PokerViews" };

        public static void Register() => Build.Scenes(Build.Boot<BootController>, Build.Title<MenuController, TitleLauncherDisplay, LanguageSwitcher>, Game, Result);

        static void Game()
        {
            Build.Add<Camera>(Build.Go("Main Camera")).gameObject.tag = "MainCamera";
            var canvas = Build.Canvas("PokerTableCanvas");
            // The action panel starts before PokerGame binds it (it builds its UI in Start).
            Build.Add<PokerActionPanel>(Build.Ui("ActionPanel", canvas.transform), ("hostCanvas", canvas));
            var table = Build.Add<PokerTableView>(Build.Go("TableView"), ("hostCanvas", canvas));
            var cueBus = Build.Add<PokerCueBus>(Build.Go("CueBus"));

            var deck = Build.Go("Deck").transform;
            var registry = CardRegistry();
            var seats = new PokerHandView[6];
            for (int i = 0; i < seats.Length; i++)
            {
                var seat = Build.Go("SeatHand_" + i);
                seats[i] = Build.Add<PokerHandView>(seat, ("registry", registry), ("dealerOrigin", deck), ("cueBus", cueBus),
                    ("anchor", Build.Go("Anchor", seat.transform).transform), ("chipPileAnchor", Build.Go("ChipPile", seat.transform).transform));
            }
            Build.Add<PokerRoundDirector>(Build.Go("RoundDirector"), ("seats", seats), ("registry", registry), ("dealerOrigin", deck), ("cueBus", cueBus));

            var rankBadges = new GameObject[10];
            for (int i = 0; i < rankBadges.Length; i++) rankBadges[i] = TextPrefab("Badge_Rank_" + (i + 1), ((HandRanking)(i + 1)).DisplayName());
            Build.Add<PokerBadgeSpawner>(Build.Go("BadgeSpawner"), ("cueBus", cueBus), ("tableCenter", Build.Go("TableCenter").transform),
                ("tableView", table), ("tableViewForPhaseBadge", table), ("seats", seats), ("rankBadges", rankBadges),
                ("bindings", new[]
                {
                    new PokerBadgeSpawner.BadgeBinding { cue = PokerCueBus.Cue.WinnerAnnounce, badgePrefab = TextPrefab("Badge_Win", "WIN"), anchor = PokerBadgeSpawner.BadgeAnchor.WinnerSeats, lifetimeSeconds = 2.5f },
                    new PokerBadgeSpawner.BadgeBinding { cue = PokerCueBus.Cue.WinnerAnnounce, badgePrefab = TextPrefab("Badge_Lose", "LOSE"), anchor = PokerBadgeSpawner.BadgeAnchor.LoserSeats, lifetimeSeconds = 2.5f },
                }));
            Build.Add<PokerTurnActionBadge>(Build.Go("TurnActionBadge"), ("seats", seats));
            Build.Add<PokerEventMmfBinder>(Build.Go("EventMmfBinder"));

            var exit = Build.Ui("ExitButton", canvas.transform);
            var confirm = Build.Ui("confirmPanel", exit.transform);
            Build.Add<PokerExitButton>(exit, ("exitButton", Build.Button("exitButton", exit.transform, "EXIT")), ("confirmPanel", confirm),
                ("confirmYesButton", Build.Button("confirmYesButton", confirm.transform, "YES")),
                ("confirmNoButton", Build.Button("confirmNoButton", confirm.transform, "NO")));

            var states = Build.Go("StateComponents");
            foreach (var type in StateComponentTypes) states.AddComponent(type);

            Build.Add<SessionGuard>(Build.Add<PokerGame>(Build.Go("PokerGame")).gameObject);
            Build.Add<SelfNameDisplay>(Build.Text("SelfName", canvas.transform).gameObject);
            QuickChat(canvas.transform);
        }

        static readonly Type[] StateComponentTypes =
        {
            typeof(WaitingLifecycleStateComponent), typeof(DealingLifecycleStateComponent), typeof(DealingPresentationStateComponent),
            typeof(DealingAnteCollectStateComponent), typeof(DealingDealFlowStateComponent), typeof(DealingForceCompleteStateComponent),
            typeof(DrawLifecycleStateComponent), typeof(DrawPresentationStateComponent), typeof(DrawDiscardReplaceStateComponent),
            typeof(DrawForceCompleteStateComponent), typeof(BetLifecycleStateComponent), typeof(BetPresentationStateComponent),
            typeof(BetTurnFlowStateComponent), typeof(BetBetPlaceStateComponent), typeof(BetChipAnimatingStateComponent),
            typeof(BetForceCompleteStateComponent), typeof(ShowdownLifecycleStateComponent), typeof(ShowdownPresentationStateComponent),
            typeof(ShowdownRevealStateComponent), typeof(ShowdownPotChainStateComponent), typeof(ShowdownForceCompleteStateComponent),
            typeof(IntermissionLifecycleStateComponent), typeof(IntermissionSkipPathStateComponent), typeof(IntermissionBustOutStateComponent),
            typeof(IntermissionForceCompleteStateComponent), typeof(ClosedLifecycleStateComponent),
        };

        /// <summary>The card art: one prefab per card (a face label stands for the mesh) and the deck back.</summary>
        static CardPrefabRegistry CardRegistry()
        {
            var entries = new List<CardPrefabRegistry.Entry>();
            foreach (Suit suit in Enum.GetValues(typeof(Suit)))
                foreach (Rank rank in Enum.GetValues(typeof(Rank)))
                    entries.Add(new CardPrefabRegistry.Entry { suit = suit, rank = rank, prefab = TextPrefab($"Card_{rank}_{suit}", $"{rank} of {suit}") });
            return Build.Set(ScriptableObject.CreateInstance<CardPrefabRegistry>(),
                ("entries", entries.ToArray()), ("deckPrefab", EngineLoop.CreatePrefab("CardBack")));
        }

        /// <summary>A prefab holding one 3D text, as the badge and card prefabs do.</summary>
        static GameObject TextPrefab(string name, string text)
            => EngineLoop.CreatePrefab(name, go => Build.Go("Label", go.transform).AddComponent<TextMeshPro>().text = text);

        static void QuickChat(Transform canvas)
        {
            var root = Build.Ui("QuickChat", canvas);
            var popup = Build.Ui("popupRoot", root.transform);
            var content = Build.Ui("contentRoot", Build.Ui("Window", popup.transform).transform);
            var header = Build.Ui("categoryHeaderTemplate", root.transform, false);
            Build.Text("Label", header.transform).gameObject.AddComponent<QuickChatLocalizedText>();
            var phrase = Build.Button("phraseButtonTemplate", root.transform);
            phrase.gameObject.SetActive(false);
            Build.Text("Label", phrase.transform).gameObject.AddComponent<QuickChatLocalizedText>();
            var bubble = Build.Ui("bubbleTemplate", root.transform, false);
            bubble.AddComponent<CanvasGroup>();
            var layer = Build.Ui("bubbleLayer", root.transform);
            Build.Fill(Build.Add<QuickChatController>(root, ("popupRoot", popup), ("contentRoot", content.GetComponent<RectTransform>()),
                ("categoryHeaderTemplate", header), ("rowTemplate", Build.Ui("rowTemplate", root.transform, false)),
                ("phraseButtonTemplate", phrase.gameObject), ("bubbleLayer", layer.GetComponent<RectTransform>()),
                ("bubbleTemplate", Build.Add<QuickChatBubble>(bubble, ("label", Build.Text("Label", bubble.transform))))));
            Build.Add<QuickChatBubbleAnchor>(Build.Ui("Anchor_local", layer.transform), ("seatId", "local"));
            for (int i = 1; i < 6; i++)
                Build.Add<QuickChatBubbleAnchor>(Build.Ui("Anchor_seat_" + i, layer.transform), ("seatId", "seat_" + i));
        }

        static void Result()
        {
            var canvas = Build.Canvas().transform;
            var panel = Build.Ui("ResultPanel", canvas);
            Build.Fill(Build.Add<ResultController>(panel,
                ("backButton", Build.Button("backButton", panel.transform, "BACK")),
                ("exitButton", Build.Button("exitButton", panel.transform, "EXIT"))));
        }
    }
}
