/*
 * Handles a ball entering a pocket trigger and records the result on GameControl.m_Current for the
 * rules to read once the shot settles. During RotationWarpTest, Ball-tagged objects are only
 * deactivated. Otherwise an object ball is logged by ID, removed from m_Balls and flagged by type.
 * The cue ball sets m_HoledWhite, loses its velocity and may be sent to Resetting. Every
 * Ball-tagged object is deactivated at the end.
 */
using Billiards.Adapters;
using ArcadePool3D.Telemetry;
using UnityEngine;

namespace ArcadePool3D
{
    public class Hole : MonoBehaviour
    {
        void Start() { }

        void Update() { }

        public void OnTriggerEnter(Collider other)
        {
            // テストの高速シミュ中は球が穴へ落ちても台帳に乗せず球だけ止める
            if (RotationWarpTest.IsActive) { if (other.gameObject.tag == "Ball") other.gameObject.SetActive(false); return; }
            if (other.gameObject.tag == "Ball")
            {
                // Object balls are told apart from the cue ball by their OtherBalls component; a
                // Ball-tagged object with neither component is still deactivated below.
                if (other.gameObject.GetComponent<OtherBalls>())
                {
                    // このショットで落ちた球として記録する
                    GameControl.m_Current.RecordPocketedBall(other.gameObject);

                    switch (other.gameObject.GetComponent<OtherBalls>().m_Type)
                    {
                        case Ball.BallType.Solid:
                            // The sprite is added only once, while the counter below grows on
                            // every pocketed solid.
                            if (!GameControl.m_Current.m_Solids.Contains(other.gameObject.GetComponent<OtherBalls>().m_Sprite))
                            {
                                GameControl.m_Current.m_Solids.Add(other.gameObject.GetComponent<OtherBalls>().m_Sprite);
                            }

                            GameControl.m_Current.m_Balls.Remove(other.gameObject.GetComponent<OtherBalls>());
                            GameControl.m_Current.m_SolidsInHole += 1;

                            // The counter and sprite list update even while isFirstBall is true,
                            // but the holed flag is set only once it is false.
                            if (GameControl.m_Current.isFirstBall == false)
                            {
                                GameControl.m_Current.m_HoledSolid = true;
                            }

                            GameControl.m_Current.Fsm?.Raise(BilliardsEventKey.BallPocketed);
                            break;
                        case Ball.BallType.Stripe:
                            if (!GameControl.m_Current.m_Stripes.Contains(other.gameObject.GetComponent<OtherBalls>().m_Sprite))
                            {
                                GameControl.m_Current.m_Stripes.Add(other.gameObject.GetComponent<OtherBalls>().m_Sprite);
                            }

                            GameControl.m_Current.m_Balls.Remove(other.gameObject.GetComponent<OtherBalls>());
                            GameControl.m_Current.m_StripeInHole += 1;

                            if (GameControl.m_Current.isFirstBall == false)
                            {
                                GameControl.m_Current.m_HoledStripe = true;
                            }

                            GameControl.m_Current.Fsm?.Raise(BilliardsEventKey.BallPocketed);
                            break;
                        // The eight ball raises its event, leaves m_Balls and sets m_HoledBlack,
                        // with no sprite list or counter; ResolveLocallyAndAdvance then passes the
                        // shot to JudgeEightBall.
                        case Ball.BallType.Black:
                            GameControl.m_Current.Fsm?.Raise(BilliardsEventKey.BlackBallPocketed);
                            GameControl.m_Current.m_Balls.Remove(other.gameObject.GetComponent<OtherBalls>());
                            GameControl.m_Current.m_HoledBlack = true;
                            break;
                    }
                }
                else if (other.gameObject.GetComponent<MainBall>())
                {
                    GameControl gc = GameControl.m_Current;
                    gc.m_HoledWhite = true;
                    gc.Fsm?.Raise(BilliardsEventKey.CueScratch);

                    // 白を落としたら手球の速度を即座に止める。
                    var cueBody = other.gameObject.GetComponent<MainBall>().m_Body;
                    if (cueBody != null)
                    {
                        cueBody.linearVelocity = Vector3.zero;
                        cueBody.angularVelocity = Vector3.zero;
                    }

                    // オンラインはリモート再生中でなければリセットする。
                    // 8 番も落ちている場合はリセットしない。
                    if (gc.IsPvp)
                    {
                        if (!gc.m_HoledBlack && !gc.RemotePlaybackHold) gc.ResetBall();
                    }
                    else if (!gc.m_HoledBlack && gc.Fsm != null && gc.Fsm.CurrentPhase != BilliardPhase.InMotion)
                    {
                        gc.ResetBall();
                    }
                }
                // Deactivating also hides the cue ball until Co_Reset reactivates it, and makes
                // BallOutOfBoundsResetter skip the ball.
                other.gameObject.SetActive(false);
            }
        }
    }
}
