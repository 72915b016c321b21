/*
 * Keeps the first instance's GameObject alive across scene loads. Any later duplicate destroys its
 * whole GameObject in Awake.
 */
using UnityEngine;

/// <summary>
/// 同 GameObject を DontDestroyOnLoad し、シーン遷移を跨いで生存させる。
/// 既に生存中のインスタンスがあれば、後から生成された側を破棄する。
/// </summary>
public sealed class PointSdkPersistent : MonoBehaviour
{
    private static PointSdkPersistent s_instance;

    private void Awake()
    {
        if (s_instance != null && s_instance != this)
        {
            Destroy(gameObject);
            return;
        }

        s_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        // Only the kept instance clears the slot, so destroying a duplicate never frees it.
        if (s_instance == this)
        {
            s_instance = null;
        }
    }
}
