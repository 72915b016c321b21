/*
 * Plays a computer turn without input: BeginTurn starts a coroutine on the context's runner that
 * gathers the balls this seat may target from GameControl, picks one at random, and aims and fires
 * the shared current cue stick and cue ball. Each step is separated by one-second pauses, so a
 * shot takes about three seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ArcadePool3D.Flow.Match
{
    /// <summary>
    /// Basic NPC: pick a valid ball to attack and hit at a direction towards it.
    /// </summary>
    public class NpcPlayerAgent : IPlayerAgent
    {
        public int Seat { get; }
        public bool IsLocal { get { return false; } }
        public string Label { get; }

        public NpcPlayerAgent(int seat, string label)
        {
            Seat = seat;
            Label = label;
        }

        public void BeginTurn(GameContext ctx)
        {
            // Returns at once; the shot happens over later frames.
            ctx.Runner.StartCoroutine(Co_Turn(ctx));
        }

        IEnumerator Co_Turn(GameContext ctx)
        {
            GameControl gc = ctx.Control;
            List<Transform> validBalls = new List<Transform>();
            // Seat 0 reads the first player's group; any other seat reads the second player's.
            string group = Seat == 0 ? gc.m_1stPlayer : gc.m_2ndPlayer;
            foreach (Ball ball in gc.m_Balls)
            {
                // The agent aims with its own seat's group. Any other value, such as an unassigned
                // group, makes every ball except the black a target.
                if (group == "Solid")
                {
                    if (ball.m_Type == Ball.BallType.Solid)
                        validBalls.Add(ball.transform);
                    else if (gc.m_SolidsInHole == 7 && ball.m_Type == Ball.BallType.Black)
                        validBalls.Add(ball.transform);
                }
                else if (group == "Stripe")
                {
                    if (ball.m_Type == Ball.BallType.Stripe)
                        validBalls.Add(ball.transform);
                    else if (gc.m_StripeInHole == 7 && ball.m_Type == Ball.BallType.Black)
                        validBalls.Add(ball.transform);
                }
                else
                {
                    if (ball.m_Type != Ball.BallType.Black)
                        validBalls.Add(ball.transform);
                }
            }

            // With no target, no shot is taken and only the final pause runs.
            if (validBalls.Count > 0)
            {
                int ran = Random.Range(0, validBalls.Count);
                Vector3 dir = validBalls[ran].position - MainBall.m_Current.transform.position;
                // Zeroing y keeps the aim level with the table.
                dir.y = 0f;
                yield return new WaitForSeconds(1f);
                Stick.m_Current.transform.forward = dir;
                yield return new WaitForSeconds(1f);
                // Power is a random float between 15 and 25.
                MainBall.m_Current.HitAI(Random.Range(15f, 25f));
            }
            yield return new WaitForSeconds(1f);
        }
    }
}
