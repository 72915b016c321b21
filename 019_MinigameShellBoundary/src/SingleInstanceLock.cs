/*
 * Allows one running copy of the game per named mutex. Awake keeps the object across scene loads
 * and tries to take the mutex without waiting; if another process holds it, the app quits. On
 * success, a quitting handler releases and disposes the mutex. The fields are static and shared by
 * every instance, so once a mutex exists, later Awake calls do nothing.
 */
using System;
using System.Threading;
using UnityEngine;

namespace Minigame.Shell.Boundary
{
    /// <summary>
    /// 単一インスタンス保証: DontDestroyOnLoad で残るシングルトンに、
    /// プロセスグローバル Mutex で多重起動を弾く。
    /// </summary>
    public sealed class SingleInstanceLock : MonoBehaviour
    {
        // Mutex 名は ResolveMutexName で実行時に決める（GameIdentity.Active の mutexName、
        // 未設定なら productName 由来の名前）。
        static Mutex _mutex;
        static bool _owned;

        /// <summary>
        /// Example: with no identity setting and productName Foo, the name is
        /// Foo_SingleInstance_v1, so two builds with the same product name block each other.
        /// </summary>
        static string ResolveMutexName() {
            var idt = GameIdentity.Active;
            return idt != null && !string.IsNullOrEmpty(idt.mutexName)
                ? idt.mutexName
                : Application.productName + "_SingleInstance_v1";
        }

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            TryAcquireOrQuit();
        }

        static void TryAcquireOrQuit()
        {
            if (_mutex != null) return;
            try
            {
                bool createdNew;
                _mutex = new Mutex(false, ResolveMutexName(), out createdNew);
                // A zero timeout makes this a non-blocking test, and false means another process
                // holds the mutex now.
                _owned = _mutex.WaitOne(TimeSpan.Zero, false);
                if (!_owned)
                {
                    Debug.LogWarning("[SingleInstanceLock] 既に起動中のため終了します。");
                    Application.Quit();
                    return;
                }
                Application.quitting += ReleaseOnQuit;
                Debug.Log($"[SingleInstanceLock] Mutex 取得 (createdNew={createdNew})。");
            }
            catch (AbandonedMutexException)
            {
                // The exception means the previous owner exited without releasing, and this thread
                // now owns the mutex, so it counts as acquired.
                _owned = true;
                Application.quitting += ReleaseOnQuit;
                Debug.Log("[SingleInstanceLock] Abandoned Mutex を回収して継続。");
            }
            catch (Exception e)
            {
                // Mutex を扱えない環境では二重起動チェックを諦めてゲーム継続。
                Debug.LogWarning($"[SingleInstanceLock] Mutex 生成失敗、二重起動チェックをスキップ: {e}");
                _mutex = null;
                _owned = false;
            }
        }

        static void ReleaseOnQuit()
        {
            // 解放中の例外はログに出して無視する。
            try
            {
                if (_mutex == null) return;
                if (_owned)
                {
                    // Released only when acquired, because releasing a mutex the thread does not
                    // own throws.
                    try { _mutex.ReleaseMutex(); } catch { }
                    _owned = false;
                }
                _mutex.Dispose();
                _mutex = null;
            }
            catch (Exception e) { Debug.LogWarning("[SingleInstanceLock] Mutex release 中の例外 (無視): " + e.Message); }
        }
    }
}
