/*
 * Drives the two-step shot from input. In the Hitting state, the first m_Hit from InputControl
 * opens the power bar, and the second fires the cue ball through MainBall.Hit, which reads the
 * bar's fill, then closes the bar.
 */
using ArcadePool3D.UI;
using UnityEngine;

namespace ArcadePool3D
{
    public class Player : MonoBehaviour
    {
        [HideInInspector]
        public bool isSettingPower;
        [HideInInspector]
        public float m_ShotPower;
        [HideInInspector]
        public bool m_Control;
        public static Player m_Current;
        void Awake()
        {
            m_Control = false;
            // Static handle that InputControl and Stick read.
            m_Current = this;
        }
        // Start is called before the first frame update
        void Start()
        {
            m_ShotPower = 0.0f;
            isSettingPower = false;
        }

        // Update is called once per frame
        void Update()
        {
            if (GameControl.m_Current.m_State == GameControl.State.Hitting && InputControl.m_Main.m_Hit)
            {
                if (!isSettingPower)
                {
                    isSettingPower = true;
                    InGameUI.Current.ShowPower();
                }
                else
                {
                    MainBall.m_Current.Hit();
                    isSettingPower = false;
                    InGameUI.Current.HidePower();
                }
                // Clearing the flag makes each m_Hit advance exactly one step.
                InputControl.m_Main.m_Hit = false;
            }
        }
    }
}
