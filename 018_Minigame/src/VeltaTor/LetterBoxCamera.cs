using UnityEngine;

namespace VeltaTor
{
    /// <summary>
    /// The camera that keeps the game's aspect with bars; LetterBoxCameraEvent hands it to listeners.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class LetterBoxCamera : MonoBehaviour
    { }
}
