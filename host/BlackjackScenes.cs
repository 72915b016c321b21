/*
 * Registers Blackjack's scene builders. Game builds a camera with a focus controller and the
 * BlackjackGame with its SessionGuard, then a table of HandViews: the player, the player's split
 * hand, the dealer and three other seats, each with a split hand. Next come the canvas panels for
 * betting, actions with insurance and split prompts, status bands with a countdown, waiting,
 * global controls, the round overlay and the player's own name. A RoundOrchestrator receives all
 * the panels and holds the state components as children. The orchestrator is set on the actions
 * panel and the game only after it exists, because they and it refer to one another.
 */
using System;
using System.Collections.Generic;
using Blackjack.Logic;
using Blackjack.Views;
using Blackjack.Views.Panels;
using Blackjack.Views.StateComponents;
using FenmeLia.Shared.Views;
using Minigame.Shell;
using PointSDK;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Blackjack's scenes: Boot, Title (the menu), Game (the table) and Result.</summary>
    public static class BlackjackScenes
    {
        public const string FirstScene = "Boot";
        public static readonly string[] Parts = { "015_Blackjack" };

        /// <summary>
        /// Boot, Title, Game and Result, in scene order, with the Title built from the menu,
        /// launcher and language types.
        /// </summary>
        public static void Register() => Build.Scenes(Build.Boot<BootController>, Build.Title<MenuController, TitleLauncherDisplay, LanguageSwitcher>, Game, Result);

        static void Result()
        {
            // The Result scene is only a canvas and a filled ResultController.
            Build.Fill(Build.Add<ResultController>(Build.Ui("Result", Build.Canvas().transform)));
        }

        static void Game()
        {
            var cam = Build.Go("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            // The focus controller is kept for HandsView.
            var focus = Build.Add<CameraFocusController>(cam);
            // The game object comes first in the hierarchy: its Start creates the session that SelfNameDisplay reads.
            var game = Build.Go("BlackjackGame");
            // The SessionGuard is added on the same object and handed to BlackjackGame as its
            // sessionGuard.
            var blackjackGame = Build.Add<BlackjackGame>(game, ("sessionGuard", game.AddComponent<SessionGuard>()));

            // The table: the player's hands, the dealer's and three other seats, as HandViews over card prefabs.
            var registry = CardRegistry();
            var table = Build.Go("Table").transform;
            // Where won bets fly (the player's chips, near) and lost ones (the dealer's tray, far).
            var chipTray = Build.Go("ChipTray", table).transform;
            // Both trays are children of Table, one unit either side of it in z.
            chipTray.localPosition = new Vector3(0f, 0f, -1f);
            var dealerTray = Build.Go("DealerTray", table).transform;
            dealerTray.localPosition = new Vector3(0f, 0f, 1f);
            // The player's hands send won chips to the player's tray and lost chips to the
            // dealer's. They do not drive chip stacks from the bet, unlike the dealer's and the
            // seats' hands.
            var playerHand = Hand("PlayerHand", table, registry, "Player", chipTray, dealerTray, false);
            var playerHand2 = Hand("PlayerHand2", table, registry, "Player2", chipTray, dealerTray, false);
            // The second player hand starts inactive.
            playerHand2.gameObject.SetActive(false);
            // The dealer's hand has no win or lose target.
            var dealerHand = Hand("DealerHand", table, registry, "Dealer", null, null, true);
            // The six arrays are parallel: index i in each describes the same seat.
            int seats = 3;
            var seatRoots = new GameObject[seats];
            var seatHands = new HandView[seats];
            var seatSplitHands = new HandView[seats];
            var seatNames = new TMP_Text[seats];
            var seatChips = new TMP_Text[seats];
            var seatBets = new TMP_Text[seats];
            for (int i = 0; i < seats; i++)
            {
                // Each seat's objects sit under its own root, named one-based, for example Seat2,
                // Seat2Tray and Seat2Hand.
                var root = Build.Go("Seat" + (i + 1), table, false);
                seatRoots[i] = root;
                var seatTray = Build.Go($"Seat{i + 1}Tray", root.transform).transform;
                // Seat hands send won chips to the seat's own tray and lost ones to the dealer's
                // tray.
                seatHands[i] = Hand($"Seat{i + 1}Hand", root.transform, registry, $"Seat{i + 1}", seatTray, dealerTray, true);
                seatSplitHands[i] = Hand($"Seat{i + 1}SplitHand", root.transform, registry, $"Seat{i + 1}Split", seatTray, dealerTray, true);
                // The split hand starts inactive, like the player's second hand.
                seatSplitHands[i].gameObject.SetActive(false);
                seatNames[i] = Build.Text($"Seat{i + 1}NameText", root.transform);
                seatChips[i] = Build.Text($"Seat{i + 1}ChipsText", root.transform);
                seatBets[i] = Build.Text($"Seat{i + 1}BetText", root.transform);
            }
            // HandsView sits on the Table object and receives every hand, the seat arrays and the
            // focus controller.
            var handsView = Build.Add<HandsView>(table.gameObject,
                ("playerHand", playerHand), ("playerHand2", playerHand2), ("dealerHand", dealerHand),
                ("otherSeatHands", seatHands), ("otherSeatRoots", seatRoots), ("otherSeatNameTexts", seatNames),
                ("otherSeatChipsTexts", seatChips), ("otherSeatBetTexts", seatBets), ("otherSeatSplitHands", seatSplitHands),
                ("focusController", focus));

            var canvas = Build.Canvas().transform;

            // Betting: chip buttons, clear and confirm, each popping in and out with ButtonShowHide.
            var betting = Build.Ui("BettingPanel", canvas);
            var bettingGroup = Build.Ui("BettingGroup", betting.transform);
            // The five chip buttons, Clear and Deal all come from Shown, so each starts hidden.
            // The chip drop target is the RectTransform of a child of the panel, not of the group.
            var bettingPanel = Build.Add<BettingPanel>(betting,
                ("panelRoot", bettingGroup),
                ("bet1Button", Shown("bet1Button", bettingGroup.transform, "1")),
                ("bet5Button", Shown("bet5Button", bettingGroup.transform, "5")),
                ("bet10Button", Shown("bet10Button", bettingGroup.transform, "10")),
                ("bet25Button", Shown("bet25Button", bettingGroup.transform, "25")),
                ("bet50Button", Shown("bet50Button", bettingGroup.transform, "50")),
                ("clearBetButton", Shown("clearBetButton", bettingGroup.transform, "Clear")),
                ("confirmBetButton", Shown("confirmBetButton", bettingGroup.transform, "Deal")),
                ("chipDropTarget", Build.Ui("ChipDropTarget", betting.transform).GetComponent<RectTransform>()));

            // Actions: hit / stand / double (split only through its Y/N prompt), the insurance and split prompts.
            var actions = Build.Ui("ActionsPanel", canvas);
            var actionsGroup = Build.Ui("ActionsGroup", actions.transform);
            // The prompts are siblings of the actions group and start inactive. Their Yes and No
            // buttons are plain buttons without ButtonShowHide.
            var insurance = Build.Ui("InsurancePrompt", actions.transform, false);
            var split = Build.Ui("SplitPrompt", actions.transform, false);
            var actionsPanel = Build.Add<ActionsPanel>(actions,
                ("panelRoot", actionsGroup),
                ("hitButton", Shown("hitButton", actionsGroup.transform, "Hit")),
                ("standButton", Shown("standButton", actionsGroup.transform, "Stand")),
                ("doubleButton", Shown("doubleButton", actionsGroup.transform, "Double")),
                ("splitButton", Shown("splitButton", actionsGroup.transform, "Split")),
                ("insurancePromptRoot", insurance),
                ("insuranceYesButton", Build.Button("insuranceYesButton", insurance.transform, "Insurance: yes")),
                ("insuranceNoButton", Build.Button("insuranceNoButton", insurance.transform, "Insurance: no")),
                ("splitPromptRoot", split),
                ("splitYesButton", Build.Button("splitYesButton", split.transform, "Split: yes")),
                ("splitNoButton", Build.Button("splitNoButton", split.transform, "Split: no")),
                ("handsView", handsView));

            // Status: texts under their band roots, the decision countdown bar under its background.
            var status = Build.Ui("GameStatusPanel", canvas);
            var barRoot = Build.Ui("CountdownBarRoot", status.transform);
            // This Image is the countdown's background, and the countdown bar is an Image child of
            // it.
            barRoot.AddComponent<Image>();
            // Each Band call returns the band root and outputs its text, and the panel receives
            // both under matching names.
            var statusPanel = Build.Fill(Build.Add<GameStatusPanel>(status,
                ("statusTextRoot", Band("StatusBand", status.transform, "statusText", out var statusText)), ("statusText", statusText),
                ("roundTextRoot", Band("RoundBand", status.transform, "roundText", out var roundText)), ("roundText", roundText),
                ("chipsTextRoot", Band("ChipsBand", status.transform, "chipsText", out var chipsText)), ("chipsText", chipsText),
                ("currentBetTextRoot", Band("BetBand", status.transform, "currentBetText", out var betText)), ("currentBetText", betText),
                ("playerHandView", playerHand), ("dealerHandView", dealerHand),
                ("countdownBar", Build.Ui("countdownBar", barRoot.transform).AddComponent<Image>())));

            var waiting = Build.Ui("WaitingPanel", canvas);
            // The waiting content starts inactive under its panel.
            var waitingRoot = Build.Ui("WaitingRoot", waiting.transform, false);
            var waitingPanel = Build.Add<WaitingPanel>(waiting, ("panelRoot", waitingRoot),
                ("headlineText", Build.Text("waitingHeadline", waitingRoot.transform)),
                ("subText", Build.Text("waitingSubText", waitingRoot.transform)));

            // The button is named leaveButton in the scene but passed as the panel's exitButton.
            var globalControls = Build.Add<GlobalControlsPanel>(Build.Ui("GlobalControlsPanel", canvas),
                ("exitButton", Shown("leaveButton", canvas, "Leave")));

            // The round overlay starts inactive, and its label and delta texts sit inside it.
            var overlay = Build.Ui("RoundOverlay", canvas, false);
            var resultPanel = Build.Add<ResultPanel>(Build.Ui("ResultPanel", canvas), ("roundOverlay", overlay),
                ("roundOverlayLabel", Build.Text("roundOverlayLabel", overlay.transform)),
                ("roundOverlayDelta", Build.Text("roundOverlayDelta", overlay.transform)));

            var selfName = Build.Text("SelfName", canvas);
            selfName.gameObject.AddComponent<SelfNameDisplay>();

            // The orchestrator and, under it, the state components that play the round's badges, chips and sweep.
            var orch = Build.Go("RoundOrchestrator");
            // The orchestrator receives all seven panels and views built above.
            var orchestrator = Build.Add<RoundOrchestrator>(orch,
                ("handsView", handsView), ("actionsPanel", actionsPanel), ("resultPanel", resultPanel),
                ("bettingPanel", bettingPanel), ("gameStatusPanel", statusPanel), ("waitingPanel", waitingPanel),
                ("globalControlsPanel", globalControls));
            // The actions panel needs the orchestrator, which itself needs the actions panel, so
            // this reference is set afterward.
            Build.Set(actionsPanel, ("orchestrator", orchestrator));
            // Five state components sit as children of the orchestrator, and each is given the
            // same HandsView.
            Build.Add<PlayerBadgeStateComponent>(Build.Go("PlayerBadgeSC", orch.transform), ("handsView", handsView));
            Build.Add<DealerBadgeStateComponent>(Build.Go("DealerBadgeSC", orch.transform), ("handsView", handsView));
            Build.Add<ResolveDisplayStateComponent>(Build.Go("ResolveDisplaySC", orch.transform), ("handsView", handsView));
            Build.Add<ChipAnimationStateComponent>(Build.Go("ChipAnimationSC", orch.transform), ("handsView", handsView));
            Build.Add<CardSweepStateComponent>(Build.Go("CardSweepSC", orch.transform), ("handsView", handsView));
            Build.Add<RoundStartBadgeStateComponent>(Build.Go("RoundStartBadgeSC", orch.transform),
                ("roundStartBadgePrefab", EngineLoop.CreatePrefab("Badge_RoundStart", go =>
                {
                    go.AddComponent<RectTransform>();
                    go.AddComponent<TextMeshProUGUI>().text = "ROUND START";
                })),
                ("roundStartBadgeAnchor", canvas));

            QuickChat(canvas);
            // The game gets the orchestrator last, once everything it holds is built.
            Build.Set(blackjackGame, ("orchestrator", orchestrator));
        }

        /// <summary>A button that shows and hides itself with ButtonShowHide; it starts hidden.</summary>
        static Button Shown(string name, Transform parent, string label)
        {
            var b = Build.Button(name, parent, label);
            // The component is fully qualified as Blackjack.Views.ButtonShowHide.
            b.gameObject.AddComponent<Blackjack.Views.ButtonShowHide>();
            b.gameObject.SetActive(false);
            return b;
        }

        /// <summary>A band (the root the panel hides when its text is empty) with its text inside.</summary>
        static GameObject Band(string name, Transform parent, string textName, out TMP_Text text)
        {
            var band = Build.Ui(name, parent);
            // The band's Image is what shows behind the text.
            band.AddComponent<Image>();
            text = Build.Text(textName, band.transform);
            return band;
        }

        /// <summary>One hand on the table: card slots, its status badge, bet and total labels, and the chip anchor.</summary>
        static HandView Hand(string name, Transform parent, CardPrefabRegistry registry, string label,
            Transform winSink, Transform loseSink, bool chipsFromBet)
        {
            var go = Build.Go(name, parent);
            // Hand labels use world-space TextMeshPro, since hands live under Table and not under
            // the canvas.
            TMP_Text Label(string n, Transform p) => Build.Go(n, p).AddComponent<TextMeshPro>();
            var betAnchor = Build.Go(label + "BetAnchor", go.transform).transform;
            var badge = Label(label + "Status", go.transform);
            // The bet label is a child of the bet anchor, so it moves with it. The badge and total
            // are children of the hand root, which also serves as their anchors.
            var bet = Label(label + "Bet", betAnchor);
            var total = Label(label + "Total", go.transform);
            return Build.Add<HandView>(go,
                ("registry", registry), ("cardParent", Build.Go("Cards", go.transform).transform),
                ("badgeAnchor", go.transform), ("betAnchor", betAnchor), ("totalAnchor", go.transform),
                ("winSinkTarget", winSink), ("loseSinkTarget", loseSink),
                ("statusBadgeRoot", badge.gameObject), ("statusBadgeLabel", badge),
                ("betDisplayRoot", bet.gameObject), ("betDisplayLabel", bet),
                ("totalDisplayRoot", total.gameObject), ("totalDisplayLabel", total),
                ("controlChipStacksFromBet", chipsFromBet));
        }

        /// <summary>The card prefabs (a face per suit and rank) and the deck back.</summary>
        static CardPrefabRegistry CardRegistry()
        {
            // One entry per Suit and Rank pair, so the count is the number of suits times the
            // number of ranks. Each prefab is named from the enum names, as card_{suit}_{rank}.
            var entries = new List<CardPrefabRegistry.Entry>();
            foreach (Suit suit in Enum.GetValues(typeof(Suit)))
                foreach (Rank rank in Enum.GetValues(typeof(Rank)))
                    entries.Add(new CardPrefabRegistry.Entry { suit = suit, rank = rank, prefab = EngineLoop.CreatePrefab($"card_{suit}_{rank}") });
            var registry = ScriptableObject.CreateInstance<CardPrefabRegistry>();
            // Set returns the registry with its entries and the deck back prefab assigned.
            return Build.Set(registry, ("entries", entries.ToArray()), ("deckPrefab", EngineLoop.CreatePrefab("card_back")));
        }

        /// <summary>Quick chat: the chat button, the phrase popup built from templates, bubbles and the seats' anchors.</summary>
        static void QuickChat(Transform canvas)
        {
            var qc = Build.Ui("QuickChat", canvas);
            // The popup starts inactive, with its Window and Content nested inside.
            var popup = Build.Ui("QuickChatPopup", qc.transform, false);
            var window = Build.Ui("Window", popup.transform);
            var content = Build.Ui("Content", window.transform);
            // The templates sit under an inactive Templates object, so they stay hidden while they
            // serve for cloning.
            var templates = Build.Ui("Templates", qc.transform, false);
            var header = Build.Ui("HeaderTemplate", templates.transform);
            Build.Text("HeaderLabel", header.transform).gameObject.AddComponent<QuickChatLocalizedText>();
            var phrase = Build.Button("PhraseTemplate", templates.transform);
            Build.Text("PhraseLabel", phrase.transform).gameObject.AddComponent<QuickChatLocalizedText>();
            var bubble = Build.Ui("BubbleTemplate", templates.transform);
            bubble.AddComponent<CanvasGroup>();
            Build.Add<QuickChatBubble>(bubble, ("label", Build.Text("BubbleText", bubble.transform)));
            var anchors = Build.Ui("BubbleAnchors", canvas);
            Build.Add<QuickChatBubbleAnchor>(Build.Ui("LocalAnchor", anchors.transform), ("seatId", QuickChatController.LocalSeatId));
            // Anchor names are one-based while seat ids are zero-based: SeatAnchor1 has seat_0,
            // and SeatAnchor3 has seat_2.
            for (int i = 0; i < 3; i++)
                Build.Add<QuickChatBubbleAnchor>(Build.Ui("SeatAnchor" + (i + 1), anchors.transform), ("seatId", "seat_" + i));
            // The dim button covers the popup and the close button sits in the window. The bubble
            // layer and the two fallback anchors are children of the QuickChat object.
            Build.Add<QuickChatController>(qc,
                ("chatButton", Build.Button("chatButton", qc.transform, "Chat")),
                ("dimButton", Build.Button("dimButton", popup.transform)),
                ("closeButton", Build.Button("closeButton", window.transform, "Close")),
                ("popupRoot", popup), ("contentRoot", content.GetComponent<RectTransform>()),
                ("categoryHeaderTemplate", header), ("rowTemplate", Build.Ui("RowTemplate", templates.transform)),
                ("phraseButtonTemplate", phrase.gameObject), ("bubbleTemplate", bubble.GetComponent<QuickChatBubble>()),
                ("bubbleLayer", Build.Ui("BubbleLayer", qc.transform).GetComponent<RectTransform>()),
                ("fallbackLocalAnchor", Build.Ui("FallbackLocal", qc.transform).GetComponent<RectTransform>()),
                ("fallbackRemoteAnchor", Build.Ui("FallbackRemote", qc.transform).GetComponent<RectTransform>()));
        }
    }
}
