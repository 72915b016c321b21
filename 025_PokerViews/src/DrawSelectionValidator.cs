/*
 * Watches draw-selection changes for the local seat and turns each selection mask into a validity
 * flag plus a timed error message. Bind subscribes OnSelectionChanged to the session's event bus.
 * Each event for this seat counts the set bits of its mask. When the count crosses the five-card
 * line, the flag flips and the message is either shown or cleared. The message expiry uses
 * unscaled time, so it is independent of Time.timeScale, and Tick must be called each frame to
 * null the text once it has expired.
 */
using System;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// <c>DrawSelectionChanged</c> の Mask から自席の選択枚数を計算し、5 枚以上になった時点で
    /// 「不正状態」フラグを立てる。不正になった時は一時的なエラー文言（TransientErrorMessage）を流す。
    /// </summary>
    public sealed class DrawSelectionValidator : IDisposable
    {
        IGameSession session;
        IDisposable selectionSub;
        const float TRANSIENT_ERROR_SECONDS = 3.0f;

        public bool   IsInvalid              { get; private set; }
        public string TransientErrorMessage  { get; private set; }
        /// <summary>
        /// True only while a message exists and its expiry still lies ahead, so it turns false on
        /// time even before Tick clears the text.
        /// </summary>
        public bool   HasActiveTransientError =>
            !string.IsNullOrEmpty(TransientErrorMessage) && Time.unscaledTime < transientErrorExpireAt;

        float transientErrorExpireAt;

        /// <summary>セッションに nullable-injection する（Bind → 旧購読を破棄 + 新 session.EventBus.Subscribe）。</summary>
        public void Bind(IGameSession session)
        {
            this.session = session;
            // The new session is stored first; Dispose then drops only the previous bus
            // subscription, so a null session leaves nothing subscribed.
            Dispose();
            if (session?.EventBus == null) return;
            selectionSub = session.EventBus.Subscribe<DrawSelectionChanged>(OnSelectionChanged);
        }

        void OnSelectionChanged(DrawSelectionChanged ev)
        {
            if (session == null) return;
            // Selections made by other seats are ignored.
            if (ev.Seat != session.MySeatIndex) return;
            int count = CountSelectedBits(ev.Mask);
            // Example: mask 0x1F has five bits set, giving count 5, so the selection becomes
            // invalid; 0x0F gives 4 and is valid.
            bool nextInvalid = count >= 5;
            // Acting only on transitions keeps a repeated invalid mask from restarting the error
            // timer.
            if (nextInvalid != IsInvalid)
            {
                IsInvalid = nextInvalid;
                if (nextInvalid)
                {
                    ShowTransientError("4枚以下しか選べません");
                }
                else
                {
                    // Going back to valid clears the message at once instead of waiting for it to
                    // expire.
                    TransientErrorMessage = null;
                    transientErrorExpireAt = 0f;
                }
                Debug.Log($"[DrawSelectionValidator] IsInvalid={nextInvalid} (mask=0x{ev.Mask:X2}, count={count})");
            }
        }

        public void ShowTransientError(string msg)
        {
            TransientErrorMessage = msg;
            // A later call replaces the text and restarts the three-second window.
            transientErrorExpireAt = Time.unscaledTime + TRANSIENT_ERROR_SECONDS;
        }

        /// <summary>呼び出し側から毎フレーム呼んで transient 期限を切る。</summary>
        public void Tick()
        {
            if (TransientErrorMessage != null && Time.unscaledTime >= transientErrorExpireAt)
            {
                TransientErrorMessage = null;
            }
        }

        public static int CountSelectedBits(byte mask)
        {
            int c = 0;
            // Bits 0 to 7 are tested, so every bit of the byte counts; for example, 0b1010_0001
            // gives 3.
            for (int i = 0; i < 8; i++) if ((mask & (1 << i)) != 0) c++;
            return c;
        }

        public void Dispose()
        {
            selectionSub?.Dispose();
            selectionSub = null;
        }
    }
}
