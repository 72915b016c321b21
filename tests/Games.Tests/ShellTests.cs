/*
 * Tests the shared minigame shell end to end on scenes built in code: launch sessions, audio,
 * language and fonts, window mode and the single-instance lock, the launcher profile, quick chat
 * and faded scene changes, each driven forward with EngineLoop. Shell state lives in statics and
 * PlayerPrefs, so the constructor and Dispose both reset the statics through FreshProcess. Restart
 * pairs that reset with an engine reset to imitate a relaunch in which only the PlayerPrefs file
 * survives. The command line is faked by writing the runtime's private argument field. A
 * per-instance GameIdentity with a unique mutex name, plus localization JSON written under Dir,
 * gives each test its own game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FenmeLia.Shared.Views;
using Minigame.Shell;
using Minigame.Shell.Audio;
using Minigame.Shell.Boundary;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using AudioSettings = Minigame.Shell.Audio.AudioSettings;
using Build = Host.Build;
using Object = UnityEngine.Object;

namespace Games.Tests
{
    /// <summary>The shared shell (parts 017-022): launch session, audio, language, window, launcher profile,
    /// quick chat and scene transitions, run on scenes built as a game's scenes hold them.</summary>
    public class ShellTests : EngineTest
    {
        /// <summary>
        /// Reflection handle on the runtime's private static array behind
        /// Environment.GetCommandLineArgs; writing it lets a test choose the arguments the shell
        /// reads.
        /// </summary>
        static readonly FieldInfo CommandLineArgs = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Captured per instance so Dispose can put the real arguments back for later tests.
        /// </summary>
        readonly object originalArgs = CommandLineArgs.GetValue(null);
        readonly GameIdentity identity = ScriptableObject.CreateInstance<GameIdentity>();

        public ShellTests()
        {
            FreshProcess();
            // A GUID-based name keeps this test's single-instance mutex apart from any other test
            // or running copy.
            identity.mutexName = "ShellTests_" + Guid.NewGuid().ToString("N");
            identity.windowPrefsPrefix = "ShellTest";
            identity.localizationTable = "ShellStrings";
            GameIdentity.SetActive(identity);
            // Resources searches Dir, so the JSON tables written below act as the game's
            // localization assets; the ShellStrings file name matches localizationTable above.
            Resources.SearchPaths.Add(Dir);
            Directory.CreateDirectory(Path.Combine(Dir, "Localization"));
            // The English table has both keys and the Japanese one only the title, which the
            // language test uses to check the fallback for a missing key.
            File.WriteAllText(Path.Combine(Dir, "Localization", "ShellStrings.json"),
                "{\"en\": {\"title\": \"Card Night\", \"deal\": \"Deal\"}, \"ja\": {\"title\": \"カードの夜\"}}");
            File.WriteAllText(Path.Combine(Dir, "Localization", "QuickChatStrings.json"),
                "{\"en\": {\"qc_greet_1\": \"Hello!\", \"qc_win_1\": \"Well played!\"}}");
            // One element only: by convention the first argument is the program itself, so the
            // launch starts with no flags.
            CommandLine("Game");
        }

        public override void Dispose()
        {
            // Restored before base.Dispose and the reset so nothing after this test sees the faked
            // arguments.
            CommandLineArgs.SetValue(null, originalArgs);
            base.Dispose();
            // Run again after base.Dispose so the statics a test left behind (held mutex, attached
            // relay, transition hook) do not reach the next test.
            FreshProcess();
            Object.DestroyImmediate(identity); // GameIdentity.Active loads afresh for whoever comes next
        }

        /// <summary>The shell's statics as a new player process has them (EngineLoop.Reset clears only the engine).</summary>
        static void FreshProcess()
        {
            // Invokes the lock's private quit-time release so a later Boot in the same process can
            // take the mutex again.
            typeof(SingleInstanceLock).GetMethod("ReleaseOnQuit", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // Resetting the private loaded flag and mixer puts AudioSettings back in its
            // not-yet-loaded state, as on a new launch.
            typeof(AudioSettings).GetField("_loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(AudioSettings).GetField("_mixer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(ActiveLanguageSettings).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The remaining calls clear gate providers, pending launch data, the boot flag, the
            // captured profile, the chat relay and the transition hook, each of which otherwise
            // outlives a scene load.
            AudioGate.SetProviders(null, null);
            PendingSession.Set(null);
            BootGate.Reset();
            LauncherProfile.Clear();
            QuickChatRelay.Detach();
            SceneRouter.TransitionProvider = null;
        }

        /// <summary>Quits the player and starts it again: same PlayerPrefs file, nothing else kept.</summary>
        static void Restart()
        {
            // Engine first, then shell statics; the PlayerPrefs file stays on disk, which is what
            // the audio and window tests read back.
            EngineLoop.Reset();
            FreshProcess();
            PlayerPrefs.FilePath = PlayerPrefs.FilePath; // read back from the file
        }

        /// <summary>The player's command line, as the launcher starts it.</summary>
        static void CommandLine(params string[] args) => CommandLineArgs.SetValue(null, args);

        static void Load(string scene, Action build)
        {
            // The builder runs when the scene loads; 0.1 s of engine time lets the new components
            // start before the caller asserts.
            SceneManager.RegisterScene(scene, build);
            SceneManager.LoadScene(scene);
            EngineLoop.Run(0.1f);
        }

        /// <summary>
        /// Looks the object up by name through the host's input finder and takes the component,
        /// used to read a control's state after a rebuild.
        /// </summary>
        static T Find<T>(string name) where T : Component => Host.Input.Find(name).GetComponent<T>();

        // ---------------------------------------------------------------- jobs

        [Fact]
        public void LaunchSessionFromUrlAndCommandLineReachesTheNextScene()
        {
            LauncherSession arrived = null;
            // The Game scene's builder does what a game scene does on entry: consume the session
            // the previous scene left, kept here for the asserts.
            SceneManager.RegisterScene("Game", () => arrived = PendingSession.ConsumeOrDefault());
            Load("Boot", () => { });

            // URL and command line both carry launch data; the asserts show the URL wins for name,
            // mode, room and points, while the endpoint comes from --server since the URL has
            // none.
            Application.absoluteURL = "https://games.example/reversi/?player=Ann%20Lee&mode=PvP&room=R7&currentPoint=250";
            CommandLine("Game", "--server", "ws://10.0.0.5:2567", "--player-name", "Bob");
            PendingSession.Set(LauncherBridge.ReadSession()); // what a Boot scene does
            BootGate.MarkBooted();
            SceneRouter.Load("Game");
            EngineLoop.Run(0.1f);

            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.True(BootGate.HasBooted);
            // The name arrives percent-decoded and the mode is parsed regardless of case.
            Assert.Equal(("Ann Lee", LaunchMode.Pvp, "R7", "ws://10.0.0.5:2567", 250),
                (arrived.PlayerName, arrived.Mode, arrived.RoomCode, arrived.ServerEndpoint, arrived.LauncherCurrentPoint));
            // Consuming empties the pending slot, so the second load below cannot reuse it.
            Assert.False(PendingSession.Has);

            // Started from the command line alone: nothing pending, so the scene reads the bridge itself.
            Application.absoluteURL = "";
            SceneRouter.Load("Game");
            EngineLoop.Run(0.1f);
            // With no URL the name comes from --player-name, the mode defaults to Solo and a
            // missing point reads as -1.
            Assert.Equal(("Bob", LaunchMode.Solo, "ws://10.0.0.5:2567", -1),
                (arrived.PlayerName, arrived.Mode, arrived.ServerEndpoint, arrived.LauncherCurrentPoint));
            // Generated room code: SOLO_, then the low 16 bits of the name's hash as four
            // upper-case hex digits, then four more hex digits; a hash of 0x1A2B3C4D would give
            // SOLO_3C4D_ plus four digits. The hash is taken in the same process, so per-process
            // string hash randomisation does not break the match.
            Assert.Matches($"^SOLO_{"Bob".GetHashCode() & 0xFFFF:X4}_[0-9A-F]{{4}}$", arrived.RoomCode);
        }

        [Fact]
        public void AudioVolumesAndMuteAreKeptAcrossARestart()
        {
            var clip = new AudioClip { name = "TitleTheme" };
            AudioSource music = null;
            void Title()
            {
                // The title holds the audio panel driven below and a BGM source whose base volume
                // 0.8 is scaled by the BGM setting.
                Build.Fill(Build.Add<AudioSettingsUi>(Build.Ui("AudioPanel", Build.Canvas().transform)));
                music = Build.Add<BgmController>(Build.Go("Bgm"), ("clip", clip), ("baseVolume", 0.8f)).GetComponent<AudioSource>();
            }
            Load("Title", Title);
            Assert.True(music.isPlaying);
            // At start the source plays at 0.8, the base volume at the full BGM setting.
            Assert.Equal(0.8f, music.volume, 3);

            Host.Input.Slide("bgmSlider", "0.5");
            Host.Input.Slide("seSlider", "0.25");
            Host.Input.Click("muteToggle");
            EngineLoop.Run(0.1f);
            // Mute silences the source without stopping it, and the SE gate closes with it.
            Assert.Equal(0f, music.volume);
            Assert.True(music.isPlaying); // muted, not stopped
            Assert.False(AudioGate.ShouldPlaySe);

            // After a relaunch the rebuilt panel shows the values saved in PlayerPrefs, and mute
            // applies to the new source too.
            Restart();
            Load("Title", Title);
            Assert.Equal(0.5f, Find<Slider>("bgmSlider").value, 3);
            Assert.Equal(0.25f, Find<Slider>("seSlider").value, 3);
            Assert.True(Find<Toggle>("muteToggle").isOn);
            Assert.Equal(0f, music.volume);

            Host.Input.Click("muteToggle");
            EngineLoop.Run(0.1f);
            // Unmuting gives base times setting: 0.8 × 0.5 = 0.4.
            Assert.Equal(0.4f, music.volume, 3);
            Assert.True(AudioGate.ShouldPlayBgm && AudioGate.ShouldPlaySe);
        }

        /// <summary>A game's localized badge: the scene gives its language settings, as each game's asset profile does.</summary>
        public sealed class BadgeText : LocalizedBadgeTextBase
        {
            /// <summary>
            /// Static so the test can hand one settings asset to every badge before the scenes
            /// build them.
            /// </summary>
            public static SceneLanguageSettings Settings;
            protected override SceneLanguageSettings ResolveLanguageSettings() => Settings;
        }

        /// <summary>
        /// Builds a TMP font with its own distance-field material and an outline preset copied from
        /// it; _GradientScale is the font name's length (5 for Latin, 7 for NotoCJK), so a test can
        /// tell whose values a swapped material carries.
        /// </summary>
        static TMP_FontAsset Font(string name, out Material outlinePreset)
        {
            var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            font.name = name;
            font.material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = name, mainTexture = new Texture2D(64, 64) };
            font.material.SetFloat("_GradientScale", name.Length);
            outlinePreset = new Material(font.material) { name = name + " Outline" };
            // Outline width belongs to the preset and must survive a font swap.
            outlinePreset.SetFloat("_OutlineWidth", 0.3f);
            return font;
        }

        [Fact]
        public void ChosenLanguageIsAppliedToTextsAndFontsAndKeptForTheNextScene()
        {
            var latin = Font("Latin", out var latinOutline);
            var cjk = Font("NotoCJK", out _);
            BadgeText.Settings = ScriptableObject.CreateInstance<SceneLanguageSettings>();
            BadgeText.Settings.EnglishFont = latin;
            BadgeText.Settings.JapaneseFont = cjk;
            TMP_Text Badge(string name)
            {
                var t = Build.Text(name, Build.Canvas().transform, "?");
                t.font = latin;
                t.fontSharedMaterial = latinOutline;
                // Each badge starts on the Latin font with its outline preset and a placeholder
                // text, so the shown title and font come from the badge itself.
                Build.Add<BadgeText>(t.gameObject, ("key", "title"), ("enableFontSwap", true));
                return t;
            }
            TMP_Text title = null, banner = null;
            Load("Title", () => title = Badge("Heading"));
            Assert.Equal("Card Night", title.text);
            Assert.Same(latin, title.font);

            // Selecting a locale at run time updates the badge already on screen, both text and
            // font.
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale("ja"); // the player's choice
            Assert.Equal("カードの夜", title.text);
            Assert.Same(cjk, title.font);
            Assert.Equal("Deal", L10n.T("deal")); // not in the Japanese table: the fallback locale's (English) entry
            // The swapped material keeps the preset's name and outline width but takes the CJK
            // font's atlas texture and gradient scale, 7 being the length of "NotoCJK".
            var m = title.fontSharedMaterial;
            Assert.StartsWith("NotoCJK Outline", m.name); // the outline preset carried over to the new font
            Assert.Equal(0.3f, m.GetFloat("_OutlineWidth"));
            Assert.Same(cjk.material.mainTexture, m.mainTexture);
            Assert.Equal(7f, m.GetFloat("_GradientScale"));

            // The badge in the next scene starts in the language chosen before, with no new
            // selection.
            Load("Game", () => banner = Badge("Banner"));
            Assert.Equal("カードの夜", banner.text);
            Assert.Same(cjk, banner.font);

            // Going back to English restores the Latin outline preset, not the plain Latin
            // material.
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale("en");
            Assert.Equal("Card Night", banner.text);
            Assert.Same(latin, banner.font);
            Assert.StartsWith("Latin Outline", banner.fontSharedMaterial.name); // remembered by TMPPresetMemory
            Assert.Same(latin.material.mainTexture, banner.fontSharedMaterial.mainTexture);
            // The memory component records the suffix taken from the preset name "Latin Outline".
            Assert.Equal("Outline", banner.GetComponent<TMPPresetMemory>().Suffix);
        }

        [Fact]
        public void WindowModeIsRestoredAndASecondInstanceQuits()
        {
            WindowModeController Boot()
            {
                // Boot scene with the lock and window controller on one object; rebuilt after each
                // Restart.
                Load("Boot", () =>
                {
                    var app = Build.Go("App");
                    Build.Add<SingleInstanceLock>(app);
                    Build.Add<WindowModeController>(app);
                });
                return Object.FindFirstObjectByType<WindowModeController>();
            }
            // Marks the log position so only lines written by this Boot are searched.
            int mark = Debug.Lines.Count;
            Screen.SetResolution(1600, 900, FullScreenMode.Windowed);
            var window = Boot();
            Assert.Contains(Debug.Lines.Skip(mark), l => l.StartsWith("[SingleInstanceLock] Mutex"));
            // The controller sees the resize during the following engine run, which is why the run
            // comes before the toggle.
            Screen.SetResolution(1366, 768, FullScreenMode.Windowed); // the player resizes the window
            EngineLoop.Run(0.1f);
            window.ToggleFullscreen(); // F11
            Assert.True(Screen.fullScreen);
            Application.Quit();

            Restart();
            window = Boot();
            Assert.True(Screen.fullScreen);
            // FreshProcess released the earlier mutex, so this instance takes the lock and does
            // not quit.
            Assert.False(EngineLoop.QuitRequested);
            window.ToggleFullscreen();
            // Leaving fullscreen returns to the last windowed size, 1366 × 768, not the 1600 × 900
            // set before the first boot.
            Assert.Equal((1366, 768, false), (Screen.width, Screen.height, Screen.fullScreen));
            Application.Quit();

            // Another copy of the game holds the lock when this one starts: this one quits.
            using var held = new ManualResetEventSlim();
            using var done = new ManualResetEventSlim();
            // A second thread plays the other copy: held signals once it owns the mutex, done
            // keeps it owned past the assert, and it releases on its own thread since a .NET Mutex
            // belongs to the thread that acquired it.
            var other = new Thread(() =>
            {
                using var mutex = new Mutex(false, identity.mutexName);
                mutex.WaitOne();
                held.Set();
                done.Wait();
                mutex.ReleaseMutex();
            });
            other.Start();
            // Waiting on held makes sure the lock is taken before Boot looks for it.
            held.Wait();
            Restart();
            Boot();
            Assert.True(EngineLoop.QuitRequested);
            // Lets the other thread release and end before Dispose.
            done.Set();
            other.Join();
        }

        [Fact]
        public void LauncherProfileComesFromTheUrlOrElseFromThePipeAndStays()
        {
            Application.absoluteURL = "http://localhost/reversi/?player=Ann&mode=solo";
            LauncherProfile.Capture();
            Application.absoluteURL = "http://localhost/reversi/?player=Zed";
            LauncherProfile.Capture();
            LauncherProfile.CaptureFromPipe("Mika");
            // Once captured, the profile ignores later URL captures and the pipe value.
            Assert.Equal("Ann", LauncherProfile.PlayerName); // the first capture stays

            LauncherProfile.Clear();
            Application.absoluteURL = "http://localhost/reversi/?mode=solo"; // no name: ReadSession's "Player" is not taken
            LauncherProfile.Capture();
            // A URL without a player name captures nothing, even though ReadSession would give a
            // default name for it.
            Assert.False(LauncherProfile.IsActive);

            string pipe = "ShellTests_" + Guid.NewGuid().ToString("N");
            // A launcher pipe server on a unique pipe name answers the PointEarner in the scene
            // and is disposed at the end of the test.
            using var launcher = new Launcher.LauncherServer(pipe, Path.Combine(Dir, "points.json"), 500, "Mika").Start();
            TMP_Text shown = null;
            Load("Title", () =>
            {
                var sdk = Build.Go("PointSDK");
                Build.Add<PointSDK.PointEarner>(sdk, ("pipeName", pipe));
                Build.Add<LauncherProfilePipeSync>(sdk);
                shown = Build.Text("PlayerName", Build.Canvas().transform);
                Build.Add<LocalPlayerNameText>(shown.gameObject);
            });
            // Before the pipe answers, the name text shows the placeholder "you".
            Assert.Equal("you", shown.text);
            // The pipe sync fills the profile from the launcher's reply within five seconds, and
            // the name text follows.
            Assert.True(WaitFor(() => shown.text == "Mika", 5f));
            Assert.Equal("Mika", LauncherProfile.PlayerName);
        }

        /// <summary>A game scene's quick chat: chat button, popup with templates, bubble template, two seat anchors.</summary>
        static void ChatScene(params string[] anchors)
        {
            var canvas = Build.Canvas().transform;
            // One anchor per seat id, named Seat_<id>, which is where bubbles get parented.
            foreach (var seat in anchors) Build.Add<QuickChatBubbleAnchor>(Build.Ui("Seat_" + seat, canvas), ("seatId", seat));
            var chat = Build.Ui("QuickChat", canvas);
            // Templates start inactive; each carries a label localized from the quick chat table,
            // and phrase templates also get a clickable Button.
            GameObject Template(string name, bool button)
            {
                var t = Build.Ui(name, chat.transform, active: false);
                if (button) t.AddComponent<Button>().targetGraphic = t.AddComponent<Image>();
                Build.Text("Label", t.transform).gameObject.AddComponent<QuickChatLocalizedText>();
                return t;
            }
            var bubble = Build.Ui("BubbleTemplate", chat.transform, active: false);
            var label = Build.Text("Text", bubble.transform);
            var popup = Build.Ui("popupRoot", chat.transform);
            // Headers, rows and phrase buttons are made from these templates under Content; the
            // bubble holds its text for 0.3 s.
            Build.Fill(Build.Add<QuickChatController>(chat,
                ("popupRoot", popup),
                ("contentRoot", (RectTransform)Build.Ui("Content", popup.transform).transform),
                ("categoryHeaderTemplate", Template("Header", false)),
                ("rowTemplate", Build.Ui("Row", chat.transform, active: false)),
                ("phraseButtonTemplate", Template("Phrase", true)),
                ("bubbleTemplate", Build.Add<QuickChatBubble>(bubble, ("label", label), ("holdTime", 0.3f)))));
        }

        /// <summary>
        /// Null when no bubble exists for the seat, so tests can check either case.
        /// </summary>
        static TMP_Text BubbleText(string seat) => Host.Input.Find("Bubble_" + seat)?.GetComponentInChildren<TMP_Text>();

        [Fact]
        public void QuickChatPhraseIsSentAndShownAndARemoteOneIsShown()
        {
            var sent = new List<string>();
            // Sent keys go into the list; the resolver maps session id srv-2 to the opponent seat
            // and any other id to null.
            QuickChatRelay.Attach(sent.Add, sid => sid == "srv-2" ? "opponent" : null);
            Load("Game", () => ChatScene("local", "opponent"));
            // The popup is absent until the chat button opens it.
            Assert.Null(Host.Input.Find("popupRoot"));

            Assert.True(Host.Input.Click("chatButton"));
            EngineLoop.Run(0.1f);
            // Phrase buttons are named after their keys, and their labels show the English text
            // from QuickChatStrings.
            Assert.Equal("Hello!", Find<TMP_Text>("Phrase_qc_greet_1/Label").text);
            Assert.True(Host.Input.Click("Phrase_qc_greet_1"));
            EngineLoop.Run(0.3f);
            Assert.Null(Host.Input.Find("popupRoot"));
            // Picking a phrase closes the popup, sends only its key, and shows the bubble on the
            // local seat.
            Assert.Equal(new[] { "qc_greet_1" }, sent);
            Assert.Equal("Hello!", BubbleText("local").text);
            Assert.Equal("Seat_local", Host.Input.Find("Bubble_local").transform.parent.name);

            QuickChatRelay.OnRemote("srv-2", "qc_win_1");
            EngineLoop.Run(0.3f);
            Assert.Equal("Well played!", BubbleText("opponent").text);
            Assert.Equal("Seat_opponent", Host.Input.Find("Bubble_opponent").transform.parent.name);

            // A further second outlasts the 0.3 s hold plus pop-in and fade, so both bubbles are
            // gone.
            EngineLoop.Run(1f); // pop in, hold, fade out
            Assert.Null(Host.Input.Find("Bubble_local"));
            Assert.Null(Host.Input.Find("Bubble_opponent"));
        }

        /// <summary>
        /// Calls every static method of the type marked RuntimeInitializeOnLoadMethod, which Unity
        /// would call itself at player start.
        /// </summary>
        static void RunStartupMethods(Type type)
        {
            foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) m.Invoke(null, null);
        }

        [Fact]
        public void SceneChangeFadesToBlackLoadsUnderItAndFadesBackIn()
        {
            RunStartupMethods(typeof(SceneTransitionOverlay)); // as the player does at start
            SceneManager.RegisterScene("Game", () => Build.Go("Table"));
            Load("Title", () => Build.Go("TitleScreen"));

            SceneRouter.Load("Game");
            // The overlay exists as soon as the request is made, and blocks input from the first
            // frame.
            var shade = Object.FindFirstObjectByType<SceneTransitionOverlay>().GetComponent<CanvasGroup>();
            Assert.True(shade.blocksRaycasts);
            EngineLoop.Run(0.1f);
            // Partway through the fade-out the old scene is still loaded.
            Assert.InRange(shade.alpha, 0.05f, 0.95f);
            Assert.NotNull(GameObject.Find("TitleScreen"));

            // The new scene arrives only once the shade is fully black, and the old scene's
            // objects are gone.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 1f));
            Assert.Equal(1f, shade.alpha);
            Assert.NotNull(GameObject.Find("Table"));
            Assert.Null(GameObject.Find("TitleScreen"));

            // Half a second later the shade is clear and input passes again.
            EngineLoop.Run(0.5f);
            Assert.Equal(0f, shade.alpha);
            Assert.False(shade.blocksRaycasts);
        }

        // ---------------------------------------------------------------- rules the jobs rest on

        [Theory]
        [InlineData("https://games.example/poker/?mode=pvpx&room=&server=&currentPoint=12.5", "Player", LaunchMode.Solo, "SOLO_", "wss://games.example", -1)]
        [InlineData("http://localhost:8080/bj/?mode=PVP&player=Kai&player=Rin&currentPoint=99999999999", "Rin", LaunchMode.Pvp, "", "ws://localhost:2567", -1)]
        [InlineData("http://10.1.2.3:3000/r/?mode=solo&room=Table%201&currentPoint=-5&server=wss%3A%2F%2Fx.example#room=Z", "Player", LaunchMode.Solo, "Table 1", "wss://x.example", -5)]
        [InlineData("http://10.1.2.3:3000/r/index.html?player&mode", "Player", LaunchMode.Solo, "SOLO_", "ws://10.1.2.3:3000", -1)]
        [InlineData("", "Player", LaunchMode.Solo, "SOLO_", LauncherBridge.EditorServerProdUrl, -1)]
        public void ReadSessionFollowsTheQueryRules(string url, string player, LaunchMode mode, string room, string server, int point)
        {
            // The rows cover: an unknown mode and a non-integer point fall back to Solo and -1, an
            // empty room gets a SOLO_ code and an empty server a derived one; a repeated player
            // key takes the last value, an int-overflowing point gives -1, and PvP with no room
            // keeps the room empty; encoded room and server are decoded, a negative point is kept
            // and the fragment ignored; bare keys act as absent; an empty URL uses
            // EditorServerProdUrl.
            Application.absoluteURL = url;
            var s = LauncherBridge.ReadSession();
            Assert.Equal((player, mode, server, point), (s.PlayerName, s.Mode, s.ServerEndpoint, s.LauncherCurrentPoint));
            // Generated codes vary, so only their prefix is checked.
            if (room == "SOLO_") Assert.StartsWith("SOLO_", s.RoomCode);
            else Assert.Equal(room, s.RoomCode);
        }

        [Fact]
        public void AudioSettingsClampAndMuteDrivesTheMixerWhileTheGateHoldsBgm()
        {
            // A value above range written straight into PlayerPrefs comes back clamped to 1 on
            // load.
            PlayerPrefs.SetFloat("Minigame.Audio.SeVolume", 3f); // edited outside the game
            var mixer = new AudioMixer();
            AudioSettings.AttachMixer(mixer);
            Assert.Equal(1f, AudioSettings.SeVolume);
            AudioSettings.SetBgmVolume(0.5f);
            Assert.True(mixer.GetFloat("BgmVolume", out var db));
            // 0.5 linear is about -6 dB, since 20 × log10 0.5 ≈ -6.02.
            Assert.InRange(db, -6.1f, -5.9f);

            AudioSettings.SetMuted(true);
            mixer.GetFloat("BgmVolume", out var bgmDb);
            mixer.GetFloat("SeVolume", out var seDb);
            // Mute drives both mixer groups to -80 dB while the stored BGM volume stays 0.5, so
            // unmuting restores it.
            Assert.Equal((-80f, -80f, 0.5f), (bgmDb, seDb, AudioSettings.BgmVolume));
            AudioSettings.SetMuted(false);
            AudioSettings.SetBgmVolume(-2f);
            // Negative input clamps to 0, and a zero BGM volume also closes the BGM gate.
            Assert.Equal(0f, AudioSettings.BgmVolume);
            Assert.False(AudioGate.ShouldPlayBgm);

            AudioSettings.SetBgmVolume(1f);
            // Providers let a game's own switches override the settings: BGM off, SE on, so the
            // controller stays silent at full volume.
            AudioGate.SetProviders(() => false, () => true); // the game's BGM switch is off
            AudioSource music = null;
            Load("Title", () => music = Build.Add<BgmController>(Build.Go("Bgm"), ("clip", new AudioClip())).GetComponent<AudioSource>());
            Assert.False(music.isPlaying);
            Assert.True(AudioGate.ShouldPlaySe);
        }

        [Theory]
        [InlineData("seat2,p9", "seat2", "Seat_seat2")]     // the resolved seat has an anchor
        [InlineData("p9,opponent", "nowhere", "Seat_p9")]  // else the sender id's own anchor
        [InlineData("opponent", null, "Seat_opponent")]    // else "opponent"
        [InlineData("local", "nowhere", "fallbackRemoteAnchor")]
        public void RemotePhraseGoesToTheFirstSeatThatHasAnAnchor(string anchors, string resolved, string expectedParent)
        {
            // The resolver returns the given seat, or throws when none is given; the third row
            // shows a throwing resolver still ends on the opponent seat.
            QuickChatRelay.Attach(_ => { }, sid => resolved ?? throw new InvalidOperationException("no seat"));
            Load("Game", () => ChatScene(anchors.Split(',')));
            // The sender id p9 doubles as a seat id in the second row.
            QuickChatRelay.OnRemote("p9", "qc_win_1");
            EngineLoop.Run(0.1f);
            // Exactly one bubble results, whichever anchor was chosen; with no matching seat
            // anchor it goes under fallbackRemoteAnchor.
            var bubble = Object.FindObjectsByType<QuickChatBubble>(FindObjectsSortMode.None).Single();
            Assert.Equal(expectedParent, bubble.transform.parent.name);
        }

        [Fact]
        public void RequestsDuringAFadeRunAfterItAndOnlyTheLatest()
        {
            RunStartupMethods(typeof(SceneTransitionOverlay));
            SceneManager.RegisterScene("Game", () => { });
            SceneManager.RegisterScene("Result", () => { });
            Load("Title", () => { });
            var loads = new List<string>();
            // Records every scene load from here on, in order.
            SceneManager.sceneLoaded += (s, _) => loads.Add(s.name);

            SceneRouter.Load("Game");
            // 0.05 s puts the later requests inside the fade-out.
            EngineLoop.Run(0.05f);
            SceneRouter.Load("Result");
            SceneRouter.Load("Game"); // the latest request is the scene that is loading: dropped
            // 1.5 s covers the whole transition, so any queued request would have loaded too.
            EngineLoop.Run(1.5f);
            Assert.Equal(new[] { "Game" }, loads);

            // Second round: a request for a scene other than the loading one waits and runs once
            // the transition ends.
            SceneRouter.Load("Title");
            EngineLoop.Run(0.05f);
            SceneRouter.Load("Result");
            EngineLoop.Run(1.5f);
            Assert.Equal(new[] { "Game", "Title", "Result" }, loads);
        }
    }
}
