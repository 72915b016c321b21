/*
 * Restores the saved window mode and size at startup, toggles between borderless fullscreen and
 * windowed mode on F11, and records the windowed size as it changes. Three PlayerPrefs keys share
 * one prefix: mode, width and height. _trackingWindowedSize decides whether Update records size
 * changes and is set true only on a switch to, or start in, windowed mode. Update only writes
 * keys, and ToggleFullscreen and OnApplicationQuit flush them to storage.
 */
using UnityEngine;

namespace Minigame.Shell.Boundary
{
    /// <summary>
    /// ウィンドウモード (Fullscreen / ウィンドウ) の切替 + 直近のウィンドウサイズを PlayerPrefs に記録して
    /// 次回起動時に復元するシングルトン。
    /// PlayerPrefs キーには GameIdentity の接頭辞 (未設定ならプロダクト名) を付け、他のゲームとの衝突を避ける。
    /// F11 キーでフルスクリーン切替 (押下に応じて現在モードを反転)。
    ///
    /// 起動時: 保存されていれば復元。保存なしなら現在の状態のまま。
    /// 切替時: ウィンドウ→FS は直近のウィンドウサイズを保存。FS→ウィンドウ は保存済みのサイズで復元する
    /// (保存なしなら 1280×720)。
    /// </summary>
    public sealed class WindowModeController : MonoBehaviour
    {
        /// <summary>
        /// These are the stored mode values, and any stored value other than 1 restores fullscreen.
        /// </summary>
        const int ModeFullscreen = 0;
        const int ModeWindowed = 1;
        const int DefaultWindowedWidth = 1280;
        const int DefaultWindowedHeight = 720;

        // 直近に観測したウィンドウサイズ。
        int _lastObservedWidth;
        int _lastObservedHeight;
        // ウィンドウサイズを追跡中か。
        bool _trackingWindowedSize;

        /// <summary>
        /// Example: with no identity prefix and productName Foo, the keys are Foo_WindowMode,
        /// Foo_WindowWidth and Foo_WindowHeight.
        /// </summary>
        string Prefix => GameIdentity.Active != null && !string.IsNullOrEmpty(GameIdentity.Active.windowPrefsPrefix) ? GameIdentity.Active.windowPrefsPrefix : Application.productName;
        string PrefMode => Prefix + "_WindowMode";
        string PrefWidth => Prefix + "_WindowWidth";
        string PrefHeight => Prefix + "_WindowHeight";

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            ApplyStoredMode();
        }

        void ApplyStoredMode()
        {
            // キー未保存なら現在の状態のままとし、ウィンドウ時は現在のサイズをトラッキング対象とする。
            if (!PlayerPrefs.HasKey(PrefMode))
            {
                _lastObservedWidth = Screen.width;
                _lastObservedHeight = Screen.height;
                // A fullscreen start records no size until F11 switches to windowed mode.
                _trackingWindowedSize = !Screen.fullScreen;
                return;
            }

            int mode = PlayerPrefs.GetInt(PrefMode, ModeFullscreen);
            if (mode == ModeWindowed)
            {
                // If the mode key exists without size keys, 1280×720 is used.
                int w = PlayerPrefs.GetInt(PrefWidth, DefaultWindowedWidth);
                int h = PlayerPrefs.GetInt(PrefHeight, DefaultWindowedHeight);
                Screen.SetResolution(w, h, FullScreenMode.Windowed);
                _lastObservedWidth = w;
                _lastObservedHeight = h;
                _trackingWindowedSize = true;
            }
            else
            {
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                _trackingWindowedSize = false;
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.F11)) ToggleFullscreen();

            // 実行中のウィンドウサイズ変更 (ドラッグによるサイズ変更、最大化等) を拾って保存する。
            if (_trackingWindowedSize && !Screen.fullScreen)
            {
                // Polled every frame. Only a changed width or height writes the keys, and the next
                // PlayerPrefs.Save persists them.
                if (Screen.width != _lastObservedWidth || Screen.height != _lastObservedHeight)
                {
                    _lastObservedWidth = Screen.width;
                    _lastObservedHeight = Screen.height;
                    PlayerPrefs.SetInt(PrefWidth, _lastObservedWidth);
                    PlayerPrefs.SetInt(PrefHeight, _lastObservedHeight);
                }
            }
        }

        public void ToggleFullscreen()
        {
            if (Screen.fullScreen)
            {
                // Leaving fullscreen restores the last saved windowed size, or 1280×720 if none
                // was ever saved.
                int w = PlayerPrefs.HasKey(PrefWidth) ? PlayerPrefs.GetInt(PrefWidth) : DefaultWindowedWidth;
                int h = PlayerPrefs.HasKey(PrefHeight) ? PlayerPrefs.GetInt(PrefHeight) : DefaultWindowedHeight;
                Screen.SetResolution(w, h, FullScreenMode.Windowed);
                PlayerPrefs.SetInt(PrefMode, ModeWindowed);
                _lastObservedWidth = w;
                _lastObservedHeight = h;
                _trackingWindowedSize = true;
            }
            else
            {
                // The windowed size is saved before switching, so the next switch back to windowed
                // mode returns to it.
                PlayerPrefs.SetInt(PrefWidth, Screen.width);
                PlayerPrefs.SetInt(PrefHeight, Screen.height);
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                PlayerPrefs.SetInt(PrefMode, ModeFullscreen);
                _trackingWindowedSize = false;
            }
            // Both branches flush at once, so the chosen mode persists even if OnApplicationQuit
            // never runs.
            PlayerPrefs.Save();
        }

        void OnApplicationQuit()
        {
            // 終了時のウィンドウサイズを保存し、次回起動で復元できるようにする。
            if (_trackingWindowedSize && !Screen.fullScreen)
            {
                PlayerPrefs.SetInt(PrefWidth, Screen.width);
                PlayerPrefs.SetInt(PrefHeight, Screen.height);
            }
            PlayerPrefs.Save();
        }
    }
}
