/*
 * Connects the quick chat to a game's networking. Attach wraps the game's send function and
 * subscribes it to PhraseSent, and OnRemote turns an incoming sender id and phrase key into a
 * bubble at a seat. One send function and seat resolver are held at a time: Attach replaces both,
 * Detach clears both.
 */
using System;
using UnityEngine;

namespace FenmeLia.Shared.Views
{
    /// <summary>
    /// クイックチャットの送受信をゲーム側の通信と結ぶ中継。
    /// 送信は QuickChatController.PhraseSent の購読でゲームの送信関数へ渡し、
    /// 受信は OnRemote から QuickChatController へ渡す。
    /// </summary>
    public static class QuickChatRelay
    {
        /// <summary>
        /// The wrapper is stored so Detach can unsubscribe that exact delegate.
        /// </summary>
        private static Action<string> subscribed;
        private static Func<string, string> seatResolver;

        /// <summary>
        /// ゲームの GameShell 初期化から呼ぶ。コントローラの
        /// PhraseSent イベントを購読して、ゲームが用意したトークン送信関数を駆動する。
        /// resolveSeat は受信時の送信者 id を席 id へ変換する（省略可）。
        /// </summary>
        public static void Attach(Action<string> sendPhrase, Func<string, string> resolveSeat = null)
        {
            // Clearing first keeps repeated Attach calls from stacking subscriptions; a null
            // sendPhrase leaves the relay detached and drops any earlier resolver too.
            Detach();
            if (sendPhrase == null) return;

            subscribed = phraseKey =>
            {
                // Exceptions from the send function are discarded so they do not propagate into
                // the click handler that raised the event.
                try { sendPhrase(phraseKey); }
                catch { /* 送信口の例外は静かに捨てる */ }
            };
            QuickChatController.PhraseSent += subscribed;
            seatResolver = resolveSeat;
        }

        public static void Detach()
        {
            if (subscribed != null) QuickChatController.PhraseSent -= subscribed;
            subscribed = null;
            seatResolver = null;
        }

        [Serializable]
        public class Msg
        {
            public string sid;
            public string key;
        }

        /// <summary>
        /// 受信した相手の言葉を該当席の吹き出しへ出す。
        /// 席は resolveSeat で解決し、そのアンカーが無ければ sid そのもの、次に "opponent" の順で試す。
        /// </summary>
        public static void OnRemote(string sid, string key)
        {
            if (string.IsNullOrEmpty(key)) return;
            string seat = null;
            var resolve = seatResolver;
            if (resolve != null)
            {
                try { seat = resolve(sid); }
                catch { seat = null; }
            }
            // Seat choice: the resolver's result if it has a registered anchor, else sid if
            // registered, else "opponent" if registered, else sid. E.g. resolver gives "p2" with
            // no anchor, "abc" has none, "opponent" exists, so "opponent" is used; a resolver
            // exception counts as unresolved.
            if (string.IsNullOrEmpty(seat)
                || QuickChatBubbleAnchor.Find(seat) == null)
            {
                // 解決できない・アンカー未登録は素の sid → "opponent" の順で試し、どちらも無ければ sid のまま
                seat = QuickChatBubbleAnchor.Find(sid) != null ? sid
                    : QuickChatBubbleAnchor.Find("opponent") != null ? "opponent"
                    : sid;
            }
            QuickChatController.ShowRemote(seat, key);
        }

    }
}
