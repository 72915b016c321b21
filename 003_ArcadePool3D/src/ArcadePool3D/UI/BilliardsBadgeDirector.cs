/*
 * OnTurnStart runs one coroutine at a time. The first call shows the start badge for
 * startLeadSeconds, then every call shows the local or opponent badge for showSeconds and hides
 * them all. A new call mid-show stops the running coroutine and starts over, and the start badge
 * never repeats because startShown is set before its wait.
 */
using System.Collections;
using UnityEngine;

namespace ArcadePool3D.UI
{
    /// <summary>
    /// Shows a start badge once, then a "your turn" or "opponent's turn" badge at each turn start.
    /// </summary>
    public sealed class BilliardsBadgeDirector : MonoBehaviour
    {
        public static BilliardsBadgeDirector Instance { get; private set; }

        [Tooltip("手番バッジの表示秒数。")]
        [SerializeField] private float showSeconds = 1.6f;
        [Tooltip("初回スタートバッジ → 手番バッジまでの秒数。")]
        [SerializeField] private float startLeadSeconds = 1.2f;
        [SerializeField] private GameObject startBadge;
        [SerializeField] private GameObject yourTurnBadge;
        [SerializeField] private GameObject opponentTurnBadge;

        private bool startShown;
        private Coroutine current;

        void Awake()
        {
            Instance = this;
            HideAll();
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>Shows the turn badge; mine = the local player's turn.</summary>
        public void OnTurnStart(bool mine)
        {
            // StartCoroutine runs up to the first yield at once, so the new badge replaces the old
            // one within this call.
            if (current != null) StopCoroutine(current);
            current = StartCoroutine(Co_Show(mine));
        }

        IEnumerator Co_Show(bool mine)
        {
            if (!startShown)
            {
                startShown = true;
                ShowOnly(startBadge);
                yield return new WaitForSeconds(startLeadSeconds);
            }
            // With the defaults, the first turn badge appears after 1.2 s and hides at 1.2 + 1.6 =
            // 2.8 s.
            ShowOnly(mine ? yourTurnBadge : opponentTurnBadge);
            yield return new WaitForSeconds(showSeconds);
            HideAll();
            current = null;
        }

        private void ShowOnly(GameObject go)
        {
            HideAll();
            if (go != null) go.SetActive(true);
        }

        private void HideAll()
        {
            if (startBadge != null) startBadge.SetActive(false);
            if (yourTurnBadge != null) yourTurnBadge.SetActive(false);
            if (opponentTurnBadge != null) opponentTurnBadge.SetActive(false);
        }
    }
}
