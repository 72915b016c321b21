/*
 * Keeps the BGM volume, SE volume and mute flag in static fields that are read from PlayerPrefs on
 * first access and written back on each change. Each setter clamps to 0..1 and returns early when
 * nothing changed. Otherwise it saves the value, pushes the mute-adjusted volumes to a bound
 * AudioMixer as decibels, and raises OnChanged so UI and players resync. The mixer is optional:
 * until AttachMixer is given one, only the stored values and the event change.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace Minigame.Shell.Audio
{
    /// <summary>BGM / SE 音量とミュートの永続設定。</summary>
    public static class AudioSettings
    {
        const string KeyBgm = "Minigame.Audio.BgmVolume";
        const string KeySe = "Minigame.Audio.SeVolume";
        const string KeyMute = "Minigame.Audio.Muted";

        /// <summary>
        /// Set only by EnsureLoaded, so PlayerPrefs is read once and later calls use the cached
        /// fields.
        /// </summary>
        static bool _loaded;
        static float _bgm = 1f;
        static float _se = 1f;
        static bool _muted;
        static AudioMixer _mixer;

        /// <summary>設定値が変わったとき（スライダー通知用）。</summary>
        public static event Action OnChanged;

        static void EnsureLoaded()
        {
            if (_loaded) return;
            // A missing key reads as full volume 1, and out-of-range stored values are clamped
            // back into 0..1.
            _bgm = Mathf.Clamp01(PlayerPrefs.GetFloat(KeyBgm, 1f));
            _se = Mathf.Clamp01(PlayerPrefs.GetFloat(KeySe, 1f));
            _muted = PlayerPrefs.GetInt(KeyMute, 0) != 0;
            _loaded = true;
        }

        public static float BgmVolume { get { EnsureLoaded(); return _bgm; } set { SetBgmVolume(value); } }
        public static float SeVolume { get { EnsureLoaded(); return _se; } set { SetSeVolume(value); } }
        public static bool Muted { get { EnsureLoaded(); return _muted; } set { SetMuted(value); } }

        /// <summary>
        /// Muting reports 0 but leaves _bgm untouched, so unmuting restores the previous level.
        /// </summary>
        public static float EffectiveBgm { get { EnsureLoaded(); return _muted ? 0f : _bgm; } }
        public static float EffectiveSe { get { EnsureLoaded(); return _muted ? 0f : _se; } }

        public static void SetBgmVolume(float v)
        {
            EnsureLoaded();
            v = Mathf.Clamp01(v);
            // An unchanged value stops here with no save, mixer update or OnChanged, so a slider
            // echoing the current value does nothing.
            if (Mathf.Approximately(v, _bgm)) return;
            _bgm = v;
            PlayerPrefs.SetFloat(KeyBgm, v);
            ApplyMixer();
            OnChanged?.Invoke();
        }

        public static void SetSeVolume(float v)
        {
            EnsureLoaded();
            v = Mathf.Clamp01(v);
            if (Mathf.Approximately(v, _se)) return;
            _se = v;
            PlayerPrefs.SetFloat(KeySe, v);
            ApplyMixer();
            OnChanged?.Invoke();
        }

        public static void SetMuted(bool m)
        {
            EnsureLoaded();
            if (m == _muted) return;
            _muted = m;
            PlayerPrefs.SetInt(KeyMute, m ? 1 : 0);
            ApplyMixer();
            OnChanged?.Invoke();
        }

        public static void ToggleMute() { SetMuted(!Muted); }

        /// <summary>AudioMixer（パラメータ名: BgmVolume / SeVolume）をバインドして反映する。未設定なら何もしない。</summary>
        public static void AttachMixer(AudioMixer mixer)
        {
            _mixer = mixer;
            // Applies at once so a mixer attached after loading gets the stored levels; a null
            // mixer just stops later updates.
            ApplyMixer();
        }

        static void ApplyMixer()
        {
            if (_mixer == null) return;
            // These strings must match the mixer's exposed parameter names.
            _mixer.SetFloat("BgmVolume", LinearToDb(EffectiveBgm));
            _mixer.SetFloat("SeVolume", LinearToDb(EffectiveSe));
        }

        static float LinearToDb(float linear)
        {
            // For example, 1 gives 0 dB and 0.5 gives about -6.02 dB. At or below 0.0001 (itself
            // exactly -80 dB) the result is pinned to -80, which also avoids Log10(0).
            return linear <= 0.0001f ? -80f : Mathf.Log10(linear) * 20f;
        }
    }
}
