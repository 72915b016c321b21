/*
 * Holds one game's fixed settings in a ScriptableObject asset, such as its ids, its postMessage
 * types, its prefs keys, its starting chips and its deployment path. Active loads the asset named
 * "GameIdentity" from a Resources folder the first time it is read and keeps it in a static field.
 * SetActive can replace that cached instance beforehand.
 */
using UnityEngine;

namespace Minigame.Shell
{
    /// <summary>
    /// ゲーム固有値（gameId / displayName / メッセージ契約 / Mutex / 本番パス）を集約する
    /// ScriptableObject。<see cref="Active"/> から参照する。
    /// </summary>
    [CreateAssetMenu(fileName = "GameIdentity", menuName = "Minigame/Game Identity")]
    public sealed class GameIdentity : ScriptableObject
    {
        [Tooltip("Colyseus room 名 / URL パス (例: \"baccarat\")")]
        public string gameId;

        [Tooltip("表示名 (例: \"Punto Banco Baccarat\")")]
        public string displayName;

        [Header("Launcher postMessage 契約")]
        [Tooltip("結果通知の type (例: \"baccarat-result\")。Launcher がポイント加算判定に使う")]
        public string resultMessageType;

        [Tooltip("終了通知の type (例: \"baccarat-exit\")")]
        public string exitMessageType;

        [Header("Standalone 固有")]
        [Tooltip("SingleInstanceLock の named Mutex 名")]
        public string mutexName;

        [Tooltip("WindowModeController の PlayerPrefs キー接頭辞 (例: \"Baccarat\" / BJ は \"BJ\")")]
        public string windowPrefsPrefix;

        [Tooltip("Editor サーバ切替の EditorPrefs キー (例: \"Baccarat.EditorServerEndpoint\")")]
        public string editorServerPrefKey;

        /// <summary>
        /// The default of 100 applies only to newly created assets, because values serialized in an
        /// existing asset override the field initializer.
        /// </summary>
        [Header("ゲームルール / 表示")]
        [Tooltip("初期 chips (SessionResult.Gain の基準)")]
        public int initialChips = 100;

        [Tooltip("NPC 対戦相手が居るか。Result の modeText 出し分け用 (false=solo_mode / true=vs_npc)。Baccarat は共有テーブル solo のため false、他は NPC 戦ありで true")]
        public bool hasNpc;

        [Tooltip("本番デプロイ先パス (例: \"/baccarat/\")")]
        public string productionPath;

        [Tooltip("ローカライズ StringTable 名 (例: \"BaccaratStrings\")")]
        public string localizationTable;

        // ---- Active accessor ---------------------------------------------

        private static GameIdentity _active;

        /// <summary>全ゲーム共通の参照先。同名 asset "GameIdentity" を Resources から引く。</summary>
        public static GameIdentity Active
        {
            get
            {
                // Unity's overloaded null check is also true for a destroyed asset, which triggers
                // a reload. If no asset is found, every read retries the load and returns null.
                if (_active == null)
                {
                    _active = Resources.Load<GameIdentity>("GameIdentity");
                }
                return _active;
            }
        }

        /// <summary>テスト/外部初期化用に差し替える。</summary>
        public static void SetActive(GameIdentity identity)
        {
            // A null argument is ignored, so an override cannot be undone through this method.
            if (identity != null) _active = identity;
        }
    }
}
