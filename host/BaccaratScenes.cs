/*
 * Registers Baccarat's four scene builders, each of which creates its objects and components in
 * code and hands references to one another by field name. Game builds the one shared table: a
 * five-denomination chip selector, three bet zones, the betting buttons, timer, exit confirmation,
 * HUDs, seat anchors and the presentation state components. Build order follows need: the selector
 * and drop animator exist before the zones take them, the zones before the animator receives them,
 * and the camera and hand before the presenters that use them. QuickChat comes last and adds
 * inactive templates for its controller to clone.
 */
using System.Collections.Generic;
using Baccarat.Logic;
using Baccarat.Shell;
using Baccarat.Views;
using Baccarat.Views.StateComponents;
using FenmeLia.Shared.Views;
using Minigame.Shell;
using PointSDK;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Baccarat's scenes: Boot, Title, Game (the shared table) and Result, as the Unity scenes hold them.</summary>
    public static class BaccaratScenes
    {
        /// <summary>
        /// The scene run first, matching the Boot builder at the head of Register's list.
        /// </summary>
        public const string FirstScene = "Boot";
        public static readonly string[] Parts = { "005_BaccaratSettings", "012_BaccaratViews" };

        /// <summary>
        /// The builders are given in scene order: Boot, then Title, Game and Result.
        /// </summary>
        public static void Register() => Build.Scenes(Build.Boot<BootController>, Title, Game, Result);

        static void Title()
        {
            var panel = Build.Ui("Title", Build.Canvas().transform);
            // The Play and Exit buttons and a room-code TMP_InputField are created under the panel
            // and passed to TitleController under their field names. TitleSettings then adds to
            // the same panel.
            Build.Add<TitleController>(panel, ("playButton", Build.Button("playButton", panel.transform, "Play")),
                ("roomCodeInput", Build.Ui("roomCodeInput", panel.transform).AddComponent<TMP_InputField>()),
                ("exitButton", Build.Button("exitButton", panel.transform, "Exit")));
            Build.TitleSettings(panel.transform);
        }

        static void Result()
        {
            var panel = Build.Ui("Result", Build.Canvas().transform);
            // Fill is given the new ResultController and returns it. The Back and Exit buttons
            // live under the Result panel.
            Build.Fill(Build.Add<ResultController>(panel, ("backButton", Build.Button("backButton", panel.transform, "Back")),
                ("exitButton", Build.Button("exitButton", panel.transform, "Exit"))));
        }

        static void Game()
        {
            Build.Add<BaccaratGame>(Build.Go("BaccaratGame"));
            var cam = Build.Go("Main Camera");
            cam.tag = "MainCamera";
            Build.Add<Camera>(cam);
            Build.Add<SimpleCameraShake>(cam);
            Build.Add<CardTextureLibrary>(Build.Go("CardTextureLibrary"));
            var canvas = Build.Canvas().transform;

            // Chips 1/5/10/25/50; each button shows a chip sprite, which the drop animation copies.
            var chipSelector = Build.Add<ChipSelector>(Build.Ui("ChipSelector", canvas));
            var chips = new List<ChipSelector.ChipEntry>();
            // One button per amount, named for it, for example "Chip25" labelled "25".
            foreach (var amount in new[] { 1, 5, 10, 25, 50 })
            {
                var button = Build.Button("Chip" + amount, chipSelector.transform, amount.ToString());
                // A 64×64 texture named after the chip, wrapped in a sprite that covers the whole
                // texture and pivots at its centre.
                button.GetComponent<Image>().sprite = Sprite.Create(new Texture2D(64, 64) { name = "chip" + amount }, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
                chips.Add(new ChipSelector.ChipEntry { button = button, amount = amount });
            }
            // The list is assigned only after every chip button exists.
            Build.Set(chipSelector, ("chips", chips));

            // ChipLayer is a sibling under the canvas, not a child of the animator. The zones are
            // set on the animator later, because each zone needs the animator first.
            var animator = Build.Add<ChipDropAnimator>(Build.Ui("ChipDropAnimator", canvas), ("chipLayer", Build.Ui("ChipLayer", canvas).transform));
            // Builds one bet zone: an Image, a CanvasGroup and a BetTargetZone that shares the
            // selector and animator. Its bet label is named after the zone, for example
            // "PlayerZoneBet". The returned RectTransform is what the animator and payout
            // presenter receive.
            RectTransform Zone(string name, BettingSide side)
            {
                var go = Build.Ui(name, canvas);
                go.AddComponent<Image>();
                Build.Add<BetTargetZone>(go, ("side", side), ("chipSelector", chipSelector), ("animator", animator),
                    ("activeOnlyDuringBetting", go.AddComponent<CanvasGroup>()), ("currentBetLabel", Build.Text(name + "Bet", go.transform)));
                return (RectTransform)go.transform;
            }
            var playerZone = Zone("PlayerZone", BettingSide.Player);
            var bankerZone = Zone("BankerZone", BettingSide.Banker);
            var tieZone = Zone("TieZone", BettingSide.Tie);
            // This closes the loop between zones and animator now that all three zones exist.
            Build.Set(animator, ("playerZone", playerZone), ("bankerZone", bankerZone), ("tieZone", tieZone));

            var clearButton = Build.Button("ClearButton", canvas, "CLEAR");
            var okButton = Build.Button("OkButton", canvas, "OK");
            var waitingLabel = Build.Add<WaitingStateLabel>(Build.Ui("WaitingLabel", canvas));
            // The label's TextMeshProUGUI sits on the WaitingStateLabel's own object.
            Build.Set(waitingLabel, ("label", waitingLabel.gameObject.AddComponent<TextMeshProUGUI>()));
            // Each fader is added to its button's own object. The group presenter gets the
            // selector and both faders.
            var group = Build.Add<BettingButtonGroupPresenter>(Build.Ui("BettingButtons", canvas), ("chipSelector", chipSelector),
                ("clearFader", Build.Add<ButtonPopFader>(clearButton.gameObject)), ("okFader", Build.Add<ButtonPopFader>(okButton.gameObject)));
            Build.Add<BetUndoController>(clearButton.gameObject, ("clearButton", clearButton), ("animator", animator));
            // The commit button gets the waiting label and the group presenter built just above.
            Build.Add<BetCommitButton>(okButton.gameObject, ("button", okButton), ("waitingLabel", waitingLabel), ("groupPresenter", group));
            // Remote bets reuse the local animator and selector, so they fly into the same zones
            // with the same chip sprites.
            Build.Add<RemoteBetPresenter>(Build.Go("RemoteBets", canvas), ("animator", animator), ("chipSelector", chipSelector));

            var timerBar = Build.Ui("TimerBar", canvas);
            // The Fill image is a child of the bar, and the CanvasGroup sits on the bar itself.
            Build.Add<TimerBarView>(timerBar, ("fill", Build.Ui("Fill", timerBar.transform).AddComponent<Image>()), ("group", timerBar.AddComponent<CanvasGroup>()));
            // The exit's confirmation panel holds its question and its Yes and No.
            var exit = Build.Ui("Exit", canvas);
            var confirm = Build.Ui("confirmPanel", exit.transform);
            // The question text comes from the localization key exit_confirm_msg.
            Build.Text("confirmText", confirm.transform, L10n.T("exit_confirm_msg"));
            Build.Fill(Build.Add<BaccaratExitButton>(exit, ("confirmPanel", confirm),
                ("confirmYesButton", Build.Button("confirmYesButton", confirm.transform, "YES")),
                ("confirmNoButton", Build.Button("confirmNoButton", confirm.transform, "NO"))));
            Build.Fill(Build.Add<BaccaratInfoHud>(Build.Ui("InfoHud", canvas)));
            Build.Fill(Build.Add<BaccaratHud>(Build.Ui("Hud", canvas)));
            var myChips = Build.Ui("MyChips", canvas);
            var badge = Build.Ui("MyResult", canvas);
            var badgeRoot = Build.Ui("chipResultRoot", badge.transform);
            // The badge is marked selfDriven, and its label sits inside chipResultRoot.
            Build.Fill(Build.Add<ChipResultBadge>(badge, ("selfDriven", true), ("chipResultRoot", badgeRoot), ("chipResultLabel", Build.Text("chipResultLabel", badgeRoot.transform))));

            // The hand is kept for the card effects and the payout flight below.
            var hand = Build.Fill(Build.Add<SharedHandView>(Build.Ui("SharedHand", canvas)));
            var seats = Build.Add<SeatDisplay>(Build.Ui("Seats", canvas));
            // Six anchors: the local seat's id and seat_1 to seat_5, each named, for example,
            // "Anchor_seat_3".
            foreach (var seat in new[] { QuickChatController.LocalSeatId, "seat_1", "seat_2", "seat_3", "seat_4", "seat_5" })
                Build.Add<QuickChatBubbleAnchor>(Build.Ui("Anchor_" + seat, canvas), ("seatId", seat));

            // Presentation steps that answer the FSM's Begin events (badges, drama wait, payout flight).
            var states = Build.Ui("States", canvas).transform;
            Build.Fill(Build.Add<BetTimeBadgePresentationStateComponent>(Build.Ui("BetTimeBadge", states)));
            Build.Add<BettingPresentationStateComponent>(Build.Go("BettingPresentation", states));
            Build.Fill(Build.Add<DealCardBadgePresentationStateComponent>(Build.Ui("DealCardBadge", states)));
            Build.Add<DramaWaitPresentationStateComponent>(Build.Go("DramaWait", states));
            Build.Fill(Build.Add<DuelBadgePresentationStateComponent>(Build.Ui("DuelBadge", states)));
            Build.Add<ShowdownPresentationStateComponent>(Build.Go("ShowdownPresentation", states));
            // The shake component is fetched from the camera built at the top of Game.
            Build.Add<CardEffectPresenter>(Build.Go("CardEffects", states), ("cameraShake", cam.GetComponent<SimpleCameraShake>()), ("cameraTransform", cam.transform), ("handView", hand));
            // The Clear and OK buttons are the targets that pop in.
            Build.Add<InitialBettingPopInPresenter>(Build.Go("BettingPopIn", states), ("chipSelector", chipSelector),
                ("popInTargets", new[] { (RectTransform)clearButton.transform, (RectTransform)okButton.transform }));
            // The payout flight gets the hand, animator, seats and all three zones. Its
            // FlightLayer is made here under the canvas, and MyChips is the target it flies
            // toward.
            Build.Add<PayoutFlightPresenter>(Build.Go("PayoutFlight", states), ("sharedHand", hand), ("chipDrop", animator), ("seatDisplay", seats),
                ("playerZone", playerZone), ("bankerZone", bankerZone), ("tieZone", tieZone),
                ("flightLayer", Build.Ui("FlightLayer", canvas).transform), ("myChipsTarget", myChips.transform));
            Build.Add<BaccaratEventMmfBinder>(Build.Go("MmfBinder"));

            QuickChat(canvas);
        }

        static void QuickChat(Transform canvas)
        {
            // Templates sit inactive in the scene; the controller clones them.
            var chatGo = Build.Ui("QuickChat", canvas);
            var popup = Build.Ui("popupRoot", chatGo.transform);
            // Builds an inactive template. When button is true, it gets a Button whose target
            // graphic is an added Image. Its Label child always gets QuickChatLocalizedText.
            GameObject Labelled(string name, bool button)
            {
                var go = Build.Ui(name, chatGo.transform, active: false);
                if (button) go.AddComponent<Button>().targetGraphic = go.AddComponent<Image>();
                Build.Text("Label", go.transform).gameObject.AddComponent<QuickChatLocalizedText>();
                return go;
            }
            var bubble = Build.Ui("BubbleTemplate", chatGo.transform, active: false);
            bubble.AddComponent<CanvasGroup>();
            // The bubble's label is assigned through Build.Set on the component added here.
            Build.Set(bubble.AddComponent<QuickChatBubble>(), ("label", Build.Text("Label", bubble.transform)));
            // The controller's popup holds its Content root. RowTemplate is an empty inactive
            // object, while the header is plain and the phrase template is a button.
            Build.Fill(Build.Add<QuickChatController>(chatGo, ("popupRoot", popup), ("contentRoot", Build.Ui("Content", popup.transform).transform),
                ("categoryHeaderTemplate", Labelled("HeaderTemplate", false)), ("rowTemplate", Build.Ui("RowTemplate", chatGo.transform, active: false)),
                ("phraseButtonTemplate", Labelled("PhraseTemplate", true)), ("bubbleTemplate", bubble.GetComponent<QuickChatBubble>())));
        }
    }
}
