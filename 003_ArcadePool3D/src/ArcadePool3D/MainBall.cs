using UnityEngine;
using ArcadePool3D.UI;

namespace ArcadePool3D
{
    /// <summary>
    /// The cue ball draws the aim line to the first obstacle along the stick direction and applies
    /// the shot.
    /// </summary>
    public class MainBall : Ball
    {
        public Transform m_StickPos;
        public GameObject m_Direction;
        public static MainBall m_Current;
        public LineRenderer m_LineRenderer;
        public Transform m_HitPoint;
        public static System.Action<Vector3, float> OnLocalShot;

        /// <summary>
        /// True while waiting for the first cue impact after a shot.
        /// </summary>
        public static bool AwaitingFirstImpact { get; private set; }

        void Awake()
        {
            m_Current = this;
        }
        // Start is called before the first frame update
        void Start()
        {
            Initialize();
        }

        // Update is called once per frame
        void Update()
        {
            Vector3 direction = Stick.m_Current.transform.forward;
            direction.y = 0;
            direction.Normalize();
            // The cast starts 0.5 ahead of the ball centre and uses radius 0.3, reaching up to 30.
            // If nothing is hit, the line is drawn at the full 30.
            Ray ballRay = new Ray(transform.position + 0.5f * direction, direction);
            RaycastHit hitInfo;
            float distance = 30f;
            if (Physics.SphereCast(ballRay, 0.3f, out hitInfo, 30f))
            {
                distance = hitInfo.distance;
            }
            m_LineRenderer.transform.forward = direction;
            // These points are in the line renderer's local space, facing the aim direction. The
            // line starts 0.5 ahead, matching the ray origin.
            Vector3[] pos = { new Vector3(0, 0, 0.5f), new Vector3(0.0f, 0, 0.5f + distance) };
            m_LineRenderer.SetPositions(pos);
            m_LineRenderer.positionCount = 2;
            m_HitPoint.position = transform.position + (0.5f + distance) * direction;
        }
        public void Hit()
        {
            Vector3 dir = Stick.m_Current.transform.forward;
            dir.y = 0; dir.Normalize();
            // Power bar fill (0..1) maps to an impulse of 0..25. A half-full bar gives 12.5.
            float power = InGameUI.Current.m_PowerBar.fillAmount * 25f;
            // In PvP the shot power is sent and physics is synchronized from it,
            // so the player's shot is not applied to the local physics.
            if (GameControl.m_Current == null || !GameControl.m_Current.IsPvp)
                m_Body.AddForce(dir * power, ForceMode.Impulse);
            // Listeners get the direction and power even in PvP, where no force is applied
            // locally.
            OnLocalShot?.Invoke(dir, power);
            RaiseShot();
            // InMotion stops Player, Stick and InputControl from acting on input until the state
            // is Idle again.
            GameControl.m_Current.m_State = GameControl.State.InMotion;
        }

        /// <summary>
        /// Fires the cue ball along the stick direction with the given force, like Hit().
        /// </summary>
        public void AutoFire(float force)
        {
            Vector3 dir = Stick.m_Current.transform.forward;
            dir.y = 0; dir.Normalize();
            if (GameControl.m_Current == null || !GameControl.m_Current.IsPvp)
                m_Body.AddForce(dir * force, ForceMode.Impulse);
            OnLocalShot?.Invoke(dir, force);
            RaiseShot();
            GameControl.m_Current.m_State = GameControl.State.InMotion;
        }

        /// <summary>
        /// The AI shot always applies force locally and never invokes OnLocalShot.
        /// </summary>
        public void HitAI(float force)
        {
            Vector3 dir = Stick.m_Current.transform.forward;
            dir.y = 0; dir.Normalize();
            m_Body.AddForce(dir * force, ForceMode.Impulse);
            RaiseShot();
            GameControl.m_Current.m_State = GameControl.State.InMotion;
        }

        /// <summary>
        /// Playback of a synchronized shot: raises the shot events and puts the game in motion without applying force.
        /// </summary>
        public void HitRemotePlayback()
        {
            RaiseShot();
            GameControl.m_Current.m_State = GameControl.State.InMotion;
        }

        /// <summary>
        /// Consumes the "waiting for first impact" flag once.
        /// </summary>
        public static bool TryConsumeFirstImpact()
        {
            if (!AwaitingFirstImpact) return false;
            AwaitingFirstImpact = false;
            return true;
        }

        /// <summary>Clears the first-impact wait state.</summary>
        public static void ResetFirstImpactWait() => AwaitingFirstImpact = false;

        void RaiseShot()
        {
            var gc = GameControl.m_Current;
            // The flag is set before the null check, so the first-impact wait starts even without
            // a state machine.
            AwaitingFirstImpact = true;
            if (gc == null || gc.Fsm == null) return;
            // On the first ball, FIRST_STRIKE is raised before CUE_STRIKE.
            if (gc.isFirstBall)
                gc.Fsm.Raise(Billiards.Adapters.BilliardsEventKey.BreakShot);
            gc.Fsm.Raise(Billiards.Adapters.BilliardsEventKey.ShotTaken);
        }
    }
}
