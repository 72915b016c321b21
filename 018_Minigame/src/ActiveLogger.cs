using UnityEngine;

/// <summary>
/// MonoBehaviour enable/disable 観測用デバッグコンポーネント。
/// 対象 GameObject に Add すると、有効化・無効化のたびに
/// activeSelf / activeInHierarchy をログに 1 行ずつ残す。
/// </summary>
public sealed class ActiveLogger : MonoBehaviour
{
    private void OnEnable()
    {
        // Also fires when only this component is toggled, so both flags can still read true here.
        Debug.Log($"[ActiveLogger] {name} → OnEnable (activeSelf={gameObject.activeSelf}, activeInHierarchy={gameObject.activeInHierarchy})");
    }

    private void OnDisable()
    {
        Debug.Log($"[ActiveLogger] {name} → OnDisable (activeSelf={gameObject.activeSelf}, activeInHierarchy={gameObject.activeInHierarchy})");
    }
}
