/*
 * Registers the slot's four scenes and builds each one: Boot with an in-memory game identity and
 * the point SDK, a lobby Title whose button loads Game by build index, the Game machine and a
 * Result panel. Game turns the static Icons, Strips and Lines tables into reels of row ray
 * casters, payline objects that pick one caster per reel, and a pay table. It then attaches the
 * controls, bonus presentation, feedback bindings, a state graph, the nudge feature, event
 * messages and a menu. Many of these components take the SlotController built near the start of
 * Game, so they must come after it. Small helpers make generated sprites, message prefabs and
 * badge prefabs.
 */
using System.Collections.Generic;
using Minigame.Shell;
using Minigame.Shell.Audio;
using Mirelix;
using MoreMountains.Feedbacks;
using PointSDK;
using Slot.Shell;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>The Slot's scenes (Mirelix engine): Boot, Title (the lobby), Game (a 3-reel, 3-row, 5-line slot) and
    /// Result, as the Unity scenes hold them. Build indices follow the registration order: the lobby loads Game as 2.</summary>
    public static class SlotScenes
    {
        public const string FirstScene = "Boot";
        public static readonly string[] Parts = { "003_ArcadePool3D", "032_SlotPointSdk" };

        /// <summary>The slot's sprites by icon id (SlotBonusController finds its symbols by these names).</summary>
        public static readonly string[] Icons = { "Seven", "K", "Q", "J", "Cherry", "Free-Spins", "RePlay", "Jackpot" };
        /// <summary>
        /// Icon ids are indices into Icons, from Seven = 0 up to Jackpot = 7; Any is -1, outside
        /// that range, and appears only in the pay table.
        /// </summary>
        const int Seven = 0, K = 1, Q = 2, J = 3, Cherry = 4, Free = 5, RePlay = 6, Jackpot = 7, Any = -1;

        /// <summary>
        /// There is one symbol order per reel; each entry is an icon id from the constants above
        /// and goes to that reel's SlotGroupBehavior as symbOrder.
        /// </summary>
        static readonly int[][] Strips =
        {
            new[] { 3, 4, 1, 3, 2, 6, 3, 4, 0, 3, 2, 5, 4, 3, 1, 2, 7, 3, 6, 4 },
            new[] { 2, 3, 4, 1, 3, 6, 2, 3, 0, 4, 3, 2, 5, 1, 3, 4, 7, 2, 3, 6 },
            new[] { 3, 2, 1, 4, 3, 6, 3, 2, 0, 3, 1, 4, 5, 2, 3, 7, 4, 3, 2, 6 },
        };

        /// <summary>Paylines as the row (0 = top) of each reel: middle, top, bottom, V, inverted V.</summary>
        static readonly int[][] Lines = { new[] { 1, 1, 1 }, new[] { 0, 0, 0 }, new[] { 2, 2, 2 }, new[] { 0, 1, 2 }, new[] { 2, 1, 0 } };

        /// <summary>
        /// Moving Game out of third place here would break the lobby button's SceneLoad(2).
        /// </summary>
        public static void Register() => Build.Scenes(Boot, Title, Game, Result);

        static void Boot()
        {
            // 003 also holds Billiards, so the slot's identity is referenced directly rather than loaded by name.
            var identity = Build.Set(ScriptableObject.CreateInstance<GameIdentity>(),
                ("gameId", "slot"), ("displayName", "Slot"), ("localizationTable", "SlotStrings"), ("initialChips", 100));
            // BootController receives the identity object created just above, not an asset.
            Build.Add<BootController>(Build.Go("Boot"), ("gameIdentity", identity));
            // The point SDK lives on from Boot: the stake's reader and escrow and Result's earner find it.
            Build.PointSdk(typeof(PointConsumer));
        }

        static void Title()
        {
            var canvas = Build.Canvas("TitleCanvas").transform;
            Build.Add<SceneLoader>(Build.Go("SceneLoader"));
            Build.Add<LocalizedText>(Build.Text("LobbyTitle", canvas).gameObject, ("key", "lobby_title"));
            var scroll = Build.Add<ScrollRect>(Build.Ui("GamesScroll", canvas));
            var lobby = Build.Add<LobbyController>(canvas.gameObject, ("gamesScroll", scroll));
            // The 2 passed here is Game's build index, which comes from the order in Register.
            Build.Button("NeonSlotButton", scroll.transform, "NEON SLOT").onClick.AddListener(() => lobby.SceneLoad(2));
            var lang = Build.Button("LanguageButton", canvas);
            // The lobby uses the Slot.Shell switcher, while the in-game menu below uses the
            // Mirelix one.
            Build.Add<Slot.Shell.LanguageSwitcher>(lang.gameObject, ("button", lang), ("label", Build.Text("LanguageLabel", lang.transform)));
            Build.TitleSettings(canvas);
        }

        static void Result() => Build.Fill(Build.Add<ResultController>(Build.Ui("Result", Build.Canvas().transform)));

        static void Game()
        {
            var cam = Build.Go("MainCamera");
            cam.tag = "MainCamera";
            Build.Add<Camera>(cam);
            Build.Add<SlotPlayer>(Build.Go("SlotPlayer"));
            var bgm = Build.Go("Bgm");
            Build.Add<AudioSource>(bgm);
            // The clip is generated at runtime: 44100 samples per channel at 44100 Hz, two
            // channels, which makes one second; it is not streamed.
            Build.Add<BgmController>(bgm, ("clip", AudioClip.Create("NormalBgm", 44100, 2, 44100, false)));
            var canvas = Build.Canvas("GameCanvas").transform;
            Build.Add<GuiController>(canvas.gameObject, ("guiParent", canvas), ("warningMessPrefab", Message("MessageWindow", "")));

            // The machine: reels with their rows, paylines through the rows, the win search and the jackpot.
            var slotGo = Build.Go("Slot");
            var slot = Build.Add<SlotController>(slotGo, ("logSpins", true));
            slot.slotIcons = new SlotIcon[Icons.Length];
            // slotIcons is indexed by icon id, so slotIcons[i] holds a sprite named Icons[i].
            for (int i = 0; i < Icons.Length; i++) slot.slotIcons[i] = new SlotIcon { iconSprite = Sprite(Icons[i]) };
            slot.slotGroupsBeh = new SlotGroupBehavior[Strips.Length];
            for (int r = 0; r < Strips.Length; r++)
            {
                var reel = Build.Go("Reel" + r, slotGo.transform);
                // Each reel gets three rows, Row0 to Row2, matching the row numbers 0 to 2 used in
                // Lines.
                var rows = new RayCaster[3];
                for (int row = 0; row < rows.Length; row++) rows[row] = Build.Add<RayCaster>(Build.Go("Row" + row, reel.transform));
                slot.slotGroupsBeh[r] = Build.Add<SlotGroupBehavior>(reel, ("symbOrder", new List<int>(Strips[r])), ("rayCasters", rows));
            }
            // This loop runs after every reel exists, because each line reads casters from
            // slotGroupsBeh[r].RayCasters.
            for (int l = 0; l < Lines.Length; l++)
            {
                var casters = new RayCaster[Strips.Length];
                // Line l takes reel r's caster at row Lines[l][r]; for the V line { 0, 1, 2 } that
                // is Reel0/Row0, Reel1/Row1 and Reel2/Row2.
                for (int r = 0; r < casters.Length; r++) casters[r] = slot.slotGroupsBeh[r].RayCasters[Lines[l][r]];
                Build.Add<LineBehavior>(Build.Go("Line" + l, slotGo.transform)).rayCasters = casters;
            }
            slot.payTable = PayTable();
            slot.winController = Build.Add<WinController>(Build.Go("WinController", slotGo.transform));
            // The jackpot takes icon id 7 (Jackpot) and a start amount of 500, passed as a long.
            slot.jackPot = Build.Add<JackPot>(Build.Go("JackPot"), ("iconID", Jackpot), ("startAmount", 500L));

            // Controls: the spin button (a SceneButton on the UI button), auto spins, and the HUD texts.
            var spin = Build.Button("SpinButton", canvas);
            var spinText = Build.Text("SpinText", spin.transform, "SPIN");
            var auto = Build.Button("AutoButton", canvas, "AUTO");
            // SceneButtons are added onto the existing UI buttons; the prefixes go in front of the
            // bet and free-spin count texts.
            var controls = Build.Fill(Build.Add<SlotControlsMNeon>(Build.Go("Controls", slotGo.transform),
                ("spinButton", Build.Add<SceneButton>(spin.gameObject)), ("autoSpinButton", Build.Add<SceneButton>(auto.gameObject)),
                ("totalBetFieldPrefix", "BET "), ("freeSpinsCountPrefix", "FREE ")));
            slot.controls = controls;
            Build.Add<LocalizedText>(Build.Text("BetLabel", canvas).gameObject, ("key", "hud_bet"));

            // Bonus features, their banners and the cues they fire.
            var bonus = Build.Add<SlotBonusController>(slotGo, ("slot", slot));
            var background = Build.Add<SpriteRenderer>(Build.Go("Background", slotGo.transform));
            background.sprite = Sprite("SlotBkg");
            var presenter = Build.Add<SlotBonusPresenter>(slotGo, ("slot", slot), ("bonus", bonus),
                ("bonusBackground", background), ("glowBackground", Sprite("BKG_Glow")),
                ("bigBonusBadge", Badge("BigBonusBadge", "BIG BONUS")), ("bonusGamex10Badge", Badge("BonusGamex10Badge", "BONUS GAME x10")),
                ("spinBonusBadge", Badge("SpinBonusBadge", "SPIN BONUS")), ("bonusGamex5Badge", Badge("BonusGamex5Badge", "BONUS GAME x5")),
                ("jackpotChanceBadge", Badge("JackpotChanceBadge", "JACKPOT CHANCE")), ("jackpotBadge", Badge("JackpotBadge", "JACKPOT")));
            var fx = Build.Go("Fx");
            var bindings = new List<SlotEventMmfBinder.Binding>();
            // Each SlotCueKey value gets one MMF_Player named Fx plus the key and bound to that
            // key, so a new enum value gets a player here without further edits.
            foreach (SlotCueKey key in System.Enum.GetValues(typeof(SlotCueKey)))
                bindings.Add(new SlotEventMmfBinder.Binding { cueKey = key, mmf = Build.Add<MMF_Player>(Build.Go("Fx" + key, fx.transform)) });
            Build.Add<SlotEventMmfBinder>(slotGo, ("slot", slot), ("bonus", bonus), ("presenter", presenter), ("bindings", bindings.ToArray()),
                ("freeGamesLoopMmf", Build.Add<MMF_Player>(Build.Go("FxFreeGamesLoop", fx.transform))),
                ("normalBgm", AudioClip.Create("NormalBgm", 44100, 2, 44100, false)), ("bonusBgm", AudioClip.Create("BonusBgm", 44100, 2, 44100, false)),
                ("logEvents", true));
            var graph = ScriptableObject.CreateInstance<SlotStateGraph>();
            // The graph gets one SlotStateNode per default key before the bridge receives it.
            foreach (var key in SlotStateGraph.DefaultKeys) graph.AddNode<SlotStateNode>().stateKey = key;
            Build.Add<SlotStateMachineBridge>(slotGo, ("slot", slot), ("graph", graph));
            Build.Add<StateMMFBinding>(slotGo, ("globalEnd", Build.Add<MMF_Player>(Build.Go("FxStateEnd", fx.transform))));
            Build.Add<SlotWinCameraShake>(slotGo, ("slot", slot), ("cameraTransform", cam.transform));

            // The nudge: a button pair per reel, shown after a lost spin.
            var nudge = Build.Add<NudgeFeature>(Build.Go("Nudge"), ("slotController", slot));
            var nudgeButtons = new List<SceneButton>();
            for (int r = 0; r < Strips.Length; r++)
            {
                // The copy is needed because a for loop's variable is shared by all closures;
                // capturing r directly would leave every button acting on reel 3 once the loop
                // ends.
                int reel = r;
                var up = Build.Button("NudgeUp" + r, canvas, "UP");
                up.onClick.AddListener(() => nudge.ReelNudgeUp(reel));
                var down = Build.Button("NudgeDown" + r, canvas, "DOWN");
                down.onClick.AddListener(() => nudge.ReelNudgeDown(reel));
                // Buttons are added as up then down for each reel, so index 2r is reel r's up
                // button and 2r + 1 its down button.
                nudgeButtons.Add(Build.Add<SceneButton>(up.gameObject));
                nudgeButtons.Add(Build.Add<SceneButton>(down.gameObject));
            }
            Build.Set(nudge, ("nudgeButtons", nudgeButtons.ToArray()));

            // Messages and labels that follow the slot's events.
            Build.Add<SlotEventsMNeon>(Build.Go("SlotEvents"), ("slotController", slot),
                ("winCoinsMessage", Message("WinCoinsMessage", "")), ("winSpinsMessage", Message("WinSpinsMessage", "FREE SPINS")),
                ("startFreeGameMessage", Message("StartFreeGameMessage", "FREE GAMES")), ("bigWinMessagePrefab", Message("BigWinMessage", "BIG WIN")),
                ("spinButtonText", spinText), ("freeText", Build.Text("FreeText", canvas, "FREE")), ("freeSpinsCountText", Build.Get(controls, "FreeSpinCountText")));
            Build.Add<ManualStopBehaviorMNeon>(Build.Go("ManualStop"), ("slotController", slot), ("spinButtonText", spinText));

            // Menu: language, leaving the session for the result, quitting.
            var menu = Build.Add<SlotMenuController>(Build.Ui("Menu", canvas), ("slot", slot));
            slot.menuController = menu;
            var stake = Build.Add<SlotLauncherStake>(Build.Go("LauncherStake"));
            // EXIT ends the session through the launcher stake, while QUIT calls the menu's own
            // Quit.
            Build.Button("ExitButton", menu.transform, "EXIT").onClick.AddListener(stake.Finish);
            Build.Button("QuitButton", menu.transform, "QUIT").onClick.AddListener(menu.Quit);
            var lang = Build.Button("MenuLanguageButton", menu.transform);
            Build.Add<Mirelix.LanguageSwitcher>(lang.gameObject, ("button", lang), ("label", Build.Text("MenuLanguageLabel", lang.transform)));
        }

        /// <summary>Coins per line bet and free spins; the Seven row's 10 free spins are the Big Bonus games.</summary>
        static List<PayLine> PayTable() => new List<PayLine>
        {
            Pay(88, 10, Seven, Seven, Seven), Pay(30, 0, K, K, K), Pay(20, 0, Q, Q, Q), Pay(10, 0, J, J, J),
            Pay(8, 0, Cherry, Cherry, Cherry), Pay(6, 0, Cherry, Cherry, Any), Pay(0, 8, Free, Free, Free), Pay(0, 1, RePlay, RePlay, RePlay),
        };

        /// <summary>
        /// The arguments are the pay, then the free spins, then one icon id per reel; for example,
        /// Pay(6, 0, Cherry, Cherry, Any) gives pay 6 with line { 4, 4, -1 }.
        /// </summary>
        static PayLine Pay(int pay, int freeSpins, params int[] line) => new PayLine { line = line, pay = pay, freeSpins = freeSpins };

        /// <summary>
        /// The sprite covers a whole new 64x64 texture with a centred pivot; the texture takes the
        /// given name.
        /// </summary>
        static Sprite Sprite(string name) => UnityEngine.Sprite.Create(new Texture2D(64, 64) { name = name }, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));

        /// <summary>
        /// CreatePrefab's result is searched for the WarningMessController added in the callback,
        /// whose caption text starts as the given caption.
        /// </summary>
        static WarningMessController Message(string name, string caption) => EngineLoop.CreatePrefab(name, go =>
            Build.Add<WarningMessController>(go, ("caption", Build.Text("Caption", go.transform, caption)), ("message", Build.Text("Message", go.transform))))
            .GetComponent<WarningMessController>();

        /// <summary>
        /// Each badge prefab holds its label text plus an MMF_Player and an MMFGate on the root.
        /// </summary>
        static GameObject Badge(string name, string text) => EngineLoop.CreatePrefab(name, go =>
        {
            Build.Text(name + "Text", go.transform, text);
            Build.Add<MMF_Player>(go);
            Build.Add<MMFGate>(go);
        });
    }
}
