using UnityEngine;

namespace Blackjack.Views
{
    /// <summary>
    /// 自身の Transform の rotation を毎フレーム MainCamera の rotation に同期する単純な billboard。
    /// 配置は引き続き prefab / 親 Transform 側で管理し、Billboard は回転のみ責務。
    /// </summary>
    [ExecuteAlways]
    public sealed class BillboardToCamera : MonoBehaviour
    {
        private Camera _cachedMainCam;

        private void LateUpdate()
        {
            // Camera.main is looked up again only while no camera is cached, so a missing camera
            // is retried each frame.
            if (_cachedMainCam == null) _cachedMainCam = Camera.main;
            if (_cachedMainCam == null) return;
            // Copies the camera rotation rather than looking at its position, so every label stays
            // parallel to the screen.
            transform.rotation = _cachedMainCam.transform.rotation;
        }
    }
}
