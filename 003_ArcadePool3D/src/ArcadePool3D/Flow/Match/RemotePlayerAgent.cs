using UnityEngine;

namespace ArcadePool3D.Flow.Match
{
    /// <summary>
    /// リモートプレイヤー (PvP / ネット対戦) を表す `IPlayerAgent` 実装。
    ///
    /// ネット層が受け取った相手の発射 (方向と power) を `ReceiveRemoteShot` で受け取り、
    /// ローカルの `MainBall.HitAI` を呼んでシミュレーションを動かす薄いアダプタ。
    ///
    /// `_ctx` は `BeginTurn` まで null を許容する。
    /// </summary>
    public class RemotePlayerAgent : IPlayerAgent
    {
        /// <summary>
        /// Stays null until BeginTurn; both receive methods check it and drop any shot that arrives
        /// before the first turn.
        /// </summary>
        private GameContext _ctx;

        /// <summary>
        /// 相手プレイヤー席。0 = Player1、1 = Player2。
        /// </summary>
        public int Seat { get; }

        /// <summary>本エージェントは絶対にローカル入力を読まない (リモートの入力をネットから受けるだけ)。</summary>
        public bool IsLocal => false;

        /// <summary>
        /// UI 表示用ラベル (例: 相手プレイヤー名)。
        /// </summary>
        public string Label { get; }

        public RemotePlayerAgent(int seat, string label)
        {
            Seat = seat;
            Label = label;
        }

        public void BeginTurn(GameContext ctx)
        {
            _ctx = ctx;
            // ここでは「相手の発射が来るまで待つ」状態を保つだけで、進行は発射通知で起こす。
            Debug.Log("[Match] Remote手番開始。ネット層からの ReceiveRemoteShot 待ち（スタブ）。");
        }

        /// <summary>
        /// ネット層から「相手席の発射」が届いたときに呼ぶ口。ここで `MainBall.HitAI` を 1 回呼ぶだけで
        /// シミュレーションを進める。`BeginTurn` 前の受信は無視する。
        /// </summary>
        public void ReceiveRemoteShot(Vector3 direction, float power)
        {
            if (_ctx == null)
            {
                return;
            }
            // 表示用スティック向きを揃えてから撃つ。
            direction.y = 0f;
            // The y component is zeroed first so the stick only turns about the vertical axis; a
            // zero vector here is not guarded, unlike the playback path.
            Stick.m_Current.transform.forward = direction;

            // One call per received shot; repeated deliveries would each start a new hit.
            MainBall.m_Current.HitAI(power);
        }

        /// <summary>
        /// 記録再生専用の発射受信口。`MainBall.HitRemotePlayback` でシミュレーションを開始する。
        /// 方向がほぼゼロのときはスティック向きを変えない。`BeginTurn` 前の受信は無視する。
        /// </summary>
        public void ReceiveRemoteShotPlayback(Vector3 direction)
        {
            if (_ctx == null)
            {
                return;
            }
            direction.y = 0f;
            // Skips near-zero directions (length below 0.01) so the stick keeps its previous
            // facing instead of being set from a degenerate vector.
            if (direction.sqrMagnitude > 1e-4f)
            {
                Stick.m_Current.transform.forward = direction;
            }
            // Playback carries no power argument; HitRemotePlayback starts the shot without one.
            MainBall.m_Current.HitRemotePlayback();
        }
    }
}
