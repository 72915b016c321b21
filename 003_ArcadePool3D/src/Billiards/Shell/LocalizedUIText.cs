/*
 * Shows the localized text for key on this object's TMP_Text, or on its legacy Text when there is
 * no TMP_Text. The text is refreshed on enable, on each locale change and whenever SetKey changes
 * the key.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Billiards.Shell
{
    // キーに対応するローカライズ文字列を TMP_Text か Text に表示し、言語切替時に更新する。
    public sealed class LocalizedUIText : MonoBehaviour
    {
        [SerializeField] private string key;

        private void OnEnable()
        {
            // Applying before subscribing picks up locale changes made while the component was
            // disabled.
            Apply();
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }

        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void OnLocaleChanged(Locale locale)
        {
            Apply();
        }

        private void Apply()
        {
            // An empty key leaves the current text untouched.
            if (string.IsNullOrEmpty(key)) return;

            TMP_Text tmpText = GetComponent<TMP_Text>();
            if (tmpText != null)
            {
                tmpText.text = L10n.T(key);
                return;
            }
            Text uiText = GetComponent<Text>();
            if (uiText != null) uiText.text = L10n.T(key);
        }

        public void SetKey(string newKey)
        {
            key = newKey;
            Apply();
        }
    }
}
