/*
 * Turns the cue stick about the vertical axis while the player drags to aim, using
 * InputControl.m_Movement as degrees added to the heading saved before the drag.
 */
using UnityEngine;
using ArcadePool3D.UI;

namespace ArcadePool3D
{
    public class Stick : MonoBehaviour
    {
        public float rotationSpeed;
        public static Stick m_Current;
        public Quaternion m_SavedRotation;
        // Start is called before the first frame update
        void Awake()
        {
            m_Current = this;
        }
        void Start()
        {
            m_SavedRotation = transform.rotation;
        }

        // Update is called once per frame
        void Update()
        {
            if (GameControl.m_Current.m_State == GameControl.State.Hitting)
            {
                if (InputControl.m_Main.m_HoldClick)
                {
                    if (!Player.m_Current.isSettingPower)
                    {
                        // The yaw is multiplied on the left, so it turns about world Y: with
                        // m_Movement at 30, the stick faces 30 degrees past its saved heading.
                        transform.rotation = Quaternion.Euler(0.0f, InputControl.m_Main.m_Movement, 0.0f) * m_SavedRotation;
                    }
                        
                }
                else
                {
                    // While not dragging, the current rotation becomes the base, so the next drag
                    // continues from where the last one ended.
                    m_SavedRotation = transform.rotation;
                }
            }
            else
            {
                m_SavedRotation = transform.rotation;
            }
        }

        public void SetPos()
        {
            transform.position = MainBall.m_Current.transform.position;
            
        }
    }
}
