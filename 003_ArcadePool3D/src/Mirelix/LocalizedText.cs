/*
 * Keeps a TMP_Text filled with the string looked up by key through L10n.T. The text is set on
 * enable and again on every locale change while the object is enabled.
 */
namespace Mirelix
{
    using UnityEngine;
    using UnityEngine.Localization.Settings;
    using TMPro;

    /// <summary>Drop this on any TMP_Text to make it follow a <see cref="SlotStrings"/> entry.
    /// Re-applies when the player changes the locale.</summary>
    [RequireComponent(typeof(TMP_Text))]
    public sealed class LocalizedText : MonoBehaviour
    {
        [Tooltip("SlotStrings table key, e.g. 'hud_balance', 'btn_spin'.")]
        [SerializeField] private string key;

        private TMP_Text label;

        public string Key => key;

        private void Awake() => label = GetComponent<TMP_Text>();

        private void OnEnable()
        {
            Apply();
            // The handler is removed in OnDisable, so disabled or destroyed labels are not
            // updated.
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }

        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void OnLocaleChanged(UnityEngine.Localization.Locale _) => Apply();

        private void Apply()
        {
            // The label is fetched again in case Apply runs before Awake.
            if (label == null) label = GetComponent<TMP_Text>();
            if (label == null || string.IsNullOrEmpty(key)) return;
            string v = L10n.T(key);
            // An empty lookup result leaves the text already on the label in place.
            if (!string.IsNullOrEmpty(v)) label.text = v;
        }

        public void SetKey(string newKey) { key = newKey; Apply(); }
    }
}
