/*
 * Destroys its own GameObject a set time after each enable, and cancels that pending destroy if
 * the component is disabled first.
 */
using UnityEngine;

namespace Blackjack.Views
{
    public sealed class BadgeAutoDestroy : MonoBehaviour
    {
        [Tooltip("OnEnable から何秒後に自分を destroy するか。0 以下なら destroy しない (恒常表示)。")]
        [SerializeField] private float lifetime = 2.0f;

        private void OnEnable()
        {
            if (lifetime > 0f) Invoke(nameof(SelfDestruct), lifetime);
        }
        private void OnDisable()
        {
            // Cancelling here means each enable starts a fresh countdown instead of stacking onto
            // an earlier one.
            CancelInvoke(nameof(SelfDestruct));
        }
        private void SelfDestruct()
        {
            if (this != null && gameObject != null)
                Destroy(gameObject);
        }
    }
}
