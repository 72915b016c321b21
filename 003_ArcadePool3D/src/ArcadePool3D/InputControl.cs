/*
 * Turns mouse or on-screen joystick input into values that Player and Stick read each frame:
 * m_HoldClick while an aim drag is held, m_Movement as the drag amount, and m_Hit as a one-shot
 * request. On desktop, input counts only in the Hitting state on turn 0. There, a drag aims the
 * stick and releasing it raises m_Hit, and while power is being set a single click raises m_Hit.
 */
using UnityEngine;

namespace ArcadePool3D
{
    public class InputControl : MonoBehaviour
    {
        [HideInInspector]
        public Vector3 m_WorldAimPosition;
        [HideInInspector]
        public float m_Movement;
        [HideInInspector]
        public bool m_Hit;
        public bool m_HoldClick;
        public float m_ClickPosition;
        public static InputControl m_Main;
        public bool m_MobileControl = false; //true : Android, iPhone, other mobile phone
        public bool m_TopView = true;
        // Start is called before the first frame update
        void Awake()
        {
            // Static handle that Player and Stick read.
            m_Main = this;
        }
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
            if(!m_MobileControl)
            {
                bool isPlayerTurn =
                    GameControl.m_Current != null
                    && GameControl.m_Current.m_State == GameControl.State.Hitting
                    && GameControl.m_Current.m_Turn == 0;

                bool isSettingPower =
                    Player.m_Current != null
                    && Player.m_Current.isSettingPower;

                // Outside the player's hitting turn, a held drag and any pending hit are dropped,
                // so no stale input fires when the turn comes back.
                if (!isPlayerTurn)
                {
                    m_HoldClick = false;
                    m_Hit = false;
                    return;
                }

                if (isSettingPower) //setting strike power, when player mouse click on, ready hit
                {
                    
                    // Clicks on UI are ignored, so pressing buttons does not shoot.
                    if (Input.GetMouseButtonDown(0) && !IsPointerOverUi())
                    {
                        m_Hit = true;
                        return;
                    }
                }
                else //when player mouse click, Stick was controled
                {
                    if (!m_HoldClick)
                    {
                        if (Input.GetMouseButtonDown(0) && !IsPointerOverUi())
                        {
                            m_ClickPosition = Input.mousePosition.x;
                            m_HoldClick = true;
                            return;
                        }
                    }
                    else
                    {
                        // The amount is absolute, not accumulated: a click at x 400 dragged to x
                        // 550 gives 0.2 × 150 = 30, which Stick uses as 30 degrees of yaw.
                        m_Movement = 0.2f * (Input.mousePosition.x - m_ClickPosition);
                        if (!Input.GetMouseButton(0))
                        {
                            m_HoldClick = false;
                            m_Hit = true;
                            return;
                        }
                    }
                }
            }
            else // android mobile
            {
                // On mobile, m_Hit is raised without a state or turn check; Player acts on it only
                // in the Hitting state.
                if (UltimateArcadeShooter.Joystick.GeneralJoystick.ButtonA.Pressed)
                {
                    m_Hit = true;
                }

                if (!m_HoldClick)
                {
                    if (UltimateArcadeShooter.Joystick.GeneralJoystick.LeftStick.Hold)
                    {
                        m_ClickPosition = 0.0f;
                        m_HoldClick = true;
                        return;
                    }
                }
                else
                {
                    // Adds 0.2 times the stick's x every frame, so the yaw keeps growing for as
                    // long as the stick is pushed.
                    m_Movement += 0.2f * UltimateArcadeShooter.Joystick.GeneralJoystick.LeftStick.StickDirection.x;
                    if (!UltimateArcadeShooter.Joystick.GeneralJoystick.LeftStick.Hold)
                    {
                        m_HoldClick = false;
                        // Resetting to zero keeps the aim, because Stick saves its current
                        // rotation as the new base once m_HoldClick is false.
                        m_Movement = 0.0f;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when there is no EventSystem; with touches it checks the first touch's
        /// finger, otherwise the mouse pointer.
        /// </summary>
        private static bool IsPointerOverUi()
        {
            var es = UnityEngine.EventSystems.EventSystem.current;
            if (es == null) return false;
            if (Input.touchCount > 0)
                return es.IsPointerOverGameObject(Input.GetTouch(0).fingerId);
            return es.IsPointerOverGameObject();
        }
    }
}
