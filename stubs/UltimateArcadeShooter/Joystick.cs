// Stand-in for the Ultimate Arcade Shooter asset's on-screen joystick (UltimateArcadeShooter.Joystick):
// plain values (button pressed, stick held, stick direction) that the host or a test sets.
using UnityEngine;

namespace UltimateArcadeShooter
{
    public class Joystick
    {
        public static readonly Joystick GeneralJoystick = new Joystick();

        public readonly JoystickButton ButtonA = new JoystickButton();
        public readonly JoystickStick LeftStick = new JoystickStick();
    }

    public class JoystickButton
    {
        public bool Pressed;
    }

    public class JoystickStick
    {
        public bool Hold;
        public Vector2 StickDirection;
    }
}
