/*
 * Decides when the table is at rest and can force it to rest. AllStopped checks the linear speed
 * of every listed ball, then of the cue ball, against one threshold. StopAllBalls zeroes the
 * linear and angular velocity of the same set.
 */
using Billiards.Adapters;
using UnityEngine;

namespace ArcadePool3D.Flow.Rules
{
    /// <summary>
    /// 球が全部止まったかの判定と、静止化。
    /// </summary>
    public class BallResolver
    {
        /// <summary>
        /// A speed at or below this counts as stopped, so exactly 0.1 is already at rest.
        /// </summary>
        private const float StopThreshold = 0.1f;

        public bool AllStopped(GameContext ctx)
        {
            GameControl gc = ctx.Control;
            for (int i = 0; i < gc.m_Balls.Count; i++)
            {
                if (gc.m_Balls[i].m_Body.linearVelocity.magnitude > StopThreshold)
                    return false;
            }

            var main = MainBall.m_Current;
            // A missing or inactive cue ball adds no condition, so only the listed balls decide.
            if (main == null || !main.gameObject.activeSelf)
                return true;
            return main.m_Body.linearVelocity.magnitude <= StopThreshold;
        }

        public void StopAllBalls(GameContext ctx)
        {
            foreach (var ball in ctx.Control.m_Balls)
            {
                var rb = ball.GetComponent<Rigidbody>();
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }

            MainBall.m_Current.m_Body.linearVelocity = Vector3.zero;
            MainBall.m_Current.m_Body.angularVelocity = Vector3.zero;
        }
    }
}
