using System.Collections.Generic;
using UnityEngine;

namespace PointSDK
{
    /// <summary>
    /// ランチャー側の接続状態マシンに同期した SDK 側表現
    /// 起動直後の未接続表示と実際のオフラインを区別するための状態
    /// </summary>
    public enum LauncherAvailability
    {
        /// <summary>未開始 (Awake 直後・autoConnect=false)</summary>
        Unknown,

        /// <summary>ランチャーへの接続を試行中 (起動直後〜数十ms)</summary>
        Probing,

        /// <summary>ランチャー稼働中</summary>
        Available,

        /// <summary>未インストール or 起動済だが反応なし</summary>
        Unavailable,
    }

    /// <summary>
    /// Base class for PointEarner, PointConsumer, PointViewer.
    /// Handles connection management and provides shared state.
    /// </summary>
    public abstract class PointSDKBase : MonoBehaviour
    {
        [HideInInspector]
        [SerializeField] protected string pipeName = "LauncherPointSystem";

        [HideInInspector]
        [SerializeField] protected bool autoConnect = true;

        /// <summary>
        /// Last known point balance. -1 if not yet fetched.
        /// </summary>
        public long LastKnownBalance { get; protected set; } = -1;

        /// <summary>
        /// Whether the SDK is currently connected to the Launcher.
        /// </summary>
        public bool IsConnected => client?.IsConnected ?? false;

        /// <summary>
        /// Current Launcher availability. Use this instead of <see cref="IsConnected"/> when
        /// your code needs to distinguish "Launcher is still probing" from "Launcher is offline".
        /// </summary>
        public LauncherAvailability LauncherAvailability => client?.Availability ?? LauncherAvailability.Unknown;

        /// <summary>
        /// Fires when connection state changes (true = connected, false = disconnected).
        /// </summary>
        public event System.Action<bool> OnConnectionChanged;

        /// <summary>
        /// Fires when Launcher availability transitions (Unknown/Probing/Available/Unavailable).
        /// </summary>
        public event System.Action<LauncherAvailability> OnLauncherAvailabilityChanged;

        /// <summary>
        /// Fires when LastKnownBalance is updated with the new balance value.
        /// </summary>
        public event System.Action<long> OnBalanceChanged;

        /// <summary>
        /// Raise OnBalanceChanged with the specified balance.
        /// </summary>
        protected void RaiseBalanceChanged(long balance)
        {
            // Subclasses can only raise the event through this, since C# events cannot be invoked
            // from derived classes.
            OnBalanceChanged?.Invoke(balance);
        }

        protected PipeClient client;
        private bool wasConnected;

        /// <summary>
        /// SDK 内部診断ログ。`POINT_SDK_DIAG` シンボル定義時のみ呼び出し元で出力。
        /// 未定義のビルドでは `[Conditional]` で呼び出し元ごと除去される。
        /// </summary>
        [System.Diagnostics.Conditional("POINT_SDK_DIAG")]
        private static void Diag(string message)
        {
            Debug.Log(message);
        }

        protected virtual void Awake()
        {
            // Use shared PipeClient (one client per pipe name)
            client = AcquireSharedClient(pipeName);
            // Must be matched by the removal in OnDestroy, since the shared client outlives this
            // component.
            client.OnAvailabilityChanged += HandleAvailabilityChanged;
            if (autoConnect)
            {
                // Connect runs on every Awake, even when the client was reused from another
                // component.
                client.Connect();
            }
        }

        private void HandleAvailabilityChanged(LauncherAvailability state)
        {
            OnLauncherAvailabilityChanged?.Invoke(state);
        }

        private static readonly Dictionary<string, PipeClient> s_sharedClients = new Dictionary<string, PipeClient>();
        private static readonly Dictionary<string, int> s_refCounts = new Dictionary<string, int>();
        private static readonly object s_lock = new object();

