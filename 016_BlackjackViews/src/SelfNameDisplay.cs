/*
 * Shows the local player's name on the attached text component through format, and rewrites the
 * text only when the shown value changes. Start reads the session held in BlackjackGame's
 * non-public session field and shows fallback at once. Each Update then picks SelfName, or
 * fallback while there is no session or the name is null or empty, and compares it with
 * lastApplied.
 */
using System.Reflection;
using Blackjack.Adapters;
using TMPro;
using UnityEngine;

namespace Blackjack.Views
{
    /// <summary>
    /// 自分のプレイヤー名を TMP_Text に表示する。名前が変わった時だけ書き換える。
    /// </summary>
    [RequireComponent(typeof(TMP_Text))]
    public sealed class SelfNameDisplay : MonoBehaviour
    {
        [Tooltip("{0} を server 確定名で置換。例: 'You: {0}' / 単に '{0}' のみ。")]
        [SerializeField] private string format = "{0}";

        [Tooltip("schema 未受信 / 接続前に表示する placeholder。")]
        [SerializeField] private string fallback = "…";

        private TMP_Text label;
        private IGameSession session;
        /// <summary>
        /// Last value passed to Apply; with format 'You: {0}' and SelfName 'Guest' the label
        /// becomes 'You: Guest' once, and later frames skip the write.
        /// </summary>
        private string lastApplied;

        private void Awake()
        {
            label = GetComponent<TMP_Text>();
        }

        private void Start()
        {
            var game = FindAnyObjectByType<BlackjackGame>();
            if (game != null)
            {
                // BlackjackGame の非公開フィールド "session" を参照する
                var field = typeof(BlackjackGame).GetField("session", BindingFlags.Instance | BindingFlags.NonPublic);
                // If the field is not found or holds no IGameSession, session stays null and the
                // label keeps showing fallback.
                session = field?.GetValue(game) as IGameSession;
            }
            Apply(fallback);
        }

        private void Update()
        {
            if (label == null) return;

            string current = session != null && !string.IsNullOrEmpty(session.SelfName)
                ? session.SelfName
                : fallback;
            if (current != lastApplied)
            {
                Apply(current);
            }
        }

        private void Apply(string name)
        {
            lastApplied = name;
            if (label == null) return;
            label.text = string.Format(format, name);
        }
    }
}
