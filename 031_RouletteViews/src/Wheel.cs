/*
 * Rotates its object about the back axis by a fixed step on every physics tick while spinning is
 * set, and Spin passes the start on to the attached ball.
 */
using UnityEngine;

namespace Roulette.Views
{
    public class Wheel : MonoBehaviour {
        protected byte[] dm;
        public BallManager ball;
        public GameObject[] resultCheckerObject;

        private readonly Vector3 pivot = Vector3.back;
        public readonly float speed = 0.3f;
        protected bool spinning = true;

        private void FixedUpdate()
        {
            if (spinning)
            {
                // Runs once per physics step, so the wheel turns 0.3 degrees each fixed timestep,
                // independent of frame rate.
                transform.Rotate(pivot * speed);
            }
        }

        public virtual void Spin()
        {
            if (ball != null)
            {
                ball.StartSpin();
            }
        }
    }
}
