/*
 * A serializable UnityEvent whose listeners receive a LetterBoxCamera.
 */
using System;

namespace VeltaTor
{
    [Serializable]
    public class LetterBoxCameraEvent : UnityEngine.Events.UnityEvent<LetterBoxCamera>
    { }
}
