/*
 * Shows one SDK component's launcher link state as an icon colour and a label. Start looks up any
 * PointSDKBase in the scene, subscribes to its connection and availability events, and paints the
 * current state once. Each handler combines the value it receives with the other value, read live
 * from that component. Apply maps the pair to one of three colour and label sets, and OnDestroy
 * removes both subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PointSDK
{
    /// <summary>
    /// ゲーム画面の左上などに配置してランチャー接続状態を示す小型インジケータ。
    /// シーン内の <see cref="PointSDKBase"/> を探し、その状態に追従して
    /// アイコン色と表示テキストを切り替える。ICON / TEXT の 2 つで 3 状態を表現する構成。
    /// ・緑   = 接続中
    /// ・黄   = 探索中（Probing / 起動検証中）
    /// ・赤   = オフライン（接続不能）
    /// </summary>
    public class PointConnectionStatus : MonoBehaviour
    {
        [Header("Colors")]
        [SerializeField] private Color connectedColor = new Color(0.30f, 0.85f, 0.30f);
        [SerializeField] private Color searchingColor = new Color(0.85f, 0.75f, 0.30f);
        [SerializeField] private Color disconnectedColor = new Color(0.85f, 0.30f, 0.30f);

        [Header("Labels")]
        [SerializeField] private string connectedLabel = "Connected";
        [SerializeField] private string searchingLabel = "Searching...";
        [SerializeField] private string disconnectedLabel = "Offline";

        [Header("UI Elements")]
        [SerializeField] private Image statusIcon;
        [SerializeField] private TMP_Text statusText;

        /// <summary>
        /// Set only in Start, and only when a component was found; the two handlers rely on this
        /// because they are subscribed only in that case.
        /// </summary>
        private PointSDKBase sdk;

        private void Start()
        {
            sdk = FindAnyObjectByType<PointSDKBase>();
            if (sdk == null)
            {
                Debug.LogWarning("[PointConnectionStatus] No PointSDKBase found in scene.");
                // With no SDK component, the indicator is painted as offline once and never
                // changes, since no events were subscribed.
                Apply(false, LauncherAvailability.Unavailable);
                return;
            }

            sdk.OnConnectionChanged += HandleConnectionChanged;
            sdk.OnLauncherAvailabilityChanged += HandleAvailabilityChanged;
            // Painted immediately because the events fire only on later transitions; without this
            // the icon keeps its editor colour until the first change.
            Apply(sdk.IsConnected, sdk.LauncherAvailability);
        }

        private void OnDestroy()
        {
            if (sdk != null)
            {
                // The SDK component can outlive this indicator and would otherwise keep invoking
                // handlers on a destroyed object.
                sdk.OnConnectionChanged -= HandleConnectionChanged;
                sdk.OnLauncherAvailabilityChanged -= HandleAvailabilityChanged;
            }
        }

        private void HandleConnectionChanged(bool connected)
        {
            Apply(connected, sdk.LauncherAvailability);
        }

        private void HandleAvailabilityChanged(LauncherAvailability avail)
        {
            Apply(sdk.IsConnected, avail);
        }

        private void Apply(bool connected, LauncherAvailability avail)
        {
            Color c;
            string label;
            // Being connected wins over any availability value; connected=false with Available
            // falls through to the offline branch, not to searching.
            if (connected)
            {
                c = connectedColor;
                label = connectedLabel;
            }
            else if (avail == LauncherAvailability.Unknown || avail == LauncherAvailability.Probing)
            {
                c = searchingColor;
                label = searchingLabel;
            }
            else
            {
                c = disconnectedColor;
                label = disconnectedLabel;
            }

            // Either UI reference may be left unassigned; a missing one is simply skipped.
            if (statusIcon != null) statusIcon.color = c;
            if (statusText != null) statusText.text = label;
        }
    }
}
