/*
 * Plays MMF players in response to presentation cues from the billiards FSM driver. Update polls
 * each frame until GameControl.m_Current exposes an Fsm, then subscribes Fire to PresentationCue.
 * OnDisable unsubscribes and clears the driver, so re-enabling subscribes again. Fire builds a
 * key-to-players map from the Inspector bindings on its first call, then plays every player bound
 * to the incoming key through FeedbackGate.
 */
using System.Collections.Generic;
using Billiards.Adapters;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace ArcadePool3D.Flow.Feedback
{
    /// <summary>
    /// 演出の moment ⇔ MMF 対応付けの個体アセット。演出担当は **このコンポーネントのシーン配置と
    /// Inspector だけ**を触れば、MMF 差し替え/重ね掛けができる。
    /// 発火は <see cref="BilliardsFsmDriver.PresentationCue"/> を購読して受け取る。
    /// </summary>
    public sealed class BilliardsEventMmfBinder : MonoBehaviour
    {
        [System.Serializable]
        public struct Binding
        {
            [Tooltip("発火対象の演出 moment (BilliardsEventKey)。")]
            public BilliardsEventKey eventKey;
            [Tooltip("発火時に再生する MMF_Player。null なら no-op。")]
            public MMF_Player mmf;
        }

        [Tooltip("演出 moment → MMF の対応表。同じ key に複数 binding 可 (重ね掛け)。\n演出担当が編集する領域: key と MMF_Player を対応付ける。")]
        [SerializeField] private Binding[] bindings;

        [Tooltip("発火した moment を Console に出力する (MMF 未割当でも発火確認できる play-test 用)。")]
        [SerializeField] private bool logEvents = false;

        /// <summary>
        /// Non-null only while subscribed; null makes Update retry the subscription.
        /// </summary>
        private BilliardsFsmDriver _fsm;
        // key → 再生 MMF 群。初回発火時に lazy 構築。
        private Dictionary<BilliardsEventKey, List<MMF_Player>> _map;

        void Update()
        {
            if (_fsm == null) TrySubscribe();
        }

        void OnDisable()
        {
            if (_fsm == null) return;
            _fsm.PresentationCue -= Fire;
            _fsm = null;
        }

        private void TrySubscribe()
        {
            var gc = GameControl.m_Current;
            if (gc == null || gc.Fsm == null) return;
            _fsm = gc.Fsm;
            _fsm.PresentationCue += Fire;
        }

        private void Fire(BilliardsEventKey key)
        {
            if (logEvents) Debug.Log($"[BilliardsEventMmfBinder] {key}");

            // The map is built once, on the first fire, and reused afterwards, so edits to
            // bindings after that point are not seen.
            if (_map == null) RebuildMap();
            if (_map == null) return;
            // Keys whose bindings all had a null player are absent from the map, so nothing plays
            // for them.
            if (!_map.TryGetValue(key, out List<MMF_Player> players)) return;
            // 重ね掛けは要素順に再生。
            for (int i = 0; i < players.Count; i++) FeedbackGate.Play(players[i]);
        }

        private void RebuildMap()
        {
            _map = new Dictionary<BilliardsEventKey, List<MMF_Player>>(bindings?.Length ?? 0);
            if (bindings == null) return;
            for (int i = 0; i < bindings.Length; i++)
            {
                Binding b = bindings[i];
                if (b.mmf == null) continue; // 未割当は除外
                // Same-key bindings append in array order: bindings [A→p1, B→null, A→p2] yield
                // A→[p1, p2] and no entry for B.
                if (!_map.TryGetValue(b.eventKey, out List<MMF_Player> list))
                {
                    list = new List<MMF_Player>(2);
                    _map[b.eventKey] = list;
                }
                list.Add(b.mmf);
            }
        }
    }
}
