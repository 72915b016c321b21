/*
 * Reads one launch's session parameters from the page URL query string, falling back to
 * command-line arguments and then to fixed defaults. ReadSession takes the query out of
 * Application.absoluteURL with ExtractQuery and splits it into a dictionary with ParseQuery. It
 * calls ReadCliArg and DefaultServerEndpoint only for fields the query leaves empty, and packs the
 * result into a LauncherSession. Nothing is cached, so each call re-reads the URL and the
 * arguments.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Minigame.Shell.Boundary
{
    // Launcher から渡される起動パラメータ (URL クエリ / CLI 引数) を読み取る。
    public static class LauncherBridge
    {
        // ----- サーバ選択用定数 -----
        public const string EditorServerLocal = "Local";
        public const string EditorServerProd = "Production";

        /// <summary>本番サーバ WS エンドポイント</summary>
        public const string EditorServerProdUrl = "wss://game-server.example";

        /// <summary>
        /// URL クエリ ?player=&mode=&room=&server=&currentPoint=... からセッション情報を読む。
        ///
        /// <para><b>サーバエンドポイント (server=) の解決順</b></para>
        /// <list type="number">
        ///   <item>query の <c>server</c> (= ?server=) を最優先</item>
        ///   <item>CLI <c>--server</c> 引数</item>
        ///   <item>現在 URL から派生 (localhost → ws://localhost:2567, それ以外は同 host の ws/wss)</item>
        ///   <item>URL が特定できない場合のみ EditorServerProdUrl へフォールバック</item>
        /// </list>
        /// </summary>
        public static LauncherSession ReadSession()
        {
            // A null URL becomes an empty query and an empty dictionary, so every field below
            // takes its fallback.
            var q = ParseQuery(ExtractQuery(Application.absoluteURL ?? ""));
            // An empty ?player= counts as absent, so the name falls back to --player-name and then
            // to the literal "Player", which LauncherProfile treats as "no name given".
            var player = q.TryGetValue("player", out var p) && !string.IsNullOrEmpty(p)
                ? p
                : (ReadCliArg("--player-name") ?? "Player");
            // Lowercased first, so ?mode=PVP also selects Pvp below.
            var modeStr = q.TryGetValue("mode", out var m) ? m.ToLowerInvariant() : "solo";
            // room は Launcher から渡される部屋コード (任意)
            var room = q.TryGetValue("room", out var r) ? r : "";
            // 解決順: url_query(server) → CLI --server → URL 派生
            string server;
            if (q.TryGetValue("server", out var s) && !string.IsNullOrEmpty(s))
                server = s;
            else
                server = ReadCliArg("--server") ?? DefaultServerEndpoint();

            // currentPoint（現在ポイント・数値）を読む。
            // 欠損/数値でない場合は -1。
            int launcherCurrentPoint = -1;
            // A value such as -5 also parses and is passed on unchanged.
            if (q.TryGetValue("currentPoint", out var cpStr) && int.TryParse(cpStr, out var cp))
                launcherCurrentPoint = cp;

            // Only "pvp" selects Pvp, so any other or empty mode is Solo, and this method never
            // yields CreateRoom.
            var mode = modeStr == "pvp" ? LaunchMode.Pvp : LaunchMode.Solo;
            // Solo で room が指定されていない場合は部屋コードを自動生成する。
            if (mode == LaunchMode.Solo && string.IsNullOrEmpty(room)) {
                room = GenerateUniqueRoomCode(player);
            }
            // In Pvp mode without ?room= the room code stays empty.
            return new LauncherSession(player, mode, room, server, launcherCurrentPoint);
        }

        /// <summary>
        /// Example: if the hash's low 16 bits are 0x1A2B and the ticks' low 16 bits are 0x00FF, the
        /// code is SOLO_1A2B_00FF. The 0xFFFF masks keep each part to four hex digits, even for a
        /// negative hash.
        /// </summary>
        private static string GenerateUniqueRoomCode(string player) {
            // 単独プレイ時に部屋が被らないよう、player のハッシュと UTC 時刻からコードを作る
            // 個人情報は扱わない (player はハッシュにだけ流し、出力には含まない)
            int hash = string.IsNullOrEmpty(player) ? 0 : player.GetHashCode();
            long ticks = DateTime.UtcNow.Ticks;
            string tail = string.Format("{0:X4}_{1:X4}", hash & 0xFFFF, ticks & 0xFFFF);
            return "SOLO_" + tail;
        }

        // ----- Editor 再生時のサーバ選択 -----

        /// <summary>
        /// Editor 用サーバ選択の保存キー。GameIdentity に指定があればそれを使う。
        /// </summary>
        public static string EditorServerPrefKey {
            // Falls back to the shared key whenever there is no active identity or its key is
            // empty.
            get {
                var idt = GameIdentity.Active;
                return idt != null && !string.IsNullOrEmpty(idt.editorServerPrefKey)
                    ? idt.editorServerPrefKey
                    : "Minigame.EditorServerEndpoint";
            }
        }

        // ===================================================================
        // 内部ヘルパ
        // ===================================================================

        /// <summary>
        /// 実行時の URL から既定のサーバ WS エンドポイントを導出する。
        /// <para>例: https://example.com/game/ → wss://example.com /
        /// http://localhost:2567/xxx.html → ws://localhost:2567</para>
        /// 取得不可時のみ EditorServerProdUrl を返す。
        /// </summary>
        public static string DefaultServerEndpoint()
        {
            var url = Application.absoluteURL ?? "";
            if (url.Contains("://localhost") || url.Contains("://127.0.0.1"))
                return "ws://localhost:2567";
            if (url.StartsWith("https://")) {
                int slash = url.IndexOf('/', 8);
                string host = slash >= 0 ? url.Substring(8, slash - 8) : url.Substring(8);
                return "wss://" + host;
            }
            if (url.StartsWith("http://")) {
                int slash = url.IndexOf('/', 7);
                string host = slash >= 0 ? url.Substring(7, slash - 7) : url.Substring(7);
                return "ws://" + host;
            }
            return EditorServerProdUrl;
        }

        /// <summary>
        /// Returns the argument after the first exact match. The loop stops one short, so a key in
        /// last position has no value. An empty value or any exception gives null.
        /// </summary>
        private static string ReadCliArg(string key)
        {
            try
            {
                var args = Environment.GetCommandLineArgs();
                if (args == null) return null;
                for (int i = 0; i < args.Length - 1; i++)
                {
                    if (args[i] == key) { string v = args[i+1]; return string.IsNullOrEmpty(v) ? null : v; }
                }
            }
            catch { }
            return null;
        }
        private static string ExtractQuery(string url)
        {
            // Example: page.html?mode=pvp#top gives mode=pvp. The '#' search starts at the '?', so
            // the fragment is cut off.
            int q = url.IndexOf('?');
            if (q < 0) return "";
            int h = url.IndexOf('#', q);
            return h < 0 ? url.Substring(q + 1) : url.Substring(q + 1, h - q - 1);
        }
        private static Dictionary<string, string> ParseQuery(string query)
        {
            var dict = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(query)) return dict;
            // Each pair splits on its first '=' only, so a=b=c maps a to "b=c". Empty pairs from
            // "&&" are skipped, a key without '=' maps to "", and a repeated key keeps its last
            // value.
            foreach (var pair in query.Split('&'))
            {
                if (string.IsNullOrEmpty(pair)) continue;
                int eq = pair.IndexOf('=');
                if (eq < 0) dict[Uri.UnescapeDataString(pair)] = "";
                else dict[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return dict;
        }
    } // class LauncherBridge

} // namespace Minigame.Shell.Boundary
