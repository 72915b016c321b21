/*
 * Binds the audio settings both ways to optional BGM and SE sliders and a mute toggle. While
 * enabled, user edits go to AudioSettings, and every OnChanged writes the stored values back into
 * the widgets. This shows changes made elsewhere, such as ToggleMute from a button. A suppress
 * flag keeps the write-back from being sent back as new edits. The public methods let UnityEvents
 * call the settings directly.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Minigame.Shell.Audio
{
    /// <summary>AudioSettings（BGM/SE 音量・ミュート）を UI スライダー/Toggle に接続する薄い MonoBehaviour。</summary>
    public sealed class AudioSettingsUi : MonoBehaviour
    {
        [Tooltip("BGM 音量スライダ (0..1)。")]
        [SerializeField] private Slider bgmSlider;
        [Tooltip("SE 音量スライダ (0..1)。")]
        [SerializeField] private Slider seSlider;
        [Tooltip("ミュート Toggle (on=ミュート)。")]
        [SerializeField] private Toggle muteToggle;

        /// <summary>
        /// True only inside SyncFromSettings, so widget callbacks fired by its own assignments are
        /// ignored.
        /// </summary>
        bool _suppress;

        void OnEnable()
        {
            // Widgets show the stored values before their listeners are attached.
            SyncFromSettings();
            if (bgmSlider != null) bgmSlider.onValueChanged.AddListener(OnBgmChanged);
            if (seSlider != null) seSlider.onValueChanged.AddListener(OnSeChanged);
            if (muteToggle != null) muteToggle.onValueChanged.AddListener(OnMuteChanged);
            AudioSettings.OnChanged += SyncFromSettings;
        }

        void OnDisable()
        {
            if (bgmSlider != null) bgmSlider.onValueChanged.RemoveListener(OnBgmChanged);
            if (seSlider != null) seSlider.onValueChanged.RemoveListener(OnSeChanged);
            if (muteToggle != null) muteToggle.onValueChanged.RemoveListener(OnMuteChanged);
            // The static event would otherwise keep calling this component after it is disabled or
            // destroyed.
            AudioSettings.OnChanged -= SyncFromSettings;
        }

        void OnBgmChanged(float v) { if (!_suppress) AudioSettings.SetBgmVolume(v); }
        void OnSeChanged(float v) { if (!_suppress) AudioSettings.SetSeVolume(v); }
        void OnMuteChanged(bool m) { if (!_suppress) AudioSettings.SetMuted(m); }

        void SyncFromSettings()
        {
            // Setting a Slider value or Toggle state fires onValueChanged at once, which would
            // route straight back into AudioSettings.
            _suppress = true;
            if (bgmSlider != null) bgmSlider.value = AudioSettings.BgmVolume;
            if (seSlider != null) seSlider.value = AudioSettings.SeVolume;
            if (muteToggle != null) muteToggle.isOn = AudioSettings.Muted;
            _suppress = false;
        }

        public void SetBgmVolume(float v) { AudioSettings.SetBgmVolume(v); }
        public void SetSeVolume(float v) { AudioSettings.SetSeVolume(v); }
        public void SetMuted(bool m) { AudioSettings.SetMuted(m); }
        public void ToggleMute() { AudioSettings.ToggleMute(); }
    }
}
