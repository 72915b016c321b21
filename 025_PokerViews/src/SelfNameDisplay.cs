using TMPro;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// Shows the local player's own server-confirmed name on a TMP label.
    /// Reads `IGameSession.SelfName`; until it is available the fallback text is
    /// shown. The label refreshes in <c>Update()</c> whenever the name changes.
    /// </summary>
    [RequireComponent(typeof(TMP_Text))]
    public sealed class SelfNameDisplay : MonoBehaviour
    {
        /// <summary>
        /// Both tooltips are inspector help text only; no code reads them.
        /// </summary>
        [Tooltip("{0} を server 確定名で置換。例: 'You: {0}' / 単に '{0}' のみ。")]
        [SerializeField] private string format = "{0}";

        [Tooltip("schema 未受信 / 接続前に表示する placeholder。")]
        [SerializeField] private string fallback = "…";

        private TMP_Text  label;
        private Poker.Adapters.IGameSession session;
        private string    lastApplied;

        void Awake()
        {
            label = GetComponent<TMP_Text>();
        }

        void Start()
        {
            // Resolve the session from the scene.
            var game = UnityEngine.Object.FindAnyObjectByType<PokerGame>();
            // With no PokerGame in the scene the session stays null, and the fallback text is
            // shown for the component's whole lifetime.
            session = game != null ? game.Session : null;
            Apply(fallback);
        }

        void Update()
        {
            if (label == null) return;
            string name = (session != null && !string.IsNullOrEmpty(session.SelfName))
                ? session.SelfName : fallback;
            // Comparing against lastApplied keeps string.Format and the TMP text write off every
            // frame where the name has not changed.
            if (name != lastApplied) Apply(name);
        }

        void Apply(string name)
        {
            // lastApplied is stored before the label check, so Update does not retry the same name
            // every frame.
            lastApplied = name;
            if (label == null) return;
            label.text = string.Format(format, name);
        }
    }
}
