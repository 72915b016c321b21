/*
 * Keeps a client connection to the launcher's named pipe and sends each request as one
 * newline-terminated JSON line, then waits for the line whose id matches. Connect starts a
 * background thread running ConnectLoopSync, which opens the pipe and creates a fresh writeQueue.
 * That same thread then runs WriteReadLoopSync, while the public request methods reach the queue
 * from any thread through SendRequest and Enqueue. Requests are handled one at a time: write, then
 * read lines until the matching reply arrives. Results, connection events and availability changes
 * reach user code only through callbackQueue, which ProcessCallbacks drains on the main thread.
 * When a connection ends, CleanupStream answers any queued requests with null and the loop retries
 * after a delay.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using UnityEngine;

namespace PointSDK
{
    /// <summary>
    /// Named Pipe client for communicating with the Launcher point system.
    /// Runs on a background thread; uses ConcurrentQueue to deliver callbacks.
    /// </summary>
    public class PipeClient : IDisposable
    {
        /// <summary>
        /// Recreated for every connection attempt and set to null by CleanupStream; other threads
        /// read it through IsConnected.
        /// </summary>
        private NamedPipeClientStream pipeStream;
        private StreamReader reader;
        private CancellationTokenSource cts;

        private readonly string pipeName;
        /// <summary>
        /// Guards Dispose so its body runs only once.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// True from Connect until the pipe opens, and again while a retry is pending. Connect
        /// refuses to start a second loop while it is set, and it is cleared when the loop exits or
        /// when Disconnect runs.
        /// </summary>
        private bool connecting;

        // 書き込み要求を受けるスレッドセーフなキュー（書き込み専用スレッドが Consume する）
        private BlockingCollection<PipeRequest> writeQueue;
        /// <summary>
        /// Counts consecutive failed cycles since the last successful connection. It picks the
        /// retry delay and triggers the single launcher restart when it reaches 6.
        /// </summary>
        private int reconnectAttempts;
        /// <summary>
        /// With these values the first five retries wait 2 s each and later ones wait 10 s.
        /// FAST_RETRY_MS is also the timeout for each pipe connect attempt.
        /// </summary>
        private const int FAST_RETRY_COUNT = 5;
        private const int FAST_RETRY_MS = 2000;
        private const int SLOW_RETRY_MS = 10000;

        // Launcher executable path (set externally)
        private string launcherExePath;
        /// <summary>
        /// Set once TryRestartLauncher gets past its path checks and cleared on the next successful
        /// connection, so at most one restart is launched per outage.
        /// </summary>
        private bool hasAttemptedRestart;

        // 接続状態（起動期からの継続判定）
        private LauncherAvailability availability = LauncherAvailability.Probing;
        /// <summary>
        /// Never reset once set. It gates the launcher restart and decides whether the startup
        /// message or the cleanup warnings are logged.
        /// </summary>
        private bool hasEverConnected = false;

        /// <summary>POINT_SDK_DIAG 定義時のみ出力される診断ログ。</summary>
        [System.Diagnostics.Conditional("POINT_SDK_DIAG")]
        private static void Diag(string message)
        {
            Debug.Log(message);
        }

        /// <summary>パイプが現在接続されているか。</summary>
        public bool IsConnected
        {
            get
            {
                // The field is copied to a local so that a concurrent CleanupStream setting it to
                // null between the null check and the IsConnected call cannot cause a
                // NullReferenceException.
                var ps = pipeStream;
                return ps != null && ps.IsConnected;
            }
        }

        /// <summary>接続が確立した時に呼ばれる（メインスレッド）。</summary>
        public event Action OnConnected;

        /// <summary>接続が切れた時に呼ばれる（メインスレッド）。</summary>
        public event Action OnDisconnected;

        public event Action<long> OnBalanceUpdated;

        /// <summary>現在の Launcher 接続状態（Probing / Available / Unavailable）。</summary>
        public LauncherAvailability Availability => availability;

        /// <summary>接続状態が変わった時に呼ばれるイベント（メインスレッドにディスパッチされる）。</summary>
        public event Action<LauncherAvailability> OnAvailabilityChanged;

        /// <summary>
        /// Returns early when the state is unchanged, so listeners see one event per transition;
        /// repeated connect timeouts while already Unavailable raise nothing.
        /// </summary>
        private void SetAvailability(LauncherAvailability next)
        {
            if (availability == next) return;
            availability = next;
            // Unity API 呼び出しは callbackQueue 経由でメインスレッドでやる
            // （このメソッドは接続スレッドから呼ばれる）
            callbackQueue.Enqueue(() => OnAvailabilityChanged?.Invoke(next));
        }

        // メインスレッド（Unity）に返すコールバック用キュー
        private readonly ConcurrentQueue<Action> callbackQueue = new ConcurrentQueue<Action>();

        // Connect と Disconnect の競合を防ぐためのロック
        private readonly object connectLock = new object();

        // 再接続ループスレッドのハンドル。
        // CleanupStream から Join して、孤児スレッドが writeQueue / connecting の
        // 制御を奪う race を防ぐ。
        private Thread connectThread;

        /// <summary>
        /// Connects to the launcher Named Pipe server on a background thread.
        /// </summary>
        /// <param name="pipeName">Pipe name (default: "LauncherPointSystem")</param>
        public PipeClient(string pipeName = "LauncherPointSystem")
        {
            // Only stores the name; nothing touches the pipe until Connect is called.
            this.pipeName = pipeName;
        }

        /// <summary>
        /// Sets the path to the launcher executable for auto-restart on disconnect.
        /// </summary>
        public void SetLauncherPath(string exePath)
        {
            launcherExePath = exePath;
        }

        // ──────────────────── Public API ────────────────────

        /// <summary>Starts the background connection loop. Thread-safe against Disconnect().</summary>
        public void Connect()
        {
            lock (connectLock)
            {
                var running = connectThread;
                // Returns without starting anything when already connected, when a start is in
                // progress, or when a loop thread is still alive with an uncancelled token. For
                // example, a second Connect right after the first sees connecting set under the
                // lock and returns.
                if (IsConnected || connecting || (running != null && running.IsAlive && cts != null && !cts.IsCancellationRequested)) return;
                connecting = true;
            }

            // A fresh token source is created on each start, so the cancellation left by an
            // earlier Disconnect does not stop the new loop at once.
            cts = new CancellationTokenSource();
            // スレッドハンドルを保持して、Dispose 時に Join できるようにする。
            // 孤児スレッドが writeQueue / connecting を作り替えて TryEnqueue 経由で
            // 次接続の writeQueue に要求が流れ込む race を防ぐ。
            connectThread = new Thread(ConnectLoopSync) { IsBackground = true, Name = "PipeClient-Connect" };
            connectThread.Start();
        }

        /// <summary>
        /// Disconnects from the launcher and stops the connection loop.
        /// </summary>
        public void Disconnect()
        {
            _ = Thread.CurrentThread.ManagedThreadId;

            // Cancelling first lets the loop's token checks and the blocking
            // GetConsumingEnumerable wait in WriteReadLoopSync stop, so the loop does not
            // reconnect after CleanupStream tears the stream down.
            try { cts?.Cancel(); }
            catch (Exception e) { Debug.LogWarning("[DIAG] Disconnect: cts.Cancel failed: " + e.Message); }
            // Cleared here so that a later Connect is not refused by the connecting check.
            connecting = false;
            CleanupStream();
        }

        /// <summary>
        /// IDisposable — call when removing the singleton.
        /// </summary>
        public void Dispose()
        {
            _ = Thread.CurrentThread.ManagedThreadId;

            if (disposed) return;
            disposed = true;

            // Disconnect runs first because it cancels through cts, which is disposed only
            // afterwards.
            Disconnect();
            try { cts?.Dispose(); }
            catch (Exception e) { Debug.LogWarning("[DIAG] Dispose: cts.Dispose failed: " + e.Message); }
        }

        /// <summary>
        /// CancelIoEx の P/Invoke 宣言。
        /// PipeStream を Dispose する前に叩いて、書き込み側スレッドの
        /// pipeStream.Write を確実に wake up させるのに使う。
        ///
        /// 背景:
        ///   .NET NamedPipeClientStream の Dispose は書き込み側の WriteFile 完了を
        ///   待たないため、Unity 側スレッドが SDK の WriteReadLoopSync 内で
        ///   pipeStream.Write に入ったまま戻らない race が出る。
        ///   CancelIoEx でハンドル上の保留 I/O を中断させてから Dispose する。
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CancelIoEx", SetLastError = true)]
        private static extern bool CancelIoEx_PipeClient(IntPtr hFile, IntPtr lpOverlapped);

        /// <summary>
        /// パイプのハンドル上で保留中の I/O を中断する。
        /// </summary>
        private static void TryCancelPendingIo(NamedPipeClientStream ps, string tag)
        {
            // There is nothing to cancel when there is no stream, when it is not connected, or
            // when its handle is already invalid or closed.
            if (ps == null) return;
            if (!ps.IsConnected) return;
            try
            {
                var handle = ps.SafePipeHandle;
                if (handle == null || handle.IsInvalid || handle.IsClosed) return;

                // Passing IntPtr.Zero as the overlapped argument targets every pending operation
                // on the handle rather than one specific request.
                bool ok = CancelIoEx_PipeClient(handle.DangerousGetHandle(), IntPtr.Zero);
                int err = ok ? 0 : Marshal.GetLastWin32Error();
                if (!ok)
                {
                    // ERROR_NOT_FOUND(1168) は保留 I/O 無し。
                }
            }
            catch (InvalidOperationException) { }
            catch (Exception e) { Debug.LogWarning("[DIAG] CancelIoEx(" + tag + ") failed: " + e.Message); }
        }

        /// <summary>
        /// Call from the Unity main thread each frame to dispatch queued callbacks.
        /// </summary>
        public void ProcessCallbacks()
        {
            // Drains until the queue is empty, including actions that other actions enqueue during
            // the drain. An exception from one callback is logged and the rest still run.
            // Callbacks wait in the queue until the next call, so without a per-frame call no
            // results or events are delivered.
            int processed = 0;
            while (callbackQueue.TryDequeue(out Action action))
            {
                processed++;
                try { action(); }
                catch (Exception e) { Debug.LogError($"[DIAG] ProcessCallbacks callback UNEXPECTED Exception: {e}"); }
            }
        }

        // ──────────────────── Request/Response helpers ────────────────────

        /// <summary>Requests current points and RP state from the launcher.</summary>
        public void GetPoints(Action<GetPointsResponse> callback)
        {
            // The inner callback receives null when the request was dropped, failed to send or
            // read, or could not be parsed, and the payload is parsed later on the main thread.
            // The caller's callback always gets a non-null object; on failure its numbers are zero
            // and its strings null.
            SendRequest(PipeProtocol.TYPE_GET_POINTS, new GetPointsRequest(), response =>
            {
                var json = response != null ? response.payload : null;
                callbackQueue.Enqueue(() =>
                {
                    GetPointsResponse result = null;
                    try { result = JsonUtility.FromJson<GetPointsResponse>(json); }
                    catch (Exception e) { Debug.LogWarning("[PipeClient] Parse GetPointsResponse failed: " + e.Message); }
                    callback?.Invoke(result ?? new GetPointsResponse());
                });
            });
        }

        /// <summary>Requests adding points. Returns new balance via callback.</summary>
        public void AddPoints(long amount, string source, string desc, Action<AddPointsResponse> callback)
        {
            // Follows the same flow as GetPoints. A failed request yields a default response with
            // success false and newBalance 0, and amount is passed through without checks.
            var req = new AddPointsRequest { amount = amount, source = source, description = desc };
            SendRequest(PipeProtocol.TYPE_ADD_POINTS, req, response =>
            {
                var json = response != null ? response.payload : null;
                callbackQueue.Enqueue(() =>
                {
                    AddPointsResponse result = null;
                    try { result = JsonUtility.FromJson<AddPointsResponse>(json); }
                    catch (Exception e) { Debug.LogWarning("[PipeClient] Parse AddPointsResponse failed: " + e.Message); }
                    callback?.Invoke(result ?? new AddPointsResponse());
                });
            });
        }

        /// <summary>Requests subtracting points. Returns new balance via callback.</summary>
        public void UsePoints(long amount, string source, string desc, Action<UsePointsResponse> callback)
        {
            // Follows the same flow as AddPoints, with the same default on failure.
            var req = new UsePointsRequest { amount = amount, source = source, description = desc };
            SendRequest(PipeProtocol.TYPE_USE_POINTS, req, response =>
            {
                var json = response != null ? response.payload : null;
                callbackQueue.Enqueue(() =>
                {
                    UsePointsResponse result = null;
                    try { result = JsonUtility.FromJson<UsePointsResponse>(json); }
                    catch (Exception e) { Debug.LogWarning("[PipeClient] Parse UsePointsResponse failed: " + e.Message); }
                    callback?.Invoke(result ?? new UsePointsResponse());
                });
            });
        }

        /// <summary>
        /// 対戦結果を Launcher に報告し、RP を spec のルールに従って計算・保存する。
        /// 結果には新 RP / Tier / 変動幅が含まれる。
        /// </summary>
        public void ReportMatchResult(bool won, string source, string desc, Action<ReportMatchResultResponse> callback)
        {
            // Follows the same flow as the other requests; on failure the default response has
            // success false, rankDelta 0 and rankTier null.
            var req = new ReportMatchResultRequest { won = won, source = source, description = desc };
            SendRequest(PipeProtocol.TYPE_REPORT_MATCH_RESULT, req, response =>
            {
                var json = response != null ? response.payload : null;
                callbackQueue.Enqueue(() =>
                {
                    ReportMatchResultResponse result = null;
                    try { result = JsonUtility.FromJson<ReportMatchResultResponse>(json); }
                    catch (Exception e) { Debug.LogWarning("[PipeClient] Parse ReportMatchResultResponse failed: " + e.Message); }
                    callback?.Invoke(result ?? new ReportMatchResultResponse());
                });
            });
        }

        [Obsolete("v3: push 通知を廃止したため subscribe は送らない。呼び出しても何もしない。")]
        private void SubscribeInternal()
        {
            // Launcher 側は points_updated 通知を送出しないため、Subscribe を送らない。
        }

        // ──────────────────── Connection handling ────────────────────

        private void ConnectLoopSync()
        {
            // The token is read once, so this loop obeys the source that existed when it started.
            var token = cts.Token;
            connecting = true;
            reconnectAttempts = 0;
            // Reported at each loop start; SetAvailability raises an event only if the state
            // actually changes.
            SetAvailability(LauncherAvailability.Probing);

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Discards the previous connection's queue, reader and stream before opening a
                    // new one; on the first pass they are null. The Join inside is skipped because
                    // this is the loop thread.
                    CleanupStream();

                    pipeStream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
                    // Throws TimeoutException when no server accepts within 2000 ms; that case is
                    // handled below and leads to a retry.
                    pipeStream.Connect(FAST_RETRY_MS);
                    reader = new StreamReader(pipeStream);

                    // The queue exists only after the pipe is open. A request made earlier is
                    // therefore refused by the IsConnected check in SendRequest or answered with
                    // null by Enqueue.
                    writeQueue = new BlockingCollection<PipeRequest>();

                    reconnectAttempts = 0;
                    hasAttemptedRestart = false;
                    hasEverConnected = true;
                    connecting = false;
                    SetAvailability(LauncherAvailability.Available);

                    callbackQueue.Enqueue(() => OnConnected?.Invoke());
                    Debug.Log("[PipeClient] Connected to launcher.");

                    // Blocks this thread for the life of the connection. When it returns, the code
                    // below counts a failed attempt and waits before reconnecting, and
                    // availability stays Available until a later attempt fails.
                    WriteReadLoopSync(token);
                }
                catch (TimeoutException)
                {
                    // Only the first timeout of an outage changes the state and logs; further
                    // timeouts while Unavailable are silent.
                    if (availability != LauncherAvailability.Unavailable)
                    {
                        SetAvailability(LauncherAvailability.Unavailable);
                        if (!hasEverConnected)
                            Debug.Log("[PipeClient] Launcher not running. The game will run standalone; will keep probing in background.");
                    }
                }
                catch (IOException)
                {
                    // An I/O failure while connecting raises OnDisconnected as well as marking the
                    // launcher Unavailable.
                    callbackQueue.Enqueue(() => OnDisconnected?.Invoke());
                    SetAvailability(LauncherAvailability.Unavailable);
                }
                catch (ThreadAbortException)
                {
                    break; // Disconnect is standard; no reconnect.
                }
                catch (ObjectDisposedException)
                {
                    break; // cts.Token not available, or disposed me.
                }
                catch (Exception e)
                {
                    Debug.LogWarning("[PipeClient] Connection error: " + e.Message);
                    SetAvailability(LauncherAvailability.Unavailable);
                }

                // Checked before counting, so a Disconnect does not count as a failed attempt or
                // trigger a restart.
                if (token.IsCancellationRequested) break; // Disconnect 呼び出し時は !connect に戻さない

                reconnectAttempts++;

                // Runs only when the counter is exactly 6 and a connection had succeeded before.
                // For example, the launcher exits, WriteReadLoopSync returns and the counter
                // becomes 1. After five more failed attempts it reaches 6, the restart is tried,
                // and the wait switches to 10 s.
                if (hasEverConnected && reconnectAttempts == 6 && !hasAttemptedRestart)
                    TryRestartLauncher();

                // Attempts 1 to 5 wait 2000 ms; attempt 6 and later wait 10000 ms.
                int delayMs = reconnectAttempts <= FAST_RETRY_COUNT ? FAST_RETRY_MS : SLOW_RETRY_MS;

                // Cancelling the token does not shorten this sleep. The loop notices a Disconnect
                // only when the sleep ends or the thread is interrupted.
                try { Thread.Sleep(delayMs); }
                catch (ThreadInterruptedException)
                {
                    break; // Disconnect() が Interrupt した
                }

                // Checked again after waking, so a cancel during the sleep stops the loop without
                // another connect attempt.
                if (token.IsCancellationRequested) break;

                // Marks a retry as in progress before the next pass.
                connecting = true;
            }

            // Cleared on every exit path of the loop so that Connect can start a new one.
            connecting = false;
        }

        private void TryRestartLauncher()
        {
            // Returns without setting hasAttemptedRestart. Since the counter passes 6 only once,
            // no further try happens until a connection succeeds and the counter restarts.
            if (string.IsNullOrEmpty(launcherExePath))
            {
                Debug.Log("[PipeClient] No launcher path set. Cannot restart.");
                return;
            }
            if (!File.Exists(launcherExePath))
            {
                Debug.LogWarning($"[PipeClient] Launcher not found at: {launcherExePath}");
                return;
            }

            // Set before launching, so even a failed CreateProcessW is not retried during this
            // outage.
            hasAttemptedRestart = true;

            try
            {
                // Quoting keeps a path that contains spaces as a single token. The command line is
                // a writable, null-terminated char buffer because CreateProcessW may modify it.
                string quotedPath = "\"" + launcherExePath + "\"";
                char[] cmdLine = new char[quotedPath.Length + 1];
                quotedPath.CopyTo(0, cmdLine, 0, quotedPath.Length);
                cmdLine[quotedPath.Length] = '\0';

                var startupInfo = new STARTUPINFO_PIPECLIENT();
                // cb must carry the size of the structure, as the API requires.
                startupInfo.cb = Marshal.SizeOf(typeof(STARTUPINFO_PIPECLIENT));

                // With no application name, the executable is taken from the quoted command line.
                // The launcher runs with its own folder as the working directory, inherits no
                // handles and uses default creation flags.
                bool success = CreateProcessW_PipeClient(
                    null, cmdLine,
                    IntPtr.Zero, IntPtr.Zero, false,
                    0, IntPtr.Zero,
                    Path.GetDirectoryName(launcherExePath),
                    ref startupInfo,
                    out PROCESS_INFORMATION_PIPECLIENT pi);

                if (success)
                {
                    // Only this process's handles to the new process and thread are released; the
                    // launcher itself keeps running.
                    CloseHandle_PipeClient(pi.hThread);
                    CloseHandle_PipeClient(pi.hProcess);
                    Debug.Log($"[PipeClient] Restarted launcher: {launcherExePath} (PID: {pi.dwProcessId})");
                }
                else
                {
                    int err = Marshal.GetLastWin32Error();
                    Debug.LogWarning($"[PipeClient] CreateProcessW failed (Win32 error {err})");
                }
            }
            catch (Exception e) { Debug.LogWarning("[PipeClient] Failed to restart launcher: " + e.Message); }
        }

        // ──────────────────── Low-level message send ────────────────────

        private void SendRequest<T>(string type, T payload, Action<PipeMessage> responseCallback)
        {
            // Every failure path before queuing calls responseCallback with null, synchronously on
            // the calling thread. The public wrappers turn that null into a default result on the
            // main thread.
            if (!IsConnected)
            {
                Debug.LogWarning("[PipeClient] Not connected. Request dropped.");
                responseCallback?.Invoke(null);
                return;
            }

            string payloadJson;
            try { payloadJson = JsonUtility.ToJson(payload); }
            catch (Exception e)
            {
                Debug.LogWarning("[PipeClient] Serialize payload failed: " + e.Message);
                responseCallback?.Invoke(null);
                return;
            }

            // Built the same way as PipeProtocol.CreateRequest, but msg.id is kept so the reply
            // line can be matched.
            var msg = new PipeMessage
            {
                id = Guid.NewGuid().ToString(),
                type = type,
                payload = payloadJson
            };

            string json;
            try { json = PipeProtocol.Serialize(msg); }
            catch (Exception e)
            {
                Debug.LogWarning("[PipeClient] Serialize PipeMessage failed: " + e.Message);
                responseCallback?.Invoke(null);
                return;
            }

            // Requests from here always expect a reply, so the pipe thread waits for the matching
            // line after each write.
            Enqueue(new PipeRequest(json, msg.id, expectsResponse: true, callback: responseCallback));
        }

        /// <summary>
        /// スレッドセーフに要求を writeQueue へ入れる。
        /// CleanupStream 中などで writeQueue が null になっていたら、
        /// 呼び出し側スレッドで callback を即 null で呼んで、MainThreadの
        /// Unity 側に「リクエスト失敗」を知らせる。
        /// </summary>
        private void Enqueue(PipeRequest req)
        {
            // The field is read once because CleanupStream may set it to null at any moment; the
            // local copy keeps the null check and Add on the same object.
            var q = writeQueue;
            if (q == null)
            {
                req.ResponseCallback?.Invoke(null);
                return;
            }
            // Add throws InvalidOperationException after CompleteAdding. Every exception path
            // answers the request with null so its caller is not left without a result.
            try { q.Add(req); }
            catch (ObjectDisposedException)
            {
                // Add が走っている間に CleanupStream が writeQueue を閉じた。
                // 要求本体はもう送れないため null を返す。
                req.ResponseCallback?.Invoke(null);
            }
            catch (InvalidOperationException)
            {
                req.ResponseCallback?.Invoke(null);
            }
            catch (Exception e)
            {
                Debug.LogError($"[DIAG] Enqueue UNEXPECTED: {e}");
                req.ResponseCallback?.Invoke(null);
            }
        }

        // writeQueue に積まれる 1 件分のリクエスト。
        private readonly struct PipeRequest
        {
            /// <summary>
            /// Holds the complete envelope JSON without a trailing newline; the newline is appended
            /// when writing.
            /// </summary>
            public readonly string Json;
            public readonly string Id;
            public readonly bool ExpectsResponse;
            public readonly Action<PipeMessage> ResponseCallback;

            public PipeRequest(string json, string id, bool expectsResponse, Action<PipeMessage> callback)
            {
                Json = json;
                Id = id;
                ExpectsResponse = expectsResponse;
                ResponseCallback = callback;
            }
        }

        /// <summary>
        /// 1 行の NDJSON から "id" を軽量に抽出する。
        ///
        /// 用途: ReadLine で「自分宛の response」を引き当てるために id だけ読む。
        /// 行から id 文字列だけを取り出し、一致した行だけを
        /// callback 側でフルデシリアライズして callbackQueue に積む。
        /// </summary>
        private static string ExtractIdFromJsonLine(string line)
        {
            // Uses a plain text search instead of JSON parsing. It finds the first "id":" in the
            // line, so it matches only compact output with no space around the colon. For
            // {"id":"ab12","type":"get_points"} the value starts after the prefix and ends at the
            // next quote, giving ab12. A line without the prefix or without a closing quote gives
            // null. An id field inside payload cannot match, because its quotes are escaped there.
            if (string.IsNullOrEmpty(line)) return null;
            // PipeMessage の JSON フィールド id（"id":" の直後に値）を探す。
            // StringComparison.Ordinal を指定して culture-sensitive な検索を避ける。
            int start = line.IndexOf("\"id\":\"", StringComparison.Ordinal);
            if (start < 0) return null;
            start += "\"id\":\"".Length;
            int end = line.IndexOf('"', start);
            if (end < 0) return null;
            return line.Substring(start, end - start);
        }

        /// <summary>
        /// 書き込み専用スレッドの本体。BlockingCollection.GetConsumingEnumerable で
        /// 要求を 1 件ずつ取り出して順次送信し、応答を待ってから callback を積む。
        ///
        /// CancellationToken で中断された場合、または CleanupStream が collection を
        /// CompleteAdding した場合はループを抜け、OnDisconnected を積んで終了する。
        /// </summary>
        private void WriteReadLoopSync(CancellationToken ct)
        {
            _ = Thread.CurrentThread.ManagedThreadId;
            int loopIterationsBeforeExit = 0;

            try
            {
                // GetConsumingEnumerable blocks until a request arrives. Cancellation throws
                // OperationCanceledException, and after CompleteAdding the loop ends once the
                // queue is empty. The collection is taken from the field once here, so setting the
                // field to null later does not affect this loop.
                foreach (var req in writeQueue.GetConsumingEnumerable(ct))
                {
                    loopIterationsBeforeExit++;
                    int currentIteration = loopIterationsBeforeExit;
                    var jsonLen = req.Json?.Length;

                    // pipeStream が失われていれば callback に null を渡して次へ進む。
                    if (pipeStream == null || !pipeStream.IsConnected)
                    {
                        req.ResponseCallback?.Invoke(null);
                        continue;
                    }

                    byte[] bytes;
                    // Sends one message per line, UTF-8 encoded, matching the ReadLine framing
                    // used for replies.
                    try { bytes = Encoding.UTF8.GetBytes(req.Json + "\n"); }
                    catch (Exception e)
                    {
                        Debug.LogError($"[DIAG] WriteReadLoopSync: #{currentIteration} encode failed: {e}");
                        req.ResponseCallback?.Invoke(null);
                        continue;
                    }

                    try { pipeStream.Write(bytes, 0, bytes.Length); }
                    catch (IOException io)
                    {
                        // I/O エラー（切断等）→ 再接続トリガ
                        Debug.LogWarning($"[DIAG] WriteReadLoopSync: #{currentIteration} write IOException: {io.Message}");
                        req.ResponseCallback?.Invoke(null);
                        // A write failure ends this connection's loop; requests still queued are
                        // answered with null by CleanupStream before the next attempt.
                        break;
                    }
                    catch (ObjectDisposedException ode)
                    {
                        Debug.LogWarning($"[DIAG] WriteReadLoopSync: #{currentIteration} write ODE: {ode.Message}");
                        req.ResponseCallback?.Invoke(null);
                        break;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"[DIAG] WriteReadLoopSync: #{currentIteration} write UNEXPECTED: {e}");
                        req.ResponseCallback?.Invoke(null);
                        break;
                    }

                    if (req.ExpectsResponse)
                    {
                        bool matched = false;
                        int skippedCount = 0;
                        bool brokeLoopDueToReadFailure = false;

                        // Reads lines until one carries this request's id, and lines with another
                        // id or none are read and dropped. There is no read timeout, so the thread
                        // stays here until a matching line arrives or the read fails.
                        while (!matched && !brokeLoopDueToReadFailure)
                        {
                            string raw;
                            try { raw = reader.ReadLine(); }
                            catch (IOException io)
                            {
                                Debug.LogWarning($"[DIAG] WriteReadLoopSync: #{currentIteration} read IOException: {io.Message}");
                                brokeLoopDueToReadFailure = true;
                                break;
                            }
                            catch (ObjectDisposedException ode)
                            {
                                Debug.LogWarning($"[DIAG] WriteReadLoopSync: #{currentIteration} read ODE: {ode.Message}");
                                brokeLoopDueToReadFailure = true;
                                break;
                            }
                            catch (Exception e)
                            {
                                Debug.LogError($"[DIAG] WriteReadLoopSync: #{currentIteration} read UNEXPECTED: {e}");
                                brokeLoopDueToReadFailure = true;
                                break;
                            }

                            // ReadLine returns null at end of stream, that is, when the server
                            // side has closed the pipe.
                            if (raw == null)
                            {
                                brokeLoopDueToReadFailure = true;
                                break;
                            }

                            string incomingId = ExtractIdFromJsonLine(raw);

                            // Strings compare by value here. A line without an id gives null,
                            // which never equals a GUID.
                            if (incomingId == req.Id)
                            {
                                // 一致行だけをフルデシリアライズして callbackQueue に積む
                                string captured = raw;
                                var cb = req.ResponseCallback;
                                // Full parsing runs later on the main thread. The wrappers in
                                // GetPoints and the other request methods enqueue again from
                                // inside this action, and ProcessCallbacks keeps draining until
                                // empty, so the caller's callback runs in the same
                                // ProcessCallbacks call.
                                callbackQueue.Enqueue(() =>
                                {
                                    PipeMessage resObj = null;
                                    try { resObj = PipeProtocol.Deserialize(captured); }
                                    catch (Exception e) { Debug.LogWarning("[PipeClient] Parse error: " + e.Message); }
                                    cb?.Invoke(resObj);
                                });
                                matched = true;
                            }
                            else
                            {
                                skippedCount++;
                            }
                        }

                        // A read failure answers the current request with null and ends the loop,
                        // which sends the connection thread into reconnecting.
                        if (brokeLoopDueToReadFailure)
                        {
                            var cb = req.ResponseCallback;
                            if (cb == null) break;
                            cb(null);
                            break;
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (InvalidOperationException) { }
            catch (Exception e) { Debug.LogError($"[DIAG] WriteReadLoopSync: outer UNEXPECTED: {e}"); }

            // Raised on every exit from the loop, including one caused by Disconnect, so listeners
            // also hear about deliberate disconnects.
            callbackQueue.Enqueue(() => OnDisconnected?.Invoke());
        }

        /// <summary>
        /// Runs on the loop thread before each connect attempt and on the caller's thread from
        /// Disconnect. The order is: stop the queue, answer what it still holds, cancel pending
        /// pipe I/O, dispose the reader and stream, then wait briefly for the loop thread.
        /// </summary>
        private void CleanupStream()
        {
            // Before the first successful connection, failures here are not logged, which keeps
            // startup probing quiet.
            bool isReconnectPath = hasEverConnected;
            _ = Thread.CurrentThread.ManagedThreadId;

            var pendingQueue = writeQueue;
            // After CompleteAdding, new Add calls throw and Enqueue answers them with null, and
            // the consuming loop ends once the queue is empty.
            try { pendingQueue?.CompleteAdding(); }
            catch (Exception e)
            {
                if (isReconnectPath) Debug.LogWarning("[DIAG] CleanupStream: CompleteAdding failed: " + e.Message);
            }
            // Set to null so Enqueue fails fast instead of adding to a queue that nobody will
            // consume.
            writeQueue = null;
            // Requests still waiting in the queue are answered with null so no caller waits forever.
            if (pendingQueue != null)
            {
                // TryTake still works after CompleteAdding. Whichever thread takes an item first
                // handles it, so each pending request is answered once.
                while (pendingQueue.TryTake(out PipeRequest pending))
                    pending.ResponseCallback?.Invoke(null);
            }

            TryCancelPendingIo(pipeStream, "CleanupStream.pre-dispose");

            // StreamReader.Dispose also disposes the underlying stream by default, so the stream's
            // own Dispose that follows is a repeated call.
            try { reader?.Dispose(); }
            catch (Exception e)
            {
                if (isReconnectPath) Debug.LogWarning("[DIAG] CleanupStream: reader.Dispose failed: " + e.Message);
            }
            try { pipeStream?.Dispose(); }
            catch (Exception e)
            {
                if (isReconnectPath) Debug.LogWarning("[DIAG] CleanupStream: pipeStream.Dispose failed: " + e.Message);
            }
            reader = null;
            pipeStream = null;

            // 再接続ループスレッドが未終了のままだと、後続の Connect() が
            // 新しい writeQueue を作り替えている間にも孤児スレッドがループを回し続け、
            // 次接続の writeQueue に要求が流れ込む race になる。
            // Join（最大 500ms）で終了を待つ。自スレッド Join は deadlock を避けるためにスキップする。
            var t = connectThread;
            // Join is skipped on the loop thread itself and limited to 500 ms, so Disconnect can
            // return while the loop thread is still asleep in its retry wait.
            if (t != null && t != Thread.CurrentThread)
            {
                try { t.Join(500); }
                catch (Exception e)
                {
                    if (isReconnectPath) Debug.LogWarning("[DIAG] CleanupStream: Join failed: " + e.Message);
                }
            }
        }

        // ──────────────────── P/Invoke (Process API direct) ────────────────────

        [DllImport("kernel32.dll", EntryPoint = "CreateProcessW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcessW_PipeClient(
            string lpApplicationName,
            [In, Out] char[] lpCommandLine,
            IntPtr lpProcessAttributes,
            IntPtr lpThreadAttributes,
            bool bInheritHandles,
            uint dwCreationFlags,
            IntPtr lpEnvironment,
            string lpCurrentDirectory,
            ref STARTUPINFO_PIPECLIENT lpStartupInfo,
            out PROCESS_INFORMATION_PIPECLIENT lpProcessInformation);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandle_PipeClient(IntPtr hObject);

        /// <summary>
        /// Field order and types mirror the native structure, and cb is set from Marshal.SizeOf of
        /// this layout before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO_PIPECLIENT
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public uint dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        /// <summary>
        /// Filled by CreateProcessW; only the two handles and the process id are read afterwards.
        /// </summary>
        private struct PROCESS_INFORMATION_PIPECLIENT
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }
    }
}
