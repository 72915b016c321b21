using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// 無効化時に localPosition / localRotation をゼロに戻す runtime ガード。
/// PlayMode 中のみ動作する。
/// </summary>
public sealed class ResetTransformOnDisable : MonoBehaviour
{
    private void OnDisable()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }
}
