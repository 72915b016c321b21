/*
 * Tags a GameObject with one badge slot; one marker per object.
 */
using UnityEngine;

namespace Blackjack.Views
{
    [DisallowMultipleComponent]
    public sealed class BadgeSlotMarker : MonoBehaviour
    {
        public BadgeSlot slot;
    }
}