        /// <summary>
        /// Get or create a shared PipeClient for the given pipe name.
        /// Multiple components using the same pipe share one connection.
        /// </summary>
        private static PipeClient AcquireSharedClient(string pipeName)
        {
            lock (s_lock)
            {
                if (s_sharedClients.TryGetValue(pipeName, out var existing))
                {
                    // Reused clients keep the launcher path and logging handlers set when they
                    // were created.
                    s_refCounts[pipeName]++;
                    Debug.Log($"[PointSDK] Reusing shared PipeClient for '{pipeName}' (refCount={s_refCounts[pipeName]})");
                    return existing;
                }

                var newClient = new PipeClient(pipeName);

                // Check for launcher path from command line
                string launcherPath = GetLauncherPathFromArgs();
                // The launcher path is only read from the command line when a client is first
                // created for a pipe.
                if (!string.IsNullOrEmpty(launcherPath))
                {
                    newClient.SetLauncherPath(launcherPath);
                    Debug.Log($"[PointSDK] Launcher path: {launcherPath}");
                }

                newClient.OnConnected += () => Debug.Log($"[PointSDK] Connected to launcher (pipe={pipeName}).");
                newClient.OnDisconnected += () => Debug.Log($"[PointSDK] Disconnected from launcher (pipe={pipeName}).");

                s_sharedClients[pipeName] = newClient;
                s_refCounts[pipeName] = 1;
                Debug.Log($"[PointSDK] Created shared PipeClient for '{pipeName}' (refCount=1)");
                return newClient;
            }
        }

        /// <summary>
        /// Release a reference to the shared PipeClient.
        /// Disposes the client when the last reference is released.
        /// </summary>
        private static void ReleaseSharedClient(string pipeName)
        {
            lock (s_lock)
            {
                // Releasing a name that was never acquired, or already fully released, does
                // nothing.
                if (!s_refCounts.ContainsKey(pipeName))
                    return;

                s_refCounts[pipeName]--;
                Debug.Log($"[PointSDK] Released shared PipeClient for '{pipeName}' (refCount={s_refCounts[pipeName]})");

                // At zero the client is disposed and both maps lose the name, so the next acquire
                // builds a fresh one.
                if (s_refCounts[pipeName] <= 0)
                {
                    if (s_sharedClients.TryGetValue(pipeName, out var client))
                    {
                        client.Dispose();
                        s_sharedClients.Remove(pipeName);
                    }
                    s_refCounts.Remove(pipeName);
                    Debug.Log($"[PointSDK] Disposed shared PipeClient for '{pipeName}' (no more references)");
                }
            }
        }

        /// <summary>
        /// Parse --launcher-path from command line arguments.
        /// </summary>
        private static string GetLauncherPathFromArgs()
        {
            string[] args = System.Environment.GetCommandLineArgs();
            // Stops one short of the end so args[i + 1] always exists; a trailing --launcher-path
            // with no value is ignored.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--launcher-path")
                    return args[i + 1];
            }
            return null;
        }

        protected virtual void Update()
        {
            // Pending client callbacks run here, on the main thread, once per component each
            // frame.
            client?.ProcessCallbacks();

            // Detect connection state changes
            bool currentlyConnected = IsConnected;
            // wasConnected starts false, so connecting raises true once and a client that never
            // connects raises nothing.
            if (currentlyConnected != wasConnected)
            {
                wasConnected = currentlyConnected;
                OnConnectionChanged?.Invoke(currentlyConnected);
            }
        }

        protected virtual void OnDestroy()
        {
            if (client != null)
            {
                // Unhook before release, since release may dispose the client.
                client.OnAvailabilityChanged -= HandleAvailabilityChanged;
            }
            ReleaseSharedClient(pipeName);
            // Cleared so IsConnected reads false and later calls do nothing after destruction.
            client = null;
        }

        /// <summary>
        /// Manually trigger a connection attempt.
        /// </summary>
        public void ManualConnect()
        {
            client?.Connect();
        }

        /// <summary>
        /// Refresh point balance from Launcher. Result via callback.
        /// </summary>
        public void RefreshBalance(System.Action<long> onComplete = null)
        {
            if (!IsConnected)
            {
                Debug.LogWarning($"[{GetType().Name}] Not connected. Cannot refresh balance.");
                // -1 here means not connected; a real fetch passes whatever balance the launcher
                // sends.
                onComplete?.Invoke(-1);
                return;
            }

            client.GetPoints((response) =>
            {
                LastKnownBalance = response.balance;
                OnBalanceChanged?.Invoke(response.balance);
                onComplete?.Invoke(response.balance);
            });
        }

        /// <summary>
        /// Refresh full player status (balance, win/loss record, win streak, rank) from Launcher.
        /// </summary>
        public void RefreshStatus(System.Action<GetPointsResponse> onComplete)
        {
            if (!IsConnected)
            {
                Debug.LogWarning($"[{GetType().Name}] Not connected. Cannot refresh status.");
                // Passes null when not connected, so the callback must check for it.
                onComplete?.Invoke(null);
                return;
            }

            client.GetPoints((response) =>
            {
                LastKnownBalance = response.balance;
                OnBalanceChanged?.Invoke(response.balance);
                onComplete?.Invoke(response);
            });
        }
    }
}
